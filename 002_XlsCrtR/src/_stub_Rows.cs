// TEMPORARY compile stub: replaced by EngineRows.cs.
using System;

unsafe internal partial class Module1
{
    internal unsafe static int XP_IgnoreChangeNameAddress(ulong dwID, int flag)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RowDelete(ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RowClear(ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RowInsert(ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RowCopy(ulong dwID, int nSheetNo, int sy, int dy)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RowCopyEx(ulong dwID, int nSheetNo, int sy, int dycnt, int DstSheetNo, int dy)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_RowPaste(ulong dwID, int nSheetNo, int dy)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_BlockClear(ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_BlockCopy(ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt, int dx, int dy)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_BlockPaste(ulong dwID, int nSheetNo, int dx, int dy)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ColumnDelete(ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ColumnClear(ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ColumnInsert(ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ColumnCopy(ulong dwID, int nSheetNo, int sx, int dx)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ColumnPaste(ulong dwID, int nSheetNo, int dx)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetNameW(ulong dwID, int nSheetNo, int sx, int sy, int ex, int ey, int SpecialOption, char* szName, int p8, int p9, int p10, int p11)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetNameCount(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAllNames(ulong dwID, int nSheetNo, char* pszName, int nLength)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetAreaAddress(ulong dwID, int nSheetNo, char* pszName, tagRECT* pRect)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetAreaAddress(ulong dwID, int nSheetNo, char* pszName, tagRECT rcOld, tagRECT rcNew)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_DeleteAreaAddress(ulong dwID, int nSheetNo, char* pszName, tagRECT rc)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetPrintAreaAddress(ulong dwID, int nSheetNo, tagRECT* pRect)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_DeleteName(ulong dwID, int nSheetNo, char* pszName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetCellNameW(ulong dwID, int SheetNo, char* Name, tagRECT* pRect)
    {
        throw new NotImplementedException();
    }
}
