/*
 * Maps 16-bit Unicode code points to CIDs in four CJK character collections by reading CMap files
 * the first time each collection is needed. The results go into shared static tables guarded by
 * one lock. CheckOrderingType turns those tables and a fixed substitute list into flags, GetCode
 * picks one collection from such flags, and GetFontName probes a fallback font for each collection
 * once and caches the outcome.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// Unicode から Adobe の CJK 文字コレクションの CID を求めます。
	/// CMap は poppler-data のものを実行時に読みます。
	/// </summary>
	public static class AdobeCmap
	{
		/// <summary>
		/// 文字コレクションの種類
		/// </summary>
		[Flags]
		public enum OrderingType
		{
			Japan1 = 0x01,
			GB1 = 0x02,
			CNS1 = 0x04,
			Korea1 = 0x08,
			/// <summary>
			/// The four collection flags sit in bits 0–3 in the same order as s_Orderings, so an
			/// index i stands for flag 1 &lt;&lt; i.
			/// </summary>
			Mask_CJK = Japan1 | GB1 | CNS1 | Korea1,
			Ascii = 0x10,
			Katakana = 0x20,
			/// <summary>
			/// Substitute flags are the collection flags shifted left by 8; CheckOrderingType
			/// relies on this layout.
			/// </summary>
			Substitute_Japan1 = 0x100,
			Substitute_GB1 = 0x200,
			Substitute_CNS1 = 0x400,
			Substitute_Korea1 = 0x800,
			Mask_Substitute = Substitute_Japan1 | Substitute_GB1 | Substitute_CNS1 | Substitute_Korea1,
		}

		private const string CMAP_DIR = "/usr/share/poppler/cMap";

		/// <summary>
		/// These arrays are parallel: entry i of each belongs to the same collection.
		/// </summary>
		private static readonly OrderingType[] s_Orderings = { OrderingType.Japan1, OrderingType.GB1, OrderingType.CNS1, OrderingType.Korea1 };
		private static readonly string[] s_CmapNames = { "UniJIS-UCS2-H", "UniGB-UCS2-H", "UniCNS-UCS2-H", "UniKS-UCS2-H" };
		private static readonly string[] s_FontNames = { "MS Gothic", "SimSun", "MingLiU", "Gulim" };
		private static readonly int[] s_CodePages = { 932, 936, 950, 949 };

		// Windows のコードページと Adobe の CMap で字形が食い違う文字(範囲は "-")
		private static readonly string[] s_Substitutes = {
			// 〜～ ‖∥ −－ ¢￠ £￡ ¬￢, NEC 特殊文字(13 区), NEC 選定 IBM 拡張・IBM 拡張の非漢字と互換漢字
			"301C FF5E 2016 2225 2212 FF0D 00A2 FFE0 00A3 FFE1 00AC FFE2 " +
			"2116 2121 2160-2169 2211 221A 221F 2220 2229-222A 222E 22A5 22BF 2460-2473 301D 301F 3231-3232 3239 32A4-32A8 " +
			"3303 330D 3314 3318 3322-3323 3326-3327 332B 3336 333B 3349-334A 334D 3351 3357 337B-337E 338E-338F 339C-339E 33A1 33C4 33CD " +
			"2170-2179 2235 F929 F9DC FA0E-FA2D FF02 FF07 FFE4",
			// —― ·・ ～〜
			"2014 2015 00B7 30FB FF5E 301C",
			// ／＼ 十卅 の重複
			"FF0F FF3C 5341 5345",
			// ∥ ～
			"2225 FF5E" };

		/// <summary>
		/// A null slot means that collection's CMap is not loaded yet.
		/// </summary>
		private static int[][] s_Maps = new int[4][];
		private static BitArray[] s_SubstituteMaps;
		private static string[] s_Fonts = new string[4];
		/// <summary>
		/// Set before probing, so a failed or missing font is not probed again.
		/// </summary>
		private static bool[] s_FontChecked = new bool[4];
		private static object s_Sync = new object();

		/// <summary>
		/// Unicode の CID を返します。無ければ 0 です。
		/// </summary>
		public static int GetCode(ushort unicode, OrderingType type)
		{
			int i = IndexOf(type);
			// When several collection flags are set, the first in s_Orderings order wins. A code
			// point missing from the CMap, or a missing file, gives 0.
			return i == -1 ? 0 : GetMap(i)[unicode];
		}

		/// <summary>
		/// 文字を表示できる文字コレクションなどのフラグを返します。
		/// </summary>
		public static OrderingType CheckOrderingType(uint c, bool forLinkFont)
		{
			OrderingType type = 0;
			for (int i = 0; i < s_Orderings.Length; i++)
			{
				// Code points outside 16 bits get no collection flag.
				if (c < 0x10000 && GetMap(i)[c] != 0)
				{
					type |= s_Orderings[i];
					if (forLinkFont && GetSubstitutes()[i][(int)c])
					{
						// Example: i = 2 gives 0x100 << 2 = 0x400, which is Substitute_CNS1.
						type |= (OrderingType)((int)OrderingType.Substitute_Japan1 << i);
					}
				}
			}
			if (c >= 0x20 && c <= 0xff)
			{
				type |= OrderingType.Ascii;
			}
			if (c >= 0xff61 && c <= 0xff9f)
			{
				type |= OrderingType.Katakana;
			}
			return type;
		}

		/// <summary>
		/// 文字コレクションの代替フォント名を返します。使えるフォントが無ければ null です。
		/// </summary>
		public static string GetFontName(OrderingType type)
		{
			for (int i = 0; i < s_Orderings.Length; i++)
			{
				if ((type & s_Orderings[i]) == 0) continue;
				// The probe runs under the lock, so concurrent callers wait for the first result.
				lock (s_Sync)
				{
					if (!s_FontChecked[i])
					{
						s_FontChecked[i] = true;
						// fontconfig が選ぶフォントがそのコードページを持つときだけ使う
						try
						{
							using (FontReader fr = new FontReader(s_FontNames[i], null, new Hashtable()))
							{
								fr.Load(true);
								if (Array.IndexOf(fr.CodePage, s_CodePages[i]) != -1)
								{
									s_Fonts[i] = s_FontNames[i];
								}
							}
						}
						catch (System.Exception)
						{
						}
					}
					// Returns the first flagged collection that has a usable font; flagged
					// collections without one are skipped.
					if (s_Fonts[i] != null)
					{
						return s_Fonts[i];
					}
				}
			}
			return null;
		}

		private static int IndexOf(OrderingType type)
		{
			for (int i = 0; i < s_Orderings.Length; i++)
			{
				if ((type & s_Orderings[i]) != 0) return i;
			}
			return -1;
		}

		private static int[] GetMap(int i)
		{
			lock (s_Sync)
			{
				if (s_Maps[i] == null)
				{
					int[] map = new int[0x10000];
					// The directory is the base path plus "Adobe-" and the enum name, for example
					// Adobe-Japan1.
					LoadCmap(Path.Combine(CMAP_DIR, "Adobe-" + s_Orderings[i]), s_CmapNames[i], map);
					s_Maps[i] = map;
				}
				return s_Maps[i];
			}
		}

		/// <summary>
		/// CMap ファイルの cidrange / cidchar を読みます(usecmap も辿ります)。
		/// </summary>
		private static void LoadCmap(string dir, string name, int[] map)
		{
			string path = Path.Combine(dir, name);
			if (!File.Exists(path))
			{
				// A missing file leaves the map all zeros, so every lookup reports no CID.
				return;
			}
			string section = "";
			foreach (string line in File.ReadAllLines(path))
			{
				// Splitting on angle brackets as well as whitespace turns "<3000> <3002> 633" into
				// three tokens.
				string[] t = line.Split(new char[] { ' ', '\t', '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
				if (t.Length == 0 || t[0].StartsWith("%")) continue;
				string last = t[t.Length - 1];
				if (last == "usecmap")
				{
					// The base CMap is loaded where usecmap appears; mappings read after it
					// overwrite its entries.
					LoadCmap(dir, t[0].TrimStart('/'), map);
				}
				else if (last.StartsWith("begin") || last.StartsWith("end"))
				{
					// Every begin… or end… token resets the section, so only lines between the
					// matching begin and end are read.
					section = last;
				}
				else if (section == "begincidrange" && t.Length == 3)
				{
					int start = int.Parse(t[0], NumberStyles.HexNumber);
					int end = int.Parse(t[1], NumberStyles.HexNumber);
					int cid = int.Parse(t[2]);
					for (int c = start; c <= end && c < 0x10000; c++)
					{
						// Example: range 3000–3002 with CID 633 maps 0x3000 to 633, 0x3001 to 634
						// and 0x3002 to 635.
						map[c] = cid + c - start;
					}
				}
				else if (section == "begincidchar" && t.Length == 2)
				{
					int c = int.Parse(t[0], NumberStyles.HexNumber);
					if (c < 0x10000) map[c] = int.Parse(t[1]);
				}
			}
		}

		private static BitArray[] GetSubstitutes()
		{
			lock (s_Sync)
			{
				if (s_SubstituteMaps == null)
				{
					BitArray[] maps = new BitArray[s_Substitutes.Length];
					for (int i = 0; i < maps.Length; i++)
					{
						maps[i] = new BitArray(0x10000);
						foreach (string r in s_Substitutes[i].Split(' '))
						{
							// A single code has no '-', so start and end are the same value.
							string[] se = r.Split('-');
							int start = int.Parse(se[0], NumberStyles.HexNumber);
							int end = int.Parse(se[se.Length - 1], NumberStyles.HexNumber);
							for (int c = start; c <= end; c++) maps[i][c] = true;
						}
					}
					s_SubstituteMaps = maps;
				}
				return s_SubstituteMaps;
			}
		}
	}
}
