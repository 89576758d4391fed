/*
 * Builds the PDF font objects for one face and turns text into PDF text-showing operators.
 * SetUseText picks a FontObject for each character: first the one cached in m_UseFonts, then the
 * link fonts from GetLinkFonts, then an embedded CJK fallback. Each chosen font is prepared with
 * LoadFontData and then SetFontData, and GetGlyphIndex records every character it accepts. Commit
 * later writes the encoding, widths and descendant CIDFontType2 data from those recorded
 * characters, so LoadFontData must run before SetFontData and before Commit. The nested classes
 * build the CID font, the descriptor, the font file and the ToUnicode objects, and a static,
 * lock-guarded cache holds the link-font names read from the registry.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using Microsoft.Win32;

using JalvoRia.PDF.Font;
using OrderingType = JalvoRia.PDF.Font.AdobeCmap.OrderingType;

namespace JalvoRia.PDF.Objects
{
	public class FontObject : PDFObject
	{
		/// <summary>
		/// Holds the style returned by FontReader.Load for embedded fonts; LoadFontData forces it
		/// to Regular when the font is not embedded.
		/// </summary>
		internal FontStyle m_IsEmulateFontStyle;
		/// <summary>
		/// Character-collection flags for this font; zero means not decided yet, and for
		/// non-embedded fonts Commit narrows it to a single flag.
		/// </summary>
		public OrderingType CurrebtOrdering;

		private PDFObjectCollection m_PDFObjectCollection;
		private bool isLoadFontData, isSetFontData;
		protected string m_Name;
		protected string m_FontName;
		protected int m_BaseLine;
		protected int m_Descent;
		protected bool m_StandardFont;
		protected bool m_Embed;
		protected bool m_IsReplaceYenSign;
		/// <summary>
		/// Built lazily by GetLinkFonts and kept for the life of this instance.
		/// </summary>
		private FontObject[] m_LinkFonts;
		/// <summary>
		/// Process-wide map from a face name to its ordered fallback names; it is filled once from
		/// the registry and is read or written only under s_LinkFontNamesSync.
		/// </summary>
		private static Hashtable s_LinkFontNames;
		private static object s_LinkFontNamesSync = new object();
		protected ToUnicodeObject m_ToUnicode;
		protected CIDFontType2Object m_CIDFontType2;
		/// <summary>
		/// Maps a character code to a packed uint: the descriptor's returned code in the high 16
		/// bits and the glyph index in the low 16. For example, code 5 with glyph 0x0123 is stored
		/// as 0x00050123.
		/// </summary>
		protected Hashtable m_UseChars;
		/// <summary>
		/// Maps a code point to the FontObject that rendered it, so later occurrences skip the
		/// link-font search.
		/// </summary>
		protected Hashtable m_UseFonts;
		internal FontReader m_FontReader;
		protected Hashtable m_fontFiles;

		internal FontObject()
		{
		}

		/// <summary>
		/// The resource name is "F" plus the number, so no 3 gives "F3".
		/// </summary>
		internal FontObject(int no, string fontName, PDFObjectCollection objs, bool embed, FontObject parentFont, Hashtable fontFiles)
		{
			this.m_fontFiles = fontFiles;
			this.m_PDFObjectCollection = objs;
			this.m_Embed = embed;
			this.m_Name = "F" + no;
			this.m_FontName = fontName;
			this.m_UseChars = new Hashtable();
			this.m_UseFonts = new Hashtable();
			// EUDC faces reuse the parent's reader, so parentFont must be non-null for such names.
			if (fontName.IndexOf(":EUDC") != -1)
			{
				this.m_FontReader = parentFont.m_FontReader;
			}
			else
			{
				// Other faces get their own reader, which is handed the parent's reader when there
				// is a parent.
				this.m_FontReader = new FontReader(this.m_FontName, (parentFont == null ? null : parentFont.m_FontReader), fontFiles);
			}
			this.m_IsReplaceYenSign = true;
		}

		public FontStyle IsEmulateFontStyle
		{
			get
			{
				return this.m_IsEmulateFontStyle;
			}
		}

		/// <summary>
		/// Copies the embed flag, face name and reader from parentFont, so the reader instance is
		/// shared with the parent and parentFont must be non-null.
		/// </summary>
		internal FontObject(string name, PDFObjectCollection objs, FontObject parentFont, Hashtable fontFiles)
		{
			this.m_fontFiles = fontFiles;
			this.m_PDFObjectCollection = objs;
			this.m_Embed = parentFont.m_Embed;
			this.m_Name = name;
			this.m_FontName = parentFont.m_FontName;
			this.m_UseChars = new Hashtable();
			this.m_UseFonts = new Hashtable();
			this.m_FontReader = parentFont.m_FontReader;
			this.m_IsReplaceYenSign = true;
		}

		/// <summary>
		/// The reader may be the same instance held by a parent or by child fonts built from this
		/// one.
		/// </summary>
		public override void Dispose()
		{
			this.m_FontReader.Dispose();
		}

		public override string ToString()
		{
			return base.ToString() + "(Font)";
		}

		public void LoadFontData(bool embed)
		{
			if (this.isLoadFontData)
			{
				return;
			}
			this.isLoadFontData = true;
			this.m_Embed = (this.m_Embed ? this.m_Embed : embed);
			this.m_IsEmulateFontStyle = this.m_FontReader.Load(this.m_Embed);
			// Style emulation applies only when the font is embedded.
			if (!this.m_Embed)
			{
				this.m_IsEmulateFontStyle = System.Drawing.FontStyle.Regular;
			}
			// Scales the metrics to PDF's 1000-unit glyph space using integer division, so an
			// ascent of 1854 with unitsPerE 2048 gives 905.
			this.m_BaseLine = (int)(this.m_FontReader.hhea.ascent * 1000 / this.m_FontReader.head.unitsPerE);
			this.m_Descent = (int)(this.m_FontReader.hhea.descent * 1000 / this.m_FontReader.head.unitsPerE);
			// Creates the descendant CID font and a fresh empty Dictionary and resets
			// m_StandardFont. Any later switch to a standard font (in SetUseText) must therefore
			// come after this call.
			this.m_CIDFontType2 = new CIDFontType2Object(this.m_FontReader, this.m_PDFObjectCollection, this.m_Embed);
			this.m_StandardFont = false;
			this.Dictionary = new DictionaryObject();
		}

		/// <summary>Create PDF.</summary>
		public void SetFontData()
		{
			// Runs once per instance and needs the Dictionary and m_CIDFontType2 created by
			// LoadFontData. A standard font gets only a descriptor; a composite font gets its
			// descendant CID font registered in the collection.
			if (this.isSetFontData)
			{
				return;
			}
			this.isSetFontData = true;
			if (this.m_StandardFont)
			{
				this.Dictionary["FontDescriptor"] = new FontDescriptorObject(this.m_FontReader);
			}
			else
			{
				if (this.m_Embed)
				{
					// With Identity-H, content-stream codes are the two-byte values that
					// SetUseText writes as four hex digits for embedded fonts.
					this.Dictionary["Encoding"] = "/Identity-H";
					this.m_ToUnicode = new ToUnicodeObject(this.m_FontReader, this.Name);
					this.m_PDFObjectCollection.Add(this.m_ToUnicode);
					this.Dictionary["ToUnicode"] = new ReferenceObject(this.m_ToUnicode);
				}
				// The ToUnicode stream exists only when embedded, which Commit relies on when it
				// calls m_ToUnicode.Commit.
				this.m_PDFObjectCollection.Add(this.m_CIDFontType2);
				this.Dictionary["DescendantFonts"] = new ArrayObject(new ReferenceObject(this.m_CIDFontType2));
			}
		}

		/// <summary>Create PDF.</summary>
		public override void Commit()
		{
			if (this.m_UseChars == null)
			{
				return;
			}
			this.Dictionary["Type"] = "/Font";
			this.Dictionary["Subtype"] = (this.m_StandardFont ? "/TrueType" : "/Type0");
			this.Dictionary["Name"] = "/" + this.m_Name;
			this.Dictionary["BaseFont"] = "/" + this.m_FontReader.AsciiName;
			// Picks the first matching flag in the order Japan1, GB1, CNS1, Korea1 and narrows
			// CurrebtOrdering to it, so SetOrdering later receives a single name. For example,
			// Japan1|GB1 gives /UniJIS-UCS2-H and Japan1.
			if (!this.m_Embed)
			{
				if ((this.CurrebtOrdering & OrderingType.Japan1) != 0)
				{
					this.Dictionary["Encoding"] = "/UniJIS-UCS2-H";
					this.CurrebtOrdering = OrderingType.Japan1;
				}
				else if ((this.CurrebtOrdering & OrderingType.GB1) != 0)
				{
					this.Dictionary["Encoding"] = "/UniGB-UCS2-H";
					this.CurrebtOrdering = OrderingType.GB1;
				}
				else if ((this.CurrebtOrdering & OrderingType.CNS1) != 0)
				{
					this.Dictionary["Encoding"] = "/UniCNS-UCS2-H";
					this.CurrebtOrdering = OrderingType.CNS1;
				}
				else if ((this.CurrebtOrdering & OrderingType.Korea1) != 0)
				{
					this.Dictionary["Encoding"] = "/UniKS-UCS2-H";
					this.CurrebtOrdering = OrderingType.Korea1;
				}
				else																	this.Dictionary["Encoding"] = "/WinAnsiEncoding";
			}
			char firstChar, lastChar;
			// For a standard font, FirstChar and LastChar span the lowest to the highest used
			// code, and Widths has one entry per code in that span, unused codes included. Used
			// codes 0x41 and 0x43 give 65, 67 and three widths.
			if (this.m_StandardFont)
			{
				firstChar = '\uffff';
				lastChar = '\u0000';
				foreach (uint c in this.m_UseChars.Keys)
				{
					if (c < (uint)firstChar)										firstChar = (char)c;
					if (c > (uint)lastChar)											lastChar = (char)c;
				}
				this.Dictionary["FirstChar"] = (int)firstChar;
				this.Dictionary["LastChar"] = (int)lastChar;
				object[] widths = new object[lastChar - firstChar + 1];
				HmtxTable hmtx = this.m_FontReader.hmtx;
				CmapTable cmap = this.m_FontReader.cmap;
				int unitsPerE = this.m_FontReader.head.unitsPerE;
				int maxWidth = this.m_FontReader.hhea.advanceWidthMax * 1000 / this.m_FontReader.head.unitsPerE;
				int pos = 0;
				for (char c = firstChar; c <= lastChar; c++)
				{
					// A glyph without a width falls back to advanceWidthMax, scaled to 1000 units.
					int width = hmtx.GetWidth(cmap.GetGlyphIndex(c));
					if (width == -1)
					{
						width = maxWidth;
					}
					else
					{
						width = width * 1000 / unitsPerE;
					}
					widths[pos++] = width;
				}
				this.Dictionary["Widths"] = widths;
			}
			else
			{
				if (this.m_Embed)
				{
					this.m_CIDFontType2.SetOrdering("Identity");
				}
				else
				{
					this.m_CIDFontType2.SetOrdering(this.CurrebtOrdering.ToString());
				}
				// The keys are copied into a list because the loop removes entries from
				// m_UseChars. When a code's high 16-bit value was already seen, the code first
				// recorded for that value is removed.
				Hashtable charByGlyph = new Hashtable();
				foreach (uint c in new ArrayList(this.m_UseChars.Keys))
				{
					int glyph_index = (int)((uint)this.m_UseChars[c] >> 0x10);
					if (charByGlyph[glyph_index] != null)
					{
						this.m_UseChars.Remove(charByGlyph[glyph_index]);
						continue;
					}
					charByGlyph.Add(glyph_index, c);
				}
				// Sorting keeps useChars ascending, with glyphIdxs as a parallel array of the high
				// 16-bit values.
				ArrayList al = new ArrayList(this.m_UseChars.Keys);
				al.Sort();
				uint[] useChars = (uint[])al.ToArray(typeof(uint));
				int[] glyphIdxs = new int[useChars.Length];
				int pos = 0;
				foreach (uint c in useChars)
				{
					glyphIdxs[pos++] = (int)((uint)this.m_UseChars[c] >> 0x10);
				}
				if (this.m_Embed)
				{
					this.m_ToUnicode.Commit(useChars, glyphIdxs);
				}
				this.m_CIDFontType2.Commit(useChars, glyphIdxs, this.CurrebtOrdering);
			}
		}

		public string Name
		{
			get
			{
				return this.m_Name;
			}
		}

		public string FontName
		{
			get
			{
				return this.m_FontName;
			}
		}

		public int BaseLine
		{
			get
			{
				return this.m_BaseLine;
			}
		}

		public int Descent
		{
			get
			{
				return this.m_Descent;
			}
		}

		internal FontReader FontReader
		{
			get
			{
				return this.m_FontReader;
			}
		}

		public bool IsStandardFont
		{
			get
			{
				return this.m_StandardFont;
			}
		}

		public bool Embed
		{
			get
			{
				return this.m_Embed;
			}
		}

		internal bool IsReplaceYenSign
		{
			set
			{
				this.m_IsReplaceYenSign = value;
			}
		}

		/// <summary>Get glyph index by character code.</summary>
		/// <param name="c">Character code</param>
		/// <param name="gidx">glyph index</param>
		public int GetGlyphIndex(uint c, out int gidx)
		{
			// Returns the code stored in the high half, or -1; gidx receives the glyph index.
			// Results come from the m_UseChars cache or from the CID font's descriptor, and only
			// hits are cached.
			gidx = -1;
			int fontno = -1;
			object o = this.m_UseChars[c];
			if (o == null)
			{
				// A standard font accepts only codes 0x20 through 0xFF; composite fonts accept any
				// code.
				if (!this.m_StandardFont || (c >= 0x20 && c <= 0xff))
				{
					fontno = this.m_CIDFontType2.GetGlyphIndex(c, out gidx);
					if (fontno != -1)
					{
						// The glyph index must fit in 16 bits, or it would spill into the code
						// half.
						this.m_UseChars.Add(c, (uint)(fontno << 0x10 | gidx));
					}
				}
			}
			else
			{
				fontno = (int)((uint)o >> 0x10);
				gidx = (int)((uint)o & 0xffff);
			}
			return fontno;
		}

		/// <summary>
		/// Drops CR, renders each LF-separated line with SetUseText and joins the lines with " 1 TL
		/// T*", which sets the leading to 1 and moves to the next line. The width is the widest
		/// line, so "ab\r\ncd" yields ops for ab, the line break, then ops for cd.
		/// </summary>
		internal string SetUseTextMultiLine(string text, ResourcesObject res, out int width)
		{
			width = 0;
			StringBuilder sb = new StringBuilder();
			string ret = "";
			text = text.Replace("\r", "");
			foreach (string t in text.Split('\n'))
			{
				int w = 0;
				if (ret != "")
				{
					sb.Append(ret + " 1 TL T*\n");
				}
				ret = this.SetUseText(t, res, out w);
				if (width < w)
				{
					width = w;
				}
			}
			sb.Append(ret);
			return sb.ToString();
		}

		/// <summary>
		/// Returns operators such as "/F1 1 Tf (..)Tj " or "&lt;..&gt;Tj ". The width is the summed
		/// advance in 1000-unit text space at size 1.
		/// </summary>
		internal string SetUseText(string text, ResourcesObject res, out int width)
		{
			if (this.m_IsReplaceYenSign)
			{
				// Unless IsReplaceYenSign was cleared, a backslash is shown as U+00A5.
				text = text.Replace("\\", "\xA5");
			}
			width = 0;
			StringBuilder sb = new StringBuilder();
			FontObject currentFont = null;
			FontObject ufont = null;
			ArrayList fontObjs = new ArrayList();
			fontObjs.AddRange(this.GetLinkFonts(res.ResourceManager));
			uint useChar = 0;
			foreach (char c in text.ToCharArray())
			{
				// Control characters below space are dropped without width.
				if (c < ' ')
				{
					continue;
				}
				// useChar still holds a high surrogate from the previous character. For example,
				// D83D then DE00 gives (0x3D << 10) + 0x200 + 0x10000 = 0x1F600. A high surrogate
				// not followed by a low one is discarded.
				if (useChar >= 0xd800 && useChar <= 0xdbff)
				{
					//*** Supplemental plane search. Surrogate pair decoding. ***
					useChar = (c >= 0xdc00 && c <= 0xdfff ? (uint)(((useChar - 0xd800) << 10) + (c - 0xdc00) + 0x10000) : 0);
				}
				// A BMP character, or the character after a discarded high surrogate, is used as
				// is.
				if (useChar == 0)
				{
					useChar = c;
				}
				// Skip the high surrogate until its pair arrives.
				if (useChar >= 0xd800 && useChar <= 0xdbff)
				{
					continue;
				}
				// Variation selectors are shown as a white square.
				if (useChar >= 917760 && useChar <= (917760+239))
				{
					// This covers U+E0100 through U+E01EF.
					useChar = 9633; // White Square
				}

				// A character seen before goes straight to the font that handled it.
				ufont = (FontObject)this.m_UseFonts[(uint)useChar];
				int gidx = -1;
				int glyphIdx = (ufont == null ? -1 : ufont.GetGlyphIndex((uint)useChar, out gidx));
				if (glyphIdx == -1)
				{
					// The link fonts are tried in order, each loaded with this font's embed
					// setting.
					for (int fontobj_pos = 0; fontobj_pos < fontObjs.Count; fontobj_pos++)
					{
						FontObject link_font = (FontObject)fontObjs[fontobj_pos];
						link_font.LoadFontData(this.m_Embed);
						glyphIdx = link_font.GetGlyphIndex((uint)useChar, out gidx);
						if (glyphIdx != -1)
						{
							// An embedded link font needs no code-page check, since content codes
							// are its own glyph codes.
							if (link_font.m_Embed)
							{
								link_font.SetFontData();
								this.m_UseFonts.Add((uint)useChar, link_font);
								ufont = link_font;
								break;
							}

							OrderingType type = 0;
							bool isIndexed = false;
							bool isShiftJISOrExt = false;
							// Round-trips the character through each code page of the font. A
							// survivor in 932, 936, 949 or 950 sets the ordering, unless AdobeCmap
							// has no CID for it; then the character is removed from the font's
							// used set and the next code page is tried. Supplementary characters
							// never qualify here.
							foreach (int code_page in link_font.m_FontReader.CodePage)
							{
								if (!isIndexed && useChar < 0x10000)
								{
									byte[] ret = Encoding.GetEncoding(code_page).GetBytes(new char[]{(char)useChar});
									char[] retChar = Encoding.GetEncoding(code_page).GetChars(ret);
									if (retChar == null)
									{
										continue;
									}
									if ((ushort)useChar == retChar[0])
									{
										if (code_page == 932)		type = OrderingType.Japan1; // SJIS
										else if (code_page == 936)	type = OrderingType.GB1; // Simp Chinese
										else if (code_page == 949)	type = OrderingType.Korea1; // UHC
										else if (code_page == 950)	type = OrderingType.CNS1; // Trad Chinese
										if (type != 0 && AdobeCmap.GetCode(c, type) == 0)
										{
											//*** Don't use it here either in case of JIS cutout. ****
											//*** Don't use it here either in case of Trad Chinese cutout. ****
											type = 0;
											link_font.m_UseChars.Remove(useChar);
											continue;
										}
										isIndexed = true;
									}
								}

								// Any CJK code page marks the font as multi-byte capable, whether
								// or not the round trip succeeded.
								switch (code_page)
								{
									case 932:
									case 936:
									case 949:
									case 950:
										isShiftJISOrExt = true;
										break;
								}
							}

							// A glyph exists but cannot be addressed without embedding. If the
							// list already holds an embedded copy of this face, that copy gets its
							// own turn in the loop; otherwise an embedded copy is created and
							// inserted right after this font.
							if (! isIndexed)
							{
								// The respective FontObject cannot be handled even if the font contains a corresponding glyph.
								int tf_pos;
								for (tf_pos = 0; tf_pos < fontObjs.Count; tf_pos++)
								{
									if (((FontObject)fontObjs[tf_pos]).FontName == link_font.FontName && ((FontObject)fontObjs[tf_pos]).Embed)
									{
										break;
									}
								}
								if (tf_pos < fontObjs.Count)
								{
									continue;
								}
								//*** Added to handle the above ***
								link_font = res.ResourceManager.GetFontObject(link_font.FontName, true, this);
								// Inserting at fontobj_pos+1 means that, on failure, the loop
								// visits the new copy next, where it fails again.
								fontObjs.Insert(fontobj_pos+1, link_font);
								link_font.LoadFontData(true);
								link_font.SetFontData();
								glyphIdx = link_font.GetGlyphIndex((uint)useChar, out gidx);
								//***** Even if embed is performed, it nevertheless cannot handle. ****
								if (glyphIdx == -1)
								{
									continue;
								}
								this.m_UseFonts.Add((uint)useChar, link_font);
								ufont = link_font;
								break;
							}

							// When neither the font nor a code page fixed the ordering, it is
							// guessed from the code point. The Katakana flag is dropped when the
							// font has no CJK code page, and an empty result rejects the character
							// for this font.
							if (link_font.CurrebtOrdering == 0 && type == 0)
							{
								type = AdobeCmap.CheckOrderingType((uint)useChar, true);
								if (! isShiftJISOrExt)
								{
									// Cp932 was not included in link_font.
									type = type & ~OrderingType.Katakana;
								}
								if (type == 0)
								{
									// Japan1-2 dedicated character. ***
									link_font.m_UseChars.Remove(useChar);
									continue;
								}
							}
							// The first character accepted fixes the font's ordering; later
							// characters keep it.
							if (link_font.CurrebtOrdering == 0)
							{
								if ((type & OrderingType.Mask_Substitute) != 0)
								{
									// Cancel them because Part of JISX0208's NEC receive is different. 
									link_font.m_UseChars.Remove(useChar);
									continue;
								}
								// Turning a font into a single-byte TrueType font must happen
								// before SetFontData, which branches on m_StandardFont.
								if ((type & OrderingType.Ascii) != 0 && ! isShiftJISOrExt)
								{
									// Change a font to ones for a single-byte character.
									link_font.m_StandardFont = true;
									type = OrderingType.Ascii;
								}

								link_font.CurrebtOrdering = type;
							}
							link_font.SetFontData();
							this.m_UseFonts.Add((uint)useChar, link_font);
							ufont = link_font;
							break;
						}
					}
				}

				if (glyphIdx == -1)
				{
					// The character type of the character cannot handle it it isn't hit by FontLink
					OrderingType cidType = AdobeCmap.CheckOrderingType((uint)useChar, false);
					// As a last resort, a CID face is chosen by the code point's ordering, and the
					// style suffix is copied from this face, for example ",Bold" from
					// "Arial,Bold". A null name leaves the character dropped without width.
					string cidFontName = AdobeCmap.GetFontName(cidType);
					if (cidFontName != null)
					{
						cidFontName += System.Text.RegularExpressions.Regex.Match(this.m_FontName, ",(Bold|Italic|BoldItalic)$").Value;
						int tf_pos;
						for (tf_pos = 0; tf_pos < fontObjs.Count; tf_pos++)
						{
							if (((FontObject)fontObjs[tf_pos]).FontName == cidFontName && ((FontObject)fontObjs[tf_pos]).Embed)
							{
								break;
							}
						}
						// The fallback font is added only if this call's list lacks an embedded
						// font of that name, and it is appended to the local list only, not to
						// m_LinkFonts.
						if (tf_pos >= fontObjs.Count)
						{
							FontObject cidFont = res.ResourceManager.GetFontObject(cidFontName, true, this);
							cidFont.CurrebtOrdering = cidType;
							fontObjs.Add(cidFont);
							cidFont.LoadFontData(true);
							cidFont.SetFontData();
							glyphIdx = cidFont.GetGlyphIndex((uint)useChar, out gidx);
							if (glyphIdx != -1)
							{
								this.m_UseFonts.Add((uint)useChar, cidFont);
								ufont = cidFont;
							}
						}
					}
				}
				// Characters that no font can show produce no output and no width.
				if (glyphIdx != -1)
				{
					// On a change of font (a reference comparison), the previous string is closed,
					// the new font is registered with the resources and selected at size 1, and a
					// literal "(" or hex "<" string is opened.
					if (! ((object)currentFont == (object)ufont))
					{
						res.UseFontObject(ufont);
						if (currentFont != null)
						{
							sb.Append((currentFont.IsStandardFont ? ")" : ">") + "Tj ");
						}
						sb.Append("/" + ufont.Name + " 1 Tf " + (ufont.IsStandardFont ? "(" : "<"));
						currentFont = ufont;
					}
					// The advance uses the real glyph index gidx, falling back to advanceWidthMax,
					// so 1229 with unitsPerE 2048 gives 600.
					int fontWidth = ufont.m_FontReader.hmtx.GetWidth(gidx);
					if (fontWidth < 0)
					{
						fontWidth = ufont.m_FontReader.hhea.advanceWidthMax;
					}
					fontWidth = (int)(fontWidth * 1000 / ufont.m_FontReader.head.unitsPerE);
					width += fontWidth;
					if (ufont.IsStandardFont)
					{
						// backslash is escaped if it is only one byte.
						if (c == '\\' || c == '(' || c == ')')
						{
							// Inside a literal string, backslash and parentheses must be escaped.
							sb.Append('\\');
						}
						sb.Append(c);
					}
					else if (ufont.m_Embed)
					{
						// Embedded fonts write the code returned by GetGlyphIndex as four hex
						// digits, so 0x2A gives "002A", matching Identity-H.
						sb.Append(glyphIdx.ToString("X4"));
					}
					else
					{
						// Non-embedded CID fonts write the UTF-16 unit of c, as the UCS2 CMaps set
						// in Commit expect.
						sb.Append(((int)c).ToString("X4"));
					}
				}
				// Clears the pending surrogate state for the next character.
				useChar = 0;
			}
			// A non-empty builder implies currentFont was set, so the open string can be closed.
			if (sb.Length > 0)
			{
				sb.Append((currentFont.IsStandardFont ? ")" : ">") + "Tj ");
			}

			return sb.ToString();
		}

		private FontObject[] GetLinkFonts(ResourceManager res)
		{
			// Strips a ",Bold", ",Italic" or ",BoldItalic" suffix, looks up the fallback chain for
			// the bare face and requests each name with the suffix restored.
			if (this.m_LinkFonts == null)
			{
				ArrayList list = new ArrayList();
				string tail = "";
				string fn = this.m_FontName;
				if (fn.EndsWith(",BoldItalic"))
				{
					tail = ",BoldItalic";
				}
				else if (fn.EndsWith(",Italic"))
				{
					tail = ",Italic";
				}
				else if (fn.EndsWith(",Bold"))
				{
					tail = ",Bold";
				}
				if (tail != "")
				{
					fn = fn.Replace(tail, "");
				}
				// The first name is always the face itself, so index 1 below puts custom link
				// fonts right after it.
				foreach (string fName in FontObject.GetLinkFontNames(fn, this.m_fontFiles))
				{
					list.Add(res.GetFontObject(fName + tail, this.m_Embed));
				}
				// if we have a specified font file for link fonts, use it (in the second place so that your own font files override MS)
				if (FontReader.GetFilename("SystemDefault:LINK", this.m_fontFiles) != null)
				{
					// Inserted before the per-face entry, which then ends up at index 1 and is
					// tried first.
					list.Insert(1, res.GetFontObject("SystemDefault:LINK", true));
				}
				if (FontReader.GetFilename(this.m_FontName + ":LINK", this.m_fontFiles) != null)
				{
					list.Insert(1, res.GetFontObject(this.m_FontName + ":LINK", true, this));
				}
				m_LinkFonts = (FontObject[])list.ToArray(typeof(FontObject));
			}
			return m_LinkFonts;
		}

		private static string[] GetLinkFontNames(string fontName, Hashtable fontFiles)
		{
			string[] ret = null;
			// The whole cache build and lookup happen under one lock, so concurrent callers see a
			// fully built map.
			lock (s_LinkFontNamesSync)
			{
				if (s_LinkFontNames == null)
				{
					s_LinkFontNames = new Hashtable();
					// Each value under SystemLink is named after a face and holds entries of the
					// form "file,face" or just "file".
					RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\FontLink\SystemLink");
					if (rk != null)
					{
						Hashtable ht = new Hashtable();
						foreach (string v in rk.GetValueNames())
						{
							string[] fVals = null;
							try
							{
								fVals = (string[])rk.GetValue(v);
							}
							catch
							{
							}
							if (fVals == null)
							{
								continue;
							}
							ArrayList list = new ArrayList();
							// Resulting order per face: the face itself (inserted at 0 below),
							// then Microsoft Sans Serif, then its linked faces.
							list.Add("Microsoft Sans Serif");
							foreach (string fval in fVals)
							{
								string[] k = fval.Split(new char[] {','});
								// For "file,face", GDI+ resolves the face to the name it actually
								// uses; an entry that fails to load is skipped.
								if (k.Length == 2)
								{
									try
									{
										System.Drawing.Font f = new System.Drawing.Font(k[1], 10);
										list.Add(f.Name);
										f.Dispose();
									}
									catch
									{
									}
									continue;
								}
								else if (k[0].ToLower().IndexOf(".ttf") != -1)
								{
									// For a bare .ttf file, the full name is read with FontReader
									// and cached per file in ht.
									string fon;
									fon = (string)ht[k[0]];
									if (fon == null)
									{
										try
										{
											using (FontReader fr = new FontReader(k[0], null, fontFiles))
											{
												fr.Load(false);
												System.Drawing.Font f = new System.Drawing.Font(fr.FullName, 10);
												fon = f.Name;
												f.Dispose();
											}
											ht.Add(k[0], fon);
										}
										catch
										{
										}
									}
									if (fon != null)
									{
										list.Add(fon);
									}
								}
							}
							try
							{
								System.Drawing.Font f = new System.Drawing.Font(v, 10);
								list.Insert(0, f.Name);
								// If two registry values resolve to the same face, the first one
								// wins.
								if (! s_LinkFontNames.Contains(f.Name))
								{
									string[] ss = CheckLinkFontNames((string[])list.ToArray(typeof(string)));
									s_LinkFontNames.Add(f.Name, ss);
								}
								f.Dispose();
							}
							catch
							{
							}
						}
						rk.Close();
					}
				}
				
				// A clone is returned so callers cannot alter the cached array.
				if (s_LinkFontNames[fontName] != null)
				{
					ret = (string[])((string[])s_LinkFontNames[fontName]).Clone();
				}
				else
				{
					string[] sFont;
					// An unknown face gets itself followed by MS UI Gothic's chain, if that face
					// was registered. For example, "Foo" gives "Foo", "MS UI Gothic", "Microsoft
					// Sans Serif" and so on before Ext expansion.
					if (s_LinkFontNames.ContainsKey("MS UI Gothic"))
					{
						string[] ss = (string[])s_LinkFontNames["MS UI Gothic"];
						int ss_count = ss.Length;
						sFont = new string[1 + ss_count];
						if (ss_count > 0)
						{
							Array.Copy((string[])s_LinkFontNames["MS UI Gothic"], 0, sFont, 1, ss_count);
						}
					}
					else
					{
						sFont = new string[1];
					}
					sFont[0] = fontName;
					ret = sFont;
					try
					{
						// If the Ext probing throws, the unexpanded list is used.
						ret = CheckLinkFontNames(sFont);
					}
					catch
					{
					}
				}
			}
			return ret;
		}

		private static string[] CheckLinkFontNames(string[] chkFontNames)
		{
			// Removes duplicates, keeping the first occurrence, then inserts after each face its
			// "-ExtA" and "-ExtB" variants when they exist. ["SimSun","SimSun"] can become
			// ["SimSun","SimSun-ExtA","SimSun-ExtB"].
			string[] ret = (string[])chkFontNames.Clone();
			Hashtable ht = new Hashtable();
			ArrayList list = new ArrayList();
			foreach (string s in ret)
			{
				if (! ht.Contains(s))
				{
					ht.Add(s, s);
					list.Add(s);
				}
			}
			ret = (string[])list.ToArray(typeof(string));
			list.Clear();
			foreach (string font in ret)
			{
				list.Add(font);
				// A variant is treated as installed unless GDI+ resolves it to Microsoft Sans
				// Serif; names already listed stay where they are.
				if (! font.EndsWith("-ExtA") && ! font.EndsWith("-ExtB") && font != "Microsoft Sans Serif")
				{
					string extA = font + "-ExtA";
					if (! ht.Contains(extA))
					{
						System.Drawing.Font tempFont = new System.Drawing.Font(extA, 10);
						if (tempFont.Name != "Microsoft Sans Serif")
						{
							ht.Add(extA, extA);
							list.Add(extA);
						}
						tempFont.Dispose();
					}
					string extB = font + "-ExtB";
					if (! ht.Contains(extB))
					{
						System.Drawing.Font tempFont = new System.Drawing.Font(extB, 10);
						if (tempFont.Name != "Microsoft Sans Serif")
						{
							ht.Add(extB, extB);
							list.Add(extB);
						}
						tempFont.Dispose();
					}
				}
			}
			return (string[])list.ToArray(typeof(string));
		}

		//###################################################################
		//Subordinate Classes
		//###################################################################
		public class ToUnicodeObject : StreamObject
		{
			internal FontReader m_FontReader;
			protected string m_FontName;
			protected uint[] m_useChars;
			protected int[] m_glyphIdxs;

			internal ToUnicodeObject()
			{
			}

			/// <summary>
			/// Starts with Length 0; Commit only stores the sorted codes and parallel values on the
			/// object.
			/// </summary>
			internal ToUnicodeObject(FontReader fontReader, string fontName)
			{
				this.m_FontReader = fontReader;
				this.m_FontName = fontName;
				this.Dictionary = new DictionaryObject();
				this.Dictionary["Length"] = 0;
			}

			public override string ToString()
			{
				return base.ToString() + "(ToUnicode)";
			}

			/// <summary>Create PDF.</summary>
			internal void Commit(uint[] useChars, int[] glyphIdxs)
			{
				this.m_useChars = useChars;
				this.m_glyphIdxs = glyphIdxs;
			}
		}

		//###################################################################
		public class CIDFontType2Object : PDFObject
		{
			protected FontDescriptorObject m_FontDescriptor;
			internal FontReader m_FontReader;

			internal CIDFontType2Object()
			{
			}

			/// <summary>
			/// Registers the descriptor (embedded or plain) in the collection. The UCS2 ordering is
			/// provisional until FontObject.Commit calls SetOrdering.
			/// </summary>
			internal CIDFontType2Object(FontReader fontReader, PDFObjectCollection objs, bool embed)
			{
				this.m_FontReader = fontReader;
				this.m_FontDescriptor = (embed ? new FontEmbedDescriptorObject(fontReader, objs) : new FontDescriptorObject(fontReader));
				objs.Add(this.m_FontDescriptor);
				DictionaryObject cidSystemInfo = new DictionaryObject();
				cidSystemInfo["Registry"] = "(Adobe)";
				cidSystemInfo["Ordering"] = "(UCS2)";
				cidSystemInfo["Supplement"] = 0;
				this.Dictionary = new DictionaryObject();
				this.Dictionary["Type"] = "/Font";
				this.Dictionary["Subtype"] = "/CIDFontType2";
				this.Dictionary["BaseFont"] = "/" + this.m_FontReader.AsciiName;
				this.Dictionary["CIDSystemInfo"] = cidSystemInfo;
				// The default width is advanceWidthMax in 1000 units; 2048 with unitsPerE 2048
				// gives 1000.
				this.Dictionary["DW"] = (int)(this.m_FontReader.hhea.advanceWidthMax * 1000 / this.m_FontReader.head.unitsPerE);
				this.Dictionary["FontDescriptor"] = new ReferenceObject(this.m_FontDescriptor);
			}

			public override string ToString()
			{
				return base.ToString() + "(CIDFontType2)";
			}

			/// <summary>
			/// The ordering is wrapped in parentheses, so "Japan1" becomes "(Japan1)".
			/// </summary>
			public void SetOrdering(string ordering)
			{
				((DictionaryObject)this.Dictionary["CIDSystemInfo"])["Ordering"] = "(" + ordering + ")";
			}

			/// <summary>Create PDF.</summary>
			internal void Commit(uint[] useChars, int[] glyphIdxs, OrderingType type)
			{
				// Builds the W array as "key[width]" pairs, skipping characters without a width
				// and those equal to DW. CJK orderings key by the Adobe CID; others key by the
				// content code, so code 3 with width 500 gives "3[500]".
				int maxWidth = (int)this.Dictionary["DW"];
				HmtxTable hmtx = this.m_FontReader.hmtx;
				CmapTable cmap = this.m_FontReader.cmap;
				int unitsPerE = this.m_FontReader.head.unitsPerE;
				StringBuilder sb = new StringBuilder();
				sb.Append('[');
				for (int i = 0; i < useChars.Length; i++)
				{
					int glyphIdx = cmap.GetGlyphIndex(useChars[i]);
					int width = hmtx.GetWidth(glyphIdx);
					if (width == -1)
					{
						continue;
					}
					width = width * 1000 / unitsPerE;
					if (width != maxWidth)
					{
						if ((type & OrderingType.Mask_CJK) != 0)
						{
							sb.AppendFormat("{0}[{1}]", AdobeCmap.GetCode((ushort)useChars[i], type), width);
						}
						else
						{
							sb.AppendFormat("{0}[{1}]", glyphIdxs[i], width);
						}
					}
				}
				sb.Append(']');
				this.Dictionary["W"] = sb.ToString();
				this.m_FontDescriptor.Commit(useChars, glyphIdxs);
			}

			public int GetGlyphIndex(uint c, out int gidx)
			{
				return this.m_FontDescriptor.GetGlyphIndex(c, out gidx);
			}

			public FontObject.FontDescriptorObject FontDescriptor
			{
				get
				{
					return this.m_FontDescriptor;
				}
			}
		}

		//###################################################################
		public class FontDescriptorObject : PDFObject
		{
			internal FontReader m_FontReader;

			internal FontDescriptorObject()
			{
			}

			/// <summary>
			/// Metrics are scaled to 1000 units with CapHeight fixed at 500. In PDF descriptor
			/// flags, 32 is Nonsymbolic and 4, set by the embedded subclass, is Symbolic.
			/// </summary>
			internal FontDescriptorObject(FontReader fontReader)
			{
				this.m_FontReader = fontReader;
				int u = this.m_FontReader.head.unitsPerE;
				HeadTable head = this.m_FontReader.head;
				this.Dictionary = new DictionaryObject();
				this.Dictionary["Type"] = "/FontDescriptor";
				this.Dictionary["FontName"] = "/" + this.m_FontReader.AsciiName;
				this.Dictionary["Ascent"] = (int)(this.m_FontReader.hhea.ascent * 1000 / u);
				this.Dictionary["CapHeight"] = 500;
				this.Dictionary["Descent"] = (int)(this.m_FontReader.hhea.descent * 1000 / u);
				this.Dictionary["Flags"] = 32;
				this.Dictionary["FontBBox"] = new ArrayObject(
					head.xMin * 1000 / u
					, head.yMin * 1000 / u
					, head.xMax * 1000 / u
					, head.yMax * 1000 / u);
				this.Dictionary["ItalicAngle"] = 0;
				this.Dictionary["StemV"] = 0;
			}

			public override string ToString()
			{
				return base.ToString() + "(FontDescriptor)";
			}

			/// <summary>Create PDF.</summary>
			public virtual void Commit(uint[] useChars, int[] glyphIdxs)
			{
			}

			public virtual int GetGlyphIndex(uint c, out int gidx)
			{
				return this.GetGlyphIndex(c, false, out gidx);
			}

			/// <summary>
			/// With chkEudc, the private-use range U+E000 through U+F8FF is rejected; the public
			/// overload passes false.
			/// </summary>
			protected int GetGlyphIndex(uint c, bool chkEudc, out int gidx)
			{
				gidx = -1;
				if (chkEudc && (c >= 0xe000 && c <= 0xf8ff))
				{
					return gidx;
				}
				gidx = this.m_FontReader.cmap.GetGlyphIndex(c);
				// A glyph whose loca entry has zero length has no outline and counts as missing,
				// except for space, ideographic space and U+2000 through U+200A. Offsets 400 and
				// 400 give -1.
				if (gidx != -1 && c != 32 && c != 0x3000 && (c < 0x2000 || c > 0x200a))
				{
					if (this.m_FontReader.loca.glyphDataOffset(gidx + 1) - this.m_FontReader.loca.glyphDataOffset(gidx) == 0)
					{
						gidx = -1;
					}
				}
				return gidx;
			}
		}

		//###################################################################
		public class FontEmbedDescriptorObject : FontDescriptorObject
		{
			protected FontFileObject m_FontFile;
			protected Hashtable m_UseChars;
			protected bool m_DontOptimize;

			internal FontEmbedDescriptorObject(FontReader fontReader, PDFObjectCollection objs) : base(fontReader)
			{
				// Files below PDF 1.5 keep the font's own glyph indexes as content codes.
				this.m_DontOptimize = objs.VersionNumber < 1.5;
				this.m_FontFile = new FontFileObject(this.m_FontReader, this.m_DontOptimize);
				this.m_UseChars = new Hashtable();
				objs.Add(this.m_FontFile);
				this.Dictionary["Flags"] = 4;
				this.Dictionary["FontFile2"] = new ReferenceObject(this.m_FontFile);
			}

			/// <summary>Create PDF.</summary>
			public override void Commit(uint[] useChars, int[] glyphIdxs)
			{
				this.m_FontFile.Commit(useChars, glyphIdxs);
			}

			/// <summary>
			/// Otherwise each new character gets the next code starting at 2 (first 2, second 3),
			/// while gidx returns the real glyph. A repeat returns its stored code with gidx left
			/// at -1, which is why FontObject.GetGlyphIndex caches the first result.
			/// </summary>
			public override int GetGlyphIndex(uint c, out int gidx)
			{
				gidx = -1;
				if (this.m_DontOptimize)
				{
					return base.GetGlyphIndex(c, out gidx);
				}
				object o = this.m_UseChars[c];
				if (o == null)
				{
					int glyphIdx = base.GetGlyphIndex(c, false, out gidx);
					if (glyphIdx == -1)
					{
						return -1;
					}
					o = this.m_UseChars.Count + 2;
					this.m_UseChars.Add(c, o);
				}
				return (int)o;
			}
		}

		//###################################################################
		public class FontFileObject : StreamObject
		{
			internal FontReader m_FontReader;
			protected uint[] m_useChars;
			protected int[] m_glyphIdxs;
			protected bool m_DontOptimize;

			internal FontFileObject()
			{
			}

			/// <summary>
			/// Keeps the reader and the optimisation setting; Commit only stores the arrays.
			/// </summary>
			internal FontFileObject(FontReader fontReader, bool dontOptimize)
			{
				this.m_FontReader = fontReader;
				this.m_DontOptimize = dontOptimize;
			}

			public override string ToString()
			{
				return base.ToString() + "(FontFile2)";
			}

			/// <summary>Create PDF.</summary>
			public void Commit(uint[] useChars, int[] glyphIdxs)
			{
				this.m_useChars = useChars;
				this.m_glyphIdxs = glyphIdxs;
			}
		}
	}
}
