/*
 * Builds small EMF files word by word, plays them onto a PDF page through EmfDocument and checks
 * the page's content stream. The last test places one in a book through XlsCreator and checks that
 * the saved PDF holds it as paths and text rather than an image. Picture chains Emf's record
 * calls, Build appends the end record and puts the header first, and Play draws the bytes into a
 * 200 x 200 point box at (100, 100).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using JalvoRia.PDF.Drawing.EMF;
using JalvoRia.PDF.Drawing.EMF.Records;
using XlsCrtR;
using Xunit;

namespace ExcelCreator.Tests
{
	/// <summary>EMF pictures played as vectors: an EMF the test builds from records.</summary>
	public class EmfTests
	{
		/// <summary>Builds an EMF of 1000 x 1000 logical units (anisotropic mapping) from records given as 32-bit words.</summary>
		class Emf
		{
			/// <summary>
			/// Each record is a word array: type, size in bytes, then its data words.
			/// </summary>
			readonly List<int[]> m_Records = new List<int[]>();

			public Emf Rec(int type, params int[] words)
			{
				// The size counts the two leading words, so three data words give 5 words, 20
				// bytes.
				int[] r = new int[words.Length + 2];
				r[0] = type;
				r[1] = r.Length * 4;
				words.CopyTo(r, 2);
				m_Records.Add(r);
				return this;
			}

			/// <summary>UTF-16 text as words, padded to 4 bytes.</summary>
			public static int[] Text(string s, int words)
			{
				// The buffer is words * 4 zero bytes, so a shorter string is zero-padded, and a
				// longer one makes CopyTo throw.
				byte[] b = new byte[words * 4];
				Encoding.Unicode.GetBytes(s).CopyTo(b, 0);
				int[] w = new int[words];
				Buffer.BlockCopy(b, 0, w, 0, b.Length);
				return w;
			}

			public Emf Font(int handle, int height, string face)
			{
				// The handle comes first so the font can be selected and looked up by it; the face
				// name takes 16 words (32 UTF-16 units), and 48 zero words fill the rest.
				List<int> w = new List<int> { handle, height, 0, 0, 0, 400, 0, 0 };
				w.AddRange(Text(face, 16));
				w.AddRange(new int[48]);
				return Rec(82, w.ToArray());
			}

			public Emf TextOut(int x, int y, string s)
			{
				// The string offset 76 counts bytes from the record start: 8 for type and size
				// plus the 17 words before the string; the word added next is the offset of the
				// character advances, which come after the padded string.
				List<int> w = new List<int> { 0, 0, -1, -1, 2, 0, 0, x, y, s.Length, 76, 0, 0, 0, 0, 0 };
				// Each UTF-16 unit is 2 bytes, rounded up to whole words: "Vector text" has 11
				// characters, 22 bytes, 6 words, so the advances start at 100.
				int strWords = (s.Length * 2 + 3) / 4;
				w.Add(76 + strWords * 4);
				w.AddRange(Text(s, strWords));
				// One advance of 60 for each character.
				for (int i = 0; i < s.Length; i++)
					w.Add(60);
				return Rec(84, w.ToArray());
			}

			public byte[] Build()
			{
				// The end record is added here so that it follows every record added before Build.
				Rec(14, 0, 16, 20);
				// The total starts with the 88-byte header; the record count adds 1 for the header
				// itself, because the end record is already in the list.
				int total = 88;
				foreach (int[] r in m_Records)
					total += r[1];
				int[] header = { 1, 88, 0, 0, 1000, 1000, 0, 0, 26458, 26458, 0x464D4520, 0x10000, total, m_Records.Count + 1, 3, 0, 0, 0, 1000, 1000, 264, 264 };
				MemoryStream ms = new MemoryStream();
				foreach (int[] r in new[] { header }.Concat(m_Records))
					foreach (int v in r)
						ms.Write(BitConverter.GetBytes(v), 0, 4);
				return ms.ToArray();
			}
		}

		/// <summary>A triangle and a text line, in window 1000 x 1000 over the given viewport.</summary>
		static byte[] Picture(int viewport)
		{
			// The polygon's three points are packed as 16-bit x, y pairs, one word each: 0, 1000
			// and 1000 << 16 are (0, 0), (1000, 0) and (0, 1000), which the content check finds as
			// m, l, l.
			return new Emf()
				.Rec(17, 8).Rec(9, 1000, 1000).Rec(11, viewport, viewport)
				.Rec(86, 0, 0, 0, 0, 3, 0, 1000, 1000 << 16)
				.Font(1, -120, "DejaVu Sans").Rec(37, 1).Rec(24, 0x0000FF)
				.TextOut(100, 600, "Vector text")
				.Build();
		}

		static string Play(byte[] emf, out EmfDocument doc)
		{
			Document pdf = new Document();
			doc = new EmfDocument(emf);
			// The box is 200 points wide, so the picture's 1000 units map at 0.2 per unit.
			doc.Play(pdf.Pages.CreatePage().GetGraphics(), new RectangleF(100, 100, 200, 200));
			return PdfDocumentTests.Save(pdf).PageContent(0);
		}

		[Fact]
		public void PlayingAnEmfDrawsItsPolygonAndText()
		{
			EmfDocument emf;
			string content = Play(Picture(1000), out emf);
			Assert.Matches(@"0 0 m\s+1000 0 l\s+0 1000 l\s+h\s+f", content);
			Assert.Matches(@"1 0 0 rg[\s\S]*BT[\s\S]*Tj", content);
		}

		[Fact]
		public void CreatedObjectsAreFoundByTheirObjectID()
		{
			EmfDocument emf;
			Play(Picture(1000), out emf);
			// Only handle 1 is created, by the font record, so handle 2 has no object.
			Assert.IsType<EMR_EXTCREATEFONTINDIRECTW>(emf.GetObject(1));
			Assert.Null(emf.GetObject(2));
		}

		[Fact]
		public void TheWindowToViewportRatioScalesThePicture()
		{
			EmfDocument emf;
			// Reads the x scale of the matrix that also moves the picture to (100, 100).
			Func<string, double> scale = c => double.Parse(Regex.Match(c, @"([\d.]+) 0 0 [\d.]+ 100 100 cm").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
			double full = scale(Play(Picture(1000), out emf)), half = scale(Play(Picture(500), out emf));
			Assert.Equal(0.2, full, 3);                    // 1000 logical units over the 200 pt destination
			// With a viewport of 500, the factor halves to 0.1.
			Assert.Equal(full / 2, half, 3);
		}

		[Fact]
		public void AnEmfPictureInABookIsSavedAsVectors()
		{
			XlsCreator xls = new XlsCreator();
			xls.CreateBook(EngineTests.TempFile(xlVersion.ver2007), 1, xlVersion.ver2007);
			ImageProperties prop = new ImageProperties();
			prop.ex = 3;
			prop.ey = 8;
			// The EMF bytes go in like any picture; the PDF then holds its text and a filled path
			// but no image object.
			xls.Cell("B2").DrawImage(Picture(1000), prop);
			MemoryStream pdf = new MemoryStream();
			xls.CloseBook(true, pdf, false);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
			PdfRead read = new PdfRead(pdf.ToArray());

			Assert.Contains("Vector text", read.ToText());
			Assert.Matches(@"\bh\s+f", read.PageContent(0));
			Assert.Empty(read.Find("/Subtype /Image"));
		}
	}
}
