/*
 * Builds documents with the library's Document class, saves them to memory and checks the written
 * PDF through PdfRead: page sizes, the cross-reference table, the trailer and the info dictionary.
 * Save is also used by the drawing tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using Xunit;

namespace ExcelCreator.Tests
{
	public class PdfDocumentTests
	{
		internal static PdfRead Save(Document doc)
		{
			MemoryStream ms = new MemoryStream();
			doc.Save(ms);
			return new PdfRead(ms.ToArray());
		}

		[Fact]
		public void PagesWithOwnPaperSizeAreNumberedAndIndexed()
		{
			Document doc = new Document();
			doc.Pages.CreatePage().GetGraphics();
			PageObject second = doc.Pages.CreatePage();
			// Swapping width and height gives this page a MediaBox of its own, while the page tree
			// keeps the default 595 by 842.
			second.PaperSize = new SizeF(842f, 595f);
			second.GetGraphics();
			PdfRead pdf = Save(doc);

			Assert.StartsWith("%PDF-1.4", pdf.Text);
			Assert.Contains("/Count 2", pdf.Object(2));
			Assert.Contains("/MediaBox [0 0 595 842]", pdf.Object(2));
			Assert.Contains("/MediaBox [0 0 842 595]", pdf.Object(second.Number));
			// objects 1..N, each at the offset the xref gives, and the trailer's /Size and startxref agree
			Match xref = Regex.Match(pdf.Text, @"xref\r\n0 (\d+)\r\n((?:\d{10} \d{5} [fn]\r\n)+)");
			int size = int.Parse(xref.Groups[1].Value);
			// The xref also counts entry 0, the free head of the list, so a document with objects
			// 1 to 5 has /Size 6.
			Assert.Equal(pdf.Offsets.Count + 1, size);
			string[] rows = xref.Groups[2].Value.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			for (int n = 1; n < size; n++)
				Assert.Equal(pdf.Offsets[n], int.Parse(rows[n].Substring(0, 10)));
			Assert.Contains("/Size " + size, pdf.Trailer);
			Assert.Contains("/Root 1 0 R", pdf.Trailer);
			Assert.Contains("/Type /Catalog", pdf.Object(1));
			// startxref must point at the start of "xref"; here character indexes of pdf.Text are
			// taken as byte offsets.
			Assert.Equal(xref.Index, int.Parse(Regex.Match(pdf.Text, @"startxref\r\n(\d+)").Groups[1].Value));
			Assert.EndsWith("%%EOF\r\n", pdf.Text);
		}

		[Fact]
		public void InfoHoldsTheDocumentProperties()
		{
			Document doc = new Document();
			doc.Pages.CreatePage();
			doc.Info.Title = "Report (1)";
			doc.Info.Author = "山田";
			doc.Info.Subject = "Subject";
			doc.Info.Creator = "Creator";
			doc.Info.Producer = "Producer";
			PdfRead pdf = Save(doc);

			Assert.Contains("/Info 4 0 R", pdf.Trailer);
			string info = pdf.Object(4);
			Assert.Contains(@"/Title (Report \(1\))", info);
			// Text beyond Latin letters is written as UTF-16BE hex with the byte order mark FEFF:
			// 山 is 5C71 and 田 is 7530.
			Assert.Contains("/Author <FEFF5C717530>", info);
			Assert.Contains("/Subject (Subject)", info);
			Assert.Contains("/Creator (Creator)", info);
			Assert.Contains("/Producer (Producer)", info);
			Assert.Matches(@"/CreationDate \(D:\d{14}\)", info);
			Assert.Equal(DateTime.Now.Date, doc.Info.CreationDate.Date);
		}
	}
}
