// The engine's style functions: XF numbers (cell styles), fonts, number formats, borders and the palette.
// A CELLATTR_t is read from a style, merged with the caller's fields that are not -1, and the result is found among the
// book's cell styles or added once (a new style is a copy of the cell's style with the changed attributes set).
// Settled here:
// - fMCell: 1 merges the range in SetCellAttrRangeInternal (when it spans more than one cell; an identical merged region is
//   kept, an overlapping one is errParam); 0 and -1 leave merges alone; a style reads fMCell 0.
// - alcO and alcO97 are one NPOI rotation: alcO97 wins when both are given; alcO 1 = 255, 2 = 90, 3 = 180 (90 degrees cw).
// - A CELLATTR_t font number that does not exist is errAttr, as is an XF number that does not exist (or, in .xls, is a
//   style XF); XP_GetFontW/XP_GetFmtW of a number that does not exist are errParam.
// - A diagonal needs both sgDiag and sDiag; with either 0 it is none (.xlsx then keeps no diagonal colour and reads 8).
//   .xls reads fPatBG 64 when it is 65 or fPatFG is 64 (NPOI HSSF ties them).
// - XP_GetAttrCnt counts one past the highest number in use, so 0..count-1 covers every XF, format and font number:
//   .xlsx XFs at least 16 (XF 15 is style 0); .xls fonts skip number 4. Numbers in the gaps answer errAttr / errParam.
// - XP_GetFmtW: NPOI's "reserved-0x.." built-in placeholders and unused numbers are errParam.
// - Font colour 64 = automatic (.xls stores it as 0x7FFF). The border drawers set the line colour to automatic (64).
// - XP_GetAttrNo: Kei/Keip bytes of 255 keep the default XF's value; alc is alcH; -1 keeps the default.
// - XP_SetDefFontW: an empty name or a point <= 0 leaves that part of font 0 unchanged.
using System;
using System.Collections.Generic;
using System.Text;
using ExcelCreator;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

unsafe internal partial class Module1
{
    internal partial class XlsBook
    {
        /// <summary>Cell styles by their CELLATTR_t key (AttrKey) → XF number; styles 0..AttrSeen-1 are in it.</summary>
        public Dictionary<string, int> AttrXfs = new Dictionary<string, int>();
        /// <summary>
        /// AttrSeen is the number of cell styles already scanned into AttrXfs. The next scan
        /// resumes here rather than at 0.
        /// </summary>
        public int AttrSeen;
    }

    /// <summary>
    /// CELLATTR_t is handled as 26 consecutive shorts in AttrMerge, AttrKey, XM_InitAttr and
    /// XP_GetAttrDetails. The struct's field order must match.
    /// </summary>
    private const int ATTR_FIELDS = 26;

    /// <summary>Underline codes 0..4 as NPOI values.</summary>
    private static readonly FontUnderlineType[] s_Underlines =
    {
        FontUnderlineType.None, FontUnderlineType.Single, FontUnderlineType.Double, FontUnderlineType.SingleAccounting, FontUnderlineType.DoubleAccounting
    };

    /// <summary>alcH code ↔ NPOI HorizontalAlignment (4 fill and 5 justify are swapped; the map is its own inverse).</summary>
    private static int AttrHAlign(int v)
    {
        // Used in both directions: 4 becomes 5 and 5 becomes 4, and every other code stays as it
        // is.
        return v == 4 ? 5 : v == 5 ? 4 : v;
    }

    /// <summary>alcO of a rotation code (0..180, 255 vertical).</summary>
    private static short AttrOrient(int rot)
    {
        // Only 255, 90 and 180 have an alcO code; every other rotation reads 0.
        return (short)(rot == 255 ? 1 : rot == 90 ? 2 : rot == 180 ? 3 : 0);
    }

    /// <summary>The attributes of a style (fMCell 0).</summary>
    private static CELLATTR_t AttrRead(ICellStyle st)
    {
        CELLATTR_t a = new CELLATTR_t();
        int rot = st.Rotation;
        // A negative NPOI rotation maps to 91..180. For example, -45 becomes 135 and -90 becomes
        // 180.
        a.alcO97 = (short)(rot < 0 ? 90 - rot : rot);
        a.alcO = AttrOrient(a.alcO97);
        a.FntNo = st.FontIndex;
        a.FmtNo = st.DataFormat;
        a.alcH = (short)AttrHAlign((int)st.Alignment);
        a.alcK = (short)(st.WrapText ? 1 : 0);
        // VerticalAlignment.None reads as Bottom, so a style without a vertical alignment keys
        // like a bottom-aligned one.
        a.alcV = (short)(st.VerticalAlignment == VerticalAlignment.None ? VerticalAlignment.Bottom : st.VerticalAlignment);
        a.sTop = (short)st.BorderTop;
        a.sBtm = (short)st.BorderBottom;
        a.sLft = (short)st.BorderLeft;
        a.sRit = (short)st.BorderRight;
        a.pTop = st.TopBorderColor;
        a.pBtm = st.BottomBorderColor;
        a.pLft = st.LeftBorderColor;
        a.pRit = st.RightBorderColor;
        a.fPat = (short)st.FillPattern;
        a.fPatFG = st.FillForegroundColor;
        a.fPatBG = st.FillBackgroundColor;
        a.fSFit = (short)(st.ShrinkToFit ? 1 : 0);
        a.sgDiag = (short)st.BorderDiagonal;
        a.sDiag = (short)st.BorderDiagonalLineStyle;
        a.pDiag = st.BorderDiagonalColor;
        a.sIdnt = st.Indention;
        a.Locked = (short)(st.IsLocked ? 1 : 0);
        a.Hidden = (short)(st.IsHidden ? 1 : 0);
        return a;
    }

    /// <summary>
    /// An opened .xlsx book's styles as Excel shows them, where other programs (openpyxl) write less than Excel: a fill without a
    /// pattern type is none, and a cell XF's border record applies without applyBorder (NPOI reads and changes it only with that flag).
    /// </summary>
    private static void AttrOpen(XlsBook book)
    {
        NPOI.XSSF.Model.StylesTable styles = book.Book is XSSFWorkbook ? ((XSSFWorkbook)book.Book).GetStylesSource() : null;
        for (int i = 0; styles != null && i < styles.GetFills().Count; i++)
        {
            CT_PatternFill p = styles.GetFillAt(i).GetCTFill().GetPatternFill();
            // A fill with no pattern type is given "none" explicitly.
            if (p != null && p.patternType == null)
                p.patternType = ST_PatternType.none;
        }
        for (int i = 0; styles != null && i < styles.NumCellStyles; i++)
        {
            CT_Xf xf = styles.GetStyleAt(i).GetCoreXf();
            // Every cell XF with a border record is marked applyBorder so NPOI reads and changes
            // that border.
            if (xf.borderId != 0)
                xf.applyBorder = true;
        }
    }

    /// <summary>Sets on st the attributes of a that differ from o (o = st's attributes now).</summary>
    private static void AttrWrite(XlsBook book, ICellStyle st, CELLATTR_t* a, CELLATTR_t* o)
    {
        // Only the attributes that differ are written, so the rest stays as cloned from the basis.
        // FntNo has already been checked in AttrXf.
        if (a->FntNo != o->FntNo)
            st.SetFont(book.Book.GetFontAt(a->FntNo));
        if (a->FmtNo != o->FmtNo)
            st.DataFormat = a->FmtNo;
        if (a->alcH != o->alcH)
            st.Alignment = (HorizontalAlignment)AttrHAlign(a->alcH);
        if (a->alcK != o->alcK)
            st.WrapText = a->alcK != 0;
        if (a->alcV != o->alcV)
            st.VerticalAlignment = (VerticalAlignment)a->alcV;
        if (a->alcO97 != o->alcO97)
            st.Rotation = a->alcO97;
        if (a->sTop != o->sTop)
            st.BorderTop = (BorderStyle)a->sTop;
        if (a->sBtm != o->sBtm)
            st.BorderBottom = (BorderStyle)a->sBtm;
        if (a->sLft != o->sLft)
            st.BorderLeft = (BorderStyle)a->sLft;
        if (a->sRit != o->sRit)
            st.BorderRight = (BorderStyle)a->sRit;
        if (a->pTop != o->pTop)
            st.TopBorderColor = a->pTop;
        if (a->pBtm != o->pBtm)
            st.BottomBorderColor = a->pBtm;
        if (a->pLft != o->pLft)
            st.LeftBorderColor = a->pLft;
        if (a->pRit != o->pRit)
            st.RightBorderColor = a->pRit;
        if (a->fPat != o->fPat)
            st.FillPattern = (FillPattern)a->fPat;
        if (a->fPatFG != o->fPatFG)
            st.FillForegroundColor = a->fPatFG;
        if (a->fPatBG != o->fPatBG)
            st.FillBackgroundColor = a->fPatBG;
        if (a->fSFit != o->fSFit)
            st.ShrinkToFit = a->fSFit != 0;
        if (a->sgDiag != o->sgDiag || a->sDiag != o->sDiag || a->pDiag != o->pDiag)
        {
            // XSSF takes the diagonal kind only once the diagonal has a line (style and colour first); kind None clears the line.
            if (a->sgDiag == 0)
                st.BorderDiagonal = BorderDiagonal.None;
            st.BorderDiagonalLineStyle = (BorderStyle)a->sDiag;
            st.BorderDiagonalColor = a->pDiag;
            st.BorderDiagonal = (BorderDiagonal)a->sgDiag;
        }
        if (a->sIdnt != o->sIdnt)
            st.Indention = a->sIdnt;
        if (a->Locked != o->Locked || a->Hidden != o->Hidden)
        {
            // XSSF: the first of the two creates the protection element with the other one off.
            st.IsLocked = a->Locked != 0;
            st.IsHidden = a->Hidden != 0;
        }
    }

    /// <summary>a with the fields of req that are not -1; alcO and alcO97 made one rotation.</summary>
    private static CELLATTR_t AttrMerge(XlsBook book, CELLATTR_t a, CELLATTR_t* req)
    {
        // Every field of req other than -1 overwrites a, copied field by field as shorts.
        short* d = (short*)&a, r = (short*)req;
        for (int i = 0; i < ATTR_FIELDS; i++)
        {
            if (r[i] != -1)
                d[i] = r[i];
        }
        // alcO is used only when alcO97 is -1: 1 becomes 255, 2 becomes 90, 3 becomes 180, and
        // anything else becomes 0.
        if (req->alcO97 == -1 && req->alcO != -1)
            a.alcO97 = (short)(req->alcO == 1 ? 255 : req->alcO == 2 ? 90 : req->alcO == 3 ? 180 : 0);
        // alcO is always recomputed from alcO97, so the two fields agree. For example, an alcO97
        // of 45 gives an alcO of 0.
        a.alcO = AttrOrient(a.alcO97);
        // fMCell is zeroed because AttrRead reads 0. A merge request therefore does not change the
        // key.
        a.fMCell = 0;
        // The forms NPOI reads back: a diagonal needs a kind and a line (XSSF keeps no colour without one and reads black);
        // .xls reads the background colour as 64 when it is 65 or the foreground is automatic.
        if (a.sgDiag == 0 || a.sDiag == 0)
        {
            // This puts the diagonal into its read-back form, so a key built here matches the key
            // of the style once written.
            a.sgDiag = a.sDiag = 0;
            if (book.Version >= 2007)
                a.pDiag = 8;
        }
        if (book.Version < 2007 && (a.fPatBG == 65 || a.fPatFG == 64))
            a.fPatBG = 64;
        return a;
    }

    /// <summary>
    /// The key is every field joined by ','. Two attribute sets have the same key only when all 26
    /// fields are equal.
    /// </summary>
    private static string AttrKey(CELLATTR_t* a)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < ATTR_FIELDS; i++)
            sb.Append(((short*)a)[i]).Append(',');
        return sb.ToString();
    }

    /// <summary>Style index idx is a cell XF (in .xls, not a style XF).</summary>
    private static bool AttrIsCellXf(XlsBook book, int idx)
    {
        HSSFWorkbook h = book.Book as HSSFWorkbook;
        // Every .xlsx XF counts as a cell XF; in .xls, only XFs of type XF_CELL do.
        return h == null || h.Workbook.GetExFormatAt(idx).XFType == ExtendedFormatRecord.XF_CELL;
    }

    /// <summary>The cell style of XF number xfno, or null.</summary>
    private static ICellStyle AttrCellStyle(XlsBook book, int xfno)
    {
        ICellStyle st = GetStyle(book, xfno);
        return st != null && AttrIsCellXf(book, st.Index) ? st : null;
    }

    /// <summary>
    /// The XF number of basis's attributes merged with req: basis itself, an equal cell style, or a new one.
    /// </summary>
    private static int AttrXf(XlsBook book, ICellStyle basis, CELLATTR_t* req)
    {
        CELLATTR_t have = AttrRead(basis), want = AttrMerge(book, have, req);
        string key = AttrKey(&want);
        // When nothing changes, the basis's own XF is returned and no style is created.
        if (key == AttrKey(&have))
            return XfNo(book, basis);
        // Only styles added since the last call are scanned. When several styles share a key, the
        // first one scanned keeps the entry.
        for (; book.AttrSeen < book.Book.NumCellStyles; book.AttrSeen++)
        {
            if (!AttrIsCellXf(book, book.AttrSeen))
                continue;
            ICellStyle st = book.Book.GetCellStyleAt(book.AttrSeen);
            CELLATTR_t a = AttrRead(st);
            string k = AttrKey(&a);
            if (!book.AttrXfs.ContainsKey(k))
                book.AttrXfs[k] = XfNo(book, st);
        }
        int xf;
        ICellStyle found;
        // A cached XF is read back and compared. If the style no longer has that key, a new style
        // is made below and replaces the entry.
        if (book.AttrXfs.TryGetValue(key, out xf) && (found = GetStyle(book, xf)) != null)
        {
            CELLATTR_t a = AttrRead(found);
            if (AttrKey(&a) == key)
                return xf;
        }
        // The font is checked only when it changes, so an error creates no style.
        if (want.FntNo != have.FntNo && AttrFont(book, want.FntNo) == null)
            return Err(xlErrorNo.errAttr);
        // The new style starts as a copy of the basis, and AttrWrite sets only the fields that
        // differ from it.
        ICellStyle ns = book.Book.CreateCellStyle();
        ns.CloneStyleFrom(basis);
        AttrWrite(book, ns, &want, &have);
        return book.AttrXfs[key] = XfNo(book, ns);
    }

    /// <summary>The style that shows at x, y: the cell's, else the row's, else the column's, else the default XF.</summary>
    private static ICellStyle AttrStyleAt(XlsBook book, ISheet sheet, int x, int y)
    {
        ICell cell = FindCell(sheet, x, y);
        if (cell != null)
            return cell.CellStyle;
        IRow row = sheet.GetRow(y);
        // A row style counts only when the row is formatted. The fallback order is cell, row,
        // column, then XF 15.
        return (row != null && row.IsFormatted ? row.RowStyle : null) ?? sheet.GetColumnStyle(x) ?? GetStyle(book, 15);
    }

    /// <summary>Merges req into the style of cell x, y (the cell is created when missing).</summary>
    private static int AttrApply(XlsBook book, ISheet sheet, int x, int y, CELLATTR_t* req)
    {
        int xf = AttrXf(book, AttrStyleAt(book, sheet, x, y), req);
        // A negative value is an error code from AttrXf, and the cell is left untouched.
        if (xf < 0)
            return xf;
        MakeCell(sheet, x, y).CellStyle = GetStyle(book, xf);
        return 0;
    }

    /// <summary>The book, the sheet and the checked range sx, sy..ex, ey.</summary>
    private static int AttrRange(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, out XlsBook book, out ISheet sheet)
    {
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret == 0)
            ret = CheckPos(book, sx, sy);
        // Both corners are checked with CheckPos; the first failure is returned.
        return ret != 0 ? ret : CheckPos(book, ex, ey);
    }

    /// <summary>Number of font numbers (.xls has no font 4: its numbers run 0..3, 5..NumberOfFonts).</summary>
    private static int AttrFontCount(XlsBook book)
    {
        int n = book.Book.NumberOfFonts;
        // In .xls, with more than 4 fonts, the count is one past the last number. For example, 6
        // fonts give numbers 0..3, 5 and 6, so the count is 7.
        return book.Version >= 2007 || n <= 4 ? n : n + 1;
    }

    /// <summary>Font number no, or null.</summary>
    private static IFont AttrFont(XlsBook book, int no)
    {
        // In .xls, number 4 gives null, so a caller sees it as a font that does not exist.
        bool ok = no >= 0 && no < AttrFontCount(book) && (book.Version >= 2007 || no != 4);
        return ok ? book.Book.GetFontAt((short)no) : null;
    }

    /// <summary>A font's colour as a palette index (64 = automatic).</summary>
    private static int AttrFontColor(IFont f)
    {
        // 0x7FFF reads as 64; other colours are returned as stored.
        return f.Color == 0x7FFF ? 64 : f.Color;
    }

    /// <summary>Copies a font's name, point, colour, style bits and underline code to the caller.</summary>
    private static void AttrGetFont(IFont f, char* name, int size, double* point, int* col, int* styl, int* uls)
    {
        // An underline type not in s_Underlines reads as code 0.
        CopyStr(f.FontName, name, size);
        *point = f.FontHeightInPoints;
        *col = AttrFontColor(f);
        *styl = (f.IsBold ? 1 : 0) | (f.IsItalic ? 2 : 0) | (f.IsStrikeout ? 4 : 0);
        *uls = Math.Max(0, Array.IndexOf(s_Underlines, f.Underline));
    }

    /// <summary>One past the highest format number in use (at least the built-in formats).</summary>
    private static int AttrFmtCount(XlsBook book)
    {
        // The count starts at the number of built-in formats. A custom format raises it to one
        // past its number.
        int n = BuiltinFormats.GetAll().Length;
        HSSFWorkbook h = book.Book as HSSFWorkbook;
        if (h != null)
        {
            foreach (FormatRecord r in h.Workbook.Formats)
                n = Math.Max(n, r.IndexCode + 1);
        }
        else
        {
            foreach (short id in ((XSSFWorkbook)book.Book).GetStylesSource().GetNumberFormats().Keys)
                n = Math.Max(n, id + 1);
        }
        return n;
    }

    internal static int XM_InitAttr(CELLATTR_t* pCell)
    {
        // -1 in every field means "keep the value", so a fresh request changes nothing.
        for (int i = 0; i < ATTR_FIELDS; i++)
            ((short*)pCell)[i] = -1;
        return 0;
    }

    internal static int SetCellAttrInternal(ulong dwID, int SheetNo, int x, int y, CELLATTR_t* pCell, int flag)
    {
        XlsBook book;
        ISheet sheet;
        int ret = AttrRange(dwID, SheetNo, x, y, x, y, out book, out sheet);
        return ret != 0 ? ret : AttrApply(book, sheet, x, y, pCell);
    }

    internal static int SetCellAttrRangeInternal(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, CELLATTR_t* pCell, int flag)
    {
        XlsBook book;
        ISheet sheet;
        int ret = AttrRange(dwID, SheetNo, sx, sy, ex, ey, out book, out sheet);
        // The loop stops at the first error. Cells already styled keep their new style.
        for (int y = sy; ret == 0 && y <= ey; y++)
        {
            for (int x = sx; ret == 0 && x <= ex; x++)
                ret = AttrApply(book, sheet, x, y, pCell);
        }
        // A merge needs fMCell 1 and more than one cell. Any earlier error returns before the
        // merge.
        if (ret != 0 || pCell->fMCell != 1 || (sx == ex && sy == ey))
            return ret;
        CellRangeAddress range = new CellRangeAddress(sy, ey, sx, ex);
        foreach (CellRangeAddress m in sheet.MergedRegions)
        {
            // An identical region is matched by its A1 text and left as it is, which returns
            // success.
            if (m.FormatAsString() == range.FormatAsString())
                return 0;
        }
        try
        {
            // NPOI throws InvalidOperationException for a region that overlaps an existing merge,
            // and that is reported as errParam.
            sheet.AddMergedRegion(range);
            return 0;
        }
        catch (InvalidOperationException)
        {
            return Err(xlErrorNo.errParam);
        }
    }

    internal static int XP_SetAttrExt(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int xfno)
    {
        XlsBook book;
        ISheet sheet;
        int ret = AttrRange(dwID, SheetNo, sx, sy, ex, ey, out book, out sheet);
        if (ret != 0)
            return ret;
        // An XF that does not exist, or an .xls style XF, is errAttr before any cell changes.
        ICellStyle st = AttrCellStyle(book, xfno);
        if (st == null)
            return Err(xlErrorNo.errAttr);
        for (int y = sy; y <= ey; y++)
        {
            for (int x = sx; x <= ex; x++)
                MakeCell(sheet, x, y).CellStyle = st;
        }
        return 0;
    }

    /// <summary>
    /// Border lines of a range with style LStyl and automatic colour: which = 0 outline, 1 lattice, 2 bottom, 3 top, 4 left, 5 right.
    /// </summary>
    private static int AttrLines(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl, int which)
    {
        XlsBook book;
        ISheet sheet;
        int ret = AttrRange(dwID, SheetNo, sx, sy, ex, ey, out book, out sheet);
        bool all = which == 1, box = which == 0;
        for (int y = sy; ret == 0 && y <= ey; y++)
        {
            for (int x = sx; ret == 0 && x <= ex; x++)
            {
                // A lattice sets all four sides of every cell; an outline sets only the sides on
                // the range's edge. In a 3 by 3 box, the centre cell gets no side and is skipped.
                bool top = all || (y == sy && (box || which == 3)), btm = all || (y == ey && (box || which == 2));
                bool lft = all || (x == sx && (box || which == 4)), rit = all || (x == ex && (box || which == 5));
                if (!(top || btm || lft || rit))
                    continue;
                CELLATTR_t req;
                XM_InitAttr(&req);
                if (top)
                {
                    req.sTop = (short)LStyl;
                    // Colour 64 is automatic, as in every border drawer.
                    req.pTop = 64;
                }
                if (btm)
                {
                    req.sBtm = (short)LStyl;
                    req.pBtm = 64;
                }
                if (lft)
                {
                    req.sLft = (short)LStyl;
                    req.pLft = 64;
                }
                if (rit)
                {
                    req.sRit = (short)LStyl;
                    req.pRit = 64;
                }
                ret = AttrApply(book, sheet, x, y, &req);
            }
        }
        return ret;
    }

    internal static int XP_BoxLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return AttrLines(dwID, SheetNo, sx, sy, ex, ey, LStyl, 0);
    }

    internal static int XP_LtcLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return AttrLines(dwID, SheetNo, sx, sy, ex, ey, LStyl, 1);
    }

    internal static int XP_UnderLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return AttrLines(dwID, SheetNo, sx, sy, ex, ey, LStyl, 2);
    }

    internal static int XP_OverLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return AttrLines(dwID, SheetNo, sx, sy, ex, ey, LStyl, 3);
    }

    internal static int XP_LeftLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return AttrLines(dwID, SheetNo, sx, sy, ex, ey, LStyl, 4);
    }

    internal static int XP_RightLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return AttrLines(dwID, SheetNo, sx, sy, ex, ey, LStyl, 5);
    }

    /// <summary>Diagonal line of cell x, y: Diag = sgDiag kind (1 down, 2 up, 3 both), automatic colour.</summary>
    internal static int XP_DiagLine(ulong dwID, int SheetNo, int x, int y, int LStyl, int Diag)
    {
        CELLATTR_t req;
        XM_InitAttr(&req);
        req.sgDiag = (short)Diag;
        req.sDiag = (short)LStyl;
        req.pDiag = 64;
        return SetCellAttrInternal(dwID, SheetNo, x, y, &req, 1);
    }

    /// <summary>XF number of the default XF with packed borders (Kei), border colours (Keip), alcH, font and format.</summary>
    internal static int XP_GetAttrNo(ulong dwID, int Kei, int Keip, int alc, int FntNo, int FmtNo)
    {
        CELLATTR_t req;
        XM_InitAttr(&req);
        for (int i = 0; i < 4; i++)
        {
            // Byte 3 (the highest) of Kei and Keip goes to the field at sTop and each lower byte
            // to the next field. For example, Kei 0x01FFFFFF sets only that first border to 1.
            int k = (Kei >> (24 - 8 * i)) & 255, kp = (Keip >> (24 - 8 * i)) & 255;
            (&req.sTop)[i] = (short)(k == 255 ? -1 : k);
            (&req.pTop)[i] = (short)(kp == 255 ? -1 : kp);
        }
        req.alcH = (short)alc;
        req.FntNo = (short)FntNo;
        req.FmtNo = (short)FmtNo;
        return XP_GetAttrNo2(dwID, &req);
    }

    /// <summary>XF number of the default XF merged with pCell (found or added; no cell changes).</summary>
    internal static int XP_GetAttrNo2(ulong dwID, CELLATTR_t* pCell)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        // The basis is XF 15. The XF is found or added without touching a cell.
        return ret != 0 ? ret : AttrXf(book, GetStyle(book, 15), pCell);
    }

    internal static int XP_GetAttr(ulong dwID, int xfno, CELLATTR_t* pCell)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        ICellStyle st = GetStyle(book, xfno);
        if (st == null)
            return Err(xlErrorNo.errAttr);
        *pCell = AttrRead(st);
        return 0;
    }

    /// <summary>Field attr (0..25, CELLATTR_t order) of XF xfno.</summary>
    internal static int XP_GetAttrDetails(ulong dwID, int xfno, int attr, int* val)
    {
        if (attr < 0 || attr >= ATTR_FIELDS)
            return Err(xlErrorNo.errParam);
        CELLATTR_t a;
        int ret = XP_GetAttr(dwID, xfno, &a);
        if (ret == 0)
            *val = ((short*)&a)[attr];
        return ret;
    }

    internal static int XP_GetAttrCnt(ulong dwID, int* xfCnt, int* FmtCnt, int* FontCnt)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        // In .xlsx the count is at least 16, so XF 15 is always inside 0..count-1.
        int n = book.Book.NumCellStyles;
        *xfCnt = book.Version >= 2007 ? Math.Max(n, 16) : n;
        *FmtCnt = AttrFmtCount(book);
        *FontCnt = AttrFontCount(book);
        return 0;
    }

    /// <summary>Font number of name, point, colour, style bits and underline code; added when the book has none equal.</summary>
    internal static int XP_FontNoW(ulong dwID, char* szFontName, double Point, int col, int styl, int UnderLine)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        string name = Str(szFontName);
        if (string.IsNullOrEmpty(name) || Point <= 0 || UnderLine < 0 || UnderLine >= s_Underlines.Length)
            return Err(xlErrorNo.errParam);
        // Sizes are compared in twips (1/20 point) after rounding. For example, 10.5 points is 210
        // twips.
        double twips = Math.Round(Point * 20);
        bool bold = (styl & 1) != 0, italic = (styl & 2) != 0, strike = (styl & 4) != 0;
        for (int i = 0; i < AttrFontCount(book); i++)
        {
            IFont f = AttrFont(book, i);
            // Superscript and subscript fonts are never matched, so a new plain font is created
            // instead.
            if (f != null && f.FontName == name && Math.Round(f.FontHeightInPoints * 20) == twips && AttrFontColor(f) == col && f.IsBold == bold
                && f.IsItalic == italic && f.IsStrikeout == strike && f.Underline == s_Underlines[UnderLine] && f.TypeOffset == FontSuperScript.None)
                return i;
        }
        IFont nf = book.Book.CreateFont();
        nf.FontName = name;
        nf.FontHeightInPoints = twips / 20;
        // In .xls, automatic colour 64 is stored as 0x7FFF; AttrFontColor reads it back as 64.
        nf.Color = (short)(col == 64 && book.Version < 2007 ? 0x7FFF : col);
        nf.IsBold = bold;
        nf.IsItalic = italic;
        nf.IsStrikeout = strike;
        nf.Underline = s_Underlines[UnderLine];
        return nf.Index;
    }

    internal static int XP_GetFontW(ulong dwID, int FontNo, char* pstr, int strlen, double* ppoint, int* col, int* styl, int* uls)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        IFont f = AttrFont(book, FontNo);
        if (f == null)
            return Err(xlErrorNo.errParam);
        AttrGetFont(f, pstr, strlen, ppoint, col, styl, uls);
        return 0;
    }

    /// <summary>The font of cell CellX, CellY (the style that shows there) and its number.</summary>
    internal static int XP_GetFontItemW(ulong dwID, int SheetNo, int CellX, int CellY, char* szFontName, int NameLen, double* pPoint, int* pColor, int* pStyl, int* pUls, int* pFntNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = AttrRange(dwID, SheetNo, CellX, CellY, CellX, CellY, out book, out sheet);
        if (ret != 0)
            return ret;
        int no = AttrStyleAt(book, sheet, CellX, CellY).FontIndex;
        // The font index of the style that shows is used as is, without AttrFont's check.
        AttrGetFont(book.Book.GetFontAt((short)no), szFontName, NameLen, pPoint, pColor, pStyl, pUls);
        *pFntNo = no;
        return 0;
    }

    /// <summary>Sets font 0's name and size.</summary>
    internal static int XP_SetDefFontW(ulong dwID, char* szNewFontName, double dNewPoint)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        IFont f = book.Book.GetFontAt(0);
        string name = Str(szNewFontName);
        if (!string.IsNullOrEmpty(name))
            f.FontName = name;
        if (dNewPoint > 0)
            f.FontHeightInPoints = Math.Round(dNewPoint * 20) / 20;
        return 0;
    }

    /// <summary>Format number of a number-format string; added when the book has none equal.</summary>
    internal static int XP_FmtNoW(ulong dwID, char* szFmt)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        string fmt = Str(szFmt);
        // GetFormat returns the number of an equal format or adds a new one.
        return string.IsNullOrEmpty(fmt) ? Err(xlErrorNo.errParam) : book.Book.CreateDataFormat().GetFormat(fmt);
    }

    internal static int XP_GetFmtW(ulong dwID, int FmtNo, char* pstr, int strsize)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        // A number outside 0..count-1 gives null and is reported as errParam.
        string fmt = FmtNo >= 0 && FmtNo < AttrFmtCount(book) ? book.Book.CreateDataFormat().GetFormat((short)FmtNo) : null;
        if (string.IsNullOrEmpty(fmt) || fmt.StartsWith("reserved-0x", StringComparison.Ordinal))
            return Err(xlErrorNo.errParam);
        CopyStr(fmt, pstr, strsize);
        return 0;
    }

    /// <summary>XF number of cell x, y on the current sheet (the style that shows there).</summary>
    internal static int XP_GetCellAttr(ulong dwID, int x, int y, int* xfno)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetBook(dwID, out book);
        // The book is fetched first only to read CurSheet, which then selects the sheet.
        if (ret != 0 || (ret = AttrRange(dwID, book.CurSheet, x, y, x, y, out book, out sheet)) != 0)
            return ret;
        *xfno = XfNo(book, AttrStyleAt(book, sheet, x, y));
        return 0;
    }

    /// <summary>The default XF of column col (15 when it has none).</summary>
    internal static int XP_GetColXfNo(ulong dwID, int sno, int col)
    {
        XlsBook book;
        ISheet sheet;
        // Row 0 is passed only so that CheckPos checks the column.
        int ret = AttrRange(dwID, sno, col, 0, col, 0, out book, out sheet);
        return ret != 0 ? ret : XfNo(book, sheet.GetColumnStyle(col));
    }

    /// <summary>The 56 colours of palette indexes 8..63 as COLORREF (0x00BBGGRR).</summary>
    internal static int XP_GetPalette(ulong dwID, uint* pPalette)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        HSSFWorkbook h = book.Book as HSSFWorkbook;
        for (int i = 8; i < 64; i++)
        {
            byte[] rgb = h != null ? h.GetCustomPalette().GetColor((short)i).RGB : ((XSSFWorkbook)book.Book).GetStylesSource().GetIndexedColors().GetRGB(i);
            // The colour is packed as red in the low byte; for example, RGB FF 80 00 becomes
            // 0x000080FF. A missing colour reads 0. pPalette must hold 56 entries.
            pPalette[i - 8] = rgb == null ? 0u : (uint)(rgb[0] | rgb[1] << 8 | rgb[2] << 16);
        }
        return 0;
    }
}
