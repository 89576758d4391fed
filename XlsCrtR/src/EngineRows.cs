// Rows, columns and blocks (delete, clear, insert, copy, paste; the book's clip buffer) and defined names.
// Conventions settled here:
// - Rectangles (tagRECT) of names: left, top, right, bottom = sx, sy, ex, ey (inclusive). Both ways, right = 255 with left = 0 means whole rows
//   (all columns of the version) and bottom = -1 means whole columns (all rows).
// - Insert and delete: every formula of the book, the merged regions of the sheet and (unless XP_IgnoreChangeNameAddress) the defined names follow.
//   A reference wholly deleted becomes #REF!; an area partly deleted shrinks; an area across the insertion point grows; an area that ends on
//   the last row/column keeps that end (whole columns/rows stay whole). A name area or merged region wholly deleted goes away; a name whose
//   last area goes away is deleted. An insert that would push cells past the last row/column returns errInsert and changes nothing.
//   Moved cells take their comments and hyperlinks along; deleted cells lose them. Inserted rows/columns are empty and unformatted.
// - Copy = clip then paste: XP_RowCopy, XP_RowCopyEx, XP_ColumnCopy and XP_BlockCopy always fill the book's clip buffer (a snapshot);
//   the destination -1 stops there. Paste replaces the destination: its cells and the merged regions touching it are removed first.
//   Rows carry their heights and row formats, columns their widths and column formats; relative references move by the paste offset.
//   A paste of another kind than the clip (rows/columns/block) or with nothing copied returns errPaste.
// - Clear removes the cells' values and formats and the merged regions wholly inside; row heights and column widths stay, row and column formats go.
// - Names seen from sheet n (XP_GetNameCount, XP_GetAllNames, lookups): scoped to n, else book-wide; a book-wide name is listed for sheet n
//   when its first area lies on n or it has no area. Names compare case-insensitively; built-in names are shown and found without "_xlnm."
//   (Print_Area). XP_SetNameW SpecialOption 0 appends the area(s) to the name (creating it book-wide); 6 replaces the sheet's print area
//   (szName unused); other codes are errParam. XP_DeleteName with a negative sheet number deletes the book-wide name.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExcelCreator;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.Formula;
using NPOI.SS.Formula.PTG;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

unsafe internal partial class Module1
{
    internal partial class XlsBook
    {
        /// <summary>Set by XP_IgnoreChangeNameAddress: row/column insert and delete leave defined names unchanged.</summary>
        public bool KeepNames;
        /// <summary>What was copied last, or null.</summary>
        public ClipData Clip;
    }

    /// <summary>Kinds of area copied or cleared: whole rows, whole columns, a block.</summary>
    private const int CLIP_ROWS = 1, CLIP_COLS = 2, CLIP_BLOCK = 3;

    /// <summary>An area of a sheet, inclusive.</summary>
    internal struct SheetArea
    {
        public int Sheet, X1, Y1, X2, Y2;
    }

    /// <summary>One cell's contents: its value (a formula's cached result), formula text and style.</summary>
    internal class CellCopy
    {
        public int X, Y;
        public CellType Type;
        public string Formula;
        public double Num;
        public bool Bool;
        public byte Error;
        public IRichTextString Text;
        public ICellStyle Style;
    }

    /// <summary>Attributes of a row (height in twips, -1 = default) or a column (width in 1/256 character): size, format, hidden.</summary>
    internal struct LineAttr
    {
        public double Size;
        public ICellStyle Style;
        public bool Hidden;
    }

    /// <summary>The clip buffer: the copied area, its cells, the merged regions inside it and its row or column attributes.</summary>
    internal class ClipData
    {
        public int Kind;
        public SheetArea Src;
        public List<CellCopy> Cells = new List<CellCopy>();
        public List<CellRangeAddress> Merges = new List<CellRangeAddress>();
        public List<LineAttr> Lines = new List<LineAttr>();
    }

    /// <summary>
    /// How references change: rows or columns (Cols) inserted (Count > 0) or deleted (Count < 0) at Start on sheet Sheet;
    /// or, for a copy (Sheet = -1), the relative parts moved by DX, DY. MaxX, MaxY = the book's last column and row.
    /// </summary>
    private class RefEdit
    {
        /// <summary>
        /// Sheet -1 marks a copy; only DX and DY apply.
        /// </summary>
        public int Sheet = -1, Start, Count, DX, DY, MaxX, MaxY;
        public bool Cols;
    }

    internal unsafe static int XP_IgnoreChangeNameAddress(ulong dwID, int flag)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret == 0)
            book.KeepNames = flag != 0;
        return ret;
    }

    internal unsafe static int XP_RowDelete(ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        return ShiftLines(dwID, nSheetNo, false, sy, dycnt, -1);
    }

    internal unsafe static int XP_RowClear(ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        return ClearLines(dwID, nSheetNo, CLIP_ROWS, 0, sy, 0, dycnt);
    }

    internal unsafe static int XP_RowInsert(ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        return ShiftLines(dwID, nSheetNo, false, sy, dycnt, 1);
    }

    internal unsafe static int XP_RowCopy(ulong dwID, int nSheetNo, int sy, int dy)
    {
        return CopyArea(dwID, nSheetNo, CLIP_ROWS, 0, sy, 0, 1, nSheetNo, 0, dy, dy == -1);
    }

    internal unsafe static int XP_RowCopyEx(ulong dwID, int nSheetNo, int sy, int dycnt, int DstSheetNo, int dy)
    {
        return CopyArea(dwID, nSheetNo, CLIP_ROWS, 0, sy, 0, dycnt, DstSheetNo, 0, dy, dy == -1);
    }

    internal unsafe static int XP_RowPaste(ulong dwID, int nSheetNo, int dy)
    {
        return PasteArea(dwID, nSheetNo, CLIP_ROWS, 0, dy);
    }

    internal unsafe static int XP_BlockClear(ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt)
    {
        return ClearLines(dwID, nSheetNo, CLIP_BLOCK, sx, sy, dxcnt, dycnt);
    }

    internal unsafe static int XP_BlockCopy(ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt, int dx, int dy)
    {
        return CopyArea(dwID, nSheetNo, CLIP_BLOCK, sx, sy, dxcnt, dycnt, nSheetNo, dx, dy, dx == -1 || dy == -1);
    }

    internal unsafe static int XP_BlockPaste(ulong dwID, int nSheetNo, int dx, int dy)
    {
        return PasteArea(dwID, nSheetNo, CLIP_BLOCK, dx, dy);
    }

    internal unsafe static int XP_ColumnDelete(ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        return ShiftLines(dwID, nSheetNo, true, sx, dxcnt, -1);
    }

    internal unsafe static int XP_ColumnClear(ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        return ClearLines(dwID, nSheetNo, CLIP_COLS, sx, 0, dxcnt, 0);
    }

    internal unsafe static int XP_ColumnInsert(ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        return ShiftLines(dwID, nSheetNo, true, sx, dxcnt, 1);
    }

    internal unsafe static int XP_ColumnCopy(ulong dwID, int nSheetNo, int sx, int dx)
    {
        return CopyArea(dwID, nSheetNo, CLIP_COLS, sx, 0, 1, 0, nSheetNo, dx, 0, dx == -1);
    }

    internal unsafe static int XP_ColumnPaste(ulong dwID, int nSheetNo, int dx)
    {
        return PasteArea(dwID, nSheetNo, CLIP_COLS, dx, 0);
    }

    internal unsafe static int XP_SetNameW(ulong dwID, int nSheetNo, int sx, int sy, int ex, int ey, int SpecialOption, char* szName, int sx2, int sy2, int ex2, int ey2)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        List<SheetArea> add = new List<SheetArea> { RectArea(book, nSheetNo, sx, sy, ex, ey) };
        // All four -1 means there is no second area.
        if (sx2 != -1 || sy2 != -1 || ex2 != -1 || ey2 != -1)
            add.Add(RectArea(book, nSheetNo, sx2, sy2, ex2, ey2));
        foreach (SheetArea a in add)
        {
            // Every area is checked before the book is touched.
            if ((ret = CheckArea(book, a)) != 0)
                return ret;
        }
        if (SpecialOption == 6)
        {
            SetAreas(book, PrintAreaName(book, nSheetNo), add);
            return 0;
        }
        string name = Str(szName);
        // This check comes after option 6, so szName is only read for option 0.
        if (SpecialOption != 0 || string.IsNullOrEmpty(name))
            return Err(xlErrorNo.errParam);
        IName n = FindName(book, nSheetNo, name);
        // An existing name that is not an area list counts as having no areas, so its reference is
        // replaced.
        List<SheetArea> areas = (n == null ? null : NameAreas(book, EvalBook(book), n)) ?? new List<SheetArea>();
        if (n == null)
        {
            try
            {
                n = book.Book.CreateName();
                n.NameName = name;
            }
            catch (Exception)
            {
                // NameName throws on a name it refuses; the record CreateName added is removed
                // again.
                if (n != null)
                    book.Book.RemoveName(n);
                return Err(xlErrorNo.errParam);
            }
        }
        foreach (SheetArea a in add)
        {
            // An area already present on the same sheet is not added twice.
            if (!areas.Exists(b => b.Sheet == a.Sheet && SameArea(a, b)))
                areas.Add(a);
        }
        SetAreas(book, n, areas);
        return 0;
    }

    internal unsafe static int XP_GetNameCount(ulong dwID, int nSheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        return ret != 0 ? ret : SheetNames(book, nSheetNo).Count;
    }

    internal unsafe static int XP_GetAllNames(ulong dwID, int nSheetNo, char* pszName, int nLength)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret == 0)
            CopyStr(string.Join("\t", SheetNames(book, nSheetNo)), pszName, nLength);
        return ret;
    }

    internal unsafe static int XP_GetAreaAddress(ulong dwID, int nSheetNo, char* pszName, tagRECT* pRect)
    {
        return NameRect(dwID, nSheetNo, Str(pszName), pRect, true);
    }

    internal unsafe static int XP_SetAreaAddress(ulong dwID, int nSheetNo, char* pszName, tagRECT rcOld, tagRECT rcNew)
    {
        return ChangeArea(dwID, nSheetNo, Str(pszName), rcOld, &rcNew);
    }

    internal unsafe static int XP_DeleteAreaAddress(ulong dwID, int nSheetNo, char* pszName, tagRECT rc)
    {
        return ChangeArea(dwID, nSheetNo, Str(pszName), rc, null);
    }

    internal unsafe static int XP_GetPrintAreaAddress(ulong dwID, int nSheetNo, tagRECT* pRect)
    {
        return NameRect(dwID, nSheetNo, "Print_Area", pRect);
    }

    internal unsafe static int XP_DeleteName(ulong dwID, int nSheetNo, char* pszName)
    {
        XlsBook book;
        ISheet sheet;
        // FindName with -1 returns the book-wide name at once. Another negative number finds it as
        // the fallback.
        int ret = nSheetNo < 0 ? GetBook(dwID, out book) : GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        IName n = FindName(book, nSheetNo, Str(pszName));
        if (n == null)
            return Err(xlErrorNo.errNoData);
        book.Book.RemoveName(n);
        return 0;
    }

    internal unsafe static int XP_GetCellNameW(ulong dwID, int SheetNo, char* Name, tagRECT* pRect)
    {
        return NameRect(dwID, SheetNo, Str(Name), pRect);
    }

    // ---- Rows, columns and blocks ----

    /// <summary>
    /// The area of kind: whole rows y..y+ny-1, whole columns x..x+nx-1 or the block; errParam or errLocate when it is empty or does not fit.
    /// </summary>
    private static int KindArea(XlsBook book, int kind, int x, int y, int nx, int ny, out SheetArea a)
    {
        if (kind == CLIP_ROWS)
        {
            x = 0;
            nx = book.MaxCol;
        }
        if (kind == CLIP_COLS)
        {
            y = 0;
            ny = book.MaxRow;
        }
        // Rows span 0..MaxCol-1 and columns 0..MaxRow-1. Rows at y 3 with ny 2 give Y 3..4. A
        // count of 0 or less makes X2 < X1 or Y2 < Y1, which gives errParam.
        a = new SheetArea { X1 = x, Y1 = y, X2 = x + nx - 1, Y2 = y + ny - 1 };
        return CheckArea(book, a);
    }

    /// <summary>errParam for a reversed area, errLocate for one outside the version's limits, else 0.</summary>
    private static int CheckArea(XlsBook book, SheetArea a)
    {
        if (a.X2 < a.X1 || a.Y2 < a.Y1)
            return Err(xlErrorNo.errParam);
        // The first corner out of range gives errLocate. Otherwise the second corner's CheckPos
        // result is returned.
        return CheckPos(book, a.X1, a.Y1) != 0 ? Err(xlErrorNo.errLocate) : CheckPos(book, a.X2, a.Y2);
    }

    /// <summary>
    /// Inserts (sign 1) or deletes (sign -1) n rows or columns at start: references, merged regions and names follow, then cells and row/column attributes move.
    /// </summary>
    private static int ShiftLines(ulong dwID, int sheetNo, bool cols, int start, int n, int sign)
    {
        XlsBook book;
        ISheet sheet;
        SheetArea area;
        int ret = GetSheet(dwID, sheetNo, out book, out sheet);
        if (ret != 0 || (ret = KindArea(book, cols ? CLIP_COLS : CLIP_ROWS, start, start, n, n, out area)) != 0)
            return ret;
        int count = n * sign, max = cols ? book.MaxCol : book.MaxRow;
        // Row moves only touch rows from start on. Column moves touch the cells of every row.
        List<IRow> rows = RowsIn(sheet, cols ? 0 : start, book.MaxRow - 1);
        // LastCellNum is the last cell's index plus one. For columns, errInsert is returned when a
        // row with a cell at or after start would be pushed past column max - 1. For rows, the
        // check is against the last existing row: last row max - 2 with count 2 gives max, which
        // is past max - 1. Nothing has changed yet when this returns.
        if (count > 0 && (cols ? rows.Exists(r => r.LastCellNum > start && r.LastCellNum + count > max) : rows.Count > 0 && rows[rows.Count - 1].RowNum + count >= max))
            return Err(xlErrorNo.errInsert);
        // Formulas, merged regions and names are edited while the cells are still in place. The
        // formula text holds A1 positions, so a moved cell keeps its already-edited references.
        // Row 10 with =A5, after 2 rows are inserted at 3, holds =A7 and lands on row 12. EditRefs
        // also unshares every sheet before any cell moves.
        EditRefs(book, new RefEdit { Sheet = sheetNo, Cols = cols, Start = start, Count = count, MaxX = book.MaxCol - 1, MaxY = book.MaxRow - 1 });
        if (!cols)
        {
            HashSet<int> landed = new HashSet<int>();
            ShiftItems(rows, r => r.RowNum, start, count, r => DropRow(sheet, r), (r, y) => { MoveRow(sheet, r, y); landed.Add(y); });
            foreach (IRow r in rows)
            {
                // The emptied rows are removed here. These are rows at or after start (insert) or
                // after the deleted range (delete) that no moved row landed on. Insert 2 at 5 with
                // rows 5, 6, 7: 7→9, 6→8, 5→7; rows 5 and 6 are removed and row 7 stays. Delete 2
                // at 5 with rows 5, 6, 7, 9: 5 and 6 are dropped, 7→5, 9→7; row 9 is removed.
                if (r.RowNum >= start + Math.Max(-count, 0) && !landed.Contains(r.RowNum))
                    sheet.RemoveRow(sheet.GetRow(r.RowNum));
            }
            return 0;
        }
        // This snapshot is taken before any write, since the writes overwrite columns that are
        // still to be read.
        LineAttr[] old = new LineAttr[max - start];
        for (int x = start; x < max; x++)
            old[x - start] = ColAttr(book, sheet, x);
        // The width is in 1/256 of a character, as GetColumnWidth returns it. XF 15 stands for "no
        // column format", as in ColAttr.
        LineAttr def = new LineAttr { Size = sheet.DefaultColumnWidth * 256, Style = GetStyle(book, 15) };
        // Column x takes the old attributes of column x - count, the one moving onto it, else the
        // default. Insert 2 at 5 gives columns 5 and 6 the default, and column 7 gets old column
        // 5. Delete 2 at 5 gives column 5 old column 7, and the last two columns get the default.
        for (int x = start; x < max; x++)
            SetColAttr(sheet, x, x - count >= start && x - count < max ? old[x - count - start] : def, old[x - start]);
        foreach (IRow r in rows)
            ShiftItems(CellsOf(r), c => c.ColumnIndex, start, count, c => { DropNotes(c); r.RemoveCell(c); }, (c, x) => MoveCell(sheet, c, x, r.RowNum));
        return 0;
    }

    /// <summary>
    /// Items sorted by index: those in the deleted range (count < 0) are dropped, the others at or after start move by count,
    /// in an order that never lands on an item still to move (ascending for a delete, descending for an insert).
    /// </summary>
    private static void ShiftItems<T>(List<T> items, Func<T, int> index, int start, int count, Action<T> drop, Action<T, int> move)
    {
        for (int k = 0; k < items.Count; k++)
        {
            // A delete walks in ascending order and an insert in descending order, so a target
            // index never still holds an unmoved item. Insert 2 at 5 with items 5 and 6: 6 goes to
            // 8 first, then 5 goes to 7.
            T it = items[count < 0 ? k : items.Count - 1 - k];
            int i = index(it);
            if (i < start)
                continue;
            if (count < 0 && i < start - count)
                drop(it);
            else
                move(it, i + count);
        }
    }

    /// <summary>Removes a row with its cells' comments and hyperlinks.</summary>
    private static void DropRow(ISheet sheet, IRow row)
    {
        foreach (ICell c in CellsOf(row))
            DropNotes(c);
        sheet.RemoveRow(row);
    }

    /// <summary>Removes the comment and hyperlink of a cell.</summary>
    private static void DropNotes(ICell c)
    {
        if (!HasNotes(c.Sheet))
            return;
        if (c.Hyperlink != null)
            c.RemoveHyperlink();
        if (c.CellComment != null)
            c.RemoveCellComment();
    }

    /// <summary>Whether cells of the sheet can have comments or hyperlinks to look at (an .xls sheet without drawing has no comments).</summary>
    private static bool HasNotes(ISheet sheet)
    {
        return !(sheet is HSSFSheet) || sheet.DrawingPatriarch != null || sheet.GetHyperlinkList().Count > 0;
    }

    /// <summary>
    /// .xlsx: turns the sheet's shared formulas into plain ones. NPOI leaves the other cells of a group pointing at it when its first cell
    /// is removed or moved, which Excel reports as a damaged file.
    /// </summary>
    private static void Unshare(ISheet sheet)
    {
        if (!(sheet is XSSFSheet))
            return;
        List<ICell> cells = new List<ICell>();
        foreach (IRow r in sheet)
        {
            foreach (CT_Cell ct in ((XSSFRow)r).GetCTRow().c ?? new List<CT_Cell>())
            {
                if (ct.f != null && ct.f.t == ST_CellFormulaType.shared)
                    cells.Add(r.GetCell(new CellReference(ct.r).Col));
            }
        }
        foreach (ICell c in cells)
            Fill(c, CopyOf(c), c.CellFormula);
    }

    /// <summary>
    /// Moves a row's attributes and cells to row y, made afresh (a row there has had its cells moved out). The emptied row stays:
    /// the next row moved lands on it, and ShiftLines removes those left (removing rows one by one is slow in NPOI's XSSF).
    /// </summary>
    private static void MoveRow(ISheet sheet, IRow row, int y)
    {
        LineAttr l = RowAttr(sheet, row);
        // CreateRow makes a fresh row at y, in place of any row listed there.
        sheet.CreateRow(y);
        SetRowAttr(sheet, y, l);
        foreach (ICell c in CellsOf(row))
            MoveCell(sheet, c, c.ColumnIndex, y);
    }

    /// <summary>Moves a cell (contents, style, comment, hyperlink) to the empty place x, y.</summary>
    private static void MoveCell(ISheet sheet, ICell c, int x, int y)
    {
        bool notes = HasNotes(sheet);
        IComment note = notes ? c.CellComment : null;
        IHyperlink link = notes ? c.Hyperlink : null;
        // The link is taken off the old cell before that cell is removed, and set on the new cell
        // after Fill.
        if (link != null)
            c.RemoveHyperlink();
        CellCopy d = CopyOf(c);
        ICell n = MakeCell(sheet, x, y);
        c.Row.RemoveCell(c);
        Fill(n, d, d.Formula);
        if (link != null)
            n.Hyperlink = link;
        if (note != null)
            n.CellComment = note;
    }

    /// <summary>The existing rows y1..y2 of the sheet, in order.</summary>
    private static List<IRow> RowsIn(ISheet sheet, int y1, int y2)
    {
        List<IRow> rows = new List<IRow>();
        foreach (IRow r in sheet)
        {
            if (r.RowNum >= y1 && r.RowNum <= y2)
                rows.Add(r);
        }
        rows.Sort((a, b) => a.RowNum - b.RowNum);
        return rows;
    }

    /// <summary>The cells of a row, in column order.</summary>
    private static List<ICell> CellsOf(IRow row)
    {
        List<ICell> cells = new List<ICell>(row.Cells);
        cells.Sort((a, b) => a.ColumnIndex - b.ColumnIndex);
        return cells;
    }

    /// <summary>A cell's contents.</summary>
    private static CellCopy CopyOf(ICell c)
    {
        CellCopy d = new CellCopy { X = c.ColumnIndex, Y = c.RowIndex, Type = c.CellType, Style = c.CellStyle };
        if (d.Type == CellType.Formula)
        {
            d.Formula = c.CellFormula;
            // For a formula, its cached result type decides which value is kept.
            d.Type = c.CachedFormulaResultType;
        }
        if (d.Type == CellType.Numeric)
            d.Num = c.NumericCellValue;
        else if (d.Type == CellType.String)
            d.Text = c.RichStringCellValue;
        else if (d.Type == CellType.Boolean)
            d.Bool = c.BooleanCellValue;
        else if (d.Type == CellType.Error)
            d.Error = c.ErrorCellValue;
        return d;
    }

    /// <summary>Writes contents into a cell: the formula (when given and valid) with d's value as its cached result, else the value.</summary>
    private static void Fill(ICell c, CellCopy d, string formula)
    {
        if (formula != null)
        {
            try
            {
                c.SetCellFormula(formula);
            }
            catch (Exception)
            {
                // A formula NPOI cannot parse again keeps only its value.
            }
        }
        if (d.Type == CellType.Numeric)
            c.SetCellValue(d.Num);
        else if (d.Type == CellType.String)
            c.SetCellValue(d.Text);
        else if (d.Type == CellType.Boolean)
            c.SetCellValue(d.Bool);
        else if (d.Type == CellType.Error)
            c.SetCellErrorValue(d.Error);
        // The style is set after the value.
        c.CellStyle = d.Style;
    }

    /// <summary>A row's attributes (row may be null).</summary>
    private static LineAttr RowAttr(ISheet sheet, IRow row)
    {
        if (row == null)
            return new LineAttr { Size = -1 };
        // A height equal to the sheet default is kept as -1, so the row takes the default where it
        // is pasted.
        return new LineAttr { Size = row.Height == sheet.DefaultRowHeight ? -1 : row.Height, Style = row.RowStyle, Hidden = row.ZeroHeight };
    }

    /// <summary>Gives the row y (empty or without attributes) the attributes l.</summary>
    private static void SetRowAttr(ISheet sheet, int y, LineAttr l)
    {
        // Nothing to write: no row is created.
        if (l.Size < 0 && l.Style == null && !l.Hidden)
            return;
        IRow r = sheet.GetRow(y) ?? sheet.CreateRow(y);
        if (l.Size >= 0)
            r.Height = (short)l.Size;
        if (l.Style != null)
            r.RowStyle = l.Style;
        r.ZeroHeight = l.Hidden;
    }

    /// <summary>A column's attributes; no column format = the default XF.</summary>
    private static LineAttr ColAttr(XlsBook book, ISheet sheet, int x)
    {
        return new LineAttr { Size = sheet.GetColumnWidth(x), Style = sheet.GetColumnStyle(x) ?? GetStyle(book, 15), Hidden = sheet.IsColumnHidden(x) };
    }

    /// <summary>Gives column x the attributes l, writing only what differs from its current ones cur.</summary>
    private static void SetColAttr(ISheet sheet, int x, LineAttr l, LineAttr cur)
    {
        if (l.Size != cur.Size)
            sheet.SetColumnWidth(x, l.Size);
        if (l.Style.Index != cur.Style.Index)
            sheet.SetDefaultColumnStyle(x, l.Style);
        if (l.Hidden != cur.Hidden)
            sheet.SetColumnHidden(x, l.Hidden);
    }

    /// <summary>Removes the cells of the area (whole rows when it spans all columns) and the merged regions inside it (touching: that meet it).</summary>
    private static void ClearArea(XlsBook book, ISheet sheet, SheetArea a, bool touching)
    {
        Unshare(sheet);
        foreach (IRow r in RowsIn(sheet, a.Y1, a.Y2))
        {
            // An area spanning all columns removes whole rows, row format and height included.
            if (a.X1 == 0 && a.X2 == book.MaxCol - 1)
            {
                sheet.RemoveRow(r);
                continue;
            }
            foreach (ICell c in CellsOf(r))
            {
                if (c.ColumnIndex >= a.X1 && c.ColumnIndex <= a.X2)
                    r.RemoveCell(c);
            }
        }
        EditMerges(sheet, m => (touching ? Meets(m, a) : Inside(m, a)) ? null : m);
    }

    /// <summary>Clears rows, columns or a block: values and formats; row heights and column widths stay.</summary>
    private static int ClearLines(ulong dwID, int sheetNo, int kind, int x, int y, int nx, int ny)
    {
        XlsBook book;
        ISheet sheet;
        SheetArea a;
        int ret = GetSheet(dwID, sheetNo, out book, out sheet);
        if (ret != 0 || (ret = KindArea(book, kind, x, y, nx, ny, out a)) != 0)
            return ret;
        List<LineAttr> rows = new List<LineAttr>();
        // The height and hidden flag are saved without the row format. Removing the whole row in
        // ClearArea loses them, and SetRowAttr puts back only these.
        for (int i = a.Y1; kind == CLIP_ROWS && i <= a.Y2; i++)
        {
            LineAttr l = RowAttr(sheet, sheet.GetRow(i));
            l.Style = null;
            rows.Add(l);
        }
        ClearArea(book, sheet, a, false);
        for (int i = 0; i < rows.Count; i++)
            SetRowAttr(sheet, a.Y1 + i, rows[i]);
        for (int i = a.X1; kind == CLIP_COLS && i <= a.X2; i++)
        {
            LineAttr cur = ColAttr(book, sheet, i), l = cur;
            // Only the column format is reset; width and hidden stay.
            l.Style = GetStyle(book, 15);
            SetColAttr(sheet, i, l, cur);
        }
        return 0;
    }

    /// <summary>Copies the area of kind into the book's clip buffer, then (unless clipOnly) pastes it at dx, dy of sheet dstSheet.</summary>
    private static int CopyArea(ulong dwID, int sheetNo, int kind, int x, int y, int nx, int ny, int dstSheet, int dx, int dy, bool clipOnly)
    {
        XlsBook book;
        ISheet sheet, dst;
        SheetArea a;
        int ret = GetSheet(dwID, sheetNo, out book, out sheet);
        // With clipOnly the destination sheet is not looked up, so a -1 destination is accepted.
        if (ret != 0 || (!clipOnly && (ret = GetSheet(dwID, dstSheet, out book, out dst)) != 0) || (ret = KindArea(book, kind, x, y, nx, ny, out a)) != 0)
            return ret;
        a.Sheet = sheetNo;
        ClipData clip = new ClipData { Kind = kind, Src = a };
        foreach (IRow r in RowsIn(sheet, a.Y1, a.Y2))
        {
            foreach (ICell c in CellsOf(r))
            {
                if (c.ColumnIndex >= a.X1 && c.ColumnIndex <= a.X2)
                    clip.Cells.Add(CopyOf(c));
            }
        }
        clip.Merges = sheet.MergedRegions.FindAll(m => Inside(m, a));
        for (int i = a.Y1; kind == CLIP_ROWS && i <= a.Y2; i++)
            clip.Lines.Add(RowAttr(sheet, sheet.GetRow(i)));
        for (int i = a.X1; kind == CLIP_COLS && i <= a.X2; i++)
            clip.Lines.Add(ColAttr(book, sheet, i));
        book.Clip = clip;
        // Pasting onto the source itself would change nothing, so only the clip is kept.
        if (clipOnly || (dstSheet == sheetNo && dx == a.X1 && dy == a.Y1))
            return 0;
        return Paste(book, dstSheet, kind, dx, dy);
    }

    /// <summary>The paste functions: the sheet, then Paste.</summary>
    private static int PasteArea(ulong dwID, int sheetNo, int kind, int dx, int dy)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, sheetNo, out book, out sheet);
        return ret != 0 ? ret : Paste(book, sheetNo, kind, dx, dy);
    }

    /// <summary>Pastes the clip buffer (of kind) with its top-left at dx, dy of sheet sheetNo, replacing what is there.</summary>
    private static int Paste(XlsBook book, int sheetNo, int kind, int dx, int dy)
    {
        ClipData clip = book.Clip;
        if (clip == null || clip.Kind != kind)
            return Err(xlErrorNo.errPaste);
        ISheet sheet = book.Book.GetSheetAt(sheetNo);
        // Offsets from the clip's top-left. A source of 2..4 × 3..5 pasted at 10, 20 gives ox 8,
        // oy 17 and a destination of 10..12 × 20..22. Rows and columns pass 0 for the other
        // coordinate, so that offset is 0.
        int ox = dx - clip.Src.X1, oy = dy - clip.Src.Y1;
        SheetArea a = new SheetArea { Sheet = sheetNo, X1 = dx, Y1 = dy, X2 = clip.Src.X2 + ox, Y2 = clip.Src.Y2 + oy };
        int ret = CheckArea(book, a);
        if (ret != 0)
            return ret;
        // Merged regions that only meet the destination go too, since a region left half inside
        // would overlap the pasted ones.
        ClearArea(book, sheet, a, true);
        for (int i = 0; i < clip.Lines.Count; i++)
        {
            if (kind == CLIP_ROWS)
                SetRowAttr(sheet, dy + i, clip.Lines[i]);
            else
                SetColAttr(sheet, dx + i, clip.Lines[i], ColAttr(book, sheet, dx + i));
        }
        RefEdit e = new RefEdit { DX = ox, DY = oy, MaxX = book.MaxCol - 1, MaxY = book.MaxRow - 1 };
        IEvaluationWorkbook ew = EvalBook(book);
        foreach (CellCopy d in clip.Cells)
        {
            // The formula is edited at its destination row. When EditFormula returns null (nothing
            // moved, or it cannot be parsed), the source text is kept.
            string f = d.Formula == null ? null : EditFormula(book, ew, d.Formula, FormulaType.Cell, sheetNo, d.Y + oy, e) ?? d.Formula;
            Fill(MakeCell(sheet, d.X + ox, d.Y + oy), d, f);
        }
        foreach (CellRangeAddress m in clip.Merges)
            sheet.AddMergedRegionUnsafe(new CellRangeAddress(m.FirstRow + oy, m.LastRow + oy, m.FirstColumn + ox, m.LastColumn + ox));
        return 0;
    }

    /// <summary>Whether merged region m lies wholly inside area a.</summary>
    private static bool Inside(CellRangeAddress m, SheetArea a)
    {
        return m.FirstColumn >= a.X1 && m.LastColumn <= a.X2 && m.FirstRow >= a.Y1 && m.LastRow <= a.Y2;
    }

    /// <summary>Whether merged region m and area a share a cell.</summary>
    private static bool Meets(CellRangeAddress m, SheetArea a)
    {
        return m.FirstColumn <= a.X2 && a.X1 <= m.LastColumn && m.FirstRow <= a.Y2 && a.Y1 <= m.LastRow;
    }

    /// <summary>Replaces every merged region of the sheet by f(region) (null = removed), when any changes.</summary>
    private static void EditMerges(ISheet sheet, Func<CellRangeAddress, CellRangeAddress> f)
    {
        List<CellRangeAddress> keep = new List<CellRangeAddress>();
        List<int> all = new List<int>();
        bool changed = false;
        for (int i = 0; i < sheet.NumMergedRegions; i++)
        {
            CellRangeAddress m = sheet.GetMergedRegion(i), n = f(m);
            all.Add(i);
            if (n != null)
                keep.Add(n);
            // Regions are compared by text, and when nothing changed the sheet is left untouched.
            changed |= n == null || n.FormatAsString() != m.FormatAsString();
        }
        if (!changed)
            return;
        // All regions are removed and the kept ones added again, since removing one by one shifts
        // the indexes.
        sheet.RemoveMergedRegions(all);
        foreach (CellRangeAddress n in keep)
            sheet.AddMergedRegionUnsafe(n);
    }

    // ---- References ----

    /// <summary>Applies an insert/delete to every formula of the book, to the merged regions of its sheet and (unless KeepNames) to the names.</summary>
    private static void EditRefs(XlsBook book, RefEdit e)
    {
        IEvaluationWorkbook ew = EvalBook(book);
        for (int s = 0; s < book.Book.NumberOfSheets; s++)
        {
            Unshare(book.Book.GetSheetAt(s));
            foreach (IRow r in RowsIn(book.Book.GetSheetAt(s), 0, book.MaxRow - 1))
            {
                foreach (ICell c in CellsOf(r))
                {
                    // Cells of an array formula group keep their formula.
                    if (c.CellType != CellType.Formula || c.IsPartOfArrayFormulaGroup)
                        continue;
                    string f = EditFormula(book, ew, c.CellFormula, FormulaType.Cell, s, c.RowIndex, e);
                    if (f != null)
                        Fill(c, CopyOf(c), f);
                }
            }
        }
        EditMerges(book.Book.GetSheetAt(e.Sheet), m =>
        {
            SheetArea a = new SheetArea { X1 = m.FirstColumn, Y1 = m.FirstRow, X2 = m.LastColumn, Y2 = m.LastRow };
            // Merged regions never keep their end on the last line. A region shrunk to one cell is
            // dropped.
            return EditArea(e, false, ref a) && (a.X1 != a.X2 || a.Y1 != a.Y2) ? new CellRangeAddress(a.Y1, a.Y2, a.X1, a.X2) : null;
        });
        if (book.KeepNames)
            return;
        // A copy, because SetAreas can remove a name while the list is walked.
        foreach (IName n in new List<IName>(book.Book.GetAllNames()))
        {
            List<SheetArea> areas = NameAreas(book, ew, n);
            // A name that is not a list of sheet areas (a formula, a constant) gets the edit at
            // token level instead.
            if (areas == null)
            {
                string f = n.IsFunctionName || n.RefersToFormula == null ? null : EditFormula(book, ew, n.RefersToFormula, FormulaType.NamedRange, n.SheetIndex, -1, e);
                if (f != null)
                    n.RefersToFormula = f;
                continue;
            }
            bool changed = false;
            // Backwards, so RemoveAt does not shift areas still to visit.
            for (int i = areas.Count - 1; i >= 0; i--)
            {
                SheetArea a = areas[i];
                if (a.Sheet != e.Sheet)
                    continue;
                bool keep = EditArea(e, true, ref a);
                changed |= !keep || !SameArea(a, areas[i]);
                if (keep)
                    areas[i] = a;
                else
                    areas.RemoveAt(i);
            }
            if (changed)
                SetAreas(book, n, areas);
        }
    }

    /// <summary>
    /// Moves the span a..b (rows or columns) by an insert (count > 0) or delete (count < 0) at start; with keepEnd an end on the last index max stays there.
    /// False when the span is wholly deleted or pushed past max.
    /// </summary>
    private static bool MoveSpan(int start, int count, int max, bool keepEnd, ref int a, ref int b)
    {
        // Worked numbers. Insert 3 at 5 turns 3..7 into 3..10 and 5..5 into 8..8. With max 20, the
        // span 19..19 becomes a = 22, b = 20, so it returns false. Delete 3 at 5 (end 8) turns
        // 3..9 into 3..6 and 6..10 into 5..7. The span 5..7 becomes 5..4 and returns false. With
        // keepEnd, 3..max stays 3..max.
        bool toEnd = keepEnd && b == max;
        if (count > 0)
        {
            if (a >= start)
                a += count;
            if (b >= start)
                b = toEnd ? max : Math.Min(b + count, max);
            return a <= max;
        }
        int end = start - count;
        // A start inside the deleted range moves to start, because the surviving part begins
        // there. An end inside it moves to start - 1, before the range.
        a = a < start ? a : (a >= end ? a + count : start);
        b = toEnd ? max : (b < start ? b : (b >= end ? b + count : start - 1));
        return a <= b;
    }

    /// <summary>Applies an insert/delete to an area; false when it goes away.</summary>
    private static bool EditArea(RefEdit e, bool keepEnd, ref SheetArea a)
    {
        return e.Cols ? MoveSpan(e.Start, e.Count, e.MaxX, keepEnd, ref a.X1, ref a.X2) : MoveSpan(e.Start, e.Count, e.MaxY, keepEnd, ref a.Y1, ref a.Y2);
    }

    /// <summary>Moves a relative coordinate by d; false when it leaves 0..max.</summary>
    private static bool Offset(ref int v, int d, int max, bool relative)
    {
        if (relative)
            v += d;
        return v >= 0 && v <= max;
    }

    private static bool SameArea(SheetArea a, SheetArea b)
    {
        return a.X1 == b.X1 && a.Y1 == b.Y1 && a.X2 == b.X2 && a.Y2 == b.Y2;
    }

    /// <summary>The parsing and rendering workbook of the book.</summary>
    private static IEvaluationWorkbook EvalBook(XlsBook book)
    {
        if (book.Version >= 2007)
            return XSSFEvaluationWorkbook.Create((XSSFWorkbook)book.Book);
        return HSSFEvaluationWorkbook.Create(book.Book);
    }

    /// <summary>The sheet a reference token points at: its 3-D sheet, else formSheet; -2 for another book.</summary>
    private static int PtgSheet(XlsBook book, IEvaluationWorkbook ew, Ptg p, int formSheet)
    {
        Pxg x = p as Pxg;
        if (x != null)
            return x.ExternalWorkbookNumber > 0 ? -2 : book.Book.GetSheetIndex(x.SheetName);
        IExternSheetReferenceToken t = p as IExternSheetReferenceToken;
        return t != null ? ew.ConvertFromExternSheetIndex(t.ExternSheetIndex) : formSheet;
    }

    /// <summary>The formula with e applied to its references (cells of sheet, or a name); null when nothing changed or it cannot be parsed.</summary>
    private static string EditFormula(XlsBook book, IEvaluationWorkbook ew, string formula, FormulaType type, int sheet, int row, RefEdit e)
    {
        try
        {
            Ptg[] ptgs = FormulaParser.Parse(formula, (IFormulaParsingWorkbook)ew, type, sheet, row);
            // In a name, a reference without a sheet gets -1. That never equals e.Sheet, so an
            // insert or delete leaves it alone.
            int formSheet = type == FormulaType.NamedRange ? -1 : sheet;
            bool changed = false;
            for (int i = 0; i < ptgs.Length; i++)
            {
                RefPtgBase r = ptgs[i] as RefPtgBase;
                AreaPtgBase p = ptgs[i] as AreaPtgBase;
                // A copy (e.Sheet = -1) moves the relative references of every sheet. An insert or
                // delete only edits references that point at its sheet.
                if ((r == null && p == null) || (e.Sheet >= 0 && PtgSheet(book, ew, ptgs[i], formSheet) != e.Sheet))
                    continue;
                SheetArea a = p != null ? new SheetArea { X1 = p.FirstColumn, Y1 = p.FirstRow, X2 = p.LastColumn, Y2 = p.LastRow }
                    : new SheetArea { X1 = r.Column, Y1 = r.Row, X2 = r.Column, Y2 = r.Row };
                SheetArea o = a;
                bool ok;
                // Only areas (p != null) keep an end on the last row or column. A single cell
                // reference moves or becomes #REF!.
                if (e.Sheet >= 0)
                    ok = EditArea(e, p != null, ref a);
                else
                {
                    // A whole-row or whole-column area keeps that dimension; only its other
                    // dimension moves by the offset.
                    bool allX = p != null && a.X1 == 0 && a.X2 == e.MaxX, allY = p != null && a.Y1 == 0 && a.Y2 == e.MaxY;
                    ok = Offset(ref a.X1, e.DX, e.MaxX, !allX && (p != null ? p.IsFirstColRelative : r.IsColRelative))
                        & Offset(ref a.Y1, e.DY, e.MaxY, !allY && (p != null ? p.IsFirstRowRelative : r.IsRowRelative))
                        & Offset(ref a.X2, e.DX, e.MaxX, !allX && (p != null ? p.IsLastColRelative : r.IsColRelative))
                        & Offset(ref a.Y2, e.DY, e.MaxY, !allY && (p != null ? p.IsLastRowRelative : r.IsRowRelative));
                }
                // A reference deleted or pushed out of range becomes #REF! (AreaErrPtg or
                // RefErrorPtg).
                if (!ok)
                    ptgs[i] = p != null ? (Ptg)new AreaErrPtg() : new RefErrorPtg();
                else if (p != null)
                {
                    p.FirstColumn = a.X1;
                    p.FirstRow = a.Y1;
                    p.LastColumn = a.X2;
                    p.LastRow = a.Y2;
                }
                else
                {
                    r.Column = a.X1;
                    r.Row = a.Y1;
                }
                changed |= !ok || !SameArea(a, o);
            }
            // The formula is rendered again only when a token changed. Null tells the caller to
            // keep its text.
            return changed ? FormulaRenderer.ToFormulaString((IFormulaRenderingWorkbook)ew, ptgs) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    // ---- Names ----

    /// <summary>A name without the "_xlnm." prefix of built-in names.</summary>
    private static string BareName(string name)
    {
        // 6 is the length of "_xlnm.".
        return name != null && name.StartsWith("_xlnm.", StringComparison.OrdinalIgnoreCase) ? name.Substring(6) : name;
    }

    /// <summary>The name seen from sheet sheetNo: the one scoped to that sheet, else the book-wide one; null when none.</summary>
    private static IName FindName(XlsBook book, int sheetNo, string name)
    {
        IName found = null;
        foreach (IName n in book.Book.GetAllNames())
        {
            if (!string.Equals(BareName(n.NameName), BareName(name), StringComparison.OrdinalIgnoreCase))
                continue;
            // A name scoped to sheetNo wins at once. A book-wide one is only the fallback, and
            // names of other sheets are skipped.
            if (n.SheetIndex == sheetNo)
                return n;
            if (n.SheetIndex < 0)
                found = n;
        }
        return found;
    }

    /// <summary>
    /// The sheet's Print_Area name, made when missing. For .xls it is made as NPOI makes Print_Titles (HSSFWorkbook.CreateBuiltInName):
    /// NPOI's HSSF SetPrintArea adds a name record without listing it, which later shifts RemoveName onto the wrong record.
    /// </summary>
    private static IName PrintAreaName(XlsBook book, int sheetNo)
    {
        IName n = FindName(book, sheetNo, "Print_Area");
        // FindName may return the book-wide Print_Area; only one scoped to this sheet is reused.
        if (n != null && n.SheetIndex == sheetNo)
            return n;
        if (book.Book is HSSFWorkbook)
        {
            MethodInfo make = typeof(HSSFWorkbook).GetMethod("CreateBuiltInName", BindingFlags.NonPublic | BindingFlags.Instance);
            // The non-public HSSFWorkbook method is reached by reflection, with the built-in code
            // and the sheet index.
            return (IName)make.Invoke(book.Book, new object[] { NameRecord.BUILTIN_PRINT_AREA, sheetNo });
        }
        book.Book.SetPrintArea(sheetNo, "$A$1");
        return FindName(book, sheetNo, "Print_Area");
    }

    /// <summary>The names listed for sheet sheetNo: scoped to it, or book-wide with their first area on it or with no area.</summary>
    private static List<string> SheetNames(XlsBook book, int sheetNo)
    {
        IEvaluationWorkbook ew = EvalBook(book);
        List<string> list = new List<string>();
        foreach (IName n in book.Book.GetAllNames())
        {
            if (n.IsFunctionName || (n.SheetIndex >= 0 && n.SheetIndex != sheetNo))
                continue;
            List<SheetArea> areas = n.SheetIndex < 0 ? NameAreas(book, ew, n) : null;
            // NameAreas returns null or a non-empty list, so areas[0] exists.
            if (areas == null || areas[0].Sheet == sheetNo)
                list.Add(BareName(n.NameName));
        }
        return list;
    }

    /// <summary>The areas of a name that is a list of sheet areas (Sheet1!$A$1:$B$2,Sheet1!$D$4); null for any other name.</summary>
    private static List<SheetArea> NameAreas(XlsBook book, IEvaluationWorkbook ew, IName n)
    {
        try
        {
            if (n.IsFunctionName || n.RefersToFormula == null)
                return null;
            List<SheetArea> list = new List<SheetArea>();
            foreach (Ptg p in FormulaParser.Parse(n.RefersToFormula, (IFormulaParsingWorkbook)ew, FormulaType.NamedRange, n.SheetIndex, -1))
            {
                RefPtgBase r = p as RefPtgBase;
                AreaPtgBase a = p as AreaPtgBase;
                int s = PtgSheet(book, ew, p, -1);
                if (a != null && s >= 0)
                    list.Add(new SheetArea { Sheet = s, X1 = a.FirstColumn, Y1 = a.FirstRow, X2 = a.LastColumn, Y2 = a.LastRow });
                else if (r != null && s >= 0)
                    list.Add(new SheetArea { Sheet = s, X1 = r.Column, Y1 = r.Row, X2 = r.Column, Y2 = r.Row });
                else if (!(p is UnionPtg || p is MemAreaPtg || p is MemFuncPtg || p is ParenthesisPtg))
                    return null;
            }
            // A name with no area is reported as null, not as an empty list.
            return list.Count > 0 ? list : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Makes the name refer to the areas; no area left deletes the name.</summary>
    private static void SetAreas(XlsBook book, IName n, List<SheetArea> areas)
    {
        if (areas.Count == 0)
            book.Book.RemoveName(n);
        else
            n.RefersToFormula = string.Join(",", areas.ConvertAll(a => AreaText(book, a, true)));
    }

    /// <summary>An area as an absolute reference: Sheet1!$A$1:$B$2, Sheet1!$A:$B (whole columns), Sheet1!$1:$2 (whole rows); with or without the sheet.</summary>
    private static string AreaText(XlsBook book, SheetArea a, bool withSheet)
    {
        string s = withSheet ? SheetNameFormatter.Format(book.Book.GetSheetName(a.Sheet)) + "!" : "";
        string c1 = "$" + CellReference.ConvertNumToColString(a.X1), c2 = "$" + CellReference.ConvertNumToColString(a.X2);
        string r1 = "$" + (a.Y1 + 1), r2 = "$" + (a.Y2 + 1);
        // X 0..MaxCol-1 with Y 2..4 gives $3:$5. An area spanning both all rows and all columns
        // gets the cell form.
        bool allY = a.Y1 == 0 && a.Y2 == book.MaxRow - 1, allX = a.X1 == 0 && a.X2 == book.MaxCol - 1;
        if (allY && !allX)
            return s + c1 + ":" + c2;
        if (allX && !allY)
            return s + r1 + ":" + r2;
        return s + c1 + r1 + (a.X1 == a.X2 && a.Y1 == a.Y2 ? "" : ":" + c2 + r2);
    }

    /// <summary>The caller's rectangle as an area of the sheet: right 255 with left 0 = whole rows, bottom -1 = whole columns.</summary>
    private static SheetArea RectArea(XlsBook book, int sheet, int sx, int sy, int ex, int ey)
    {
        // Bottom -1 overrides top: whole columns always start at row 0.
        if (ey == -1)
        {
            sy = 0;
            ey = book.MaxRow - 1;
        }
        if (sx == 0 && ex == 255)
            ex = book.MaxCol - 1;
        return new SheetArea { Sheet = sheet, X1 = sx, Y1 = sy, X2 = ex, Y2 = ey };
    }

    /// <summary>The rectangle of an area seen by the caller (the inverse of RectArea).</summary>
    private static void AreaRect(XlsBook book, SheetArea a, tagRECT* r)
    {
        r->left = a.X1;
        r->top = a.Y1;
        r->right = (a.X1 == 0 && a.X2 == book.MaxCol - 1) ? 255 : a.X2;
        r->bottom = (a.Y1 == 0 && a.Y2 == book.MaxRow - 1) ? -1 : a.Y2;
    }

    /// <summary>
    /// The first area of the name seen from sheetNo into *pRect; with all, every area into pRect[] (null: count only) and the count returned.
    /// errNoData when there is no such name or area.
    /// </summary>
    private static int NameRect(ulong dwID, int sheetNo, string name, tagRECT* pRect, bool all = false)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, sheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        IName n = FindName(book, sheetNo, name);
        List<SheetArea> areas = n == null ? null : NameAreas(book, EvalBook(book), n);
        if (areas == null)
            return Err(xlErrorNo.errNoData);
        // With all and a null pRect nothing is written and only the count is returned; without all
        // only the first area is written.
        for (int i = 0; i < (all ? (pRect == null ? 0 : areas.Count) : 1); i++)
            AreaRect(book, areas[i], pRect + i);
        return all ? areas.Count : 0;
    }

    /// <summary>Replaces the name's area equal to rc (sheetNo's first) by *rcNew, or removes it (rcNew null; the last area removed deletes the name).</summary>
    private static int ChangeArea(ulong dwID, int sheetNo, string name, tagRECT rc, tagRECT* rcNew)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, sheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        IName n = FindName(book, sheetNo, name);
        List<SheetArea> areas = n == null ? null : NameAreas(book, EvalBook(book), n);
        SheetArea old = RectArea(book, sheetNo, rc.left, rc.top, rc.right, rc.bottom);
        // The area on sheetNo is preferred, else the first equal area on any sheet.
        int i = areas == null ? -1 : areas.FindIndex(a => a.Sheet == sheetNo && SameArea(a, old));
        if (i < 0 && areas != null)
            i = areas.FindIndex(a => SameArea(a, old));
        if (i < 0)
            return Err(xlErrorNo.errNoData);
        if (rcNew == null)
            areas.RemoveAt(i);
        else
        {
            // The new rectangle stays on the sheet of the area it replaces.
            SheetArea a = RectArea(book, areas[i].Sheet, rcNew->left, rcNew->top, rcNew->right, rcNew->bottom);
            if ((ret = CheckArea(book, a)) != 0)
                return ret;
            areas[i] = a;
        }
        SetAreas(book, n, areas);
        return 0;
    }
}
