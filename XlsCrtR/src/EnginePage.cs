// Page setup, breaks, header/footer, paper, column widths and row heights.
// Conventions settled here:
// - Margins (XP_SetMargin, XP_SetMargin2, XP_GetMargin, XP_SetPageMode's spacings) in mm; -2 = unchanged.
// - XP_SetPageMode (legacy): nOpt = orientation (1 portrait, 2 landscape); -2 = unchanged for every argument.
// - XP_SetPageMode2 nPStart: -1 = automatic first page number; XP_GetPageMode2 gives 1 when it is automatic.
//   A scale given without fit values turns fit-to-page off; fit 0/0 = no fit.
// - XP_SetSheetMode: GridLine, BlackWhite, Draft, HeadNo and Order take 0/1, Comment 0 none / 1 as displayed / 2 at end of sheet;
//   any other value leaves the setting unchanged.
// - Breaks are reported as given: the row (column) that starts the new page.
// - A free paper size (XP_SetPaperSize) takes the DMPAPER code of the same size, else 256 (DMPAPER_USER); its size and name are
//   kept per sheet in the book while open (NPOI cannot store them), so a reopened file gives the table size of its code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Printing;
using ExcelCreator;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

unsafe internal partial class Module1
{
    /// <summary>DMPAPER_USER: a paper size of its own.</summary>
    private const short PAPER_USER = 256;

    /// <summary>
    /// The order must match the arguments of SetMarginsMm: left, right, top, bottom, header,
    /// footer. XP_SetMargin passes only four values, so the header and footer margins are left as
    /// they are.
    /// </summary>
    private static readonly MarginType[] s_MarginTypes =
    {
        MarginType.LeftMargin, MarginType.RightMargin, MarginType.TopMargin, MarginType.BottomMargin, MarginType.HeaderMargin, MarginType.FooterMargin
    };

    /// <summary>A free paper size set on a sheet: valid while the sheet's paper code is still Kind.</summary>
    internal class FreePaper
    {
        /// <summary>
        /// Kind is the paper code the sheet got together with this size. XP_GetPaperSize ignores
        /// the entry once the sheet's code differs, for example after XP_SetPageMode2 changes the
        /// paper.
        /// </summary>
        public short Kind;
        public ushort Len, Wid;
        public string Name;
    }

    internal partial class XlsBook
    {
        /// <summary>Free paper sizes by sheet.</summary>
        public Dictionary<ISheet, FreePaper> FreePapers = new Dictionary<ISheet, FreePaper>();
    }

    /// <summary>
    /// The free paper sizes of the books saved in this process, by file and sheet name: NPOI cannot write them into the file,
    /// so they come back when the file is opened again (the PDF save re-reads the saved book).
    /// </summary>
    private static Dictionary<string, Dictionary<string, FreePaper>> s_FilePapers = new Dictionary<string, Dictionary<string, FreePaper>>();

    /// <summary>
    /// Keyed by sheet name because ISheet objects do not outlive the book. A book without free
    /// sizes stores an empty table, which replaces whatever an earlier save of the same path left.
    /// </summary>
    internal static void KeepPapers(XlsBook book)
    {
        Dictionary<string, FreePaper> papers = new Dictionary<string, FreePaper>();
        foreach (KeyValuePair<ISheet, FreePaper> p in book.FreePapers)
            papers[p.Key.SheetName] = p.Value;
        // The table is static and shared by every book in the process, hence the lock.
        lock (s_FilePapers)
            s_FilePapers[Path.GetFullPath(book.FileName)] = papers;
    }

    internal static void RestorePapers(XlsBook book, string file)
    {
        Dictionary<string, FreePaper> papers;
        // Only the lookup is locked. KeepPapers always stores a new table and never changes one
        // already stored, so the table is read after the lock is released.
        lock (s_FilePapers)
            if (!s_FilePapers.TryGetValue(Path.GetFullPath(file), out papers))
                return;
        foreach (KeyValuePair<string, FreePaper> p in papers)
        {
            ISheet sheet = book.Book.GetSheet(p.Key);
            // Sheets renamed or deleted since the save are skipped.
            if (sheet != null)
                book.FreePapers[sheet] = p.Value;
        }
    }

    /// <summary>-2 (unchanged) or a value in min..max.</summary>
    private static bool InRange(int v, int min, int max)
    {
        return v == -2 || (v >= min && v <= max);
    }

    /// <summary>Sets the margins given in mm, in the order left, right, top, bottom, header, footer; -2 = unchanged.</summary>
    private static int SetMarginsMm(ulong dwID, int SheetNo, params double[] mm)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // All values are checked before any is set, so one bad value leaves every margin
        // unchanged. 0 is accepted; any other negative value except -2 is rejected.
        foreach (double v in mm)
        {
            if (v < 0 && v != -2)
                return Err(xlErrorNo.errParam);
        }
        for (int i = 0; i < mm.Length; i++)
        {
            // NPOI keeps margins in inches: 20 mm becomes 20 / 25.4 = 0.787.
            if (mm[i] != -2)
                sheet.SetMargin(s_MarginTypes[i], mm[i] / 25.4);
        }
        return 0;
    }

    /// <summary>The margin in whole mm.</summary>
    private static short MarginMm(ISheet sheet, MarginType type)
    {
        // Rounded to whole mm: 0.75 inch is 19.05 mm and gives 19.
        return (short)Math.Round(sheet.GetMargin(type) * 25.4);
    }

    /// <summary>The page setup element of an .xlsx sheet, created when missing.</summary>
    private static CT_PageSetup PageSetupOf(XSSFSheet sheet)
    {
        CT_Worksheet ws = sheet.GetCTWorksheet();
        // The element is added even when only reading, so GetComments on an .xlsx sheet can add an
        // empty page setup.
        return ws.IsSetPageSetup() ? ws.pageSetup : ws.AddNewPageSetup();
    }

    /// <summary>Comment printing: 0 none, 1 as displayed, 2 at end of sheet.</summary>
    private static int GetComments(ISheet sheet)
    {
        if (sheet is XSSFSheet)
        {
            ST_CellComments c = PageSetupOf((XSSFSheet)sheet).cellComments;
            return c == ST_CellComments.atEnd ? 2 : c == ST_CellComments.asDisplayed ? 1 : 0;
        }
        HSSFPrintSetup ps = (HSSFPrintSetup)sheet.PrintSetup;
        // With Notes off the result is 0, whatever EndNote holds.
        return !ps.Notes ? 0 : ps.EndNote ? 2 : 1;
    }

    private static void SetComments(ISheet sheet, int comment)
    {
        if (sheet is XSSFSheet)
        {
            PageSetupOf((XSSFSheet)sheet).cellComments = comment == 2 ? ST_CellComments.atEnd : comment == 1 ? ST_CellComments.asDisplayed : ST_CellComments.none;
            return;
        }
        HSSFPrintSetup ps = (HSSFPrintSetup)sheet.PrintSetup;
        // Both flags are written every time, so changing from 2 to 1 clears EndNote.
        ps.Notes = comment != 0;
        ps.EndNote = comment == 2;
    }

    /// <summary>The manual breaks (row or column starting a new page), ascending.</summary>
    private static int[] Breaks(ISheet sheet, bool columns)
    {
        // NPOI stores the last row (column) before the break. Adding 1 gives the row or column
        // that starts the new page, so a stored 9 is reported as 10.
        int[] src = columns ? sheet.ColumnBreaks : sheet.RowBreaks;
        int[] res = new int[src.Length];
        for (int i = 0; i < src.Length; i++)
            res[i] = src[i] + 1;
        // Sorted so that callers get ascending order, whatever order the breaks were set in.
        Array.Sort(res);
        return res;
    }

    /// <summary>NPOI leaves the counts of an .xlsx break list stale when it removes breaks: set them, and drop empty lists.</summary>
    private static void FixBreakLists(ISheet sheet)
    {
        if (!(sheet is XSSFSheet))
            return;
        CT_Worksheet ws = ((XSSFSheet)sheet).GetCTWorksheet();
        ws.rowBreaks = FixBreakList(ws.rowBreaks);
        ws.colBreaks = FixBreakList(ws.colBreaks);
    }

    private static CT_PageBreak FixBreakList(CT_PageBreak pb)
    {
        // An empty list is returned as null, so the element is dropped from the worksheet.
        if (pb == null || pb.sizeOfBrkArray() == 0)
            return null;
        pb.count = (uint)pb.brk.Count;
        pb.manualBreakCount = (uint)pb.brk.FindAll(b => b.man).Count;
        return pb;
    }

    private static int CopyBreaks(ulong dwID, int SheetNo, bool columns, int* buf, int cnt)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        int[] brk = Breaks(sheet, columns);
        // Copies at most cnt values, and fewer when the sheet has fewer breaks. The rest of buf is
        // untouched, and a cnt of 0 or below copies nothing.
        for (int i = 0; i < cnt && i < brk.Length; i++)
            buf[i] = brk[i];
        return 0;
    }

    /// <summary>Copies s as ASCII into the caller's buffer of size bytes (zero-terminated, cut to fit).</summary>
    private static void CopyAnsi(string s, sbyte* buf, int size)
    {
        // size must be at least 1 to leave room for the terminator: with 64, at most 63 characters
        // are copied. A null s gives an empty string.
        int n = Math.Min((s ?? "").Length, size - 1);
        for (int i = 0; i < n; i++)
            buf[i] = (sbyte)(s[i] < 128 ? s[i] : '?');
        buf[n] = 0;
    }

    internal unsafe static int XP_SetMargin(ulong dwID, int SheetNo, short nLeft, short nRight, short nTop, short nBottom)
    {
        return SetMarginsMm(dwID, SheetNo, nLeft, nRight, nTop, nBottom);
    }

    internal unsafe static int XP_SetMargin2(ulong dwID, int SheetNo, short Left, short Right, short Top, short Bottom, short Header, short Footer)
    {
        return SetMarginsMm(dwID, SheetNo, Left, Right, Top, Bottom, Header, Footer);
    }

    internal unsafe static int XP_GetMargin(ulong dwID, int SheetNo, tagRECT* pRect, short* Header, short* Footer)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        pRect->left = MarginMm(sheet, MarginType.LeftMargin);
        pRect->right = MarginMm(sheet, MarginType.RightMargin);
        pRect->top = MarginMm(sheet, MarginType.TopMargin);
        pRect->bottom = MarginMm(sheet, MarginType.BottomMargin);
        *Header = MarginMm(sheet, MarginType.HeaderMargin);
        *Footer = MarginMm(sheet, MarginType.FooterMargin);
        return 0;
    }

    /// <summary>Legacy page setup: paper, scale, orientation (nOpt) and the header/footer spacing in mm.</summary>
    internal unsafe static int XP_SetPageMode(ulong dwID, int SheetNo, int nPsize, int nScale, int nOpt, double fHdrSp, double fFtrSp)
    {
        // Paper, scale and orientation are applied before the spacings are checked. A negative
        // spacing other than -2 therefore returns errParam with those settings already in place.
        int ret = XP_SetPageMode2(dwID, SheetNo, nOpt, nScale, -2, -2, nPsize, -2, -2);
        return ret != 0 ? ret : SetMarginsMm(dwID, SheetNo, -2, -2, -2, -2, fHdrSp, fFtrSp);
    }

    internal unsafe static int XP_SetPageMode2(ulong dwID, int SheetNo, int Orientation, int nScale, int nFitWidth, int nFitHeight, int nPSize, int nRes, int nPStart)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // Every argument is checked before anything changes, so an error leaves the sheet as it
        // was. nPStart also accepts -1 for automatic numbering.
        if (!InRange(Orientation, 1, 2) || !InRange(nScale, 10, 400) || !InRange(nFitWidth, 0, short.MaxValue) || !InRange(nFitHeight, 0, short.MaxValue)
            || !InRange(nPSize, 1, short.MaxValue) || !InRange(nRes, 1, short.MaxValue) || !InRange(nPStart, -1, short.MaxValue))
            return Err(xlErrorNo.errParam);
        IPrintSetup ps = sheet.PrintSetup;
        if (Orientation != -2)
            ps.Landscape = Orientation == 2;
        if (nScale != -2)
            ps.Scale = (short)nScale;
        if (nFitWidth != -2)
            ps.FitWidth = (short)nFitWidth;
        if (nFitHeight != -2)
            ps.FitHeight = (short)nFitHeight;
        // When a fit value is given, it decides fit-to-page together with the stored value of the
        // other. For example, FitWidth 1 with FitHeight -2 and a stored 0 turns fit on. A scale
        // turns fit off only when no fit value is given.
        if (nFitWidth != -2 || nFitHeight != -2)
            sheet.FitToPage = ps.FitWidth != 0 || ps.FitHeight != 0;
        else if (nScale != -2)
            sheet.FitToPage = false;
        if (nPSize != -2)
            ps.PaperSize = (short)nPSize;
        // One value sets both directions; XP_GetPageMode2 reports the horizontal one.
        if (nRes != -2)
            ps.HResolution = ps.VResolution = (short)nRes;
        if (nPStart != -2)
        {
            // -1 turns the page number off and leaves the stored PageStart untouched.
            ps.UsePage = nPStart != -1;
            if (nPStart != -1)
                ps.PageStart = (short)nPStart;
        }
        return 0;
    }

    internal unsafe static int XP_GetPageMode2(ulong dwID, int SheetNo, int* Orientation, int* nScale, int* nFitWidth, int* nFitHeight, int* nPSize, int* nRes, int* nPStart, int* nFit)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // An automatic start is reported as 1, the same as a set start of 1.
        IPrintSetup ps = sheet.PrintSetup;
        *Orientation = ps.Landscape ? 2 : 1;
        *nScale = ps.Scale;
        *nFitWidth = ps.FitWidth;
        *nFitHeight = ps.FitHeight;
        *nPSize = ps.PaperSize;
        *nRes = ps.HResolution;
        *nPStart = ps.UsePage ? ps.PageStart : 1;
        *nFit = sheet.FitToPage ? 1 : 0;
        return 0;
    }

    internal unsafe static int XP_SetSheetMode(ulong dwID, int SheetNo, int GridLine, int BlackWhite, int Draft, int HeadNo, int Comment, int Order)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        IPrintSetup ps = sheet.PrintSetup;
        if (GridLine == 0 || GridLine == 1)
            sheet.IsPrintGridlines = GridLine == 1;
        if (BlackWhite == 0 || BlackWhite == 1)
            ps.NoColor = BlackWhite == 1;
        if (Draft == 0 || Draft == 1)
            ps.Draft = Draft == 1;
        if (HeadNo == 0 || HeadNo == 1)
            sheet.IsPrintRowAndColumnHeadings = HeadNo == 1;
        if (Comment >= 0 && Comment <= 2)
            SetComments(sheet, Comment);
        if (Order == 0 || Order == 1)
            ps.LeftToRight = Order == 1;
        return 0;
    }

    internal unsafe static int XP_GetSheetMode(ulong dwID, int SheetNo, int* GridLine, int* BlackWhite, int* Draft, int* HeadNo, int* Comment, int* Order, int* Center)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // Center combines bit 1 (horizontal) and bit 2 (vertical), so both give 3.
        IPrintSetup ps = sheet.PrintSetup;
        *GridLine = sheet.IsPrintGridlines ? 1 : 0;
        *BlackWhite = ps.NoColor ? 1 : 0;
        *Draft = ps.Draft ? 1 : 0;
        *HeadNo = sheet.IsPrintRowAndColumnHeadings ? 1 : 0;
        *Comment = GetComments(sheet);
        *Order = ps.LeftToRight ? 1 : 0;
        *Center = (sheet.HorizontallyCenter ? 1 : 0) | (sheet.VerticallyCenter ? 2 : 0);
        return 0;
    }

    internal unsafe static int XP_PrintCenter(ulong dwID, int SheetNo, short Center)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        // With Center -2 nothing changes and ret, which is 0 here, is returned.
        if (ret != 0 || Center == -2)
            return ret;
        // Only bits 1 and 2 are read, and 0 clears both.
        sheet.HorizontallyCenter = (Center & 1) != 0;
        sheet.VerticallyCenter = (Center & 2) != 0;
        return 0;
    }

    /// <summary>Sets (SetFlg 1) or clears (0) a row break before row y (Mode 0) or a column break before column x (Mode 1).</summary>
    internal unsafe static int XP_Break(ulong dwID, int SheetNo, int Mode, int x, int y, int SetFlg)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        if ((Mode != 0 && Mode != 1) || (SetFlg != 0 && SetFlg != 1))
            return Err(xlErrorNo.errParam);
        bool col = Mode == 1;
        int pos = col ? x : y;
        // Position 0 cannot start a new page, so it is refused. CheckPos gets 0 for the other
        // coordinate, so only the break's own row or column is checked.
        if (pos < 1 || CheckPos(book, col ? x : 0, col ? 0 : y) != 0)
            return Err(xlErrorNo.errLocate);
        // NPOI is given pos - 1. The existence test keeps a repeated set from adding a duplicate
        // and a clear from removing an absent break.
        bool exists = Array.IndexOf(col ? sheet.ColumnBreaks : sheet.RowBreaks, pos - 1) >= 0;
        if (SetFlg == 1 && !exists)
        {
            if (col)
                sheet.SetColumnBreak(pos - 1);
            else
                sheet.SetRowBreak(pos - 1);
        }
        else if (SetFlg == 0 && exists)
        {
            if (col)
                sheet.RemoveColumnBreak(pos - 1);
            else
                sheet.RemoveRowBreak(pos - 1);
            // Only removal leaves the .xlsx counts stale, so the fix runs only after removing.
            FixBreakLists(sheet);
        }
        return 0;
    }

    internal unsafe static int XP_ResetAllPageBreaks(ulong dwID, int SheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        foreach (int r in sheet.RowBreaks)
            sheet.RemoveRowBreak(r);
        foreach (int c in sheet.ColumnBreaks)
            sheet.RemoveColumnBreak(c);
        // Drops the now empty break lists.
        FixBreakLists(sheet);
        return 0;
    }

    /// <summary>Numbers of vertical (column) and horizontal (row) breaks.</summary>
    internal unsafe static int XP_GetBreakCnt(ulong dwID, int SheetNo, int* VCnt, int* HCnt)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        *VCnt = sheet.ColumnBreaks.Length;
        *HCnt = sheet.RowBreaks.Length;
        return 0;
    }

    internal unsafe static int XP_GetVBreak(ulong dwID, int SheetNo, int* VBreak, int VCnt)
    {
        return CopyBreaks(dwID, SheetNo, true, VBreak, VCnt);
    }

    internal unsafe static int XP_GetHBreak(ulong dwID, int SheetNo, int* HBreak, int HCnt)
    {
        return CopyBreaks(dwID, SheetNo, false, HBreak, HCnt);
    }

    /// <summary>The full header and footer strings (&amp;L, &amp;C, &amp;R sections) into caller buffers of 1024 chars.</summary>
    internal unsafe static int XP_GetHeadFootW(ulong dwID, int SheetNo, char* szHeader, char* szFooter)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // Empty sections are omitted: a center of "Page" alone gives "&CPage".
        CopyStr(HeadFootText(sheet.Header), szHeader, 1024);
        CopyStr(HeadFootText(sheet.Footer), szFooter, 1024);
        return 0;
    }

    private static string HeadFootText(IHeaderFooter hf)
    {
        string s = "";
        if (!string.IsNullOrEmpty(hf.Left))
            s += "&L" + hf.Left;
        if (!string.IsNullOrEmpty(hf.Center))
            s += "&C" + hf.Center;
        if (!string.IsNullOrEmpty(hf.Right))
            s += "&R" + hf.Right;
        return s;
    }

    /// <summary>Sets the three sections of the header (nMode 0) or footer (1).</summary>
    internal unsafe static int XP_PutHeadFooterW(ulong dwID, int SheetNo, char* Left, char* Center, char* Right, int nMode)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        if (nMode != 0 && nMode != 1)
            return Err(xlErrorNo.errParam);
        IHeaderFooter hf = nMode == 0 ? (IHeaderFooter)sheet.Header : sheet.Footer;
        // A null section becomes empty, so each call replaces all three sections.
        hf.Left = Str(Left) ?? "";
        hf.Center = Str(Center) ?? "";
        hf.Right = Str(Right) ?? "";
        return 0;
    }

    /// <summary>Free paper size Len x Width in 0.1 mm; the printer name cannot be kept.</summary>
    internal unsafe static int XP_SetPaperSize(ulong dwID, int SheetNo, ushort Len, ushort Width, sbyte* lpszPaperName, sbyte* lpszPrinterName)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        if (Len == 0 || Width == 0)
            return Err(xlErrorNo.errParam);
        short kind = PAPER_USER, w, l;
        // The first code from 1 to 46 whose table size is within 2 (0.2 mm) of both values is
        // used. Length is matched only with length and width with width, so the same size given
        // turned does not match. Without a match the code stays 256.
        for (short k = 1; k <= 46 && kind == PAPER_USER; k++)
        {
            GetPaperDimensions(null, k, &w, &l);
            if (Math.Abs(w - Width) <= 2 && Math.Abs(l - Len) <= 2)
                kind = k;
        }
        sheet.PrintSetup.PaperSize = kind;
        // The size and name are kept even when a code matched, so the exact values given are
        // reported back.
        book.FreePapers[sheet] = new FreePaper { Kind = kind, Len = Len, Wid = Width, Name = Str(lpszPaperName) ?? "" };
        return 0;
    }

    /// <summary>Paper length and width (0.1 mm) and name (64 bytes, ASCII) of the sheet's paper; quality = print resolution.</summary>
    internal unsafe static int XP_GetPaperSize(ulong dwID, int SheetNo, ushort* PaperLen, ushort* PaperWid, sbyte* lpszPaperName, ushort* PaperQuality)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        IPrintSetup ps = sheet.PrintSetup;
        FreePaper fp;
        if (book.FreePapers.TryGetValue(sheet, out fp) && fp.Kind == ps.PaperSize)
        {
            *PaperLen = fp.Len;
            *PaperWid = fp.Wid;
            CopyAnsi(fp.Name, lpszPaperName, 64);
        }
        else
        {
            short w, l;
            GetPaperDimensions(null, ps.PaperSize, &w, &l);
            *PaperLen = (ushort)l;
            *PaperWid = (ushort)w;
            // PaperKind's values follow the DMPAPER codes, so the member name serves as the paper
            // name. A code without a member gives an empty name.
            CopyAnsi(Enum.GetName(typeof(PaperKind), (int)ps.PaperSize), lpszPaperName, 64);
        }
        *PaperQuality = (ushort)ps.HResolution;
        return 0;
    }

    /// <summary>Width of columns sx..ex in 1/100 character (at most 255 characters).</summary>
    internal unsafe static int XP_SetColWidthEx(ulong dwID, int SheetNo, int sx, int ex, int wid)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // The range is inclusive and both ends are checked. sx > ex is refused, not swapped.
        if (sx > ex || CheckPos(book, sx, 0) != 0 || CheckPos(book, ex, 0) != 0)
            return Err(xlErrorNo.errLocate);
        if (wid < 0 || wid > 25500)
            return Err(xlErrorNo.errParam);
        // NPOI widths are in 1/256 character: 1000 (10 characters) becomes 2560, and the maximum
        // 25500 becomes 65280.
        for (int x = sx; x <= ex; x++)
            sheet.SetColumnWidth(x, Math.Round(wid * 2.56));
        return 0;
    }

    internal unsafe static int XP_GetColWidth(ulong dwID, int sno, int col)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, sno, out book, out sheet);
        if (ret != 0)
            return ret;
        if (CheckPos(book, col, 0) != 0)
            return Err(xlErrorNo.errLocate);
        // This is the inverse of XP_SetColWidthEx: 2560 gives 1000.
        return (int)Math.Round(sheet.GetColumnWidth(col) / 2.56);
    }

    /// <summary>Height of row y in points (0 to 409.5).</summary>
    internal unsafe static int XP_SetRowHeight(ulong dwID, int SheetNo, int y, double PointHigt)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        if (CheckPos(book, 0, y) != 0)
            return Err(xlErrorNo.errLocate);
        // 409.5 points is the largest height accepted, and 0 is allowed. A missing row is created
        // so that the height can be stored.
        if (PointHigt < 0 || PointHigt > 409.5)
            return Err(xlErrorNo.errParam);
        (sheet.GetRow(y) ?? sheet.CreateRow(y)).HeightInPoints = (float)PointHigt;
        return 0;
    }

    /// <summary>Height of row in points; the sheet's default height when the row does not exist.</summary>
    internal unsafe static double XP_GetRowHeight(ulong dwID, int sno, int row)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, sno, out book, out sheet);
        if (ret != 0)
            return ret;
        if (CheckPos(book, 0, row) != 0)
            return Err(xlErrorNo.errLocate);
        IRow r = sheet.GetRow(row);
        // A row that was never created reports the sheet's default height, not an error.
        return r == null ? sheet.DefaultRowHeightInPoints : r.HeightInPoints;
    }
}
