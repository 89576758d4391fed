// The data structs that XlsCrt and the engine (Module1's CExcelCtrl methods and XP_* functions) exchange,
// and the native engine's own types that only the unreachable C++ start-up and list code names (declared empty).
using System;
using System.Runtime.InteropServices;

/// <summary>The engine control object: opaque, the CExcelCtrl methods never dereference it.</summary>
internal struct CExcelCtrl { }

/// <summary>One XF as 26 fields, in the order of XlsCrtR.CellAttr; -1 = no change (XM_InitAttr).</summary>
internal struct CELLATTR_t
{
    /// <summary>
    /// Field order and the short type fix the layout the engine reads: 26 shorts, 52 bytes. Keep
    /// the order of CellAttr when adding or moving a field.
    /// </summary>
    public short FntNo, FmtNo, alcH, alcK, alcV, alcO, sTop, sBtm, sLft, sRit, pTop, pBtm, pLft, pRit,
        fPat, fPatFG, fPatBG, fSFit, fMCell, sgDiag, sDiag, pDiag, sIdnt, alcO97, Locked, Hidden;
}

/// <summary>Win32 RECT, used as sx, sy, ex, ey.</summary>
internal struct tagRECT
{
    public int left, top, right, bottom;
}

/// <summary>Win32 POINT.</summary>
internal struct tagPOINT
{
    public int x, y;
}

/// <summary>A formula's cached result: type 0 none, 1 number, 2 string, 3 boolean, 4 error.</summary>
internal unsafe struct FUNCANSERW_t
{
    /// <summary>
    /// Only the member that matches type carries meaning. For example, type 1 reads dbl and type 2
    /// reads str.
    /// </summary>
    public int type;
    public double dbl;
    public fixed char str[256];
}

/// <summary>Mirror of XlsCrtR.ShapeData (bool as int, the file name as a buffer).</summary>
internal unsafe struct SHAPEDATA_t
{
    /// <summary>
    /// FigureNo is a short followed by ints, so sequential layout pads two bytes after it. Changing
    /// its type moves every later field.
    /// </summary>
    public short FigureNo;
    public int BlipNo, YelowPoint, YelowPoint2, LineColor, LineDash, LineStyle, LineWidth, LinePattern, LineFcolor, LineBcolor,
        Angle, ArrowDirect, SArrowStyl, SArrowSize, EArrowStyl, EArrowSize, NoFillFlg, HalfClsFlg, FillColor, FillEffect,
        TextureNo, PatternNo;
    public fixed char BitMapFile[260];
    public int ColorType, PatFcolor, PatBcolor, GradFcolor, GradBcolor, FixedType, Gradation, Variation;
    public tagRECT TxtBoxMrg;
    public int OleFlg;
}

/// <summary>Mirror of XlsCrtR.ShapePos: column + 1/1024 offset, row + 1/256 offset.</summary>
internal struct SHAPEPOS_t
{
    /// <summary>
    /// Each offset is a fraction of the cell. Sxh 512 starts half a column into column Sx, and Syv
    /// 128 starts half a row into row Sy.
    /// </summary>
    public ushort Sx, Sxh, Sy, Syv, Ex, Exh, Ey, Eyv;
}

/// <summary>Mirror of XlsCrtR.TextBox.</summary>
internal struct TEXTBOX_t
{
    public short alcH, alcV, rot;
    public int SpaceFlg, cchTxt;
    public short cbRuns;
}

/// <summary>Mirror of XlsCrtR.TextData: the caller gives buffers of TEXTBOX_t.cchTxt + 1 chars and cbRuns runs.</summary>
internal unsafe struct TEXTDATA_t
{
    /// <summary>
    /// These pointers reference caller-owned memory and the struct frees nothing. With cchTxt 10,
    /// strText needs 11 chars; StrFirst and FntNo each need cbRuns entries.
    /// </summary>
    public char* strText;
    public short* StrFirst;
    public short* FntNo;
}

/// <summary>Mirror of XlsCrtR.ImageProperties (strings as buffers, Rectangle as tagRECT, Point as tagPOINT, bool as int).</summary>
internal unsafe struct tagIMGPROP
{
    /// <summary>
    /// The ushort and uint fields alternate, so the default sequential layout inserts padding.
    /// Widening or narrowing any field shifts all later offsets the engine reads.
    /// </summary>
    public ushort wAngle;
    public tagRECT rcMargin;
    public int bOle;
    public uint dwYellowPoint, dwYellowPoint2;
    public ushort wFillEffect;
    public uint dwForeColor;
    public int bHalfTrans;
    public uint dwBackColor;
    public ushort wPatternNo, wGradation;
    public uint dwVariation;
    public ushort wFixedType;
    public uint dwColorType;
    public int bNoFill;
    public uint dwLineForeColor, dwLineBackColor;
    public ushort wLinePattern;
    public uint dwLineWidth;
    public ushort wLineStyle, wArrowStyleS, wArrowStyleE, wArrowSizeS, wArrowSizeE, wLineDash;
    public fixed char strBitmapFile[260];
    public fixed char strFontName[64];
    public int nFontPoint, nFontColor, nFontStyle, nFontULine, nTextAnchor, nTextAlign, nTextRot, WMF_mode;
    public tagRECT WMF_rcBounds;
    public tagPOINT WMF_ptSize;
    public uint grfPersistent;
    public ushort sx, sxoff, sy, syoff, ex, exoff, ey, eyoff;
}

/// <summary>Mirror of XlsCrtR.DataValidation; sqref holds sqrefCount areas as sx, sy, ex, ey.</summary>
internal unsafe struct tagDATAVALIDATION
{
    /// <summary>
    /// The leading underscore is needed because operator is a C# keyword.
    /// </summary>
    public int type, _operator, allowBlank, showInputMessage, showErrorMessage;
    public fixed char errorTitle[256];
    public fixed char error[256];
    public fixed char promptTitle[256];
    public fixed char prompt[256];
    public double min, max;
    public fixed char data[512];
    /// <summary>
    /// This must stay between 0 and 64, since sqref holds 64 areas. Area k starts at sqref[4 * k],
    /// so area 2 uses indices 8 to 11.
    /// </summary>
    public int sqrefCount;
    public fixed int sqref[4 * 64];
}

/// <summary>OLE storage: opaque (GetObjectData).</summary>
internal struct IStorage { }

// Types of the native engine, the C++/CLI start-up and Win32/CRT signatures: opaque, used only by code that no CExcelCtrl method reaches.
internal struct _GUID { }
internal struct IUnknown { }
internal struct _EXCEPTION_POINTERS { }
internal struct CAfcDateTime { }
internal struct CBase64 { }
internal struct CBiffString { }
internal struct CBitTable { }
internal struct CBuffer { }
internal struct CCtrlBase { }
internal struct CCtrlBaseEx { }
internal struct CFCB { }
internal struct CFCBCtrl { }
internal struct CFileIO { }
internal struct CKeySub { }
internal struct CMXParent { }
internal struct CMXTbl { }
internal struct CMXTblBase { }
internal struct CMXTblX { }
internal struct CMXTblY { }
internal struct CNameArea { }
internal struct COneArea { }
internal struct CPageBreak { }
internal struct CRefSheet { }
internal struct CSCB { }
internal struct CSCBCtrl { }
internal struct CSerializer { }
internal struct CTblTool { }
internal struct CVarName { }
internal struct CXlsTemporaryFile { }
internal struct List { }
internal struct ListChain_t { }
internal struct ListEx { }
internal struct MarkerBlock { }
internal struct RawHeader { }
internal struct StrBlock { }
internal struct TBookFcb { }
internal struct TSikiCnv { }
internal struct TUnicnv { }
internal struct _SERREC { }
internal struct _bstr { }
internal struct tagFINDDATA { }
internal struct HDC__ { }
internal struct HENHMETAFILE__ { }
internal struct HFONT__ { }
internal struct HRGN__ { }
internal struct HWND__ { }
internal struct _OSVERSIONINFOA { }
internal struct _OVERLAPPED { }
internal struct _PRINTER_DEFAULTSA { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _SYSTEMTIME { }
internal struct _devicemodeA { }
internal struct _iobuf { }
internal struct _s__ThrowInfo { }
internal struct localeinfo_struct { }
internal struct tagENHMETAHEADER { }
internal struct tagLOGFONTA { }
internal struct tagLOGFONTW { }
internal struct tagPDA { }
internal struct tagSIZE { }

namespace ATL
{
    internal struct CAtlException { }
    internal struct CAtlReleaseManagedClassFactories { }
    internal struct CComCriticalSection { }
    internal struct ComBstr { }
    internal struct ComEntryRecord { }
    internal struct ComGuidRecord { }
    internal struct ComObjectEntry { }
}

namespace Support
{
    internal struct LanguageSupport { }

    internal static class Progress
    {
        /// <summary>
        /// The values are 0, 1 and 2 by declaration order, so reordering the members changes them.
        /// </summary>
        internal enum State { Uninitialized, Initializing, Initialized }
    }
}
