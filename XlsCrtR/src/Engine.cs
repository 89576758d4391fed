// The engine over NPOI: books by handle, sheets by number, cells by x (column) and y (row), 0-based.
// Every XP_* function returns 0 (or a count / number) on success and the negative of an xlErrorNo on failure.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelCreator;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

unsafe internal partial class Module1
{
    /// <summary>Open modes of a book.</summary>
    internal const int MODE_CREATE = 1, MODE_READ = 2, MODE_OPEN = 3;

    internal static int g_nCulture;

    /// <summary>
    /// Compared with xlVarInsertMode.varInsert by the named string writes; any other value makes
    /// them replace the whole target cell.
    /// </summary>
    internal static int varInsertMode;

    /// <summary>
    /// Handle table shared by all callers; every lookup and change locks on the dictionary itself.
    /// </summary>
    private static Dictionary<ulong, XlsBook> s_Books = new Dictionary<ulong, XlsBook>();

    /// <summary>
    /// Pre-incremented under the lock before use, so the first handle is 1, 0 is never issued, and
    /// a closed handle's number is not given out again.
    /// </summary>
    private static ulong s_NextID;

    /// <summary>
    /// One open book.
    /// </summary>
    internal partial class XlsBook
    {
        public IWorkbook Book;
        /// <summary>The file written on close (create and template modes) or read (read mode).</summary>
        public string FileName;
        public int Mode;
        public int Version;
        public int CurSheet;
        public string TempPath;

        /// <summary>
        /// .xlsx allows 16384 columns and 1048576 rows; .xls allows 256 and 65536. Version is 2007
        /// for every XSSF book and 97 otherwise.
        /// </summary>
        public int MaxCol { get { return Version >= 2007 ? 16384 : 256; } }

        public int MaxRow { get { return Version >= 2007 ? 1048576 : 65536; } }
    }

    /// <summary>The error code of an xlErrorNo.</summary>
    internal static int Err(xlErrorNo no)
    {
        // Success results (0, counts, the version) are zero or positive, so callers tell failure
        // by the sign.
        return -(int)no;
    }

    internal static int GetBook(ulong dwID, out XlsBook book)
    {
        lock (s_Books)
        {
            // The lock covers only the lookup; the book returned is used outside it.
            return s_Books.TryGetValue(dwID, out book) ? 0 : Err(xlErrorNo.errNotOpen);
        }
    }

    /// <summary>The book and its sheet SheetNo.</summary>
    internal static int GetSheet(ulong dwID, int SheetNo, out XlsBook book, out ISheet sheet)
    {
        sheet = null;
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        if (SheetNo < 0 || SheetNo >= book.Book.NumberOfSheets)
            return Err(xlErrorNo.errSheetNo);
        sheet = book.Book.GetSheetAt(SheetNo);
        return 0;
    }

    /// <summary>The book and its current sheet (XlsBook.CurSheet).</summary>
    internal static int GetCurrentSheet(ulong dwID, out XlsBook book, out ISheet sheet)
    {
        sheet = null;
        int ret = GetBook(dwID, out book);
        // CurSheet is checked like any caller's number, so a CurSheet out of range gives
        // errSheetNo rather than an exception.
        return ret != 0 ? ret : GetSheet(dwID, book.CurSheet, out book, out sheet);
    }

    /// <summary>0 when column x and row y lie inside the book's limits, else errLocate.</summary>
    internal static int CheckPos(XlsBook book, int x, int y)
    {
        return (x < 0 || x >= book.MaxCol || y < 0 || y >= book.MaxRow) ? Err(xlErrorNo.errLocate) : 0;
    }

    /// <summary>Adds an empty sheet (NPOI turns fit-to-page on for a new .xls sheet; Excel's new sheets print at 100 %).</summary>
    internal static ISheet NewSheet(XlsBook book, string name)
    {
        ISheet sheet = book.Book.CreateSheet(name);
        sheet.FitToPage = false;
        return sheet;
    }

    /// <summary>The cell at x, y, created when it does not exist.</summary>
    internal static ICell MakeCell(ISheet sheet, int x, int y)
    {
        // GetRow returns null for a row never written, so the row is made first; an existing cell
        // keeps its value and style.
        IRow row = sheet.GetRow(y) ?? sheet.CreateRow(y);
        return row.GetCell(x) ?? row.CreateCell(x);
    }

    /// <summary>The cell at x, y, or null.</summary>
    internal static ICell FindCell(ISheet sheet, int x, int y)
    {
        IRow row = sheet.GetRow(y);
        return row == null ? null : row.GetCell(x);
    }

    /// <summary>
    /// XF number to NPOI cell style. XF 15 is the default cell XF: in .xls it is style 15; in .xlsx the default is style 0, so 0 and 15 swap.
    /// </summary>
    internal static ICellStyle GetStyle(XlsBook book, int xfno)
    {
        // Example: in .xlsx, xfno 15 gives style 0, xfno 0 gives style 15, and xfno 3 stays 3;
        // .xls numbers pass through. An out-of-range number gives null, which the writers report
        // as errAttr.
        int idx = (book.Version >= 2007 && (xfno == 15 || xfno == 0)) ? 15 - xfno : xfno;
        return (idx >= 0 && idx < book.Book.NumCellStyles) ? book.Book.GetCellStyleAt(idx) : null;
    }

    /// <summary>NPOI cell style to XF number (the inverse of GetStyle).</summary>
    internal static int XfNo(XlsBook book, ICellStyle style)
    {
        // A null style stands for the default, so it always comes back as 15 in both formats
        // (.xlsx 0 swaps to 15).
        int idx = style == null ? (book.Version >= 2007 ? 0 : 15) : style.Index;
        return (book.Version >= 2007 && (idx == 15 || idx == 0)) ? 15 - idx : idx;
    }

    /// <summary>A caller's zero-terminated string.</summary>
    internal static string Str(char* p)
    {
        return p == null ? null : new string(p);
    }

    /// <summary>A caller's zero-terminated ANSI string.</summary>
    internal static string Str(sbyte* p)
    {
        return p == null ? null : new string(p);
    }

    /// <summary>Copies s into the caller's buffer of size chars (zero-terminated, cut to fit); returns the length copied.</summary>
    internal static int CopyStr(string s, char* buf, int size)
    {
        // With size 1 only the terminator is written. A null s copies nothing, since n is then 0.
        if (buf == null || size <= 0)
            return 0;
        int n = Math.Min((s ?? "").Length, size - 1);
        for (int i = 0; i < n; i++)
            buf[i] = s[i];
        buf[n] = '\0';
        // n equals size - 1 both when the text fits exactly and when it was cut.
        return n;
    }

    private static int AddBook(XlsBook book, ulong* pID)
    {
        lock (s_Books)
        {
            ulong id = ++s_NextID;
            s_Books[id] = book;
            *pID = id;
        }
        return 0;
    }

    private static int VersionOf(IWorkbook wb)
    {
        // Any workbook that is not XSSF, HSSF included, counts as 97.
        return wb is XSSFWorkbook ? 2007 : 97;
    }

    internal static int XP_Create9597W(char* szFileName, int SheetMax, int nVersion, ulong* pID)
    {
        string file = Str(szFileName);
        if (string.IsNullOrEmpty(file))
            return Err(xlErrorNo.errInvalidFileName);
        // Only 97 (.xls) and 2007 (.xlsx) are accepted; the number picks the NPOI workbook class.
        if (nVersion != 97 && nVersion != 2007)
            return Err(xlErrorNo.errVersion);
        XlsBook book = new XlsBook();
        book.Version = nVersion;
        book.Book = nVersion >= 2007 ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
        // A SheetMax of 0 or less makes a book with no sheets; every sheet call then fails with
        // errSheetNo.
        for (int i = 0; i < SheetMax; i++)
            NewSheet(book, "Sheet" + (i + 1));
        book.FileName = file;
        book.Mode = MODE_CREATE;
        return AddBook(book, pID);
    }

    internal static int XP_Open2W(char* szFileName, ulong* pID)
    {
        return OpenBook(Str(szFileName), null, null, null, MODE_READ, pID);
    }

    internal static int XP_OpenW(char* szFileName, char* szTFileName, ulong* pID, char* pszPassword, char* pszTempPath)
    {
        // szFileName is the output written on close, and szTFileName, checked in OpenBook, is the
        // template that is read. The template itself is never written.
        if (string.IsNullOrEmpty(Str(szFileName)))
            return Err(xlErrorNo.errInvalidFileName);
        return OpenBook(Str(szTFileName), Str(szFileName), Str(pszPassword), Str(pszTempPath), MODE_OPEN, pID);
    }

    /// <summary>Reads the book file; in template mode the book is written to output on close and the template is not changed.</summary>
    private static int OpenBook(string file, string output, string password, string tempPath, int mode, ulong* pID)
    {
        if (string.IsNullOrEmpty(file))
            return Err(xlErrorNo.errInvalidFileName);
        if (!File.Exists(file))
            return Err(xlErrorNo.errDontOpen);
        XlsBook book = new XlsBook();
        try
        {
            // FileShare.ReadWrite lets a file that another program holds open for writing be read;
            // the stream is closed once the factory returns.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                book.Book = WorkbookFactory.Create(fs, string.IsNullOrEmpty(password) ? null : password, false);
        }
        catch (Exception)
        {
            // Every read failure, a wrong password included, is reported as errFileType.
            return Err(xlErrorNo.errFileType);
        }
        book.Version = VersionOf(book.Book);
        // Read mode keeps the source path; template mode stores the output path, so the save on
        // close goes there.
        book.FileName = mode == MODE_READ ? file : output;
        book.Mode = mode;
        book.TempPath = tempPath;
        book.CurSheet = book.Book.ActiveSheetIndex;
        // Done before AddBook, so a handle is issued only after these steps.
        AttrOpen(book);
        RestorePapers(book, file);
        return AddBook(book, pID);
    }

    /// <summary>Removes the book from the table; writes it first when save is set.</summary>
    private static int CloseBook(ulong dwID, bool save)
    {
        XlsBook book;
        // The book is removed from the table before writing, so the handle is gone even when the
        // save fails; the book is closed in every case.
        int ret = GetBook(dwID, out book);
        if (ret != 0)
            return ret;
        lock (s_Books)
            s_Books.Remove(dwID);
        try
        {
            if (save)
            {
                // the cached results of formulas are what readers (and the PDF save) show
                try
                {
                    // A failing evaluation is ignored; the file is written with whatever cached
                    // results the cells hold.
                    book.Book.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
                }
                catch (Exception)
                {
                }
                // FileMode.Create truncates an existing file of that name.
                using (FileStream fs = new FileStream(book.FileName, FileMode.Create, FileAccess.Write))
                    book.Book.Write(fs, false);
                // These steps take the file name, so they run after the stream above has been
                // closed.
                if (book.BlipFillX)
                    ShpBlipFillX(book.FileName);
                KeepPapers(book);
            }
        }
        catch (Exception)
        {
            ret = Err(xlErrorNo.errWrite);
        }
        finally
        {
            book.Book.Close();
        }
        return ret;
    }

    internal static int XP_Close(ulong dwID)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        // Read-mode books close without saving; create and template books are saved.
        return ret != 0 ? ret : CloseBook(dwID, book.Mode != MODE_READ);
    }

    internal static int XP_ReadClose(ulong dwID)
    {
        return CloseBook(dwID, false);
    }

    internal static int XP_OpenClose(ulong dwID, int Flg)
    {
        return CloseBook(dwID, Flg != 0);
    }

    internal static int XP_Cancel(ulong dwID)
    {
        return CloseBook(dwID, false);
    }

    internal static int XP_SelSheetNo(ulong dwID, int SheetNo)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret == 0)
            book.CurSheet = SheetNo;
        return ret;
    }

    internal static int XP_GetVersion(ulong dwID)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        return ret != 0 ? ret : book.Version;
    }

    internal static int XP_GetVersionEx(ulong dwID)
    {
        return XP_GetVersion(dwID);
    }

    /// <summary>Closes, without saving, the books still open.</summary>
    internal static void DestroyExcelCtrl(CExcelCtrl* a)
    {
        // Keys are copied first because CloseBook removes entries, which would break an
        // enumeration of the dictionary.
        List<ulong> ids;
        lock (s_Books)
            ids = new List<ulong>(s_Books.Keys);
        foreach (ulong id in ids)
            CloseBook(id, false);
    }

    /// <summary>
    /// Last used column (and row) of the current sheet; bDataOnly = 1 counts cells with values only, 0 counts formatted cells too.
    /// With bXOnly the last column of all rows is returned in *x. Returns errNoData for an empty sheet.
    /// </summary>
    internal static int GetLastPositionInternal(ulong dwID, int* x, int* y, int bDataOnly, int bXOnly)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetCurrentSheet(dwID, out book, out sheet);
        if (ret != 0)
            return ret;
        int lastX = -1, lastY = -1;
        // Only rows and cells that exist are visited; with bDataOnly 0 a blank formatted cell
        // counts.
        foreach (IRow row in sheet)
        {
            foreach (ICell cell in row)
            {
                if (bDataOnly != 0 && cell.CellType == CellType.Blank)
                    continue;
                // lastX is the widest column over all rows, not the last row's.
                lastX = Math.Max(lastX, cell.ColumnIndex);
                lastY = Math.Max(lastY, row.RowNum);
            }
        }
        // *x and *y are left untouched on an empty sheet; in data-only mode a sheet of blank cells
        // is empty.
        if (lastY < 0)
            return Err(xlErrorNo.errNoData);
        *x = lastX;
        // With bXOnly set, *y is not written.
        if (bXOnly == 0)
            *y = lastY;
        return 0;
    }
}
