/*
 * Builds the data for RC4-encrypted PDF output under the Standard filter and encrypts strings and
 * streams with it. MakeKey turns the owner and user passwords, the permission flags and a file ID
 * into the O, U, P, R and V values and a document key. Encrypt calls MakeKey on first use, then
 * derives a separate key for each object from the document key and m_ObjectID. ObjectID must
 * therefore be set before each object is encrypted. SetDictionary and WriteDictionary emit the
 * same values, either as a dictionary object or as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Security.Cryptography;

namespace JalvoRia.PDF.Objects {
	public class EncryptObject : PDFObject{
		public enum EncryptionType {
			NoPassword = 0,
			Acrobat3_RC4_40 = 1,
			Acrobat5_RC4_128 = 2,
			Acrobat6_RC4_128 = 3
		}

		/// <summary>
		/// Flags follow the bit numbering of the P value, where bit n is 1 &lt;&lt; (n-1). So Print
		/// is bit 3 = 4 and PrintHigh is bit 12 = 2048, while Reserved covers bits 13 to 32.
		/// </summary>
		public enum Permit : uint {
			// 固定
			Initial =
				(1 << (1-1))  |  // reserved 1
				(1 << (2-1))  ,  // reserved 2

			Print   = (1 << (3-1))  ,
			Change  = (1 << (4-1))  ,
			Copy    = (1 << (5-1))  ,
			Comment = (1 << (6-1))  ,

			Reserved7_8 =
				(1 << (7-1))  |  // reserved 7
				(1 << (8-1))  ,  // reserved 8
			FormField =
				(1 << (9-1))  ,

			ContentAccess =
				(1 << (10-1)),

			DocumentAssembly =
				(1 << (11-1)),

			PrintHigh =
				(1 << (12-1)),

			Reserved = (uint.MaxValue>>12) << 12
        }

		/// <summary>
		/// Filler that GetPDFPasswordBytes appends after a password to reach exactly 32 bytes.
		/// Entries are taken from index 0 onward.
		/// </summary>
		private static byte[] pdfPassPadding = {
				0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
				0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A };

		// 暗号化オブジェクト番号
		internal int m_ObjectID = 1;
		// Encrypt Dictionary
		internal bool	m_IsEncrypt;

		// input params 
		internal string m_OwnerPassword = "";
		internal string m_UserPassword = "";
		/// <summary>
		/// Defaults to the revision 4, 128-bit variant unless PDFEncryptionType is set.
		/// </summary>
		internal EncryptionType m_PDFEncryptionType = EncryptionType.Acrobat6_RC4_128;
		internal EncryptObject.Permit m_PDFPermit = Permit.Initial;

		// output params
		internal byte[] m_ParamO;
		/// <summary>
		/// O and U are stored already escaped for a literal string, so their lengths can exceed 32
		/// bytes.
		/// </summary>
		internal byte[] m_ParamU;
		internal int	m_ParamP;
		internal int	m_ParamR;
		internal int	m_ParamV;

		/// <summary>
		/// Document key produced by MakeKey: 5 bytes for the 40-bit type and 16 bytes otherwise.
		/// m_PasswordLength records that length for Encrypt.
		/// </summary>
		internal byte[] m_encryptKey;
		internal int m_PasswordLength;

		// FileID
		internal string m_FileID = "";

		public EncryptObject() {
		}
		public override string ToString() {
			return base.ToString() + "(Encrypt)";
		}

		public string OwnerPassword {
			set { this.m_OwnerPassword = value; }
		}
		public string UserPassword {
			set { this.m_UserPassword = value; }
		}
		public EncryptionType PDFEncryptionType {
			set { this.m_PDFEncryptionType = value; }
		}
		public Permit PDFPermit {
			set { this.m_PDFPermit = value; }
		}
		public string FileID {
			get { return m_FileID; }
			set { this.m_FileID = value; }
		}
		public int ObjectID {
			get { return m_ObjectID; }
			set { m_ObjectID = value; }
		}
		public bool IsEncrypt {
			get { return m_IsEncrypt; }
		}

        internal bool m_EncryptMetadata = true;

        public bool EncryptMetadata {
            get { return m_EncryptMetadata; }
            set { m_EncryptMetadata = value; }
        }
        /// <summary>
        /// Empty text returns null rather than an encrypted empty string. Text is encoded as UTF-16
        /// big-endian, and the escaped cipher bytes come back through Latin-1 (code page 28591),
        /// one character per byte, so no byte value is altered.
        /// </summary>
        public string Encrypt(string data)
		{
			byte[] srcData;

			if (data != "")
				srcData = Encoding.BigEndianUnicode.GetBytes(data);
			else
				return null;

			byte[] dstdata = this.Encrypt(srcData, true, false);
			if (dstdata == null)
				return null;
			// 暗号文は 1 バイト 1 文字で返す
			return Encoding.GetEncoding(28591).GetString(dstdata);
		}

		public byte[] Encrypt (byte[] data) {
			return this.Encrypt(data, true, false);
		}

		public byte[] Encrypt(byte[] data, bool unicodeFlg)	{
			return this.Encrypt(data, unicodeFlg, false);
		}

		public byte[] Encrypt(byte[] data, bool unicodeFlg, bool streamFlg) {
			// Empty input returns an empty array before any key is made.
			if (data.Length == 0) { return new byte[0]; }

			// The document key is built once and reused by later calls until MakeKey runs again. A
			// null return means MakeKey found nothing to encrypt with.
			if (!m_IsEncrypt)
				if (!MakeKey())
					return null;

			List<byte> keyLst = new List<byte>(this.m_encryptKey);

			// The per-object key input starts with the document key, followed by the first three
			// bytes of the object number as BitConverter lays them out.
			byte[] objectIdBytes = BitConverter.GetBytes(m_ObjectID);

			keyLst.Add(objectIdBytes[0]);
			keyLst.Add(objectIdBytes[1]);
			keyLst.Add(objectIdBytes[2]);
			// Two zero bytes, for generation 0, follow the object number bytes. The MD5 of this
			// input is cut to the key length plus 5, capped at 16: a 5-byte key gives 10 and a
			// 16-byte key gives 16.
			keyLst.Add(0);
			keyLst.Add(0);
			//MD5により暗号化キーを作成
			byte[] objectKey = GetMD5Key(keyLst.ToArray(), this.m_PasswordLength == 16 ? 16 : 10);

			byte[] srcData = null;

			// With unicodeFlg set, FE FF is prepended before encryption, marking the bytes as
			// UTF-16 big-endian text.
			if (unicodeFlg)
			{
				srcData = new byte[data.Length + 2];
				srcData[0] = 0xFE;
				srcData[1] = 0xFF;
				data.CopyTo(srcData, 2);
			} else { 
				srcData = new byte[data.Length];
				data.CopyTo(srcData, 0);
			}

			//RC4により暗号化
			byte[] encodeData = EncryptMethod(objectKey, srcData);

			// Stream data is returned raw. String data is backslash-escaped so it can sit inside
			// parentheses as a literal string.
			if (streamFlg)
				return encodeData;
			else
				return GetByteWithEscCode(encodeData);
		}

		/// <summary>
		/// Returns false and leaves encryption off for NoPassword or when both passwords are empty.
		/// Otherwise it fills every output parameter and the document key and sets IsEncrypt.
		/// </summary>
		public bool MakeKey() {
			m_IsEncrypt = false;

			if (m_PDFEncryptionType == EncryptionType.NoPassword)
				return m_IsEncrypt;
			if (String.IsNullOrEmpty(m_OwnerPassword) && String.IsNullOrEmpty(m_UserPassword))
				return m_IsEncrypt;

			// Makeing encrypted information Start

			byte[] OPValue;
			// A missing owner password falls back to the user password. A missing user password
			// becomes the padding alone.
			if (!String.IsNullOrEmpty(m_OwnerPassword))
				OPValue = GetPDFPasswordBytes(m_OwnerPassword);
			else
				OPValue = GetPDFPasswordBytes(m_UserPassword);

			byte[] UPValue;
			if (!String.IsNullOrEmpty(m_UserPassword))
				UPValue = GetPDFPasswordBytes(m_UserPassword);
			else 
				UPValue = GetPDFPasswordBytes("");

			// A file ID is generated if none was set. It is read back here as hex, two characters
			// per byte, and mixed into the key.
			if (String.IsNullOrEmpty(m_FileID))
				m_FileID = this.ComputeFileID("");

			byte[] ID = HextoBytes(m_FileID);

			int passWordLen = 5;
			int revision = 2;
			int version = 2;

			// Sets key length in bytes, revision and version for each type. The initial 5, 2, 2
			// equal the Acrobat3 case.
			switch (m_PDFEncryptionType) {
				case EncryptionType.Acrobat3_RC4_40:
					passWordLen = 5;
					revision = 2;
					version = 2;
					break;
				case EncryptionType.Acrobat5_RC4_128:
					passWordLen = 16;
					revision = 3;
					version = 2;
					break;
				case EncryptionType.Acrobat6_RC4_128:
					passWordLen = 16;
					revision = 4;
					version = 4;
					break;
			}

			// 使用許可を作成
			uint permissions =
					0xFFFFFFFF &				//reserved 1-32
					~((uint)(1 << (1-1))) &	//reserved 1
					~((uint)(1 << (2-1)));	//reserved 2

			bool encryptMetadata = m_EncryptMetadata;

			// Permission bits start all set except bits 1 and 2, and they are cleared only when an
			// owner password exists. With just a user password, every permission stays granted.
			// Example, revision 3 with only Print permitted: start at 0xFFFFFFFC; clearing bits
			// 4-6 gives 0xFFFFFFC4; clearing bit 12 gives 0xFFFFF7C4; clearing bits 9-11 gives
			// 0xFFFFF0C4, which P stores as -3900.
			if (!String.IsNullOrEmpty(m_OwnerPassword))
			{
				//print を許可するかどうか
				if ((this.m_PDFPermit & Permit.Print)!=Permit.Print)
					permissions &= ~((uint)(1 << (3-1)));
				//dataの変更を許可するかどうか
				if ((this.m_PDFPermit & Permit.Change)!=Permit.Change)
					permissions &= ~((uint)(1 << (4-1)));
				//copyを許可するかどうか
				if ((this.m_PDFPermit & Permit.Copy)!=Permit.Copy)
					permissions &= ~((uint)(1 << (5-1)));
				//commentを許可するかどうか
				if ((this.m_PDFPermit & Permit.Comment)!=Permit.Comment)
					permissions &= ~((uint)(1 << (6-1)));

				// Revision 2 has no separate high-quality print bit, so PrintHigh alone re-enables
				// the ordinary print bit 3.
				if (revision == 2) {
					if ((this.m_PDFPermit & Permit.PrintHigh) == Permit.PrintHigh)
						permissions |= ((uint)(1 << (3-1)));
				} else {
					//高解像度のプリントを許可するかどうか
					if ((this.m_PDFPermit & Permit.PrintHigh) != Permit.PrintHigh)
						permissions &= ~((uint)(1 << (12-1)));
					else 
						permissions |= ((uint)(1 << (3-1)));
					//フォーム入力を許可するかどうか
					if ((this.m_PDFPermit & Permit.FormField) != Permit.FormField)
						permissions &= ~((uint)(1 << (9-1)));
					//アクセシビリティを許可するかどうか
					if ((this.m_PDFPermit & Permit.ContentAccess) != Permit.ContentAccess)
						permissions &= ~((uint)(1 << (10-1)));
					//ドキュメントアセンブリを許可するかどうか
					if ((this.m_PDFPermit & Permit.DocumentAssembly) != Permit.DocumentAssembly)
						permissions &= ~((uint)(1 << (11-1)));

					// With an owner password, revision 4 always treats metadata as encrypted. This
					// matches the EncryptMetadata entry that SetDictionary and WriteDictionary
					// write.
					if (revision == 4)
						encryptMetadata = true;
				}
			}

			// キー作成２
			byte[] ownerKey = GetMD5Key(OPValue, passWordLen);

			// Revision 3 and later rehash the owner key 50 more times.
			if (revision >= 3)
				ownerKey = Adobe_magic_loop_50(ownerKey);

			//UPValueを置換
			byte[] oValue = EncryptMethod(ownerKey, UPValue);

			// Revision 3 and later then run 19 more RC4 passes over O, each keyed with the owner
			// key XORed with the pass number.
			if (revision >= 3)
				oValue = Adobe_magic_loop_19(oValue, ownerKey);
			// 暗号化キーを作成
			List<byte> keyInput = new List<byte>();
			// The key input order is fixed: padded user password, the unescaped O value, the four
			// P bytes from BitConverter, then the file ID. Changing the order changes the key.
			keyInput.AddRange(UPValue);
			keyInput.AddRange(oValue);
			byte[] permissionBytes = BitConverter.GetBytes(permissions);
			keyInput.AddRange(permissionBytes);
			keyInput.AddRange(ID);
			//MetadataStreamが暗号化されない場合には、ff ff ff ffのバイトを追加
			if (revision >= 4 && !encryptMetadata)
				keyInput.AddRange(new byte[] {0xff,0xff,0xff,0xff});

			// The hash is cut to the key length, and for revision 3 and later it is rehashed 50
			// times.
			byte[] encryptKey = GetMD5Key(keyInput.ToArray(), passWordLen);
			if (revision >= 3)
				encryptKey = Adobe_magic_loop_50(encryptKey);

			byte[] uValue;

			// From revision 3, U starts as the MD5 of the padding and the file ID. That hash is
			// RC4-encrypted with the document key, run through the 19 extra rounds, then extended
			// to 32 bytes with padding entries 0 to 15. For revision 2, U is the padding encrypted
			// with the document key.
			if (revision >= 3) {
				List<byte> uHashInput = new List<byte>();
				uHashInput.AddRange(GetPDFPasswordBytes(""));
				uHashInput.AddRange(ID);
				byte[] uHash = GetMD5Key(uHashInput.ToArray(), 16);
				uValue = EncryptMethod(encryptKey, uHash);
				uValue = Adobe_magic_loop_19(uValue, encryptKey);
				uValue = GetPDFPasswordBytes(uValue);
			} else 
				uValue = EncryptMethod(encryptKey, GetPDFPasswordBytes(""));

			// Only the stored O and U are escaped; the key above used the raw oValue.
			m_ParamO = GetByteWithEscCode(oValue);
			m_ParamU = GetByteWithEscCode(uValue);
			m_ParamP = (int)permissions;
			m_ParamR = revision;
			m_ParamV = version;
			m_PasswordLength = passWordLen;

			m_encryptKey = encryptKey;
			// Makeing key end
			if (m_encryptKey.Length > 0)
				m_IsEncrypt = true;

			return m_IsEncrypt;
		}
		
		/// <summary>
		/// Generate FileID
		/// </summary>
		/// <returns>Hex String(16byte)</returns>
		public string ComputeFileID(string fileName) {
			// The ID hashes 8 bytes of Unix seconds, 8 bytes of milliseconds times 1000, and the
			// UTF-16 little-endian file name. The result is a 16-byte MD5 written as 32 upper-case
			// hex digits, so two calls in the same millisecond with the same name yield the same
			// ID.
			DateTime nowTime = DateTime.Now;
			long nTime = GetUnixTime(nowTime);
			long nMilliSec = nowTime.Millisecond * 1000;
			byte[] tmpTime = BitConverter.GetBytes(nTime);
			byte[] tmpSec = BitConverter.GetBytes(nMilliSec);

			byte[] tmpFilename = System.Text.Encoding.Unicode.GetBytes(fileName);
			byte[] hashValue = new byte[tmpTime.Length + tmpSec.Length + tmpFilename.Length];

			int offset = 0;
			tmpTime.CopyTo(hashValue, 0);

			offset += tmpTime.Length;
			tmpSec.CopyTo(hashValue, offset);

			offset += tmpSec.Length;
			tmpFilename.CopyTo(hashValue, offset);

			offset += tmpFilename.Length;
			byte[] md5HashValue = GetMD5Key(hashValue,16);

			string hexHashValue = GetByteToHexString(md5HashValue);
			return hexHashValue;
		}

		/// <summary>
		/// Rebuilds the dictionary on every call. MakeKey runs only if O has not been produced yet,
		/// and if MakeKey returns false the dictionary stays empty.
		/// </summary>
		public void SetDictionary() {
			this.Dictionary = new DictionaryObject();
			if (m_ParamO == null || m_ParamO.Length == 0) {
				if (!this.MakeKey()) return;
			}

			Encoding enc = Encoding.GetEncoding(28591);

			// O and U are turned back into text through Latin-1, so each escaped byte becomes one
			// character inside the parentheses.
			this.Dictionary["O"] = "(" + enc.GetString(m_ParamO) + ")";
			this.Dictionary["P"] = m_ParamP;
			this.Dictionary["R"] = m_ParamR;
			this.Dictionary["U"] = "(" + enc.GetString(this.m_ParamU) + ")";
			this.Dictionary["V"] = m_ParamV;

			switch (m_ParamV) {
				case 2:
				case 3:
					this.Dictionary["Filter"] = "/Standard";
					// Length is given in bits here: 40 for revision 2, otherwise 128. The crypt
					// filter below gives its length as 16 bytes instead.
					int len = 128;
					if (m_ParamR == 2) len = 40;
					this.Dictionary["Length"] = len;
					break;
				case 4:
					DictionaryObject stdCF = new DictionaryObject();
					stdCF["CFM"] = "/V2";
					stdCF["Type"] = "/CryptFilter";
					stdCF["Length"] = 16;
					stdCF["AuthEvent"] = "/DocOpen";
					DictionaryObject cf = new DictionaryObject();
					cf["StdCF"] = stdCF;
					this.Dictionary["CF"] = cf;
					this.Dictionary["StmF"] = "/StdCF";
					this.Dictionary["StrF"] = "/StdCF";
					this.Dictionary["Filter"] = "/Standard";
					this.Dictionary["Length"] = 128;
					// Written as true whenever an owner password exists, matching MakeKey forcing
					// encrypted metadata for revision 4 in that case.
					this.Dictionary["EncryptMetadata"] = m_EncryptMetadata || !String.IsNullOrEmpty(m_OwnerPassword) ? "true" : "false";
					break;
			}
		}

		/// <summary>
		/// Writes the same entries as SetDictionary straight to the stream, making the key first if
		/// needed and writing nothing if MakeKey returns false. O and U go out as their stored
		/// bytes, which are already escaped.
		/// </summary>
		public void WriteDictionary(System.IO.Stream strm) {
			if (!m_IsEncrypt) {
				if (!this.MakeKey()) return;
			}

			byte[] bar;
			bar = Encoding.ASCII.GetBytes(m_Number + " 0 obj\r\n" + "<<\r\n");
			strm.Write(bar, 0, bar.Length);

			bar = Encoding.ASCII.GetBytes("/O (");
			strm.Write(bar, 0, bar.Length);
			strm.Write(m_ParamO, 0, m_ParamO.Length);

			bar = Encoding.ASCII.GetBytes(")\r\n");
			strm.Write(bar, 0, bar.Length);

			bar = Encoding.ASCII.GetBytes("/P " + this.m_ParamP + "\r\n");
			strm.Write(bar, 0, bar.Length);

			bar = Encoding.ASCII.GetBytes("/R " + this.m_ParamR + "\r\n");
			strm.Write(bar, 0, bar.Length);

			bar = Encoding.ASCII.GetBytes("/U (");
			strm.Write(bar, 0, bar.Length);
			strm.Write(m_ParamU, 0, m_ParamU.Length);

			bar = Encoding.ASCII.GetBytes(")\r\n");
			strm.Write(bar, 0, bar.Length);

			bar = Encoding.ASCII.GetBytes("/V " + this.m_ParamV + "\r\n");
			strm.Write(bar, 0, bar.Length);

			switch (m_ParamV) {
				case 2:
				case 3:
					bar = Encoding.ASCII.GetBytes("/Filter /Standard\r\n");
					strm.Write(bar, 0, bar.Length);

					int len = 128;
					if (m_ParamR == 2) len = 40;
					bar = Encoding.ASCII.GetBytes("/Length " + len + "\r\n");
					strm.Write(bar, 0, bar.Length);
					break;
				case 4:
					bar = Encoding.ASCII.GetBytes("/CF <<\r\n/StdCF <<\r\n/CFM /V2\r\n/Type /CryptFilter\r\n/Length 16\r\n");
					strm.Write(bar, 0, bar.Length);

					bar = Encoding.ASCII.GetBytes("/AuthEvent /DocOpen\r\n>>\r\n>>\r\n/StmF /StdCF\r\n/StrF /StdCF\r\n");
					strm.Write(bar, 0, bar.Length);

					bar = Encoding.ASCII.GetBytes("/Filter /Standard\r\n");
					strm.Write(bar, 0, bar.Length);

					bar = Encoding.ASCII.GetBytes("/Length 128\r\n");
					strm.Write(bar, 0, bar.Length);

					bar = Encoding.ASCII.GetBytes("/EncryptMetadata " + (m_EncryptMetadata || !String.IsNullOrEmpty(m_OwnerPassword) ? "true" : "false") + "\r\n");
					strm.Write(bar, 0, bar.Length);
					break;
			}

			bar = Encoding.ASCII.GetBytes(">>\r\n" + "endobj\r\n");
			strm.Write(bar, 0, bar.Length);

		}

		private long GetUnixTime(DateTime baseTime) {
			DateTime testTime = baseTime.ToUniversalTime();
			DateTime baseSec = new DateTime(1970,1,1,0,0,0,0);

			// Whole seconds since 1970-01-01 UTC; the cast drops any fraction.
			return (long)(testTime - baseSec).TotalSeconds;
		}

		/// <summary>
		/// Each pass hashes the previous digest, so the result is 16 bytes whatever the input
		/// length.
		/// </summary>
		private static byte[] Adobe_magic_loop_50(byte[] digest) {
			for (int i = 0; i < 50; i++) {
				digest = GetMD5Key(digest, 16);
			}
			return digest;
		}

		/// <summary>
		/// Pass i uses the key with every byte XORed with i; for example, key byte 0x10 becomes
		/// 0x13 on pass 3. Each pass encrypts the previous pass's output. newKey holds 16 bytes, so
		/// key must not be longer.
		/// </summary>
		private static byte[] Adobe_magic_loop_19(byte[] data, byte[] key) {
			byte[] newKey = new byte[16];
			int i;
			int j;
			int keylen = key.Length;

			// for i=1 to 19 
			for (i = 1; i <= 19; i++) {
				for (j = 0; j < keylen; j++) {
					newKey[j] = (byte)(key[j] ^ i);
				}
				data = EncryptMethod(newKey, data);
			}
			return data;
		}

		/// <summary>
		/// Encrypt by RC4
		/// </summary>
		/// <param name="pwd">encrypt key</param>
		/// <param name="data">encrypt data</param>
		/// <returns>encrypt data</returns>
		public static byte[] EncryptMethod(byte[] pwd, byte[] data) {
			// RC4: the first loop permutes sBox with the key, then each data byte is XORed with
			// the next keystream byte. XOR undoes itself, so the same call with the same key
			// decrypts. pwd must be non-empty, because its length is the divisor in i % keyLen.
			int i, x, y, t;
			int len = data.Length;
			int keyLen = pwd.Length;

			byte k = 0;
			//全角文字が表示されない対策
			int[] sBox = new int[256];	//128 to 256

			byte[] enc = new byte[len];
			for (i = 0; i < 256; i++)
				sBox[i] = i;

			x = 0;

			for (i = 0; i < 256; i++) {
				x = (x + sBox[i] + pwd[i % keyLen]) % 256;
				t = sBox[i];
				sBox[i] = sBox[x];
				sBox[x] = t;
			}
			x = 0;
			y = 0;
			for (i = 0; i < len; i++) {
				x = (x + 1) % 256;
				y = (y + sBox[x]) % 256;
				t = sBox[x];
				sBox[x] = sBox[y];
				sBox[y] = t;
				k = (byte)(sBox[(sBox[x] + sBox[y]) % 256]);
				enc[i] = (byte)((int)data[i] ^ k);
			}
			return enc;
		}

		/// <summary>
		/// Get byte array with escape code
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static byte[] GetByteWithEscCode(byte[] value)
		{
			// Backspace, tab, LF and CR become \b \t \n \r, and ( ) \ each get a preceding
			// backslash, so 28 41 becomes 5C 28 41. Vertical tab, form feed and all other bytes
			// pass through unchanged.
			List<byte> lstB = new List<byte>();

			for(int i = 0; i<value.Length;i++)
			{
				switch (value[i])
				{
					case 0x08:
						lstB.Add(0x5c);
						lstB.Add(0x62);
						break;
					case 0x09:
						lstB.Add(0x5c);
						lstB.Add(0x74);
						break;
					case 0x0A:
						lstB.Add(0x5c);
						lstB.Add(0x6e);
						break;
					case 0x0D:
						lstB.Add(0x5c);
						lstB.Add(0x72);
						break;
					case 0x28:
						lstB.Add(0x5c);
						lstB.Add(0x28);
						break;
					case 0x29:
						lstB.Add(0x5c);
						lstB.Add(0x29);
						break;
					case 0x5c:
						lstB.Add(0x5c);
						lstB.Add(0x5c);
						break;
					case 0x0B:
					case 0x0C:
					default:
						lstB.Add(value[i]);
						break;
				}
			}
			return lstB.ToArray();
		}
		
		/// <summary>
		/// Always returns 32 bytes: up to 32 password characters, each cut to its low byte,
		/// followed by padding from the start of the table. For example, "abc" keeps 3 bytes and
		/// takes padding entries 0 to 28, and longer passwords are truncated.
		/// </summary>
		private static byte[] GetPDFPasswordBytes(string message) {
			byte[] keyValue=new byte[32];
			int i=0;
			int length = (message.Length<=32)?message.Length:32;

			for(;i<length;i++)
				keyValue[i] = (byte)message[i];
			for(;i<32;i++)
				keyValue[i] = pdfPassPadding[i-length];
			return keyValue;
		}

		/// <summary>
		/// Same padding for raw bytes; a 16-byte input takes padding entries 0 to 15.
		/// </summary>
		private static byte[] GetPDFPasswordBytes(byte[] message) {
			byte[] keyValue=new byte[32];
			int i=0;
			int length = (message.Length<=32)?message.Length:32;

			for(;i<length;i++)
				keyValue[i] = message[i];
			for(;i<32;i++)
				keyValue[i] = pdfPassPadding[i-length];
			return keyValue;
		}


		/// <summary>
		/// Truncates the 16-byte MD5 digest to keyLen, which must be at most 16.
		/// </summary>
		private static byte[] GetMD5Key(byte[] data, int keyLen) {
			MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
			byte[] tmpKey = md5Provider.ComputeHash(data);
			md5Provider.Dispose();
			byte[] md5Key=new byte[keyLen];

			for (int i = 0; i < keyLen; i++)
				md5Key[i] = tmpKey[i];

			return md5Key;
		}


		/// <summary>
		/// Convert byte array to HEX string
		/// </summary>
		/// <param name="value"></param>
		/// <returns>Hex string(fill 0)</returns>
		private static string GetByteToHexString(byte[] value) {
			StringBuilder byteToHex = new StringBuilder();

			for (int i = 0; i < value.Length; i++) {
				byteToHex.Append(value[i].ToString("X2"));
			}
			return byteToHex.ToString();
		}

		/// <summary>
		/// Convert to hex from string
		/// </summary>
		/// <param name="hex">hex string</param>
		/// <returns>byte array</returns>
		private static byte[] HextoBytes(string hex) {
			// Reads two characters per byte, so an odd last character is ignored. Fewer than two
			// characters returns null, and a non-hex digit makes Convert.ToByte throw.
			int numChars = hex.Length / 2;
			if (numChars == 0) return null;
			byte[] bytes = new byte[numChars];
			for (int i = 0; i < numChars; i++) {
				// 2文字おきに分解して変換
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return bytes;
		}

	}
}
