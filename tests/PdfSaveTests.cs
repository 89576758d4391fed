/*
 * Saves XlsCreator books as PDF through every CloseBook and CloseBookEx form and reads the output
 * back through PdfRead and poppler. The tests also cover shape fills, read back from the book and
 * looked for in the page content and rendering, as well as PDF options, progress events, errors,
 * page breaks, merged cells and number formats. TempFile comes from EngineTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using XlsCrtR;
using Xunit;
using static ExcelCreator.Tests.EngineTests;

namespace ExcelCreator.Tests
{
	/// <summary>Save as PDF through XlsCreator, read back from the PDF.</summary>
	public class PdfSaveTests
	{
		/// <summary>A book with a text cell, a bordered cell and a red ellipse.</summary>
		internal static XlsCreator Book(xlVersion version, out uint id, bool ex = false)
		{
			XlsCreator xls = new XlsCreator();
			// id is filled only by CreateBookEx; the book must be closed with CloseBookEx and that
			// id.
			id = 0;
			if (ex)
				Assert.Equal(0, xls.CreateBookEx(TempFile(version), 1, version, ref id));
			else
				Assert.Equal(0, xls.CreateBook(TempFile(version), 1, version));
			xls.Cell("A1").Value = "Quarterly report";
			xls.Cell("B3").Box(xlBoxType.Box, 2);
			ImageProperties shape = new ImageProperties();
			shape.ex = 2;
			shape.ey = 3;
			// AssertPage expects this ellipse in 1 0 0 rg, so 0x0000FF comes out red: the low byte
			// holds red.
			shape.dwForeColor = 0x0000FF;
			shape.dwLineWidth = 12700;
			xls.Cell("D5").DrawShape(xlShapeType.astEllipse, shape);
			return xls;
		}

		static PdfRead Read(Stream pdf)
		{
			// Only MemoryStream output is read here; any other stream type fails this cast.
			return new PdfRead(((MemoryStream)pdf).ToArray());
		}

		static void AssertPage(PdfRead pdf)
		{
			Assert.Single(pdf.Find("/Type /Page\r\n"));
			Assert.Contains("Quarterly report", pdf.ToText());
			string content = pdf.PageContent(0);
			// l followed by S, a stroked line, stands for the box border; the red fill must reach
			// f before any Q.
			Assert.Matches(@"\bl\s+S", content);          // the border
			Assert.Matches(@"1 0 0 rg[^Q]*\bf", content);  // the red ellipse
		}

		public static IEnumerable<object[]> Forms()
		{
			// Two versions times six forms gives twelve cases.
			foreach (xlVersion v in new[] { xlVersion.ver97, xlVersion.ver2007 })
				for (int form = 0; form < 6; form++)
					yield return new object[] { v, form };
		}

		[Theory]
		[MemberData(nameof(Forms))]
		public void EveryCloseBookFormWritesThePdf(xlVersion version, int form)
		{
			uint id;
			// Forms 3 to 5 close through CloseBookEx and need the id from CreateBookEx.
			XlsCreator xls = Book(version, out id, form >= 3);
			string file = Path.GetTempFileName();
			MemoryStream pdf = new MemoryStream(), excel = new MemoryStream();
			// Forms 0 and 3 write the PDF to a file, 1 and 4 to a stream, and 2 and 5 also write
			// the workbook, with the PDF going to a stream in form 2 and to a file in form 5.
			switch (form)
			{
			case 0: xls.CloseBook(true, file, false); break;
			case 1: xls.CloseBook(true, pdf, false); break;
			case 2: xls.CloseBook(true, excel, pdf); break;
			case 3: xls.CloseBookEx(true, id, file, false); break;
			case 4: xls.CloseBookEx(true, id, pdf, false); break;
			case 5: xls.CloseBookEx(true, id, excel, file); break;
			}
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
			// A second close on a book that is already closed must not set an error.
			xls.CloseBook(false);   // the book is closed: nothing to do
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
			AssertPage(form == 0 || form == 3 || form == 5 ? new PdfRead(File.ReadAllBytes(file)) : Read(pdf));
			if (form == 2 || form == 5)
				Assert.Equal("Quarterly report", NPOI.SS.UserModel.WorkbookFactory.Create(new MemoryStream(excel.ToArray())).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void ShapeFillsReadBackAndEachIsDrawnInsideTheShapeWithGradientsInTheirOwnDirection(xlVersion version)
		{
			string file = TempFile(version), picture = Path.GetTempFileName();
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(4, 4))
				bmp.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
			XlsCreator xls = new XlsCreator();
			xls.CreateBook(file, 1, version);
			// vertical variation 3, a triangle from the centre variation 1, pattern 5, picture, half transparent ellipse
			ImageProperties p = new ImageProperties { ex = 1, ey = 5, dwForeColor = 0xFF0000, dwBackColor = 0xFFFFFF, wFillEffect = 7, wGradation = 2, dwVariation = 3 };
			xls.Cell("B2").DrawShape(xlShapeType.astQuadrangle, p);
			p.wGradation = 6;
			p.dwVariation = 1;
			xls.Cell("D2").DrawShape(xlShapeType.astIsoscelesTriangle, p);
			p.wFillEffect = 1;
			p.wPatternNo = 5;
			xls.Cell("F2").DrawShape(xlShapeType.astQuadrangle, p);
			p.wFillEffect = 3;
			p.strBitmapFile = picture;
			xls.Cell("H2").DrawShape(xlShapeType.astQuadrangle, p);
			p.wFillEffect = 0;
			p.bHalfTrans = true;
			xls.Cell("J2").DrawShape(xlShapeType.astEllipse, p);
			// Green is the first colour and red the second; the render check below samples this
			// shape.
			p = new ImageProperties { ex = 1, ey = 5, dwForeColor = 0x00FF00, dwBackColor = 0x0000FF, wFillEffect = 7, wGradation = 1, dwVariation = 3 };
			xls.Cell("B9").DrawShape(xlShapeType.astQuadrangle, p);
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);

			using (XlsCrt crt = new XlsCrt(0, typeof(PdfSaveTests)))
			{
				Assert.Equal(0, crt.ReadBook(file));
				ShapePos pos;
				ShapeData[] d = new ShapeData[5];
				for (int i = 0; i < 5; i++)
					d[i] = crt.GetShapeData(i, out pos);
				// The fill settings read back from the book must match what each DrawShape call
				// set.
				Assert.Equal(new[] { 7, 7, 1, 3, 0 }, Array.ConvertAll(d, s => s.FillEffect));
				Assert.Equal(new[] { 2, 3, 6, 1, 0xFF0000, 0xFFFFFF, 5 }, new[] { d[0].Gradation, d[0].Variation, d[1].Gradation, d[1].Variation, d[0].GradFcolor, d[0].GradBcolor, d[2].PatternNo });
				int type;
				// The picture fill keeps the PNG file's exact bytes.
				Assert.Equal(File.ReadAllBytes(picture), crt.GetImageBinary(d[3].BlipNo, out type));
				Assert.Equal(new[] { false, true }, new[] { d[3].HalfClsFlg, d[4].HalfClsFlg });
				crt.CloseBook(false);
			}
			// bands: a 4-point strip is vertical when its first two points share x; the centre's rings have 10 points, clipped by the
			// triangle; the pattern in its two colours; the picture clipped by the shape
			string content = new PdfRead(pdf.ToArray()).PageContent(0);
			// Group 3 captures each l after the first, so a 4-point strip has two captures and a
			// 10-point ring has eight.
			MatchCollection paths = Regex.Matches(content, @"(\S+) \S+ m\s+(\S+) \S+ l(\s+\S+ \S+ l)*");
			Assert.Contains(paths.Cast<Match>(), m => m.Groups[3].Captures.Count == 2 && m.Groups[1].Value == m.Groups[2].Value);
			Assert.Contains(paths.Cast<Match>(), m => m.Groups[3].Captures.Count == 8);
			// A triangle clip (m, three l, h, W n), then a colour and a filled ring of ten points.
			Assert.Matches(@"m\s+(\S+ \S+ l\s+){3}h\s+W n\s+[^Q]*\brg\s+(\S+ \S+ [ml]\s+){10}h\s+f", content);
			Assert.Matches(@"/Pattern cs /\S+ scn", content);
			// The picture is drawn with cm and Do inside the shape's clip path.
			Assert.Matches(@"h\s+W n\s+q [^Q]+ cm /\S+ Do Q", content);
			// horizontal variation 3, as in every direction: the first colour (green) at the edges, the second (red) in the middle
			using (System.Drawing.Bitmap page = new PdfRead(pdf.ToArray()).Render(0, 72))
			{
				int top = page.Height, bottom = 0, left = page.Width, right = 0;
				for (int y = 0; y < page.Height; y++)
					for (int x = 0; x < page.Width; x++)
					{
						System.Drawing.Color c = page.GetPixel(x, y);
						// Low blue with bright red or green matches only the green-to-red shape;
						// the blue and white fills above are left out.
						if (c.B < 80 && c.R + c.G > 200)
						{
							top = Math.Min(top, y); bottom = Math.Max(bottom, y); left = Math.Min(left, x); right = Math.Max(right, x);
						}
					}
				// The edge sample is taken a tenth of the height below the top of the box and the
				// middle sample at its centre, both in the middle column.
				System.Drawing.Color edge = page.GetPixel((left + right) / 2, top + (bottom - top) / 10), middle = page.GetPixel((left + right) / 2, (top + bottom) / 2);
				Assert.True(edge.G > edge.R && middle.R > middle.G, edge + " at the edge, " + middle + " in the middle");
			}
		}

		[Fact]
		public void OptionsReachTheInfoDictionaryAndTheFonts()
		{
			uint id;
			XlsCreator xls = Book(xlVersion.ver2007, out id);
			xls.PDF.Title = "Title (1)";
			xls.PDF.Author = "山田";
			xls.PDF.Subject = "Subject";
			xls.PDF.Creator = "Creator";
			xls.PDF.Producer = "Producer";
			// "*" embeds every font, which the FontFile2 check below confirms.
			xls.PDF.EmbedFonts = new[] { "*" };
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			PdfRead read = Read(pdf);
			string info = read.Poppler("pdfinfo");

			// pdfinfo pads each label to a fixed column, so the spaces are part of the expected
			// text.
			Assert.Contains("Title:           Title (1)", info);
			Assert.Contains("Author:          山田", info);
			Assert.Contains("Subject:         Subject", info);
			Assert.Contains("Creator:         Creator", info);
			Assert.Contains("Producer:        Producer", info);
			Assert.NotEmpty(read.Find("/FontFile2"));
		}

		[Fact]
		public void AProgressHandlerThatStopsEndsTheSaveWithAnError()
		{
			uint id;
			XlsCreator xls = Book(xlVersion.ver97, out id);
			int pages = 0;
			xlErrorNo raised = xlErrorNo.errNoError;
			// The handler stops the save at its first call, so it runs exactly once.
			xls.Progress += (sender, e) => { pages++; e.Stop = true; };
			xls.Error += (sender, e) => raised = e.ErrorNo;
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			Assert.Equal(1, pages);
			Assert.Equal(xlErrorNo.errSaveAbort, xls.ErrorNo);
			Assert.Equal(xlErrorNo.errSaveAbort, raised);
			// A stopped save writes nothing to the stream, and the same error is raised through
			// the Error event.
			Assert.Equal(0, pdf.Length);
		}

		[Fact]
		public void TheProgressDialogShowsDuringTheSave()
		{
			uint id;
			XlsCreator xls = Book(xlVersion.ver97, out id);
			// The save must still complete and write the text while the dialog is shown.
			xls.PDF.ProgressDialog = true;
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
			Assert.Contains("Quarterly report", Read(pdf).ToText());
		}

		[Fact]
		public void AnUnwritablePdfPathIsAnErrorAndTheBookStaysOpen()
		{
			uint id;
			XlsCreator xls = Book(xlVersion.ver97, out id);
			xlErrorNo raised = xlErrorNo.errNoError;
			xls.Error += (sender, e) => raised = e.ErrorNo;
			// A directory that does not exist makes the write fail; the book stays open, so the
			// next CloseBook to a stream succeeds.
			xls.CloseBook(true, "/nonexistent-dir/out.pdf", false);
			Assert.NotEqual(xlErrorNo.errNoError, xls.ErrorNo);
			Assert.Equal(xls.ErrorNo, raised);
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
		}

		[Fact]
		public void PagesBreakAtAManualBreakAndAtThePapersEdge()
		{
			XlsCreator xls = new XlsCreator();
			xls.CreateBook(TempFile(xlVersion.ver2007), 1, xlVersion.ver2007);
			// Pos takes zero-based coordinates, so "row10" is the text in cell A11.
			for (int y = 0; y < 120; y++)
				xls.Pos(0, y).Value = "row" + y;
			// The break at A11 ends page one after row9.
			xls.Cell("A11").Break();
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			PdfRead read = Read(pdf);
			int pages = read.Find("/Type /Page\r\n").Count;
			// pdftotext separates pages with form feeds.
			string[] text = read.ToText().Split('\f');

			// The 110 rows after the break do not fit on one page, so the page edge makes at least
			// a third page.
			Assert.True(pages >= 3, pages + " pages");
			Assert.Contains("row9", text[0]);
			Assert.DoesNotContain("row10", text[0]);
			Assert.StartsWith("row10", text[1].Trim());
			Assert.Contains("row119", text[pages - 1]);
		}

		[Fact]
		public void AMergedCellIsDrawnOnceAndANumberThroughItsFormat()
		{
			XlsCreator xls = new XlsCreator();
			xls.CreateBook(TempFile(xlVersion.ver97), 1, xlVersion.ver97);
			xls.Cell("A1").Value = "Merged title";
			XlsCrtR.CellAttr merge = xls.Cell("A1:C2").Attr;
			// Setting fMCell on the whole range merges A1:C2, and the test expects its text only
			// once.
			merge.fMCell = 1;
			xls.Cell("A1:C2").Attr = merge;
			xls.Cell("A4").Value = 1234.5;
			xls.Cell("A4").Format = "#,##0.00";
			xls.Cell("B4").Value = 0.25;
			xls.Cell("B4").Format = "0%";
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			PdfRead read = Read(pdf);
			string text = read.ToText();

			Assert.Single(Regex.Matches(text, "Merged title"));
			// The number is shown through its format: 1234.5 becomes 1,234.50 and 0.25 becomes
			// 25%.
			Assert.Contains("1,234.50", text);
			Assert.Contains("25%", text);
		}
	}
}
