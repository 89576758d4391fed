// TEMPORARY compile stub: replaced by EnginePage.cs.
using System;

unsafe internal partial class Module1
{
    internal unsafe static int XP_SetMargin(ulong dwID, int SheetNo, short nLeft, short nRight, short nTop, short nBottom)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetPageMode(ulong dwID, int SheetNo, int nPsize, int nScale, int nOpt, double fHdrSp, double fFtrSp)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_Break(ulong dwID, int SheetNo, int Mode, int x, int y, int SetFlg)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ResetAllPageBreaks(ulong dwID, int SheetNo)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetMargin2(ulong dwID, int SheetNo, short Left, short Right, short Top, short Bottom, short Header, short Footer)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetPageMode2(ulong dwID, int SheetNo, int Orientation, int nScale, int nFitWidth, int nFitHeight, int nPSize, int nRes, int nPStart)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetSheetMode(ulong dwID, int SheetNo, int GridLine, int BlackWhite, int Draft, int HeadNo, int Comment, int Order)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_PrintCenter(ulong dwID, int SheetNo, short Center)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetBreakCnt(ulong dwID, int SheetNo, int* VCnt, int* HCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetVBreak(ulong dwID, int SheetNo, int* VBreak, int VCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetHBreak(ulong dwID, int SheetNo, int* HBreak, int HCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetMargin(ulong dwID, int SheetNo, tagRECT* pRect, short* Header, short* Footer)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetPageMode2(ulong dwID, int SheetNo, int* Orientation, int* nScale, int* nFitWidth, int* nFitHeight, int* nPSize, int* nRes, int* nPStart, int* nFit)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetSheetMode(ulong dwID, int SheetNo, int* GridLine, int* BlackWhite, int* Draft, int* HeadNo, int* Comment, int* Order, int* Center)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetHeadFootW(ulong dwID, int SheetNo, char* szHeader, char* szFooter)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_PutHeadFooterW(ulong dwID, int SheetNo, char* Left, char* Center, char* Right, int nMode)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetPaperSize(ulong dwID, int SheetNo, ushort* PaperLen, ushort* PaperWid, sbyte* lpszPaperName, ushort* PaperQuality)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetPaperSize(ulong dwID, int SheetNo, ushort Len, ushort Width, sbyte* lpszPaperName, sbyte* lpszPrinterName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetColWidthEx(ulong dwID, int SheetNo, int sx, int ex, int wid)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_SetRowHeight(ulong dwID, int SheetNo, int y, double PointHigt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetColWidth(ulong dwID, int sno, int col)
    {
        throw new NotImplementedException();
    }

    internal unsafe static double XP_GetRowHeight(ulong dwID, int sno, int row)
    {
        throw new NotImplementedException();
    }
}
