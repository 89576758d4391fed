/*
 * Drives XlsCreator through whole jobs: each test creates, opens or reads a book, changes it
 * through Cell, Pos and the book and sheet members, closes it, and then reads the saved result
 * back with NPOI or a PDF reader. TempFile and Open come from EngineTests through the static
 * using, so every book gets a fresh temporary name. A failing call shows in ErrorNo, in the Error
 * event and, for the create and open calls, in a non-zero return. The read-back checks always come
 * after CloseBook(true), which writes the book.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Xunit;
using static ExcelCreator.Tests.EngineTests;

// The engine's keyword, insert mode and culture are global (as the engine's API has them): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExcelCreator.Tests
{
	/// <summary>One test a job of XlsCreator, read back with NPOI, then the component's own rules.</summary>
	public class ComponentTests
	{
		/// <summary>
		/// Returns a component whose book is already created at a new temporary path with the
		/// version's extension, failing the test unless CreateBook returns 0; the caller writes to
		/// it and must close it.
		/// </summary>
		static XlsCreator Create(xlVersion version, out string file, int sheets = 1)
		{
			XlsCreator xls = new XlsCreator();
			file = TempFile(version);
			Assert.Equal(0, xls.CreateBook(file, sheets, version));
			return xls;
		}

		/// <summary>
		/// Writes text into B2 of a fresh .xls book and closes it with saving, so the returned path
		/// is a ready template; the default "**name" is a variable that Cell("**name") finds, and
		/// it reads back at row 1, cell 1.
		/// </summary>
		static string Template(string text = "**name")
		{
			string file;
			XlsCreator xls = Create(xlVersion.ver97, out file);
			xls.Cell("B2").Value = text;
			xls.CloseBook(true);
			return file;
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void CreateBookWithValuesFormulasAttributesBordersAndSizes(xlVersion version)
		{
			string file;
			// Two sheets are created but only the first is written; NumberOfSheets checks the
			// count later.
			XlsCreator xls = Create(version, out file, 2);
			xls.Cell("A1").Value = "text";
			xls.Cell("B1").Value = 10;
			xls.Cell("C1").Value = 1.5;
			// The number format is set before the formula on D1, and the read-back shows the
			// formula cell kept it.
			xls.Cell("D1").Format = "#,##0.000";
			xls.Cell("D1").Func = "=B1*C1";
			xls.Cell("A1").Font("IPAGothic", 14, 10, 1, 1);
			xls.Cell("C1").Format = "0.00";
			// The attribute set is read, one field is changed and the whole set is written back;
			// the read-back checks alcH 3 as right alignment.
			XlsCrtR.CellAttr attr = xls.Cell("B1").Attr;
			attr.alcH = 3;
			xls.Cell("B1").Attr = attr;
			// Pos takes start column, start row, end column, end row, so the box covers A3:B4; the
			// read-back looks at B4's right edge and A3's bottom edge.
			xls.Pos(0, 2, 1, 3).Box(xlBoxType.Ltc, 1);
			xls.Cell("A1").ColWidth = 30;
			xls.Cell("A2").RowHeight = 10;
			xls.CloseBook(true);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);

			IWorkbook book = Open(file);
			ISheet sheet = book.GetSheetAt(0);
			Assert.Equal(2, book.NumberOfSheets);
			Assert.Equal("text", sheet.GetRow(0).GetCell(0).StringCellValue);
			Assert.Equal(10, sheet.GetRow(0).GetCell(1).NumericCellValue);
			// NPOI gives the formula without its leading '='.
			Assert.Equal("B1*C1", sheet.GetRow(0).GetCell(3).CellFormula);
			Assert.Equal("#,##0.000", sheet.GetRow(0).GetCell(3).CellStyle.GetDataFormatString());
			// Only bold is checked of the font call here; the engine tests also check its 14-point
			// height.
			Assert.True(book.GetFontAt(sheet.GetRow(0).GetCell(0).CellStyle.FontIndex).IsBold);
			Assert.Equal("0.00", sheet.GetRow(0).GetCell(2).CellStyle.GetDataFormatString());
			Assert.Equal(HorizontalAlignment.Right, sheet.GetRow(0).GetCell(1).CellStyle.Alignment);
			Assert.Equal(BorderStyle.Thin, sheet.GetRow(3).GetCell(1).CellStyle.BorderRight);
			Assert.Equal(BorderStyle.Thin, sheet.GetRow(2).GetCell(0).CellStyle.BorderBottom);
			Assert.InRange(sheet.GetColumnWidth(0) / 256.0, 15, 17);      // 30 mm ≈ 15.5 characters
			Assert.InRange(sheet.GetRow(1).HeightInPoints, 28, 29);         // 10 mm = 28.3 pt
		}

		[Fact]
		public void TemplateFromFileBytesAndStreamIsFilledAndKept()
		{
			// One template is filled three ways, from its path, from its bytes and from a stream,
			// each into its own output; the last check shows the template file still has its
			// original bytes.
			string template = Template();
			byte[] bytes = File.ReadAllBytes(template);
			string[] outputs = { TempFile(xlVersion.ver97), TempFile(xlVersion.ver97), TempFile(xlVersion.ver97) };
			XlsCreator xls = new XlsCreator();
			Assert.Equal(0, xls.OpenBook(outputs[0], template));
			xls.Cell("**name").Value = "file";
			xls.CloseBook(true);
			Assert.Equal(0, xls.OpenBook(outputs[1], bytes));
			xls.Cell("**name").Value = "bytes";
			xls.CloseBook(true);
			// OpenBookEmbed takes the template as a stream, and the variable in B2 is still found.
			Assert.Equal(0, xls.OpenBookEmbed(outputs[2], new MemoryStream(bytes)));
			xls.Cell("**name").Value = "stream";
			xls.CloseBook(true);

			Assert.Equal("file", Open(outputs[0]).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
			Assert.Equal("bytes", Open(outputs[1]).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
			Assert.Equal("stream", Open(outputs[2]).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
			Assert.Equal(bytes, File.ReadAllBytes(template));
		}

		[Fact]
		public void ReadBookGivesValuesNamesCountsHiddenStateAndProtection()
		{
			string file = TempFile(xlVersion.ver2007);
			// NPOI writes the source book: a number in A1 of "First", and a second sheet that is
			// password-protected and hidden.
			using (IWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook())
			{
				book.CreateSheet("First").CreateRow(0).CreateCell(0).SetCellValue(3.25);
				book.CreateSheet("Hidden").ProtectSheet("pw");
				book.SetSheetHidden(1, SheetState.Hidden);
				using (FileStream fs = File.Create(file))
					book.Write(fs, false);
			}
			XlsCreator xls = new XlsCreator();
			Assert.Equal(0, xls.ReadBook(file));
			Assert.Equal(2, xls.SheetCount);
			Assert.Equal("Hidden", xls.SheetName2(1));
			Assert.Equal(1, xls.SheetNo2("Hidden"));
			// Cell reads the current sheet, which after ReadBook is sheet 0.
			Assert.Equal(3.25, xls.Cell("A1").Value);
			// On sheet 0 the hidden check is false while ProtectedSheet is already true; once
			// SheetNo moves to sheet 1, IsHiddenSheet and IsProtectedSheet are both true.
			Assert.False(xls.IsHiddenSheet);
			Assert.True(xls.ProtectedSheet);
			xls.SheetNo = 1;
			Assert.True(xls.IsHiddenSheet);
			Assert.True(xls.IsProtectedSheet);
			Assert.Equal("Hidden", xls.SheetName);
			xls.CloseBook(false);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void BookWithoutFileNameIsClosedToAStream(xlVersion version)
		{
			XlsCreator xls = new XlsCreator();
			// CreateBook without a path leaves the book unnamed, and its content goes to the
			// stream given to CloseBook.
			Assert.Equal(0, xls.CreateBook(1, version));
			xls.Cell("A1").Value = "in memory";
			MemoryStream created = new MemoryStream();
			xls.CloseBook(true, created);
			// Opening from the template's bytes alone also has no output path, so the filled book
			// goes to the second stream.
			Assert.Equal(0, xls.OpenBook(File.ReadAllBytes(Template())));
			xls.Cell("**name").Value = "filled";
			MemoryStream filled = new MemoryStream();
			xls.CloseBook(true, filled);

			// ToArray takes the whole stream whatever its position, and WorkbookFactory picks the
			// format from the content, so one read works for both versions.
			Assert.Equal("in memory", WorkbookFactory.Create(new MemoryStream(created.ToArray())).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
			Assert.Equal("filled", WorkbookFactory.Create(new MemoryStream(filled.ToArray())).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
		}

		[Fact]
		public void SeveralBooksAtOnceWithTheExMethods()
		{
			XlsCreator xls = new XlsCreator();
			string a = TempFile(xlVersion.ver97), b = TempFile(xlVersion.ver2007);
			// CreateBookEx returns each id through the ref argument; SelectBook decides which open
			// book the following Cell calls write to, and CloseBookEx closes one book by its id.
			uint ida = 0, idb = 0;
			Assert.Equal(0, xls.CreateBookEx(a, 1, xlVersion.ver97, ref ida));
			Assert.Equal(0, xls.CreateBookEx(b, 1, xlVersion.ver2007, ref idb));
			xls.SelectBook(ida);
			xls.Cell("A1").Value = "first";
			xls.SelectBook(idb);
			xls.Cell("A1").Value = "second";
			xls.CloseBookEx(true, ida);
			xls.CloseBookEx(true, idb);
			Assert.Equal("first", Open(a).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
			Assert.Equal("second", Open(b).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
		}

		[Fact]
		public void ABookRefusedAsAlreadyOpenLeavesTheOpenOneClosableAndCloseBookExToAStreamDeletesItsTempFile()
		{
			XlsCreator xls = new XlsCreator();
			// A book is still open when ReadBook is called again, so that call fails with
			// errDupOpen (its return value is unused); the first book stays the open one, and the
			// next CloseBook(false) closes it.
			Assert.Equal(0, xls.ReadBook(Template("a")));
			xls.ReadBook(Template("b"));
			Assert.Equal(xlErrorNo.errDupOpen, xls.ErrorNo);
			xls.CloseBook(false);
			// Once the first book is closed, the second template opens and shows its own text "b".
			Assert.Equal(0, xls.ReadBook(Template("b")));
			Assert.Equal("b", xls.Cell("B2").Value);
			xls.CloseBook(false);

			// TempPath points at a new empty directory, so the last check can require it to hold
			// no files.
			xls.TempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			uint id = 0;
			// The book has no path, so CloseBookEx writes it to the stream; afterwards the stream
			// is non-empty and the temporary directory is empty.
			Assert.Equal(0, xls.CreateBookEx(1, xlVersion.ver2007, ref id));
			MemoryStream saved = new MemoryStream();
			xls.CloseBookEx(true, id, saved);
			Assert.NotEqual(0, saved.Length);
			Assert.Empty(Directory.GetFiles(xls.TempPath));
		}

		[Fact]
		public void SheetsAreAddedDeletedCopiedRenamedAndSet()
		{
			string file;
			// Starts from two sheets: AddSheet(2) and DelSheet(3, 1) leave three, the first is
			// renamed Data, and CopySheet puts its copy, named Copy, at index 1, giving Data,
			// Copy, Sheet2, Sheet3 as the read-back expects.
			XlsCreator xls = Create(xlVersion.ver2007, out file, 2);
			xls.AddSheet(2);
			xls.DelSheet(3, 1);
			xls.SheetNo = 0;
			xls.SheetName = "Data";
			xls.Cell("A1").Value = "x";
			xls.CopySheet(0, 1, "Copy");
			// ModeGrid acts on the sheet chosen by SheetNo, so gridlines are checked off on index
			// 2; ActiveSheet separately sets the sheet the saved book shows as active.
			xls.SheetNo = 2;
			xls.ActiveSheet = 2;
			xls.Zoom = 150;
			xls.ModeGrid = false;
			xls.RefSheet = "Data";
			Assert.Equal("Copy", xls.SheetName2(1));
			Assert.Equal(3, xls.SheetNo2("Sheet3"));
			Assert.Equal(2, xls.ActiveSheet);
			xls.CloseBook(true);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);

			IWorkbook book = Open(file);
			Assert.Equal(new[] { "Data", "Copy", "Sheet2", "Sheet3" }, new[] { book.GetSheetName(0), book.GetSheetName(1), book.GetSheetName(2), book.GetSheetName(3) });
			Assert.Equal("x", book.GetSheetAt(1).GetRow(0).GetCell(0).StringCellValue);
			Assert.Equal(2, book.ActiveSheetIndex);
			Assert.False(book.GetSheetAt(2).DisplayGridlines);
		}

		[Fact]
		public void RowsColumnsAndBlocksAreDeletedClearedInsertedCopiedAndPasted()
		{
			string file;
			XlsCreator xls = Create(xlVersion.ver97, out file);
			// Rows 0 to 3 of column A get r0 to r3; the trailing notes show column A after each
			// row call.
			for (int y = 0; y < 4; y++)
				xls.Pos(0, y).Value = "r" + y;
			xls.RowDelete(0, 1);          // r1 r2 r3
			xls.RowInsert(1, 1);          // r1 _ r2 r3
			xls.RowCopy(0, 1);            // r1 r1 r2 r3
			// With -1 as the destination, no rows change; the RowPaste below puts row 3's content,
			// r3, into row 5.
			xls.RowCopy(3, -1);
			xls.RowPaste(5);              // row 5 = r3
			xls.RowClear(2, 1);           // r1 r1 _ r3 _ r3
			xls.ColumnInsert(0, 1);       // everything moves to column B
			// ColumnCopy(1, 3) copies column B into D; after ColumnDelete removes C, that copy is
			// column C, which the read-back checks row by row.
			xls.ColumnCopy(1, 3);
			xls.ColumnDelete(2, 1);       // the copy is now column C
			// B1 and B2 both hold r1 at this point, so E1:E2 gets r1, r1; clearing E2 and then
			// column B leaves E1 = r1 with E2 and B1 empty.
			xls.Cell("B1:B2").Copy(4, 0); // block to E1:E2
			xls.Cell("E2").Clear();
			xls.ColumnClear(1, 1);
			xls.CloseBook(true);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);

			ISheet sheet = Open(file).GetSheetAt(0);
			// A missing row or cell reads as an empty string, so cleared cells and never-written
			// cells compare alike; any other cell gives ICell.ToString.
			Func<int, int, string> at = (x, y) => { ICell c = sheet.GetRow(y) == null ? null : sheet.GetRow(y).GetCell(x); return c == null ? "" : c.ToString(); };
			Assert.Equal(new[] { "r1", "r1", "", "r3", "", "r3" }, new[] { at(2, 0), at(2, 1), at(2, 2), at(2, 3), at(2, 4), at(2, 5) });
			Assert.Equal("", at(1, 0));
			Assert.Equal("r1", at(4, 0));
			Assert.Equal("", at(4, 1));
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void PageSetupReachesTheFile(xlVersion version)
		{
			string file;
			XlsCreator xls = Create(version, out file, 2);
			// Margins are given in millimetres: the read-back finds the first, 20, as the left
			// margin and the last, 12, as the footer margin, each in inches as mm / 25.4.
			xls.Margin(20, 15, 25, 30, 10, 12);
			// Only the centre sections are checked: Title in the header and &N in the footer.
			xls.Header("&P", "Title", "&D");
			xls.Footer("", "&N", "");
			xls.Size(xlOrientation.orLandscape, 80, PaperKind.A3);
			xls.Center = xlPageCenter.pcBoth;
			xls.PageOrder = xlPageOrder.poOverThenDown;
			// PrintArea(0, 0, 4, 9) covers columns 0-4 and rows 0-9, written as $A$1:$E$10.
			xls.PrintArea(0, 0, 4, 9);
			xls.Cell("A5").Break();
			// Sheet 1 gets several Size calls in turn; the checks see the last scale, 50, and
			// SizeFree's user paper size, while ResetAllPageBreaks removes the A3 break.
			xls.SheetNo = 1;
			xls.Size(PaperKind.B5);
			xls.Size(xlOrientation.orPortrait, PaperKind.Letter);
			xls.Size(50, PaperKind.A4);
			xls.Cell("A3").Break();
			xls.ResetAllPageBreaks();
			xls.SizeFree(100, 150, "Card");
			xls.CloseBook(true);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);

			IWorkbook book = Open(file);
			ISheet sheet = book.GetSheetAt(0);
			// The third argument of Assert.Equal is the number of decimal places compared.
			Assert.Equal(20 / 25.4, sheet.GetMargin(MarginType.LeftMargin), 3);
			Assert.Equal(12 / 25.4, sheet.GetMargin(MarginType.FooterMargin), 3);
			Assert.Equal("Title", sheet.Header.Center);
			Assert.Equal("&N", sheet.Footer.Center);
			Assert.True(sheet.PrintSetup.Landscape);
			Assert.Equal(80, sheet.PrintSetup.Scale);
			Assert.Equal((short)PaperKind.A3, sheet.PrintSetup.PaperSize);
			Assert.True(sheet.HorizontallyCenter && sheet.VerticallyCenter);
			Assert.True(sheet.PrintSetup.LeftToRight);
			Assert.Equal(new[] { 3 }, sheet.RowBreaks);            // NPOI numbers a break by the last row above it
			Assert.Contains("$A$1:$E$10", book.GetPrintArea(0));
			ISheet second = book.GetSheetAt(1);
			Assert.Equal(50, second.PrintSetup.Scale);
			Assert.Equal(256, second.PrintSetup.PaperSize);                 // SizeFree: a user paper size
			Assert.Empty(second.RowBreaks);
		}

		[Fact]
		public void NamesAndVariablesAreFoundListedAndChanged()
		{
			string file;
			XlsCreator xls = Create(xlVersion.ver97, out file);
			// With this keyword, B3 and the text in C4 both hold the variable total.
			xls.KeyWord = "##";
			xls.Cell("B3").Value = "##total";
			xls.Cell("C4").Value = "Sum ##total yen";
			xls.AppendRange("area", new CellPosition(1, 1, 2, 2));
			xls.AppendRange("area", new CellPosition(4, 4, 4, 4));
			Assert.True(xls.VarCheck("total"));
			// GetVarNamePos takes the occurrence index, and 1 is the second occurrence, C4, given
			// as Size(column, row) = (2, 3).
			Assert.Equal(new Size(2, 3), xls.GetVarNamePos("total", 1));
			// Two occurrences of one name give a single entry in GetVarNames.
			CellPositionCollection vars = xls.GetVarNames;
			Assert.Equal("total", Assert.Single(vars).Name);
			// GetNamePos gives the top-left cell of the name's first area, B2 = (1, 1).
			Assert.Equal(new Size(1, 1), xls.GetNamePos("area"));
			Assert.Equal(2, xls.GetRangeAddress("area").Count);
			// ModifyRange changes only the matching area of the name; with 1, 1 its end column
			// goes from 2 to 3.
			xls.ModifyRange("area", new CellPosition(1, 1, 2, 2), 1, 1);
			Assert.Equal(3, xls.GetRangeAddress("area")[0].EndX);
			xls.DeleteRange("area", new CellPosition(4, 4, 4, 4));
			Assert.Single(xls.GetRangeAddress("area"));
			// In insert mode, Cell with offsets 0, 0 fills the first occurrence: B3, whose whole
			// text is the variable, becomes "100", while C4 keeps "Sum ##total yen".
			xls.VarInsertMode = xlVarInsertMode.varInsert;
			xls.Cell("##total", 0, 0).Value = "100";
			// After DeleteName, or after the last area is deleted, GetRangeAddress returns null
			// rather than an empty collection.
			xls.DeleteName("area");
			Assert.Null(xls.GetRangeAddress("area"));
			xls.CloseBook(true);

			ISheet sheet = Open(file).GetSheetAt(0);
			Assert.Equal("100", sheet.GetRow(2).GetCell(1).StringCellValue);
			Assert.Equal("Sum ##total yen", sheet.GetRow(3).GetCell(2).StringCellValue);
		}

		[Fact]
		public void BookInformationIsRead()
		{
			string file = TempFile(xlVersion.ver2007);
			// NPOI writes text in C5, a style only in F7, a merge A1:C2 and a list validation over
			// B1:B4.
			using (IWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook())
			{
				ISheet s = book.CreateSheet("S");
				s.CreateRow(4).CreateCell(2).SetCellValue("last");
				s.CreateRow(6).CreateCell(5).CellStyle = book.CreateCellStyle();
				s.AddMergedRegion(new CellRangeAddress(0, 1, 0, 2));
				IDataValidationHelper helper = s.GetDataValidationHelper();
				s.AddValidationData(helper.CreateValidation(helper.CreateExplicitListConstraint(new[] { "a", "b" }), new CellRangeAddressList(0, 3, 1, 1)));
				using (FileStream fs = File.Create(file))
					book.Write(fs, false);
			}
			XlsCreator xls = new XlsCreator();
			xls.ReadBook(file);
			// MaxData gives the last cell holding data, C5 = (2, 4), while MaxArea also counts the
			// styled cell F7 = (5, 6).
			Assert.Equal(new Size(2, 4), xls.MaxData(xlPoint.ptMaxPoint));
			Assert.Equal(new Size(5, 6), xls.MaxArea(xlPoint.ptMaxPoint));
			CellPosition merge = Assert.Single(xls.GetMergeCells());
			Assert.Equal("A1:C2", merge.CellAddress);
			// The book holds one shared string, "last".
			Assert.Equal(1, xls.SharedStringCount);
			Assert.Equal("last", xls.SharedStringData(0));
			Assert.Equal(1, xls.GetDataValidationCount());
			DataValidation dv = xls.GetDataValidation(0);
			Assert.Equal(DataValidationType.List, dv.type);
			Assert.Equal(new[] { "a", "b" }, dv.data);
			xls.CloseBook(false);
		}

		[Fact]
		public void FailingCallsSetErrorNoRaiseErrorAndGiveTheMessageInBothCultures()
		{
			XlsCreator xls = new XlsCreator();
			xlErrorNo raised = xlErrorNo.errNoError;
			// The handler keeps the number each Error event carries, so each check compares it
			// with ErrorNo.
			xls.Error += (sender, e) => raised = e.ErrorNo;
			// An empty file name fails before any book exists.
			xls.CreateBook("", 1, xlVersion.ver97);
			Assert.Equal(xlErrorNo.errInvalidFileName, xls.ErrorNo);
			Assert.Equal(xlErrorNo.errInvalidFileName, raised);

			string file;
			xls = Create(xlVersion.ver97, out file);
			// The first component has been replaced, so the handler is attached again to the new
			// one.
			xls.Error += (sender, e) => raised = e.ErrorNo;
			// The book has one sheet, so sheet 9 fails with errSheetNo.
			xls.SheetNo = 9;
			Assert.Equal(xlErrorNo.errSheetNo, raised);
			string japanese = xls.ErrorMessage;
			// ErrorMessage follows ResourceCulture: the default text contains Japanese script, and
			// the en text contains the word sheet.
			xls.ResourceCulture = new CultureInfo("en");
			string english = xls.ErrorMessage;
			Assert.NotEqual(japanese, english);
			Assert.Matches("[ぁ-んァ-ン一-龥]", japanese);
			Assert.Contains("sheet", english, StringComparison.OrdinalIgnoreCase);
			// A successful call clears the message to an empty string.
			xls.SheetNo = 0;
			Assert.Equal("", xls.ErrorMessage);
			xls.CloseBook(false);
		}

		[Fact]
		public void WholeRowsAndColumnsUseMinusOneInCellPositions()
		{
			string file;
			XlsCreator xls = Create(xlVersion.ver97, out file);
			// A -1 column pair means whole rows (here rows 3-5), and a -1 row pair means whole
			// columns (B-D); the positions are stored with the -1 values as given.
			xls.AppendRange("rows", new CellPosition(-1, 2, -1, 4));
			xls.AppendRange("cols", new CellPosition(1, -1, 3, -1));
			CellPosition rows = xls.GetRangeAddress("rows")[0], cols = xls.GetRangeAddress("cols")[0];
			Assert.Equal(new[] { -1, 2, -1, 4 }, new[] { rows.StartX, rows.StartY, rows.EndX, rows.EndY });
			Assert.Equal(new[] { 1, -1, 3, -1 }, new[] { cols.StartX, cols.StartY, cols.EndX, cols.EndY });
			// Moving the end row by 1 takes EndY from 4 to 5; the whole-row name is saved with the
			// .xls last column IV, as Sheet1!$A$3:$IV$6.
			xls.ModifyRange("rows", rows, 0, 1);
			Assert.Equal(5, xls.GetRangeAddress("rows")[0].EndY);
			// Deleting the name's only area removes the name itself.
			xls.DeleteRange("cols", cols);
			Assert.Null(xls.GetRangeAddress("cols"));
			xls.CloseBook(true);
			Assert.Equal("Sheet1!$A$3:$IV$6", Open(file).GetName("rows").RefersToFormula);
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void ACellCallAfterABadReferenceFailsWithErrLocateAndWritesNothing(xlVersion version)
		{
			string file;
			XlsCreator xls = Create(version, out file);
			xlErrorNo raised = xlErrorNo.errNoError;
			xls.Error += (sender, e) => raised = e.ErrorNo;
			// B2 holds a variable, so the read-back can show that the failed calls left it alone.
			xls.Cell("B2").Value = "**var";
			XlsCrtR.ImageProperties shape = new XlsCrtR.ImageProperties { sx = 1, sy = 1, ex = 2, ey = 2 };
			// Bad addresses: empty, digits first, row 0, a column past both versions' limits, and
			// a negative column; each must fail with errLocate.
			Func<XlsCell>[] bad = { () => xls.Cell(""), () => xls.Cell("1A"), () => xls.Cell("A0"), () => xls.Cell("ZZZ"), () => xls.Pos(-1, 0) };
			// Variable names absent from the sheet, with and without offsets; each must fail with
			// errNotVariable.
			Func<XlsCell>[] missing = { () => xls.Cell("**missing"), () => xls.Cell("**missing", 1, 0), () => xls.CellOff("**missing", 1, 1) };
			// Each selector is tried with a write, an attribute read and a shape draw.
			foreach (Func<XlsCell>[] selects in new[] { bad, missing })
				foreach (Func<XlsCell> select in selects)
					foreach (Action<XlsCell> call in new Action<XlsCell>[] { c => c.Value = "x", c => { XlsCrtR.CellAttr a = c.Attr; }, c => c.DrawShape(xlShapeType.astEllipse, shape) })
					{
						// D4 is selected first so that a failure can only come from the selector;
						// the read-back finds D4's row empty, so no failed call fell through to
						// it.
						xls.Cell("D4");
						raised = xlErrorNo.errNoError;
						// select() runs inside call, after the reset, so the event checked is the
						// one raised by the failing selector.
						call(select());
						xlErrorNo error = selects == bad ? xlErrorNo.errLocate : xlErrorNo.errNotVariable;
						Assert.Equal(error, xls.ErrorNo);
						Assert.Equal(error, raised);
					}
			// No failed DrawShape left a shape behind.
			Assert.Equal(0, xls.XlsCrtR.GetShapeCount());
			// A good reference afterwards works and clears ErrorNo.
			xls.Cell("C3").Value = "good";
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
			xls.CloseBook(true);
			ISheet sheet = Open(file).GetSheetAt(0);
			Assert.Null(sheet.GetRow(3));
			Assert.Equal("**var", sheet.GetRow(1).GetCell(1).StringCellValue);
			Assert.Equal("good", sheet.GetRow(2).GetCell(2).StringCellValue);
		}

		[Theory]
		[InlineData(xlVersion.ver97)]
		[InlineData(xlVersion.ver2007)]
		public void AVariablesOccurrencesStayInReadingOrderAfterARowInsert(xlVersion version)
		{
			string file;
			XlsCreator xls = Create(version, out file);
			// Two occurrences of one variable in column C; inserting a row at 0 moves them to C4
			// and C8.
			xls.Cell("C3").Value = "**qty";
			xls.Cell("C7").Value = "**qty";
			xls.RowInsert(0, 1);
			// The name may be given with its keyword; occurrence 0 is the upper one, which Cell
			// fills, so 7 lands in C4.
			Assert.Equal(new Size(2, 3), xls.GetVarNamePos("**qty", 0));
			Assert.Equal(new Size(2, 7), xls.GetVarNamePos("**qty", 1));
			xls.Cell("**qty").Value = 7;
			xls.CloseBook(true);
			Assert.Equal(7, Open(file).GetSheetAt(0).GetRow(3).GetCell(2).NumericCellValue);
		}

		/// <summary>
		/// An .xlsx template as openpyxl writes it, zipped from its parts: text in inline strings, a fill without a pattern type,
		/// a bottom border without applyBorder, and a PNG with a one-cell anchor.
		/// </summary>
		static string OpenpyxlTemplate()
		{
			// ns opens an xmlns attribute whose namespace each part completes; rel opens a
			// relationships part up to the type of rId1, which each part finishes with its
			// relationship kind and target.
			const string ns = "xmlns=\"http://schemas.openxmlformats.org/", rels = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
			string rel = "<Relationships " + ns + "package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rels + "/";
			// A 4 x 4 PNG to embed as the picture the drawing points at.
			MemoryStream png = new MemoryStream();
			using (Bitmap bmp = new Bitmap(4, 4))
				bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			// Pairs of part name and content: the sheet's drawing rId1 leads to drawing1.xml,
			// whose rId1 leads to the PNG; B3 uses style 1 with the bottom border, and A1 holds
			// the variable **title.
			string[] parts =
			{
				"[Content_Types].xml", "<Types " + ns + "package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
					+ "<Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"png\" ContentType=\"image/png\"/>"
					+ "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
					+ "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"
					+ "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>"
					+ "<Override PartName=\"/xl/drawings/drawing1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.drawing+xml\"/></Types>",
				"_rels/.rels", rel + "officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
				"xl/workbook.xml", "<workbook " + ns + "spreadsheetml/2006/main\" xmlns:r=\"" + rels + "\"><sheets><sheet name=\"Sheet\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
				"xl/_rels/workbook.xml.rels", rel + "worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"" + rels + "/styles\" Target=\"styles.xml\"/></Relationships>",
				"xl/styles.xml", "<styleSheet " + ns + "spreadsheetml/2006/main\"><fonts count=\"1\"><font><name val=\"Calibri\"/><sz val=\"11\"/></font></fonts>"
					+ "<fills count=\"2\"><fill><patternFill/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills><borders count=\"2\"><border><left/><right/><top/><bottom/><diagonal/></border>"
					+ "<border><left/><right/><top/><bottom style=\"thin\"><color rgb=\"FF000000\"/></bottom><diagonal/></border></borders>"
					+ "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs><cellXfs count=\"2\">"
					+ "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"1\" xfId=\"0\"/></cellXfs></styleSheet>",
				"xl/worksheets/sheet1.xml", "<worksheet " + ns + "spreadsheetml/2006/main\" xmlns:r=\"" + rels + "\"><sheetFormatPr baseColWidth=\"8\" defaultRowHeight=\"15\"/><sheetData><row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>**title</t></is></c></row>"
					+ "<row r=\"3\"><c r=\"B3\" s=\"1\" t=\"inlineStr\"><is><t>Total</t></is></c></row></sheetData>"
					+ "<pageMargins left=\"0.75\" right=\"0.75\" top=\"1\" bottom=\"1\" header=\"0.5\" footer=\"0.5\"/><drawing r:id=\"rId1\"/></worksheet>",
				"xl/worksheets/_rels/sheet1.xml.rels", rel + "drawing\" Target=\"../drawings/drawing1.xml\"/></Relationships>",
				"xl/drawings/drawing1.xml", "<xdr:wsDr xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"" + rels + "\">"
					+ "<xdr:oneCellAnchor><xdr:from><xdr:col>3</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>4</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:from><xdr:ext cx=\"952500\" cy=\"952500\"/>"
					+ "<xdr:pic><xdr:nvPicPr><xdr:cNvPr id=\"1\" name=\"Image 1\"/><xdr:cNvPicPr/></xdr:nvPicPr><xdr:blipFill><a:blip r:embed=\"rId1\"/><a:stretch><a:fillRect/></a:stretch></xdr:blipFill>"
					+ "<xdr:spPr><a:prstGeom prst=\"rect\"/></xdr:spPr></xdr:pic><xdr:clientData/></xdr:oneCellAnchor></xdr:wsDr>",
				"xl/drawings/_rels/drawing1.xml.rels", rel + "image\" Target=\"../media/image1.png\"/></Relationships>",
			};
			string file = TempFile(xlVersion.ver2007);
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(file)))
			{
				// The nine pairs fill indices 0-17, and the extra pass at i == 18 writes the PNG
				// as xl/media/image1.png; disposing the zip stream finishes the archive.
				for (int i = 0; i <= parts.Length; i += 2)
				{
					zip.PutNextEntry(new ZipEntry(i < parts.Length ? parts[i] : "xl/media/image1.png"));
					byte[] data = i < parts.Length ? System.Text.Encoding.UTF8.GetBytes(parts[i + 1]) : png.ToArray();
					zip.Write(data, 0, data.Length);
				}
			}
			return file;
		}

		[Fact]
		public void ATemplateAsOpenpyxlWritesItIsFilledAndSavedAsPdf()
		{
			// The filled book goes to output and its PDF to the same path with .pdf added, and
			// both are read back.
			string output = TempFile(xlVersion.ver2007), pdf = output + ".pdf";
			XlsCreator xls = new XlsCreator();
			Assert.Equal(0, xls.OpenBook(output, OpenpyxlTemplate()));
			xls.Cell("**title").Value = "請求書";
			// The border without applyBorder still reads as a bottom line (sBtm 1), and the fill
			// without a pattern type reads as no pattern (fPat 0).
			Assert.Equal(1, xls.Cell("B3").Attr.sBtm);
			Assert.Equal(0, xls.Cell("A1").Attr.fPat);
			xls.Cell("A1").Font("Arial", 14, 8, 1, 0);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);
			xls.CloseBook(true, pdf, false);
			Assert.Equal(xlErrorNo.errNoError, xls.ErrorNo);

			Assert.Equal("請求書", Open(output).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
			PdfRead read = new PdfRead(File.ReadAllBytes(pdf));
			// The PDF must hold the filled text, a stroked line (l followed by S) and an image
			// object for the PNG.
			Assert.Contains("請求書", read.ToText());
			Assert.Matches(@"\bl\s+S", read.PageContent(0));
			Assert.NotEmpty(read.Find("/Subtype /Image"));
		}
	}
}
