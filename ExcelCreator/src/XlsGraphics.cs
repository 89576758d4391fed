/*
 * Lets callers draw on a PDF page in integer hundredths of a point. Every drawing call converts
 * its coordinates, rectangles and point arrays through the F helpers (divide by UNIT), then passes
 * them on in points. It also builds pens and Excel-style pattern brushes, draws text rotated about
 * a rectangle's centre, and measures text back into hundredths. Save returns an opaque state that
 * must be passed back to Restore on the same object. A clip set with SetClip holds until that
 * Restore.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PdfGraphics = JalvoRia.PDF.Drawing.Graphics;

namespace ExcelCreator
{
	/// <summary>
	/// PDF のページに描く面。座標は 1/100 ポイントの整数 (左上原点) で、JalvoRia.PDF.Drawing.Graphics (ポイント単位) に渡します。
	/// </summary>
	internal class XlsGraphics
	{
		/// <summary>
		/// 1 ポイントあたりの単位数
		/// </summary>
		internal const int UNIT = 100;

		/// <summary>
		/// The wrapped surface, set once in the constructor; every drawing method forwards to it.
		/// </summary>
		private PdfGraphics							m_Graphics;

		internal XlsGraphics( PdfGraphics g )
		{
			m_Graphics = g;
		}

		/// <summary>
		/// 包んでいる PDF の Graphics
		/// </summary>
		internal PdfGraphics Graphics
		{
			get
			{
				return m_Graphics;
			}
		}

		/// <summary>
		/// Converts hundredths of a point to points, e.g. 1250 becomes 12.5.
		/// </summary>
		private static float F( int v )
		{
			return (float)v / UNIT;
		}

		private static RectangleF F( Rectangle r )
		{
			return new RectangleF( F( r.X ), F( r.Y ), F( r.Width ), F( r.Height ) );
		}

		/// <summary>
		/// Only the first count points are converted, so pts may be a longer buffer; a count above
		/// pts.Length throws.
		/// </summary>
		private static PointF[] F( Point[] pts, int count )
		{
			PointF[] ret = new PointF[count];
			for( int i = 0 ; i < count ; i ++ )
			{
				ret[i] = new PointF( F( pts[i].X ), F( pts[i].Y ) );
			}
			return ret;
		}

		/// <summary>
		/// ペン (幅は 1/100 ポイント、0 は最も細い線)
		/// </summary>
		internal static Pen MakePen( Color color, int width, DashStyle dash )
		{
			// The 0.1 pt floor turns width 0 into a hairline, e.g. 0 gives 0.1 pt and 50 gives 0.5
			// pt.
			Pen pen = new Pen( color, Math.Max( F( width ), 0.1f ) );
			pen.DashStyle = dash;
			return pen;
		}

		/// <summary>
		/// Excel の塗りつぶしパターン (1 塗りつぶし, 2〜18 網掛け) のブラシ。pattern 0 は null。
		/// </summary>
		internal static Brush MakePatternBrush( int pattern, Color fore, Color back )
		{
			// Zero or negative patterns give no brush, so the caller fills nothing.
			if( pattern <= 0 )
			{
				return null;
			}
			// Pattern 1, and any number past the end of the table, gives a solid brush in the fore
			// colour.
			if( pattern == 1 || pattern > s_Patterns.Length )
			{
				return new SolidBrush( fore );
			}
			Bitmap tile = new Bitmap( 8, 8 );
			// Pattern n reads entry n - 1 of the table.
			ulong bits = s_Patterns[pattern - 1];
			for( int y = 0 ; y < 8 ; y ++ )
			{
				for( int x = 0 ; x < 8 ; x ++ )
				{
					// The pixel at (x, y) is bit 63 - 8y - x, so the top bit is the upper-left
					// pixel and the lowest bit is (7, 7); a set bit takes the fore colour and a
					// clear bit the back colour.
					tile.SetPixel( x, y, ( ( bits >> ( 63 - y * 8 - x ) ) & 1 ) != 0 ? fore : back );
				}
			}
			// The 8x8 tile repeats across the filled area.
			TextureBrush brush = new TextureBrush( tile );
			tile.Dispose();
			return brush;
		}

		/// <summary>
		/// パターン 2〜18 の 8x8 ビット (上の行から、1 = 前景色)
		/// </summary>
		private static readonly ulong[] s_Patterns = {
			0xFFFFFFFFFFFFFFFF, 0xAA55AA55AA55AA55, 0xEEBBEEBBEEBBEEBB, 0x8822882288228822,
			0xFFFF0000FFFF0000, 0xCCCCCCCCCCCCCCCC, 0x993366CC993366CC, 0xCC663399CC663399,
			0xCCCC3333CCCC3333, 0xCCFF33FFCCFF33FF, 0xFF000000FF000000, 0x8888888888888888,
			0x1122448811224488, 0x8844221188442211, 0xFF888888FF888888, 0x8855225588552255,
			0x8000080080000800, 0x8000000008000000 };

		internal void FillPolygon( Brush brush, Point[] pts, int count )
		{
			m_Graphics.FillPolygon( brush, F( pts, count ) );
		}

		internal void DrawPolyline( Pen pen, Point[] pts, int count )
		{
			m_Graphics.DrawLines( pen, F( pts, count ) );
		}

		internal void DrawLine( Pen pen, int x1, int y1, int x2, int y2 )
		{
			m_Graphics.DrawLine( pen, F( x1 ), F( y1 ), F( x2 ), F( y2 ) );
		}

		/// <summary>
		/// 矩形 (X, Y, Width, Height) を塗ります。
		/// </summary>
		internal void FillRectangle( Brush brush, Rectangle r )
		{
			m_Graphics.FillRectangle( brush, F( r ) );
		}

		/// <summary>
		/// 矩形 (X, Y, Width, Height) の中に文字を描きます。angle は反時計回りの角度 (度)。
		/// </summary>
		internal void DrawString( string text, Font font, Color color, Rectangle r, StringFormat format, int angle )
		{
			using( SolidBrush brush = new SolidBrush( color ) )
			{
				if( angle == 0 )
				{
					// With no angle, the text is drawn straight into the converted rectangle.
					m_Graphics.DrawString( text, font, brush, F( r ), format );
					return;
				}
				// 矩形の中心で回し、回した向きの矩形に描く
				PdfGraphics.GraphicsState state = m_Graphics.Save();
				RectangleF rc = F( r );
				m_Graphics.TranslateTransform( rc.X + rc.Width / 2, rc.Y + rc.Height / 2 );
				// Rotating by -angle makes a positive angle turn counter-clockwise, as the summary
				// states.
				m_Graphics.RotateTransform( -angle );
				// Past 45 degrees the text runs along the other side, so width and height swap.
				// For example, angle 90 on a 100 x 20 pt rectangle lays out in a box 20 wide and
				// 100 high in the turned frame, centred on the origin.
				bool upright = Math.Abs( angle ) > 45;
				float w = upright ? rc.Height : rc.Width, h = upright ? rc.Width : rc.Height;
				m_Graphics.DrawString( text, font, brush, new RectangleF( -w / 2, -h / 2, w, h ), format );
				// Restoring drops the translate and rotate, so later calls are not turned.
				m_Graphics.Restore( state );
			}
		}

		/// <summary>
		/// 文字列の大きさ (1/100 ポイント)
		/// </summary>
		internal Size MeasureString( string text, Font font )
		{
			SizeF size = m_Graphics.MeasureString( text, font );
			// Rounding up keeps the size from falling short of the text, e.g. 12.341 pt becomes
			// 1235.
			return new Size( (int)Math.Ceiling( size.Width * UNIT ), (int)Math.Ceiling( size.Height * UNIT ) );
		}

		/// <summary>
		/// 画像を矩形 (X, Y, Width, Height) に描きます。
		/// </summary>
		internal void DrawImage( Image image, Rectangle r )
		{
			m_Graphics.DrawImage( image, F( r ) );
		}

		internal object Save()
		{
			return m_Graphics.Save();
		}

		internal void Restore( object state )
		{
			// The state must be the object Save returned; anything else fails the cast.
			m_Graphics.Restore( (PdfGraphics.GraphicsState)state );
		}

		/// <summary>
		/// 矩形 (X, Y, Width, Height) で切り抜きます (Restore で戻ります)。
		/// </summary>
		internal void SetClip( Rectangle r )
		{
			m_Graphics.SetClip( F( r ) );
		}

		internal void SetClip( Point[] pts, int count )
		{
			m_Graphics.SetClip( F( pts, count ) );
		}
	}
}
