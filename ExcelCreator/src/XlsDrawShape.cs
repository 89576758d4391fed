/*
 * Draws drawing-layer shapes, such as lines with arrowheads, polygons, rounded and curved
 * outlines, shaded boxes and brackets, as point lists handed to a shared XlsDraw helper. DrawShape
 * is the entry point: it reads the rectangle as a corner pair and turns it into a top-left
 * position and size, and it swaps width and height for quarter-turn angles. It then points the
 * shared XlsDraw at the given XlsGraphics, picks a shape method by type, and puts the previous
 * graphics back. Every shape except the line builds its vertices in a local box starting at (0, 0)
 * and passes them to SegmentDraw, which rotates them into place and fills, strokes or does both.
 * Lines go their own way through LineDraw, GetArrowPos and ArrowHead. Some paths write back into
 * the XlsShape they draw (fill style, angle, arrow ends), so those changes outlast the call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExcelCreator
{
    /// <summary>
    /// XlsDrawShape 基本的な図形を表し、
    ///  Line, Quadrangle, Parallelogram, Trapezoid,
    ///  Rhombic, CornerQuadrangle, Octagon,
    ///  IsoscelesTriangle, RightTriangle,
    ///  Ellipse, Hexagon, CrissCross, Pentagonal,
    ///  Cylinder, Rectangular,
    ///  PictureFrame, Memo,
    ///  Brackets, LeftBrackets, RightBrackets,
    ///  CurlyBrace, Broach
    ///  figures are available.
    /// </summary>
    //-------------------------------------
    public class XlsDrawShape
    {
        /// <summary>
        /// Shared helper that every drawing call in this class goes through: polygon and polyline
        /// output, arc and rounded-rectangle point generation, unit conversion and rotation.
        /// DrawShape swaps its graphics for the length of one shape, so the other methods draw into
        /// whatever XlsGraphics that call was given.
        /// </summary>
        private XlsDraw m_XlsDraw;

        /// <summary>
        /// Pi to nine decimals. Every rotation below turns degrees into radians as degrees * 2 * pi
        /// / 360, so an angle of 90 becomes about 1.5708.
        /// </summary>
        private readonly double m_dblPi = 3.141592654d;

        /// <summary>
        /// Constructer for XlsDrawShape.
        /// </summary>
        /// <param name="xlsdraw">XlsDraw for draw shape.</param>
        public XlsDrawShape(XlsDraw xlsdraw)
        {
            // Every later draw goes through this helper, including the temporary graphics swap in
            // DrawShape.
            this.m_XlsDraw = xlsdraw;
        }

        /// <summary>
        /// 測定された図形を描く.
        /// </summary>
        /// <param name="g">XlsGraphics for draw shape.</param>
        /// <param name="rc">Rectangle for shape area.</param>
        /// <param name="Shape">XlsShape for draw shape.</param>
        /// <param name="rectRotated">true: rc は既に 90° 単位で回転した枠 (縦横を入れ替えない).</param>
        //-------------------------------------------------------------------
        internal void DrawShape(XlsGraphics g, Rectangle rc, XlsShape Shape, bool rectRotated)
        {
            // rc is read as two corners, X,Y and Width,Height, as the Math.Min and absolute
            // difference below show. So X == Width or Y == Height means the box has no extent on
            // one axis. Such a box is skipped only when both line colours are fully transparent. A
            // zero-width box with a visible outline still reaches the switch, which lets a purely
            // vertical or horizontal line through.
            if (((rc.X == rc.Width) || (rc.Y == rc.Height)) && Shape.m_ShapeLine.clrBackColor.A == 0
                && Shape.m_ShapeLine.clrForeColor.A == 0)
            {
                // This return comes before the graphics are swapped, so there is nothing to
                // restore.
                return;
            }

            // Saved so the caller's graphics can be put back at the end. After the next line,
            // every shape method draws into g through m_XlsDraw.
            XlsGraphics prevGraphics = this.m_XlsDraw.GetGraphics();

            this.m_XlsDraw.SetGraphics(g);

            // Normalises the corner pair into a top-left point and a positive size. For example,
            // rc (100, 50, 20, 80) gives pos (20, 50) and size (80, 30).
            Point pos = new Point(Math.Min(rc.X, rc.Width),
                Math.Min(rc.Y, rc.Height));

            Size size = new Size(Math.Abs(rc.Width - rc.X),
                Math.Abs(rc.Height - rc.Y));

            // Lines keep their direction: the start stays at rc.X, rc.Y and the size may be
            // negative. The same rc (100, 50, 20, 80) gives a line from (100, 50) with size (-80,
            // 30), so each arrowhead stays on its own end.
            if (Shape.m_nShapeType == xlShapeType.astLine)
            {
                pos.X = rc.X;
                pos.Y = rc.Y;
                size.Width = rc.Width - rc.X;
                size.Height = rc.Height - rc.Y;

                // Angles from 65177 to 65535 are the 16-bit forms of -359 to -1, and masking then
                // casting to short folds them back. For example, 65535 becomes -1 and 65446
                // becomes -90. The folded value is written into the shape, so a second DrawShape
                // on the same shape sees a negative angle and does not enter this block again.
                if (Shape.m_nAngle >= 65177 && Shape.m_nAngle <= 65535)
                {
                    Shape.m_nAngle = (short)(Shape.m_nAngle & 65535);
                    // If the box is not already rotated and the folded angle lies in -46..-135 or
                    // -226..-315, the start and end arrow styles and sizes are exchanged in the
                    // shape itself. Only these negative quarter-turn ranges trigger the exchange;
                    // positive angles keep their arrow ends as stored.
                    if (rectRotated == false)
                    {
                        if (((Shape.m_nAngle <= (-46))
                            && (Shape.m_nAngle >= (-135)))
                            || ((Shape.m_nAngle <= (-226))
                            && (Shape.m_nAngle >= (-315))))
                        {
                            // Temporaries for a three-step swap of style and size between the
                            // start (S) and end (E) fields.
                            byte arrowStyle;
                            byte arrowSize;

                            arrowStyle = Shape.m_ShapeLine.bArrowStyleS;
                            arrowSize = Shape.m_ShapeLine.bArrowSizeS;
                            Shape.m_ShapeLine.bArrowStyleS =
                                Shape.m_ShapeLine.bArrowStyleE;
                            Shape.m_ShapeLine.bArrowSizeS =
                                Shape.m_ShapeLine.bArrowSizeE;
                            Shape.m_ShapeLine.bArrowStyleE = arrowStyle;
                            Shape.m_ShapeLine.bArrowSizeE = arrowSize;
                        }
                    }
                }
            }

            // rectRotated true means rc already carries its quarter turn, so the swap below is
            // skipped rather than applied a second time.
            if (rectRotated == false)
            {
                // For angles within 45 degrees of a quarter or three-quarter turn (45..134,
                // 225..314 and the matching negative ranges), width and height are swapped about
                // the box centre. Turning the swapped box a quarter turn about its centre then
                // covers the original area. For example, pos (0, 0) with size (100, 40) becomes
                // pos (30, -30) with size (40, 100), and the centre stays at (50, 20). Angles near
                // 0 or 180 keep the box as it is.
                if (((Shape.m_nAngle >= 45) && (Shape.m_nAngle <= 134))
                    || ((Shape.m_nAngle >= 225) && (Shape.m_nAngle <= 314))
                    || ((Shape.m_nAngle <= (-46))
                    && (Shape.m_nAngle >= (-135)))
                    || ((Shape.m_nAngle <= (-226))
                    && (Shape.m_nAngle >= (-315))))
                {
                    pos.X += (size.Width / 2) - (size.Height / 2);
                    pos.Y += (size.Height / 2) - (size.Width / 2);

                    int nTmp = size.Width;
                    size.Width = size.Height;
                    size.Height = nTmp;
                }
            }
            // Each case builds its own point list from pos and the possibly swapped size. Types
            // not listed fall to default and draw nothing, though the graphics are still restored
            // afterwards.
            switch (Shape.m_nShapeType)
            {
                case xlShapeType.astLine:
                    LineDraw(pos, size, Shape);
                    break;

                case xlShapeType.astEllipse:
                    Ellipse(pos, size, Shape);
                    break;

                case xlShapeType.astRectangle:
                    {
                        // astRectangle is drawn as an outline only, because 0xff is the fill style
                        // SegmentDraw treats as no fill. This overwrites the shape's own fill
                        // style, so the change persists after this call.
                        Shape.m_ShapeFill.nStyle = 0xff;
                        QuadrangleDraw(pos, size, Shape);
                    }
                    break;

                case xlShapeType.astQuadrangle:
                // Both types go to the same four-corner outline.
                case xlShapeType.astRectangleRound:
                    QuadrangleDraw(pos, size, Shape);
                    break;

                case xlShapeType.astCornerQuadrangle:
                    CornerQuadrangle(pos, size, Shape);
                    break;

                case xlShapeType.astParallelogram:
                    Parallelogram(pos, size, Shape);
                    break;

                case xlShapeType.astTrapezoid:
                    Trapezoid(pos, size, Shape);
                    break;

                case xlShapeType.astRhombic:
                    Rhombic(pos, size, Shape);
                    break;

                case xlShapeType.astOctagon:
                    Octagon(pos, size, Shape);
                    break;

                case xlShapeType.astIsoscelesTriangle:
                    IsoscelesTriangle(pos, size, Shape);
                    break;

                case xlShapeType.astRightTriangle:
                    RightTriangle(pos, size, Shape);
                    break;

                case xlShapeType.astHexagon:
                    Hexagon(pos, size, Shape);
                    break;

                case xlShapeType.astCrissCross:
                    CrissCross(pos, size, Shape);
                    break;

                case xlShapeType.astPentagonal:
                    Pentagonal(pos, size, Shape);
                    break;

                case xlShapeType.astCylinder:
                    Cylinder(pos, size, Shape);
                    break;

                case xlShapeType.astRectangular:
                    Rectangular(pos, size, Shape);
                    break;

                case xlShapeType.astPictureFrame:
                    PictureFrame(pos, size, Shape);
                    break;

                case xlShapeType.astMemo:
                    Memo(pos, size, Shape);
                    break;

                case xlShapeType.astBrackets:
                    Brackets(pos, size, Shape);
                    break;

                case xlShapeType.astCurlyBrace:
                    CurlyBrace(pos, size, Shape);
                    break;

                case xlShapeType.astBroach:
                    Broach(pos, size, Shape);
                    break;

                case xlShapeType.astLeftBrackets:
                    LeftBrackets(pos, size, Shape);
                    break;

                case xlShapeType.astRightBrackets:
                    RightBrackets(pos, size, Shape);
                    break;
                default:
                    break;
            }
            // Puts back the graphics saved at the start, so the shared XlsDraw targets the
            // caller's surface again.
            this.m_XlsDraw.SetGraphics(prevGraphics);
        }
        /// <summary>
        /// 描く図形の過度な点の確認
        /// </summary>
        /// <param name="pt">描く点の配列</param>
        /// <param name="count">配列の開数</param>
        private void PointCheck(Point[] pt, ref int count)
        {
            // 直線、近い二つの点は一つだけを更新する。
            for (int i = 0; i < count - 2; i++)
            {
                // A point equal to its successor is removed by shifting the tail down one place
                // and reducing count. The i-- re-tests the same index, so a run of repeats
                // collapses fully. The loop stops at count - 2, so the last two points are never
                // compared and a repeat there is kept. For example, A, A, B, C (count 4) becomes
                // A, B, C with count 3.
                if (pt[i].X == pt[i + 1].X && pt[i].Y == pt[i + 1].Y)
                {
                    // The shift happens in place. Slots past the new count keep stale values;
                    // callers pass the updated count on, so those slots are not drawn.
                    for (int j = i; j < (count - 1); j++)
                    {
                        pt[j] = pt[j + 1];
                    }
                    count -= 1;
                    i--;
                }
            }
        }
        /// <summary>
        /// Returns the point that SegmentDraw passes to PolyOffset as the offset for the shape's
        /// rotation. It takes the direction GetRadian reports for the box centre and origin, adds
        /// the shape angle, and steps the half diagonal out from the box centre. With an angle of 0
        /// it returns pos unchanged.
        /// </summary>
        private Point GetAnglePoint(Point pos, Size siz, XlsShape Shape)
        {
            // 図形の全体角度と座標に回転を適用して、それに対する座標を求める。
            Point ret = pos;

            // A zero angle needs no rotation, so the unrotated top-left is returned as it is.
            if (Shape.m_nAngle != 0)
            {
                // どんな点を前提にとって or どんなに点があれ
                // 全体回転のためにはその中心点以外は中心点と絶対座標の距離
                // とその中心点から絶対座標が被る角度が常に同じであれば良い。
                Point[] pt = new Point[2];

                // pt[0] is the box centre relative to the box origin, and pt[1] is the origin
                // itself.
                pt[0].X = siz.Width / 2;
                pt[0].Y = siz.Height / 2;
                pt[1].X = 0;
                pt[1].Y = 0;
                // Adds the shape angle, converted from degrees as m_nAngle * 2 * pi / 360, to the
                // direction GetRadian gives for that pair.
                double angle = m_XlsDraw.GetRadian(pt, 0) + ((Shape.m_nAngle * 2) * this.m_dblPi) / 360.0d;
                // r is the half diagonal rounded to the nearest integer. For a 200 x 100 box this
                // is sqrt(100*100 + 50*50) = 111.8, plus 0.5, truncated to 112.
                int r =
                    (int)
                    (Math.Sqrt(Math.Abs(pt[0].X * pt[0].X) +
                    Math.Abs(pt[0].Y * pt[0].Y)) + 0.5);

                // Measured from the absolute centre (pt[0] + pos) along the new angle. The cosine
                // and sine products are truncated toward zero, so the result can be one unit off.
                ret.X = ((int)(Math.Cos(angle) * r)) + pt[0].X + pos.X;
                ret.Y = ((int)(Math.Sin(angle) * r)) + pt[0].Y + pos.Y;
            }
            return ret;
        }
        /// <summary>
        /// 直線端の矢印の先を描く
        /// </summary>
        /// <param name="Shape">XlsShape for draw line.</param>
        /// <param name="pt">Line forming point.</param>
        /// <param name="length">Arrow length.</param>
        /// <param name="width">Arrow width.</param>
        /// <param name="angle">角度</param>
        /// <param name="atEnd">pt[0]の場合は false, pt[1]の場合は true</param>
        //--------------------------------------------------------------
        private void ArrowHead(XlsShape Shape,
            Point[] pt, int length, int width,
            double angle, bool atEnd)
        {
            // cAngle is 180 * pi / 360, a quarter turn (pi / 2). The two base corners of a head
            // sit a quarter turn either side of the arrow direction.
            double cAngle = (180.0d * this.m_dblPi) / 360.0d;

            // The caller passes the line's own direction for both ends. For the start head, adding
            // 2 * cAngle (pi) turns it the other way.
            if (atEnd == false)
            {
                angle = angle + cAngle * 2.0d;
            }

            // Room for up to five vertices. In pt, pt[0] is the point on the line where the head's
            // base sits, and pt[1] is the line's end point.
            Point[] pts = new Point[5];

            // Only the low four bits of the chosen style byte pick the head shape. Values no case
            // matches fall to default and draw nothing.
            int arrowstyle = (atEnd == true)
                ? Shape.m_ShapeLine.bArrowStyleE
                : Shape.m_ShapeLine.bArrowStyleS;

            switch ((xlArrowType)(arrowstyle & 0x0F))
            {
                case xlArrowType.aatTriangle:
                    {
                        // Base corners lie half the arrow width either side of pt[0]. For example,
                        // direction 0, width 20 and pt[0] at (100, 50) give corners (100, 40) and
                        // (100, 60), since cos(pi/2) * 10 truncates to 0.
                        pts[0] =
                            new Point(
                            ((int)(Math.Cos(angle - cAngle) * width / 2.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle - cAngle) * width / 2.0d))
                            + pt[0].Y);
                        pts[2] =
                            new Point(
                            ((int)(Math.Cos(angle + cAngle) * width / 2.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle + cAngle) * width / 2.0d))
                            + pt[0].Y);
                        // The outline runs corner, tip, corner, base point. PolygonEx is given
                        // four points and the fifth slot stays unused. The style passed keeps bits
                        // 8 to 18 of the line style (mask 0x7FF00).
                        pts[1] = pt[1];
                        pts[3] = pt[0];

                        m_XlsDraw.PolygonEx(pts, 4,
                            (Shape.m_ShapeLine.nStyle & 0x7FF00),
                            Shape.m_ShapeLine.clrForeColor,
                            Shape.m_ShapeLine.clrBackColor);
                    }
                    break;

                case xlArrowType.aatLine:
                    {
                        pts[0] =
                            new Point(
                            ((int)(Math.Cos(angle - cAngle) * width / 2.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle - cAngle) * width / 2.0d))
                            + pt[0].Y);
                        pts[2] =
                            new Point(
                            ((int)(Math.Cos(angle + cAngle) * width / 2.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle + cAngle) * width / 2.0d))
                            + pt[0].Y);
                        // Open head: only the two strokes from each corner to the tip are drawn,
                        // as a three-point polyline in the line's own width. The style keeps bits
                        // 8 to 13 (mask 0x3f00) and has its low bits set to 0x0009.
                        pts[1] = pt[1];
                        pts[3] = pt[0];

                        m_XlsDraw.PolylineEx(pts, 3,
                            Shape.m_ShapeLine.nWidth,
                            ((Shape.m_ShapeLine.nStyle & 0x3f00) | 0x0009),
                            Shape.m_ShapeLine.clrForeColor,
                            Shape.m_ShapeLine.clrBackColor, null);
                    }
                    break;

                case xlArrowType.aatEdge:
                    {
                        pts[0] =
                            new Point(
                            ((int)(Math.Cos(angle - cAngle) * width / 2.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle - cAngle) * width / 2.0d))
                            + pt[0].Y);
                        pts[2] =
                            new Point(
                            ((int)(Math.Cos(angle + cAngle) * width / 2.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle + cAngle) * width / 2.0d))
                            + pt[0].Y);
                        // A fourth vertex, a third of the arrow length from pt[0] along the
                        // direction, turns the triangle into a four-sided outline. pts[4] repeats
                        // pts[0] to close it.
                        pts[3] =
                            new Point(
                            ((int)(Math.Cos(angle) * length / 3.0d))
                            + pt[0].X,
                            ((int)(Math.Sin(angle) * length / 3.0d))
                            + pt[0].Y);
                        pts[1] = pt[1];
                        pts[4] = pts[0];

                        m_XlsDraw.PolygonEx(pts, 5,
                            (Shape.m_ShapeLine.nStyle & 0x7FF00),
                            Shape.m_ShapeLine.clrForeColor,
                            Shape.m_ShapeLine.clrBackColor);
                    }
                    break;

                case xlArrowType.aatRhombic:
                    {
                        // This diamond is centred on pt[1], the line end, rather than on pt[0]. It
                        // reaches half the length ahead and behind and half the width either side,
                        // in the order side, front, side, back, then the first side again.
                        pts[0] =
                            new Point(
                            ((int)(Math.Cos(angle - cAngle) * width / 2.0d))
                            + pt[1].X,
                            ((int)(Math.Sin(angle - cAngle) * width / 2.0d))
                            + pt[1].Y);
                        pts[1] =
                            new Point(
                            ((int)(Math.Cos(angle) * length / 2.0d))
                            + pt[1].X,
                            ((int)(Math.Sin(angle) * length / 2.0d))
                            + pt[1].Y);
                        pts[2] =
                            new Point(
                            ((int)(Math.Cos(angle + cAngle) * width / 2.0d))
                            + pt[1].X,
                            ((int)(Math.Sin(angle + cAngle) * width / 2.0d))
                            + pt[1].Y);
                        pts[3] =
                            new Point(
                            pt[1].X - ((int)(Math.Cos(angle) * length / 2.0d)),
                            pt[1].Y - ((int)(Math.Sin(angle) * length / 2.0d)));
                        pts[4] = pts[0];

                        m_XlsDraw.PolygonEx(pts, 5,
                            (Shape.m_ShapeLine.nStyle & 0x7FF00),
                            Shape.m_ShapeLine.clrForeColor,
                            Shape.m_ShapeLine.clrBackColor);
                    }
                    break;

                case xlArrowType.aatCircle:
                    {
                        // The circle head is an ellipse, length wide and width tall, around pt[1].
                        // The rectangle fields carry its corners (left, top, right, bottom). The
                        // points go into an 80-slot buffer, and repeats are removed before
                        // filling.
                        int cnt = 0;
                        Point[] circle = new Point[80];

                        this.m_XlsDraw.MakeCircleArc(circle,
                            new Rectangle(pt[1].X - length / 2,
                            pt[1].Y - width / 2, pt[1].X + length / 2,
                            pt[1].Y + width / 2),
                            ref cnt, 0, 360);
                        PointCheck(circle, ref cnt);

                        m_XlsDraw.PolygonEx(circle, cnt,
                            (Shape.m_ShapeLine.nStyle & 0x7FF00),
                            Shape.m_ShapeLine.clrForeColor,
                            Shape.m_ShapeLine.clrBackColor);
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Turns an arrow size code and the line width into one arrow dimension with a floor,
        /// returned through the ref parameter; the value passed in is ignored. Medium and half give
        /// 23.88 + 10.41 * nWidth / 12700, at least 31. Big and long give 32.55 + 18.74 * nWidth /
        /// 12700, at least 46. Anything else gives 15.6 + 6.24 * nWidth / 12700, at least 19. For
        /// example, nWidth 12700 with medium gives 34.29, and nWidth 0 gives the floor of 31.
        /// </summary>
        private void GetArrowPos(byte arrowSize, int nWidth, ref double size)
        {
            switch ((xlArrowSize)(arrowSize))
            {
                case xlArrowSize.aasMedium:
                case xlArrowSize.aasHalf: // Middle
                    size = 23.88d + (10.41d * nWidth) / 12700.0d;

                    if (size < 31d)
                    {
                        size = 31d;
                    }
                    break;

                case xlArrowSize.aasBig:
                case xlArrowSize.aasLong: // Large
                    size = 32.55d + (18.74d * nWidth) / 12700.0d;

                    if (size < 46d)
                    {
                        size = 46d;
                    }
                    break;

                default: // Small
                    size = 15.6d + (6.24d * nWidth) / 12700.0d;

                    if (size < 19d)
                    {
                        size = 19d;
                    }
                    break;
            }
        }
        /// <summary>
        /// 直線を描く
        /// </summary>
        /// <param name="pos">絶対座標(Location)</param>
        /// <param name="siz">大きさ(Size)</param>
        /// <param name="Shape">XlsShape</param>
        //--------------------------------------------------
        private void LineDraw(Point pos, Size siz, XlsShape Shape)
        {
            // pt[0] and pt[1] are the two ends in absolute coordinates. siz may be negative here,
            // so pt[1] can lie left of or above pt[0].
            Point[] pt = new Point[2];

            pt[0].X = pos.X;
            pt[0].Y = pos.Y;
            pt[1].X = pos.X + siz.Width;
            pt[1].Y = pos.Y + siz.Height;

            Point[] pts = new Point[2];
            Point[] tmpPt = new Point[2];

            // angle is the direction GetRadian reports for the segment, and height is its length,
            // truncated. For example, ends 30 apart in x and 40 in y give a height of 50.
            double angle = m_XlsDraw.GetRadian(pt, 0);
            int pX = Math.Abs(pt[0].X - pt[1].X);
            int pY = Math.Abs(pt[0].Y - pt[1].Y);
            int height = (int)Math.Sqrt(pX * pX + pY * pY);

            // 図形を回転する。
            int nAngle = Shape.m_nAngle;

            // Negative angles from -1 to -359 are made positive, so -30 is drawn as 30. An angle
            // of -360 stays negative and, like 0, means no rotation below.
            if (nAngle < 0 && nAngle > (-360))
            {
                nAngle = -nAngle;
            }
            // Rotates both ends about the segment midpoint by nAngle degrees, using an integer
            // radius of height / 2. pt[1] moves to angle + nAngle; pt[0] goes to the opposite
            // side, because the extra +360 in the numerator adds pi. For example, a 100-long
            // segment with angle 0 turned by 90 ends with pt[1] at midpoint + (0, 50) and pt[0] at
            // midpoint + (0, -50).
            if (nAngle > 0)
            {
                Point ptCnt = new Point((pt[0].X + pt[1].X) / 2,//線分の中心点
                    (pt[0].Y + pt[1].Y) / 2);

                pt[0].X = (int)(Math.Cos(angle +
                    ((((nAngle * 2) + 360) * this.m_dblPi) / 360.0d)) * (height / 2) + ptCnt.X);
                pt[0].Y = (int)(Math.Sin(angle +
                    ((((nAngle * 2) + 360) * this.m_dblPi) / 360.0d)) * (height / 2) + ptCnt.Y);

                pt[1].X = (int)(Math.Cos(angle + ((nAngle * 2) * this.m_dblPi / 360.0d)) * (height / 2) + ptCnt.X);
                pt[1].Y = (int)(Math.Sin(angle + ((nAngle * 2) * this.m_dblPi / 360.0d)) * (height / 2) + ptCnt.Y);
            }

            double size, size2;
            double size3, size4;

            // A zero start style means no start head, and the stroke keeps its own start point.
            if (Shape.m_ShapeLine.bArrowStyleS != 0)
            {
                size = 0d;
                size2 = 0d;

                // Arrow length comes from bits 6-7 of the size byte and arrow width from bits 4-5.
                // Each masked value is passed unshifted, so unless it matches an xlArrowSize
                // value, the small formula's default branch applies.
                GetArrowPos((byte)(Shape.m_ShapeLine.bArrowSizeS & 0xC0), Shape.m_ShapeLine.nWidth, ref size);
                GetArrowPos((byte)(Shape.m_ShapeLine.bArrowSizeS & 0x30), Shape.m_ShapeLine.nWidth, ref size2);

                // Scales by 12700 / 300 * 72 = 3048 before ConvertValue, so the small floor of 19
                // becomes 57912. The cast to uint drops any fraction.
                size = m_XlsDraw.ConvertValue((uint)((size * 12700.0d / 300.0d) * 72.0d));
                size2 = m_XlsDraw.ConvertValue((uint)((size2 * 12700.0d / 300.0d) * 72.0d));

                // The head's base lies size along the direction from pt[0], and pts[1] is pt[0]
                // itself, the tip. Without rotation pt[0] equals pos, so the else branch measures
                // from pos.
                if (nAngle > 0)
                {
                    pts[0] =
                        new Point(
                        (int)(Math.Cos((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * size) + pt[0].X,
                        (int)(Math.Sin((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * size) + pt[0].Y);

                    pts[1] = pt[0];
                    // Passes the rotated direction; ArrowHead reverses it itself because atEnd is
                    // false.
                    ArrowHead(Shape, pts, (int)size, (int)size2, angle + (nAngle * 2) * this.m_dblPi / 360.0d, false);
                }
                else
                {
                    pts[0] =
                        new Point(
                        (int)(Math.Cos((angle)) * size) + pos.X,
                        (int)(Math.Sin((angle)) * size) + pos.Y);

                    pts[1] = pt[0];
                    ArrowHead(Shape, pts, (int)size, (int)size2, angle, false);
                }

                // tmpPt[0] is where the stroked line will start. For triangle heads it begins 3
                // units toward the tip from the base, inside the filled head. For edge heads it
                // begins two thirds of the arrow length in. Every other style starts the stroke at
                // the end point itself.
                switch ((xlArrowType)(Shape.m_ShapeLine.bArrowStyleS & 0x0F))
                {
                    case xlArrowType.aatTriangle:
                        {
                            if (nAngle > 0)
                            {
                                tmpPt[0] =
                                    new Point(
                                    (int)(Math.Cos((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (size - 3)) + pt[0].X,
                                    (int)(Math.Sin((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (size - 3)) + pt[0].Y);
                            }
                            else
                            {
                                tmpPt[0] =
                                    new Point(
                                    (int)(Math.Cos((angle)) * (size - 3)) + pos.X,
                                    (int)(Math.Sin((angle)) * (size - 3)) + pos.Y);
                            }
                        }
                        break;

                    case xlArrowType.aatEdge:
                        {
                            if (nAngle > 0)
                            {
                                tmpPt[0] =
                                    new Point(
                                    (int)(Math.Cos((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * ((size * 2) / 3)) + pt[0].X,
                                    (int)(Math.Sin((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * ((size * 2) / 3)) + pt[0].Y);
                            }
                            else
                            {
                                tmpPt[0] =
                                    new Point(
                                    (int)(Math.Cos((angle)) * ((size * 2) / 3)) + pos.X,
                                    (int)(Math.Sin((angle)) * ((size * 2) / 3)) + pos.Y);
                            }
                        }
                        break;

                    default:
                        tmpPt[0] = pt[0];
                        break;
                }
            }
            else
            { // 始点を括弧にする必要がないので、そのまま使用する。
                tmpPt[0] = pt[0];
            }
            // The end head mirrors the start. Its base lies height - size3 from pt[0] along the
            // direction, that is size3 back from pt[1]. For example, height 200 and size3 40 put
            // the base 160 from the start.
            if (Shape.m_ShapeLine.bArrowStyleE != 0)
            {
                size3 = 0d;
                size4 = 0d;

                GetArrowPos((byte)(Shape.m_ShapeLine.bArrowSizeE & 0xC0), Shape.m_ShapeLine.nWidth, ref size3);
                GetArrowPos((byte)(Shape.m_ShapeLine.bArrowSizeE & 0x30), Shape.m_ShapeLine.nWidth, ref size4);

                size3 = m_XlsDraw.ConvertValue((uint)((size3 * 12700.0d / 300.0d) * 72.0d));
                size4 = m_XlsDraw.ConvertValue((uint)((size4 * 12700.0d / 300.0d) * 72.0d));

                if (nAngle > 0)
                {
                    // 回転を考慮した途中点の座標
                    pts[0] =
                        new Point(
                        (int)(Math.Cos((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (height - size3)) + pt[0].X,
                        (int)(Math.Sin((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (height - size3)) + pt[0].Y);
                    pts[1] = pt[1];
                    // With atEnd true the direction is used as passed, so the head points the way
                    // the line runs.
                    ArrowHead(Shape, pts, (int)size3, (int)size4, angle + (nAngle * 2) * this.m_dblPi / 360.0d, true);
                }
                else
                {
                    pts[0] =
                        new Point(
                        (int)(Math.Cos(angle) * (height - size3)) + pos.X,
                        (int)(Math.Sin(angle) * (height - size3)) + pos.Y);
                    pts[1] = pt[1];
                    ArrowHead(Shape, pts, (int)size3, (int)size4, angle, true);
                }

                // Sets the stroke's end point. Triangle heads end it 3 units past the base toward
                // the tip (height - size3 + 3). Edge heads end it two thirds of the arrow length
                // back from the tip. Other styles end it at the tip.
                switch ((xlArrowType)(Shape.m_ShapeLine.bArrowStyleE & 0x0F))
                {
                    case xlArrowType.aatTriangle:
                        {
                            if (nAngle > 0)
                            {
                                tmpPt[1] =
                                    new Point(
                                    (int)(Math.Cos((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (height - size3 + 3)) + pt[0].X,
                                    (int)(Math.Sin((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (height - size3 + 3)) + pt[0].Y);
                            }
                            else
                            {
                                tmpPt[1] =
                                    new Point(
                                    (int)(Math.Cos((angle)) * (height - size3 + 3)) + pos.X,
                                    (int)(Math.Sin((angle)) * (height - size3 + 3)) + pos.Y);
                            }
                        }
                        break;

                    case xlArrowType.aatEdge:
                        {
                            if (nAngle > 0)
                            {
                                tmpPt[1] =
                                    new Point(
                                    (int)(Math.Cos((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (height - ((size3 * 2) / 3))) + pt[0].X,
                                    (int)(Math.Sin((angle + ((nAngle * 2) * this.m_dblPi / 360.0d))) * (height - ((size3 * 2) / 3))) + pt[0].Y);
                            }
                            else
                            {
                                tmpPt[1] =
                                    new Point(
                                    (int)(Math.Cos((angle)) * (height - ((size3 * 2) / 3))) + pos.X,
                                    (int)(Math.Sin((angle)) * (height - ((size3 * 2) / 3))) + pos.Y);
                            }
                        }
                        break;

                    default:
                        tmpPt[1] = pt[1];
                        break;
                }
            }
            else
            { // 終点を括弧にする必要がないので、そのまま使用する。
                tmpPt[1] = pt[1];
            }
            // The line body is drawn only when the low four bits of the line style are non-zero;
            // the heads above are drawn either way. The body is drawn after the heads, so it lies
            // on top of them.
            if ((Shape.m_ShapeLine.nStyle & 0x0F) != 0)
            {
                m_XlsDraw.PolylineEx(tmpPt, 2,
                    Shape.m_ShapeLine.nWidth, Shape.m_ShapeLine.nStyle,
                    Shape.m_ShapeLine.clrForeColor,
                    Shape.m_ShapeLine.clrBackColor, null);
            }
        }
        /// <summary>
        /// Last step for every shape except the line. The points are copied, and since Point is a
        /// struct, the caller's array keeps its local values and can be refilled for the next call.
        /// The copy is placed and rotated with PolyOffset, then filled and/or stroked. Bit 1 of
        /// mode enables the fill and bit 2 the outline, so 0xFF or 255 does both. per scales the
        /// fill foreground's red, green and blue by a percentage.
        /// </summary>
        private void SegmentDraw(Point pos, Size siz, Point[] pto,
            int cnt, XlsShape Shape, byte mode, int per)
        {
            //--------------------------------------------------
            // どんな所を 回転するかも知れないので 配列を作って
            // フレームポイントを作る
            //--------------------------------------------------
            Point[] pt = new Point[cnt];

            int i;
            for (i = 0; i < cnt; i++)
            {
                pt[i] = pto[i];
            }
            // ptCnt is the point GetAnglePoint derives from the shape angle and box size.
            // PolyOffset combines it with m_nAngle to move the local points into place.
            Point ptCnt = GetAnglePoint(pos, siz, Shape);

            m_XlsDraw.PolyOffset(ptCnt.X, ptCnt.Y, Shape.m_nAngle, pt, cnt);

            if (Shape.m_ShapeFill.nStyle != 0xff && (mode & 1) != 0)
            {
                // For example, a fill colour of (200, 100, 50) becomes (240, 120, 60) with per 120
                // and (160, 80, 40) with per 80. Alpha is kept, and any channel over 255 after
                // scaling is clamped to 255.
                Color clrForeColor = Color.FromArgb(Shape.m_ShapeFill.clrForeColor.A, Math.Min(255, Shape.m_ShapeFill.clrForeColor.R * per / 100), Math.Min(255, Shape.m_ShapeFill.clrForeColor.G * per / 100), Math.Min(255, Shape.m_ShapeFill.clrForeColor.B * per / 100));
                int lw = 0;
                int p = cnt;

                // Unless bits 4 to 7 of the line style equal 0x10, MakePolyPoint adjusts the fill
                // polygon by half the converted line width. With 0x10, lw stays 0.
                if ((Shape.m_ShapeLine.nStyle & 0xF0u) != 0x10)
                {
                    lw = m_XlsDraw.ConvertValue(
                        (uint)Shape.m_ShapeLine.nWidth / 2);
                }

                // The fill uses the adjusted points and count p, while the outline below still
                // uses the original pt and cnt.
                Point[] tPt = m_XlsDraw.MakePolyPoint(pt, ref p, false, lw, false);

                m_XlsDraw.PolygonEx(tPt, p, Shape.m_ShapeFill.nStyle,
                    clrForeColor,
                    Shape.m_ShapeFill.clrBackColor);
            }

            // A line style of 0xff skips the outline, just as a fill style of 0xff skips the fill.
            if (Shape.m_ShapeLine.nStyle != 0xff && (mode & 2) != 0)
            {
                m_XlsDraw.PolylineEx(pt, cnt, Shape.m_ShapeLine.nWidth,
                    Shape.m_ShapeLine.nStyle,
                    Shape.m_ShapeLine.clrForeColor,
                    Shape.m_ShapeLine.clrBackColor, null);
            }
        }

        private void QuadrangleDraw(Point pos, Size siz, XlsShape Shape)
        {
            // Five points, the last equal to the first, so the outline polyline closes. The box
            // runs from (0, 0) to the size, and SegmentDraw moves it into place.
            int cnt = 5;
            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = 0;
            pt[1].X = siz.Width;
            pt[1].Y = 0;
            pt[2].X = siz.Width;
            pt[2].Y = siz.Height;
            pt[3].X = 0;
            pt[3].Y = siz.Height;
            pt[4].X = 0;
            pt[4].Y = 0;

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Parallelogram(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 5;
            // cal is the horizontal slant, the width scaled by the adjustment value against 21600.
            // Width 200 with m_nYellowPoint1 5400 gives 50, so the top edge runs from x 50 to 200
            // and the bottom edge from 0 to 150.
            int cal = siz.Width * Shape.m_nYellowPoint1 / 21600;

            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = siz.Height;
            pt[1].X = cal;
            pt[1].Y = 0;
            pt[2].X = siz.Width;
            pt[2].Y = 0;
            pt[3].X = siz.Width - cal;
            pt[3].Y = siz.Height;
            pt[4].X = 0;
            pt[4].Y = siz.Height;

            // With cal equal to the width, the two top points coincide and PointCheck drops one.
            // With cal 0 the shape is a plain rectangle.
            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Trapezoid(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 5;
            // Same cal rule, but the top edge spans the full width and the bottom edge is inset by
            // cal at each side. Width 200 with 5400 gives a bottom edge from 50 to 150.
            int cal = siz.Width * Shape.m_nYellowPoint1 / 21600;

            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = 0;
            pt[1].X = siz.Width;
            pt[1].Y = 0;
            pt[2].X = siz.Width - cal;
            pt[2].Y = siz.Height;
            pt[3].X = cal;
            pt[3].Y = siz.Height;
            pt[4].X = 0;
            pt[4].Y = 0;

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Rhombic(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 5;

            Point[] pt = new Point[cnt];

            // The vertices are the edge midpoints: top, right, bottom, left and back to top. The
            // halves use integer division, so a size of 101 puts the tips at 50.
            pt[0].X = siz.Width / 2;
            pt[0].Y = 0;
            pt[1].X = siz.Width;
            pt[1].Y = siz.Height / 2;
            pt[2].X = siz.Width / 2;
            pt[2].Y = siz.Height;
            pt[3].X = 0;
            pt[3].Y = siz.Height / 2;
            pt[4].X = siz.Width / 2;
            pt[4].Y = 0;

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void CornerQuadrangle(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 0;
            Rectangle Round = new Rectangle(0, 0, siz.Width, siz.Height);

            // ax becomes half the shorter side, and the corner radius passed to MakeRoundRect is
            // ax scaled by m_nYellowPoint1 / 10800. For example, 200 x 100 gives ax 50, and 3600
            // gives a radius of 16 (16.67 truncated). A value of 10800 makes the radius half the
            // shorter side.
            int ax = 0;
            int ay = 0;
            if (Round.Width < Round.Height)
            {
                ax = Round.Width;
            }
            else
            {
                ax = Round.Height;
            }

            ax /= 2;

            // MakeRoundRect returns the outline and reports its point count through cnt, which
            // SegmentDraw then uses as it stands.
            Point[] pt = m_XlsDraw.MakeRoundRect(Round,
                (ax * Shape.m_nYellowPoint1) / 10800, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Octagon(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 9;
            // cal is the corner cut: half the shorter side, scaled against 10800. A 200 x 100 box
            // with 5400 gives 50 * 5400 / 10800 = 25 on each corner.
            int cal = (((siz.Width < siz.Height)
                ? siz.Width : siz.Height) / 2)
                * Shape.m_nYellowPoint1 / 10800;

            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = cal;
            pt[1].X = cal;
            pt[1].Y = 0;
            pt[2].X = siz.Width - cal;
            pt[2].Y = 0;
            pt[3].X = siz.Width;
            pt[3].Y = cal;
            pt[4].X = siz.Width;
            pt[4].Y = siz.Height - cal;
            pt[5].X = siz.Width - cal;
            pt[5].Y = siz.Height;
            pt[6].X = cal;
            pt[6].Y = siz.Height;
            pt[7].X = 0;
            pt[7].Y = siz.Height - cal;
            pt[8].X = 0;
            pt[8].Y = cal;

            // With the largest cut on a square, neighbouring cut points meet. PointCheck merges
            // each such pair except the last two points, which it never compares.
            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void IsoscelesTriangle(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 4;

            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = siz.Height;
            // The apex x is the width scaled by m_nYellowPoint1 / 21600, so 10800 centres it. Four
            // points, the last closing back to the bottom-left; PointCheck is not run here.
            pt[1].X = siz.Width * Shape.m_nYellowPoint1 / 21600;
            pt[1].Y = 0;
            pt[2].X = siz.Width;
            pt[2].Y = siz.Height;
            pt[3].X = 0;
            pt[3].Y = siz.Height;

            SegmentDraw(pos, siz, pt, cnt, Shape, 255, 100);
        }

        private void RightTriangle(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 4;

            Point[] pt = new Point[cnt];

            // The right angle sits at the bottom-left of the box, with the hypotenuse from
            // top-left to bottom-right; no adjustment value is read.
            pt[0].X = 0;
            pt[0].Y = 0;
            pt[1].X = siz.Width;
            pt[1].Y = siz.Height;
            pt[2].X = 0;
            pt[2].Y = siz.Height;
            pt[3].X = 0;
            pt[3].Y = 0;

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Ellipse(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 0;

            Rectangle Round = new Rectangle(0, 0, siz.Width, siz.Height);

            // MakeCircleArc writes the 0 to 360 degree outline into this buffer and sets cnt, so
            // the outline it produces has to fit in 80 slots.
            Point[] pt = new Point[80];

            m_XlsDraw.MakeCircleArc(pt, Round, ref cnt, 0, 360);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Hexagon(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 7;
            // cal comes from the width against 21600 and insets the top and bottom edges, while
            // the left and right tips sit at mid-height. Width 200 with 5400 gives top and bottom
            // edges from x 50 to 150.
            int cal = siz.Width * Shape.m_nYellowPoint1 / 21600;

            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = siz.Height / 2;
            pt[1].X = cal;
            pt[1].Y = 0;
            pt[2].X = siz.Width - cal;
            pt[2].Y = 0;
            pt[3].X = siz.Width;
            pt[3].Y = siz.Height / 2;
            pt[4].X = siz.Width - cal;
            pt[4].Y = siz.Height;
            pt[5].X = cal;
            pt[5].Y = siz.Height;
            pt[6].X = 0;
            pt[6].Y = siz.Height / 2;

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void CrissCross(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 13;
            // cal is the inset from each corner: half the shorter side, scaled against 10800. Each
            // arm is therefore the side minus 2 * cal thick. The vertices walk the twelve corners
            // of the plus sign, then repeat the first. For example, 100 x 100 with 5400 gives cal
            // 25 and arms 50 wide.
            int cal = (((siz.Width < siz.Height)
                ? siz.Width : siz.Height) / 2) * Shape.m_nYellowPoint1 / 10800;

            Point[] pt = new Point[cnt];

            pt[0].X = 0;
            pt[0].Y = cal;
            pt[1].X = cal;
            pt[1].Y = cal;
            pt[2].X = cal;
            pt[2].Y = 0;
            pt[3].X = siz.Width - cal;
            pt[3].Y = 0;
            pt[4].X = siz.Width - cal;
            pt[4].Y = cal;
            pt[5].X = siz.Width;
            pt[5].Y = cal;
            pt[6].X = siz.Width;
            pt[6].Y = siz.Height - cal;
            pt[7].X = siz.Width - cal;
            pt[7].Y = siz.Height - cal;
            pt[8].X = siz.Width - cal;
            pt[8].Y = siz.Height;
            pt[9].X = cal;
            pt[9].Y = siz.Height;
            pt[10].X = cal;
            pt[10].Y = siz.Height - cal;
            pt[11].X = 0;
            pt[11].Y = siz.Height - cal;
            pt[12].X = 0;
            pt[12].Y = cal;

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Pentagonal(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 6;

            Point[] pt = new Point[cnt];

            // Fixed proportions with no adjustment value: the side points sit 69/182 of the height
            // down, and the bottom corners 9/46 of the width in. For example, 460 x 182 puts the
            // side points at y 69 and the bottom edge from x 90 to 370.
            pt[0].X = siz.Width / 2;
            pt[0].Y = 0;
            pt[1].X = siz.Width;
            pt[1].Y = siz.Height * 69 / 182;
            pt[2].X = siz.Width - (siz.Width * 9 / 46);
            pt[2].Y = siz.Height;
            pt[3].X = siz.Width * 9 / 46;
            pt[3].Y = siz.Height;
            pt[4].X = 0;
            pt[4].Y = siz.Height * 69 / 182;
            pt[5].X = siz.Width / 2;
            pt[5].Y = 0;

            SegmentDraw(pos, siz, pt, cnt, Shape, 0xFF, 100);
        }

        private void Cylinder(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 0;

            // Round is the box of the elliptical end cap: the full width, and m_nYellowPoint1 /
            // 21600 of the height. For example, height 200 with 5400 gives a cap 50 high.
            Rectangle Round = new Rectangle(0, 0, siz.Width,
                siz.Height * Shape.m_nYellowPoint1 / 21600);

            int pp = 0;
            Point[] pt = new Point[80];

            // The body outline starts at the right end of the top cap's middle line. It follows
            // the half arc from 0 to 180 degrees, moved down, and ends at the left end of the top
            // cap's middle line.
            pt[pp].X = siz.Width;
            pt[pp].Y = Round.Height / 2;
            pp++;

            Point[] pt2 = new Point[80];

            m_XlsDraw.MakeCircleArc(pt2, Round, ref cnt, 0, 180);

            int i = 0;
            for (; i < cnt; i++)
            {
                pt[pp].X = pt2[i].X;
                // Adding siz.Height - Round.Height moves the arc box down so its bottom meets the
                // bottom of the shape.
                pt[pp].Y = pt2[i].Y + (siz.Height - Round.Height);
                pp++;
            }

            pt[pp].X = 0;
            pt[pp].Y = Round.Height / 2;
            pp++;

            // pp is passed by ref, so it shrinks with any repeats that are removed.
            this.PointCheck(pt, ref pp);

            // Draw order matters. The body is filled first, then the full top ellipse is filled
            // 20% brighter (per 120) over it, then the body outline and the ellipse outline are
            // stroked, so both outlines sit above both fills. The ellipse reuses pt2 and cnt,
            // replacing the half arc, which is no longer needed once pt is built.
            SegmentDraw(pos, siz, pt, pp, Shape, 1, 100);
            m_XlsDraw.MakeCircleArc(pt2, Round, ref cnt, 0, 360);

            this.PointCheck(pt2, ref cnt);

            SegmentDraw(pos, siz, pt2, cnt, Shape, 1, 120);
            SegmentDraw(pos, siz, pt, pp, Shape, 2, 100);
            SegmentDraw(pos, siz, pt2, cnt, Shape, 2, 100);
        }

        private void Rectangular(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 5;
            // cal is the depth of the box, the shorter side scaled against 21600. Three faces are
            // filled first: front at 100%, top at 120% and right side at 80%. Then three outlines
            // are stroked over them: the closed front, the top's outer edges as an open four-point
            // line, and the right side's outer edges as a three-point line. No edge belongs to two
            // of these outlines.
            int cal = ((siz.Width < siz.Height)
                ? siz.Width : siz.Height) * Shape.m_nYellowPoint1 / 21600;

            Point[] pt = new Point[cnt];

            // Front face: from y = cal down to the bottom, and from the left edge to width - cal.
            pt[0] = new Point(0, cal);
            pt[1] = new Point(siz.Width - cal, cal);
            pt[2] = new Point(siz.Width - cal, siz.Height);
            pt[3] = new Point(0, siz.Height);
            pt[4] = new Point(0, cal);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 100);

            // cnt is reset before each new face because PointCheck may have lowered it.
            cnt = 5;

            // Top face: a parallelogram between the front's top edge and the box top, shifted
            // right by cal.
            pt[0] = new Point(cal, 0);
            pt[1] = new Point(siz.Width, 0);
            pt[2] = new Point(siz.Width - cal, cal);
            pt[3] = new Point(0, cal);
            pt[4] = new Point(cal, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 120);

            cnt = 5;

            // Right face: between the front's right edge and the box's right edge, raised by cal.
            pt[0] = new Point(siz.Width, 0);
            pt[1] = new Point(siz.Width - cal, cal);
            pt[2] = new Point(siz.Width - cal, siz.Height);
            pt[3] = new Point(siz.Width, siz.Height - cal);
            pt[4] = new Point(siz.Width, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 80);

            pt[0] = new Point(0, cal);
            pt[1] = new Point(siz.Width - cal, cal);
            pt[2] = new Point(siz.Width - cal, siz.Height);
            pt[3] = new Point(0, siz.Height);
            pt[4] = new Point(0, cal);

            // The outline calls pass literal counts and skip PointCheck, so the points are stroked
            // exactly as listed.
            SegmentDraw(pos, siz, pt, 5, Shape, 2, 100);

            pt[0] = new Point(0, cal);
            pt[1] = new Point(cal, 0);
            pt[2] = new Point(siz.Width, 0);
            pt[3] = new Point(siz.Width - cal, cal);

            SegmentDraw(pos, siz, pt, 4, Shape, 2, 100);

            pt[0] = new Point(siz.Width, 0);
            pt[1] = new Point(siz.Width, siz.Height - cal);
            pt[2] = new Point(siz.Width - cal, siz.Height);

            SegmentDraw(pos, siz, pt, 3, Shape, 2, 100);
        }

        private void PictureFrame(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 5;
            // cal is the frame thickness, the shorter side scaled against 21600. The centre panel
            // and four bevels are filled at different brightness (centre 100, top 120, left 140,
            // bottom 80, right 60). The outer rectangle, inner rectangle and four corner diagonals
            // are then stroked over them.
            int cal = ((siz.Width < siz.Height)
                ? siz.Width : siz.Height) * Shape.m_nYellowPoint1 / 21600;

            Point[] pt = new Point[cnt];

            // Inner panel, inset by cal on every side.
            pt[0] = new Point(cal, cal);
            pt[1] = new Point(siz.Width - cal, cal);
            pt[2] = new Point(siz.Width - cal, siz.Height - cal);
            pt[3] = new Point(cal, siz.Height - cal);
            pt[4] = new Point(cal, cal);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 100);

            cnt = 5;

            // Top bevel: a trapezoid from the outer top edge down to the inner top edge.
            pt[0] = new Point(cal, cal);
            pt[1] = new Point(0, 0);
            pt[2] = new Point(siz.Width, 0);
            pt[3] = new Point(siz.Width - cal, cal);
            pt[4] = new Point(cal, cal);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 120);

            cnt = 5;
            // Left bevel, filled 40% brighter.
            pt[0] = new Point(0, 0);
            pt[1] = new Point(cal, cal);
            pt[2] = new Point(cal, siz.Height - cal);
            pt[3] = new Point(0, siz.Height);
            pt[4] = new Point(0, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 140);

            cnt = 5;

            // Bottom bevel, filled 20% darker.
            pt[0] = new Point(0, siz.Height);
            pt[1] = new Point(cal, siz.Height - cal);
            pt[2] = new Point(siz.Width - cal, siz.Height - cal);
            pt[3] = new Point(siz.Width, siz.Height);
            pt[4] = new Point(0, siz.Height);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 80);

            cnt = 5;

            // Right bevel, filled 40% darker.
            pt[0] = new Point(siz.Width, 0);
            pt[1] = new Point(siz.Width, siz.Height);
            pt[2] = new Point(siz.Width - cal, siz.Height - cal);
            pt[3] = new Point(siz.Width - cal, cal);
            pt[4] = new Point(siz.Width, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 60);

            cnt = 5;

            pt[0] = new Point(0, 0);
            pt[1] = new Point(siz.Width, 0);
            pt[2] = new Point(siz.Width, siz.Height);
            pt[3] = new Point(0, siz.Height);
            pt[4] = new Point(0, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 2, 100);

            cnt = 5;
            
            pt[0] = new Point(cal, cal);
            pt[1] = new Point(siz.Width - cal, cal);
            pt[2] = new Point(siz.Width - cal, siz.Height - cal);
            pt[3] = new Point(cal, siz.Height - cal);
            pt[4] = new Point(cal, cal);
            
            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 2, 100);

            // A fresh two-point array holds each diagonal, running from an outer corner to the
            // matching inner corner.
            pt = new Point[2];

            pt[0] = new Point(0, 0);
            pt[1] = new Point(cal, cal);

            SegmentDraw(pos, siz, pt, 2, Shape, 2, 100);

            pt[0] = new Point(0, siz.Height);
            pt[1] = new Point(cal, siz.Height - cal);

            SegmentDraw(pos, siz, pt, 2, Shape, 2, 100);

            pt[0] = new Point(siz.Width, siz.Height);
            pt[1] = new Point(siz.Width - cal, siz.Height - cal);

            SegmentDraw(pos, siz, pt, 2, Shape, 2, 100);

            pt[0] = new Point(siz.Width, 0);
            pt[1] = new Point(siz.Width - cal, cal);

            SegmentDraw(pos, siz, pt, 2, Shape, 2, 100);
        }

        private void Memo(Point pos, Size siz, XlsShape Shape)
        {
            int cnt = 6;
            // calwidth and calheight place the cut of the folded corner. The body runs along the
            // top, down the right side to calheight, across to calwidth on the bottom edge, and
            // back. For example, width 756 with 18900 gives calwidth 661, leaving a fold 95 wide.
            int calwidth = siz.Width * Shape.m_nYellowPoint1 / 21600;
            int calheight = siz.Height * Shape.m_nYellowPoint1 / 21600;

            Point[] pt = new Point[80];

            // Body with the bottom-right corner cut away. There are six points including the
            // closing one, and the buffer has 80 slots because the fold curve below reuses it.
            pt[0] = new Point(0, 0);
            pt[1] = new Point(siz.Width, 0);
            pt[2] = new Point(siz.Width, calheight);
            pt[3] = new Point(calwidth, siz.Height);
            pt[4] = new Point(0, siz.Height);
            pt[5] = new Point(0, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 100);

            cnt = 0;
            // From here calwidth and calheight hold the fold's size, and cw, ch hold the cut
            // points again. The fold curve is a fixed table of fractions of 756 applied to the
            // fold size, walking from (width, ch) to (cw, height). With a fold of 95 and cw 661,
            // the second point's x is 661 + 95 * 704 / 756 = 749.
            calwidth = siz.Width - calwidth;
            calheight = (siz.Height - calheight);

            int cw = siz.Width - calwidth;
            int ch = (siz.Height - calheight);

            pt[cnt] = new Point(siz.Width, ch);
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 704) / 756),
                ch + ((calheight * 26) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 646) / 756),
                ch + ((calheight * 51) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 599) / 756),
                ch + ((calheight * 68) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 565) / 756),
                ch + ((calheight * 79) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 544) / 756),
                ch + ((calheight * 85) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 518) / 756),
                ch + ((calheight * 92) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 491) / 756),
                ch + ((calheight * 98) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 482) / 756),
                ch + ((calheight * 100) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 453) / 756),
                ch + ((calheight * 105) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 440) / 756),
                ch + ((calheight * 107) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 418) / 756),
                ch + ((calheight * 109) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 405) / 756),
                ch + ((calheight * 111) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 359) / 756),
                ch + ((calheight * 110) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 338) / 756),
                ch + ((calheight * 108) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 320) / 756),
                ch + ((calheight * 105) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 302) / 756),
                ch + ((calheight * 101) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 284) / 756),
                ch + ((calheight * 95) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 266) / 756),
                ch + ((calheight * 87) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 235) / 756),
                ch + ((calheight * 68) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 211) / 756),
                ch + ((calheight * 45) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw + ((calwidth * 197) / 756),
                ch + ((calheight * 27) / 756));
            cnt++;
            pt[cnt] = new Point(
                cw,
                siz.Height);
            cnt++;
            // The last point repeats the first, closing the fold for filling.
            pt[cnt] = new Point(siz.Width, ch);
            cnt++;

            this.PointCheck(pt, ref cnt);

            // The fold is filled 20% darker (per 80).
            SegmentDraw(pos, siz, pt, cnt, Shape, 1, 80);

            // Dropping the closing point leaves the fold outline open, so only the curve is
            // stroked. The straight cut edge is stroked by the body outline that follows.
            cnt--;

            SegmentDraw(pos, siz, pt, cnt, Shape, 2, 100);

            // The fold overwrote the body points, so they are rebuilt and the body outline is
            // stroked last, on top of the fold fill.
            cnt = 6;
            calwidth = siz.Width * Shape.m_nYellowPoint1 / 21600;
            calheight = siz.Height * Shape.m_nYellowPoint1 / 21600;

            pt[0] = new Point(0, 0);
            pt[1] = new Point(siz.Width, 0);
            pt[2] = new Point(siz.Width, calheight);
            pt[3] = new Point(calwidth, siz.Height);
            pt[4] = new Point(0, siz.Height);
            pt[5] = new Point(0, 0);

            this.PointCheck(pt, ref cnt);

            SegmentDraw(pos, siz, pt, cnt, Shape, 2, 100);
        }

        private void Brackets(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt2 = 0;
            int cnt3 = 0;
            int cnt4 = 0;

            // size is the corner radius, the shorter side scaled against 21600, and arc is a
            // square twice that size. Quarter arcs are placed in the four box corners: 90-180 at
            // bottom-left, 180-270 at top-left, 270-360 at top-right and 0-90 at bottom-right. pts
            // collects all four for the fill, pts2 the two left arcs and pts3 the two right ones.
            // The outline therefore shows two separate brackets with no top or bottom edge.
            int size = ((siz.Width < siz.Height) ? siz.Width : siz.Height)
                * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, size * 2, size * 2);

            Point[] pts = new Point[80];
            Point[] pts2 = new Point[80];
            Point[] pts3 = new Point[80];
            Point[] pts4 = new Point[80];

            // pts4 and cnt4 are reused for every arc. Each loop copies the new points out before
            // the next MakeCircleArc call replaces them.
            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts2[cnt2].X = pts4[i].X;
                // Shifted down by siz.Height - 2 * size so the arc box sits in the bottom-left
                // corner. Each point goes to both the fill list and the left bracket list.
                pts[cnt].Y = pts2[cnt2].Y = pts4[i].Y + (siz.Height - (size * 2));
                cnt++;
                cnt2++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts2[cnt2].X = pts4[i].X;
                pts[cnt].Y = pts2[cnt2].Y = pts4[i].Y;
                cnt++;
                cnt2++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = 0; i < cnt4; i++)
            {
                // Shifted right by siz.Width - 2 * size so the arc box sits in the top-right
                // corner. These points go to the right bracket list.
                pts[cnt].X = pts3[cnt3].X = pts4[i].X + (siz.Width - (size * 2));
                pts[cnt].Y = pts3[cnt3].Y = pts4[i].Y;
                cnt++;
                cnt3++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts3[cnt3].X = pts4[i].X + (siz.Width - (size * 2));
                pts[cnt].Y = pts3[cnt3].Y = pts4[i].Y + (siz.Height - (size * 2));
                cnt++;
                cnt3++;
            }

            // The fill uses the joined four-arc path, while the outlines use the two halves, so
            // the filled area is closed but no line joins the brackets.
            this.PointCheck(pts, ref cnt);
            SegmentDraw(pos, siz, pts, cnt, Shape, 1, 100);

            this.PointCheck(pts2, ref cnt2);
            SegmentDraw(pos, siz, pts2, cnt2, Shape, 2, 100);

            this.PointCheck(pts3, ref cnt3);
            SegmentDraw(pos, siz, pts3, cnt3, Shape, 2, 100);
        }

        private void CurlyBrace(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt2 = 0;
            int cnt3 = 0;
            int cnt4 = 0;

            int size = ((siz.Width < siz.Height) ? siz.Width : siz.Height)
                * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, size * 2, size * 2);

            // Larger buffers, because each brace joins four arcs and pts takes all eight.
            Point[] pts = new Point[400];
            Point[] pts2 = new Point[200];
            Point[] pts3 = new Point[200];
            Point[] pts4 = new Point[80];

            // Left brace, from bottom to top. It has a bottom arc shifted right by 2 * size, two
            // arcs meeting at mid-height at x 0 to form the point, and a top arc shifted right
            // again. The middle loops run backwards so the points continue along one path instead
            // of jumping back to the start of an arc.
            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts2[cnt2].X = pts4[i].X + size * 2;
                pts[cnt].Y = pts2[cnt2].Y = pts4[i].Y + siz.Height - (size * 2);
                cnt++;
                cnt2++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts2[cnt2].X = pts4[i].X;
                pts[cnt].Y = pts2[cnt2].Y = pts4[i].Y + siz.Height / 2;
                cnt++;
                cnt2++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts2[cnt2].X = pts4[i].X;
                pts[cnt].Y = pts2[cnt2].Y = pts4[i].Y + ((siz.Height / 2) - (size * 2));
                cnt++;
                cnt2++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts2[cnt2].X = pts4[i].X + size * 2;
                pts[cnt].Y = pts2[cnt2].Y = pts4[i].Y;
                cnt++;
                cnt2++;
            }

            // Right brace, from top to bottom, mirrored. Its end arcs sit at width - 2 * size, and
            // its point arcs sit at the right edge (x + width) around mid-height.
            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts3[cnt3].X = pts4[i].X + siz.Width - (size * 2);
                pts[cnt].Y = pts3[cnt3].Y = pts4[i].Y;
                cnt++;
                cnt3++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts3[cnt3].X = pts4[i].X + siz.Width;
                pts[cnt].Y = pts3[cnt3].Y = pts4[i].Y + (siz.Height / 2) - (size * 2);
                cnt++;
                cnt3++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts3[cnt3].X = pts4[i].X + siz.Width;
                pts[cnt].Y = pts3[cnt3].Y = pts4[i].Y + siz.Height / 2;
                cnt++;
                cnt3++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts3[cnt3].X = pts4[i].X + siz.Width - (size * 2);
                pts[cnt].Y = pts3[cnt3].Y = pts4[i].Y + siz.Height - (size * 2);
                cnt++;
                cnt3++;
            }

            // pts is closed back to its first point for the fill. pts2 and pts3 stay open, so each
            // brace is stroked as its own curve.
            pts[cnt] = pts[0];
            cnt++;

            this.PointCheck(pts, ref cnt);
            SegmentDraw(pos, siz, pts, cnt, Shape, 1, 100);

            this.PointCheck(pts2, ref cnt2);
            SegmentDraw(pos, siz, pts2, cnt2, Shape, 2, 100);

            this.PointCheck(pts3, ref cnt3);
            SegmentDraw(pos, siz, pts3, cnt3, Shape, 2, 100);
        }

        private void Broach(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt4 = 0;

            // size is the radius, the shorter side scaled against 21600. Each arc box is shifted
            // so it is centred on a box corner, in the order top-left, bottom-left, bottom-right,
            // top-right, so every corner is cut by a quarter circle of that radius centred on it.
            int size = ((siz.Width < siz.Height) ? siz.Width : siz.Height)
                * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, size * 2, size * 2);

            Point[] pts = new Point[80];
            Point[] pts4 = new Point[80];

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = 0; i < cnt4; i++)
            {
                // Subtracting size centres the arc box on the top-left corner (0, 0).
                pts[cnt].X = pts4[i].X - size;
                pts[cnt].Y = pts4[i].Y - size;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X - size;
                pts[cnt].Y = pts4[i].Y + siz.Height - size;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X + siz.Width - size;
                pts[cnt].Y = pts4[i].Y + siz.Height - size;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X + siz.Width - size;
                pts[cnt].Y = pts4[i].Y - size;
                cnt++;
            }

            // Closes the path with a copy of the first point. The four arcs and this point share
            // the 80-slot buffer.
            pts[cnt] = pts[0];
            cnt++;

            this.PointCheck(pts, ref cnt);
            SegmentDraw(pos, siz, pts, cnt, Shape, 0xFF, 100);
        }

        private void LeftBrackets(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt4 = 0;

            // size comes from the full height (not the shorter side) against 21600. The arc box is
            // twice the width wide, so each quarter arc spans the whole width: 90-180 is placed at
            // the bottom and 180-270 at the top.
            int size = (siz.Height) * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, siz.Width*2, size * 2);

            Point[] pts = new Point[80];
            Point[] pts4 = new Point[80];

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X;
                // Moved down so the arc box's bottom meets the bottom of the shape.
                pts[cnt].Y = pts4[i].Y + (siz.Height - (size * 2));
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X;
                pts[cnt].Y = pts4[i].Y;
                cnt++;
            }

            this.PointCheck(pts, ref cnt);
            SegmentDraw(pos, siz, pts, cnt, Shape, 0xFF, 100);
        }

        private void RightBrackets(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt4 = 0;

            // Mirror of LeftBrackets, using the same double-width arc box: the 270-360 quarter
            // forms the top and the 0-90 quarter the bottom.
            int size = (siz.Height) * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, siz.Width*2, size * 2);

            Point[] pts = new Point[80];
            Point[] pts4 = new Point[80];

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = 0; i < cnt4; i++)
            {
                // Shifting by -width centres the double-width arc box on x 0, so the quarter arcs
                // span from x 0 to the width.
                pts[cnt].X = pts4[i].X - siz.Width;
                pts[cnt].Y = pts4[i].Y;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X - siz.Width;
                pts[cnt].Y = pts4[i].Y + (siz.Height - (size * 2));
                cnt++;
            }

            this.PointCheck(pts, ref cnt);
            SegmentDraw(pos, siz, pts, cnt, Shape, 0xFF, 100);
        }
        //---------------------------------------------
        // 使われない
        //---------------------------------------------
        private void LeftCurlyBrace(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt4 = 0;

            // Built like the left brace in CurlyBrace, but the arc size comes from the full
            // height, and m_nYellowPoint2 sets calead, the height of the point. For example,
            // height 200 with 10800 puts the point at 100. The arc box here is only the width
            // wide, and the arcs are shifted by half the width.
            int size = (siz.Height) * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, siz.Width, size * 2);

            Point[] pts = new Point[80];
            Point[] pts4 = new Point[80];

            int calead = siz.Height * Shape.m_nYellowPoint2 / 21600;

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X + (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y + (siz.Height - (size * 2));
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts4[i].X - (siz.Width / 2);
                // calead places the point arcs: 270-360 sits just below it, and 0-90, raised a
                // further 2 * size, sits just above.
                pts[cnt].Y = pts4[i].Y + calead;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts4[i].X - (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y + calead - (size * 2);
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X + (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y;
                cnt++;
            }
            this.PointCheck(pts, ref cnt);

            SegmentDraw(pos, siz, pts, cnt, Shape, 0xFF, 100);
        }
        //------------------------------------------
        // 使われない
        //------------------------------------------
        private void RightCurlyBrace(Point pos, Size siz, XlsShape Shape)
        {
            int i;
            int cnt = 0;        // drawing counter.
            int cnt4 = 0;

            // Mirror of LeftCurlyBrace, with the same arc size and calead. The point arcs are
            // shifted right by half the width and the end arcs left.
            int size = (siz.Height) * Shape.m_nYellowPoint1 / 21600;
            Rectangle arc = new Rectangle(0, 0, siz.Width, size * 2);

            Point[] pts = new Point[80];
            Point[] pts4 = new Point[80];

            int calead = siz.Height * Shape.m_nYellowPoint2 / 21600;

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 270, 360);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X - (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 90, 180);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts4[i].X + (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y + calead - (size * 2);
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 180, 270);
            for (i = cnt4 - 1; i >= 0; i--)
            {
                pts[cnt].X = pts4[i].X + (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y + calead;
                cnt++;
            }

            m_XlsDraw.MakeCircleArc(pts4, arc, ref cnt4, 0, 90);
            for (i = 0; i < cnt4; i++)
            {
                pts[cnt].X = pts4[i].X - (siz.Width / 2);
                pts[cnt].Y = pts4[i].Y + (siz.Height - (size * 2));
                cnt++;
            }
            this.PointCheck(pts, ref cnt);

            SegmentDraw(pos, siz, pts, cnt, Shape, 0xFF, 100);
        }

        private static int[] lineNormal = new int[]
			{
				0,
				152400,
				635000,
				254000,
				0
			};
    }
}
