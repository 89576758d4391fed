/*
 * Holds the GDI state that an EMF replay needs and applies it to the PDF surface. EmfDocument
 * keeps one current instance, pushes it and continues on a Clone at each save, and pops back on
 * restore; records change its fields and then call its drawing helpers. Coordinates go from
 * logical to device through World and the map-mode page transform, then from device to surface
 * through Device, and Apply sets the product on the surface before drawing. Pens and brushes are
 * reduced to one colour each, ROP2 is applied to that colour, and clipping is tracked per save
 * level so that a later replace can undo it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

using JalvoRia.PDF.Drawing.EMF.Records;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;

namespace JalvoRia.PDF.Drawing.EMF
{
	/// <summary>EMF を再生している間の DC(デバイス コンテキスト)の状態。EMR_SAVEDC で写しを積み、EMR_RESTOREDC で戻します。</summary>
	/// <remarks>
	/// ペンとブラシを作るレコードは Record.cs にないので、色が分かるのはストック オブジェクトだけです。
	/// 既定は GDI と同じく WHITE_BRUSH と BLACK_PEN(幅 1 デバイス単位)。
	/// ほかのレコードが作ったブラシは色が分からないので塗らず、ペンは BLACK_PEN と同じ線で代えます。
	/// 文字色と背景色は GDI と同じく文字とその背景にだけ使い、多角形の塗りには使いません。
	/// </remarks>
	internal class DeviceContext
	{
		/// <summary>
		/// GDI text-alignment flags tested against TextAlign.
		/// </summary>
		internal const uint TA_UPDATECP = 1, TA_RIGHT = 2, TA_CENTER = 6, TA_BOTTOM = 8, TA_BASELINE = 24;

		/// <summary>MM_LOMETRIC～MM_TWIPS の 1 単位の mm</summary>
		private static readonly float[] s_MetricMM = { 0.1f, 0.01f, 0.254f, 0.0254f, 25.4f / 1440f };

		internal Color TextColor = Color.Black;
		internal Color BkColor = Color.White;
		internal BkMode BkMode = BkMode.OPAQUE;
		internal uint TextAlign;
		internal FillMode PolyFillMode = FillMode.Alternate;
		/// <summary>選んでいるフォント。null ならストック フォント。</summary>
		internal EMR_EXTCREATEFONTINDIRECTW Font;
		/// <summary>塗りと線の色。透明なら塗らない・描かない(NULL_BRUSH, NULL_PEN)。</summary>
		internal Color BrushColor = Color.White, PenColor = Color.Black;
		internal ROP2 Rop2 = ROP2.R2_COPYPEN;
		internal uint StretchBltMode = 1, IcmMode = 1, Palette;
		internal float MiterLimit = 10;
		/// <summary>BEGINPATH～ENDPATH の間。パスを使うレコードは Record.cs にないので、この間は描きません。</summary>
		internal bool InPath;
		/// <summary>TA_UPDATECP の現在位置(論理単位)。MOVETOEX は Record.cs にないので (0,0) から。</summary>
		internal PointF CurrentPosition;
		/// <summary>
		/// Starts as 1 (MM_TEXT), where one logical unit is one device unit.
		/// </summary>
		internal uint MapMode = 1;
		internal Point WindowOrg;
		/// <summary>
		/// Extents start at 1 : 1, so anisotropic scaling stays neutral until a record sets them.
		/// </summary>
		internal Size WindowExt = new Size(1, 1), ViewportExt = new Size(1, 1);
		internal GdiMatrix World = new GdiMatrix();
		/// <summary>デバイス単位 → 描画面(再生の始めに決めます)</summary>
		internal GdiMatrix Device;
		/// <summary>参照デバイスの 1 mm あたりの画素数</summary>
		internal SizeF PixelsPerMM;
		/// <summary>EMR_SAVEDC のときの描画面の状態</summary>
		internal Graphics.GraphicsState Saved;
		/// <summary>この階層で初めてクリップする前の状態。RGN_COPY はここへ戻してクリップを外します。</summary>
		internal Graphics.GraphicsState ClipState;

		internal DeviceContext Clone()
		{
			// MemberwiseClone shares references. World is copied so that transforms changed after
			// a save do not reach the saved DC, while Device and the font record stay shared.
			DeviceContext dc = (DeviceContext)MemberwiseClone();
			dc.World = World.Clone();
			// The copy has not clipped at its own level yet, so its first Clip saves a fresh
			// state, and a replace there never removes the outer level's clip.
			dc.ClipState = null;
			return dc;
		}

		#region 座標変換

		/// <summary>論理単位 → デバイス単位(ワールド変換 × 写像モードのページ変換)。</summary>
		internal GdiMatrix LogicalToDevice()
		{
			// For MM_TEXT and any other mode not handled below, the page scale stays 1.
			float sx = 1, sy = 1;
			if (MapMode == 7 || MapMode == 8)	// MM_ISOTROPIC, MM_ANISOTROPIC
			{
				// A window extent of 0 leaves that axis at 1 instead of dividing by zero. For
				// example, window 1000 x 1000 and viewport 500 x -250 give sx 0.5 and sy -0.25.
				sx = (WindowExt.Width == 0 ? 1 : (float)ViewportExt.Width / WindowExt.Width);
				sy = (WindowExt.Height == 0 ? 1 : (float)ViewportExt.Height / WindowExt.Height);
				if (MapMode == 7)
				{
					// Isotropic mode keeps each sign but uses the smaller magnitude on both axes,
					// so the example becomes 0.25 and -0.25.
					float s = Math.Min(Math.Abs(sx), Math.Abs(sy));
					sx = Math.Sign(sx) * s;
					sy = Math.Sign(sy) * s;
				}
			}
			else if (MapMode >= 2 && MapMode <= 6)
			{
				// 長さの単位の写像モードは y が上向き
				sx = s_MetricMM[MapMode - 2] * PixelsPerMM.Width;
				// MapMode 2..6 index s_MetricMM from 0. For example, MM_LOMETRIC (2) at 3.78 px/mm
				// gives sx 0.378 and sy -0.378; the minus turns y-up logical units into y-down
				// device units.
				sy = -s_MetricMM[MapMode - 2] * PixelsPerMM.Height;
			}
			GdiMatrix m = World.Clone();
			// The window origin moves to device 0; e.g. origin (100, 0) with sx 0.5 shifts x by
			// -50.
			using (GdiMatrix page = new GdiMatrix(sx, 0, 0, sy, -WindowOrg.X * sx, -WindowOrg.Y * sy))
			{
				// Appending applies the page step after World, so points pass through the world
				// transform first.
				m.Multiply(page, MatrixOrder.Append);
			}
			return m;
		}

		/// <summary>論理単位で(device なら デバイス単位で)描けるよう、描画面の変換を合わせます。</summary>
		internal void Apply(Graphics g, bool device = false)
		{
			// When device is true, the logical step is skipped for points that are already in
			// device units.
			using (GdiMatrix m = (device ? new GdiMatrix() : LogicalToDevice()))
			{
				// Device is set by Play, so the surface matrix maps logical to device to surface.
				m.Multiply(Device, MatrixOrder.Append);
				using (Matrix pm = new Matrix(m))
				{
					g.Transform = pm;
				}
			}
		}

		/// <summary>論理単位 → デバイス単位の行列式。負なら裏返しです。</summary>
		internal float Determinant()
		{
			using (GdiMatrix m = LogicalToDevice())
			{
				float[] e = m.Elements;
				// This is the determinant of the 2x2 linear part; translation does not affect it.
				return e[0] * e[3] - e[1] * e[2];
			}
		}

		/// <summary>1 デバイス単位を論理単位で表した長さ。</summary>
		internal float DeviceUnit()
		{
			double det = Math.Abs(Determinant());
			// The square root of the area scale gives the linear scale; e.g. 0.25 on both axes
			// gives det 0.0625 and 4 logical units per device unit. A degenerate transform falls
			// back to 1.
			return det > 0 ? (float)(1 / Math.Sqrt(det)) : 1;
		}

		/// <summary>EMR_MODIFYWORLDTRANSFORM。</summary>
		internal void ModifyWorld(XFORM x, uint mode)
		{
			using (GdiMatrix m = new GdiMatrix(x.eM11, x.eM12, x.M21, x.M22, x.eDx, x.eDy))
			{
				// Identity and set both clear first; for set, the prepend that follows onto
				// identity leaves exactly x.
				if (mode == 1 || mode == 4)		// MWT_IDENTITY, MWT_SET
				{
					World.Reset();
				}
				if (mode >= 2 && mode <= 4)		// MWT_LEFTMULTIPLY は x × 今の変換、MWT_RIGHTMULTIPLY は 今の変換 × x
				{
					// Mode 3 appends x after the current transform and mode 2 prepends it; other
					// mode values change nothing.
					World.Multiply(m, mode == 3 ? MatrixOrder.Append : MatrixOrder.Prepend);
				}
			}
		}

		#endregion

		#region オブジェクトと色

		/// <summary>EMR_SELECTOBJECT。type はハンドルを作ったレコードの種類です。</summary>
		internal void Select(IDocument doc, uint id, uint type)
		{
			// A clear high bit means a handle from a creating record, looked up in the live handle
			// table.
			if ((id & 0x80000000) == 0)
			{
				EMR_EXTCREATEFONTINDIRECTW font = doc.GetObject((int)id) as EMR_EXTCREATEFONTINDIRECTW;
				if (font != null)
				{
					Font = font;
				}
				else if (type == 38 || type == 95)		// CREATEPEN, EXTCREATEPEN
				{
					PenColor = Color.Black;
				}
				else if (type == 39 || type == 93 || type == 94)	// CREATEBRUSHINDIRECT, CREATEMONOBRUSH, CREATEDIBPATTERNBRUSHPT
				{
					BrushColor = Color.Transparent;
				}
				// A handle missing from the table, or made by another kind of record, changes
				// nothing.
				return;
			}
			// Stock objects carry the high bit; e.g. 0x80000005 selects NULL_BRUSH.
			switch (id & 0x7FFFFFFF)	// ストック オブジェクト
			{
				case 0: BrushColor = Color.White; break;					// WHITE_BRUSH
				case 1: BrushColor = Color.FromArgb(192, 192, 192); break;	// LTGRAY_BRUSH
				case 2: BrushColor = Color.FromArgb(128, 128, 128); break;	// GRAY_BRUSH
				case 3: BrushColor = Color.FromArgb(64, 64, 64); break;		// DKGRAY_BRUSH
				case 4: BrushColor = Color.Black; break;					// BLACK_BRUSH
				case 5: BrushColor = Color.Transparent; break;				// NULL_BRUSH
				case 6: PenColor = Color.White; break;						// WHITE_PEN
				case 7: PenColor = Color.Black; break;						// BLACK_PEN
				case 8: PenColor = Color.Transparent; break;				// NULL_PEN
				case 15: break;												// DEFAULT_PALETTE
				case 18: BrushColor = Color.White; break;					// DC_BRUSH(既定の色)
				case 19: PenColor = Color.Black; break;						// DC_PEN(既定の色)
				// Every other stock index is taken as a stock font, which falls back to the
				// built-in font.
				default: Font = null; break;								// ストック フォント
			}
		}

		/// <summary>選んでいるフォント。ストック フォントなら 16 デバイス単位のフォントを作るので、created なら呼び出し側で破棄します。</summary>
		internal System.Drawing.Font GetFont(out bool created)
		{
			// A font record without a built font also counts as missing.
			created = (Font == null || Font.Font == null);
			// The size is 16 device units expressed in logical units through DeviceUnit, and it
			// reads as points because Play sets the page unit to points.
			return created ? new System.Drawing.Font(FontFamily.GenericSansSerif, 16 * DeviceUnit(), GraphicsUnit.Point) : Font.Font;
		}

		/// <summary>COLORREF(0x00BBGGRR)を色にします。</summary>
		internal static Color ToColor(uint cr)
		{
			// The low byte is red; e.g. 0x00123456 gives R 0x56, G 0x34, B 0x12, always opaque.
			return Color.FromArgb((int)(cr & 0xFF), (int)((cr >> 8) & 0xFF), (int)((cr >> 16) & 0xFF));
		}

		/// <summary>ROP2 を色に当てはめます(透明なら描かない)。下の色と混ぜる演算は PDF にないので、そのまま上に描きます。</summary>
		private Color Rop(Color c)
		{
			switch (Rop2)
			{
				// Transparent tells the callers to draw nothing.
				case ROP2.R2_NOP: return Color.Transparent;
				case ROP2.R2_BLACK: return Color.Black;
				case ROP2.R2_WHITE: return Color.White;
				// The channels are inverted, but a transparent colour stays transparent, so NULL
				// pens stay invisible.
				case ROP2.R2_NOTCOPYPEN: return c.A == 0 ? c : Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);
				default: return c;
			}
		}

		#endregion

		#region 描画

		/// <summary>多角形(論理単位)を今の塗りで一つのパスとして多角形の塗りつぶしモードで塗り、今の線で縁取ります。</summary>
		internal void DrawPolygons(Graphics g, PointF[][] polys)
		{
			// Pieces with fewer than two points are dropped, such as the empty pieces Split can
			// make.
			polys = Array.FindAll(polys, p => p.Length >= 2);
			if (InPath || polys.Length == 0)
			{
				return;
			}
			Apply(g);
			Color fill = Rop(BrushColor);
			Color line = Rop(PenColor);
			if (fill.A != 0)
			{
				using (SolidBrush brush = new SolidBrush(fill))
				{
					// The pieces are joined into one polygon, so holes and overlaps follow
					// PolyFillMode across all of them.
					g.FillPolygon(brush, Join(polys), PolyFillMode);
				}
			}
			if (line.A != 0)
			{
				using (Pen pen = new Pen(line, DeviceUnit()))	// ストックのペンは幅 1 デバイス単位
				{
					// Outlines are drawn per piece, so the connecting edges added by Join are
					// never stroked.
					foreach (PointF[] p in polys)
					{
						g.DrawPolygon(pen, p);
					}
				}
			}
		}

		/// <summary>矩形を一色で塗ります(透明なら塗らない)。</summary>
		internal static void FillRect(Graphics g, Color c, RectangleF rect)
		{
			if (c.A != 0)
			{
				using (SolidBrush brush = new SolidBrush(c))
				{
					g.FillRectangle(brush, rect);
				}
			}
		}

		/// <summary>
		/// BITBLT / STRETCHDIBITS。DIB(BMP ファイルの形)の src の部分を dest(論理単位)に描きます。
		/// 塗るだけのラスタ演算(BLACKNESS, WHITENESS, PATCOPY)は矩形を塗り、ほかの演算は下の色と混ぜられないので画像をそのまま描きます。
		/// </summary>
		internal void Blt(Graphics g, byte[] dib, Rectangle src, bool bottomUp, RectangleF dest, uint rop)
		{
			Apply(g);
			// The three fill-only operations paint dest black, white or in the brush colour, and
			// never read the bitmap.
			if (rop == 0x00000042 || rop == 0x00FF0062 || rop == 0x00F00021)
			{
				FillRect(g, rop == 0x00000042 ? Color.Black : rop == 0x00FF0062 ? Color.White : BrushColor, dest);
				return;
			}
			// All other operations need pixel data; without it nothing is drawn.
			if (dib == null)
			{
				return;
			}
			using (MemoryStream ms = new MemoryStream(dib))
			using (Bitmap bmp = new Bitmap(ms))
			{
				if (bottomUp)
				{
					// For example, a 100-pixel-high image with src Y 10 and height 20 reads from
					// row 70.
					src.Y = bmp.Height - src.Y - src.Height;	// 下から上の DIB は左下が原点
				}
				// A source covering the whole bitmap is drawn directly, without copying.
				if (src == new Rectangle(0, 0, bmp.Width, bmp.Height))
				{
					g.DrawImage(bmp, dest);
					return;
				}
				// The source is clamped to the bitmap; a source lying wholly outside it draws
				// nothing.
				src.Intersect(new Rectangle(0, 0, bmp.Width, bmp.Height));
				if (!src.IsEmpty)
				{
					using (Bitmap part = bmp.Clone(src, bmp.PixelFormat))
					{
						g.DrawImage(part, dest);
					}
				}
			}
		}

		/// <summary>
		/// クリップを付けます。replace ならこの階層で付けたクリップを外してから(外の階層のクリップは PDF では外せないので残ります)。
		/// polys が null ならクリップを外すだけです。device なら polys はデバイス単位です。
		/// </summary>
		internal void Clip(Graphics g, PointF[][] polys, bool replace, bool device)
		{
			if (replace && ClipState != null)
			{
				g.Restore(ClipState);
				ClipState = null;
			}
			// With no polygons the call only removes clipping, so a replace with nothing clears
			// this level's clip.
			if (polys == null || polys.Length == 0)
			{
				return;
			}
			if (ClipState == null)
			{
				// The state before this level's first clip is kept, so that a later replace can
				// return to it.
				ClipState = g.Save();
			}
			Apply(g, device);
			// The clip uses the joined pieces under the transform that Apply has just set.
			g.SetClip(Join(polys));
		}

		#endregion

		#region 点

		internal static PointF[] Points(POINTL[] pts)
		{
			return Array.ConvertAll(pts, p => new PointF(p.x, p.y));
		}

		internal static PointF[] Points(POINTS[] pts)
		{
			return Array.ConvertAll(pts, p => new PointF(p.x, p.y));
		}

		/// <summary>矩形を時計回りの多角形にします。</summary>
		internal static PointF[] Points(RECTL r)
		{
			return new PointF[] { new PointF(r.left, r.top), new PointF(r.right, r.top), new PointF(r.right, r.bottom), new PointF(r.left, r.bottom) };
		}

		/// <summary>点の並びを多角形ごとの頂点の数で分けます。</summary>
		internal static PointF[][] Split(PointF[] pts, uint[] counts)
		{
			List<PointF[]> polys = new List<PointF[]>();
			int pos = 0;
			foreach (uint n in counts)
			{
				// Each piece takes at most the points left; e.g. 7 points with counts {4, 4} give
				// pieces of 4 and 3, and any further counts give empty pieces.
				PointF[] p = new PointF[Math.Min(n, (uint)(pts.Length - pos))];
				Array.Copy(pts, pos, p, 0, p.Length);
				polys.Add(p);
				pos += p.Length;
			}
			return polys.ToArray();
		}

		/// <summary>
		/// 多角形を一つの多角形につなぎます。つなぎの辺は行きと帰りで同じ所を通り面積がないので、
		/// 偶奇規則でも非ゼロ規則でも塗りとクリップは変わりません。
		/// </summary>
		private static PointF[] Join(PointF[][] polys)
		{
			List<PointF> pts = new List<PointF>();
			foreach (PointF[] p in polys)
			{
				pts.AddRange(p);
				// A single polygon is returned unchanged.
				if (polys.Length > 1)
				{
					pts.Add(p[0]);
					// After each piece the path returns to that piece's first point and then to
					// the first piece's first point; e.g. squares a and b give a0..a3, a0, a0,
					// b0..b3, b0, a0.
					pts.Add(polys[0][0]);
				}
			}
			return pts.ToArray();
		}

		#endregion
	}
}
