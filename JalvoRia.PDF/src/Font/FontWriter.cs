/*
 * Builds a reduced TrueType font from a FontReader and writes it as an sfnt stream. SetUsedChar
 * creates rewritten maxp, loca, hhea, hmtx and glyf tables and queues them in write order. The
 * glyf constructor chooses the glyphs to keep; when optimizing, it also renumbers them and the
 * components of composite glyphs. Write lays out the offset table, reserves room for the table
 * directory, streams each table with 4-byte padding, then seeks back to fill in the directory. The
 * glyf table must be written before loca, hmtx and hhea, because its Write fills the loca offsets
 * and hmtx metrics and raises the hhea metric count.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace JalvoRia.PDF.Font
{
	internal class FontWriter
	{
		/// <summary>
		/// Tables in the order they will be written; the directory entries follow the same order.
		/// </summary>
		protected ArrayList m_FontTables;
		protected FontReader m_FontReader;

		public FontWriter(FontReader fontReader)
		{
			m_FontReader   = fontReader;
			m_FontTables = new ArrayList();
		}

		/// <summary>
		/// When optimizing, glyphIdxs gives the new glyph index for each used character, and its
		/// values should be distinct and run from 2 to useChars.Length + 1, since glyphs 0 and 1
		/// keep their places. With dontOptimize, glyphIdxs values are taken as source glyph
		/// indices, and the reader's own metric, hinting and post tables are copied as they are.
		/// </summary>
		public void SetUsedChar(uint[] useChars, int[] glyphIdxs, bool dontOptimize)
		{
			// maxpテーブルをセット
			WriterMaxpTable  maxp = new WriterMaxpTable(m_FontReader);

			// locaテーブルをセット
			WriterLocaTable  loca = new WriterLocaTable(m_FontReader);

			// hheaテーブル
			WriterHheaTable   hhea = new WriterHheaTable(m_FontReader);

			// hmtxテーブル
			WriterHmtxTable   hmtx = new WriterHmtxTable(m_FontReader, hhea);

			// glyfテーブルをセット
			WriterGlyfTable  glyf = new WriterGlyfTable(m_FontReader, dontOptimize, useChars, glyphIdxs, maxp, loca, hmtx); 

			// glyf precedes loca so that loca's offsets exist by the time loca is written.
			Add(m_FontReader.head);
			Add(glyf); 
			Add(loca);

			// Add skips any of these that the reader returns as null.
			if (dontOptimize)
			{
				Add(m_FontReader.hhea);
				Add(m_FontReader.maxp); 
				Add(m_FontReader.hmtx);
				Add(m_FontReader.cvt);
				Add(m_FontReader.fpgm);
				Add(m_FontReader.prep);
				Add(m_FontReader.post);
			}
			else
			{
				// hhea comes after glyf so that the numberOfHMetrics count raised during
				// glyf.Write is in place; maxp already got numGlyphs in the glyf constructor.
				Add(hhea);
				Add(maxp);
				Add(hmtx);
			}
		}

		public void Add(FontTable table)
		{
			if (table != null)
			{
				m_FontTables.Add(table);
			}
		}

		/// <summary>
		/// Needs a seekable stream positioned where the font should start; every directory offset
		/// is relative to that start. Example with 6 tables: searchRange grows 1, 2, 4, 8 and stops
		/// above 6, so entrySelector is 2, searchRange is 4*16 = 64 and rangeShift is 96 - 64 = 32.
		/// </summary>
		public void Write(Stream strm)
		{
			int offset0 = (int)strm.Seek(0, SeekOrigin.Current);

			int ntable = m_FontTables.Count;
			int entrySelector = 0;

			int searchRange = 1;
			int i;
			for (i = 0; i < 32; i++)
			{
				if (searchRange > ntable)
					break;
				searchRange <<= 1;
				entrySelector++;
			}
			entrySelector--;
			searchRange = (searchRange/2) * 16;
			int rangeShift = (ntable*16) - searchRange;

			// sfnt version 1.0, the value used for TrueType outlines.
			BitConverter2.Write(strm, (uint)0x00010000);
			BitConverter2.Write(strm, (ushort)ntable);
			BitConverter2.Write(strm, (ushort)searchRange);
			BitConverter2.Write(strm, (ushort)entrySelector);
			BitConverter2.Write(strm, (ushort)rangeShift);

			int tableIndex = 0;
			int[]  offsets = new int[m_FontTables.Count];
			int[]  lengths = new int[m_FontTables.Count];
		
			long current = strm.Seek(0, SeekOrigin.Current);
			// Skips the 16-byte directory entry of each table; the entries are filled once offsets
			// and lengths are known.
			strm.Seek(ntable*16, SeekOrigin.Current); 

			int off, len;
			foreach(FontTable table in m_FontTables)
			{
				off = (int)strm.Seek(0, SeekOrigin.Current);

				table.Write(strm);

				// off becomes relative to the font start, and len is taken before padding, so the
				// directory records the unpadded length.
				off = off - offset0;
				len = (int)strm.Seek(0, SeekOrigin.Current) - off - offset0;

				offsets[tableIndex] = off;
				lengths[tableIndex] = len;
				tableIndex++;

				// Example: a table ending at 162 gets 2 zero bytes; an already aligned end gives
				// an array of length 4, which is not written.
				byte[]   padding = new byte[4-((off+len) % 4)];
				if (padding.Length != 4)
				{
					strm.Write(padding, 0, padding.Length);
				}
			}

			tableIndex = 0;
			// The stream ends up just after the directory, not at the end of the table data.
			strm.Seek(current, SeekOrigin.Begin);

			foreach(FontTable table in m_FontTables)
			{
				strm.Write(Encoding.ASCII.GetBytes(table.ID), 0, 4);
				BitConverter2.Write(strm, table.CheckSum);
				BitConverter2.Write(strm, (uint)offsets[tableIndex]);
				BitConverter2.Write(strm, (uint)lengths[tableIndex]);
				tableIndex++;
			}
		}

		/// <summary>
		/// Copy of the reader's maxp whose numGlyphs is set by the glyf constructor; Write patches
		/// it into the raw bytes at offset 4, right after the 4-byte version.
		/// </summary>
		private class WriterMaxpTable : MaxpTable
		{
			public WriterMaxpTable(FontReader fontReader):base(fontReader.maxp.ID)
			{
				fontReader.maxp.CloneTo(this);
			}

			public override int Write(Stream strm)
			{
				byte[] data = Read();
				BitConverter2.SetBytes(data, 4, numGlyphs); 

				strm.Write(data, 0, data.Length);

				return data.Length;
			}
		}
		
		/// <summary>
		/// Builds a cmap with a Macintosh format 0 subtable and a Windows Unicode format 4
		/// subtable, each located by an offset from the cmap start.
		/// </summary>
		private class WriterCmapTable : FontTable
		{
			protected ArrayList  m_Formats;

			public WriterCmapTable(FontReader fontReader, char[] useChars, int[] glyphIdxs):base(fontReader.cmap.ID)
			{
				m_Formats = new ArrayList();

				m_Formats.Add(new Format0(1, 0));
				m_Formats.Add(new Format4(3, 1, useChars, glyphIdxs));
			}

			public override int Write(Stream strm)
			{
				long offset = strm.Seek(0, SeekOrigin.Current);
            
				BitConverter2.Write(strm, (ushort)0);
				BitConverter2.Write(strm, (ushort)m_Formats.Count);

				// First subtable offset is the 4-byte header plus 8 bytes per record; with these
				// two records that is 20, then 20 + 262 = 282 for the second.
				int offLst = 4 + m_Formats.Count * 8;

				foreach(FormatBase form in m_Formats)
				{
					BitConverter2.Write(strm, form.platformID);
					BitConverter2.Write(strm, form.platformSpecificID);
					BitConverter2.Write(strm, (uint)offLst);

					offLst += form.length;
				}

				foreach(FormatBase form in m_Formats)
				{
					form.Write(strm);
				}

				return (int)(strm.Seek(0, SeekOrigin.Current) - offset);
			}

			/// <summary>
			/// Shared 6-byte header; subclasses add their body size to length in their
			/// constructors, so the parent's offset sums are right before anything is written.
			/// </summary>
			private class FormatBase
			{
				public ushort platformID;
				public ushort platformSpecificID;

				public ushort format;
				public ushort length;
				public ushort language;

				public FormatBase(ushort platformID, ushort platformSpecificID, ushort format, ushort language)
				{
					this.platformID           = platformID;
					this.platformSpecificID = platformSpecificID;
					this.format               = format;

					this.length               = 6;
					this.language             = language;
				}

				public virtual int Write(Stream strm)
				{
					BitConverter2.Write(strm, format);
					BitConverter2.Write(strm, length);
					BitConverter2.Write(strm, language); 

					return length;
				}
			}

			private class Format0 : FormatBase
			{
				/// <summary>
				/// All zero, so each of the 256 codes maps to glyph 0; length is 6 + 256 = 262.
				/// </summary>
				public byte[] glyphIndexArray = new byte[256];

				public Format0(ushort platformID, ushort platformSpecificID):base(platformID, platformSpecificID, 0, 0)
				{
					length += (ushort)(glyphIndexArray.Length);
				}

				public override int Write(Stream strm)
				{
					base.Write(strm);
                
					strm.Write(glyphIndexArray, 0, glyphIndexArray.Length);

					return length;
				}
			}

			private class Format4 : FormatBase
			{
				protected int              m_SegmentCount; 
				protected ArrayList        m_endCount; 
				protected ushort[]         m_startCount; 
				protected short[]          m_idDelta; 
				protected ushort[]         m_idRangeOffset; 
				protected byte[]           m_glyphIdArray; 


				/// <summary>
				/// Groups neighbours whose character and glyph index both rise by one into a
				/// segment with a single idDelta. Example: chars 0x41, 0x42, 0x44 with glyphs 3, 4,
				/// 9 give runs (start 0, count 2, end 1) and (start 2, count 1, end 2). Segments
				/// follow input order, so format 4's ascending endCode order holds only for sorted
				/// useChars.
				/// </summary>
				public Format4(ushort platformID, ushort platformSpecificID, char[] useChars, int[] glyphIdxs):base(platformID, platformSpecificID, 4, 0)
				{ 
					int           start = 0;
					ArrayList  arr = new ArrayList();
					ArrayList  sav = new ArrayList();
					ArrayList  end = new ArrayList();

					while (start < useChars.Length)
					{
						int i = start;
						int cnt = 1;
						while(i < useChars.Length - 1)
						{
							if (useChars[i]+1 == useChars[i+1] &&
								glyphIdxs[i]+1 == glyphIdxs[i+1] )
							{
								i++;
								cnt++;
							}
							else
							{
								break;
							}
						}
						arr.Add((ushort)start);
						sav.Add((ushort)cnt);
						end.Add((ushort)i);

						start += cnt;
					}

					// One extra segment is added for the terminator; empty input leaves only that
					// one.
					m_SegmentCount = arr.Count + 1; 

					m_endCount = new ArrayList(m_SegmentCount);
					m_startCount = new ushort[m_SegmentCount];
					m_idDelta = new short[m_SegmentCount];
					m_idRangeOffset = new ushort[m_SegmentCount];

					int  j;
					for (j=0; j<m_SegmentCount-1; j++)
					{
						m_startCount[j] = useChars[(ushort)arr[j]]; 
						m_endCount.Add((ushort)(m_startCount[j] + (ushort)sav[j] - 1)); 

						int wkAddr, wkAddr2;

						wkAddr  = 24 + (ushort)end[j] * 2;
						wkAddr2 = 8 * 2 + (m_SegmentCount * 3) * 2 
							+ j * 2;

						// In the example, 3 - 0x41 = -62 fits in a short and becomes idDelta with
						// idRangeOffset 0. A difference beyond ±32767 instead takes idRangeOffset
						// from the two positions above and idDelta 0.
						int  glIdx = glyphIdxs[(ushort)arr[j]] - m_startCount[j];

						if (glIdx >= -short.MaxValue && glIdx <= short.MaxValue)
						{
							m_idDelta[j]      = (short)glIdx;
							m_idRangeOffset[j] = 0;
						}
						else
						{
							m_idRangeOffset[j] = (ushort)(wkAddr - wkAddr2);
							m_idDelta[j]      = 0;
						}
					}

					// last
					m_startCount[j] = 0xffff;
					// The terminator segment 0xFFFF..0xFFFF uses idDelta 1, so 0xFFFF + 1 wraps
					// modulo 65536 to glyph 0.
					m_endCount.Add((ushort)0xffff);
					m_idRangeOffset[j] = 0;
					m_idDelta[j]      = 1;

					m_glyphIdArray = new byte[8];
					BitConverter2.SetBytes(m_glyphIdArray, 0, (ushort)0); 
					BitConverter2.SetBytes(m_glyphIdArray, 2, (ushort)0xd001);
					BitConverter2.SetBytes(m_glyphIdArray, 4, (ushort)0x3600);
					BitConverter2.SetBytes(m_glyphIdArray, 6, (ushort)0);

					// Adds 10 bytes (segCountX2, searchRange, entrySelector, rangeShift, reserved
					// pad), 2 bytes per segment in each of four arrays, and the 8-byte
					// glyphIdArray; 3 segments give 10 + 24 + 8 = 42.
					length += (ushort)(10 + 
						m_SegmentCount * 2 * 4 +
						m_glyphIdArray.Length); 
				}

				public override int Write(Stream strm)
				{
					base.Write(strm);

					int  entrySelector = 0;
					int  searchRange = 0;

					int  i;
					int  n = 2;
					int  m = m_SegmentCount;

					// Keeps the highest set bit of segCount. For 3 (binary 11), entrySelector ends
					// at 1 and searchRange at 4, and rangeShift is 6 - 4 = 2.
					for (i=0; i<16; i++)
					{
						if ( (m&1) == 1 )
						{
							entrySelector = (ushort)i;
							searchRange = n;
						}
						m >>= 1;
						n <<= 1;
					}

					int  rangeShift = 2*m_SegmentCount - searchRange;

					BitConverter2.Write(strm, (ushort)(m_SegmentCount*2));
					BitConverter2.Write(strm, (ushort)searchRange);
					BitConverter2.Write(strm, (ushort)entrySelector);
					BitConverter2.Write(strm, (ushort)rangeShift); 

					foreach(ushort  end in m_endCount)
					{
						BitConverter2.Write(strm, end);
					}

					BitConverter2.Write(strm, (ushort)0);

					foreach(ushort  end in m_startCount)
					{
						BitConverter2.Write(strm, end);
					}

					foreach(short   end in m_idDelta)
					{
						BitConverter2.Write(strm, (ushort)end);
					}

					foreach(ushort  end in m_idRangeOffset)
					{
						BitConverter2.Write(strm, end);
					}

					strm.Write(m_glyphIdArray, 0, m_glyphIdArray.Length); 

					return length;
				}
			}
		}

		/// <summary>
		/// Collects a start offset per output glyph plus a final end offset, all added during
		/// WriterGlyfTable.Write.
		/// </summary>
		private class WriterLocaTable : FontTable
		{
			protected FontReader m_FontReader;
			protected ArrayList m_Offsets;

			public WriterLocaTable(FontReader fontReader):base(fontReader.loca.ID)
			{
				m_FontReader = fontReader;
				m_Offsets = new ArrayList((int)m_FontReader.maxp.numGlyphs);
			}

			public void Add(int off)
			{
				m_Offsets.Add(off);
			}

			public override int Write(Stream strm)
			{
				int  n = 0;

				// Follows the source head's indexToLocFormat: 0 stores offset/2 in 2 bytes (1000
				// becomes 500), any other value stores the full offset in 4 bytes.
				int  size = (m_FontReader.head.indexToLocFormat == 0) ? 2 : 4; 
				byte[] datas = new byte[m_Offsets.Count * size];
				foreach(int offset in m_Offsets)
				{ 
					if (size == 2)
					{
						BitConverter2.SetBytes(datas, n, (ushort)(offset/2));
					}
					else
					{
						BitConverter2.SetBytes(datas, n, (uint)offset);
					}

					n += size;
				} 

				strm.Write(datas, 0, datas.Length);

				return datas.Length;
			}
		}

		/// <summary>
		/// Copy of the reader's hhea with numberOfHMetrics reset to 0; WriterHmtxTable.Add raises
		/// it per glyph, and Write patches it into the raw bytes at offset 34.
		/// </summary>
		private class WriterHheaTable : HheaTable
		{
			public WriterHheaTable(FontReader fontReader):base(fontReader.hhea.ID)
			{
				fontReader.hhea.CloneTo(this);
				numberOfHMetrics = 0;
			}

			public override int Write(Stream strm)
			{
				byte[] data = Read();
				BitConverter2.SetBytes(data, 34, numberOfHMetrics); 

				strm.Write(data, 0, data.Length);

				return data.Length;
			}
		}

		private class WriterHmtxTable : FontTable
		{
			protected FontReader m_FontReader;
			protected ArrayList  m_Datas;
			protected ushort     m_NumberOfHMetrics;
			protected WriterHheaTable m_HheaTable;

			public WriterHmtxTable(FontReader fontReader, WriterHheaTable hhea)
				: base(fontReader.hmtx.ID)
			{
				m_FontReader  = fontReader;
				m_HheaTable  = hhea;
				m_Datas = new ArrayList();
				// Source metric count; glyph indices below it have their own long metric, higher
				// ones only a left side bearing.
				m_NumberOfHMetrics = m_FontReader.hhea.numberOfHMetrics;
			}

			/// <summary>
			/// Example with 100 source metrics and idx 105: the pair at byte 396 (the last long
			/// metric) supplies the width, and the 2 bytes at 400 + 5*2 = 410 replace its bearing.
			/// </summary>
			public void Add(int idx, int newIdx)
			{
				if (m_NumberOfHMetrics > idx)
				{
					m_Datas.Add(m_FontReader.hmtx.Read(idx * 4, 4));
				}
				else
				{
					// 幅のないグリフは元の最後の幅を持つ。新しい並びでは後に幅のあるグリフが来ることがあるので、どのグリフも幅と左のベアリングの組で書く
					byte[] metric = m_FontReader.hmtx.Read((m_NumberOfHMetrics - 1) * 4, 4);
					Array.Copy(m_FontReader.hmtx.Read(m_NumberOfHMetrics * 4 + (idx - m_NumberOfHMetrics) * 2, 2), 0, metric, 2, 2);
					m_Datas.Add(metric);
				}
				// One entry and one count per call, so numberOfHMetrics equals the number of
				// glyphs written.
				m_HheaTable.numberOfHMetrics++;
			}

			public override int Write(Stream strm)
			{
        
				foreach(byte[] buf in m_Datas)
				{
					strm.Write(buf, 0, 4);
				}

				return m_Datas.Count * 4;
			}
		}

		private class WriterGlyfTable : FontTable
		{
			protected FontReader    m_FontReader;
			/// <summary>
			/// Source glyph indices; when optimizing, position k holds the source glyph written as
			/// new glyph k.
			/// </summary>
			protected ArrayList     m_NewGlyph;
			/// <summary>
			/// Composite glyph bytes keyed by source index, with component indices renumbered when
			/// optimizing; Write uses these in place of the reader's data.
			/// </summary>
			protected Hashtable    m_CompositeData;
			protected WriterLocaTable m_LocaTable;
			protected WriterHmtxTable m_HmtxTable;
			protected bool m_DontOptimize;

			public WriterGlyfTable(FontReader fontReader, bool dontOptimize,
				uint[] useChars, int[] glyphIdxs, 
				WriterMaxpTable maxp, WriterLocaTable loca,
				WriterHmtxTable hmtx):base(fontReader.glyf.ID)
			{
				m_FontReader = fontReader;
				m_DontOptimize = dontOptimize;

				m_LocaTable = loca;
				m_HmtxTable = hmtx;
				m_CompositeData = new Hashtable();
				m_NewGlyph = new ArrayList(glyphIdxs.Length + 2);

				m_NewGlyph.Add((int)0);
				m_NewGlyph.Add((int)1);

				Hashtable   newIdxByOld = new Hashtable();
				newIdxByOld.Add(0, 0);
				newIdxByOld.Add(1, 1);

				// Highest new index handed out so far: used characters take 2 to useChars.Length +
				// 1, and each newly met component takes the next one.
				int lastNewIdx = glyphIdxs.Length + 1;

				Hashtable   reverseCmap = new Hashtable();

				CmapTable  cmap = m_FontReader.cmap;

				for (int i=0; i<useChars.Length; i++)
				{ 
					int idx = 0;

					if ( m_DontOptimize )
					{
						idx  = glyphIdxs[i]; 

						if (newIdxByOld.Contains(idx)) continue;

						m_NewGlyph.Add(idx); 
					}
					else
					{
						idx  = cmap.GetGlyphIndex(useChars[i]);

						// Maps new index to source glyph; Hashtable.Add throws on a repeated key.
						// A character whose glyph was already seen, including 0 or 1, still gets
						// its own slot.
						reverseCmap.Add(glyphIdxs[i], idx);

						if ( newIdxByOld.Contains(idx) ) continue;
					}

					if (!newIdxByOld.Contains(idx))
					{
						newIdxByOld.Add(idx, glyphIdxs[i]);

						byte[] glyf = m_FontReader.glyf.GetData(idx);

						if (glyf.Length > 0)
						{
							short numberOfContours = BitConverter2.ToInt16(glyf, 0); 

							// -1 contours marks a composite. Records start after the 10-byte
							// header: flags, glyph index, then 4 argument bytes if flag 1 is set
							// or 2 otherwise, then 2, 4 or 8 transform bytes for flag 8, 64 or
							// 128; flag 32 means another record follows.
							if (numberOfContours == -1)
							{
								int addr = 10;
								short flags = 0;
								do
								{
									flags = BitConverter2.ToInt16(glyf, addr);
									addr += 2;

									int glyphIndex = BitConverter2.ToUInt16(glyf, addr);

									object  newIdx = newIdxByOld[glyphIndex];

									if ( m_DontOptimize )
									{
										if (newIdx == null)
										{
											m_NewGlyph.Add(glyphIndex);
											newIdxByOld.Add(glyphIndex, glyphIndex);
										}
									}
									else
									{
										// A component not seen yet is numbered after the used
										// characters; it is not itself scanned for components
										// here.
										if (newIdx == null)
										{
											lastNewIdx++;
											newIdxByOld.Add(glyphIndex, lastNewIdx);
											reverseCmap.Add(lastNewIdx, glyphIndex);

											newIdx = lastNewIdx;
										}

										// Rewrites the component index in this glyph's bytes to
										// the new numbering.
										BitConverter2.SetBytes(glyf, addr, (ushort)(int)newIdx);
									}

									addr += 2;

									if ((flags & 1) != 0)
										addr += 4;
									else
										addr += 2;

									if ((flags & 8) != 0)
										addr += 2;
									else if((flags & 64) != 0)
										addr += 4;
									else if((flags & 128) != 0)
										addr += 8;
								}
								while ((flags & 32) != 0);

								m_CompositeData.Add(idx, glyf);
							}
						}
					}    
				}

				if ( false == m_DontOptimize)
				{ 
					// Fills slots 2 to lastNewIdx; a missing key yields null and the unboxing cast
					// throws. Example: 2 characters plus one extra component give lastNewIdx 4 and
					// numGlyphs 5.
					for (int i=0; i < lastNewIdx - 1; i++)
					{
						m_NewGlyph.Add((int)reverseCmap[i+2]);
					}

					maxp.numGlyphs = (ushort)m_NewGlyph.Count; 
				}
			}

			/// <summary>
			/// Runs once per instance: it appends to m_NewGlyph, to the loca offsets and to the
			/// hmtx entries.
			/// </summary>
			public override int Write(Stream strm)
			{ 
				int offset0 = (int)strm.Seek(0, SeekOrigin.Current);

				int  nowOffset = 0;
				int  newIdx = 0;

				GlyfTable  glyf = m_FontReader.glyf;

				if ( m_DontOptimize )
				{ 
					// Keeps the source numbering: every glyph gets a loca entry, but only kept
					// glyphs get data, so the others have zero length.
					newIdx = m_FontReader.maxp.numGlyphs;

					// 65536 is above any 16-bit glyph index, so it stops the walk before the list
					// runs out.
					m_NewGlyph.Add(65536);

					int  nextPos = 0;
					// Read before sorting; this works because glyph 0 is both first and smallest.
					int  key = (int)m_NewGlyph[nextPos++]; 

					m_NewGlyph.Sort();

					for (int i=0; i < newIdx; i++)
					{  
						m_LocaTable.Add(nowOffset);

						if (i == key)
						{
							byte[]  data = (byte[])m_CompositeData[i];
							if (data == null) data = glyf.GetData(i); 

							strm.Write(data, 0, data.Length);

							nowOffset += data.Length;

							key = (int)m_NewGlyph[nextPos++];
						}
					} 
				}
				else
				{ 
					foreach (int oldIdx in m_NewGlyph)
					{
						m_HmtxTable.Add(oldIdx, newIdx); 

						m_LocaTable.Add(nowOffset);
						byte[]  data = (byte[])m_CompositeData[oldIdx];
						if (data == null) data = glyf.GetData(oldIdx); 

						strm.Write(data, 0, data.Length);

						nowOffset += data.Length;
						newIdx++;
					} 
				} 

				// The closing offset gives loca one entry more than there are glyphs, which fixes
				// the last glyph's length.
				m_LocaTable.Add(nowOffset); 

				return (int)strm.Seek(0, SeekOrigin.Current) - offset0;
			}
		}
	}
}
