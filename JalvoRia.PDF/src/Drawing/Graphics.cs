/*
 * Mimics System.Drawing.Graphics over a PDF page by appending content-stream operators through the
 * inherited Append. The world Matrix raises Transformed on each change, and UpdateCtm answers with
 * only the difference from the last matrix it wrote as a cm operator. The GraphicStateStack
 * mirrors the PDF q/Q nesting, and the pen and brush setters use its top element as a cache so
 * they only write operators whose value has changed. Save and Restore pair q with Q and also put
 * back the matrix, unit, line cap and line join, which the stack does not hold.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

using JalvoRia.PDF.Objects;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// System.Drawing.Graphics に似せた描画面。ページの内容ストリームに PDF の演算子を書きます。
	/// 座標は GDI と同じく左上が原点で y は下向き、単位は PageUnit(既定はポイント)です。
	/// </summary>
	public class Graphics : ContentObject
	{
		/// <summary>
		/// Save が返す状態。Restore に渡します。
		/// </summary>
		public sealed class GraphicsState
		{
			/// <summary>
			/// Stack depth just after this state's q. Restore pops until the depth falls below
			/// this, which undoes that q and every later one.
			/// </summary>
			internal int _level;
			/// <summary>
			/// Shared, not copied. UpdateCtm and Restore only replace _ctm with an array and never
			/// write into one, so sharing it here is enough.
			/// </summary>
			internal double[] _ctm;
			internal System.Drawing.Drawing2D.Matrix _world;
			internal GraphicsUnit _pageUnit;
			internal int _lineCap;
			internal int _lineJoin;

			internal GraphicsState()
			{
			}
		}

		/// <summary>楕円をベジエで近似する係数</summary>
		private const double KAPPA = 0.5522847498;

		/// <summary>斜体をまねるときの傾き</summary>
		private const float ITALIC_SHEAR = 0.21f;

		/// <summary>太字をまねるときの線幅(文字の大きさに対する比)</summary>
		private const float BOLD_WIDTH = 0.03f;

		/// <summary>
		/// Owner of the resources that fonts, images and patterns are registered in.
		/// </summary>
		private PageObject _page;

		/// <summary>
		/// May be null; it is only read for the horizontal DPI when a texture brush becomes a
		/// pattern.
		/// </summary>
		private System.Drawing.Graphics _graphics;

		private GraphicStateStack _stack;

		private Matrix _transform;

		/// <summary>ページの反転の後に掛けた行列(ワールド変換 × 単位の拡大)</summary>
		private double[] _ctm;

		/// <summary>
		/// UnitScale turns this into points and multiplies it into the matrix that is written, so
		/// coordinates are given in this unit.
		/// </summary>
		private GraphicsUnit _pageUnit = GraphicsUnit.Point;

		/// <summary>
		/// Kept outside the stack and saved only by Save and Restore; 0 matches the PDF default, so
		/// a pen with the default cap and join writes no J or j.
		/// </summary>
		private int _lineCap;

		private int _lineJoin;

		private bool _isReplaceYenSign = true;

		private bool _isEmulateFontStyle = true;

		/// <summary>
		/// Sets up the empty state and writes the one fixed flip that every later cm is applied on
		/// top of.
		/// </summary>
		internal Graphics(PageObject page, System.Drawing.Graphics g)
		{
			_page = page;
			_graphics = g;
			_stack = new GraphicStateStack();
			// PDF の初期の塗りは黒
			_stack.TopElement.PaintColor = Color.Black;
			// Identity, meaning nothing is applied yet beyond the flip; UpdateCtm measures each
			// later change against this.
			_ctm = new double[] { 1, 0, 0, 1, 0, 0 };
			_transform = new Matrix();
			// Subscribing here makes each transform call below emit its own cm through
			// OnTransformed.
			_transform.Transformed += new Matrix.TransformEventHandler(OnTransformed);
			// 左上を原点にして y を下向きにする
			Append("1 0 0 -1 0 " + F(page.PaperSize.Height) + " cm\n");
		}

		public override string ToString()
		{
			return base.ToString() + "(Graphics)";
		}

		#region 設定

		/// <summary>
		/// 文字列の「\」を「¥」に置き換えるかどうか。既定は true。
		/// </summary>
		public bool IsReplaceYenSign
		{
			get { return _isReplaceYenSign; }
			set { _isReplaceYenSign = value; }
		}

		/// <summary>
		/// フォントに太字・斜体がないとき、それをまねて描くかどうか。既定は true。
		/// </summary>
		public bool IsEmulateFontStyle
		{
			get { return _isEmulateFontStyle; }
			set { _isEmulateFontStyle = value; }
		}

		#endregion

		#region 状態と座標変換

		/// <summary>
		/// 今の状態を保存します(q)。
		/// </summary>
		public GraphicsState Save()
		{
			// The q comes first, so the depth recorded below counts the new level.
			PushState();
			GraphicsState state = new GraphicsState();
			state._level = _stack.Count;
			state._ctm = _ctm;
			state._world = _transform.TransformMatrix;
			state._pageUnit = _pageUnit;
			state._lineCap = _lineCap;
			state._lineJoin = _lineJoin;
			return state;
		}

		/// <summary>
		/// Save で保存した状態に戻します(Q)。後から保存した状態も捨てます。
		/// </summary>
		public void Restore(GraphicsState state)
		{
			// A deeper Restore has already popped past this level, so the state is stale and
			// nothing is undone.
			if (_stack.Count < state._level)
			{
				return;
			}
			// Count > 1 keeps the base element, whose q was never written, so no unmatched Q is
			// produced.
			while (_stack.Count >= state._level && _stack.Count > 1)
			{
				PopState();
			}
			// No cm is written: the Q above already returned the PDF matrix to this saved value.
			// SetWorld updates the Matrix without events for the same reason.
			_ctm = state._ctm;
			_pageUnit = state._pageUnit;
			_lineCap = state._lineCap;
			_lineJoin = state._lineJoin;
			SetWorld(state._world);
		}

		/// <summary>
		/// ワールド変換。返す Matrix への変更はそのまま描画に効きます。
		/// </summary>
		public Matrix Transform
		{
			get { return _transform; }
			set
			{
				// SetWorld suppresses the per-step events, so UpdateCtm then writes the whole
				// change as a single cm.
				SetWorld(value.TransformMatrix);
				UpdateCtm();
			}
		}

		/// <summary>
		/// 座標の単位。
		/// </summary>
		public GraphicsUnit PageUnit
		{
			get { return _pageUnit; }
			set
			{
				// Ratio of new to old points-per-unit; for example Point to Millimeter gives
				// 72/25.4 ≈ 2.8346.
				float scale = (float)(UnitScale(value) / UnitScale(_pageUnit));
				// Assigned before the matrix is scaled, so any update the matrix triggers already
				// uses the new unit.
				_pageUnit = value;
				_transform.PageUnitScale(scale, scale);
			}
		}

		public void MultiplyTransform(System.Drawing.Drawing2D.Matrix matrix)
		{
			_transform.Multiply(matrix, MatrixOrder.Prepend);
		}

		public void MultiplyTransform(System.Drawing.Drawing2D.Matrix matrix, MatrixOrder order)
		{
			_transform.Multiply(matrix, order);
		}

		public void RotateTransform(float angle)
		{
			_transform.Rotate(angle, MatrixOrder.Prepend);
		}

		public void RotateTransform(float angle, MatrixOrder order)
		{
			_transform.Rotate(angle, order);
		}

		public void ScaleTransform(float sx, float sy)
		{
			_transform.Scale(sx, sy, MatrixOrder.Prepend);
		}

		public void ScaleTransform(float sx, float sy, MatrixOrder order)
		{
			_transform.Scale(sx, sy, order);
		}

		public void TranslateTransform(float dx, float dy)
		{
			_transform.Translate(dx, dy, MatrixOrder.Prepend);
		}

		public void TranslateTransform(float dx, float dy, MatrixOrder order)
		{
			_transform.Translate(dx, dy, order);
		}

		public void ResetTransform()
		{
			_transform.Reset();
		}

		/// <summary>
		/// Matrix が変わったとき、差分を cm で書きます。
		/// </summary>
		private void OnTransformed(object sender, Matrix.TranformedEventArgs e)
		{
			UpdateCtm();
		}

		/// <summary>
		/// ワールド変換 × 単位の拡大を求め、今の行列との差分を cm で書きます。
		/// </summary>
		private void UpdateCtm()
		{
			float[] w = _transform.Elements;
			double s = UnitScale(_pageUnit);
			// Both arrays are affine [a b c d e f] in row-vector order; the world transform is
			// applied first, then the unit scale.
			double[] ctm = Multiply(new double[] { w[0], w[1], w[2], w[3], w[4], w[5] }, new double[] { s, 0, 0, s, 0, 0 });
			// PDF cm multiplies onto the current matrix, so the operator needed is new ×
			// inverse(old). Example: from identity, a translation of 10, 20 in points gives d = 1
			// 0 0 1 10 20.
			double[] d = Multiply(ctm, Invert(_ctm));
			_ctm = ctm;
			// A change that nets to identity within 1e-9 writes nothing, so repeated resets add no
			// cm operators.
			if (Math.Abs(d[0] - 1) < 1e-9 && Math.Abs(d[1]) < 1e-9 && Math.Abs(d[2]) < 1e-9
				&& Math.Abs(d[3] - 1) < 1e-9 && Math.Abs(d[4]) < 1e-9 && Math.Abs(d[5]) < 1e-9)
			{
				return;
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < 6; i++)
			{
				// Six decimals here against four in F; the extra digits keep error from building
				// up as differences are chained.
				sb.Append(d[i].ToString("0.######", CultureInfo.InvariantCulture)).Append(' ');
			}
			Append(sb.Append("cm\n").ToString());
		}

		/// <summary>
		/// イベントを出さずに Matrix の中身を入れ替えます。
		/// </summary>
		private void SetWorld(System.Drawing.Drawing2D.Matrix world)
		{
			// With the handler removed, Reset and Multiply do not write cm. Callers either rely on
			// Q having restored the PDF matrix or call UpdateCtm themselves.
			_transform.Transformed -= new Matrix.TransformEventHandler(OnTransformed);
			_transform.Reset();
			_transform.Multiply(world, MatrixOrder.Prepend);
			_transform.Transformed += new Matrix.TransformEventHandler(OnTransformed);
		}

		/// <summary>
		/// 1 単位が何ポイントか。
		/// </summary>
		internal static double UnitScale(GraphicsUnit unit)
		{
			// Unlisted units, Point included, count as 1 point per unit; Pixel and Display both
			// assume 96 per inch.
			switch (unit)
			{
				case GraphicsUnit.Inch:
					return 72.0;
				case GraphicsUnit.Millimeter:
					return 72.0 / 25.4;
				case GraphicsUnit.Document:
					return 72.0 / 300.0;
				case GraphicsUnit.Pixel:
				case GraphicsUnit.Display:
					return 72.0 / 96.0;
				default:
					return 1.0;
			}
		}

		/// <summary>
		/// 行列の積 a × b(a を先に掛ける)。
		/// </summary>
		private static double[] Multiply(double[] a, double[] b)
		{
			// Affine product for row vectors, so a point goes through a and then through b; the
			// translation of b is added after a's is transformed.
			return new double[] {
				a[0] * b[0] + a[1] * b[2],
				a[0] * b[1] + a[1] * b[3],
				a[2] * b[0] + a[3] * b[2],
				a[2] * b[1] + a[3] * b[3],
				a[4] * b[0] + a[5] * b[2] + b[4],
				a[4] * b[1] + a[5] * b[3] + b[5] };
		}

		/// <summary>
		/// 逆行列。
		/// </summary>
		private static double[] Invert(double[] m)
		{
			// Closed-form inverse of a 2×3 affine matrix: invert the 2×2 part, then move the
			// negated translation through it.
			double det = m[0] * m[3] - m[1] * m[2];
			return new double[] {
				m[3] / det,
				-m[1] / det,
				-m[2] / det,
				m[0] / det,
				(m[2] * m[5] - m[3] * m[4]) / det,
				(m[1] * m[4] - m[0] * m[5]) / det };
		}

		/// <summary>
		/// q を書き、今のグラフィック状態の写しを積みます。
		/// </summary>
		private void PushState()
		{
			GraphicState top = _stack.TopElement;
			// Copying the top keeps the cached colours and line settings, which stay valid after q
			// because q changes no PDF state.
			GraphicState state = (GraphicState)top.Clone();
			// A new TextState keeps text edits made above this q, such as the render mode
			// DrawString sets for bold, apart from the object the lower element holds.
			state.TState = new TextState();
			state.TState.TextRenderMode = top.TState.TextRenderMode;
			_stack.Push(state);
			Append("q\n");
		}

		/// <summary>
		/// Q を書き、グラフィック状態を一つ戻します。
		/// </summary>
		private void PopState()
		{
			// The cache is popped with the Q, so it again matches the state the PDF reader
			// restores.
			_stack.Pop();
			Append("Q\n");
		}

		#endregion

		#region クリップ

		/// <summary>
		/// 矩形でクリップします。今のクリップとの重なりになります。
		/// </summary>
		public void SetClip(RectangleF rect)
		{
			// W only narrows the clip; to widen it again, Restore a state saved before this call.
			Append(RectPath(rect.X, rect.Y, rect.Width, rect.Height) + "W n\n");
		}

		/// <summary>
		/// 多角形でクリップします。今のクリップとの重なりになります。
		/// </summary>
		public void SetClip(PointF[] points)
		{
			Append(PolyPath(points, true) + "W n\n");
		}

		#endregion

		#region 線と塗り

		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
		{
			// A fully transparent pen draws nothing and writes nothing.
			if (!SetPen(pen))
			{
				return;
			}
			Append(F(x1) + " " + F(y1) + " m " + F(x2) + " " + F(y2) + " l S\n");
		}

		/// <summary>
		/// 折れ線を描きます。
		/// </summary>
		public void DrawLines(Pen pen, PointF[] points)
		{
			if (!SetPen(pen))
			{
				return;
			}
			Append(PolyPath(points, false) + "S\n");
		}

		/// <summary>
		/// 多角形の輪郭を描きます。
		/// </summary>
		public void DrawPolygon(Pen pen, PointF[] points)
		{
			if (!SetPen(pen))
			{
				return;
			}
			Append(PolyPath(points, true) + "S\n");
		}

		/// <summary>
		/// 多角形を塗ります(FillMode.Alternate)。
		/// </summary>
		public void FillPolygon(Brush brush, PointF[] points)
		{
			FillPolygon(brush, points, FillMode.Alternate);
		}

		/// <summary>
		/// 多角形を塗ります。Alternate は f*、Winding は f。
		/// </summary>
		public void FillPolygon(Brush brush, PointF[] points, FillMode fillMode)
		{
			if (!SetBrush(brush))
			{
				return;
			}
			// Alternate uses the even-odd rule f*, any other mode the nonzero rule f.
			Append(PolyPath(points, true) + (fillMode == FillMode.Alternate ? "f*\n" : "f\n"));
		}

		public void DrawRectangle(Pen pen, float x, float y, float width, float height)
		{
			if (!SetPen(pen))
			{
				return;
			}
			Append(RectPath(x, y, width, height) + "S\n");
		}

		public void FillRectangle(Brush brush, RectangleF rect)
		{
			FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void FillRectangle(Brush brush, float x, float y, float width, float height)
		{
			if (!SetBrush(brush))
			{
				return;
			}
			Append(RectPath(x, y, width, height) + "f\n");
		}

		public void DrawEllipse(Pen pen, RectangleF rect)
		{
			if (!SetPen(pen))
			{
				return;
			}
			Append(EllipsePath(rect) + "S\n");
		}

		public void FillEllipse(Brush brush, RectangleF rect)
		{
			if (!SetBrush(brush))
			{
				return;
			}
			Append(EllipsePath(rect) + "f\n");
		}

		/// <summary>
		/// ペンの色・幅・破線・端・角を設定します。透明なペンなら false。
		/// </summary>
		private bool SetPen(Pen pen)
		{
			// Only alpha 0 is checked; other alpha values are not written, so partly transparent
			// pens draw opaque.
			Color color = pen.Color;
			if (color.A == 0)
			{
				return false;
			}
			GraphicState gs = _stack.TopElement;
			StringBuilder sb = new StringBuilder();
			if (!SameColor(gs.StrokeColor, color))
			{
				sb.Append(Rgb(color)).Append(" RG\n");
				gs.StrokeColor = color;
			}
			if (gs.LineWidth != pen.Width)
			{
				sb.Append(F(pen.Width)).Append(" w\n");
				gs.LineWidth = pen.Width;
			}
			float[] dash = DashOf(pen);
			// Offset is in pen widths like the pattern, so it is multiplied the same way; solid
			// lines use offset 0.
			float offset = (dash == null ? 0 : pen.DashOffset * (pen.Width > 0 ? pen.Width : 1));
			// A solid pen after a dashed one writes "[] 0 d", which turns dashing off.
			if (!SameDash(gs.DashPattern, dash) || gs.DashOffset != offset)
			{
				sb.Append('[');
				for (int i = 0; dash != null && i < dash.Length; i++)
				{
					sb.Append(i == 0 ? "" : " ").Append(F(dash[i]));
				}
				sb.Append("] ").Append(F(offset)).Append(" d\n");
				gs.DashStyle = pen.DashStyle;
				gs.DashPattern = dash;
				gs.DashOffset = offset;
			}
			// Only the start cap is used: Round maps to PDF cap 1, Square to 2, anything else to
			// butt cap 0.
			int cap = (pen.StartCap == LineCap.Round ? 1 : pen.StartCap == LineCap.Square ? 2 : 0);
			if (_lineCap != cap)
			{
				sb.Append(cap).Append(" J\n");
				_lineCap = cap;
			}
			// Round maps to PDF join 1, Bevel to 2, anything else to miter join 0.
			int join = (pen.LineJoin == LineJoin.Round ? 1 : pen.LineJoin == LineJoin.Bevel ? 2 : 0);
			if (_lineJoin != join)
			{
				sb.Append(join).Append(" j\n");
				_lineJoin = join;
			}
			if (gs.MiterLimit != pen.MiterLimit)
			{
				sb.Append(F(pen.MiterLimit)).Append(" M\n");
				gs.MiterLimit = pen.MiterLimit;
			}
			Append(sb.ToString());
			return true;
		}

		/// <summary>
		/// 破線の長さ(線幅を掛けたもの)。実線なら null。
		/// </summary>
		private static float[] DashOf(Pen pen)
		{
			float[] pattern;
			switch (pen.DashStyle)
			{
				case DashStyle.Dash:
					pattern = new float[] { 3, 1 };
					break;
				case DashStyle.Dot:
					pattern = new float[] { 1, 1 };
					break;
				case DashStyle.DashDot:
					pattern = new float[] { 3, 1, 1, 1 };
					break;
				case DashStyle.DashDotDot:
					pattern = new float[] { 3, 1, 1, 1, 1, 1 };
					break;
				case DashStyle.Custom:
					pattern = pen.DashPattern;
					break;
				default:
					return null;
			}
			// Patterns are in multiples of the line width; a zero width uses 1. Example: Dash at
			// width 2 gives [6 2].
			float unit = (pen.Width > 0 ? pen.Width : 1);
			float[] dash = new float[pattern.Length];
			for (int i = 0; i < pattern.Length; i++)
			{
				dash[i] = pattern[i] * unit;
			}
			return dash;
		}

		private static bool SameDash(float[] a, float[] b)
		{
			return a == b || a != null && b != null && System.Linq.Enumerable.SequenceEqual(a, b);
		}

		/// <summary>
		/// 塗りを設定します。テクスチャはパターン、それ以外は一色。透明なら false。
		/// </summary>
		private bool SetBrush(Brush brush)
		{
			GraphicState gs = _stack.TopElement;
			if (brush is TextureBrush)
			{
				// Pattern images are rasterised at the device DPI, or at 96 without a device
				// Graphics.
				short dpi = (short)(_graphics == null ? 96 : _graphics.DpiX);
				PatternObject pattern = _page.Resource.UsePatternObject((TextureBrush)brush, dpi);
				Append("/Pattern cs /" + pattern.Name + " scn\n");
				// Empty never passes SameColor, so the next solid brush must write rg, which also
				// leaves the pattern colour space.
				gs.PaintColor = Color.Empty;
				return true;
			}
			Color color = BrushColor(brush);
			if (color.A == 0)
			{
				return false;
			}
			// Drawing again in the current fill colour writes no operator.
			if (!SameColor(gs.PaintColor, color))
			{
				Append(Rgb(color) + " rg\n");
				gs.PaintColor = color;
			}
			return true;
		}

		/// <summary>
		/// ブラシの色。ハッチは前景色、グラデーションは始めの色。
		/// </summary>
		private static Color BrushColor(Brush brush)
		{
			// Hatch and gradient brushes collapse to one solid colour; any other brush type paints
			// black.
			if (brush is SolidBrush)
			{
				return ((SolidBrush)brush).Color;
			}
			if (brush is HatchBrush)
			{
				return ((HatchBrush)brush).ForegroundColor;
			}
			if (brush is LinearGradientBrush)
			{
				return ((LinearGradientBrush)brush).LinearColors[0];
			}
			return Color.Black;
		}

		private static bool SameColor(Color a, Color b)
		{
			// Compares RGB only, with alpha masked off; an Empty colour on either side never
			// matches.
			return !a.IsEmpty && !b.IsEmpty && (a.ToArgb() & 0xFFFFFF) == (b.ToArgb() & 0xFFFFFF);
		}

		private static string Rgb(Color c)
		{
			return F(c.R / 255.0) + " " + F(c.G / 255.0) + " " + F(c.B / 255.0);
		}

		private static string PolyPath(PointF[] points, bool close)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < points.Length; i++)
			{
				// First point starts the subpath with m and each later point adds a line with l.
				sb.Append(F(points[i].X)).Append(' ').Append(F(points[i].Y)).Append(i == 0 ? " m\n" : " l\n");
			}
			if (close)
			{
				sb.Append("h\n");
			}
			return sb.ToString();
		}

		private static string RectPath(float x, float y, float width, float height)
		{
			// Width and height go straight to re; with the flipped axis, a positive height runs
			// down the page as in GDI.
			return F(x) + " " + F(y) + " " + F(width) + " " + F(height) + " re\n";
		}

		/// <summary>
		/// 楕円を 4 つのベジエ曲線で表します。
		/// </summary>
		private static string EllipsePath(RectangleF rect)
		{
			// Example: rectangle 0, 0, 100, 50 gives rx 50, ry 25, centre 50, 25, control offsets
			// about 27.61 and 13.81; the path starts at 100, 25.
			double rx = rect.Width / 2.0;
			double ry = rect.Height / 2.0;
			double cx = rect.X + rx;
			double cy = rect.Y + ry;
			double kx = rx * KAPPA;
			double ky = ry * KAPPA;
			StringBuilder sb = new StringBuilder();
			sb.Append(F(cx + rx)).Append(' ').Append(F(cy)).Append(" m\n");
			AppendCurve(sb, cx + rx, cy + ky, cx + kx, cy + ry, cx, cy + ry);
			AppendCurve(sb, cx - kx, cy + ry, cx - rx, cy + ky, cx - rx, cy);
			AppendCurve(sb, cx - rx, cy - ky, cx - kx, cy - ry, cx, cy - ry);
			AppendCurve(sb, cx + kx, cy - ry, cx + rx, cy - ky, cx + rx, cy);
			return sb.Append("h\n").ToString();
		}

		private static void AppendCurve(StringBuilder sb, double x1, double y1, double x2, double y2, double x3, double y3)
		{
			sb.Append(F(x1)).Append(' ').Append(F(y1)).Append(' ')
				.Append(F(x2)).Append(' ').Append(F(y2)).Append(' ')
				.Append(F(x3)).Append(' ').Append(F(y3)).Append(" c\n");
		}

		/// <summary>
		/// 数値を指数なし・小数 4 桁までで書きます。
		/// </summary>
		private static string F(double value)
		{
			// Invariant culture keeps '.' as the decimal point; values round to four places, so
			// 128/255 is written as 0.502.
			return value.ToString("0.####", CultureInfo.InvariantCulture);
		}

		#endregion

		#region 画像

		public void DrawImage(Image image, RectangleF rect)
		{
			DrawImage(image, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// 画像を矩形に合わせて描きます。
		/// </summary>
		public void DrawImage(Image image, float x, float y, float width, float height)
		{
			// The image is registered through the page resources, and the name it returns is what
			// Do draws.
			ImageObject img = _page.Resource.UseImageObject(new ImageBinary(image));
			// 画像は下から上なので、y を反転して置く
			Append("q " + F(width) + " 0 0 " + F(-height) + " " + F(x) + " " + F(y + height) + " cm /" + img.Name + " Do Q\n");
		}

		#endregion

		#region 文字列

		/// <summary>
		/// 点を左上にして文字列を描きます。
		/// </summary>
		public void DrawString(string s, System.Drawing.Font font, Brush brush, PointF point)
		{
			// An empty rectangle turns off clipping, and a Center alignment on it centres each
			// line on the point's X.
			DrawString(s, font, brush, new RectangleF(point, SizeF.Empty), null);
		}

		/// <summary>
		/// 矩形の中に文字列を描きます。改行 '\n' で行を分け、format の配置に従います。
		/// 矩形に幅と高さがあれば(NoClip でなければ)矩形でクリップします。
		/// </summary>
		public void DrawString(string s, System.Drawing.Font font, Brush brush, RectangleF layoutRectangle, StringFormat format)
		{
			if (s == null || s.Length == 0)
			{
				return;
			}
			FontObject fo = GetFontObject(font);
			// Font size in the current unit; for example 12 pt with PageUnit Millimeter is about
			// 4.233.
			float size = (float)(font.SizeInPoints / UnitScale(_pageUnit));
			string[] lines = s.Replace("\r", "").Split('\n');
			string[] texts = new string[lines.Length];
			float[] widths = new float[lines.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				int w;
				texts[i] = fo.SetUseText(lines[i], _page.Resource, out w);
				// SetUseText reports width in thousandths of the font size, scaled here to the
				// current unit.
				widths[i] = w * size / 1000f;
			}
			float ascent = fo.BaseLine * size / 1000f;
			float lineHeight = LineHeight(fo, size);
			StringAlignment align = (format == null ? StringAlignment.Near : format.Alignment);
			StringAlignment lineAlign = (format == null ? StringAlignment.Near : format.LineAlignment);
			float top = layoutRectangle.Y;
			// Vertical placement uses the block height (line count × line height); Near keeps the
			// top of the rectangle.
			if (lineAlign == StringAlignment.Center)
			{
				top += (layoutRectangle.Height - lineHeight * lines.Length) / 2;
			}
			else if (lineAlign == StringAlignment.Far)
			{
				top += layoutRectangle.Height - lineHeight * lines.Length;
			}
			bool bold = _isEmulateFontStyle && (fo.IsEmulateFontStyle & FontStyle.Bold) != 0;
			bool italic = _isEmulateFontStyle && (fo.IsEmulateFontStyle & FontStyle.Italic) != 0;

			// Everything after this q (clip, fill colour, bold stroke settings) is undone by the
			// PopState at the end.
			PushState();
			if (layoutRectangle.Width > 0 && layoutRectangle.Height > 0
				&& (format == null || (format.FormatFlags & StringFormatFlags.NoClip) == 0))
			{
				Append(RectPath(layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height) + "W n\n");
			}
			if (!SetBrush(brush))
			{
				// A transparent brush leaves only the q and the clip, which this Q cancels.
				PopState();
				return;
			}
			StringBuilder sb = new StringBuilder("BT\n");
			if (bold)
			{
				// 塗りと同じ色で輪郭も描いて太らせる
				GraphicState gs = _stack.TopElement;
				// Render mode 2 fills and strokes each glyph. The cache is updated with it, and
				// the Q at the end undoes all of it.
				gs.TState.TextRenderMode = 2;
				gs.LineWidth = size * BOLD_WIDTH;
				gs.StrokeColor = BrushColor(brush);
				sb.Append("2 Tr ").Append(F(gs.LineWidth)).Append(" w ").Append(Rgb(gs.StrokeColor)).Append(" RG\n");
			}
			StringBuilder deco = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				float x = layoutRectangle.X;
				if (align == StringAlignment.Center)
				{
					x += (layoutRectangle.Width - widths[i]) / 2;
				}
				else if (align == StringAlignment.Far)
				{
					x += layoutRectangle.Width - widths[i];
				}
				// Set before the empty-line check, so an empty line still takes up a line's
				// height.
				float baseLine = top + lineHeight * i + ascent;
				if (texts[i].Length == 0)
				{
					continue;
				}
				// y を戻し、斜体なら傾ける
				sb.Append(F(size)).Append(" 0 ").Append(F(italic ? size * ITALIC_SHEAR : 0)).Append(' ')
					.Append(F(-size)).Append(' ').Append(F(x)).Append(' ').Append(F(baseLine)).Append(" Tm\n");
				sb.Append(texts[i]).Append('\n');
				if ((font.Style & FontStyle.Underline) != 0)
				{
					// Y runs down the page, so the underline sits just below the baseline; the
					// strikeout below is placed 0.3 of the size above it.
					deco.Append(RectPath(x, baseLine + size * 0.075f, widths[i], size * 0.05f));
				}
				if ((font.Style & FontStyle.Strikeout) != 0)
				{
					deco.Append(RectPath(x, baseLine - size * 0.3f, widths[i], size * 0.05f));
				}
			}
			sb.Append("ET\n");
			if (deco.Length > 0)
			{
				// Underlines and strikeouts are filled after ET with the current fill colour.
				sb.Append(deco.ToString()).Append("f\n");
			}
			Append(sb.ToString());
			PopState();
		}

		/// <summary>
		/// 文字列の幅(一番長い行)と高さ(行数 × 行の高さ)を今の単位で返します。
		/// </summary>
		public SizeF MeasureString(string text, System.Drawing.Font font)
		{
			FontObject fo = GetFontObject(font);
			float size = (float)(font.SizeInPoints / UnitScale(_pageUnit));
			string[] lines = text.Replace("\r", "").Split('\n');
			float width = 0;
			foreach (string line in lines)
			{
				int w;
				// Uses the same SetUseText width as DrawString, so measured widths match drawn
				// ones.
				fo.SetUseText(line, _page.Resource, out w);
				width = Math.Max(width, w * size / 1000f);
			}
			// Height is line count times LineHeight, the same spacing DrawString uses for layout.
			return new SizeF(width, LineHeight(fo, size) * lines.Length);
		}

		/// <summary>
		/// ベースラインから上の高さ(アセント)を今の単位で返します。
		/// </summary>
		internal float GetAscent(System.Drawing.Font font)
		{
			return GetFontObject(font).BaseLine * (float)(font.SizeInPoints / UnitScale(_pageUnit)) / 1000f;
		}

		/// <summary>
		/// フォントを取り出し、寸法を読み込みます。
		/// </summary>
		private FontObject GetFontObject(System.Drawing.Font font)
		{
			FontObject fo = _page.Resource.GetFontObject(font);
			// Font data is loaded before BaseLine, Descent or widths are read.
			fo.LoadFontData(fo.Embed);
			// Copied on each lookup, so the setting in force at draw time is the one used.
			fo.IsReplaceYenSign = _isReplaceYenSign;
			return fo;
		}

		/// <summary>
		/// 行の高さ(アセント + ディセント)。
		/// </summary>
		private static float LineHeight(FontObject fo, float size)
		{
			// Descent is taken as an absolute value so either sign adds to the height. Example:
			// BaseLine 880, Descent -120, size 10 gives 10.
			return (fo.BaseLine + Math.Abs(fo.Descent)) * size / 1000f;
		}

		#endregion
	}
}
