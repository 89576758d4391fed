// The legacy single-book API (XL_*/XM_*), the ANSI XP_* variants, and the declarations of the native engine's
// start-up, ATL and list/buffer/file internals. No CExcelCtrl method reaches this part: the legacy functions convert
// their arguments and call the wide engine functions; the natives belong to the C++ engine that NPOI replaces.
using System;
using System.Runtime.InteropServices;
using System.Security;
using ExcelCreator;

unsafe internal partial class Module1
{
    internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

    internal static __enative_startup_state __native_startup_state;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static int activeDomainCount;
    internal static bool defaultDomainInitialized;
    internal static bool nativeInitialized;
    internal static bool nativeStartupOwned;
    internal static delegate*<void>* atexitBegin;
    internal static delegate*<void>* atexitEnd;
    internal static ulong atexitListSize;

    /// <summary>The book of the legacy XL_* functions.</summary>
    internal static ulong ezfcb;

    /// <summary>The book the legacy XM_* functions opened (XL_Close clears ezfcb before XM_Close).</summary>
    private static ulong s_XmBook;

    internal static int attrMode;

    /// <summary>The text that marks a variable: a cell whose text is KeyWord + name.</summary>
    internal static string s_KeyWord = "**";

    /// <summary>
    /// A null result from Str leaves the marker empty rather than null, and IsKeyWord then reports
    /// 0 for every name because it requires a non-empty marker.
    /// </summary>
    internal static void SetKeyWord(char* pszKeyWord)
    {
        s_KeyWord = Str(pszKeyWord) ?? "";
    }

    /// <summary>
    /// The test is an ordinal prefix match, so case and culture never matter. With the marker "**",
    /// the name "**Total" gives 1 and "*Total" gives 0. A name equal to the marker itself, "**",
    /// also gives 1. A null name, or an empty marker, gives 0.
    /// </summary>
    internal static int IsKeyWord(char* pszVarName)
    {
        string name = Str(pszVarName);
        return (name != null && s_KeyWord.Length > 0 && name.StartsWith(s_KeyWord, StringComparison.Ordinal)) ? 1 : 0;
    }

    /// <summary>
    /// Records a successfully opened or created book, one whose ret is 0, in both ezfcb and
    /// s_XmBook, so the XL_* and XM_* calls that follow act on that one book. On any non-zero ret
    /// both fields keep their previous book. The code is passed back unchanged either way.
    /// </summary>
    private static int XmOpened(int ret, ulong id)
    {
        if (ret == 0)
            ezfcb = s_XmBook = id;
        return ret;
    }

    /// <summary>
    /// The wide open call writes the new book's id through &amp;id. XmOpened then makes that book
    /// current only if the call returned 0.
    /// </summary>
    internal static int XL_Open2W(char* szFileName)
    {
        ulong id;
        return XmOpened(XP_Open2W(szFileName, &id), id);
    }

    /// <summary>
    /// The ANSI path turns the bytes into a managed string and pins it for the wide call. If Str
    /// gives null, fixed yields a null char pointer, which the wide function then receives.
    /// </summary>
    internal static int XL_Open2(sbyte* szFileName)
    {
        fixed (char* p = Str(szFileName)) return XL_Open2W(p);
    }

    /// <summary>
    /// A version of 1 is rewritten as 97 before the wide create. Every other value is passed on as
    /// given, so 1 becomes 97 while 95 and 97 stay 95 and 97.
    /// </summary>
    internal static int XM_Create9597W(char* szFileName, int SheetMax, int nVersion)
    {
        ulong id;
        return XmOpened(XP_Create9597W(szFileName, SheetMax, nVersion == 1 ? 97 : nVersion, &id), id);
    }

    /// <summary>
    /// ANSI variant: it converts and pins the file name exactly as XL_Open2 does, then defers to
    /// XM_Create9597W.
    /// </summary>
    internal static int XM_Create9597(sbyte* szFileName, int SheetMax, int nVersion)
    {
        fixed (char* p = Str(szFileName)) return XM_Create9597W(p, SheetMax, nVersion);
    }

    /// <summary>
    /// The hXLFile argument is never read. This close, like ReadClose, Cancel and OpenClose below,
    /// goes to the book that XmOpened last recorded in s_XmBook, whatever handle the caller passes.
    /// </summary>
    internal static int XM_Close(int hXLFile)
    {
        return XP_Close(s_XmBook);
    }

    internal static int XM_ReadClose(int hXLFile)
    {
        return XP_ReadClose(s_XmBook);
    }

    internal static int XM_Cancel(int hXLFile)
    {
        return XP_Cancel(s_XmBook);
    }

    /// <summary>
    /// flg is forwarded unchanged; only the handle argument is replaced by s_XmBook.
    /// </summary>
    internal static int XM_OpenClose(int hXLFile, int flg)
    {
        return XP_OpenClose(s_XmBook, flg);
    }

    /// <summary>
    /// This and the ANSI wrappers that follow convert each sbyte* text argument with Str, pin the
    /// result and pass every other argument straight to the wide function of the same name.
    /// </summary>
    internal static int XP_CopySheet(ulong dwID, int nSheetNo, int nInsertPos, sbyte* pszSheetName)
    {
        fixed (char* p = Str(pszSheetName)) return XP_CopySheetW(dwID, nSheetNo, nInsertPos, p);
    }

    internal static int XP_FmtNo(ulong dwID, sbyte* szFmt)
    {
        fixed (char* p = Str(szFmt)) return XP_FmtNoW(dwID, p);
    }

    internal static int XP_FontNo(ulong dwID, sbyte* szFontName, double Point, int col, int styl, int UnderLine)
    {
        fixed (char* p = Str(szFontName)) return XP_FontNoW(dwID, p, Point, col, styl, UnderLine);
    }

    /// <summary>
    /// Starting a sheet by number here does nothing more than select that sheet in the book.
    /// </summary>
    internal static int XP_StartSheet(ulong dwID, int SheetNo)
    {
        return XP_SelSheetNo(dwID, SheetNo);
    }

    /// <summary>
    /// The book is looked up first, so an unknown dwID returns GetBook's error before the name is
    /// used. The sheet index comes from NPOI's GetSheetIndex, which is -1 when no sheet has that
    /// name, and XP_SelSheetNo is left to handle whatever index results.
    /// </summary>
    internal static int XP_StartSheetName(ulong dwID, sbyte* szSheetName)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        return ret != 0 ? ret : XP_SelSheetNo(dwID, book.Book.GetSheetIndex(Str(szSheetName)));
    }

    /// <summary>
    /// pAns is not forwarded: the wide call receives null in its place, so this wrapper writes
    /// nothing back through pAns.
    /// </summary>
    internal static int XP_WriteFunc3(ulong dwID, int SheetNo, int x, int y, sbyte* str, int xfno, void* pAns)
    {
        fixed (char* p = Str(str)) return XP_WriteFunc3W(dwID, SheetNo, x, y, p, xfno, null);
    }

    internal static int XP_WriteStr2(ulong dwID, int SheetNo, int x, int y, sbyte* str, int xfno)
    {
        fixed (char* p = Str(str)) return XP_WriteStr2W(dwID, SheetNo, x, y, p, xfno);
    }

    /// <summary>
    /// The imports that follow bind by method name to exports of the named DLL with the cdecl
    /// convention. SuppressUnmanagedCodeSecurity lets each call skip the runtime's code-access
    /// security stack walk.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern object GetAtexitLock();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void SetAtexitLock(object p0);

    /// <summary>
    /// The two readiness queries below return bool, which the default marshaller maps from a 4-byte
    /// native value.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool IsDefaultDomainReady();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool IsNativeReady();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ShutdownNative();

    /// <summary>
    /// Both exit callbacks take and return nothing, so they are invoked only for their effect
    /// inside the runtime DLL.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _app_exit_callback();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _exit_callback();

    /// <summary>
    /// The LanguageSupport struct is passed by pointer, so the native side works on the caller's
    /// storage, which must stay in place for the length of the call.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void InitializeLanguageSupport(Support.LanguageSupport* p0);

    /// <summary>
    /// These imports come from the ATL DLL; the exception helper takes the HRESULT as a plain int.
    /// </summary>
    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowAtlException(int hr);

    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* ConvertBstr(_bstr* p0, char* p1);

    /// <summary>
    /// The entry count and entry index are both ulong, which matches a 64-bit native size type on
    /// the native side.
    /// </summary>
    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern ulong GetEntryCount(ATL.ComEntryRecord* p0);

    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetEntryAt(ATL.ComEntryRecord* p0, ulong p1);

    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RemoveEntries(ATL.ComEntryRecord* p0, ulong start, int count);

    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RemoveEntriesAt(ATL.ComEntryRecord* p0, ulong p1, ulong p2);

    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RemoveGuidRecords(ATL.ComGuidRecord* p0, ulong p1, int p2);

    [DllImport("atl80.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RemoveObjectEntries(ATL.ComObjectEntry* p0, ulong p1, int p2);

    /// <summary>
    /// From here on the imports target the engine DLL itself. The first argument is a pointer to
    /// the engine object each call works on, except in UNICODEtoASCII, which takes a destination
    /// and a source buffer.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* AddArea(CCtrlBase* p0, void* p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetArea(CCtrlBase* p0, uint p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void InsertAreas(CCtrlBase* p0, uint p1, uint p2);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RemoveArea(CCtrlBase* p0, uint p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void InitCtrlBase(CCtrlBase* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyCtrlBaseEx(CCtrlBaseEx* p0);

    /// <summary>
    /// The size is an int byte count, and bZeroMemory is an int flag rather than bool, matching the
    /// native signature as declared here.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* AllocateBuffer(CBuffer* p0, int siz, int bZeroMemory);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void InitBuffer(CBuffer* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetBufferData(CBuffer* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetBufferSize(CBuffer* p0);

    /// <summary>
    /// The four temporary-file calls share one CXlsTemporaryFile pointer. Their names describe a
    /// begin, append or write, and end sequence, but this file contains no code that calls them in
    /// any order.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int BeginTemporaryWrite(CXlsTemporaryFile* p0, int p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int AppendTemporaryData(CXlsTemporaryFile* p0, void* p1, uint p2);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int EndTemporaryWrite(CXlsTemporaryFile* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WriteTemporaryBytes(CXlsTemporaryFile* p0, void* p1, uint p2);

    /// <summary>
    /// The area functions take a start cell (sx, sy) and a count of columns and rows (dxcnt,
    /// dycnt), not an end cell.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ClearAreaEx(ListEx* p0, int sx, int sy, int dxcnt, int dycnt);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DeleteAreaEx(ListEx* p0, int sx, int sy, int dxcnt, int dycnt);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ClipBlockEx(ListEx* p0, int sx, int sy, int dxcnt, int dycnt);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ClipRowEx(ListEx* p0, int p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ClipColumnEx(ListEx* p0, int p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PasteBlockEx(ListEx* p0, int dx, int dy, void* p3);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PasteRowEx(ListEx* p0, int p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PasteColumnEx(ListEx* p0, int p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyList(List* p0);

    /// <summary>
    /// The chain link call takes the list together with two ListChain_t pointers, the first of them
    /// named prv.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int LinkListChain(List* p0, ListChain_t* prv, ListChain_t* p2);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void InitFileIo(CFileIO* p0);

    /// <summary>
    /// Both OpenFileIo overloads bind to the same export name because neither sets EntryPoint. Only
    /// the declared pointer type differs, so the native side receives either a byte or a
    /// wide-character path pointer.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int OpenFileIo(CFileIO* p0, sbyte* p1, uint dwCreate, uint dwAccess);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int OpenFileIo(CFileIO* p0, char* p1, uint dwCreate, uint dwAccess);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RefreshNameArea(CNameArea* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern CSCB* GetOrCreateScb(CSCBCtrl* p0, int p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetCellAttrPtr(CFCB* p0, int xfno);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void InitDateTime(CAfcDateTime* p0);

    /// <summary>
    /// Like OpenFileIo, both SetDateTime overloads name one export: one passes a pointer to a
    /// double, the other six ushort date and time parts.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void SetDateTime(CAfcDateTime* p0, double* p1);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void SetDateTime(CAfcDateTime* p0, ushort y, ushort mo, ushort d, ushort h, ushort mi, ushort s);

    /// <summary>
    /// The two pointers are the byte destination and the wide source. nChr, flag and the last int
    /// are passed through exactly as given.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int UNICODEtoASCII(sbyte* dst, char* src, int nChr, int flag, int p4);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RemoveListItem(List* p0, short id, int p2, void* p3);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int InsertRowEx(ListEx* p0, int sy, int bInsert);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int InsertColumnEx(ListEx* p0, int sx, int dxcnt, int bInsert);

    /// <summary>
    /// Each record is described by an id, an extension number, a byte size, a data pointer and a
    /// type code, all of them forwarded unchanged to the native serializer.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WriteRecord(CSerializer* p0, short recid, int extno, int size, void* data, int type);

    /// <summary>
    /// This Destroy* group, which runs to the end of the class, takes one pointer each to an engine
    /// object of the matching type and returns nothing.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyBookFcb(TBookFcb* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyFcb(CFCB* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyFileIo(CFileIO* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyKeySub(CKeySub* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyMxTable(CMXTbl* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyMxTableX(CMXTblX* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyMxTableY(CMXTblY* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyNameArea(CNameArea* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyScb(CSCB* p0);

    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyStrBlock(StrBlock* p0);

    /// <summary>
    /// The table-tool destroy is the last engine entry point declared in this partial class.
    /// </summary>
    [DllImport("XlsCrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyTblTool(CTblTool* p0);
}
