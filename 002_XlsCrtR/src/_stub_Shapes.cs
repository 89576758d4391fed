// TEMPORARY compile stub: replaced by EngineShapes.cs.
using System;

unsafe internal partial class Module1
{
    internal unsafe static int XP_GetShapeCnt(ulong dwID, int SheetNo, int* SCnt)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetShapeType(ulong dwID, int SheetNo, int* nType, int lOffset)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetShapeData(ulong dwID, int SheetNo, int lOffset, SHAPEDATA_t* pShape, SHAPEPOS_t* pSpPos)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetTextBox(ulong dwID, int SheetNo, int lOffset, int lNextPos, TEXTBOX_t* pTxtBox)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetTextData(ulong dwID, int SheetNo, int lOffset, TEXTDATA_t* pTxtData)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetObjectData(ulong dwID, int SheetNo, int lOffset, IStorage** lpStorage, int nObjFlg)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_DrawImageFile(ulong dwID, int nSheetNo, int ImageNo, tagIMGPROP* prop, sbyte* szImageFileName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_DrawImage(ulong dwID, int nSheetNo, int ImageNo, tagIMGPROP* prop, byte* ImgBuff, uint dwImgLength)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_DrawShape(ulong dwID, int nSheetNo, int ShapeID, tagIMGPROP* prop)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_GetImageBinary(ulong dwID, int nSheetNo, int nIndex, byte* pImage, int* iType, char* wszOutputFileName)
    {
        throw new NotImplementedException();
    }

    internal unsafe static int XP_ReleaseShapeInfo(ulong dwID)
    {
        throw new NotImplementedException();
    }
}
