/*
 * Draws on pages through the library's Graphics class, saves each document with
 * PdfDocumentTests.Save and reads the result back through PdfRead. The tests cover content-stream
 * operators, fonts with and without embedding, glyph data in subset fonts, Adobe-Japan1 lookups,
 * images and encryption. Text, rendering and decryption are checked with the poppler tools that
 * PdfRead starts, so those tools and the named fonts must be installed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using JalvoRia.PDF.Font;
using JalvoRia.PDF.Objects;
using Xunit;
using PdfGraphics = JalvoRia.PDF.Drawing.Graphics;

namespace ExcelCreator.Tests
{
	public class PdfDrawingTests
	{
		/// <summary>
		/// Each call adds a new page to the document, so the first call gives page 0 for
		/// PageContent.
		/// </summary>
		static PdfGraphics NewPage(Document doc)
		{
			return doc.Pages.CreatePage().GetGraphics();
		}

		[Fact]
		public void VectorDrawingWritesPathsFillsTransformsAndClips()
		{
			Document doc = new Document();
			PdfGraphics g = NewPage(doc);
			using (Pen pen = new Pen(Color.Red, 2f) { DashStyle = DashStyle.Dash })
			using (Bitmap tile = new Bitmap(4, 4))
			using (TextureBrush texture = new TextureBrush(tile))
			{
				// The saved state is restored before the fills below, so the clip and the 5,5
				// translation reach only the paths drawn in between, and the content holds q
				// before Q.
				var state = g.Save();
				g.SetClip(new RectangleF(10, 10, 200, 200));
				// Transform is cloned, and only the clone is translated; the check for " 100 0 cm"
				// below shows that g's own matrix stayed unchanged.
				using (JalvoRia.PDF.Drawing.Matrix copy = (JalvoRia.PDF.Drawing.Matrix)g.Transform.Clone())
					copy.Translate(100, 0);                 // a copy's changes are its own
				// This becomes the "1 0 0 1 5 5 cm" that the test looks for in the content.
				g.TranslateTransform(5, 5);
				g.DrawLine(pen, 0, 0, 100, 100);
				g.DrawLines(Pens.Blue, new[] { new PointF(0, 0), new PointF(10, 20), new PointF(30, 5) });
				g.FillPolygon(Brushes.Green, new[] { new PointF(50, 50), new PointF(90, 50), new PointF(70, 80) });
				g.DrawPolygon(Pens.Black, new[] { new PointF(50, 50), new PointF(90, 50), new PointF(70, 80) });
				g.Restore(state);
				g.FillRectangle(texture, new RectangleF(0, 300, 50, 50));
				g.DrawRectangle(Pens.Black, 0, 300, 50, 50);
				g.FillEllipse(Brushes.Yellow, new RectangleF(100, 300, 80, 40));
				g.DrawEllipse(Pens.Black, new RectangleF(100, 300, 80, 40));
			}
			// a texture on a 300 dpi page, in a culture that writes decimal commas: the steps are PDF numbers
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			PdfRead pdf;
			try
			{
				// de-DE writes 2,88; finding "2.88" in the pattern shows that PDF numbers are
				// written without the current culture.
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				using (Bitmap dpi300 = new Bitmap(1, 1))
				using (Bitmap tile = new Bitmap(4, 4))
				using (TextureBrush texture = new TextureBrush(tile))
				{
					// GetGraphics(screen) takes its resolution from a System.Drawing.Graphics, so
					// this second page is drawn at 300 dpi.
					dpi300.SetResolution(300, 300);
					using (System.Drawing.Graphics screen = System.Drawing.Graphics.FromImage(dpi300))
						doc.Pages.CreatePage().GetGraphics(screen).FillRectangle(texture, new RectangleF(0, 0, 50, 50));
				}
				pdf = PdfDocumentTests.Save(doc);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			string content = pdf.PageContent(0);
			// Each texture fill writes its own tiling pattern, and Find sorts them by number; the
			// assertions treat the higher-numbered pattern as the one from the 300 dpi page.
			List<int> patterns = pdf.Find("/PatternType 1");
			Assert.StartsWith("%PDF-1.4\r\n", pdf.Text);
			Assert.Contains("/XStep 2.88", pdf.Object(patterns[1]));
			Assert.StartsWith("q 2.88 0 0 2.88 0 0 cm", pdf.StreamText(patterns[1]));
			Assert.DoesNotContain(" 100 0 cm", content);

			Assert.Contains("/FlateDecode", pdf.Object(pdf.Find("/FlateDecode")[0]));
			Assert.Matches(@"1 0 0 1 5 5 cm", content);
			// re then W n sets a rectangular clip without painting it.
			Assert.Matches(@"re\s+W\s+n", content);
			Assert.Matches(@"1 0 0 rg|1 0 0 RG", content);
			// A dash array and its phase, set from DashStyle.Dash.
			Assert.Matches(@"\[[\d. ]+\] [\d.]+ d", content);
			// The pen width of 2 becomes the line width.
			Assert.Matches(@"\b2 w", content);
			Assert.Matches(@" c\s", content);              // ellipse arcs
			// The texture brush fills through the Pattern colour space.
			Assert.Matches(@"/Pattern cs /PTN\d+ scn", content);
			Assert.Contains("/PatternType 1", pdf.Text);
			Assert.True(content.IndexOf("q") < content.IndexOf("Q"));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TextInLatinAndJapaneseIsReadBack(bool embed)
		{
			Document doc = new Document();
			// "*" asks for every font to be embedded.
			if (embed)
				doc.ResourceManager.EmbedFonts = new[] { "*" };
			PdfGraphics g = NewPage(doc);
			using (System.Drawing.Font latin = new System.Drawing.Font("DejaVu Sans", 12))
			using (System.Drawing.Font japanese = new System.Drawing.Font("IPAGothic", 12))
			{
				g.DrawString("Hello PDF", latin, Brushes.Black, new PointF(20, 20));
				g.DrawString("日本語の文字", japanese, Brushes.Black, new PointF(20, 60));
				// A longer string must measure wider; this checks that MeasureString works
				// alongside the drawing.
				Assert.True(g.MeasureString("Hello PDF", latin).Width > g.MeasureString("Hello", latin).Width);
			}
			PdfRead pdf = PdfDocumentTests.Save(doc);
			string text = pdf.ToText();

			Assert.Contains("Hello PDF", text);
			Assert.Contains("日本語の文字", text);
			if (embed)
			{
				// Embedded fonts carry a FontFile2 and use Identity-H codes; without embedding,
				// the Japanese text uses the predefined UniJIS-UCS2-H CMap and the Latin text
				// WinAnsiEncoding.
				Assert.NotEmpty(pdf.Find("/FontFile2"));
				Assert.Contains("/Identity-H", pdf.Text);
			}
			else
			{
				Assert.Empty(pdf.Find("/FontFile2"));
				Assert.Contains("/UniJIS-UCS2-H", pdf.Text);
				Assert.Contains("/WinAnsiEncoding", pdf.Text);
			}
		}

		[Theory]
		[InlineData("IPAGothic")]
		[InlineData("ＭＳ Ｐゴシック")]   // not installed: Mono names it after its fallback, a font without Japanese glyphs
		public void MissingBoldIsEmulatedAndBackslashBecomesYen(string family)
		{
			Document doc = new Document();
			doc.ResourceManager.EmbedFonts = new[] { "*" };
			PdfGraphics g = NewPage(doc);
			using (System.Drawing.Font bold = new System.Drawing.Font(family, 12, FontStyle.Bold))
				g.DrawString("C:\\太字", bold, Brushes.Black, new PointF(20, 20));
			PdfRead pdf = PdfDocumentTests.Save(doc);

			// 2 Tr is the fill-then-stroke rendering mode, and the test expects it when no bold
			// face is available.
			Assert.Matches(@"\b2 Tr", pdf.PageContent(0));
			// The backslash must come back from text extraction as ¥, the character Japanese fonts
			// show at that code.
			Assert.Contains("¥太字", pdf.ToText());
		}

		[Theory]
		[InlineData("DejaVu Sans", 1.4f, "Å-\u00AD\u2126\u03A9fi")]
		[InlineData("IPAGothic", 1.5f, "-\u00AD")]      // glyphs numbered anew (PDF 1.5): two characters, one glyph
		[InlineData("DejaVu Sans Mono", 1.5f, "A A")]   // 'A' has a side bearing only, the space after it a whole metric
		public void SubsetFontKeepsEveryUsedGlyph(string family, float version, string text)
		{
			Document doc = new Document();
			doc.Version = version;
			doc.ResourceManager.EmbedFonts = new[] { "*" };
			PdfGraphics g = NewPage(doc);
			using (System.Drawing.Font font = new System.Drawing.Font(family, 12))
				g.DrawString(text, font, Brushes.Black, new PointF(20, 20));
			PdfRead pdf = PdfDocumentTests.Save(doc);

			// An embedded TrueType stream carries /Length1; when no object has one, the stream is
			// found through the /FontFile2 reference instead.
			byte[] ttf = pdf.Stream(pdf.Find("/Length1").Count > 0 ? pdf.Find("/Length1")[0] : FontFileOf(pdf));
			// hmtx holds a metric for every glyph; a glyph's left side bearing is its xMin
			int length, hmtxLength, hmtx = Table(ttf, "hmtx", out hmtxLength), metrics = U16(ttf, Table(ttf, "hhea", out length) + 34);
			// hmtx holds 4 bytes for each long metric (count at hhea+34) and 2 bytes of left side
			// bearing for each remaining glyph (glyph count at maxp+4); with 10 metrics and 15
			// glyphs that is 40 + 10 = 50 bytes.
			Assert.Equal(4 * metrics + 2 * (U16(ttf, Table(ttf, "maxp", out length) + 4) - metrics), hmtxLength);
			int c = 0;
			// Every Tj string holds 4 hex digits per glyph, and c walks the drawn text in step
			// with them, one character per glyph code.
			foreach (Match m in Regex.Matches(pdf.PageContent(0), @"<([0-9A-F]+)>\s*Tj"))
				for (int i = 0; i < m.Groups[1].Value.Length; i += 4, c++)
				{
					int gid = Convert.ToInt32(m.Groups[1].Value.Substring(i, 4), 16);
					int glyph = Glyph(ttf, gid, out length);
					// A space has no outline, so its empty glyph is allowed.
					if (text[c] == ' ')
						continue;
					Assert.True(length > 0, "glyph " + gid + " is empty in the subset");
					// A glyph's xMin, at offset 2 after numberOfContours, must equal its left side
					// bearing; with 3 metrics, glyph 5 reads its bearing from hmtx + 12 + 4. Both
					// values are signed 16-bit numbers, hence the casts.
					Assert.Equal((short)U16(ttf, glyph + 2), (short)U16(ttf, gid < metrics ? hmtx + 4 * gid + 2 : hmtx + 4 * metrics + 2 * (gid - metrics)));
				}
		}

		static int FontFileOf(PdfRead pdf)
		{
			Match m = Regex.Match(pdf.Text, @"/FontFile2 (\d+) 0 R");
			return int.Parse(m.Groups[1].Value);
		}

		/// <summary>
		/// Big-endian, as TrueType stores its numbers.
		/// </summary>
		static int U16(byte[] b, int i) { return b[i] << 8 | b[i + 1]; }

		static int U32(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

		/// <summary>Offset and length of a table of the font.</summary>
		static int Table(byte[] ttf, string tag, out int length)
		{
			// numTables is at offset 4, and the 16-byte table records start at 12: tag, checksum,
			// offset (+8), length (+12).
			for (int i = 0; i < U16(ttf, 4); i++)
				if (System.Text.Encoding.ASCII.GetString(ttf, 12 + 16 * i, 4) == tag)
				{
					length = U32(ttf, 24 + 16 * i);
					return U32(ttf, 20 + 16 * i);
				}
			// An absent table gives offset -1 and length 0.
			length = 0;
			return -1;
		}

		/// <summary>Offset and length of a glyph's data through head.indexToLocFormat and loca.</summary>
		static int Glyph(byte[] ttf, int gid, out int length)
		{
			int head = Table(ttf, "head", out length), loca = Table(ttf, "loca", out length);
			// indexToLocFormat 0 means short loca entries, which store half the offset; for
			// example, entries 10 and 25 give offsets 20 and 50, so the glyph is 30 bytes long.
			bool shortLoca = U16(ttf, head + 50) == 0;
			Func<int, int> at = k => shortLoca ? U16(ttf, loca + 2 * k) * 2 : U32(ttf, loca + 4 * k);
			length = at(gid + 1) - at(gid);
			// head is reused only as the out parameter here; the glyph's offset is relative to the
			// start of glyf.
			return Table(ttf, "glyf", out head) + at(gid);
		}

		[Fact]
		public void JapaneseCharactersMapToAdobeJapan1()
		{
			Assert.Equal(843, AdobeCmap.GetCode('あ', AdobeCmap.OrderingType.Japan1));
			// CheckOrderingType returns flags, so each check masks out the flag it expects.
			Assert.NotEqual((AdobeCmap.OrderingType)0, AdobeCmap.CheckOrderingType('漢', false) & AdobeCmap.OrderingType.Japan1);
			Assert.Equal(AdobeCmap.OrderingType.Ascii, AdobeCmap.CheckOrderingType('A', false) & AdobeCmap.OrderingType.Ascii);
			Assert.NotEqual((AdobeCmap.OrderingType)0, AdobeCmap.CheckOrderingType('ｱ', false) & AdobeCmap.OrderingType.Katakana);
			Assert.NotNull(AdobeCmap.GetFontName(AdobeCmap.OrderingType.Japan1));
		}

		[Fact]
		public void ImagesAreDrawnAsXObjects()
		{
			Document doc = new Document();
			PdfGraphics g = NewPage(doc);
			using (Bitmap bmp = new Bitmap(8, 8))
			using (Bitmap alpha = new Bitmap(8, 8, PixelFormat.Format32bppArgb))
			{
				using (System.Drawing.Graphics gg = System.Drawing.Graphics.FromImage(bmp))
					gg.Clear(Color.Blue);
				alpha.SetPixel(1, 1, Color.FromArgb(128, 255, 0, 0));
				MemoryStream jpeg = new MemoryStream();
				bmp.Save(jpeg, ImageFormat.Jpeg);
				using (Image jpg = Image.FromStream(jpeg))
				{
					g.DrawImage(bmp, new RectangleF(10, 10, 40, 40));
					g.DrawImage(jpg, new RectangleF(60, 10, 40, 40));
					g.DrawImage(alpha, new RectangleF(110, 10, 40, 40));
					// bmp is drawn a second time, which makes five Do operators but shares one
					// image object.
					g.DrawImage(bmp, new RectangleF(10, 60, 40, 40));
				}
			}
			// a palette image with a carriage return (13) among its colour bytes
			using (Bitmap indexed = new Bitmap(8, 8, PixelFormat.Format8bppIndexed))
			{
				ColorPalette palette = indexed.Palette;
				// A colour byte of 13 in the palette tests how carriage returns are written inside
				// the palette's literal string.
				palette.Entries[0] = Color.FromArgb(13, 200, 13);
				indexed.Palette = palette;
				g.DrawImage(indexed, new RectangleF(300, 300, 200, 200));
			}
			PdfRead pdf = PdfDocumentTests.Save(doc);

			Assert.Equal(5, Regex.Matches(pdf.PageContent(0), @"/Img\d+ Do").Count);
			Assert.Single(pdf.Find("/DCTDecode"));
			Assert.Single(pdf.Find("/SMask"));
			// The alpha image gets a separate soft mask image, so the five image objects are bmp,
			// the JPEG, the alpha image, its mask and the palette image.
			Assert.Equal(5, pdf.Find("/Subtype /Image").Count);   // bitmap (shared), jpeg, alpha image and its mask, palette image
			// a reader takes a bare CR in a literal string for LF: the palette escapes it, and the colour comes back
			string colours = pdf.Object(Assert.Single(pdf.Find("[/Indexed /DeviceRGB")));
			// Between the palette's opening parenthesis and its closing ")]" no raw CR may remain.
			Assert.DoesNotContain("\r", colours.Substring(colours.IndexOf('('), colours.LastIndexOf(")]") - colours.IndexOf('(')));
			// At 72 dpi one pixel is one point, so pixel 340,340 lies inside the 200-point square
			// drawn at 300,300.
			using (Bitmap page = pdf.Render(0, 72))
				Assert.Equal(Color.FromArgb(13, 200, 13).ToArgb(), page.GetPixel(340, 340).ToArgb());
		}

		[Theory]
		[InlineData(EncryptObject.EncryptionType.Acrobat3_RC4_40, "/R 2", "owner", true)]
		[InlineData(EncryptObject.EncryptionType.Acrobat5_RC4_128, "/R 3", "owner", true)]
		[InlineData(EncryptObject.EncryptionType.Acrobat6_RC4_128, "/R 4", "owner", true)]
		[InlineData(EncryptObject.EncryptionType.Acrobat5_RC4_128, "/R 3", "owner", false)]
		[InlineData(EncryptObject.EncryptionType.Acrobat6_RC4_128, "/R 4", null, false)]
		public void EncryptedDocumentOpensOnlyWithThePassword(EncryptObject.EncryptionType type, string revision, string owner, bool metadata)
		{
			Document doc = new Document();
			doc.Encrypt.UserPassword = "user";
			doc.Encrypt.OwnerPassword = owner;
			doc.Encrypt.EncryptMetadata = metadata;
			doc.Encrypt.PDFEncryptionType = type;
			doc.Encrypt.PDFPermit = EncryptObject.Permit.Print;
			doc.Info.Title = "Secret (report)";
			doc.Info.Author = "山田";
			using (System.Drawing.Font font = new System.Drawing.Font("DejaVu Sans", 12))
				NewPage(doc).DrawString("Confidential", font, Brushes.Black, new PointF(20, 20));
			PdfRead pdf = PdfDocumentTests.Save(doc);

			Assert.Contains("/Encrypt 3 0 R", pdf.Trailer);
			Assert.Contains(revision, pdf.Object(3));
			// The title is encrypted, so its plain text must not appear anywhere in the file.
			Assert.DoesNotContain("Secret", pdf.Text);
			int content = int.Parse(Regex.Match(pdf.Object(pdf.Find("/Type /Page\r\n")[0]), @"/Contents (\d+) 0 R").Groups[1].Value);
			// The raw (undecoded) content stream must not show text operators.
			Assert.DoesNotContain("Tj ", System.Text.Encoding.GetEncoding(28591).GetString(pdf.RawStream(content)));
			// Without the password pdftotext fails, and Poppler returns null.
			Assert.Null(pdf.ToText());
			Assert.Contains("Confidential", pdf.ToText("user"));
			// With the user password, pdfinfo decrypts the info strings, including the UTF-16
			// author.
			string info = pdf.Poppler("pdfinfo", "user");
			Assert.Contains("Title:           Secret (report)", info);
			Assert.Contains("Author:          山田", info);
			// the string form encrypts to the bytes of the byte form; SetDictionary holds what the Writer wrote
			Assert.Equal(doc.Encrypt.Encrypt(System.Text.Encoding.BigEndianUnicode.GetBytes("Secret")), System.Text.Encoding.GetEncoding(28591).GetBytes(doc.Encrypt.Encrypt("Secret")));
			// Rebuilding the dictionary must reproduce the /O string in the file, a 40-bit key
			// length for revision 2 and 128 otherwise, and the crypt filter entries only for
			// revision 4.
			doc.Encrypt.SetDictionary();
			PDFObject.DictionaryObject dict = doc.Encrypt.Dictionary;
			Assert.Equal(Regex.Match(pdf.Object(3), @"/O (\(.*?\))\r\n/P", RegexOptions.Singleline).Groups[1].Value, dict["O"]);
			Assert.Equal(revision == "/R 2" ? 40 : 128, (int)dict["Length"]);
			Assert.Equal(revision == "/R 4", dict.ContainsKey("StmF") && dict.ContainsKey("Filter"));
		}
	}
}
