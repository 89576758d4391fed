// Cells: writing values and formulas (at x, y or at a variable), finding variables in cells and text boxes, and reading cells.
// Conventions settled here:
// - A variable is the keyword (s_KeyWord) followed by a name: a run of letters, digits and '_' (char.IsLetterOrDigit), found in the
//   text of string cells (formula cells are not searched) and of text boxes / shapes. A cell whose whole text is keyword + name is the usual
//   case; a variable inside a longer text ("Total: **sum yen") counts too. Names compare ordinally; a name passed in may carry the keyword.
// - Named writes go to the variable's first cell (rows top to bottom, each row left to right) offset by x, y. In varInsertMode 1 a string
//   written at the variable's cell itself replaces every occurrence of the variable in that cell's text; otherwise the whole cell is replaced.
// - XP_GetHensuPos2W: the occurrences are the cells holding the variable (each cell once, in scan order), then the text boxes holding it
//   (the .xls drawing order; .xlsx: top-level shapes only), a text box's x, y being the top-left cell of its anchor (in .xls groups: the
//   group's). *nPos in: the 0-based occurrence wanted; out: the number of occurrences. Variable counts and lists cover cells only.
// - Text boxes: XP_HensuToStrW replaces every occurrence in every shape, keeping the text's formatting runs; the .xls cell comments are not searched.
// - XP_WriteFunc3W: a cached result of type 4 (error) takes its Excel error code from pAns->dbl; an unknown code is ignored.
// - XP_GetReadBinW's cursor is the number of cells read so far (0 = start): the call returns the next existing cell (blank formatted cells
//   included, rows top to bottom, each row left to right) and the cursor after it. The book remembers where the last cursor stands, so a
//   sequential read does not rescan; any other cursor is found by counting. (y * MaxCol + x + 1 would overflow int in .xlsx.)
// - The readers put a string in the buffer only for type 3 / 11 (else ""); *dbl holds the number for types 1 and 2, *lng the int, the
//   boolean (0/1) or the Excel error code.
using System;
using System.Collections.Generic;
using System.Linq;
using ExcelCreator;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

unsafe internal partial class Module1
{
    internal partial class XlsBook
    {
        /// <summary>XP_GetReadBinW: the sheet, the cursor last returned and the cell it stands after.</summary>
        public int BinSheet = -1, BinCursor, BinRow, BinCol;
    }

    /// <summary>A variable's place: a cell (Cell, Name) or a shape (Shape), at column X, row Y.</summary>
    private class VarHit
    {
        public int X, Y;
        public string Name;
        /// <summary>
        /// Cell hits set Cell and Name; shape hits set only Shape.
        /// </summary>
        public ICell Cell;
        public object Shape;
    }

    /// <summary>The XF argument of the named writes without one: the target keeps its XF (a new cell takes its row's or column's).</summary>
    private const int KeepXf = int.MinValue;

    internal unsafe static int XP_WriteStr2W(ulong dwID, int SheetNo, int x, int y, char* str, int xfno)
    {
        return WriteCellValue(dwID, SheetNo, null, x, y, Str(str), false, xfno, null);
    }

    internal unsafe static int XP_WriteInt2(ulong dwID, int SheetNo, int x, int y, int dt, int xfno)
    {
        return WriteCellValue(dwID, SheetNo, null, x, y, dt, false, xfno, null);
    }

    internal unsafe static int XP_WriteDouble2(ulong dwID, int SheetNo, int x, int y, double dt, int xfno)
    {
        return WriteCellValue(dwID, SheetNo, null, x, y, dt, false, xfno, null);
    }

    internal unsafe static int XP_WriteFunc3W(ulong dwID, int SheetNo, int x, int y, char* str, int xfno, FUNCANSERW_t* pAns)
    {
        return WriteCellValue(dwID, SheetNo, null, x, y, Str(str), true, xfno, pAns);
    }

    internal unsafe static int XP_WriteStrhW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, Str(str), false, KeepXf, null);
    }

    internal unsafe static int XP_WriteInthW(ulong dwID, int SheetNo, char* szVarName, int x, int y, int dt)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, dt, false, KeepXf, null);
    }

    internal unsafe static int XP_WriteDoublehW(ulong dwID, int SheetNo, char* szVarName, int x, int y, double dt)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, dt, false, KeepXf, null);
    }

    internal unsafe static int XP_WriteStr2hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str, int xfno)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, Str(str), false, xfno, null);
    }

    internal unsafe static int XP_WriteInt2hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, int dt, int xfno)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, dt, false, xfno, null);
    }

    internal unsafe static int XP_WriteDouble2hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, double dt, int xfno)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, dt, false, xfno, null);
    }

    internal unsafe static int XP_WriteFunchW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, Str(str), true, KeepXf, null);
    }

    internal unsafe static int XP_WriteFunc3hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str, int xfno, FUNCANSERW_t* pAns)
    {
        return WriteCellValue(dwID, SheetNo, VarNameOf(szVarName), x, y, Str(str), true, xfno, pAns);
    }

    /// <summary>Position of the variable's first cell.</summary>
    internal unsafe static int XP_GetHensuPosW(ulong dwID, int SheetNo, char* szVarName, tagPOINT* pPoint)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // Only cells are searched; a variable that appears only in a text box gives
        // errNotVariable.
        VarHit hit = FindVarCell(sheet, VarNameOf(szVarName));
        if (hit == null)
            return Err(xlErrorNo.errNotVariable);
        pPoint->x = hit.X;
        pPoint->y = hit.Y;
        return 0;
    }

    /// <summary>Replaces the variable in the sheet's text boxes and shapes by szMoji.</summary>
    internal unsafe static int XP_HensuToStrW(ulong dwID, int SheetNo, char* szVarName, char* szMoji)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // A null szMoji deletes the variable from the text.
        string name = VarNameOf(szVarName), replacement = Str(szMoji) ?? "";
        bool found = false;
        foreach (VarHit s in VarShapes(sheet))
            found |= ShapeVar(s.Shape, name, replacement);
        return found ? 0 : Err(xlErrorNo.errNotVariable);
    }

    /// <summary>1 when the variable occurs in a text box or shape of the sheet, else 0.</summary>
    internal unsafe static int XP_CheckHensuTextBoxW(ulong dwID, int SheetNo, char* szVarName)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        string name = VarNameOf(szVarName);
        // A null replacement only searches; Any stops at the first shape that holds the variable.
        return VarShapes(sheet).Any(s => ShapeVar(s.Shape, name, null)) ? 1 : 0;
    }

    /// <summary>Position of the variable's *nPos-th occurrence (cells, then text boxes); *nFlg 0 = cell, 1 = text box; *nPos out = the number of occurrences.</summary>
    internal unsafe static int XP_GetHensuPos2W(ulong dwID, int SheetNo, char* szVarName, tagPOINT* pPoint, int* nPos, int* nFlg)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        string name = VarNameOf(szVarName);
        // A cell holding the variable twice yields two hits with the same Cell; grouping keeps the
        // first, so each cell counts once, in scan order.
        List<VarHit> hits = VarCells(sheet).Where(h => h.Name == name).GroupBy(h => h.Cell).Select(g => g.First()).ToList();
        // *nPos is read here, before it is overwritten with the count.
        int cells = hits.Count, index = *nPos;
        hits.AddRange(VarShapes(sheet).Where(s => ShapeVar(s.Shape, name, null)));
        *nPos = hits.Count;
        if (index < 0 || index >= hits.Count)
            return Err(xlErrorNo.errNotVariable);
        pPoint->x = hits[index].X;
        pPoint->y = hits[index].Y;
        *nFlg = index < cells ? 0 : 1;
        return 0;
    }

    /// <summary>The variable's first cell: its position and XF number; *pix = 0.</summary>
    internal unsafe static int XP_GetVarNameInfoW(ulong dwID, int SheetNo, char* szVarName, int* wx, int* wy, int* wxfno, int* pix)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        VarHit hit = FindVarCell(sheet, VarNameOf(szVarName));
        if (hit == null)
            return Err(xlErrorNo.errNotVariable);
        *wx = hit.X;
        *wy = hit.Y;
        *wxfno = XfNo(book, hit.Cell.CellStyle);
        *pix = 0;
        return 0;
    }

    /// <summary>The number of distinct variable names in the sheet's cells.</summary>
    internal unsafe static int XP_GetVarNameCount(ulong dwID, int nSheetNo)
    {
        // With null buffers only the number is computed.
        return XP_GetAllVarNames(dwID, nSheetNo, null, 0, null, null);
    }

    /// <summary>The distinct variable names of the sheet's cells (without the keyword, tab-separated) and each one's first position; returns their number.</summary>
    internal unsafe static int XP_GetAllVarNames(ulong dwID, int nSheetNo, char* pszName, int nLength, int* px, int* py)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // One entry per name, at its first occurrence in scan order.
        List<VarHit> vars = VarCells(sheet).GroupBy(h => h.Name).Select(g => g.First()).ToList();
        for (int i = 0; i < vars.Count; i++)
        {
            // px and py, when given, must have room for one int per name; their size is not passed
            // in.
            if (px != null)
                px[i] = vars[i].X;
            if (py != null)
                py[i] = vars[i].Y;
        }
        // The joined names are cut to nLength - 1 chars, and a cut may fall inside a name.
        CopyStr(string.Join("\t", vars.Select(h => h.Name)), pszName, nLength);
        return vars.Count;
    }

    /// <summary>Value and XF of cell x, y; returns the value's type code (an absent cell: 0, with its row's or column's XF).</summary>
    internal unsafe static int XP_GetCellDataW(ulong dwID, int SheetNo, int x, int y, int* lng, double* dbl, char* strbuff, int strbuffsize, short* xfno)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        // CheckPos runs only after GetSheet has succeeded; ret holds whichever check failed.
        if (ret != 0 || (ret = CheckPos(book, x, y)) != 0)
            return ret;
        ICell cell = FindCell(sheet, x, y);
        string str;
        int type = ReadCellValue(cell, out *lng, out *dbl, out str);
        CopyStr(str, strbuff, strbuffsize);
        *xfno = (short)XfNo(book, cell != null ? cell.CellStyle : CellDefaultStyle(sheet, x, y));
        return type;
    }

    /// <summary>Sequential reader: the next existing cell after cursor poffset (0 = start); returns the cursor after it, errEndOfData at the end.</summary>
    internal unsafe static int XP_GetReadBinW(ulong dwID, int sno, int* px, int* py, int* pxfno, char* pstr, int strsize, int* ptype, double* pdbl, int* plong, int poffset)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, sno, out book, out sheet);
        if (ret != 0)
            return ret;
        if (poffset < 0)
            return Err(xlErrorNo.errParam);
        // Resume only when the caller passes back the cursor last returned on this sheet. Example:
        // after returns of 1, 2 and 3, passing 3 resumes at once; passing 2 again rescans and
        // skips 2 cells.
        bool resume = poffset > 0 && book.BinSheet == sno && book.BinCursor == poffset;
        // A fresh scan starts at row 0 with c0 = -1 (no column excluded) and passes poffset cells.
        // A resume skips the cells of BinRow up to BinCol and counts nothing.
        int r0 = resume ? book.BinRow : 0, c0 = resume ? book.BinCol : -1, skip = resume ? 0 : poffset;
        for (int r = r0; r <= sheet.LastRowNum; r++)
        {
            IRow row = sheet.GetRow(r);
            if (row == null)
                continue;
            foreach (ICell cell in row)
            {
                // The column test comes first, so cells passed on the resumed row do not use up
                // skip. Once skip is below 1, it no longer skips anything.
                if ((r == r0 && cell.ColumnIndex <= c0) || skip-- > 0)
                    continue;
                string str;
                *ptype = ReadCellValue(cell, out *plong, out *pdbl, out str);
                CopyStr(str, pstr, strsize);
                *px = cell.ColumnIndex;
                *py = r;
                *pxfno = XfNo(book, cell.CellStyle);
                // Saved so that the next call with the returned cursor can resume.
                book.BinSheet = sno;
                book.BinCursor = poffset + 1;
                book.BinRow = r;
                book.BinCol = cell.ColumnIndex;
                return poffset + 1;
            }
        }
        // The saved position is kept, so calling again with the same cursor also ends here.
        return Err(xlErrorNo.errEndOfData);
    }

    /// <summary>
    /// Writes value (string, int or double; a formula when formula is set, with the cached result pAns) at x, y, or, with a variable name,
    /// at the variable's first cell offset by x, y; applies XF xfno unless it is KeepXf.
    /// </summary>
    private static int WriteCellValue(ulong dwID, int SheetNo, string varName, int x, int y, object value, bool formula, int xfno, FUNCANSERW_t* pAns)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        VarHit hit = null;
        if (varName != null)
        {
            if ((hit = FindVarCell(sheet, varName)) == null)
                return Err(xlErrorNo.errNotVariable);
            // The offset is added before CheckPos, so negative x and y are allowed as long as the
            // result lies in the sheet. Example: a variable at (2, 5) with x = 1 and y = -1 writes
            // at (3, 4).
            x += hit.X;
            y += hit.Y;
        }
        if ((ret = CheckPos(book, x, y)) != 0)
            return ret;
        // The XF is resolved before the cell is touched, so a bad number returns errAttr with the
        // sheet unchanged.
        ICellStyle style = xfno == KeepXf ? null : GetStyle(book, xfno);
        if (xfno != KeepXf && style == null)
            return Err(xlErrorNo.errAttr);
        ICell cell = FindCell(sheet, x, y);
        bool created = cell == null;
        if (created)
        {
            // A new cell without an XF argument takes the style its row or column shows. With
            // KeepXf, an existing cell keeps style null and is not restyled.
            style = style ?? CellDefaultStyle(sheet, x, y);
            cell = MakeCell(sheet, x, y);
        }
        else if (cell is XSSFCell && cell.CellType == CellType.String)
        {
            // NPOI writes beside the text of an inline string (as other programs write text), which readers keep showing
            string s = cell.StringCellValue;
            cell.SetBlank();
            cell.SetCellValue(s);
        }
        if (formula)
        {
            string f = (string)value ?? "";
            try
            {
                // A leading '=' is dropped: "=SUM(A1:A3)" is stored as "SUM(A1:A3)".
                cell.SetCellFormula(f.StartsWith("=") ? f.Substring(1) : f);
            }
            catch (Exception)
            {
                // Only a cell made by this call is removed; a row that MakeCell created stays.
                if (created)
                    cell.Row.RemoveCell(cell);
                return Err(xlErrorNo.errFunction);
            }
            // Set after the formula, because on a formula cell SetCellValue changes the cached
            // result, not the formula. Types other than 1 to 4, or no pAns, leave the result as
            // NPOI set it.
            if (pAns != null && pAns->type == 1)
                cell.SetCellValue(pAns->dbl);
            else if (pAns != null && pAns->type == 2)
                cell.SetCellValue(new string(pAns->str));
            else if (pAns != null && pAns->type == 3)
                cell.SetCellValue(pAns->dbl != 0);
            else if (pAns != null && pAns->type == 4 && FormulaError.IsValidCode((int)pAns->dbl))
                cell.SetCellErrorValue((byte)pAns->dbl);
        }
        else
        {
            // Blanked first, so the value replaces the formula instead of becoming its cached
            // result.
            if (cell.CellType == CellType.Formula)
                cell.SetBlank();
            if (value is int)
                cell.SetCellValue((int)value);
            else if (value is double)
                cell.SetCellValue((double)value);
            else
            {
                string[] text = { (string)value };
                // Only for a write that lands on the variable's own cell (offset 0, 0), which is a
                // string cell since only string cells are searched. Example from the header:
                // "Total: **sum yen" with value "120" gives "Total: 120 yen".
                if (hit != null && hit.Cell == cell && varInsertMode == (int)xlVarInsertMode.varInsert)
                {
                    text[0] = cell.StringCellValue;
                    ReplaceVar(text, hit.Name, (string)value ?? "");
                }
                cell.SetCellValue(text[0]);
            }
        }
        // A null style leaves the cell's style as it is.
        if (style != null)
            cell.CellStyle = style;
        return 0;
    }

    /// <summary>
    /// Reads a cell into the type code of the conventions (0 blank or absent, 1 int, 2 double, 3 string, 4 boolean, 5 error; a formula:
    /// its cached result's type + 8) with the value in lng, dbl or str.
    /// </summary>
    private static int ReadCellValue(ICell cell, out int lng, out double dbl, out string str)
    {
        lng = 0;
        dbl = 0;
        str = "";
        if (cell == null)
            return 0;
        int add = cell.CellType == CellType.Formula ? 8 : 0;
        // A formula reports the type of its cached result plus 8.
        switch (add == 8 ? cell.CachedFormulaResultType : cell.CellType)
        {
            case CellType.Numeric:
                dbl = cell.NumericCellValue;
                // A whole value within int range is type 1, with both lng and dbl set: 3.0 gives
                // 1, while 3.5 and 3e10 give 2. NaN and infinities give 2 as well.
                if (dbl != Math.Floor(dbl) || dbl < int.MinValue || dbl > int.MaxValue)
                    return 2 + add;
                lng = (int)dbl;
                return 1 + add;
            case CellType.String:
                str = cell.StringCellValue;
                return 3 + add;
            case CellType.Boolean:
                lng = cell.BooleanCellValue ? 1 : 0;
                return 4 + add;
            case CellType.Error:
                lng = cell.ErrorCellValue;
                return 5 + add;
        }
        // Blank, or a formula whose cached type is not listed: 0, or 8 for a formula.
        return add;
    }

    /// <summary>The style an absent cell x, y shows: its row's when the row is formatted, else its column's (null = the default XF).</summary>
    private static ICellStyle CellDefaultStyle(ISheet sheet, int x, int y)
    {
        IRow row = sheet.GetRow(y);
        // A row's style counts only when the row is formatted; a null result stands for the
        // default XF.
        return (row != null && row.IsFormatted) ? row.RowStyle : sheet.GetColumnStyle(x);
    }

    /// <summary>A variable name as given, without the keyword in front.</summary>
    private static string VarNameOf(char* p)
    {
        string s = Str(p) ?? "";
        // The keyword is stripped once, so "**sum" and "sum" (header example) name the same
        // variable.
        return (s_KeyWord.Length > 0 && s.StartsWith(s_KeyWord, StringComparison.Ordinal)) ? s.Substring(s_KeyWord.Length) : s;
    }

    /// <summary>The variables in a text: the index of each keyword and the name after it (letters, digits and '_').</summary>
    private static List<KeyValuePair<int, string>> VarTokens(string text)
    {
        List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
        string k = s_KeyWord;
        // The i <= text.Length test keeps IndexOf from getting a start past the end.
        for (int i = 0; text != null && i <= text.Length && (i = text.IndexOf(k, i, StringComparison.Ordinal)) >= 0;)
        {
            int e = i + k.Length;
            // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII. The name
            // is the longest such run, so "su" never matches inside "**sum".
            while (e < text.Length && (char.IsLetterOrDigit(text[e]) || text[e] == '_'))
                e++;
            // A keyword with no name after it is not a variable.
            if (e > i + k.Length)
                list.Add(new KeyValuePair<int, string>(i, text.Substring(i + k.Length, e - i - k.Length)));
            // Scanning resumes after the name; i + 1 guarantees progress.
            i = Math.Max(e, i + 1);
        }
        return list;
    }

    /// <summary>Every variable in the sheet's string cells: rows top to bottom, each row left to right, each cell in text order.</summary>
    private static List<VarHit> VarCells(ISheet sheet)
    {
        List<VarHit> list = new List<VarHit>();
        foreach (IRow row in RowsIn(sheet, 0, int.MaxValue))
        {
            foreach (ICell cell in row)
            {
                // Formula cells are skipped even when their cached result is a string.
                if (cell.CellType != CellType.String)
                    continue;
                foreach (KeyValuePair<int, string> t in VarTokens(cell.StringCellValue))
                    list.Add(new VarHit { X = cell.ColumnIndex, Y = row.RowNum, Name = t.Value, Cell = cell });
            }
        }
        return list;
    }

    /// <summary>The variable's first cell, or null.</summary>
    private static VarHit FindVarCell(ISheet sheet, string name)
    {
        return VarCells(sheet).FirstOrDefault(h => h.Name == name);
    }

    /// <summary>The sheet's shapes that may hold text (.xlsx: top-level XSSFSimpleShape; .xls: HSSFSimpleShape, groups searched, comments not).</summary>
    private static List<VarHit> VarShapes(ISheet sheet)
    {
        List<VarHit> list = new List<VarHit>();
        XSSFDrawing drawing = sheet is XSSFSheet ? ((XSSFSheet)sheet).GetDrawingPatriarch() : null;
        if (drawing != null)
        {
            foreach (XSSFShape s in drawing.GetShapes())
            {
                XSSFClientAnchor a = s.GetAnchor() as XSSFClientAnchor;
                // Only XSSFSimpleShape is kept, so other shapes, groups among them, are not
                // searched. A shape without a client anchor is placed at 0, 0.
                if (s is XSSFSimpleShape)
                    list.Add(new VarHit { X = a != null ? a.Col1 : 0, Y = a != null ? a.Row1 : 0, Shape = s });
            }
        }
        HSSFPatriarch patriarch = sheet is HSSFSheet ? sheet.DrawingPatriarch as HSSFPatriarch : null;
        if (patriarch != null)
            AddHssfShapes(list, patriarch.Children, null);
        return list;
    }

    /// <summary>Adds the .xls shapes with text, a group's members at the group's anchor.</summary>
    private static void AddHssfShapes(List<VarHit> list, IList<HSSFShape> shapes, HSSFClientAnchor group)
    {
        foreach (HSSFShape s in shapes)
        {
            // Inside a group, a is always the outermost group's anchor, so members of nested
            // groups report the top group's cell.
            HSSFClientAnchor a = group ?? s.Anchor as HSSFClientAnchor;
            if (s is HSSFShapeGroup)
                AddHssfShapes(list, ((HSSFShapeGroup)s).Children, a);
            else if (s is HSSFSimpleShape && !(s is HSSFComment))
                list.Add(new VarHit { X = a != null ? a.Col1 : 0, Y = a != null ? a.Row1 : 0, Shape = s });
        }
    }

    /// <summary>Whether the variable occurs in the shape's text; with replacement, replaces it there, keeping the formatting runs.</summary>
    private static bool ShapeVar(object shape, string name, string replacement)
    {
        bool found = false;
        XSSFSimpleShape xs = shape as XSSFSimpleShape;
        if (xs != null)
        {
            foreach (XSSFTextParagraph p in xs.TextParagraphs)
            {
                // Each paragraph is searched alone; a variable split across paragraphs is not
                // found.
                string[] runs = p.TextRuns.Select(r => r.Text ?? "").ToArray();
                if (!ReplaceVar(runs, name, replacement))
                    continue;
                found = true;
                for (int i = 0; replacement != null && i < runs.Length; i++)
                {
                    // Only runs whose text changed are assigned.
                    if (p.TextRuns[i].Text != runs[i])
                        p.TextRuns[i].Text = runs[i];
                }
            }
            return found;
        }
        HSSFSimpleShape hs = (HSSFSimpleShape)shape;
        HSSFRichTextString rs = hs.String as HSSFRichTextString;
        string text = rs != null ? rs.String ?? "" : "";
        // Example: text "Sum: **v" with runs starting at 0 and 5 gives cuts 0, 5 and 8, and pieces
        // "Sum: " and "**v", each with the font at its start.
        List<int> cuts = new List<int> { 0 };
        for (int i = 0; rs != null && i < rs.NumFormattingRuns; i++)
        {
            int c = rs.GetIndexOfFormattingRun(i);
            // Run starts at 0, repeated starts and starts at or past the end add no cut, so pieces
            // never overlap and only an empty text gives an empty piece.
            if (c > cuts[cuts.Count - 1] && c < text.Length)
                cuts.Add(c);
        }
        // The fonts are read before the end is appended, which gives one font per piece.
        short[] fonts = cuts.Select(c => rs != null ? rs.GetFontAtIndex(c) : (short)0).ToArray();
        cuts.Add(text.Length);
        string[] pieces = fonts.Select((f, i) => text.Substring(cuts[i], cuts[i + 1] - cuts[i])).ToArray();
        if (!ReplaceVar(pieces, name, replacement))
            return false;
        if (replacement != null)
        {
            HSSFRichTextString ns = new HSSFRichTextString(string.Concat(pieces));
            for (int i = 0, at = 0; i < pieces.Length; at += pieces[i++].Length)
            {
                // A text without formatting runs gets none, and a piece emptied by the replacement
                // gets no run. at is each piece's start in the new text.
                if (rs.NumFormattingRuns > 0 && pieces[i].Length > 0)
                    ns.ApplyFont(at, at + pieces[i].Length, fonts[i]);
            }
            hs.String = ns;
        }
        return true;
    }

    /// <summary>
    /// Whether the variable occurs in the text made of runs; with replacement, replaces each occurrence by replacement in the run where it starts
    /// (the rest of an occurrence that crosses runs is cut from the runs after).
    /// </summary>
    private static bool ReplaceVar(string[] runs, string name, string replacement)
    {
        // The runs are joined, so a variable split across runs is found.
        List<KeyValuePair<int, string>> found = VarTokens(string.Concat(runs)).Where(t => t.Value == name).ToList();
        // Replacing from the last occurrence back keeps the earlier offsets valid.
        for (int n = found.Count - 1; replacement != null && n >= 0; n--)
        {
            int at = found[n].Key, len = s_KeyWord.Length + name.Length, i = 0;
            // Finds the run where the occurrence starts: runs "ab" and "**x" with offset 2 give
            // run 1, offset 0.
            for (; at >= runs[i].Length; i++)
                at -= runs[i].Length;
            int cut = Math.Min(len, runs[i].Length - at);
            runs[i] = runs[i].Remove(at, cut).Insert(at, replacement);
            // Example: runs "Sum **s" and "um yen" with name "sum". Run 0 loses 3 chars and
            // becomes "Sum " plus the replacement, and run 1 loses the other 2 and becomes " yen".
            // Empty runs in between give up 0 chars.
            for (len -= cut; len > 0; len -= cut)
            {
                cut = Math.Min(len, runs[++i].Length);
                runs[i] = runs[i].Remove(0, cut);
            }
        }
        // True whenever the variable was found, also for a search without replacement.
        return found.Count > 0;
    }
}
