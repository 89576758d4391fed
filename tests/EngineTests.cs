/*
 * Exercises XlsCrt, the engine under XlsCreator, through its positioning and Write calls, then
 * reads the saved files with NPOI. It also provides TempFile and Open for the other test classes.
 * Each test uses one XlsCrt in a using block and selects a cell with Cell or Pos before acting on
 * it, so the selection before a write decides where the value goes.
 */
using System;
using System.Drawing;
using System.IO;
using ExcelCreator;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using XlsCrtR;
using Xunit;

namespace ExcelCreator.Tests
{
	/// <summary>The engine's rules through XlsCrt, read back with NPOI.</summary>
	public class EngineTests
	{
		/// <summary>
		/// A new GUID name in the temporary folder, with .xls for ver97 and .xlsx for any other
		/// version.
		/// </summary>
		internal static string TempFile(xlVersion version)
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + (version == xlVersion.ver97 ? ".xls" : ".xlsx"));
		}

		internal static IWorkbook Open(string file)
		{
			// WorkbookFactory reads the whole book before the stream is disposed, so the returned
			// workbook stays usable.
			using (FileStream fs = File.OpenRead(file))
				return WorkbookFactory.Create(fs);
		}

		[Fact]
		public void ErrorCodesForNoBookBadSheetAndPositionsPastTheVersionsLimits()
		{
			using (XlsCrt crt = new XlsCrt(0, typeof(EngineTests)))
			{
				// Selecting and writing with no book open fails with errNotOpen.
				crt.Pos(0, 0);
				crt.WriteString("x");
				Assert.Equal(xlErrorNo.errNotOpen, crt.ErrorNo);

				string xls = TempFile(xlVersion.ver97), xlsx = TempFile(xlVersion.ver2007);
				uint a = 0, b = 0;
				Assert.Equal(0, crt.CreateBookEx(xls, 2, xlVersion.ver97, ref a));
				Assert.Equal(0, crt.CreateBookEx(xlsx, 2, xlVersion.ver2007, ref b));
				crt.SelectBook(a);
				// Book a has two sheets, so sheet 5 fails.
				crt.SheetNo = 5;
				Assert.Equal(xlErrorNo.errSheetNo, crt.ErrorNo);
				// Column index 256 is past .xls's 256 columns (0-255); the same column with row
				// 65536 is fine in .xlsx, but column 16384 is not.
				crt.Pos(256, 0);
				crt.WriteInteger(1);
				Assert.Equal(xlErrorNo.errLocate, crt.ErrorNo);
				crt.SelectBook(b);
				crt.Pos(256, 65536);
				crt.WriteInteger(1);
				Assert.Equal(xlErrorNo.errNoError, crt.ErrorNo);
				crt.Pos(16384, 0);
				crt.WriteInteger(1);
				Assert.Equal(xlErrorNo.errLocate, crt.ErrorNo);
				crt.CloseBookEx(false, a);
				crt.CloseBookEx(false, b);
				// ReadBook on the unsaved .xls path fails and returns the error number negated.
				Assert.Equal(-(int)xlErrorNo.errDontOpen, crt.ReadBook(xls));
			}
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void WrittenValuesReadBack(xlVersion version)
		{
			string file = TempFile(version);
			using (XlsCrt crt = new XlsCrt(0, typeof(EngineTests)))
			{
				Assert.Equal(0, crt.CreateBook(file, 2, version));
				// Values go to the second sheet; after ReadBook the test selects sheet 1 again
				// before GetCellData.
				crt.SheetNo = 1;
				crt.Cell("A1"); crt.WriteString("name");
				crt.Cell("B2"); crt.WriteInteger(42);
				crt.Cell("C3"); crt.WriteDouble(1.5);
				crt.Cell("D4"); crt.WriteFormula("=B2*C3");
				crt.CloseBook(true);
				Assert.Equal(xlErrorNo.errNoError, crt.ErrorNo);

				Assert.Equal(0, crt.ReadBook(file));
				crt.SheetNo = 1;
				crt.Cell("B2");
				Assert.Equal(42, crt.GetCellData());
				crt.CloseBook(false);
			}
			ISheet sheet = Open(file).GetSheetAt(1);
			Assert.Equal("name", sheet.GetRow(0).GetCell(0).StringCellValue);
			Assert.Equal(1.5, sheet.GetRow(2).GetCell(2).NumericCellValue);
			Assert.Equal("B2*C3", sheet.GetRow(3).GetCell(3).CellFormula);
			File.Delete(file);
		}

		[Fact]
		public void TemplateVariableIsFilledAndTheTemplateKept()
		{
			string template = TempFile(xlVersion.ver97), output = TempFile(xlVersion.ver97);
			using (XlsCrt crt = new XlsCrt(0, typeof(EngineTests)))
			{
				crt.CreateBook(template, 1, xlVersion.ver97);
				crt.Cell("B2"); crt.WriteString("**name");
				crt.Cell("C5"); crt.WriteString("Dear **who,");
				crt.CloseBook(true);

				Assert.Equal(0, crt.OpenBook(output, template));
				// VarCheck stays true while an unfilled occurrence of the name is left.
				Assert.True(crt.VarCheck("name"));
				// The offset 1, 0 writes one column to the right, C2, and leaves the variable in
				// place; the plain Cell call then replaces it, after which VarCheck is false.
				crt.Cell("**name", 1, 0); crt.WriteInteger(7);
				crt.Cell("**name"); crt.WriteString("Taro");
				Assert.False(crt.VarCheck("name"));
				// Insert mode puts the value into the text in place of **who, giving "Dear
				// Hanako,"; the mode is set back afterwards because it is global.
				crt.VarInsertMode = xlVarInsertMode.varInsert;
				crt.Cell("**who"); crt.WriteString("Hanako");
				crt.VarInsertMode = xlVarInsertMode.varReplace;
				crt.CloseBook(true);
				Assert.Equal(xlErrorNo.errNoError, crt.ErrorNo);
			}
			ISheet sheet = Open(output).GetSheetAt(0);
			Assert.Equal("Taro", sheet.GetRow(1).GetCell(1).StringCellValue);
			Assert.Equal(7, sheet.GetRow(1).GetCell(2).NumericCellValue);
			Assert.Equal("Dear Hanako,", sheet.GetRow(4).GetCell(2).StringCellValue);
			Assert.Equal("**name", Open(template).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void RowAndColumnInsertDeleteMoveNamesAndMerges(xlVersion version)
		{
			string file = TempFile(version);
			using (XlsCrt crt = new XlsCrt(0, typeof(EngineTests)))
			{
				crt.CreateBook(file, 1, version);
				Assert.Empty(crt.RangeNames());
				crt.AppendRange("area", new Rectangle(0, 2, 1, 3));      // A3:B4
				crt.AppendRange("area", new Rectangle(3, 9, 3, 9));      // D10
				crt.Pos(2, 2, 3, 3);                                     // C3:D4
				CellAttr merge = crt.InitCellAttr();
				merge.fMCell = 1;
				crt.SetCellAttr(merge);

				// Inserting two rows at 1 moves A3:B4 to A5:B6, D10 to D12, and the merge C3:D4 to
				// C5:D6.
				crt.RowInsert(1, 2);
				Assert.Equal(new[] { new Rectangle(0, 4, 1, 5), new Rectangle(3, 11, 3, 11) }, crt.NameRangePos("area"));
				// Deleting column A shifts everything left: the area becomes A5:A6 and the merge
				// B5:C6.
				crt.ColumnDelete(0, 1);
				Assert.Equal(new Rectangle(0, 4, 0, 5), (Rectangle)crt.NameRangePos("area").GetValue(0));
				crt.RowDelete(11, 1);                                    // the second area goes away
				Assert.Single(crt.NameRangePos("area"));
				// With IgnoreChangeNameAddress set, deleting row 0 leaves the name at A5:A6, while
				// the merge still moves up to B4:C5, as the saved file shows.
				crt.IgnoreChangeNameAddress = true;
				crt.RowDelete(0, 1);
				Assert.Equal(new Rectangle(0, 4, 0, 5), (Rectangle)crt.NameRangePos("area").GetValue(0));
				Assert.Equal(new Rectangle(1, 3, 2, 4), Assert.Single(crt.GetMergedCells()));
				crt.CloseBook(true);
			}
			ISheet sheet = Open(file).GetSheetAt(0);
			Assert.Equal("B4:C5", sheet.GetMergedRegion(0).FormatAsString());
			Assert.Equal("Sheet1!$A$5:$A$6", Open(file).GetName("area").RefersToFormula);
		}

		[Fact]
		public void SettingAttributesMergesOnlyTheChangedFields()
		{
			string file = TempFile(xlVersion.ver2007);
			using (XlsCrt crt = new XlsCrt(0, typeof(EngineTests)))
			{
				crt.CreateBook(file, 1, xlVersion.ver2007);
				crt.Cell("A1");
				// InitCellAttr gives a blank set in which only the fields set afterwards are
				// applied; the second SetCellAttr shows this by keeping the earlier font and
				// border.
				CellAttr attr = crt.InitCellAttr();
				attr.FntNo = (short)crt.CreateFont("IPAGothic", 14, 10, 1, 1);
				attr.sBtm = 1;
				crt.SetCellAttr(attr);
				// first is the XF number that holds the font and the bottom border.
				int first = crt.GetCellAttrNo();

				attr = crt.InitCellAttr();
				// Setting only the alignment, 2, which reads back as centred, keeps the earlier
				// border and font.
				attr.alcH = 2;
				crt.SetCellAttr(attr);
				CellAttr now = crt.GetCellAttr(crt.GetCellAttrNo());
				Assert.Equal(2, now.alcH);
				Assert.Equal(1, now.sBtm);
				Assert.Equal(crt.GetCellAttr(first).FntNo, now.FntNo);

				crt.Cell("B1");
				crt.SetCellAttr(attr);                                   // the same attributes twice give one XF
				crt.Cell("A1");
				attr.FntNo = crt.GetCellAttr(first).FntNo;
				attr.sBtm = 1;
				crt.SetCellAttr(attr);
				Assert.Equal(crt.GetCellAttrNo(), crt.GetCellAttrNo());
				crt.CloseBook(true);
			}
			ICell cell = Open(file).GetSheetAt(0).GetRow(0).GetCell(0);
			IFont font = Open(file).GetFontAt(cell.CellStyle.FontIndex);
			Assert.Equal(HorizontalAlignment.Center, cell.CellStyle.Alignment);
			Assert.Equal(BorderStyle.Thin, cell.CellStyle.BorderBottom);
			Assert.True(font.IsBold);
			Assert.Equal(14, font.FontHeightInPoints);
		}
	}
}
