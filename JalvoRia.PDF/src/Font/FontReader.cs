/*
 * Locates a TrueType face by family name or file path and loads its tables for PDF font output.
 * Load strips the style and ":LINK" suffixes from the name and resolves it to a file and face
 * number. Linked names come from the caller's table, file names from a font-folder search, and
 * family names from fontconfig's fc-match. It then reads the table directory and builds the table
 * objects in dependency order. From the name table it derives the PostScript and full names, from
 * OS/2 the supported code pages, and it also works out which requested style the face lacks and
 * must emulate. Resolutions are cached in a locked static table shared by all instances.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// TrueType(TTC を含む)フォントファイルを読みます。
	/// </summary>
	internal class FontReader : IDisposable
	{
		// 解決済みのフォント名 → { ファイル, フェイス番号 }
		private static Hashtable s_Resolved = new Hashtable();

		// ulCodePageRange1 のビット → コードページ
		private static readonly int[] s_CodePageBits = {
			0, 1252, 1, 1250, 2, 1251, 3, 1253, 4, 1254, 5, 1255, 6, 1256, 7, 1257, 8, 1258,
			16, 874, 17, 932, 18, 936, 19, 949, 20, 950 };

		// Windows の CJK フォント名(空白なし・小文字の先頭一致) → 言語
		private static readonly string[] s_CjkFamilies = {
			"msgothic", "ja", "mspgothic", "ja", "msuigothic", "ja", "msmincho", "ja", "mspmincho", "ja",
			"meiryo", "ja", "yugothic", "ja", "yumincho", "ja",
			"simsun", "zh-cn", "nsimsun", "zh-cn", "simhei", "zh-cn", "microsoftyahei", "zh-cn", "kaiti", "zh-cn", "fangsong", "zh-cn",
			"mingliu", "zh-tw", "pmingliu", "zh-tw", "microsoftjhenghei", "zh-tw", "dfkai", "zh-tw",
			"gulim", "ko", "dotum", "ko", "batang", "ko", "gungsuh", "ko", "malgungothic", "ko",
			"宋体", "zh-cn", "新宋体", "zh-cn", "黑体", "zh-cn", "微软雅黑", "zh-cn", "楷体", "zh-cn",
			"細明體", "zh-tw", "新細明體", "zh-tw", "標楷體", "zh-tw", "微軟正黑體", "zh-tw" };

		/// <summary>
		/// Keeps any ",Bold" or ":LINK" suffix, which Load and Resolve parse again on each use.
		/// </summary>
		protected string m_FontName;
		/// <summary>
		/// Only used as the last fallback for the PostScript name.
		/// </summary>
		protected FontReader m_Parent;
		/// <summary>
		/// Consulted only for names ending in ":LINK", keyed by the lowercased name including that
		/// suffix.
		/// </summary>
		protected Hashtable m_FontFiles;
		protected bool m_Embed;
		/// <summary>
		/// The requested styles that the face's head.macStyle does not provide.
		/// </summary>
		protected FontStyle m_Emulate;
		protected string m_PsName;
		protected string m_FullName;
		/// <summary>
		/// Windows code pages whose OS/2 ulCodePageRange1 bit is set, in the order of
		/// s_CodePageBits.
		/// </summary>
		protected int[] m_CodePage;

		/// <summary>
		/// Load fills these fields. A table the font lacks stays null.
		/// </summary>
		public HeadTable head;
		public HheaTable hhea;
		public MaxpTable maxp;
		public HmtxTable hmtx;
		public CmapTable cmap;
		public LocaTable loca;
		public GlyfTable glyf;
		public FontTable cvt, fpgm, prep, post;

		public FontReader(string fontName, FontReader parent, Hashtable fontFiles)
		{
			m_FontName = fontName;
			m_Parent = parent;
			m_FontFiles = fontFiles;
		}

		/// <summary>
		/// テーブルを読み込み、フォントに無いので模擬するスタイルを返します。
		/// </summary>
		public FontStyle Load(bool embed)
		{
			m_Embed = embed;
			// head is only set by a finished Load, so later calls skip all file work and return
			// the cached style. Only m_Embed is updated.
			if (head != null)
			{
				return m_Emulate;
			}

			FontStyle style;
			bool link;
			SplitName(m_FontName, out style, out link);
			// Resolution goes through the shared cache, so a failed lookup is remembered and
			// throws again here without another search.
			string[] file = Resolve(m_FontName, m_FontFiles);
			if (file == null)
			{
				throw new FileNotFoundException("TrueType font not found: " + m_FontName, m_FontName);
			}

			byte[] name, os2;
			using (FileStream strm = new FileStream(file[0], FileMode.Open, FileAccess.Read))
			{
				// file[1] is the face number within a collection; every single-face path yields
				// "0".
				Hashtable dir = ReadDirectory(strm, int.Parse(file[1]));
				if (dir == null)
				{
					throw new NotSupportedException("not a TrueType (glyf) font: " + file[0]);
				}
				// Order matters: hmtx parses with hhea and maxp, loca with head, and glyf with
				// loca, all taken from this reader.
				head = (HeadTable)LoadTable(strm, dir, new HeadTable("head"));
				hhea = (HheaTable)LoadTable(strm, dir, new HheaTable("hhea"));
				maxp = (MaxpTable)LoadTable(strm, dir, new MaxpTable("maxp"));
				hmtx = (HmtxTable)LoadTable(strm, dir, new HmtxTable("hmtx"));
				cmap = (CmapTable)LoadTable(strm, dir, new CmapTable("cmap"));
				loca = (LocaTable)LoadTable(strm, dir, new LocaTable("loca"));
				glyf = (GlyfTable)LoadTable(strm, dir, new GlyfTable("glyf"));
				cvt  = LoadTable(strm, dir, new FontTable("cvt "));
				fpgm = LoadTable(strm, dir, new FontTable("fpgm"));
				prep = LoadTable(strm, dir, new FontTable("prep"));
				post = LoadTable(strm, dir, new FontTable("post"));
				// name and OS/2 are read only as raw bytes, consumed below and not kept.
				name = ReadTable(strm, dir, "name");
				os2  = ReadTable(strm, dir, "OS/2");
			}

			// If name ID 6 leaves no usable ASCII characters, the full name is tried, then the
			// parent's AsciiName.
			m_FullName = GetName(name, 4);
			m_PsName = ToAscii(GetName(name, 6));
			if (m_PsName == "")
			{
				m_PsName = ToAscii(m_FullName);
			}
			if (m_PsName == "" && m_Parent != null)
			{
				m_PsName = m_Parent.AsciiName;
			}

			ArrayList codePages = new ArrayList();
			// ulCodePageRange1 sits at offsets 78 to 81, so the table must be at least 82 bytes
			// long and version 1 or later.
			if (os2 != null && os2.Length >= 82 && BitConverter2.ToUInt16(os2, 0) >= 1)
			{
				uint range1 = BitConverter2.ToUInt32(os2, 78);
				for (int i = 0; i < s_CodePageBits.Length; i += 2)
				{
					// For example, a range whose bits 0 and 17 are set adds the code pages paired
					// with 0 and 17, in table order.
					if ((range1 & (1u << s_CodePageBits[i])) != 0)
					{
						codePages.Add(s_CodePageBits[i + 1]);
					}
				}
			}
			m_CodePage = (int[])codePages.ToArray(typeof(int));

			// macStyle bit 0 is bold and bit 1 italic, matching FontStyle. A request for
			// Bold|Italic on a face with macStyle 1 leaves Italic to emulate.
			m_Emulate = style & ~(FontStyle)(head.macStyle & 3);
			return m_Emulate;
		}

		/// <summary>
		/// BaseFont に使う ASCII のフォント名(name ID 6)
		/// </summary>
		public string AsciiName
		{
			get
			{
				// 埋め込まないときは無いスタイルを名前で指定する
				if (m_Embed || m_Emulate == FontStyle.Regular)
				{
					return m_PsName;
				}
				// For example, "Foo" with Italic emulated gives "Foo,Italic", so the style is
				// named in BaseFont instead of being drawn.
				return m_PsName + "," + StyleName(m_Emulate);
			}
		}

		/// <summary>
		/// フルネーム(name ID 4)
		/// </summary>
		public string FullName
		{
			get { return m_FullName; }
		}

		/// <summary>
		/// フォントが対応するコードページ
		/// </summary>
		public int[] CodePage
		{
			get { return m_CodePage; }
		}

		public void Dispose()
		{
			// Only drops the table references. Because Load tests head, a later Load reads the
			// file again.
			head = null; hhea = null; maxp = null; hmtx = null;
			cmap = null; loca = null; glyf = null;
			cvt = null; fpgm = null; prep = null; post = null;
		}

		/// <summary>
		/// フォントファイルのパスを返します。見つからなければ null です。
		/// </summary>
		public static string GetFilename(string fontName, Hashtable fontFiles)
		{
			// Resolves the name without opening or parsing the font file.
			string[] file = Resolve(fontName, fontFiles);
			return file == null ? null : file[0];
		}

		#region 名前の解決
		/// <summary>
		/// ",Bold" などと ":LINK" を外した名前を返します。
		/// </summary>
		private static string SplitName(string fontName, out FontStyle style, out bool link)
		{
			string name = fontName;
			// The comparison ignores case, and the 5-character suffix is cut before the style is
			// examined.
			link = name.EndsWith(":LINK", StringComparison.OrdinalIgnoreCase);
			if (link)
			{
				name = name.Substring(0, name.Length - 5);
			}
			style = FontStyle.Regular;
			// Only one suffix is removed, so "Foo,Bold,Italic" becomes style Italic with the name
			// "Foo,Bold".
			foreach (FontStyle s in new FontStyle[] { FontStyle.Bold | FontStyle.Italic, FontStyle.Bold, FontStyle.Italic })
			{
				if (name.EndsWith("," + StyleName(s)))
				{
					style = s;
					name = name.Substring(0, name.Length - StyleName(s).Length - 1);
					break;
				}
			}
			return name;
		}

		private static string StyleName(FontStyle style)
		{
			// Needed because ToString of Bold|Italic gives "Bold, Italic", which would never match
			// the ",BoldItalic" suffix.
			return style == (FontStyle.Bold | FontStyle.Italic) ? "BoldItalic" : style.ToString();
		}

		/// <summary>
		/// フォント名から { ファイル, フェイス番号 } を求めます。
		/// </summary>
		private static string[] Resolve(string fontName, Hashtable fontFiles)
		{
			FontStyle style;
			bool link;
			string name = SplitName(fontName, out style, out link);
			if (link)
			{
				// Linked names bypass the cache and always use face 0.
				string file = (string)fontFiles[(name + ":LINK").ToLower()];
				return file == null ? null : new string[] { file, "0" };
			}

			// Style is part of the key, so "Arial,Bold" caches as "Arial|1", separately from
			// "Arial|0".
			string key = name + "|" + (int)style;
			// The static cache is shared across threads, so the lookup and the insert happen under
			// one lock.
			lock (s_Resolved)
			{
				if (!s_Resolved.Contains(key))
				{
					string ext = Path.GetExtension(name).ToLower();
					// A slash or a known font extension marks a path. Anything else is treated as
					// a family name for fc-match.
					bool isFile = name.IndexOf('/') != -1 || ext == ".ttf" || ext == ".ttc" || ext == ".tte";
					// A null result is stored too. Hashtable keeps the key, so Contains stays true
					// and the search is not repeated.
					s_Resolved[key] = isFile ? FindFile(name) : MatchFont(name, style);
				}
				return (string[])s_Resolved[key];
			}
		}

		/// <summary>
		/// ファイル名だけのフォントをフォントフォルダから探します。
		/// </summary>
		private static string[] FindFile(string name)
		{
			// A path that exists is used as given. Otherwise only its file name is searched for.
			if (File.Exists(name))
			{
				return new string[] { Path.GetFullPath(name), "0" };
			}
			string fileName = Path.GetFileName(name);
			string[] dirs = {
				"/usr/share/fonts", "/usr/local/share/fonts",
				Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts") };
			foreach (string dir in dirs)
			{
				// GetFolderPath can return an empty string when a folder is unavailable, so empty
				// and missing folders are skipped.
				if (dir == "" || !Directory.Exists(dir)) continue;
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					// The comparison ignores case. The first hit across the folders, in the listed
					// order, wins.
					if (string.Compare(Path.GetFileName(f), fileName, true) == 0)
					{
						return new string[] { f, "0" };
					}
				}
			}
			return null;
		}

		/// <summary>
		/// fontconfig(fc-match)でファミリ名から TrueType のフェイスを選びます。
		/// </summary>
		private static string[] MatchFont(string family, FontStyle style)
		{
			StringBuilder pattern = new StringBuilder();
			foreach (char c in family)
			{
				// These characters are special in fontconfig patterns, so a family like "Foo-Bar"
				// is passed as "Foo\-Bar".
				if (c == '-' || c == ':' || c == ',' || c == '\\') pattern.Append('\\');
				pattern.Append(c);
			}
			string lang = GetLang(family);
			if (lang != null) pattern.Append(":lang=" + lang);
			if ((style & FontStyle.Bold) != 0) pattern.Append(":weight=bold");
			if ((style & FontStyle.Italic) != 0) pattern.Append(":slant=italic");

			// -s asks for a sorted list of candidates, and the format prints one
			// "file|index|format" line for each.
			ProcessStartInfo psi = new ProcessStartInfo("fc-match",
				"-s -f \"%{file}|%{index}|%{fontformat}\\n\" \"" + pattern + "\"");
			psi.UseShellExecute = false;
			psi.CreateNoWindow = true;
			psi.RedirectStandardOutput = true;
			psi.StandardOutputEncoding = Encoding.UTF8;
			string output;
			using (Process p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}

			foreach (string line in output.Split('\n'))
			{
				string[] f = line.Split('|');
				// Blank lines and non-TrueType formats such as CFF fonts are skipped, as are files
				// that no longer exist.
				if (f.Length != 3 || f[2] != "TrueType" || !File.Exists(f[0])) continue;
				// Only the low 16 bits of fontconfig's index are kept as the face number.
				string index = (int.Parse(f[1]) & 0xffff).ToString();
				using (FileStream strm = new FileStream(f[0], FileMode.Open, FileAccess.Read))
				{
					// The candidate is accepted only if its face really has glyf and loca tables.
					// Otherwise the next line is tried.
					if (ReadDirectory(strm, int.Parse(index)) != null)
					{
						return new string[] { f[0], index };
					}
				}
			}
			return null;
		}

		/// <summary>
		/// CJK のファミリ名なら fontconfig に渡す言語を返します。
		/// </summary>
		private static string GetLang(string family)
		{
			// Spaces are removed and the name lowercased before matching, so "MS Gothic" becomes
			// "msgothic". "SimSun-ExtB" then loses its suffix and matches "simsun".
			string f = family.Replace(" ", "").ToLower();
			if (f.EndsWith("-exta") || f.EndsWith("-extb"))
			{
				f = f.Substring(0, f.Length - 5);
			}
			for (int i = 0; i < s_CjkFamilies.Length; i += 2)
			{
				// The first table entry whose prefix matches wins.
				if (f.StartsWith(s_CjkFamilies[i])) return s_CjkFamilies[i + 1];
			}
			string lang = null;
			foreach (char c in f)
			{
				// Hangul returns "ko" and kana or fullwidth forms return "ja" at once. Ideographs
				// only tentatively set "ja", so a later Hangul or kana character still decides.
				if ((c >= '\u1100' && c <= '\u11ff') || (c >= '\u3130' && c <= '\u318f') || (c >= '\uac00' && c <= '\ud7af')) return "ko";
				if ((c >= '\u3040' && c <= '\u30ff') || (c >= '\uff01' && c <= '\uff9f')) return "ja";
				if (c >= '\u4e00' && c <= '\u9fff') lang = "ja";
			}
			return lang;
		}
		#endregion

		#region ファイルの読み込み
		/// <summary>
		/// テーブルディレクトリ(タグ → { チェックサム, 位置, 長さ })を読みます。
		/// glyf を持つ TrueType でなければ null です。
		/// </summary>
		private static Hashtable ReadDirectory(Stream strm, int index)
		{
			uint offset = 0;
			// The first 12 bytes are either the sfnt header or a collection header.
			byte[] buf = ReadBytes(strm, 0, 12);
			if (Encoding.ASCII.GetString(buf, 0, 4) == "ttcf")
			{
				// In a collection, the face offsets follow a 12-byte header, 4 bytes each, and the
				// face's own 12-byte header is then read at that offset.
				offset = BitConverter2.ToUInt32(ReadBytes(strm, 12 + 4 * index, 4), 0);
				buf = ReadBytes(strm, offset, 12);
			}
			uint version = BitConverter2.ToUInt32(buf, 0);
			// Any header version other than the two accepted values makes this not a usable face.
			if (version != 0x00010000 && version != 0x74727565)
			{
				return null;
			}
			int count = BitConverter2.ToUInt16(buf, 4);
			// Each directory record is 16 bytes: tag, checksum, offset and length. For example, 10
			// tables take 160 bytes after the header.
			buf = ReadBytes(strm, offset + 12, count * 16);
			Hashtable dir = new Hashtable();
			for (int i = 0; i < count; i++)
			{
				dir[Encoding.ASCII.GetString(buf, i * 16, 4)] = new uint[] {
					BitConverter2.ToUInt32(buf, i * 16 + 4),
					BitConverter2.ToUInt32(buf, i * 16 + 8),
					BitConverter2.ToUInt32(buf, i * 16 + 12) };
			}
			// Faces without glyf and loca, such as CFF outlines, are rejected.
			return dir.Contains("glyf") && dir.Contains("loca") ? dir : null;
		}

		private static byte[] ReadBytes(Stream strm, long offset, int length)
		{
			byte[] buf = new byte[length];
			strm.Seek(offset, SeekOrigin.Begin);
			int pos = 0, n;
			// Stream.Read may return fewer bytes than asked for, so reading repeats. Past the end,
			// the remaining bytes stay zero and no exception is raised.
			while (pos < length && (n = strm.Read(buf, pos, length - pos)) > 0)
			{
				pos += n;
			}
			return buf;
		}

		private static byte[] ReadTable(Stream strm, Hashtable dir, string id)
		{
			uint[] entry = (uint[])dir[id];
			// Table offsets are absolute within the file, so a face inside a collection needs no
			// extra base offset.
			return entry == null ? null : ReadBytes(strm, entry[1], (int)entry[2]);
		}

		private FontTable LoadTable(Stream strm, Hashtable dir, FontTable table)
		{
			byte[] data = ReadTable(strm, dir, table.ID);
			if (data == null)
			{
				return null;
			}
			// The directory checksum is passed along, and so is this reader, so Parse can use
			// tables loaded before it.
			table.SetData(data, ((uint[])dir[table.ID])[0], this);
			return table;
		}

		/// <summary>
		/// name テーブルから文字列を取り出します(Windows の英語名を優先)。
		/// </summary>
		private static string GetName(byte[] name, int nameID)
		{
			if (name == null)
			{
				return null;
			}
			string ret = null;
			int best = 0;
			// Header layout: count at 2, string storage offset at 4, then 12-byte records from
			// offset 6.
			int count = BitConverter2.ToUInt16(name, 2);
			int strOffset = BitConverter2.ToUInt16(name, 4);
			for (int i = 0; i < count; i++)
			{
				int r = 6 + i * 12;
				int platformID = BitConverter2.ToUInt16(name, r);
				int encodingID = BitConverter2.ToUInt16(name, r + 2);
				int language   = BitConverter2.ToUInt16(name, r + 4);
				if (BitConverter2.ToUInt16(name, r + 6) != nameID) continue;

				// Windows US English scores 4, other Windows records 3, the Unicode platform 2 and
				// Macintosh encoding 0 scores 1. Score 0 records are never chosen.
				int score = platformID == 3 ? (language == 0x409 ? 4 : 3) : platformID == 0 ? 2 : (platformID == 1 && encodingID == 0 ? 1 : 0);
				// Only a strictly higher score replaces the result, so the first record among
				// equals is kept.
				if (score <= best) continue;
				// Macintosh records are decoded one byte per character (code page 28591). All
				// others are decoded as UTF-16 big-endian.
				Encoding enc = platformID == 1 ? Encoding.GetEncoding(28591) : Encoding.BigEndianUnicode;
				ret = enc.GetString(name, strOffset + BitConverter2.ToUInt16(name, r + 10), BitConverter2.ToUInt16(name, r + 8));
				best = score;
			}
			return ret;
		}

		/// <summary>
		/// PDF の名前に使える ASCII 文字だけを残します。
		/// </summary>
		private static string ToAscii(string s)
		{
			StringBuilder sb = new StringBuilder();
			if (s != null)
			{
				foreach (char c in s)
				{
					// Keeps printable ASCII except spaces and PDF delimiters, so "MS Gothic"
					// becomes "MSGothic".
					if (c > ' ' && c < '\x7f' && "()<>[]{}/%#".IndexOf(c) == -1) sb.Append(c);
				}
			}
			return sb.ToString();
		}
		#endregion
	}
}
