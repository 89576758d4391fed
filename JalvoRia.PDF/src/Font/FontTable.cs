/*
 * Wraps one raw TrueType table and parses the fields the font code needs. FontReader.LoadTable
 * creates each table, and SetData stores the bytes and checksum and then calls Parse. For hmtx,
 * loca and glyf, Parse reads tables already loaded on the same reader, so they depend on load
 * order. CmapTable maps code points to glyph numbers and HmtxTable gives advance widths. LocaTable
 * and GlyfTable together cut out one glyph's bytes, while Write and Read return table bytes
 * unchanged.
 */
using System;
using System.IO;

using JalvoRia.PDF.Objects;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// TrueType のテーブル 1 つ分の生データです。
	/// </summary>
	internal class FontTable : ObjectBase
	{
		// CloneTo でコピーされるよう private にしない
		protected string m_ID;
		protected byte[] m_Data;
		protected uint m_CheckSum;

		public FontTable(string id)
		{
			m_ID = id;
		}

		/// <summary>
		/// テーブルのタグ(4 文字)
		/// </summary>
		public string ID
		{
			get { return m_ID; }
		}

		/// <summary>
		/// テーブルディレクトリのチェックサム
		/// </summary>
		public uint CheckSum
		{
			get { return m_CheckSum; }
		}

		/// <summary>
		/// 生データをセットして解析します。
		/// </summary>
		internal void SetData(byte[] data, uint checkSum, FontReader reader)
		{
			// Data must be set before Parse, because subclasses read m_Data there.
			m_Data = data;
			m_CheckSum = checkSum;
			Parse(reader);
		}

		/// <summary>
		/// 生データから値を取り出します。
		/// </summary>
		protected virtual void Parse(FontReader reader)
		{
		}

		/// <summary>
		/// 生データをそのまま書き出し、書いたバイト数を返します。
		/// </summary>
		public virtual int Write(Stream strm)
		{
			strm.Write(m_Data, 0, m_Data.Length);
			return m_Data.Length;
		}

		/// <summary>
		/// 生データのコピーを返します。
		/// </summary>
		public byte[] Read()
		{
			// A clone is returned, so callers can modify the bytes without changing the table.
			return (byte[])m_Data.Clone();
		}

		/// <summary>
		/// 生データの一部のコピーを返します。
		/// </summary>
		public byte[] Read(int offset, int length)
		{
			byte[] buf = new byte[length];
			// Array.Copy throws if offset plus length runs past the table.
			Array.Copy(m_Data, offset, buf, 0, length);
			return buf;
		}
	}

	/// <summary>
	/// head テーブル
	/// </summary>
	internal class HeadTable : FontTable
	{
		public ushort unitsPerE;
		public short xMin, yMin, xMax, yMax;
		public ushort macStyle;
		public short indexToLocFormat;

		public HeadTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			// Fixed offsets of the head layout are used. indexToLocFormat later chooses the loca
			// entry size.
			unitsPerE        = BitConverter2.ToUInt16(m_Data, 18);
			xMin             = BitConverter2.ToInt16(m_Data, 36);
			yMin             = BitConverter2.ToInt16(m_Data, 38);
			xMax             = BitConverter2.ToInt16(m_Data, 40);
			yMax             = BitConverter2.ToInt16(m_Data, 42);
			macStyle         = BitConverter2.ToUInt16(m_Data, 44);
			indexToLocFormat = BitConverter2.ToInt16(m_Data, 50);
		}
	}

	/// <summary>
	/// hhea テーブル
	/// </summary>
	internal class HheaTable : FontTable
	{
		public short ascent, descent;
		public ushort advanceWidthMax;
		public ushort numberOfHMetrics;

		public HheaTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			ascent           = BitConverter2.ToInt16(m_Data, 4);
			descent          = BitConverter2.ToInt16(m_Data, 6);
			advanceWidthMax  = BitConverter2.ToUInt16(m_Data, 10);
			// numberOfHMetrics tells HmtxTable how many glyphs have their own advance entry.
			numberOfHMetrics = BitConverter2.ToUInt16(m_Data, 34);
		}
	}

	/// <summary>
	/// maxp テーブル
	/// </summary>
	internal class MaxpTable : FontTable
	{
		public ushort numGlyphs;

		public MaxpTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			numGlyphs = BitConverter2.ToUInt16(m_Data, 4);
		}
	}

	/// <summary>
	/// hmtx テーブル
	/// </summary>
	internal class HmtxTable : FontTable
	{
		protected int m_HMetricCount;
		protected int m_NumGlyphs;

		public HmtxTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			// Both values come from tables the reader loaded earlier. Without them, every index
			// counts as invalid.
			m_HMetricCount = reader.hhea.numberOfHMetrics;
			m_NumGlyphs    = reader.maxp.numGlyphs;
		}

		/// <summary>
		/// グリフの送り幅を返します。不正なグリフなら -1 です。
		/// </summary>
		public int GetWidth(int glyphIdx)
		{
			if (glyphIdx < 0 || glyphIdx >= m_NumGlyphs)
			{
				return -1;
			}
			// Glyphs past the last full metric reuse its advance. With 3 metrics, glyph 10 reads
			// entry 2 at byte 8.
			if (glyphIdx >= m_HMetricCount)
			{
				glyphIdx = m_HMetricCount - 1;
			}
			// Each entry is 4 bytes, and the advance is its first 2.
			return BitConverter2.ToUInt16(m_Data, glyphIdx * 4);
		}
	}

	/// <summary>
	/// cmap テーブル(format 4 と format 12)
	/// </summary>
	internal class CmapTable : FontTable
	{
		protected int m_Format4 = -1;
		protected int m_Format12 = -1;

		public CmapTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			int count = BitConverter2.ToUInt16(m_Data, 2);
			for (int i = 0; i < count; i++)
			{
				// Encoding records are 8 bytes each from offset 4: platform, encoding, subtable
				// offset.
				int platformID = BitConverter2.ToUInt16(m_Data, 4 + i * 8);
				int encodingID = BitConverter2.ToUInt16(m_Data, 6 + i * 8);
				int offset     = (int)BitConverter2.ToUInt32(m_Data, 8 + i * 8);

				// Unicode のサブテーブルだけを使う
				if (platformID != 0 && !(platformID == 3 && (encodingID == 1 || encodingID == 10)))
				{
					continue;
				}
				int format = BitConverter2.ToUInt16(m_Data, offset);
				// Only the first subtable of each format among the accepted records is kept.
				if (format == 4 && m_Format4 == -1)
				{
					m_Format4 = offset;
				}
				else if (format == 12 && m_Format12 == -1)
				{
					m_Format12 = offset;
				}
			}
		}

		/// <summary>
		/// 文字のグリフ番号を返します。無ければ -1 です。
		/// </summary>
		public int GetGlyphIndex(uint c)
		{
			int glyph = 0;
			// When a format 12 subtable exists it is the only one consulted, because it also
			// covers code points above 0xFFFF.
			if (m_Format12 != -1)
			{
				glyph = GetFormat12(c);
			}
			else if (m_Format4 != -1 && c <= 0xffff)
			{
				glyph = GetFormat4((int)c);
			}
			// Glyph 0 and a miss both become -1 for callers.
			return glyph == 0 ? -1 : glyph;
		}

		private int GetFormat4(int c)
		{
			// segCountX2 is twice the segment count. endCode starts at 14, and a 2-byte pad
			// separates it from startCode.
			int segX2  = BitConverter2.ToUInt16(m_Data, m_Format4 + 6);
			int ends   = m_Format4 + 14;
			int starts = ends + segX2 + 2;
			int deltas = starts + segX2;
			int ranges = deltas + segX2;

			// endCode >= c となる最初のセグメント
			int lo = 0, hi = segX2 / 2 - 1;
			// Binary search for the first segment whose endCode is at least c. It ends with lo
			// equal to hi.
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (BitConverter2.ToUInt16(m_Data, ends + mid * 2) < c) lo = mid + 1;
				else hi = mid;
			}
			int start = BitConverter2.ToUInt16(m_Data, starts + lo * 2);
			// The found segment may start above c, which means c falls in a gap.
			if (c < start || BitConverter2.ToUInt16(m_Data, ends + lo * 2) < c)
			{
				return 0;
			}
			int delta = BitConverter2.ToUInt16(m_Data, deltas + lo * 2);
			int rangeOffset = BitConverter2.ToUInt16(m_Data, ranges + lo * 2);
			if (rangeOffset == 0)
			{
				// The delta wraps modulo 65536. For c 0x41 and delta 0xFFE3: (65 + 65507) & 0xFFFF
				// is 36.
				return (c + delta) & 0xffff;
			}
			// idRangeOffset is measured in bytes from its own slot, so the glyph array entry is
			// found relative to ranges + lo * 2.
			int glyph = BitConverter2.ToUInt16(m_Data, ranges + lo * 2 + rangeOffset + (c - start) * 2);
			return glyph == 0 ? 0 : (glyph + delta) & 0xffff;
		}

		private int GetFormat12(uint c)
		{
			int groups = m_Format12 + 16;
			// The group count is at offset 12, and 12-byte groups (start, end, first glyph) begin
			// at offset 16.
			int lo = 0, hi = (int)BitConverter2.ToUInt32(m_Data, m_Format12 + 12) - 1;
			while (lo <= hi)
			{
				int mid = (lo + hi) / 2;
				int p = groups + mid * 12;
				if (c < BitConverter2.ToUInt32(m_Data, p)) hi = mid - 1;
				else if (c > BitConverter2.ToUInt32(m_Data, p + 4)) lo = mid + 1;
				else return (int)(BitConverter2.ToUInt32(m_Data, p + 8) + c - BitConverter2.ToUInt32(m_Data, p));
			}
			return 0;
		}
	}

	/// <summary>
	/// loca テーブル
	/// </summary>
	internal class LocaTable : FontTable
	{
		protected bool m_Long;

		public LocaTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			// Any nonzero format means 4-byte offsets.
			m_Long = reader.head.indexToLocFormat != 0;
		}

		/// <summary>
		/// glyf テーブル内のグリフの位置を返します。
		/// </summary>
		public int glyphDataOffset(int gid)
		{
			// Short entries store half the offset, so 0x0040 means byte 128.
			return m_Long ? (int)BitConverter2.ToUInt32(m_Data, gid * 4) : BitConverter2.ToUInt16(m_Data, gid * 2) * 2;
		}
	}

	/// <summary>
	/// glyf テーブル
	/// </summary>
	internal class GlyfTable : FontTable
	{
		protected LocaTable m_Loca;

		public GlyfTable(string id) : base(id)
		{
		}

		protected override void Parse(FontReader reader)
		{
			m_Loca = reader.loca;
		}

		/// <summary>
		/// グリフのデータのコピーを返します。
		/// </summary>
		public byte[] GetData(int gid)
		{
			int offset = m_Loca.glyphDataOffset(gid);
			// The length is the gap to the next entry. An empty glyph gives an empty array.
			return Read(offset, m_Loca.glyphDataOffset(gid + 1) - offset);
		}
	}
}
