// The engine's sheet functions: names, add, delete, copy, active and selected sheets, view settings, protection,
// merged regions, the shared string table and data validations.
// Settled here:
// - A bad sheet number is errSheetNo; a bad count, position, index or name (empty, invalid, duplicate) is errParam;
//   deleting every sheet of a book is errDelete (a book keeps at least one sheet); a sheet NPOI cannot clone is errCopy.
// - The current sheet (XlsBook.CurSheet) stays a number; after a delete it is clipped to the last sheet, and when no tab
//   is left selected (XSSF) the active sheet's tab is selected, as HSSF does.
// - XP_SetRefSheetW's list is kept per sheet object (it follows the sheet through moves and copies).
// - Data validation: HSSF keeps a numeric bound as a value, not a formula; it is given as formula text all the same.
// - XP_SetActiveSheet also makes that sheet's tab the only selected one (Excel opens a book on its active, selected tab).
// - XP_GetfMCellScope fills at most fMCellCnt rectangles and returns how many it filled.
// - XP_SetZoom takes 10..400 percent.
using System;
using System.Collections.Generic;
using System.Globalization;
using ExcelCreator;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

unsafe internal partial class Module1
{
    internal partial class XlsBook
    {
        /// <summary>Per sheet: the sheet names that its formulas may reference (XP_SetRefSheetW); kept only.</summary>
        public Dictionary<ISheet, string> RefSheets = new Dictionary<ISheet, string>();
    }

    /// <summary>Renames sheet no; errParam when NPOI refuses the name (empty, too long, invalid characters, duplicate).</summary>
    private static int RenameSheet(XlsBook book, int no, string name)
    {
        // An empty name is rejected here so that it reports errParam without calling NPOI at all.
        if (string.IsNullOrEmpty(name))
            return Err(xlErrorNo.errParam);
        try
        {
            // NPOI throws for a name it refuses (too long, invalid characters, already in use),
            // and every such throw is reported as errParam.
            book.Book.SetSheetName(no, name);
            return 0;
        }
        catch (Exception)
        {
            return Err(xlErrorNo.errParam);
        }
    }

    internal static int XP_SheetNameW(ulong dwID, int SheetNo, char* szSheetName)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        // The sheet number is checked before the rename, so an out-of-range number reports
        // errSheetNo rather than errParam.
        return ret != 0 ? ret : RenameSheet(book, SheetNo, Str(szSheetName));
    }

    /// <summary>The name of sheet nSheetNo into the caller's buffer of 256 chars.</summary>
    internal static int XP_GetSheetNameW(ulong dwID, int nSheetNo, char* pszSheetName)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret == 0)
            CopyStr(sheet.SheetName, pszSheetName, 256);
        return ret;
    }

    /// <summary>Appends nSheetCnt empty sheets named "SheetN", N counting on from the sheet count and skipping names in use.</summary>
    internal static int XP_SetAddSheet(ulong dwID, int nSheetCnt)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        if (nSheetCnt < 1)
            return Err(xlErrorNo.errParam);
        // The first name tried is the sheet count plus one, and names already in use are skipped.
        // With 3 sheets and "Sheet4" taken, the next sheet added is "Sheet5".
        int n = book.Book.NumberOfSheets;
        for (int i = 0; i < nSheetCnt; i++)
        {
            string name;
            do
            {
                name = "Sheet" + (++n);
            }
            while (book.Book.GetSheetIndex(name) >= 0);
            NewSheet(book, name);
        }
        return 0;
    }

    /// <summary>Deletes nSheetCnt sheets from nSheetNo on; at least one sheet must remain.</summary>
    internal static int XP_SetDelSheet(ulong dwID, int nSheetNo, int nSheetCnt)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        int count = book.Book.NumberOfSheets;
        // The range must end inside the book. With 5 sheets, nSheetNo 3 and nSheetCnt 3 reach
        // sheet 6 and are errParam.
        if (nSheetCnt < 1 || nSheetNo + nSheetCnt > count)
            return Err(xlErrorNo.errParam);
        // After the check above, this can only be true when nSheetNo is 0.
        if (nSheetCnt == count)
            return Err(xlErrorNo.errDelete);
        for (int i = 0; i < nSheetCnt; i++)
        {
            // The entry is removed while the sheet can still be fetched. The same index is used on
            // every pass because later sheets shift down one place.
            book.RefSheets.Remove(book.Book.GetSheetAt(nSheetNo));
            book.Book.RemoveSheetAt(nSheetNo);
        }
        // This clips CurSheet to the new last sheet. With 5 sheets and 2 deleted, a CurSheet of 4
        // becomes 2.
        book.CurSheet = Math.Min(book.CurSheet, count - nSheetCnt - 1);
        // HSSF selects another tab when the selected one goes; XSSF does not: select the active sheet then.
        bool selected = false;
        // This checks whether any tab is still selected. A book with no selected tab gets the
        // active sheet selected.
        for (int i = 0; i < book.Book.NumberOfSheets; i++)
            selected |= book.Book.GetSheetAt(i).IsSelected;
        if (!selected)
            book.Book.GetSheetAt(book.Book.ActiveSheetIndex).IsSelected = true;
        return 0;
    }

    /// <summary>Copies sheet nSheetNo to position nInsertPos (0..sheet count) under the name pszSheetName.</summary>
    internal static int XP_CopySheetW(ulong dwID, int nSheetNo, int nInsertPos, char* pszSheetName)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        string name = Str(pszSheetName);
        // The count is read before the clone. The clone is appended at this index, and the same
        // number is the upper bound of nInsertPos, which means "at the end".
        int count = book.Book.NumberOfSheets;
        if (nInsertPos < 0 || nInsertPos > count)
            return Err(xlErrorNo.errParam);
        ISheet copy;
        try
        {
            // Any failure inside NPOI's clone is reported as errCopy, and the book is left without
            // a copy.
            copy = book.Book.CloneSheet(nSheetNo);
        }
        catch (Exception)
        {
            return Err(xlErrorNo.errCopy);
        }
        // The clone carries an NPOI-made name until it is renamed. If the caller's name is
        // refused, the clone is removed so the book is as it was.
        if ((ret = RenameSheet(book, count, name)) != 0)
        {
            book.Book.RemoveSheetAt(count);
            return ret;
        }
        // The copy is moved by its new name, so the rename must come first.
        book.Book.SetSheetOrder(name, nInsertPos);
        string refs;
        // The reference list is keyed by sheet object, so the copy gets the original's list as a
        // separate entry.
        if (book.RefSheets.TryGetValue(sheet, out refs))
            book.RefSheets[copy] = refs;
        return 0;
    }

    internal static int XP_GetSheetCount(ulong dwID)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        return ret != 0 ? ret : book.Book.NumberOfSheets;
    }

    internal static int XP_GetActiveSheet(ulong dwID)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        return ret != 0 ? ret : book.Book.ActiveSheetIndex;
    }

    internal static int XP_SetActiveSheet(ulong dwID, int nSheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret == 0)
        {
            // The active sheet is set before the tab selection. SetSelectedTab leaves only this
            // tab selected.
            book.Book.SetActiveSheet(nSheetNo);
            book.Book.SetSelectedTab(nSheetNo);
        }
        return ret;
    }

    /// <summary>Whether the current sheet's tab is selected (1/0).</summary>
    internal static int XP_GetTabSelected(ulong dwID, int* tabSelected)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetCurrentSheet(dwID, out book, out sheet);
        if (ret == 0)
            *tabSelected = sheet.IsSelected ? 1 : 0;
        return ret;
    }

    /// <summary>Selects (1) or unselects (0) the current sheet's tab.</summary>
    internal static int XP_SetTabSelected(ulong dwID, int tabSelected)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetCurrentSheet(dwID, out book, out sheet);
        if (ret == 0)
            sheet.IsSelected = tabSelected != 0;
        return ret;
    }

    /// <summary>0 visible, 1 hidden, 2 very hidden.</summary>
    internal static int XP_GetSheetState(ulong dwID, int nSheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // Very hidden is tested first, so a very hidden sheet reads 2 even if it would also read
        // as hidden.
        return book.Book.IsSheetVeryHidden(nSheetNo) ? 2 : book.Book.IsSheetHidden(nSheetNo) ? 1 : 0;
    }

    /// <summary>1 when any sheet of the book is protected, else 0.</summary>
    internal static int XP_CheckProtectedSheet(ulong dwID)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        for (int i = 0; i < book.Book.NumberOfSheets; i++)
        {
            // The scan stops at the first protected sheet.
            if (book.Book.GetSheetAt(i).Protect)
                return 1;
        }
        return 0;
    }

    internal static int XP_IsProtectedSheet(ulong dwID, int SheetNo, int* isProtected)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret == 0)
            *isProtected = sheet.Protect ? 1 : 0;
        return ret;
    }

    internal static int XP_SetZoom(ulong dwID, int nSheetNo, int ZoomPercent)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // A value outside 10..400 is errParam, and the zoom is left unchanged.
        if (ZoomPercent < 10 || ZoomPercent > 400)
            return Err(xlErrorNo.errParam);
        sheet.SetZoom(ZoomPercent);
        return 0;
    }

    /// <summary>Shows (1) or hides (0) the sheet's gridlines on screen.</summary>
    internal static int XP_SetGridMode(ulong dwID, int SheetNo, int fGridMode)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret == 0)
            sheet.DisplayGridlines = fGridMode != 0;
        return ret;
    }

    /// <summary>Keeps the list of sheet names that formulas on the sheet may reference (NPOI resolves any sheet name itself).</summary>
    internal static int XP_SetRefSheetW(ulong dwID, int SheetNo, char* szSheets)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret == 0)
            book.RefSheets[sheet] = Str(szSheets);
        return ret;
    }

    /// <summary>1 when the sheet displays zero values, else 0.</summary>
    internal static int XP_GetDspZeros(ulong dwID, int nSheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        return ret != 0 ? ret : (sheet.DisplayZeros ? 1 : 0);
    }

    internal static int XP_GetfMCellCnt(ulong dwID, int SheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        return ret != 0 ? ret : sheet.NumMergedRegions;
    }

    /// <summary>The merged regions into pRect (left = sx, top = sy, right = ex, bottom = ey), at most fMCellCnt; returns the number filled.</summary>
    internal static int XP_GetfMCellScope(ulong dwID, int SheetNo, tagRECT* pRect, int fMCellCnt)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // A negative fMCellCnt makes n negative, so the loop fills nothing and the result is
        // clipped to 0.
        int n = Math.Min(fMCellCnt, sheet.NumMergedRegions);
        for (int i = 0; i < n; i++)
        {
            CellRangeAddress r = sheet.GetMergedRegion(i);
            pRect[i].left = r.FirstColumn;
            pRect[i].top = r.FirstRow;
            pRect[i].right = r.LastColumn;
            pRect[i].bottom = r.LastRow;
        }
        return Math.Max(n, 0);
    }

    /// <summary>The number of strings in the book's shared string table; text = item index (null when index is outside).</summary>
    private static int SharedStrings(XlsBook book, int index, out string text)
    {
        text = null;
        // The .xlsx table is read from its item list. The .xls table is read from the workbook's
        // SST record.
        XSSFWorkbook xw = book.Book as XSSFWorkbook;
        if (xw != null)
        {
            IList<NPOI.OpenXmlFormats.Spreadsheet.CT_Rst> items = xw.GetSharedStringSource().Items;
            // An index of -1 only counts; text stays null.
            if (index >= 0 && index < items.Count)
                text = new XSSFRichTextString(items[index]).String;
            return items.Count;
        }
        // The first SST record found is used. A book without one counts 0 strings.
        foreach (object rec in ((HSSFWorkbook)book.Book).Workbook.Records)
        {
            SSTRecord sst = rec as SSTRecord;
            if (sst == null)
                continue;
            if (index >= 0 && index < sst.NumUniqueStrings)
                text = sst.GetString(index).String;
            return sst.NumUniqueStrings;
        }
        return 0;
    }

    internal static int XP_GetSharedStringCount(ulong dwID, int nSheetNo)
    {
        XlsBook book;
        ISheet sheet;
        string text;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        // Index -1 asks SharedStrings for the count only.
        return ret != 0 ? ret : SharedStrings(book, -1, out text);
    }

    /// <summary>Shared string nIndex into the caller's buffer of DataSize chars.</summary>
    internal static int XP_GetSharedStringData(ulong dwID, int nSheetNo, int nIndex, char* pszData, int DataSize)
    {
        XlsBook book;
        ISheet sheet;
        string text;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // The count returned here is not needed. An index outside the table leaves text null and
        // is reported as errParam.
        SharedStrings(book, nIndex, out text);
        if (text == null)
            return Err(xlErrorNo.errParam);
        CopyStr(text, pszData, DataSize);
        return 0;
    }

    internal static int XP_GetDataValidationCount(ulong dwID, int nSheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        return ret != 0 ? ret : sheet.GetDataValidations().Count;
    }

    /// <summary>Formula 1 or 2 of a rule as text (HSSF keeps a plain number as a value, not a formula).</summary>
    private static string RuleFormula(IDataValidationConstraint c, bool second)
    {
        string f = second ? c.Formula2 : c.Formula1;
        DVConstraint hc = c as DVConstraint;
        // NaN means the rule has no numeric bound. The "R" format in the invariant culture gives
        // text that FormulaNumber parses back to the same double.
        if (f == null && hc != null && !double.IsNaN(second ? hc.Value2 : hc.Value1))
            f = (second ? hc.Value2 : hc.Value1).ToString("R", CultureInfo.InvariantCulture);
        return f;
    }

    /// <summary>A rule's formula as a number, 0 when it is not one.</summary>
    private static double FormulaNumber(string formula)
    {
        double v;
        // A formula that is not a plain number (a cell reference or expression) gives 0. Parsing
        // uses the invariant culture to match RuleFormula.
        return double.TryParse(formula, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
    }

    /// <summary>
    /// Rule index of the sheet: type = NPOI ValidationType, _operator = NPOI OperatorType, min/max = formula 1/2 when numeric,
    /// data = formula 1 (an explicit list: its items joined by ','), sqref = the areas as sx, sy, ex, ey (at most 64).
    /// </summary>
    internal static int XP_GetDataValidation(ulong dwID, int nSheetNo, int index, tagDATAVALIDATION* pDataValidation)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        List<IDataValidation> list = sheet.GetDataValidations();
        if (index < 0 || index >= list.Count)
            return Err(xlErrorNo.errParam);
        IDataValidation dv = list[index];
        IDataValidationConstraint c = dv.ValidationConstraint;
        tagDATAVALIDATION* p = pDataValidation;
        p->type = c.GetValidationType();
        p->_operator = c.Operator;
        p->allowBlank = dv.EmptyCellAllowed ? 1 : 0;
        p->showInputMessage = dv.ShowPromptBox ? 1 : 0;
        p->showErrorMessage = dv.ShowErrorBox ? 1 : 0;
        CopyStr(dv.ErrorBoxTitle, p->errorTitle, 256);
        CopyStr(dv.ErrorBoxText, p->error, 256);
        CopyStr(dv.PromptBoxTitle, p->promptTitle, 256);
        CopyStr(dv.PromptBoxText, p->prompt, 256);
        string f1 = RuleFormula(c, false);
        p->min = FormulaNumber(f1);
        p->max = FormulaNumber(RuleFormula(c, true));
        // An explicit list is joined with ','; otherwise formula 1 is used as text. The buffer
        // holds 512 chars.
        CopyStr(c.ExplicitListValues != null ? string.Join(",", c.ExplicitListValues) : f1, p->data, 512);
        CellRangeAddress[] areas = dv.Regions.CellRangeAddresses;
        // At most 64 areas are written, four values each, so sqref needs 256 entries.
        p->sqrefCount = Math.Min(areas.Length, 64);
        for (int i = 0; i < p->sqrefCount; i++)
        {
            p->sqref[4 * i] = areas[i].FirstColumn;
            p->sqref[4 * i + 1] = areas[i].FirstRow;
            p->sqref[4 * i + 2] = areas[i].LastColumn;
            p->sqref[4 * i + 3] = areas[i].LastRow;
        }
        return 0;
    }
}
