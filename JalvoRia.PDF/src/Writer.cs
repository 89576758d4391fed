/*
 * Serializes a Document's objects into PDF syntax on an output stream: a header, one "N 0 obj ...
 * endobj" block per object, a cross-reference table and a trailer. For each object, Flush and
 * Close pick a private wrapper class that copies the object's fields with CloneTo and implements
 * IWriter.Write for that kind of object. Plain values are rendered through the recursive BuildBy*
 * helpers. m_FlushObjects maps each written object number to its byte offset, so objects emitted
 * early by Flush are skipped by Close, and the xref can list every object. Close must come last
 * because it closes the stream.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using JalvoRia.PDF.Font;
using JalvoRia.PDF.Streams.Flate;
using Exception = JalvoRia.PDF.Exception;

namespace JalvoRia.PDF
{
	/// <summary>
	/// Document を PDF として出力します。
	/// </summary>
	public class Writer
	{
		#region メンバ変数
		private Document m_Document;

		private Stream m_Stream;

		/// <summary>
		/// Maps object number to the byte offset where its block begins. Key 0 holds offset 0 for
		/// the xref's free entry, and a present key means the object is already written.
		/// </summary>
		private System.Collections.Hashtable m_FlushObjects = new System.Collections.Hashtable();

		/// <summary>
		/// Set by WriteHeader so the header and entry 0 are added once, whichever of Flush or Close
		/// runs first.
		/// </summary>
		private bool m_HeaderWritten;

		#endregion

		#region PDFを書いたときに使うやつ
		/// <summary>
		/// PDFを書いたときに使うやつ。書いたら消す訳じゃなくて、File属性にくっついてる。
		/// </summary>
		private class WriterPDFObject : PDFObject,IWriter
		{
			/// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する PDFObject </param>
			public WriterPDFObject(PDFObject obj)
			{
				// PDFObject を コピー。
				obj.CloneTo(this);
			}
			/// <summary>
			/// With encryption on, the "N 0 obj" line goes out first and the value is streamed
			/// piece by piece by BuildByEncryptObject. That is why sb is reset afterwards, leaving
			/// only the closing endobj for it.
			/// </summary>
			void IWriter.Write(Stream strm)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(m_Number + " 0 obj\r\n");

				byte[] line;
				if (m_Encrypt != null && m_Encrypt.IsEncrypt)
				{
					line = Encoding.ASCII.GetBytes(sb.ToString());
					strm.Write(line, 0, line.Length);

					// The object number is set on the encryptor before any of this object's values
					// are ciphered.
					m_Encrypt.ObjectID = m_Number;
					BuildByEncryptObject(m_Value, strm, m_Encrypt);
					sb = new StringBuilder();
				}
				else
				{
					BuildByObject(sb, m_Value);
				}

				sb.Append("\r\nendobj\r\n");
				line = Encoding.ASCII.GetBytes(sb.ToString());
				strm.Write(line, 0, line.Length);
			}

			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal static void BuildByObject(StringBuilder sb,object obj)
			{
				// The nested Reference, Array, Dictionary and String kinds are tested before the
				// general PDFObject check, whose Value is rendered recursively. A plain .NET array
				// must be an object[] for the cast to succeed. Any other non-null value is written
				// with invariant culture, so 1.5 stays "1.5", and null adds nothing.
				if(obj is PDFObject.ReferenceObject)
					BuildByReference(sb,(PDFObject.ReferenceObject)obj);
				else if(obj is PDFObject.ArrayObject)
					BuildByArray(sb,(PDFObject.ArrayObject)obj);
				else if(obj is PDFObject.DictionaryObject)
					BuildByDictionary(sb,(PDFObject.DictionaryObject)obj);
				else if(obj is PDFObject.StringObject)
					BuildByStringObject(sb,(PDFObject.StringObject)obj);
				else if(obj is PDFObject)
					BuildByPDFObject(sb,(PDFObject)obj);
				else if(obj is Array)
					BuildByArray(sb,new PDFObject.ArrayObject((object[])obj));
				else if(obj!=null)
					sb.Append(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture));
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal static void BuildByReference(StringBuilder sb,PDFObject.ReferenceObject obj)
			{
				// Emits an indirect reference such as "12 0 R"; this writer uses generation 0 for
				// every object.
				sb.Append(obj.Object.Number + " 0 R");
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal static void BuildByArray(StringBuilder sb,PDFObject.ArrayObject obj)
			{
				bool first = true;

				// Elements are separated by single spaces, with the opening bracket placed before
				// the first one. For 1, 2 and a reference to object 5 the text is "[1 2 5 0 R]".
				foreach(object o in obj.Values)
				{
					sb.Append(first ? "[" : " ");
					first = false;

					BuildByObject(sb,o);
				}
				sb.Append("]");
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal static void BuildByDictionary(StringBuilder sb,PDFObject.DictionaryObject obj)
			{
				sb.Append("<<");

				foreach(String key in obj.Keys)
				{
					object o = obj[key];

					// Each key goes on its own line with a leading slash. A null value leaves just
					// the name with no trailing space.
					sb.Append("\r\n/" + key + (o==null ? "" : " "));
					BuildByObject(sb,o);
				}
				sb.Append("\r\n>>");
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal static void BuildByStringObject(StringBuilder sb,PDFObject.StringObject obj)
			{
				Encoding encAscii = Encoding.ASCII;
				// Round-tripping through ASCII detects non-ASCII text: unmappable characters come
				// back as '?', so the comparison below fails.
				byte[] asciiBytes = encAscii.GetBytes(obj.Value);
				string asciiStr = encAscii.GetString(asciiBytes);
				if(asciiStr == obj.Value )
				{
					// ASCII text containing a character in the matched control range is written as
					// hex, two digits per byte; a tab gives <09>.
					if(System.Text.RegularExpressions.Regex.Match(asciiStr,@"[\u0000-\u0019]").Success)
					{
						sb.Append("<");
						foreach ( byte b in asciiBytes )
							sb.AppendFormat("{0:X2}",(int)b);
						sb.Append(">");
						return;
					}
					else
					{
						// Other ASCII text becomes a literal string with backslash, ( and )
						// escaped, so A(b) is written as (A\(b\)).
						sb.Append("("+obj.Value.Replace("\\","\\\\").Replace("(","\\(").Replace(")","\\)")+")");
					}
				}
				else
				{
					// Non-ASCII text is written as UTF-16BE hex behind the FEFF byte-order mark,
					// four digits per UTF-16 unit: "é" gives <FEFF00E9>.
					sb.Append("<FEFF");
					foreach ( char c in obj.Value.ToCharArray() )
						sb.AppendFormat("{0:X4}",(int)c);
					sb.Append(">");
				}
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal static void BuildByPDFObject(StringBuilder sb,PDFObject obj)
			{
				BuildByObject(sb,obj.Value);
			}

			#region Encrypt
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal void BuildByEncryptObject(object obj,Stream strm,EncryptObject eo)
			{
				// Only dictionaries, walked key by key, and string objects reach the cipher here.
				// References, arrays and plain PDFObjects are written through the unencrypted text
				// builder.
				if(obj is PDFObject.DictionaryObject)
					BuildByEncryptDictionary((PDFObject.DictionaryObject)obj,strm,eo);
				else if(obj is PDFObject.StringObject)
					BuildByEncryptStringObject((PDFObject.StringObject)obj,strm,eo);
				else if(obj is PDFObject.ReferenceObject ||
					obj is PDFObject.ArrayObject ||
					obj is PDFObject ||
					obj is Array)
				{
					StringBuilder sb = new StringBuilder();
					BuildByObject(sb,obj);
					byte[] line = Encoding.ASCII.GetBytes(sb.ToString());
					strm.Write(line,0,line.Length);
				}
				else if(obj!=null)
				{
					string val = Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
					byte[] line;
					
					// A value whose text is wrapped in parentheses is treated as a literal string:
					// the parentheses are written as they are and only the inner ASCII bytes are
					// encrypted.
					if(val[0]=='(' && val[val.Length-1]==')')
					{
						line = Encoding.ASCII.GetBytes("(");
						strm.Write(line,0,line.Length);

						byte[] temp = Encoding.ASCII.GetBytes(val.Substring(1,val.Length-2));
						line = eo.Encrypt(temp,false);
						strm.Write(line,0,line.Length);

						line = Encoding.ASCII.GetBytes(")");
						strm.Write(line,0,line.Length);
					}
					else
					{
						line = Encoding.ASCII.GetBytes(val);
						strm.Write(line,0,line.Length);
					}

				}
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal void BuildByEncryptDictionary(PDFObject.DictionaryObject obj,Stream strm,EncryptObject eo)
			{
				StringBuilder tempStr = new StringBuilder();
				tempStr.Append("<<");

				// The dictionary is streamed in pieces because encrypted values are written
				// straight to strm rather than built up as text.
				byte[] line = Encoding.ASCII.GetBytes(tempStr.ToString());
				strm.Write(line,0,line.Length);

				foreach(String key in obj.Keys)
				{
					object o = obj[key];

					tempStr = new StringBuilder();
					tempStr.Append("\r\n/" + key + (o==null ? "" : " "));

					line = Encoding.ASCII.GetBytes(tempStr.ToString());
					strm.Write(line,0,line.Length);

					BuildByEncryptObject(o,strm,eo);
				}
				tempStr = new StringBuilder();
				tempStr.Append("\r\n>>");
				line = Encoding.ASCII.GetBytes(tempStr.ToString());
				strm.Write(line,0,line.Length);
			}
			/// <summary>
			/// オブジェクトを作成します。
			/// </summary>
			internal void BuildByEncryptStringObject(PDFObject.StringObject obj,Stream strm,EncryptObject eo)
			{
				Encoding encAscii = Encoding.ASCII;
				byte[] asciiBytes = encAscii.GetBytes("(");
				strm.Write(asciiBytes,0,asciiBytes.Length);

				// 暗号文のエスケープは Encrypt がするので、平文はそのまま UTF-16BE で暗号化する
				byte[] streamBytes = Encoding.BigEndianUnicode.GetBytes(obj.Value);

				asciiBytes = eo.Encrypt(streamBytes,true);
				strm.Write(asciiBytes,0,asciiBytes.Length);

				asciiBytes = encAscii.GetBytes(")");
				strm.Write(asciiBytes,0,asciiBytes.Length);
			}
			#endregion
		}

		#endregion

		#region StreamObjectを書いたときに使うやつ
		/// <summary>
		/// Writes a StreamObject as its dictionary followed by its bytes. The bytes are
		/// Flate-compressed when the filter type asks for it and the result is shorter, then
		/// encrypted when encryption is on.
		/// </summary>
		private class WriterStreamObject : StreamObject, IWriter
		{
			/// <summary>
			/// The original object: stream data is read from it and its stream is closed after
			/// writing, while the dictionary and other fields come from this clone.
			/// </summary>
			StreamObject m_Object;

            /// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する StreamObject </param>
			public WriterStreamObject(PDFObject obj)
			{
				m_Object = (StreamObject)obj;

				// StreamObject を コピー。
				obj.CloneTo(this);
			}
            
			void IWriter.Write(Stream strm)
			{
				byte[] line = Encoding.ASCII.GetBytes(m_Number + " 0 obj\r\n");
				strm.Write(line,0,line.Length);

				sbyte [] buf = null;

				int Length = 0;

				// Length starts as the uncompressed size reported by the source object and goes
				// into the dictionary before any compression.
				byte[] buff = m_Object.GetStream();
				if(buff!=null)
				{
					buf = ConvertToSByte(buff,0, buff.Length);
					Length = m_Object.GetStreamLength();
					Dictionary["Length"] = Length;

					if(m_FilterType==StreamObject.enum_FilterType.Flate)
					{
						//Stream圧縮処理
						MemoryStream wms = new MemoryStream();
						ZStream	z = new ZStream();

						z.deflateInit(JZlib.Z_DEFAULT_COMPRESSION);

						z.next_in = buf;
						z.next_in_index = 0;

						// Input is fed in slices of at most 4096 bytes, each deflated with a full
						// flush into a fresh 4096-byte buffer and appended to wms. Once
						// next_in_index reaches Length, the stream is finished with Z_FINISH; the
						// loop also ends once the output total reaches Length. For example, 10000
						// bytes go in as 4096, 4096 and 1808 before the finish call.
						while(z.total_in <= Length && z.total_out < Length)
						{
							int err = 0;

							sbyte[] data = new sbyte[4096];

							int remaining = Length - z.next_in_index;

							z.next_out = data;
							z.next_out_index = 0;

							if(remaining == 0)
							{
								err = z.deflate(JZlib.Z_FINISH);
								wms.Write(ConvertToByte(data, 0, z.next_out_index), 0, z.next_out_index);

								break;
							}
							else
							{
								z.avail_in = remaining>4096 ? 4096 : remaining;
								z.avail_out = 4096;

								err = z.deflate(JZlib.Z_FULL_FLUSH);
								// Any status other than Z_OK while deflating a slice aborts the
								// write with ErrIncorrectFlateStream.
								if(err!=JZlib.Z_OK)
									throw new Exception.ErrIncorrectFlateStream(err);

								wms.Write(ConvertToByte(data, 0, z.next_out_index), 0, z.next_out_index);
							}
						}
						wms.Flush();

						// The compressed form is kept only if strictly shorter, and then Length
						// and Filter are updated. Otherwise Filter is removed and the raw bytes
						// are written.
						if(wms.Length<Length)
						{
							Dictionary["Length"] = wms.Length;
							Dictionary["Filter"] = "/FlateDecode";

							// GetBuffer can return a buffer longer than the data written, so
							// Length, set next, bounds the write below.
							buff = wms.GetBuffer();

							Length = (int)wms.Length;
						}
						else
						{
							Dictionary.Remove("Filter");
						}

						wms.Close();
					}
				}

				// Encryption runs after compression, so the cipher covers the compressed bytes and
				// Length is replaced with the ciphertext size.
				if(m_Encrypt != null && m_Encrypt.IsEncrypt)
				{
					m_Encrypt.ObjectID = m_Number;
					buff = m_Encrypt.Encrypt(buff,false,true);
					Length = buff.Length;
					Dictionary["Length"] = (long)Length;
				}

				StringBuilder sb = new StringBuilder();
				// The dictionary is rendered only after every Length and Filter update, so it
				// describes the bytes that follow it.
				WriterPDFObject.BuildByObject(sb,m_Dictionary);

				line = Encoding.ASCII.GetBytes(sb.ToString());
				strm.Write(line,0,line.Length);

				// An object with no stream data is written as a bare dictionary with no
				// stream/endstream section.
				if(buff!=null)
				{
					line = Encoding.ASCII.GetBytes("\r\nstream\r\n");
					strm.Write(line,0,line.Length);
					strm.Write(buff,0,Length);
					line = Encoding.ASCII.GetBytes("\r\nendstream");
					strm.Write(line,0,line.Length);
					buff = null;
				}

				line = Encoding.ASCII.GetBytes("\r\nendobj\r\n");
				strm.Write(line,0,line.Length);

				m_Object.CloseStream();
			}
			/// <summary>
			/// Reinterprets bytes as sbyte for the zlib port's buffers; values above 127 wrap to
			/// negatives and ConvertToByte maps them back.
			/// </summary>
			private sbyte[] ConvertToSByte(byte[] b, int startIndex, int count)
			{
				sbyte[] buf = new sbyte[count];
				for(int i = startIndex; i < count; i++)
					buf[i] = (sbyte)b[i];
				return buf;
			}
			private byte[] ConvertToByte(sbyte[] b, int startIndex, int count)
			{
				byte[] buf = new byte[count];
				for(int i = startIndex; i < count; i++)
					buf[i] = (byte)b[i];
				return buf;
			}
		}
		#endregion

		#region EncryptStreamObject
		/// <summary>
		/// EncryptStreamObjectを書いたときに使うやつ
		/// </summary>
		private class WriterEncryptStreamObject : WriterStreamObject, IWriter
		{
            /// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する EncryptStreamObject </param>
			public WriterEncryptStreamObject(PDFObject obj) : base(obj)
			{
			}

			/// <summary>
			/// ストリームに書き出します。
			/// </summary>
			/// <param name="strm">出力先のストリーム</param>
			/// <param name="encrypt">暗号化オブジェクト</param>
			public void Write(Stream strm,EncryptObject encrypt)
			{
                // Follows the base class's compression path but reads the stream from this cloned
                // instance instead of the original object. It has no encryption step and does not
                // close the source stream.
                byte[] line = Encoding.ASCII.GetBytes(m_Number + " 0 obj\r\n");
				strm.Write(line,0,line.Length);

				sbyte [] buf = null;

				int Length = 0;

				byte[] buff = this.GetStream();
				if(buff!=null)
				{
					buf = ConvertToSByte(buff,0, buff.Length);
					Length = this.GetStreamLength();
					Dictionary["Length"] = Length;

					if(m_FilterType==StreamObject.enum_FilterType.Flate)
					{
						//Stream圧縮処理
						MemoryStream wms = new MemoryStream();
						ZStream	z = new ZStream();

						z.deflateInit(JZlib.Z_DEFAULT_COMPRESSION);

						z.next_in = buf;
						z.next_in_index = 0;

						while(z.total_in <= Length && z.total_out < Length)
						{
							int err = 0;

							sbyte[] data = new sbyte[4096];

							int remaining = Length - z.next_in_index;

							z.next_out = data;
							z.next_out_index = 0;

							if(remaining == 0)
							{
								err = z.deflate(JZlib.Z_FINISH);
								wms.Write(ConvertToByte(data, 0, z.next_out_index), 0, z.next_out_index);

								break;
							}
							else
							{
								z.avail_in = remaining>4096 ? 4096 : remaining;
								z.avail_out = 4096;

								err = z.deflate(JZlib.Z_FULL_FLUSH);
								if(err!=JZlib.Z_OK)
									throw new Exception.ErrIncorrectFlateStream(err);

								wms.Write(ConvertToByte(data, 0, z.next_out_index), 0, z.next_out_index);
							}
						}
						wms.Flush();

						if(wms.Length<Length)
						{
							Dictionary["Length"] = wms.Length;
							Dictionary["Filter"] = "/FlateDecode";

							buff = wms.GetBuffer();

							Length = (int)wms.Length;
						}
						else
						{
							Dictionary.Remove("Filter");
						}

						wms.Close();
					}
				}

				StringBuilder sb = new StringBuilder();
				WriterPDFObject.BuildByObject(sb,m_Dictionary);

				line = Encoding.ASCII.GetBytes(sb.ToString());
				strm.Write(line,0,line.Length);

				if(buff!=null)
				{
					line = Encoding.ASCII.GetBytes("\r\nstream\r\n");
					strm.Write(line,0,line.Length);
					strm.Write(buff,0,Length);
					line = Encoding.ASCII.GetBytes("\r\nendstream");
					strm.Write(line,0,line.Length);
					buff = null;
				}

				line = Encoding.ASCII.GetBytes("\r\nendobj\r\n");
				strm.Write(line,0,line.Length);
			}
			private sbyte[] ConvertToSByte(byte[] b, int startIndex, int count)
			{
				sbyte[] buf = new sbyte[count];
				for(int i = startIndex; i < count; i++)
					buf[i] = (sbyte)b[i];
				return buf;
			}
			private byte[] ConvertToByte(sbyte[] b, int startIndex, int count)
			{
				byte[] buf = new byte[count];
				for(int i = startIndex; i < count; i++)
					buf[i] = (byte)b[i];
				return buf;
			}
		}

		#endregion

		#region BinaryStreamObjectを書いたときに使うやつ
		/// <summary>
		/// Writes the byte table as an indexed RGB color-space array in a plain object rather than
		/// a stream. Each entry is three bytes, so the highest index is length/3 − 1; 768 bytes
		/// give 255.
		/// </summary>
		private class WriterBinaryStreamObject : BinaryStreamObject, IWriter
		{
            /// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する BinaryStreamObject </param>
			public WriterBinaryStreamObject(PDFObject obj)
			{
				// BinaryStreamObject を コピー。
				obj.CloneTo(this);
			}

			void IWriter.Write(Stream strm)
			{
				byte[] line = Encoding.ASCII.GetBytes(m_Number + " 0 obj\r\n");
				strm.Write(line,0,line.Length);

				string head = "[/Indexed /DeviceRGB " + (((byte[])m_Value).Length / 3 -1) + " (";
				line = Encoding.ASCII.GetBytes(head);
				strm.Write(line,0,line.Length);

				byte[] target = (byte[])m_Value;

				if(m_Encrypt == null || !m_Encrypt.IsEncrypt)
				{
					for ( int i = 0; i < target.Length; i++ )
					{
						// Bytes 40, 41 and 92, the parentheses and backslash, and 13 get a
						// preceding backslash. Byte 13 is then written as the letter r, so the
						// literal holds the \r escape instead of a raw carriage return.
						if ( target[i]==40 || target[i]==41 || target[i]==92 || target[i]==13 )
							strm.WriteByte((byte)0x5c); // write ESCAPE (\)

						strm.WriteByte(target[i]==13 ? (byte)0x72 : target[i]); // CR as \r
					}
				}
				else
				{
					// An encrypted table is ciphered as a whole, with no escaping done here.
					m_Encrypt.ObjectID = m_Number;
					line = m_Encrypt.Encrypt(target,false,false);
					strm.Write(line,0,line.Length);
				}

				line = Encoding.ASCII.GetBytes(")]\r\nendobj\r\n");
				strm.Write(line,0,line.Length);
			}
		}
		#endregion

		#region FontFileObjectを書いたときに使うやつ
		/// <summary>
		/// Regenerates the font program from its reader and the used characters at write time, then
		/// writes it as an ordinary stream object.
		/// </summary>
		private class WriterFontFileObject : FontObject.FontFileObject, IWriter
		{
            /// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する FontFileObject </param>
			public WriterFontFileObject(PDFObject obj)
			{
				obj.CloneTo(this);
			}
			void IWriter.Write(Stream strm)
			{
				// The memory stream is emptied first so earlier content does not remain ahead of
				// the newly written font data.
				m_MemoryStream.SetLength(0);
				FontWriter fw = new FontWriter(m_FontReader);
				fw.SetUsedChar(m_useChars,m_glyphIdxs,m_DontOptimize);
				fw.Write(m_MemoryStream);

				// WriterStreamObject経由で吐く
				WriterStreamObject wso = new WriterStreamObject(this);
				((IWriter)wso).Write(strm);
			}
		}
		#endregion

		#region ToUnicodeObjectを書いたときに使うやつ
		/// <summary>
		/// ToUnicodeObjectを書いたときに使うやつ
		/// </summary>
		private class WriterToUnicodeObject : FontObject.ToUnicodeObject, IWriter
		{
            /// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する ToUnicodeObject </param>
			public WriterToUnicodeObject(PDFObject obj)
			{
				obj.CloneTo(this);
			}
			void IWriter.Write(Stream strm)
			{
				m_MemoryStream=new MemoryStream();

				TextWriter tw = new StreamWriter(m_MemoryStream);

				tw.Write("/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapType 2 def\r\n");

				tw.Write("1 begincodespacerange <0000> <FFFF> endcodespacerange\r\n");

				// The count prefix equals m_useChars.Length, and m_glyphIdxs is indexed in
				// parallel. Each line maps a glyph index to its Unicode value.
				tw.Write(m_useChars.Length + " beginbfchar\r\n");
				for ( int i = 0;i < m_useChars.Length;i++ ) {
					if ( m_useChars[i] < 0x10000 ) {
						tw.Write(string.Format("<{0:x4}><{1:x4}>\r\n",m_glyphIdxs[i],(int)m_useChars[i]));
					}
					else {
						// Characters beyond U+FFFF become a UTF-16 surrogate pair: U+1F600 gives
						// code 0xF600 and the target <d83dde00>.
						uint code = (uint)m_useChars[i] - 0x10000;
						tw.Write(string.Format("<{0:x4}><{1:x4}{2:x4}>\r\n",m_glyphIdxs[i],0xD800 + (code>>10),0xDC00 + (code&0x3ff)));
					}
				}

				tw.Write("endbfchar\r\nendcmap CMapName currentdict /CMap defineresource pop end end");

				// streamに吐く
				tw.Flush();

				// WriterStreamObject経由で吐く
				WriterStreamObject wso = new WriterStreamObject(this);
				((IWriter)wso).Write(strm);
			}
		}
		#endregion

		#region ImageObjectを書いたときに使うやつ
		/// <summary>
		/// ImageObject を書いたときに使うやつ
		/// </summary>
		private class WriterImageObject : ImageObject, IWriter
		{
            /// <summary>
			/// インスタンスを生成します。
			/// </summary>
			/// <param name="obj">クローンを作成する ImageObject </param>
			public WriterImageObject(PDFObject obj)
			{
				obj.CloneTo(this);
			}
			void IWriter.Write(Stream strm)
			{
				new WriterStreamObject(this);
			}
		}

		#endregion

		#region constructor
		/// <summary>
		/// Writer インスタンスを初期化します。
		/// </summary>
		public Writer()
		{
		}

		/// <summary>
		/// このドキュメントに従って初期化します。
		/// </summary>
		/// <param name="doc">ドキュメント。</param>
		/// <param name="strm">出力先。</param>
		public Writer(Document doc ,Stream strm)
		{
			m_Document = doc;
			m_Stream = strm;
		}
		#endregion

		#region property method
		/// <summary>
		/// 対象Documentを取得/設定します。
		/// </summary>
		public Document Document
		{
			get { return m_Document; }
			set { m_Document = value; }
		}

		/// <summary>
		/// 出力先を取得/設定します。
		/// </summary>
		public Stream Stream
		{
			get { return m_Stream; }
			set { m_Stream = value; }
		}
		#endregion

		#region method
		/// <summary>
		/// 溜まっているオブジェクトを吐きます。
		/// </summary>
		public void Flush()
		{
			// Writes only page and content objects that are not yet out, committing each first and
			// disposing it once written; all other objects wait for Close.
			WriteHeader();
		
			IWriter w;

			foreach(PDFObject pdfobj in m_Document.Objects)
			{
				// このオブジェクトが出力されていないか?
				if (!m_FlushObjects.Contains(pdfobj.Number))
				{
					// Page and Content
					if (pdfobj is PageObject ||pdfobj is ContentObject)
					{
						pdfobj.Commit();

						// The offset comes from the stream's current position, so the stream must
						// support Seek. It is recorded before writing so the xref points at the "N
						// 0 obj" line.
						m_FlushObjects.Add(pdfobj.Number,(int)m_Stream.Seek(0,SeekOrigin.Current));

						w = null;

						// StreamObject
						if(pdfobj is StreamObject)
						{
							
							if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
							{
								pdfobj.Encrypt = m_Document.Encrypt;
							}
							w = new WriterStreamObject(pdfobj);
						}
						// PDFObject
						else
						{
							if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
							{
								// With encryption on, object 3 whose text contains "(Encrypt)" is
								// written by the encryptor's own WriteDictionary instead of a
								// wrapper; its offset is already recorded.
								if(pdfobj.Number == 3 && pdfobj.ToString().IndexOf("(Encrypt)")>0)
								{
									m_Document.Encrypt.WriteDictionary(m_Stream);
									continue;
								}
								else if(pdfobj.ToString().IndexOf("(Info)")>0 ||
									pdfobj.ToString().IndexOf("(Font)")>0 ||
									pdfobj.ToString().IndexOf("(CIDFontType2)")>0)
								{
									pdfobj.Encrypt = m_Document.Encrypt;
								}
							}
							w = new WriterPDFObject(pdfobj);
						}
						w.Write(m_Stream);
						// The offset entry added above keeps Close from touching this disposed
						// object again.
						pdfobj.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// 出力先を閉じます。
		/// </summary>
		public void Close()
		{
			// Every object not yet written is committed in a first pass, so all commits finish
			// before any object is serialized.
			WriteHeader();

			// まず、オブジェクトを全部作っておく。
			foreach(PDFObject pdfobj in m_Document.Objects)
			{
				// このオブジェクトが出力されていないか?
				if (!m_FlushObjects.Contains(pdfobj.Number))
				{
					// Commit を呼ぶ。
					pdfobj.Commit();
				}
			}

			IWriter w;

			// オブジェクトを吐く。
			foreach(PDFObject pdfobj in m_Document.Objects)
			{
				// このオブジェクトが出力されていないか?
				if (!m_FlushObjects.Contains(pdfobj.Number))
				{
					m_FlushObjects.Add(
						pdfobj.Number,
						(int)m_Stream.Seek(0,SeekOrigin.Current));

					w = null;

					// FontFileObjectはStreamobjectから派生しているが。。。
					if(pdfobj is FontObject.FontFileObject)
					{
						if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
						{
							pdfobj.Encrypt = m_Document.Encrypt;
						}
						w = new WriterFontFileObject(pdfobj);
					}

					// FontOb自体にバイナリを持つので先に判定
					else if(pdfobj is FontObject.ToUnicodeObject)
					{
						if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
						{
							pdfobj.Encrypt = m_Document.Encrypt;
						}
						w = new WriterToUnicodeObject(pdfobj);
					}

					// ToUnicodeなどもBinaryStreamから派生しているが。。。
					else if(pdfobj is BinaryStreamObject)
					{
						if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
						{
							pdfobj.Encrypt = m_Document.Encrypt;
						}
						w = new WriterBinaryStreamObject(pdfobj);
					}

					// PageやContentはStreamObjectから派生していない。
					// StreamObject
					else if(pdfobj is StreamObject)
					{
						if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
						{
							pdfobj.Encrypt = m_Document.Encrypt;
						}
						w = new WriterStreamObject(pdfobj);
					}

					// PDFObject
					else
					{
						if(m_Document.Encrypt != null && m_Document.Encrypt.IsEncrypt)
						{
							if(pdfobj.Number == 3 && pdfobj.ToString().IndexOf("(Encrypt)")>0)
							{
								m_Document.Encrypt.WriteDictionary(m_Stream);
								continue;
							}
							else if(pdfobj.ToString().IndexOf("(Info)")>0 ||
								pdfobj.ToString().IndexOf("(Font)")>0 ||
								pdfobj.ToString().IndexOf("(CIDFontType2)")>0)
							{
								pdfobj.Encrypt = m_Document.Encrypt;
							}
						}
						w = new WriterPDFObject(pdfobj);
					}
					w.Write(m_Stream);
				}
			}

			// XRefを書く。
			int xref = (int)m_Stream.Seek(0,SeekOrigin.Current);
			{
				// xref
				{
					StringBuilder sb = new StringBuilder();
					// Entry i is looked up by object number i, so numbers are expected to run from
					// 1 without gaps. Entry 0 is the free-list head "0000000000 65535 f"; the
					// others read like "0000000123 00000 n", with ten-digit offsets.
					sb.AppendFormat("xref\r\n0 {0}\r\n" ,m_FlushObjects.Count);

					for ( int i=0;i<m_FlushObjects.Count;i++ )
						sb.AppendFormat(
							"{0:D10} {1}\r\n",
							(int)m_FlushObjects[i],
							 (i==0 ? "65535 f" : "00000 n") );

					byte[] line = Encoding.ASCII.GetBytes(sb.ToString());
					m_Stream.Write(line,0,line.Length);
				}

				// xref_end
				{
					PDFObject objRoot = m_Document.Objects.FindObject(typeof(RootObject));

					StringBuilder sb = new StringBuilder();
					// /Size counts the document's objects plus entry 0.
					sb.Append("trailer\r\n<<\r\n/Size " +(m_Document.Objects.Count+1)+ "\r\n/Root "+objRoot.Number + " 0 R\r\n");

					PDFObject objInfo = m_Document.Objects.FindObject(typeof(InfoObject));
					if(objInfo!=null)
						sb.Append("/Info " + objInfo.Number + " 0 R\r\n");

					if(m_Document.Encrypt!=null  && m_Document.Encrypt.IsEncrypt)
					{
						// When encrypting, the file ID is written twice inside /ID, and /Encrypt
						// references the encryptor's object number.
						sb.Append("/ID [<" + m_Document.Encrypt.FileID + "> <" + m_Document.Encrypt.FileID + ">]\r\n");
						sb.Append("/Encrypt " + m_Document.Encrypt.Number + " 0 R\r\n");
					}
					sb.Append( ">>\r\n" );

					// startxref gives the offset captured just before the xref section. The stream
					// is closed after the trailer, so this Writer cannot write again.
					sb.AppendFormat( "startxref\r\n{0}\r\n%%EOF\r\n" , xref);

					byte[] line = Encoding.ASCII.GetBytes(sb.ToString());
					m_Stream.Write(line,0,line.Length);
					m_Stream.Close();
				}
			}
		}
		#endregion

		/// <summary>
		/// Document に 従って出力先に出力します。
		/// </summary>
		/// <param name="doc">ドキュメント。</param>
		/// <param name="strm">出力先。</param>
		public static void Write(Document doc,Stream strm)
		{
			// One-shot output: writes every object of doc, then the xref and trailer, and closes
			// strm.
			Writer w = new Writer(doc,strm);
			w.Close();
		}

		/// <summary>
		/// ヘッダを書きます。
		/// </summary>
		protected void WriteHeader()
		{
			// Makes the header and the entry for object 0 happen once, even when Flush runs before
			// Close.
			if (m_HeaderWritten)
				return;

			m_HeaderWritten = true;

			m_FlushObjects.Add(0,0);

			// The version is formatted with one decimal under invariant culture, so 1.4 gives
			// "%PDF-1.4" whatever the thread culture.
			byte[] line = Encoding.ASCII.GetBytes(
					string.Format( System.Globalization.CultureInfo.InvariantCulture, "%PDF-{0:0.0}\r\n" , m_Document.Version));
			m_Stream.Write( line , 0 , line.Length );
		}

		/// <summary>
		/// IWriter インターフェイス
		/// </summary>
		internal interface IWriter
		{
			/// <summary>
			/// ストリームに書き出します。
			/// </summary>
			/// <param name="strm">出力先のストリーム</param>
			void Write(Stream strm);
		}
	}
}
