// Shapes and pictures: inserting pictures and auto-shapes, and listing a sheet's shapes for the PDF renderer (XlsView).
// Conventions settled here:
// - A sheet's shape list: the drawing's shapes in file order, groups flattened (their members in the group's place; .xlsx group members
//   by kind: shapes, connectors, pictures, then sub-groups), .xls cell comments left out. lOffset = 0-based index in that list; the list
//   is kept per book until XP_ReleaseShapeInfo or a shape is added to the sheet. lNextPos (XP_GetTextBox) is not used.
// - FigureNo / ShapeID = OfficeArt shape type (MSOSPT): 1 rectangle, 2 round rectangle, 3 ellipse, 4 diamond, 5 triangle, 6 right triangle,
//   7 parallelogram, 8 trapezoid, 9 hexagon, 10 octagon, 11 plus, 16 cube, 20 line, 21 plaque, 22 can, 56 pentagon, 65 folded corner,
//   75 picture, 84 bevel, 85/86 left/right bracket, 176 alternate process, 185 bracket pair, 186 brace pair, 202 text box, and the others
//   of s_ShpMso; .xlsx presets map to these numbers, an unknown preset or a free form gives 0.
// - BlipNo and XP_GetImageBinary's nIndex: 1-based index in the book's picture list (IWorkbook.GetAllPictures, book-wide like the .xls
//   blip store); 0 = no picture. XP_GetImageBinary returns the byte count (pImage null: only the count) and *iType = NPOI PictureType
//   (2 EMF, 3 WMF, 4 PICT, 5 JPEG, 6 PNG, 7 DIB); with wszOutputFileName the bytes go to that file instead of pImage.
// - ImageNo (XP_DrawImage/File) = picture type as above, 0 = taken from the bytes; BMP/DIB (7) and other bitmaps (GIF, TIFF) become PNG.
// - Colours read (SHAPEDATA_t) are RGB 0x00BBGGRR and ColorType is always 0: palette and theme colours are resolved (.xlsx colour
//   transforms such as lumMod are not applied). Colours given (tagIMGPROP): dwColorType 0 = RGB 0x00BBGGRR, 1 = palette index (8-63).
// - Line: LineWidth / dwLineWidth in EMU (12700 = 1 pt); LinePattern 1 = line, 0 = no line; dwLineWidth 0 = no line.
//   LineDash = MSOLINEDASHING (0 solid, 1 dash, 2 dot, 3 dash-dot, 4 dash-dot-dot, 5 square dot, 6 dash, 7 long dash, 8 dash-dot,
//   9 long dash-dot, 10 long dash-dot-dot); LineStyle = MSOLINESTYLE (0 single, 1 double, 2 thick-thin, 3 thin-thick, 4 triple).
//   Arrow style = MSOLINEEND (0 none, 1 triangle, 2 stealth, 3 diamond, 4 oval, 5 open); arrow size = width * 0x10 + length * 0x40
//   (0 narrow/short, 1 medium, 2 wide/long), as xlArrowSize.
// - Fill: NoFillFlg / bNoFill; FillColor (PatFcolor, GradFcolor) and PatBcolor / GradBcolor; FillEffect = OfficeArt fill type (0 solid,
//   1 pattern, 3 picture, 7 gradient; the .xls shades 4-8 read as 7). Inserted shapes get the fill of wFillEffect (others: solid) from
//   dwForeColor (to dwBackColor) unless bNoFill; pictures get no fill. HalfClsFlg / bHalfTrans = 50 % opaque (.xls fillOpacity 0x8000,
//   .xlsx alpha 50000 on the fill's colours). PatternNo / wPatternNo = Excel cell pattern 2-18 (.xls: an 8x8 PNG fillBlip, foreground
//   white on black; .xlsx: prstPattern by s_ShpPatt). Picture fill: strBitmapFile in, BlipNo of its picture out (.xls fillBlip, .xlsx blipFill).
// - Gradient: Gradation / wGradation = xlGradationType style (1 horizontal, 2 vertical, 3 diagonal up, 4 diagonal down, 5 from a corner,
//   6 from the centre), Variation / dwVariation 1-4 (centre: 1-2) as XlsGradation draws them from colour 1 (fore) to colour 2 (back).
//   .xls as Excel's fill-effects dialog: fillType 7 with fillAngle 0, -90, -135, -45 (180 degrees more swaps variations 1 and 2) and
//   fillFocus 100, 0, 50, -50 by variation; corner and centre fillType 5 with fillToLeft/Top/Right/Bottom at the corner (variation - 1:
//   bit 0 right, bit 1 bottom) or 0.5, fillFocus 100 (centre variation 2: 0). .xlsx gradFill: lin ang 90, 0, 45, 135 (variations 2 and
//   4: +180) scaled, stops colour 1, 2 (variation 3: 1, 2, 1; 4: 2, 1, 2); corner and centre path rect, fillToRect at the corner or the
//   centre, stops 1, 2 (centre variation 2: 2, 1, which reads back as variation 1 with the colours swapped).
// - Angle / wAngle in degrees clockwise. ArrowDirect = flip bits (1 horizontal, 2 vertical). YelowPoint(2) = adjust values in 1/21600
//   (the shape's default when the file has none). TxtBoxMrg = text margins left, top, right, bottom in EMU (rcMargin the same; all 0 = default).
// - Anchor (SHAPEPOS_t, tagIMGPROP): column + 1/1024 of its width, row + 1/256 of its height, from the start corner to the end corner:
//   a flipped shape has its start after its end (a line runs from start to end). An inserted shape whose end lies before its start is flipped.
// - TEXTBOX_t in TXO codes: alcH 1 left, 2 center, 3 right, 4 justify, 7 distributed; alcV 1 top, 2 center, 3 bottom, 4 justify,
//   7 distributed; rot 0 none, 1 stacked, 2 90° counter-clockwise, 3 90° clockwise (.xls: always 0); SpaceFlg = the text wraps;
//   cbRuns = number of runs (StrFirst / FntNo entries). A shape without text gives errNoData. .xlsx runs get fonts found or created in
//   the book's font table (colour = nearest palette index); paragraphs and line breaks are '\n'.
// - tagIMGPROP text settings (DrawShape): nTextAlign, nTextAnchor, nTextRot in the TXO codes above (0 = default), strFontName, nFontPoint,
//   nFontColor (palette), nFontStyle (1 bold, 2 italic, 4 strikeout), nFontULine (1 single, 2 double) for the text typed later
//   (.xlsx: the first paragraph; .xls: the text box's alignment only).
// - XP_GetObjectData: embedded OLE objects cannot be given as IStorage in managed code: errNoData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ExcelCreator;
using NPOI.DDF;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.OpenXml4Net.OPC;
using NPOI.OpenXmlFormats.Dml;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xdr = NPOI.OpenXmlFormats.Dml.Spreadsheet;

unsafe internal partial class Module1
{
    internal partial class XlsBook
    {
        /// <summary>Shape lists by sheet (XP_GetShape*), dropped by XP_ReleaseShapeInfo.</summary>
        public Dictionary<ISheet, List<ShpItem>> Shapes;
        /// <summary>An .xlsx shape got a picture fill (ShpBlipFillX on close).</summary>
        public bool BlipFillX;
    }

    /// <summary>One listed shape.</summary>
    internal sealed class ShpItem
    {
        /// <summary>HSSFShape, or the .xlsx CT_Shape / CT_Connector / CT_Picture, or another XSSFShape.</summary>
        public object Shape;
        /// <summary>HSSFClientAnchor / XSSFClientAnchor of the shape or of its top-level group.</summary>
        public object Anchor;
        /// <summary>Group members: x1, y1, x2, y2 as fractions of the group's anchor; else null.</summary>
        public double[] Frac;
        /// <summary>
        /// .xlsx: the drawing whose relations hold the shape's pictures.
        /// </summary>
        public XSSFDrawing Drawing;
        /// <summary>.xls: the shape's escher container.</summary>
        public EscherContainerRecord Sp;
        /// <summary>
        /// MSOSPT number; 0 when unknown.
        /// </summary>
        public short Type;
    }

    /// <summary>MSOSPT shape types and the .xlsx presets they map to (besides 20 line, 75 picture, 202 text box).</summary>
    private static readonly int[] s_ShpMso = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 15, 16, 19, 21, 22, 23, 56, 65, 66, 67, 68, 73, 74,
        84, 85, 86, 87, 88, 96, 109, 110, 116, 120, 176, 183, 184, 185, 186 };

    /// <summary>
    /// Parallel to s_ShpMso: entry k is the preset for s_ShpMso[k].
    /// </summary>
    private static readonly ST_ShapeType[] s_ShpSt = { ST_ShapeType.rect, ST_ShapeType.roundRect, ST_ShapeType.ellipse, ST_ShapeType.diamond,
        ST_ShapeType.triangle, ST_ShapeType.rtTriangle, ST_ShapeType.parallelogram, ST_ShapeType.trapezoid, ST_ShapeType.hexagon,
        ST_ShapeType.octagon, ST_ShapeType.plus, ST_ShapeType.star5, ST_ShapeType.rightArrow, ST_ShapeType.homePlate, ST_ShapeType.cube,
        ST_ShapeType.arc, ST_ShapeType.plaque, ST_ShapeType.can, ST_ShapeType.donut, ST_ShapeType.pentagon, ST_ShapeType.foldedCorner,
        ST_ShapeType.leftArrow, ST_ShapeType.downArrow, ST_ShapeType.upArrow, ST_ShapeType.lightningBolt, ST_ShapeType.heart,
        ST_ShapeType.bevel, ST_ShapeType.leftBracket, ST_ShapeType.rightBracket, ST_ShapeType.leftBrace, ST_ShapeType.rightBrace,
        ST_ShapeType.smileyFace, ST_ShapeType.flowChartProcess, ST_ShapeType.flowChartDecision, ST_ShapeType.flowChartTerminator,
        ST_ShapeType.flowChartConnector, ST_ShapeType.flowChartAlternateProcess, ST_ShapeType.sun, ST_ShapeType.moon,
        ST_ShapeType.bracketPair, ST_ShapeType.bracePair };

    /// <summary>.xlsx dash presets by MSOLINEDASHING.</summary>
    private static readonly ST_PresetLineDashVal[] s_ShpDash = { ST_PresetLineDashVal.solid, ST_PresetLineDashVal.sysDash,
        ST_PresetLineDashVal.sysDot, ST_PresetLineDashVal.sysDashDot, ST_PresetLineDashVal.sysDashDotDot, ST_PresetLineDashVal.dot,
        ST_PresetLineDashVal.dash, ST_PresetLineDashVal.lgDash, ST_PresetLineDashVal.dashDot, ST_PresetLineDashVal.lgDashDot,
        ST_PresetLineDashVal.lgDashDotDot };

    /// <summary>TXO codes by ST_TextAlignType, ST_TextAnchoringType and ST_TextVerticalType.</summary>
    private static readonly int[] s_ShpAlgn = { 1, 2, 3, 4, 4, 7, 7 }, s_ShpAnchor = { 1, 2, 3, 4, 7 }, s_ShpVert = { 0, 3, 2, 1, 1, 3, 1 };

    /// <summary>Office theme colours (lt1, dk1, lt2, dk2, accent1-6, hlink, folHlink) for books without a theme.</summary>
    private static readonly int[] s_ShpTheme = { 0xFFFFFF, 0, 0xE1ECEE, 0x7D491F, 0xBD814F, 0x4D50C0, 0x59BB9B, 0xA26480, 0xC6AC4B, 0x4696F7,
        0xFF0000, 0x800080 };

    /// <summary>Excel cell patterns 2-18: 8x8 bits (top row first, 1 = foreground) and the .xlsx presets they map to.</summary>
    private static readonly ulong[] s_ShpPatBits = { 0xAA55AA55AA55AA55, 0xEEBBEEBBEEBBEEBB, 0x8822882288228822, 0xFFFF0000FFFF0000,
        0xCCCCCCCCCCCCCCCC, 0x993366CC993366CC, 0xCC663399CC663399, 0xCCCC3333CCCC3333, 0xCCFF33FFCCFF33FF, 0xFF000000FF000000,
        0x8888888888888888, 0x1122448811224488, 0x8844221188442211, 0xFF888888FF888888, 0x8855225588552255, 0x8000080080000800,
        0x8000000008000000 };

    /// <summary>
    /// Parallel to s_ShpPatBits: entry k is pattern k + 2.
    /// </summary>
    private static readonly ST_PresetPatternVal[] s_ShpPatt = { ST_PresetPatternVal.pct50, ST_PresetPatternVal.pct75, ST_PresetPatternVal.pct25,
        ST_PresetPatternVal.dkHorz, ST_PresetPatternVal.dkVert, ST_PresetPatternVal.dkDnDiag, ST_PresetPatternVal.dkUpDiag, ST_PresetPatternVal.smCheck,
        ST_PresetPatternVal.trellis, ST_PresetPatternVal.ltHorz, ST_PresetPatternVal.ltVert, ST_PresetPatternVal.ltDnDiag, ST_PresetPatternVal.ltUpDiag,
        ST_PresetPatternVal.smGrid, ST_PresetPatternVal.diagCross, ST_PresetPatternVal.pct10, ST_PresetPatternVal.pct5 };

    /// <summary>Linear gradient styles 1-4: .xls fillAngle, .xlsx lin angle (degrees); .xls fillFocus by variation 1-4.</summary>
    private static readonly int[] s_ShpGradAng = { 0, -90, -135, -45 }, s_ShpGradLin = { 90, 0, 45, 135 }, s_ShpGradFocus = { 100, 0, 50, -50 };

    internal static int XP_GetShapeCnt(ulong dwID, int SheetNo, int* SCnt)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret == 0)
            *SCnt = ShpList(book, sheet).Count;
        return ret;
    }

    internal static int XP_GetShapeType(ulong dwID, int SheetNo, int* nType, int lOffset)
    {
        XlsBook book;
        ISheet sheet;
        ShpItem it;
        int ret = ShpGet(dwID, SheetNo, lOffset, out book, out sheet, out it);
        if (ret == 0)
            *nType = it.Type;
        return ret;
    }

    internal static int XP_GetShapeData(ulong dwID, int SheetNo, int lOffset, SHAPEDATA_t* pShape, SHAPEPOS_t* pSpPos)
    {
        XlsBook book;
        ISheet sheet;
        ShpItem it;
        int ret = ShpGet(dwID, SheetNo, lOffset, out book, out sheet, out it);
        if (ret != 0)
            return ret;
        SHAPEDATA_t d = new SHAPEDATA_t();
        d.FigureNo = it.Type;
        uint v1 = 0, v2 = 0;
        // Defaults for the shape type are set first. ShpReadH and ShpReadX override them only with
        // values the file has.
        GetDefaultAdjustValues((ushort)((it.Type << 4) | 2), &v1, &v2);
        d.YelowPoint = (int)v1;
        d.YelowPoint2 = (int)v2;
        // 91440 EMU (0.1 inch) left and right, 45720 EMU (0.05 inch) top and bottom, unless the
        // shape sets margins.
        d.TxtBoxMrg = new tagRECT { left = 91440, top = 45720, right = 91440, bottom = 45720 };
        if (it.Shape is HSSFShape)
            ShpReadH(book, it, ref d);
        else
            ShpReadX(book, it, ref d);
        if (pShape != null)
            *pShape = d;
        if (pSpPos != null)
            *pSpPos = ShpPos(book, sheet, it, d.ArrowDirect);
        return 0;
    }

    internal static int XP_GetTextBox(ulong dwID, int SheetNo, int lOffset, int lNextPos, TEXTBOX_t* pTxtBox)
    {
        string text;
        List<short> first, fonts;
        TEXTBOX_t box;
        int ret = ShpText(dwID, SheetNo, lOffset, out text, out first, out fonts, out box);
        if (ret == 0)
            *pTxtBox = box;
        return ret;
    }

    internal static int XP_GetTextData(ulong dwID, int SheetNo, int lOffset, TEXTDATA_t* pTxtData)
    {
        string text;
        List<short> first, fonts;
        TEXTBOX_t box;
        int ret = ShpText(dwID, SheetNo, lOffset, out text, out first, out fonts, out box);
        if (ret != 0)
            return ret;
        CopyStr(text, pTxtData->strText, text.Length + 1);
        for (int i = 0; i < first.Count; i++)
        {
            // The caller's arrays need room for cbRuns entries, as XP_GetTextBox reports.
            if (pTxtData->StrFirst != null)
                pTxtData->StrFirst[i] = first[i];
            if (pTxtData->FntNo != null)
                pTxtData->FntNo[i] = fonts[i];
        }
        return 0;
    }

    internal static int XP_GetObjectData(ulong dwID, int SheetNo, int lOffset, IStorage** lpStorage, int nObjFlg)
    {
        XlsBook book;
        ISheet sheet;
        ShpItem it;
        int ret = ShpGet(dwID, SheetNo, lOffset, out book, out sheet, out it);
        if (lpStorage != null)
            *lpStorage = null;
        // lpStorage is always cleared. Even a valid lOffset gives errNoData.
        return ret != 0 ? ret : Err(xlErrorNo.errNoData);
    }

    internal static int XP_DrawImageFile(ulong dwID, int nSheetNo, int ImageNo, tagIMGPROP* prop, sbyte* szImageFileName)
    {
        XlsBook book;
        ISheet sheet;
        int[] a;
        int flip;
        int ret = ShpBegin(dwID, nSheetNo, prop, out book, out sheet, out a, out flip);
        if (ret != 0)
            return ret;
        byte[] data;
        try
        {
            data = File.ReadAllBytes(Str(szImageFileName));
        }
        catch (Exception)
        {
            return Err(xlErrorNo.errDontOpen);
        }
        return ShpDrawImage(book, sheet, ImageNo, prop, a, flip, data);
    }

    internal static int XP_DrawImage(ulong dwID, int nSheetNo, int ImageNo, tagIMGPROP* prop, byte* ImgBuff, uint dwImgLength)
    {
        XlsBook book;
        ISheet sheet;
        int[] a;
        int flip;
        int ret = ShpBegin(dwID, nSheetNo, prop, out book, out sheet, out a, out flip);
        if (ret != 0)
            return ret;
        if (ImgBuff == null || dwImgLength == 0)
            return Err(xlErrorNo.errParam);
        byte[] data = new byte[dwImgLength];
        // NPOI takes a managed array, so the caller's buffer is copied.
        Marshal.Copy((IntPtr)ImgBuff, data, 0, data.Length);
        return ShpDrawImage(book, sheet, ImageNo, prop, a, flip, data);
    }

    internal static int XP_DrawShape(ulong dwID, int nSheetNo, int ShapeID, tagIMGPROP* prop)
    {
        XlsBook book;
        ISheet sheet;
        int[] a;
        int flip;
        int ret = ShpBegin(dwID, nSheetNo, prop, out book, out sheet, out a, out flip);
        if (ret != 0)
            return ret;
        int k = Array.IndexOf(s_ShpMso, ShapeID);
        // Lines (20) and text boxes (202) are not in s_ShpMso, so k is -1 for them. k is used only
        // for other shapes.
        if (k < 0 && ShapeID != 20 && ShapeID != 202 || prop->wFillEffect == 1 && (prop->wPatternNo < 2 || prop->wPatternNo > 18)
            || prop->wFillEffect == 7 && (prop->wGradation < 1 || prop->wGradation > 6 || prop->dwVariation < 1 || prop->dwVariation > 4))
            return Err(xlErrorNo.errParam);
        // A fill picture is added only for a picture fill, or for a pattern fill on .xls. .xlsx
        // patterns use prstPattern. -1 means no picture and -2 means the file could not be read.
        int blip = prop->bNoFill == 0 && (prop->wFillEffect == 1 && sheet is HSSFSheet || prop->wFillEffect == 3) ? ShpFillPicture(book, prop) : -1;
        if (blip < -1)
            return Err(xlErrorNo.errDontOpen);
        object shape;
        if (sheet is HSSFSheet)
        {
            HSSFPatriarch pat = (HSSFPatriarch)sheet.CreateDrawingPatriarch();
            HSSFClientAnchor an = new HSSFClientAnchor(a[1], a[3], a[5], a[7], a[0], a[2], a[4], a[6]);
            // A text box gets its type from CreateTextbox. Other shapes are set to ShapeID.
            HSSFSimpleShape s = ShapeID == 202 ? pat.CreateTextbox(an) : pat.CreateSimpleShape(an);
            if (ShapeID != 202)
                s.ShapeType = ShapeID;
            shape = s;
        }
        else
        {
            XSSFDrawing d = (XSSFDrawing)sheet.CreateDrawingPatriarch();
            XSSFClientAnchor an = ShpAnchorX(sheet, a);
            if (ShapeID == 20)
            {
                XSSFConnector c = d.CreateConnector(an);
                // straightConnector1 reads back as 20 in ShpItemX.
                c.ShapeType = ST_ShapeType.straightConnector1;
                shape = c.GetCTConnector();
            }
            else
            {
                Xdr.CT_Shape s = (ShapeID == 202 ? d.CreateTextbox(an) : d.CreateSimpleShape(an)).GetCTShape();
                if (ShapeID == 202)
                    s.nvSpPr.cNvSpPr.txBox = true;
                else
                    s.spPr.prstGeom.prst = s_ShpSt[k];
                shape = s;
            }
        }
        // Lines get no fill.
        ShpApply(book, sheet, shape, prop, flip, ShapeID != 20, blip);
        return 0;
    }

    internal static int XP_GetImageBinary(ulong dwID, int nSheetNo, int nIndex, byte* pImage, int* iType, char* wszOutputFileName)
    {
        XlsBook book;
        ISheet sheet;
        int ret = GetSheet(dwID, nSheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        // The index is book-wide. nSheetNo is only checked.
        IList pics = book.Book.GetAllPictures();
        if (nIndex < 1 || nIndex > pics.Count)
            return Err(xlErrorNo.errParam);
        IPictureData pic = (IPictureData)pics[nIndex - 1];
        byte[] data = pic.Data;
        if (iType != null)
            *iType = (int)pic.PictureType;
        string file = Str(wszOutputFileName);
        // A file name takes precedence over pImage. pImage needs room for the returned count,
        // which a call with pImage null gives.
        if (!string.IsNullOrEmpty(file))
        {
            try
            {
                File.WriteAllBytes(file, data);
            }
            catch (Exception)
            {
                return Err(xlErrorNo.errWrite);
            }
        }
        else if (pImage != null)
            Marshal.Copy(data, 0, (IntPtr)pImage, data.Length);
        return data.Length;
    }

    internal static int XP_ReleaseShapeInfo(ulong dwID)
    {
        XlsBook book;
        int ret = GetBook(dwID, out book);
        if (ret == 0)
            book.Shapes = null;
        return ret;
    }

    /// <summary>The book, sheet and listed shape lOffset.</summary>
    private static int ShpGet(ulong dwID, int SheetNo, int lOffset, out XlsBook book, out ISheet sheet, out ShpItem it)
    {
        it = null;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        List<ShpItem> list = ShpList(book, sheet);
        if (lOffset < 0 || lOffset >= list.Count)
            return Err(xlErrorNo.errParam);
        it = list[lOffset];
        return 0;
    }

    /// <summary>The sheet's shape list (cached in the book).</summary>
    private static List<ShpItem> ShpList(XlsBook book, ISheet sheet)
    {
        if (book.Shapes == null)
            book.Shapes = new Dictionary<ISheet, List<ShpItem>>();
        List<ShpItem> list;
        if (book.Shapes.TryGetValue(sheet, out list))
            return list;
        list = new List<ShpItem>();
        if (sheet is HSSFSheet)
        {
            HSSFPatriarch pat = sheet.DrawingPatriarch as HSSFPatriarch;
            if (pat != null)
                ShpAddH(list, ShpSpMap((HSSFSheet)sheet), pat.Children, null, null, null);
        }
        else
        {
            // GetShapes also returns the members of groups (with the group's anchor): they are left to their group.
            XSSFDrawing d = ((XSSFSheet)sheet).GetDrawingPatriarch();
            List<XSSFShape> shapes = d != null ? d.GetShapes() : new List<XSSFShape>();
            HashSet<object> members = new HashSet<object>();
            foreach (XSSFShape s in shapes)
            {
                if (s is XSSFShapeGroup)
                    ShpAddX(null, d, ((XSSFShapeGroup)s).GetCTGroupShape(), null, null, members);
            }
            foreach (XSSFShape s in shapes)
            {
                XSSFClientAnchor a = s.GetAnchor() as XSSFClientAnchor;
                Xdr.CT_OneCellAnchor one = s.cellanchor as Xdr.CT_OneCellAnchor;
                // A one-cell anchor is turned into a two-cell anchor whose end is its from cell
                // plus its extent.
                if (one != null && one.ext != null)
                    a = ShpAnchorX(book, sheet, one.from, one.ext);
                // members holds the CT objects from the groups' own lists, and the lookup matches
                // by reference. So each wrapper is turned into its CT object before it is looked
                // up.
                object ct = s is XSSFShapeGroup ? ((XSSFShapeGroup)s).GetCTGroupShape() : s is XSSFSimpleShape ? ((XSSFSimpleShape)s).GetCTShape()
                    : s is XSSFConnector ? ((XSSFConnector)s).GetCTConnector() : s is XSSFPicture ? ((XSSFPicture)s).GetCTPicture() : (object)s;
                // Shapes with neither a two-cell anchor nor a one-cell anchor with an extent are
                // left out of the list. So are group members.
                if (a == null || members.Contains(ct))
                    continue;
                if (ct is Xdr.CT_GroupShape)
                    ShpAddX(list, d, (Xdr.CT_GroupShape)ct, a, new double[] { 0, 0, 1, 1 }, null);
                else
                    list.Add(ShpItemX(d, ct, a, null));
            }
        }
        // The list is cached even when empty. ShpBegin or XP_ReleaseShapeInfo drops it.
        book.Shapes[sheet] = list;
        return list;
    }

    /// <summary>The .xls escher containers of the sheet's shapes by shape id.</summary>
    private static Dictionary<int, EscherContainerRecord> ShpSpMap(HSSFSheet sheet)
    {
        Dictionary<int, EscherContainerRecord> map = new Dictionary<int, EscherContainerRecord>();
        EscherAggregate agg = sheet.Sheet.FindFirstRecordBySid(EscherAggregate.sid) as EscherAggregate;
        if (agg != null)
            ShpSpMap(agg.GetEscherContainer(), map);
        return map;
    }

    private static void ShpSpMap(EscherContainerRecord c, Dictionary<int, EscherContainerRecord> map)
    {
        EscherSpRecord sp = c == null ? null : c.GetChildById(EscherSpRecord.RECORD_ID) as EscherSpRecord;
        if (sp != null)
            map[sp.ShapeId] = c;
        if (c != null)
            foreach (EscherContainerRecord child in c.ChildContainers)
                ShpSpMap(child, map);
    }

    /// <summary>
    /// Adds the .xls shapes; group members get the top-level group's anchor and their box (fractions of it) from the group's box and
    /// child coordinates.
    /// </summary>
    private static void ShpAddH(List<ShpItem> list, Dictionary<int, EscherContainerRecord> map, IList<HSSFShape> shapes, HSSFClientAnchor top,
        double[] box, long[] coords)
    {
        foreach (HSSFShape s in shapes)
        {
            if (s is HSSFComment)
                continue;
            // Group members take the top-level group's anchor. Their own box is in frac.
            HSSFClientAnchor anchor = top ?? s.Anchor as HSSFClientAnchor;
            HSSFChildAnchor c = s.Anchor as HSSFChildAnchor;
            // Only members with a child anchor get fractions. A top-level shape has frac null.
            double[] frac = top == null || c == null ? null : ShpFrac(box, coords, c.Dx1, c.Dy1, c.Dx2, c.Dy2);
            HSSFShapeGroup g = s as HSSFShapeGroup;
            if (g != null)
            {
                // Groups are not listed. Their children use the group's own child coordinates.
                ShpAddH(list, map, g.Children, anchor, frac ?? new double[] { 0, 0, 1, 1 }, new long[] { g.X1, g.Y1, g.X2, g.Y2 });
                continue;
            }
            EscherContainerRecord sp;
            // A shape without a container reads as type 0 with default properties.
            map.TryGetValue(s.ShapeId, out sp);
            EscherSpRecord rec = sp == null ? null : sp.GetChildById(EscherSpRecord.RECORD_ID) as EscherSpRecord;
            list.Add(new ShpItem { Shape = s, Anchor = anchor, Frac = frac, Sp = sp, Type = rec != null ? rec.ShapeType : (short)0 });
        }
    }

    /// <summary>Adds the members of an .xlsx group whose box (fractions of the top-level anchor a) is box; with members, only collects them.</summary>
    private static void ShpAddX(List<ShpItem> list, XSSFDrawing d, Xdr.CT_GroupShape g, XSSFClientAnchor a, double[] box, HashSet<object> members)
    {
        CT_GroupTransform2D t = g.grpSpPr == null ? null : g.grpSpPr.xfrm;
        // Without child coordinates, ShpFrac returns box unchanged: members fill their group's
        // box.
        long[] c = t == null || t.chOff == null || t.chExt == null ? null
            : new long[] { t.chOff.x, t.chOff.y, t.chOff.x + t.chExt.cx, t.chOff.y + t.chExt.cy };
        List<object> items = new List<object>();
        items.AddRange(g.Shapes ?? new List<Xdr.CT_Shape>());
        items.AddRange(g.Connectors ?? new List<Xdr.CT_Connector>());
        items.AddRange(g.Pictures ?? new List<Xdr.CT_Picture>());
        foreach (object ct in items)
        {
            Xdr.CT_ShapeProperties pr;
            Xdr.CT_ShapeStyle st;
            ShpCT(ct, out pr, out st);
            if (members != null)
                members.Add(ct);
            else
                list.Add(ShpItemX(d, ct, a, ShpFrac(box, c, pr == null ? null : pr.xfrm)));
        }
        foreach (Xdr.CT_GroupShape s in g.Groups ?? new List<Xdr.CT_GroupShape>())
        {
            CT_GroupTransform2D x = s.grpSpPr == null ? null : s.grpSpPr.xfrm;
            if (members != null)
                members.Add(s);
            // A sub-group's box is its off/ext in the parent's child coordinates. When only
            // collecting, box is not used.
            ShpAddX(list, d, s, a, members != null || x == null || x.off == null || x.ext == null ? box
                : ShpFrac(box, c, x.off.x, x.off.y, x.off.x + x.ext.cx, x.off.y + x.ext.cy), members);
        }
    }

    private static double[] ShpFrac(double[] box, long[] c, CT_Transform2D x)
    {
        return x == null || x.off == null || x.ext == null ? box : ShpFrac(box, c, x.off.x, x.off.y, x.off.x + x.ext.cx, x.off.y + x.ext.cy);
    }

    /// <summary>The box x1, y1, x2, y2 given in the child coordinates c of a group whose box is box.</summary>
    private static double[] ShpFrac(double[] box, long[] c, long x1, long y1, long x2, long y2)
    {
        // An empty or inverted child extent gives the group's box unchanged.
        if (c == null || c[2] <= c[0] || c[3] <= c[1])
            return box;
        // Example: box 0-1, child x 0-1000, member x 250-750 gives 0.25-0.75.
        double w = (box[2] - box[0]) / (c[2] - c[0]), h = (box[3] - box[1]) / (c[3] - c[1]);
        return new double[] { box[0] + (x1 - c[0]) * w, box[1] + (y1 - c[1]) * h, box[0] + (x2 - c[0]) * w, box[1] + (y2 - c[1]) * h };
    }

    /// <summary>An .xlsx list entry; its type from the text box flag, the preset or the kind.</summary>
    private static ShpItem ShpItemX(XSSFDrawing d, object ct, XSSFClientAnchor a, double[] frac)
    {
        Xdr.CT_ShapeProperties pr;
        Xdr.CT_ShapeStyle st;
        ShpCT(ct, out pr, out st);
        Xdr.CT_Shape sp = ct as Xdr.CT_Shape;
        short type = 0;
        if (ct is Xdr.CT_Picture)
            type = 75;
        else if (sp != null && sp.nvSpPr != null && sp.nvSpPr.cNvSpPr != null && sp.nvSpPr.cNvSpPr.txBox)
            type = 202;
        else if (pr != null && pr.prstGeom != null)
        {
            ST_ShapeType p = pr.prstGeom.prst;
            int k = Array.IndexOf(s_ShpSt, p);
            // A line or straight connector is 20. A preset not in s_ShpSt gives 0.
            type = (short)(p == ST_ShapeType.line || p == ST_ShapeType.straightConnector1 ? 20 : k >= 0 ? s_ShpMso[k] : 0);
        }
        return new ShpItem { Shape = ct, Anchor = a, Frac = frac, Drawing = d, Type = type };
    }

    /// <summary>The shape properties and style of an .xlsx shape, connector or picture (else null).</summary>
    private static void ShpCT(object ct, out Xdr.CT_ShapeProperties pr, out Xdr.CT_ShapeStyle st)
    {
        Xdr.CT_Shape s = ct as Xdr.CT_Shape;
        Xdr.CT_Connector c = ct as Xdr.CT_Connector;
        Xdr.CT_Picture p = ct as Xdr.CT_Picture;
        pr = s != null ? s.spPr : c != null ? c.spPr : p != null ? p.spPr : null;
        st = s != null ? s.style : c != null ? c.style : p != null ? p.style : null;
    }

    /// <summary>An escher property's value, or def.</summary>
    private static int ShpProp(EscherOptRecord o, int id, int def)
    {
        EscherSimpleProperty p = o == null ? null : o.Lookup(id) as EscherSimpleProperty;
        return p != null ? p.PropertyValue : def;
    }

    /// <summary>Fills the line, fill, rotation, flips, adjust values, margins and picture of an .xls shape.</summary>
    private static void ShpReadH(XlsBook book, ShpItem it, ref SHAPEDATA_t d)
    {
        EscherOptRecord o = it.Sp == null ? null : it.Sp.GetChildById(EscherOptRecord.RECORD_ID) as EscherOptRecord;
        EscherSpRecord sp = it.Sp == null ? null : it.Sp.GetChildById(EscherSpRecord.RECORD_ID) as EscherSpRecord;
        int lb = ShpProp(o, 0x1FF, 0), fb = ShpProp(o, 0x1BF, 0);
        // If the use bit 0x80000 is clear, the line flag is not set and the default, a line,
        // holds. If it is set, bit 8 decides. 1104 writes 0x80008 (line) or 0x80000 (no line).
        d.LinePattern = (lb & 0x80000) == 0 || (lb & 8) != 0 ? 1 : 0;
        d.LineColor = d.LineFcolor = ShpHColor(book, ShpProp(o, 0x1C0, 0), 0);
        d.LineBcolor = ShpHColor(book, ShpProp(o, 0x1C2, 0xFFFFFF), 0xFFFFFF);
        // 9525 EMU (0.75 pt) is the width used when the file gives none. No line gives width 0.
        d.LineWidth = d.LinePattern != 0 ? ShpProp(o, 0x1CB, 9525) : 0;
        d.LineStyle = ShpProp(o, 0x1CD, 0);
        d.LineDash = ShpProp(o, 0x1CE, 0);
        d.SArrowStyl = ShpProp(o, 0x1D0, 0);
        d.EArrowStyl = ShpProp(o, 0x1D1, 0);
        // Width and length default to 1 (medium) when the file has none. Example: wide (2) and
        // medium (1) give 2 * 0x10 + 1 * 0x40 = 0x60.
        d.SArrowSize = d.SArrowStyl != 0 ? ShpProp(o, 0x1D2, 1) * 0x10 + ShpProp(o, 0x1D3, 1) * 0x40 : 0;
        d.EArrowSize = d.EArrowStyl != 0 ? ShpProp(o, 0x1D4, 1) * 0x10 + ShpProp(o, 0x1D5, 1) * 0x40 : 0;
        // Mirrors the line bits: no fill only when the use bit 0x100000 is set and the fill bit
        // 0x10 is clear. 1115 writes 0x100010 or 0x100000.
        d.NoFillFlg = (fb & 0x100000) != 0 && (fb & 0x10) == 0 ? 1 : 0;
        d.FillEffect = ShpProp(o, 0x180, 0);
        d.FillColor = d.PatFcolor = d.GradFcolor = ShpHColor(book, ShpProp(o, 0x181, 0xFFFFFF), 0xFFFFFF);
        d.PatBcolor = d.GradBcolor = ShpHColor(book, ShpProp(o, 0x183, 0xFFFFFF), 0xFFFFFF);
        // fillOpacity is 16.16 fixed. Anything below 1.0 (0x10000), not only 0x8000, reads as half
        // transparent.
        d.HalfClsFlg = ShpProp(o, 0x182, 0x10000) < 0x10000 ? 1 : 0;
        if (d.FillEffect == 1)
            d.PatternNo = ShpPatternNo(book, ShpProp(o, 0x186, 0));
        if (d.FillEffect >= 4 && d.FillEffect <= 8)
        {
            // 5 and 6 from a corner or the centre by fillToLeft/Top, the others linear by fillAngle in steps of 45 degrees and fillFocus
            int f = ShpProp(o, 0x18C, 0), l = ShpProp(o, 0x18D, 0), t = ShpProp(o, 0x18E, 0), k = ((ShpProp(o, 0x18B, 0) >> 16) % 360 + 382) / 45 % 8;
            // A fillType 5 whose fillToLeft lies strictly between 0 and 1.0 (0x10000) is the
            // centre form; 0 or 1.0 is a corner.
            bool centre = d.FillEffect == 6 || d.FillEffect == 5 && l > 0 && l < 0x10000;
            d.Gradation = centre ? 6 : d.FillEffect == 5 ? 5 : new[] { 1, 3, 2, 4 }[k & 3];
            // fillFocus 100, 0, 50, -50 are read back with midpoints as margins: above 75 is 1,
            // above 25 is 3, below -25 is 4, otherwise 2. For a corner, a nonzero fillToLeft adds
            // 1 and a nonzero fillToTop adds 2, so the bottom-right corner is variation 4.
            d.Variation = centre ? (f > 50 ? 1 : 2) : d.Gradation == 5 ? 1 + (l != 0 ? 1 : 0) + (t != 0 ? 2 : 0) : f > 75 ? 1 : f > 25 ? 3 : f < -25 ? 4 : 2;
            // Steps 1-4 are the four base angles plus 180 degrees, which swaps variations 1 and 2.
            // Example: 90 gives step 2, vertical, variation swapped. Variations 3 and 4 are
            // symmetric, so they stay.
            if (d.Gradation < 5 && d.Variation < 3 && k >= 1 && k <= 4)
                d.Variation = 3 - d.Variation;
            d.FillEffect = 7;
        }
        // The rotation is 16.16 fixed degrees, and the fraction is dropped. Example: 0x2D0000 is
        // 45.
        d.Angle = ShpProp(o, 4, 0) >> 16;
        d.ArrowDirect = sp == null ? 0 : ((sp.Flags & EscherSpRecord.FLAG_FLIPHORIZ) != 0 ? 1 : 0) | ((sp.Flags & EscherSpRecord.FLAG_FLIPVERT) != 0 ? 2 : 0);
        d.YelowPoint = ShpProp(o, 0x147, d.YelowPoint);
        d.YelowPoint2 = ShpProp(o, 0x148, d.YelowPoint2);
        d.TxtBoxMrg = new tagRECT { left = ShpProp(o, 0x81, 91440), top = ShpProp(o, 0x82, 45720), right = ShpProp(o, 0x83, 91440), bottom = ShpProp(o, 0x84, 45720) };
        // Both a picture fill and a pattern fill (555) keep their picture's 1-based index in
        // property 0x186.
        d.BlipNo = it.Shape is HSSFPicture ? ((HSSFPicture)it.Shape).PictureIndex : d.FillEffect == 3 ? ShpProp(o, 0x186, 0) : 0;
        d.OleFlg = it.Shape is HSSFObjectData ? 1 : 0;
    }

    /// <summary>Fills the line, fill, rotation, flips, adjust values, margins and picture of an .xlsx shape (line and fill from the style when the shape sets none).</summary>
    private static void ShpReadX(XlsBook book, ShpItem it, ref SHAPEDATA_t d)
    {
        Xdr.CT_ShapeProperties pr;
        Xdr.CT_ShapeStyle st;
        ShpCT(it.Shape, out pr, out st);
        if (pr == null)
            return;
        CT_LineProperties ln = pr.ln;
        CT_StyleMatrixReference lr = st == null ? null : st.lnRef, fr = st == null ? null : st.fillRef;
        if (ln != null && ln.solidFill != null)
            d.LineColor = ShpXColor(book, ln.solidFill.srgbClr, ln.solidFill.schemeClr, ln.solidFill.sysClr, ln.solidFill.prstClr, 0);
        else if (lr != null)
            d.LineColor = ShpXColor(book, lr.srgbClr, lr.schemeClr, lr.sysClr, lr.prstClr, 0);
        d.LineFcolor = d.LineColor;
        d.LineBcolor = 0xFFFFFF;
        d.LinePattern = ln != null && ln.noFill != null ? 0 : ln != null && (ln.solidFill != null || ln.gradFill != null || ln.pattFill != null)
            || lr != null && lr.idx > 0 ? 1 : 0;
        d.LineWidth = d.LinePattern == 0 ? 0 : ln != null && ln.w > 0 ? ln.w : 9525;
        if (ln != null)
        {
            // An unknown dash preset reads as solid (0).
            d.LineDash = ln.prstDash != null ? Math.Max(0, Array.IndexOf(s_ShpDash, ln.prstDash.val)) : 0;
            // The compound value minus one is taken as MSOLINESTYLE. 1181 adds the one back.
            d.LineStyle = ln.cmpdSpecified && ln.cmpd > ST_CompoundLine.sng ? (int)ln.cmpd - 1 : 0;
            ShpArrowX(ln.headEnd, out d.SArrowStyl, out d.SArrowSize);
            ShpArrowX(ln.tailEnd, out d.EArrowStyl, out d.EArrowSize);
        }
        // Connectors are always read as unfilled.
        if (pr.noFill != null || it.Shape is Xdr.CT_Connector)
            d.NoFillFlg = 1;
        else if (pr.solidFill != null)
        {
            d.FillColor = d.PatBcolor = ShpXColor(book, pr.solidFill.srgbClr, pr.solidFill.schemeClr, pr.solidFill.sysClr, pr.solidFill.prstClr, 0xFFFFFF);
            d.HalfClsFlg = ShpAlphaX(pr.solidFill.srgbClr);
        }
        else if (pr.gradFill != null && pr.gradFill.gsLst != null && pr.gradFill.gsLst.gs.Count > 0)
        {
            // path: from a corner or the centre by fillToRect; else linear by lin's angle in steps of 45 degrees (180 more: variation 2 or 4)
            List<CT_GradientStop> gs = pr.gradFill.gsLst.gs;
            // A path gradient without fillToRect gets an empty rect, which reads as the top-left
            // corner, variation 1.
            CT_RelativeRect r = pr.gradFill.path != null ? pr.gradFill.path.fillToRect ?? new CT_RelativeRect() : null;
            // lin ang is in 1/60000 degree, and +22 rounds to a 45-degree step. Example: 5400000
            // is 90 degrees; (90 + 22) / 45 = 2, style 1. 270 degrees gives 6, style 1 with k >=
            // 4, so variation 2.
            int k = ((pr.gradFill.lin != null ? pr.gradFill.lin.ang / 60000 : 0) + 22) / 45 % 8;
            // Three stops with the angle turned 180 degrees are variation 4 (2, 1, 2). Colour 1 is
            // then the middle stop and colour 2 the first.
            bool v4 = r == null && gs.Count == 3 && k >= 4;
            // With three stops (variation 3: 1, 2, 1), colour 2 is the middle stop. Otherwise it
            // is the last stop.
            CT_GradientStop g1 = gs[v4 ? 1 : 0], g2 = gs[v4 ? 0 : gs.Count == 3 ? 1 : gs.Count - 1];
            d.FillEffect = 7;
            d.FillColor = ShpXColor(book, g1.srgbClr, g1.schemeClr, g1.sysClr, g1.prstClr, 0xFFFFFF);
            d.PatBcolor = ShpXColor(book, g2.srgbClr, g2.schemeClr, g2.sysClr, g2.prstClr, 0xFFFFFF);
            d.HalfClsFlg = ShpAlphaX(g1.srgbClr);
            // For a path gradient, a left edge strictly inside (0, 100000) means it shades from
            // the centre. An edge of 0 or 100000 means a corner; r.l > 50000 is the right side.
            d.Gradation = r != null ? (r.l > 0 && r.l < 100000 ? 6 : 5) : new[] { 2, 3, 1, 4 }[k & 3];
            d.Variation = d.Gradation == 6 ? 1 : d.Gradation == 5 ? 1 + (r.l > 50000 ? 1 : 0) + (r.t > 50000 ? 2 : 0) : gs.Count == 3 ? (v4 ? 4 : 3) : k >= 4 ? 2 : 1;
        }
        else if (pr.pattFill != null)
        {
            CT_Color f = pr.pattFill.fgClr, b = pr.pattFill.bgClr;
            d.FillEffect = 1;
            d.FillColor = f == null ? 0 : ShpXColor(book, f.srgbClr, f.schemeClr, f.sysClr, f.prstClr, 0);
            d.PatBcolor = b == null ? 0xFFFFFF : ShpXColor(book, b.srgbClr, b.schemeClr, b.sysClr, b.prstClr, 0xFFFFFF);
            d.HalfClsFlg = f == null ? 0 : ShpAlphaX(f.srgbClr);
            int k = Array.IndexOf(s_ShpPatt, pr.pattFill.prst);
            d.PatternNo = k < 0 ? 0 : k + 2;
        }
        else if (pr.blipFill != null)
        {
            d.FillEffect = 3;
            if (pr.blipFill.blip != null && it.Drawing != null)
                d.BlipNo = ShpBlipX(book, it.Drawing.GetRelationById(pr.blipFill.blip.embed) as XSSFPictureData);
        }
        else if (fr != null && fr.idx > 0)
            d.FillColor = d.PatBcolor = ShpXColor(book, fr.srgbClr, fr.schemeClr, fr.sysClr, fr.prstClr, 0xFFFFFF);
        else
            d.NoFillFlg = 1;
        d.PatFcolor = d.GradFcolor = d.FillColor;
        d.GradBcolor = d.PatBcolor;
        if (pr.xfrm != null)
        {
            // rot is in 1/60000 degree; 2700000 is 45.
            d.Angle = pr.xfrm.rot / 60000;
            d.ArrowDirect = (pr.xfrm.flipH ? 1 : 0) | (pr.xfrm.flipV ? 2 : 0);
        }
        if (pr.prstGeom != null && pr.prstGeom.avLst != null && pr.prstGeom.avLst.gd != null)
        {
            foreach (CT_GeomGuide g in pr.prstGeom.avLst.gd)
            {
                int v;
                // Only literal "val N" guides are read.
                if (g.fmla == null || !g.fmla.StartsWith("val ") || !int.TryParse(g.fmla.Substring(4), out v))
                    continue;
                if (g.name == "adj" || g.name == "adj1")
                    d.YelowPoint = (int)(v * 21600L / 100000);
                else if (g.name == "adj2")
                    d.YelowPoint2 = (int)(v * 21600L / 100000);
            }
        }
        Xdr.CT_Shape sp = it.Shape as Xdr.CT_Shape;
        CT_TextBodyProperties bp = sp != null && sp.txBody != null ? sp.txBody.bodyPr : null;
        if (bp != null)
            d.TxtBoxMrg = new tagRECT { left = bp.lInsSpecified ? bp.lIns : 91440, top = bp.tInsSpecified ? bp.tIns : 45720,
                right = bp.rInsSpecified ? bp.rIns : 91440, bottom = bp.bInsSpecified ? bp.bIns : 45720 };
        Xdr.CT_Picture pic = it.Shape as Xdr.CT_Picture;
        if (pic != null && pic.blipFill != null && pic.blipFill.blip != null && it.Drawing != null)
            d.BlipNo = ShpBlipX(book, it.Drawing.GetRelationById(pic.blipFill.blip.embed) as XSSFPictureData);
    }

    /// <summary>1 if an .xlsx colour has an alpha transform (half transparent), else 0.</summary>
    private static int ShpAlphaX(CT_SRgbColor c)
    {
        // Any alpha transform counts as half transparent.
        return c != null && c.ItemsElementName.Contains(EG_ColorTransform.alpha) ? 1 : 0;
    }

    /// <summary>An .xlsx line end as MSOLINEEND and size width * 0x10 + length * 0x40.</summary>
    private static void ShpArrowX(CT_LineEndProperties e, out int style, out int size)
    {
        style = e == null ? 0 : (int)e.type;
        size = style == 0 ? 0 : (int)e.w * 0x10 + (int)e.len * 0x40;
    }

    /// <summary>1-based index of the picture in the book's picture list, or 0.</summary>
    private static int ShpBlipX(XlsBook book, XSSFPictureData pd)
    {
        IList all = book.Book.GetAllPictures();
        for (int i = 0; pd != null && i < all.Count; i++)
        {
            // Matched by package part, because the relation lookup need not return the same
            // wrapper object as GetAllPictures.
            if (((XSSFPictureData)all[i]).GetPackagePart() == pd.GetPackagePart())
                return i + 1;
        }
        return 0;
    }

    /// <summary>An .xls escher colour as RGB: palette references resolved, system colours give def.</summary>
    private static int ShpHColor(XlsBook book, int c, int def)
    {
        // Flag 0x08000000 means the low byte is a palette index. Any other high-nibble flag gives
        // def.
        if ((c & 0x08000000) != 0)
            return ShpPaletteRgb(book, c & 0xFF);
        return (c & unchecked((int)0xF0000000)) != 0 ? def : c & 0xFFFFFF;
    }

    /// <summary>An .xlsx colour as RGB (RGB, theme, system or preset colour), or def.</summary>
    private static int ShpXColor(XlsBook book, CT_SRgbColor rgb, CT_SchemeColor scheme, CT_SystemColor sys, CT_PresetColor prst, int def)
    {
        if (rgb != null && rgb.val != null)
            return ShpRgb(rgb.val);
        if (sys != null && sys.lastClr != null)
            return ShpRgb(sys.lastClr);
        if (prst != null)
        {
            // A preset name System.Drawing does not know gives an empty colour, so 0 (black).
            System.Drawing.Color c = System.Drawing.Color.FromName(prst.val.ToString());
            return c.R | c.G << 8 | c.B << 16;
        }
        if (scheme == null)
            return def;
        int v = (int)scheme.val;
        // Scheme values 0-11 are taken directly as the theme index in the order of s_ShpTheme.
        // dk1, lt1, dk2 and lt2 map to the same slots. Any other value (such as phClr) gives def.
        int idx = v < 12 ? v : v == (int)ST_SchemeColorVal.dk1 ? 1 : v == (int)ST_SchemeColorVal.lt1 ? 0 : v == (int)ST_SchemeColorVal.dk2 ? 3
            : v == (int)ST_SchemeColorVal.lt2 ? 2 : -1;
        if (idx < 0)
            return def;
        NPOI.XSSF.Model.ThemesTable theme = ((XSSFWorkbook)book.Book).GetTheme();
        XSSFColor tc = theme != null ? theme.GetThemeColor(idx) : null;
        // A book without a theme, or a theme colour without RGB, falls back to the built-in Office
        // colours.
        return tc != null && tc.RGB != null ? ShpRgb(tc.RGB) : s_ShpTheme[idx];
    }

    /// <summary>R, G, B bytes as 0x00BBGGRR.</summary>
    private static int ShpRgb(byte[] b)
    {
        return b[0] | b[1] << 8 | b[2] << 16;
    }

    /// <summary>The RGB of a palette index (the book's palette in .xls, the default palette in .xlsx); 64 = black, 65 = white.</summary>
    private static int ShpPaletteRgb(XlsBook book, int idx)
    {
        if (idx == 64 || idx == 65)
            return idx == 64 ? 0 : 0xFFFFFF;
        HSSFColor c;
        if (book.Book is HSSFWorkbook)
            c = ((HSSFWorkbook)book.Book).GetCustomPalette().GetColor((short)idx);
        else
            HSSFColor.GetIndexHash().TryGetValue(idx, out c);
        return c != null ? ShpRgb(c.RGB) : 0;
    }

    /// <summary>The palette index (8-63) nearest to an RGB colour.</summary>
    private static short ShpPalette(XlsBook book, int rgb)
    {
        int best = 8, dist = int.MaxValue;
        for (int i = 8; i < 64; i++)
        {
            int c = ShpPaletteRgb(book, i), r = (c & 0xFF) - (rgb & 0xFF), g = (c >> 8 & 0xFF) - (rgb >> 8 & 0xFF), b = (c >> 16 & 0xFF) - (rgb >> 16 & 0xFF);
            // Squared RGB distance. Ties keep the lower index because the test is strict.
            if (r * r + g * g + b * b < dist)
            {
                dist = r * r + g * g + b * b;
                best = i;
            }
        }
        return (short)best;
    }

    /// <summary>The font number of a font, found in or added to the book's font table; style 1 bold, 2 italic, 4 strikeout; ul 1 single, 2 double.</summary>
    private static short ShpFont(XlsBook book, string name, double pt, int style, int ul, short color)
    {
        FontUnderlineType u = ul == 2 ? FontUnderlineType.Double : ul == 1 ? FontUnderlineType.Single : FontUnderlineType.None;
        // Font height is in 1/20 pt; 11 pt is 220. An existing font that matches every setting is
        // reused, so runs do not add duplicates.
        IFont f = book.Book.FindFont((style & 1) != 0, color, (short)Math.Round(pt * 20), name, (style & 2) != 0, (style & 4) != 0, FontSuperScript.None, u);
        if (f == null)
        {
            f = book.Book.CreateFont();
            f.FontName = name;
            f.FontHeight = Math.Round(pt * 20);
            f.IsBold = (style & 1) != 0;
            f.IsItalic = (style & 2) != 0;
            f.IsStrikeout = (style & 4) != 0;
            f.Underline = u;
            f.Color = color;
        }
        return f.Index;
    }

    /// <summary>The anchor of a listed shape, with its start and end corners swapped as its flips say.</summary>
    private static SHAPEPOS_t ShpPos(XlsBook book, ISheet sheet, ShpItem it, int flip)
    {
        int[] p = new int[8];
        HSSFClientAnchor h = it.Anchor as HSSFClientAnchor;
        if (h != null && it.Frac == null)
            p = new int[] { h.Col1, h.Dx1, h.Row1, h.Dy1, h.Col2, h.Dx2, h.Row2, h.Dy2 };
        else
        {
            double[] r;
            if (h != null)
                r = new double[] { ShpColX(sheet, h.Col1) + h.Dx1 * ShpColW(sheet, h.Col1) / 1024.0, ShpRowY(sheet, h.Row1) + h.Dy1 * ShpRowH(sheet, h.Row1) / 256.0,
                    ShpColX(sheet, h.Col2) + h.Dx2 * ShpColW(sheet, h.Col2) / 1024.0, ShpRowY(sheet, h.Row2) + h.Dy2 * ShpRowH(sheet, h.Row2) / 256.0 };
            else
            {
                XSSFClientAnchor x = (XSSFClientAnchor)it.Anchor;
                // .xlsx anchor offsets are already EMU.
                r = new double[] { ShpColX(sheet, x.Col1) + x.Dx1, ShpRowY(sheet, x.Row1) + x.Dy1, ShpColX(sheet, x.Col2) + x.Dx2, ShpRowY(sheet, x.Row2) + x.Dy2 };
            }
            double[] f = it.Frac ?? new double[] { 0, 0, 1, 1 };
            for (int i = 0; i < 4; i++)
                ShpCell(book, sheet, r[i & 1] + f[i] * (r[2 + (i & 1)] - r[i & 1]), (i & 1) == 0, out p[i * 2], out p[i * 2 + 1]);
        }
        for (int i = 0; i < 2; i++)
        {
            // Each flipped axis swaps its start and end, so the start comes after the end as the
            // file convention says.
            if ((flip & (1 << i)) == 0)
                continue;
            int c = p[i * 2], o = p[i * 2 + 1];
            p[i * 2] = p[i * 2 + 4];
            p[i * 2 + 1] = p[i * 2 + 5];
            p[i * 2 + 4] = c;
            p[i * 2 + 5] = o;
        }
        return new SHAPEPOS_t { Sx = (ushort)p[0], Sxh = (ushort)p[1], Sy = (ushort)p[2], Syv = (ushort)p[3], Ex = (ushort)p[4], Exh = (ushort)p[5], Ey = (ushort)p[6], Eyv = (ushort)p[7] };
    }

    /// <summary>Column width in EMU.</summary>
    private static long ShpColW(ISheet sheet, int col)
    {
        // 9525 EMU per pixel; a 64-pixel column is 609600 EMU.
        return (long)(sheet.GetColumnWidthInPixels(col) * 9525);
    }

    /// <summary>Row height in EMU.</summary>
    private static long ShpRowH(ISheet sheet, int row)
    {
        IRow r = sheet.GetRow(row);
        // Rows without a record use the default height; 15 pt is 190500 EMU.
        return (long)((r != null ? r.HeightInPoints : sheet.DefaultRowHeightInPoints) * 12700);
    }

    /// <summary>Left edge of a column in EMU.</summary>
    private static long ShpColX(ISheet sheet, int col)
    {
        long x = 0;
        for (int i = 0; i < col; i++)
            x += ShpColW(sheet, i);
        return x;
    }

    /// <summary>Top edge of a row in EMU.</summary>
    private static long ShpRowY(ISheet sheet, int row)
    {
        long y = 0;
        for (int i = 0; i < row; i++)
            y += ShpRowH(sheet, i);
        return y;
    }

    /// <summary>An EMU position as a column and 1/1024 of it (isCol) or a row and 1/256 of it.</summary>
    private static void ShpCell(XlsBook book, ISheet sheet, double v, bool isCol, out int cell, out int off)
    {
        // Rows are capped at 65536 so the row number fits SHAPEPOS_t's ushort fields.
        int max = (isCol ? book.MaxCol : Math.Min(book.MaxRow, 65536)) - 1;
        long w = 0;
        // A position past the last allowed cell stays in that cell, and its offset is then clamped
        // below.
        for (cell = 0; cell < max; cell++)
        {
            w = isCol ? ShpColW(sheet, cell) : ShpRowH(sheet, cell);
            if (v < w)
                break;
            v -= w;
        }
        int unit = isCol ? 1024 : 256;
        // Offsets are clamped to 0..unit-1, and a zero-size cell gives 0. Example: 300000 EMU into
        // a 609600 EMU column is round(300000 * 1024 / 609600) = 504.
        off = w > 0 ? (int)Math.Min(unit - 1, Math.Max(0, Math.Round(v * unit / w))) : 0;
    }

    /// <summary>The text of a listed shape with its runs (first char, font number) and text box settings; errNoData when it has none.</summary>
    private static int ShpText(ulong dwID, int SheetNo, int lOffset, out string text, out List<short> first, out List<short> fonts, out TEXTBOX_t box)
    {
        XlsBook book;
        ISheet sheet;
        ShpItem it;
        text = null;
        first = new List<short>();
        fonts = new List<short>();
        box = new TEXTBOX_t { alcH = 1, alcV = 1, SpaceFlg = 1 };
        int ret = ShpGet(dwID, SheetNo, lOffset, out book, out sheet, out it);
        if (ret != 0)
            return ret;
        HSSFSimpleShape hs = it.Shape as HSSFSimpleShape;
        Xdr.CT_Shape xs = it.Shape as Xdr.CT_Shape;
        if (hs != null && !(hs is HSSFPicture))
        {
            HSSFRichTextString rt = hs.String as HSSFRichTextString;
            text = rt != null ? rt.String : null;
            for (int i = 0; !string.IsNullOrEmpty(text) && i < rt.NumFormattingRuns; i++)
            {
                // Runs starting at or after the end of the text are dropped.
                if (rt.GetIndexOfFormattingRun(i) >= text.Length)
                    continue;
                first.Add((short)rt.GetIndexOfFormattingRun(i));
                fonts.Add(rt.GetFontOfFormattingRun(i));
            }
            // The first run always starts at 0, with font 0 when the text does not begin with a
            // run.
            if (first.Count == 0 || first[0] > 0)
            {
                first.Insert(0, 0);
                fonts.Insert(0, 0);
            }
            HSSFTextbox tb = hs as HSSFTextbox;
            if (tb != null)
            {
                box.alcH = (short)tb.HorizontalAlignment;
                box.alcV = (short)tb.VerticalAlignment;
            }
            box.SpaceFlg = hs.WrapText != HSSFSimpleShape.WRAP_NONE ? 1 : 0;
        }
        else if (xs != null && xs.txBody != null && xs.txBody.p != null)
        {
            text = ShpTextX(book, xs, first, fonts);
            CT_TextBodyProperties bp = xs.txBody.bodyPr;
            CT_TextParagraphProperties pp = xs.txBody.p.Count > 0 ? xs.txBody.p[0].pPr : null;
            box.alcH = (short)(pp != null && pp.algnSpecified ? s_ShpAlgn[(int)pp.algn] : 1);
            if (bp != null)
            {
                box.alcV = (short)(bp.anchorSpecified ? s_ShpAnchor[(int)bp.anchor] : 1);
                box.rot = (short)(bp.vertSpecified ? s_ShpVert[(int)bp.vert] : 0);
                box.SpaceFlg = bp.wrapSpecified && bp.wrap == ST_TextWrappingType.none ? 0 : 1;
            }
        }
        if (string.IsNullOrEmpty(text))
            return Err(xlErrorNo.errNoData);
        box.cchTxt = text.Length;
        box.cbRuns = (short)first.Count;
        return 0;
    }

    /// <summary>The text of an .xlsx shape; adds a run at each change of font.</summary>
    private static string ShpTextX(XlsBook book, Xdr.CT_Shape xs, List<short> first, List<short> fonts)
    {
        CT_FontReference fref = xs.style != null ? xs.style.fontRef : null;
        // The style's font colour applies to runs that set none; otherwise black.
        int color = fref != null ? ShpXColor(book, fref.srgbClr, fref.schemeClr, fref.sysClr, fref.prstClr, 0) : 0;
        string defName = book.Book.GetFontAt(0).FontName;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < xs.txBody.p.Count; i++)
        {
            CT_TextParagraph p = xs.txBody.p[i];
            if (i > 0)
                sb.Append('\n');
            // items keeps runs, fields and breaks in document order. r holds only the runs.
            IEnumerable items = p.items != null && p.items.Count > 0 ? (IEnumerable)p.items : p.r;
            foreach (object o in items ?? new object[0])
            {
                CT_RegularTextRun r = o as CT_RegularTextRun;
                CT_TextField f = o as CT_TextField;
                CT_TextLineBreak br = o as CT_TextLineBreak;
                string t = r != null ? r.t : f != null ? f.t : br != null ? "\n" : null;
                if (string.IsNullOrEmpty(t))
                    continue;
                // br is not null here: t came from one of the three.
                CT_TextCharacterProperties rp = r != null ? r.rPr : f != null ? f.rPr : br.rPr;
                short fn = ShpFontX(book, rp, defName, color);
                // Adjacent pieces with the same font share one run.
                if (fonts.Count == 0 || fonts[fonts.Count - 1] != fn)
                {
                    first.Add((short)sb.Length);
                    fonts.Add(fn);
                }
                sb.Append(t);
            }
        }
        return sb.ToString();
    }

    /// <summary>The font number of an .xlsx run's properties (defaults: the book's first font name, 11 pt, colour defRgb).</summary>
    private static short ShpFontX(XlsBook book, CT_TextCharacterProperties rp, string defName, int defRgb)
    {
        if (rp == null)
            return ShpFont(book, defName, 11, 0, 0, ShpPalette(book, defRgb));
        string name = rp.latin != null ? rp.latin.typeface : rp.ea != null ? rp.ea.typeface : null;
        // Names starting with "+" are theme font references and become the book's first font.
        if (string.IsNullOrEmpty(name) || name.StartsWith("+"))
            name = defName;
        int rgb = rp.solidFill != null ? ShpXColor(book, rp.solidFill.srgbClr, rp.solidFill.schemeClr, rp.solidFill.sysClr, rp.solidFill.prstClr, defRgb) : defRgb;
        int style = (rp.bSpecified && rp.b ? 1 : 0) | (rp.iSpecified && rp.i ? 2 : 0) | (rp.strikeSpecified && rp.strike != ST_TextStrikeType.noStrike ? 4 : 0);
        int ul = !rp.uSpecified || rp.u == ST_TextUnderlineType.none ? 0 : rp.u == ST_TextUnderlineType.dbl ? 2 : 1;
        // sz is in 1/100 pt; 1100 is 11.
        return ShpFont(book, name, rp.szSpecified ? rp.sz / 100.0 : 11, style, ul, ShpPalette(book, rgb));
    }

    /// <summary>
    /// Checks the book, sheet and anchor of an insert; a is the anchor (column, 1/1024, row, 1/256, start then end) with start before end,
    /// flip the bits of the corners swapped. Drops the sheet's shape list.
    /// </summary>
    private static int ShpBegin(ulong dwID, int SheetNo, tagIMGPROP* p, out XlsBook book, out ISheet sheet, out int[] a, out int flip)
    {
        a = null;
        flip = 0;
        int ret = GetSheet(dwID, SheetNo, out book, out sheet);
        if (ret != 0)
            return ret;
        if (p == null || p->sxoff > 1023 || p->exoff > 1023 || p->syoff > 255 || p->eyoff > 255)
            return Err(xlErrorNo.errParam);
        if ((ret = CheckPos(book, p->sx, p->sy)) != 0 || (ret = CheckPos(book, p->ex, p->ey)) != 0)
            return ret;
        a = new int[] { p->sx, p->sxoff, p->sy, p->syoff, p->ex, p->exoff, p->ey, p->eyoff };
        for (int i = 0; i < 2; i++)
        {
            // The column or row times 1024 plus its offset orders both axes, since row offsets
            // stay below 256.
            if (a[i * 2 + 4] * 1024 + a[i * 2 + 5] >= a[i * 2] * 1024 + a[i * 2 + 1])
                continue;
            // The corners are stored start-before-end, and the flip bit records the swap. ShpApply
            // turns it into the shape's flip.
            flip |= 1 << i;
            int c = a[i * 2], o = a[i * 2 + 1];
            a[i * 2] = a[i * 2 + 4];
            a[i * 2 + 1] = a[i * 2 + 5];
            a[i * 2 + 4] = c;
            a[i * 2 + 5] = o;
        }
        // The insert changes the sheet's shape list. It is rebuilt on the next read.
        if (book.Shapes != null)
            book.Shapes.Remove(sheet);
        return 0;
    }

    /// <summary>An .xlsx anchor from a (offsets in EMU).</summary>
    private static XSSFClientAnchor ShpAnchorX(ISheet sheet, int[] a)
    {
        // The 1/1024 and 1/256 offsets become EMU of the given cell. Example: 512 in a 609600 EMU
        // column is 304800.
        return new XSSFClientAnchor((int)(a[1] * ShpColW(sheet, a[0]) / 1024), (int)(a[3] * ShpRowH(sheet, a[2]) / 256),
            (int)(a[5] * ShpColW(sheet, a[4]) / 1024), (int)(a[7] * ShpRowH(sheet, a[6]) / 256), a[0], a[2], a[4], a[6]);
    }

    /// <summary>A one-cell anchor as an .xlsx anchor: its end corner is its from cell plus its extent (EMU).</summary>
    private static XSSFClientAnchor ShpAnchorX(XlsBook book, ISheet sheet, Xdr.CT_Marker from, CT_PositiveSize2D ext)
    {
        int[] a = new int[8];
        long x = ShpColX(sheet, from.col) + from.colOff, y = ShpRowY(sheet, from.row) + from.rowOff;
        // i / 2 is 0 for the start and 1 for the end. The end is the start plus the extent.
        for (int i = 0; i < 4; i++)
            ShpCell(book, sheet, (i & 1) == 0 ? x + i / 2 * ext.cx : y + i / 2 * ext.cy, (i & 1) == 0, out a[i * 2], out a[i * 2 + 1]);
        return ShpAnchorX(sheet, a);
    }

    /// <summary>Adds the picture data (type by ImageNo or by its bytes) and a picture anchored at a.</summary>
    private static int ShpDrawImage(XlsBook book, ISheet sheet, int ImageNo, tagIMGPROP* prop, int[] a, int flip, byte[] data)
    {
        // ImageNo 0 takes the type from the bytes.
        int type = ImageNo != 0 ? ImageNo : ShpPictureType(data);
        if (type == 7)
        {
            data = ShpToPng(data);
            type = 6;
        }
        // ImageNo outside 2-7, or a bitmap that cannot be converted, gives errParam.
        if (type < 2 || type > 6 || data == null)
            return Err(xlErrorNo.errParam);
        int idx = book.Book.AddPicture(data, (PictureType)type);
        object shape;
        if (sheet is HSSFSheet)
            shape = ((HSSFPatriarch)sheet.CreateDrawingPatriarch()).CreatePicture(new HSSFClientAnchor(a[1], a[3], a[5], a[7], a[0], a[2], a[4], a[6]), idx);
        else
            shape = ((XSSFPicture)((XSSFDrawing)sheet.CreateDrawingPatriarch()).CreatePicture(ShpAnchorX(sheet, a), idx)).GetCTPicture();
        // Pictures get no fill and no fill picture.
        ShpApply(book, sheet, shape, prop, flip, false, -1);
        return 0;
    }

    /// <summary>The picture type of the bytes: 2 EMF, 3 WMF, 5 JPEG, 6 PNG, else 7 (a bitmap to convert).</summary>
    private static int ShpPictureType(byte[] d)
    {
        if (d.Length >= 4 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            return 6;
        if (d.Length >= 2 && d[0] == 0xFF && d[1] == 0xD8)
            return 5;
        // EMF: record type 1 with the " EMF" signature at byte 40.
        if (d.Length >= 44 && d[0] == 1 && d[1] == 0 && d[40] == ' ' && d[41] == 'E' && d[42] == 'M' && d[43] == 'F')
            return 2;
        // WMF: the placeable-header key, or a plain header of type 1 or 2 with a header size of 9.
        if (d.Length >= 4 && (d[0] == 0xD7 && d[1] == 0xCD && d[2] == 0xC6 && d[3] == 0x9A || (d[0] == 1 || d[0] == 2) && d[1] == 0 && d[2] == 9 && d[3] == 0))
            return 3;
        return 7;
    }

    /// <summary>A bitmap (BMP, GIF, TIFF, ...) as PNG, or null.</summary>
    private static byte[] ShpToPng(byte[] data)
    {
        try
        {
            using (MemoryStream src = new MemoryStream(data))
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(src))
            using (MemoryStream png = new MemoryStream())
            {
                img.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                return png.ToArray();
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>A given colour as RGB (dwColorType 1: palette index).</summary>
    private static int ShpInRgb(XlsBook book, uint c, tagIMGPROP* p)
    {
        return p->dwColorType == 1 ? ShpPaletteRgb(book, (int)c & 0xFF) : (int)c & 0xFFFFFF;
    }

    /// <summary>Sets an escher property of an .xls shape.</summary>
    private static void ShpSet(EscherOptRecord o, int id, int value, bool isBool)
    {
        o.SetEscherProperty(isBool ? new EscherBoolProperty((short)id, value) : new EscherSimpleProperty((short)id, value));
    }

    /// <summary>
    /// Applies the line, fill (when fill; blip = the picture of a pattern or picture fill, from AddPicture), rotation, flips, adjust values
    /// and text settings of prop to a new shape.
    /// </summary>
    private static void ShpApply(XlsBook book, ISheet sheet, object shape, tagIMGPROP* p, int flip, bool fill, int blip)
    {
        int width = (int)p->dwLineWidth;
        HSSFShape hs = shape as HSSFShape;
        if (hs != null)
        {
            EscherContainerRecord sp;
            // The new shape's container is found again by its id in the sheet's escher aggregate.
            // Its opt record is edited in place.
            ShpSpMap((HSSFSheet)sheet).TryGetValue(hs.ShapeId, out sp);
            EscherOptRecord o = (EscherOptRecord)sp.GetChildById(EscherOptRecord.RECORD_ID);
            // A palette colour is written as the index with flag 0x08000000, the form ShpHColor
            // reads back.
            Func<uint, int> color = c => p->dwColorType == 1 ? 0x08000000 | (int)(c & 0xFF) : (int)c & 0xFFFFFF;
            ShpSet(o, 0x1FF, width > 0 ? 0x80008 : 0x80000, true);
            if (width > 0)
            {
                ShpSet(o, 0x1C0, color(p->dwLineForeColor), false);
                ShpSet(o, 0x1CB, width, false);
                ShpSet(o, 0x1CD, p->wLineStyle, false);
                ShpSet(o, 0x1CE, p->wLineDash, false);
                // Ids 0x1D0-0x1D5 in order: start style, end style, start width, start length, end
                // width, end length. This is the same layout 546-549 read.
                int[] arrows = { p->wArrowStyleS, p->wArrowStyleE, p->wArrowSizeS >> 4 & 3, p->wArrowSizeS >> 6 & 3, p->wArrowSizeE >> 4 & 3, p->wArrowSizeE >> 6 & 3 };
                for (int i = 0; i < arrows.Length; i++)
                    ShpSet(o, 0x1D0 + i, arrows[i], false);
            }
            ShpSet(o, 0x1BF, fill && p->bNoFill == 0 ? 0x100010 : 0x100000, true);
            if (fill && p->bNoFill == 0)
            {
                // Gradient styles 5-6 are written as fillType 5 and 1-4 as 7. Pattern and picture
                // fills keep their type only when a picture was added. Anything else is solid (0).
                int g = p->wGradation, v = (int)p->dwVariation, type = p->wFillEffect == 7 ? (g >= 5 ? 5 : 7) : blip > 0 ? p->wFillEffect : 0;
                ShpSet(o, 0x180, type, false);
                ShpSet(o, 0x181, color(p->dwForeColor), false);
                if (type != 0)
                    ShpSet(o, 0x183, color(p->dwBackColor), false);
                if (p->bHalfTrans != 0)
                    ShpSet(o, 0x182, 0x8000, false);
                if (blip > 0)
                {
                    // Blip property with the blip-id flag set. The blip-store entry's reference
                    // count is raised because this shape now refers to it.
                    o.SetEscherProperty(new EscherSimpleProperty((short)0x186, false, true, blip));
                    ((HSSFWorkbook)book.Book).Workbook.GetBSERecord(blip).Ref++;
                }
                if (type == 7)
                {
                    // fillAngle is 16.16 fixed degrees. Example: style 2 writes -90 << 16.
                    ShpSet(o, 0x18B, s_ShpGradAng[g - 1] << 16, false);
                    ShpSet(o, 0x18C, s_ShpGradFocus[v - 1], false);
                }
                if (type == 5)
                {
                    // Corner from variation - 1: bit 0 puts x at 1.0 (0x10000, right), bit 1 puts
                    // y at 1.0 (bottom). Centre is 0.5 (0x8000) on both. Example: variation 4
                    // gives (1.0, 1.0), the bottom-right corner.
                    int x = g == 6 ? 0x8000 : (v - 1 & 1) << 16, y = g == 6 ? 0x8000 : (v - 1 >> 1) << 16;
                    int[] to = { x, y, x, y };
                    for (int i = 0; i < 4; i++)
                        ShpSet(o, 0x18D + i, to[i], false);
                    ShpSet(o, 0x18C, g == 6 && v == 2 ? 0 : 100, false);
                }
            }
            if (p->wAngle != 0)
                ShpSet(o, 4, p->wAngle << 16, false);
            if (p->dwYellowPoint != 0)
                ShpSet(o, 0x147, (int)p->dwYellowPoint, false);
            if (p->dwYellowPoint2 != 0)
                ShpSet(o, 0x148, (int)p->dwYellowPoint2, false);
            HSSFTextbox tb = hs as HSSFTextbox;
            if (tb != null && (p->rcMargin.left | p->rcMargin.top | p->rcMargin.right | p->rcMargin.bottom) != 0)
            {
                tb.MarginLeft = p->rcMargin.left;
                tb.MarginTop = p->rcMargin.top;
                tb.MarginRight = p->rcMargin.right;
                tb.MarginBottom = p->rcMargin.bottom;
            }
            if (tb != null && p->nTextAlign != 0)
                tb.HorizontalAlignment = (HorizontalTextAlignment)p->nTextAlign;
            if (tb != null && p->nTextAnchor != 0)
                tb.VerticalAlignment = (VerticalTextAlignment)p->nTextAnchor;
            // Properties added here are appended, and sorting restores id order in the record.
            o.SortProperties();
            hs.IsFlipHorizontal = (flip & 1) != 0;
            hs.IsFlipVertical = (flip & 2) != 0;
            return;
        }
        Xdr.CT_ShapeProperties pr;
        Xdr.CT_ShapeStyle st;
        ShpCT(shape, out pr, out st);
        CT_LineProperties ln = pr.ln = new CT_LineProperties();
        if (width == 0)
            ln.noFill = new CT_NoFillProperties();
        else
        {
            ln.w = width;
            ln.wSpecified = true;
            ln.solidFill = ShpSolid(ShpInRgb(book, p->dwLineForeColor, p));
            // Dash values above 10 are capped at 10.
            ln.prstDash = new CT_PresetLineDashProperties { val = s_ShpDash[Math.Min(p->wLineDash, (ushort)10)], valSpecified = true };
            if (p->wLineStyle > 0 && p->wLineStyle < 5)
            {
                ln.cmpd = (ST_CompoundLine)(p->wLineStyle + 1);
                ln.cmpdSpecified = true;
            }
            if (p->wArrowStyleS != 0)
                ln.headEnd = new CT_LineEndProperties { type = (ST_LineEndType)p->wArrowStyleS, w = (ST_LineEndWidth)(p->wArrowSizeS >> 4 & 3), len = (ST_LineEndLength)(p->wArrowSizeS >> 6 & 3) };
            if (p->wArrowStyleE != 0)
                ln.tailEnd = new CT_LineEndProperties { type = (ST_LineEndType)p->wArrowStyleE, w = (ST_LineEndWidth)(p->wArrowSizeE >> 4 & 3), len = (ST_LineEndLength)(p->wArrowSizeE >> 6 & 3) };
        }
        if (!(shape is Xdr.CT_Connector))
        {
            // Solid fill first; ShpFillX replaces it for pattern, picture and gradient fills.
            pr.solidFill = fill && p->bNoFill == 0 ? ShpSolid(ShpInRgb(book, p->dwForeColor, p)) : null;
            pr.noFill = fill && p->bNoFill == 0 ? null : new CT_NoFillProperties();
            if (fill && p->bNoFill == 0)
                ShpFillX(book, sheet, pr, p, blip);
        }
        if (pr.xfrm == null)
            pr.xfrm = new CT_Transform2D();
        pr.xfrm.rot = p->wAngle * 60000;
        pr.xfrm.flipH = (flip & 1) != 0;
        pr.xfrm.flipV = (flip & 2) != 0;
        if (pr.prstGeom != null && (p->dwYellowPoint != 0 || p->dwYellowPoint2 != 0))
        {
            if (pr.prstGeom.avLst == null)
                pr.prstGeom.avLst = new CT_GeomGuideList();
            // Existing guides are replaced.
            pr.prstGeom.avLst.gd = new List<CT_GeomGuide>();
            if (p->dwYellowPoint != 0)
                pr.prstGeom.avLst.gd.Add(new CT_GeomGuide { name = p->dwYellowPoint2 != 0 ? "adj1" : "adj", fmla = "val " + p->dwYellowPoint * 100000L / 21600 });
            if (p->dwYellowPoint2 != 0)
                pr.prstGeom.avLst.gd.Add(new CT_GeomGuide { name = "adj2", fmla = "val " + p->dwYellowPoint2 * 100000L / 21600 });
        }
        Xdr.CT_Shape xs = shape as Xdr.CT_Shape;
        if (xs != null && xs.txBody != null)
            ShpTextSetX(book, xs.txBody, p);
    }

    /// <summary>Writes the text settings of prop to an .xlsx text body (margins, anchor, direction, first paragraph's alignment and font).</summary>
    private static void ShpTextSetX(XlsBook book, Xdr.CT_TextBody body, tagIMGPROP* p)
    {
        CT_TextBodyProperties bp = body.bodyPr ?? (body.bodyPr = new CT_TextBodyProperties());
        if ((p->rcMargin.left | p->rcMargin.top | p->rcMargin.right | p->rcMargin.bottom) != 0)
        {
            bp.lIns = p->rcMargin.left;
            bp.tIns = p->rcMargin.top;
            bp.rIns = p->rcMargin.right;
            bp.bIns = p->rcMargin.bottom;
            bp.lInsSpecified = bp.tInsSpecified = bp.rInsSpecified = bp.bInsSpecified = true;
        }
        int k;
        // A value not in the table, such as 0, leaves the anchor as it is.
        if ((k = Array.IndexOf(s_ShpAnchor, p->nTextAnchor)) >= 0)
        {
            bp.anchor = (ST_TextAnchoringType)k;
            bp.anchorSpecified = true;
        }
        // 0 is skipped explicitly because s_ShpVert holds 0 (horizontal) at index 0.
        if (p->nTextRot != 0 && (k = Array.IndexOf(s_ShpVert, p->nTextRot)) >= 0)
        {
            bp.vert = (ST_TextVerticalType)k;
            bp.vertSpecified = true;
        }
        if (body.p == null)
            body.p = new List<CT_TextParagraph>();
        if (body.p.Count == 0)
            body.p.Add(new CT_TextParagraph());
        CT_TextParagraph para = body.p[0];
        // IndexOf takes the first match, so 4 maps to index 3 and 7 to index 5.
        if ((k = Array.IndexOf(s_ShpAlgn, p->nTextAlign)) >= 0)
        {
            CT_TextParagraphProperties pp = para.pPr ?? (para.pPr = new CT_TextParagraphProperties());
            pp.algn = (ST_TextAlignType)k;
            pp.algnSpecified = true;
        }
        string name = new string(p->strFontName);
        if (name.Length == 0 && p->nFontPoint <= 0)
            return;
        // The settings go to the end-of-paragraph properties, which text typed later takes.
        CT_TextCharacterProperties rp = para.endParaRPr ?? (para.endParaRPr = new CT_TextCharacterProperties());
        if (name.Length > 0)
            rp.latin = new CT_TextFont { typeface = name };
        if (p->nFontPoint > 0)
        {
            rp.sz = p->nFontPoint * 100;
            rp.szSpecified = true;
        }
        // The font colour is always set here, from the palette index.
        rp.solidFill = ShpSolid(ShpPaletteRgb(book, p->nFontColor));
        rp.b = (p->nFontStyle & 1) != 0;
        rp.i = (p->nFontStyle & 2) != 0;
        rp.bSpecified = rp.iSpecified = true;
        rp.strike = (p->nFontStyle & 4) != 0 ? ST_TextStrikeType.sngStrike : ST_TextStrikeType.noStrike;
        rp.u = p->nFontULine == 2 ? ST_TextUnderlineType.dbl : p->nFontULine == 1 ? ST_TextUnderlineType.sng : ST_TextUnderlineType.none;
        rp.strikeSpecified = rp.uSpecified = true;
    }

    /// <summary>Writes the pattern, picture or gradient fill of prop, and its half transparency, to .xlsx shape properties.</summary>
    private static void ShpFillX(XlsBook book, ISheet sheet, Xdr.CT_ShapeProperties pr, tagIMGPROP* p, int blip)
    {
        int c1 = ShpInRgb(book, p->dwForeColor, p), c2 = ShpInRgb(book, p->dwBackColor, p), g = p->wGradation, v = (int)p->dwVariation;
        bool half = p->bHalfTrans != 0;
        // Pattern, picture and gradient fills replace the solid fill ShpApply set. Any other
        // effect keeps it and only adds the alpha.
        if (p->wFillEffect == 1 || p->wFillEffect == 3 || p->wFillEffect == 7)
            pr.solidFill = null;
        if (pr.solidFill != null)
            pr.solidFill.srgbClr = ShpRgbX(c1, half);
        else if (p->wFillEffect == 1)
            pr.pattFill = new CT_PatternFillProperties { prst = s_ShpPatt[p->wPatternNo - 2], prstSpecified = true,
                fgClr = new CT_Color { srgbClr = ShpRgbX(c1, half) }, bgClr = new CT_Color { srgbClr = ShpRgbX(c2, half) } };
        else if (p->wFillEffect == 3)
        {
            // Here blip is used as a 0-based index into GetAllPictures.
            XSSFPictureData pd = (XSSFPictureData)book.Book.GetAllPictures()[blip];
            // The picture gets a relation from the sheet's drawing. blipFill refers to it by
            // relation id.
            string id = ((XSSFDrawing)sheet.CreateDrawingPatriarch()).AddRelation(null, XSSFRelation.IMAGES, pd).Relationship.Id;
            pr.blipFill = new Xdr.CT_BlipFillProperties { blip = new CT_Blip { embed = id }, stretch = new CT_StretchInfoProperties { fillRect = new CT_RelativeRect() } };
            // Marks the book so ShpBlipFillX rewrites the drawing XML after it is written.
            book.BlipFillX = true;
        }
        else
        {
            // Stops per variation: 3 gives 1, 2, 1; 4 gives 2, 1, 2; centre variation 2 gives 2,
            // 1; all others give 1, 2.
            int[] cs = g < 5 && v == 3 ? new[] { c1, c2, c1 } : g < 5 && v == 4 ? new[] { c2, c1, c2 } : g == 6 && v == 2 ? new[] { c2, c1 } : new[] { c1, c2 };
            CT_GradientFillProperties gf = pr.gradFill = new CT_GradientFillProperties { gsLst = new CT_GradientStopList { gs = new List<CT_GradientStop>() } };
            for (int i = 0; i < cs.Length; i++)
                gf.gsLst.gs.Add(new CT_GradientStop { pos = i * 100000 / (cs.Length - 1), srgbClr = ShpRgbX(cs[i], half) });
            // Corner from variation - 1 as in the .xls form (bit 0 right, bit 1 bottom), in 1/1000
            // %. The centre is 50000.
            int l = g == 6 ? 50000 : (v - 1 & 1) * 100000, t = g == 6 ? 50000 : (v - 1 >> 1) * 100000;
            if (g >= 5)
                gf.path = new CT_PathShadeProperties { path = ST_PathShadeType.rect, pathSpecified = true,
                    fillToRect = new CT_RelativeRect { l = l, t = t, r = 100000 - l, b = 100000 - t } };
            else
                gf.lin = new CT_LinearShadeProperties { ang = (s_ShpGradLin[g - 1] + (v % 2 == 0 ? 180 : 0)) * 60000, angSpecified = true, scaled = true, scaledSpecified = true };
        }
    }

    /// <summary>
    /// NPOI writes a shape's picture fill as xdr:blipFill: in the written .xlsx it becomes DrawingML's a:blipFill (a picture's own
    /// xdr:blipFill, before its xdr:spPr, stays).
    /// </summary>
    internal static void ShpBlipFillX(string file)
    {
        // The package is opened from a copy of the file in memory. That lets pkg.Save write to the
        // same path it was read from.
        OPCPackage pkg = OPCPackage.Open(new MemoryStream(File.ReadAllBytes(file)));
        foreach (PackagePart part in pkg.GetPartsByContentType(XSSFRelation.DRAWINGS.ContentType))
        {
            string xml;
            using (StreamReader r = new StreamReader(part.GetInputStream()))
                xml = r.ReadToEnd();
            // Only an xdr:blipFill that follows an opening xdr:spPr, with no closing xdr:spPr in
            // between, is renamed. A picture's own xdr:blipFill comes before its xdr:spPr, so it
            // never matches. The lazy match stops at the first closing tag.
            xml = Regex.Replace(xml, @"(<xdr:spPr>(?:(?!</xdr:spPr>).)*?)<xdr:blipFill\b(.*?)</xdr:blipFill>", "$1<a:blipFill$2</a:blipFill>", RegexOptions.Singleline);
            using (StreamWriter w = new StreamWriter(part.GetOutputStream()))
                w.Write(xml);
        }
        pkg.Save(file);
    }

    /// <summary>An .xlsx RGB colour, with alpha 50 % when half.</summary>
    private static CT_SRgbColor ShpRgbX(int rgb, bool half)
    {
        System.Xml.XmlDocument x = new System.Xml.XmlDocument();
        // 0x00BBGGRR becomes RRGGBB hex; for example 0x0000FF becomes "FF0000". Parsing the XML
        // puts the alpha child into the colour's transform list.
        x.LoadXml(string.Format("<c val=\"{0:X6}\">{1}</c>", (rgb & 0xFF) << 16 | rgb & 0xFF00 | rgb >> 16 & 0xFF, half ? "<alpha val=\"50000\"/>" : ""));
        return CT_SRgbColor.Parse(x.DocumentElement, null);
    }

    /// <summary>
    /// Adds the picture of a pattern fill (an 8x8 PNG, foreground white on black) or of a picture fill (strBitmapFile); its AddPicture index,
    /// -2 if the file cannot be read.
    /// </summary>
    private static int ShpFillPicture(XlsBook book, tagIMGPROP* p)
    {
        byte[] data;
        try
        {
            // Only a picture fill reads a file. A pattern fill builds its picture below.
            data = p->wFillEffect == 3 ? File.ReadAllBytes(new string(p->strBitmapFile)) : null;
        }
        catch (Exception)
        {
            return -2;
        }
        if (data == null)
        {
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(8, 8))
            using (MemoryStream png = new MemoryStream())
            {
                for (int i = 0; i < 64; i++)
                    bmp.SetPixel(i & 7, i >> 3, (s_ShpPatBits[p->wPatternNo - 2] >> (63 - i) & 1) != 0 ? System.Drawing.Color.White : System.Drawing.Color.Black);
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                data = png.ToArray();
            }
        }
        int type = ShpPictureType(data);
        // Formats other than PNG, JPEG, EMF and WMF are stored as PNG. If conversion fails, the
        // result is -2, as for an unreadable file.
        if (type == 7 && (data = ShpToPng(data)) == null)
            return -2;
        return book.Book.AddPicture(data, (PictureType)(type == 7 ? 6 : type));
    }

    /// <summary>The pattern (2-18) of the 8x8 picture nIndex (1-based) whose light pixels are the foreground, or 0.</summary>
    private static int ShpPatternNo(XlsBook book, int nIndex)
    {
        IList pics = book.Book.GetAllPictures();
        try
        {
            // nIndex is 1-based. An index out of range or bytes that are not a bitmap end in the
            // catch and give 0.
            using (MemoryStream ms = new MemoryStream(((IPictureData)pics[nIndex - 1]).Data))
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms))
            {
                ulong bits = 0;
                for (int i = 0; i < 64; i++)
                    bits = bits << 1 | (bmp.GetPixel(i & 7, i >> 3).GetBrightness() > 0.5f ? 1UL : 0UL);
                int k = Array.IndexOf(s_ShpPatBits, bits);
                return k < 0 ? 0 : k + 2;
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>An .xlsx solid fill of an RGB colour.</summary>
    private static CT_SolidColorFillProperties ShpSolid(int rgb)
    {
        // 0x00BBGGRR gives the bytes R, G, B.
        return new CT_SolidColorFillProperties { srgbClr = new CT_SRgbColor { val = new byte[] { (byte)rgb, (byte)(rgb >> 8), (byte)(rgb >> 16) } } };
    }
}
