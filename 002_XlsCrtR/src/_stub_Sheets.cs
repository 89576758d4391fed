// TEMPORARY compile stub: replaced by EngineSheets.cs.
using System;

unsafe internal partial class Module1
{
    internal unsafe static int XP_SheetNameW(ulong dwID, int SheetNo, char* szSheetName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetSheetNameW(ulong dwID, int nSheetNo, char* pszSheetName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetAddSheet(ulong dwID, int nSheetCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetDelSheet(ulong dwID, int nSheetNo, int nSheetCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_CopySheetW(ulong dwID, int nSheetNo, int nInsertPos, char* pszSheetName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetSheetCount(ulong dwID)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetActiveSheet(ulong dwID)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetActiveSheet(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetTabSelected(ulong dwID, int* tabSelected)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetTabSelected(ulong dwID, int tabSelected)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetSheetState(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_CheckProtectedSheet(ulong dwID)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_IsProtectedSheet(ulong dwID, int SheetNo, int* isProtected)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetZoom(ulong dwID, int nSheetNo, int ZoomPercent)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetGridMode(ulong dwID, int SheetNo, int fGridMode)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetRefSheetW(ulong dwID, int SheetNo, char* szSheets)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetDspZeros(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetfMCellCnt(ulong dwID, int SheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetfMCellScope(ulong dwID, int SheetNo, tagRECT* pRect, int fMCellCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetSharedStringCount(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetSharedStringData(ulong dwID, int nSheetNo, int nIndex, char* pszData, int DataSize)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetDataValidationCount(ulong dwID, int nSheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetDataValidation(ulong dwID, int nSheetNo, int index, tagDATAVALIDATION* pDataValidation)
    {
        throw new NotImplementedException();
    }
}
