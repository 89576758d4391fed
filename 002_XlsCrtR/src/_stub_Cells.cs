// TEMPORARY compile stub: replaced by EngineCells.cs.
using System;

unsafe internal partial class Module1
{
    internal unsafe static int XP_WriteStr2W(ulong dwID, int SheetNo, int x, int y, char* str, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteInt2(ulong dwID, int SheetNo, int x, int y, int dt, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteDouble2(ulong dwID, int SheetNo, int x, int y, double dt, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteFunc3W(ulong dwID, int SheetNo, int x, int y, char* str, int xfno, FUNCANSERW_t* pAns)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteStrhW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteInthW(ulong dwID, int SheetNo, char* szVarName, int x, int y, int dt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteDoublehW(ulong dwID, int SheetNo, char* szVarName, int x, int y, double dt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteStr2hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteInt2hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, int dt, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteDouble2hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, double dt, int xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteFunchW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_WriteFunc3hW(ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str, int xfno, FUNCANSERW_t* pAns)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetHensuPosW(ulong dwID, int SheetNo, char* szVarName, tagPOINT* pPoint)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_HensuToStrW(ulong dwID, int SheetNo, char* szVarName, char* szMoji)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_CheckHensuTextBoxW(ulong dwID, int SheetNo, char* szVarName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetHensuPos2W(ulong dwID, int SheetNo, char* szVarName, tagPOINT* pPoint, int* nPos, int* nFlg)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetVarNameInfoW(ulong dwID, int SheetNo, char* szVarName, int* wx, int* wy, int* wxfno, int* pix)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetVarNameCount(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAllVarNames(ulong dwID, int nSheetNo, char* pszName, int nLength, int* px, int* py)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetCellDataW(ulong dwID, int SheetNo, int x, int y, int* lng, double* dbl, char* strbuff, int strbuffsize, short* xfno)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetReadBinW(ulong dwID, int sno, int* px, int* py, int* pxfno, char* pstr, int strsize, int* ptype, double* pdbl, int* plong, int poffset)
    {
        throw new NotImplementedException();
    }
}
