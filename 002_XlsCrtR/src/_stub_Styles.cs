// TEMPORARY compile stub: replaced by EngineStyles.cs.
using System;

unsafe internal partial class Module1
{
    internal unsafe static int XP_FontNoW(ulong dwID, char* szFontName, double Point, int col, int styl, int UnderLine)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_FmtNoW(ulong dwID, char* szFmt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetAttrExt(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_BoxLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_LtcLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_UnderLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_OverLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_LeftLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RightLine(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAttr(ulong dwID, int xfno, CELLATTR_t* pCell)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAttrDetails(ulong dwID, int xfno, int attr, int* val)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAttrCnt(ulong dwID, int* xfCnt, int* FmtCnt, int* FontCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetFontW(ulong dwID, int FontNo, char* pstr, int strlen, double* ppoint, int* col, int* styl, int* uls)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetFmtW(ulong dwID, int FmtNo, char* pstr, int strsize)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetFontItemW(ulong dwID, int SheetNo, int CellX, int CellY, char* szFontName, int NameLen, double* pPoint, int* pColor, int* pStyl, int* pUls, int* pFntNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetColXfNo(ulong dwID, int sno, int col)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetCellAttr(ulong dwID, int x, int y, int* xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetDefFontW(ulong dwID, char* szNewFontName, double dNewPoint)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetPalette(ulong dwID, uint* pPalette)
    {
        throw new NotImplementedException();
    }
    internal unsafe static int SetCellAttrInternal(ulong dwID, int SheetNo, int x, int y, CELLATTR_t* pCell, int flag)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int SetCellAttrRangeInternal(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, CELLATTR_t* pCell, int flag)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAttrNo(ulong dwID, int Kei, int Keip, int alc, int FntNo, int FmtNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAttrNo2(ulong dwID, CELLATTR_t* pCell)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_DiagLine(ulong dwID, int SheetNo, int x, int y, int LStyl, int Diag)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XM_InitAttr(CELLATTR_t* pCell)
    {
        throw new NotImplementedException();
    }
}
