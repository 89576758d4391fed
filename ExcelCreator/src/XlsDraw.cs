using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ExcelCreator
{
	/// <summary>
	/// 図形を XlsGraphics に描く道具 (XlsDrawShape, XlsGradation が使います)。
	/// <para>座標は XlsGraphics と同じ 1/100 ポイントの整数で、左上が原点、y は下向きです。</para>
	/// <para>矩形 (Rectangle) は X = 左, Y = 上, Width = 右, Height = 下 (LTRB) として受け取ります。</para>
	/// <para>角度は度で、0° が 3 時の方向、画面の上で時計回りに増えます。</para>
	/// <para>線のスタイル: 下位 4 ビットが破線の種類 (0 線なし, 1 実線, 2 破線, 3 点線, 4 一点鎖線, 5 二点鎖線, 9 実線)、
	/// ビット 4〜7 が 0x10 なら極細線。線の太さは EMU (12700 EMU = 1 ポイント)。</para>
	/// <para>塗りのスタイル: 下位 8 ビットが Excel の塗りつぶしパターン (0 前景色で塗りつぶし, 1〜18 パターン, 0xff 塗りなし)。</para>
	/// <para>色の A が 0 のものは透明で、描きません。</para>
	/// </summary>
	public class XlsDraw
	{
		/// <summary>
		/// 描く先
		/// </summary>
		private XlsGraphics							m_Graphics;

		/// <summary>
		/// 図形の塗り (グラデーション・図) を描くもの。null でなければ PolygonEx はブラシで塗る代わりに、多角形の点を渡してこれを呼びます。
		/// </summary>
		private Action<Point[]>						m_Fill;

		/// <summary>
		/// 図形の塗りを描くものを設定します (null で戻します)。
		/// </summary>
		internal void SetFill( Action<Point[]> fill )
		{
			m_Fill = fill;
		}

		/// <summary>
		/// 描く先を返します。
		/// </summary>
		internal XlsGraphics GetGraphics()
		{
			return m_Graphics;
		}

		/// <summary>
		/// 描く先を設定します。
		/// </summary>
		internal void SetGraphics( XlsGraphics g )
		{
			m_Graphics = g;
		}

		/// <summary>
		/// pt[i] から pt[i + 1] へ向かう角度 (ラジアン、y は下向き) を返します。
		/// </summary>
		public double GetRadian( Point[] pt, int i )
		{
			return Math.Atan2( pt[i + 1].Y - pt[i].Y, pt[i + 1].X - pt[i].X );
		}

		/// <summary>
		/// EMU を描く単位 (1/100 ポイント) に直します (12700 EMU = 1 ポイント、四捨五入)。
		/// </summary>
		public int ConvertValue( uint emu )
		{
			// Adding half of 12700 before dividing rounds to nearest, and ulong keeps emu * UNIT
			// from overflowing. 12700 EMU converts to exactly UNIT.
			return (int)( ( (ulong)emu * XlsGraphics.UNIT + 12700 / 2 ) / 12700 );
		}

		/// <summary>
		/// 点を (0, 0) を中心に angle 度 (画面の上で時計回り) 回し、(x, y) だけずらします。点はその場で書き換えます。
		/// </summary>
		public void PolyOffset( int x, int y, int angle, Point[] pts, int count )
		{
			// Rotation comes before the shift, so pts must be relative to the centre of rotation.
			double rad = angle * Math.PI / 180.0d;
			double c = Math.Cos( rad );
			double s = Math.Sin( rad );

			for( int i = 0 ; i < count ; i ++ )
			{
				double px = pts[i].X;
				double py = pts[i].Y;

				// Floor(x + 0.5) rounds every half upward the same way, whereas Math.Round would
				// round halves to even.
				pts[i].X = (int)Math.Floor( px * c - py * s + 0.5d ) + x;
				pts[i].Y = (int)Math.Floor( px * s + py * c + 0.5d ) + y;
			}
		}

		/// <summary>
		/// 多角形の辺をどれも inset だけ平行にずらした多角形 (線の内側に収まる塗りの形) を作ります。
		/// 重なった点は一つにします。count は作った点の数になります。
		/// 縮めて潰れる (inset の 2 倍が外接矩形の幅か高さ以上の) ときは count = 0 です。
		/// </summary>
		/// <param name="pts">多角形の点 (最後の点が最初の点と同じでも、なくてもかまいません)</param>
		/// <param name="count">点の数</param>
		/// <param name="close">true: 結果の最後に最初の点を必ず足して閉じます。false: 入力が閉じているときだけ閉じます。</param>
		/// <param name="inset">ずらす幅 (1/100 ポイント)。線の太さの半分を渡します。</param>
		/// <param name="outer">true: 外側へ広げます。false: 内側へ縮めます。</param>
		public Point[] MakePolyPoint( Point[] pts, ref int count, bool close, int inset, bool outer )
		{
			// 重なった点を除いた頂点 (閉じる点も除く)
			Point[] v = new Point[count + 1];
			int n = 0;
			for( int i = 0 ; i < count ; i ++ )
			{
				if( n == 0 || pts[i] != v[n - 1] )
				{
					v[n ++] = pts[i];
				}
			}
			// The repeated closing point is dropped so that no edge has zero length. A zero length
			// would make la or lb zero in the normal division below.
			bool closed = ( n > 1 && v[n - 1] == v[0] );
			if( closed )
			{
				n --;
			}

			// 向き (y が下向きで正なら画面の上で時計回り) と外接矩形
			double area = 0;
			int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
			for( int i = 0 ; i < n ; i ++ )
			{
				Point a = v[i];
				Point b = v[( i + 1 ) % n];
				// This sums twice the signed area (shoelace formula). With y pointing down, a
				// positive sum means clockwise on screen: (0,0),(10,0),(10,10),(0,10) gives +200.
				area += (double)a.X * b.Y - (double)b.X * a.Y;
				minX = Math.Min( minX, a.X );
				minY = Math.Min( minY, a.Y );
				maxX = Math.Max( maxX, a.X );
				maxY = Math.Max( maxY, a.Y );
			}

			// The spare slot holds the closing point appended at the end.
			Point[] ret = new Point[n + 1];
			// Only shrinking a real polygon can collapse it. A 400 x 300 box with inset 150 gives
			// 300 >= 300 and an empty result.
			if( n >= 3 && inset > 0 && !outer && inset * 2 >= Math.Min( maxX - minX, maxY - minY ) )
			{
				count = 0;
				return ret;
			}
			// 時計回りなら (-dy, dx) が内向きの法線
			double d = ( area >= 0 ? inset : -inset ) * ( outer ? -1 : 1 );
			for( int i = 0 ; i < n ; i ++ )
			{
				Point p0 = v[( i + n - 1 ) % n];
				Point p1 = v[i];
				Point p2 = v[( i + 1 ) % n];

				// Lines, a zero inset and zero-area shapes keep their points unchanged.
				if( n < 3 || inset == 0 || area == 0 )
				{
					ret[i] = p1;
					continue;
				}
				double la = Math.Sqrt( (double)( p1.X - p0.X ) * ( p1.X - p0.X ) + (double)( p1.Y - p0.Y ) * ( p1.Y - p0.Y ) );
				double lb = Math.Sqrt( (double)( p2.X - p1.X ) * ( p2.X - p1.X ) + (double)( p2.Y - p1.Y ) * ( p2.Y - p1.Y ) );
				double n1x = -( p1.Y - p0.Y ) / la, n1y = ( p1.X - p0.X ) / la;
				double n2x = -( p2.Y - p1.Y ) / lb, n2y = ( p2.X - p1.X ) / lb;

				// 二つの辺をずらした線の交点。鋭い角では伸びすぎないように抑える
				double k = Math.Max( 1.0d + n1x * n2x + n1y * n2y, 0.125d );
				ret[i].X = (int)Math.Floor( p1.X + d * ( n1x + n2x ) / k + 0.5d );
				ret[i].Y = (int)Math.Floor( p1.Y + d * ( n1y + n2y ) / k + 0.5d );
			}
			count = n;
			if( ( closed || close ) && n > 0 )
			{
				ret[count ++] = ret[0];
			}
			return ret;
		}

		/// <summary>
		/// rc (LTRB) に内接する楕円の start 度から end 度までの弧の点を dst[0] から書き、count に点の数を入れます。
		/// 5° ごとに 1 区間 (90° で 19 点、360° で 73 点、最大 73 点) で、両端を含みます。
		/// </summary>
		public void MakeCircleArc( Point[] dst, Rectangle rc, ref int count, int start, int end )
		{
			double cx = ( rc.X + rc.Width ) / 2.0d;
			double cy = ( rc.Y + rc.Height ) / 2.0d;
			// The centre and radii come from midpoints and absolute widths, so reversed LTRB
			// corners give the same ellipse.
			double rx = Math.Abs( rc.Width - rc.X ) / 2.0d;
			double ry = Math.Abs( rc.Height - rc.Y ) / 2.0d;
			int span = end - start;
			// There is one segment per started 5°: a 7° arc gives (7 + 4) / 5 = 2 segments and 3
			// points. A zero span still gives 1 segment with two equal points. Spans past 360°
			// stay at 72 segments, so dst never needs more than 73 slots.
			int n = Math.Min( Math.Max( ( Math.Abs( span ) + 4 ) / 5, 1 ), 72 );

			count = 0;
			for( int i = 0 ; i <= n ; i ++ )
			{
				// Interpolating from start by span lets end < start run counterclockwise on
				// screen.
				double a = ( start + (double)span * i / n ) * Math.PI / 180.0d;

				dst[count].X = (int)Math.Floor( cx + rx * Math.Cos( a ) + 0.5d );
				dst[count].Y = (int)Math.Floor( cy + ry * Math.Sin( a ) + 0.5d );
				count ++;
			}
		}

		/// <summary>
		/// rc (LTRB) の角を半径 radius で丸めた閉じた多角形 (左上の角から時計回り、最後の点は最初の点) を返します。
		/// </summary>
		public Point[] MakeRoundRect( Rectangle rc, int radius, ref int count )
		{
			int l = Math.Min( rc.X, rc.Width ), t = Math.Min( rc.Y, rc.Height );
			int r = Math.Max( rc.X, rc.Width ), b = Math.Max( rc.Y, rc.Height );
			// The radius is clamped to 0..half the shorter side, so opposite arcs can meet but
			// never cross.
			int rad = Math.Max( 0, Math.Min( radius, Math.Min( r - l, b - t ) / 2 ) );
			// Four quarter arcs of at most 19 points, plus the closing point, need 77 slots.
			Point[] ret = new Point[80];
			Point[] arc = new Point[80];

			count = 0;
			// 左上 180〜270°, 右上 270〜360°, 右下 0〜90°, 左下 90〜180°
			for( int k = 0 ; k < 4 ; k ++ )
			{
				int x = ( k == 1 || k == 2 ) ? r - rad * 2 : l;
				int y = ( k >= 2 ) ? b - rad * 2 : t;
				int n = 0;

				MakeCircleArc( arc, new Rectangle( x, y, x + rad * 2, y + rad * 2 ), ref n, 180 + k * 90, 270 + k * 90 );
				for( int i = 0 ; i < n ; i ++ )
				{
					// Skipping a point equal to the previous one drops the shared arc ends. With
					// radius 0 each arc collapses to its corner, leaving 4 corners plus the close.
					if( count == 0 || arc[i] != ret[count - 1] )
					{
						ret[count ++] = arc[i];
					}
				}
			}
			ret[count ++] = ret[0];
			return ret;
		}

		/// <summary>
		/// 多角形を塗ります。style の下位 8 ビットは塗りつぶしパターン
		/// (0 は fore で塗りつぶし、1〜18 は Excel のパターンを fore と back で、0xff は塗りなし)。
		/// SetFill で塗りを描くものがあれば、色とパターンの代わりにそれで塗ります。
		/// </summary>
		public void PolygonEx( Point[] pts, int count, int style, Color fore, Color back )
		{
			int pattern = style & 0xff;

			if( m_Graphics == null || pts == null || count < 3 || pattern == 0xff )
			{
				return;
			}
			if( m_Fill != null )
			{
				// Copying exactly count points keeps the unused tail of a larger buffer away from
				// the callback. This runs before the colour checks, so a fill callback draws even
				// when both colours are transparent.
				Point[] clip = new Point[count];
				Array.Copy( pts, clip, count );
				m_Fill( clip );
				return;
			}
			// Pattern 0 paints only fore, so only its alpha matters. Patterns use both colours and
			// are skipped only when both are transparent.
			if( pattern == 0 ? fore.A == 0 : ( fore.A == 0 && back.A == 0 ) )
			{
				return;
			}
			using( Brush brush = ( pattern == 0 ) ? new SolidBrush( fore ) : XlsGraphics.MakePatternBrush( pattern, fore, back ) )
			{
				m_Graphics.FillPolygon( brush, pts, count );
			}
		}

		/// <summary>
		/// 折れ線を描きます。最後の点が最初の点と同じなら閉じた線として、すべての角をつなぎます。
		/// </summary>
		/// <param name="pts">点</param>
		/// <param name="count">点の数</param>
		/// <param name="width">線の太さ (EMU)</param>
		/// <param name="style">下位 4 ビット: 破線の種類 (0 は線なし)。(style &amp; 0xF0) == 0x10 なら極細線。</param>
		/// <param name="fore">線の色</param>
		/// <param name="back">線の背景色 (使いません)</param>
		/// <param name="dash">null 以外なら破線の長さ (EMU、線・隙間の繰り返し) で、style の種類より優先します。</param>
		public void PolylineEx( Point[] pts, int count, int width, int style, Color fore, Color back, int[] dash )
		{
			if( m_Graphics == null || pts == null || count < 2 || ( style & 0x0f ) == 0 || fore.A == 0 )
			{
				return;
			}
			DashStyle ds;
			switch( style & 0x0f )
			{
				case 2:
					ds = DashStyle.Dash;
					break;
				case 3:
					ds = DashStyle.Dot;
					break;
				case 4:
					ds = DashStyle.DashDot;
					break;
				case 5:
					ds = DashStyle.DashDotDot;
					break;
				default:
					ds = DashStyle.Solid;
					break;
			}
			// 0x10 in bits 4–7 forces width 0 whatever width says. A negative width counts as 0.
			int w = ( ( style & 0xf0 ) == 0x10 ) ? 0 : ConvertValue( (uint)Math.Max( width, 0 ) );

			using( Pen pen = XlsGraphics.MakePen( fore, w, ds ) )
			{
				pen.LineJoin = LineJoin.Round;
				if( dash != null && dash.Length >= 2 )
				{
					// PDF の破線は線の太さの倍数
					float[] pattern = new float[dash.Length];
					for( int i = 0 ; i < dash.Length ; i ++ )
					{
						// Pen.DashPattern entries are multiples of the pen width, so each
						// converted length is divided by the width. The floor of 10 keeps a
						// zero-width pen from dividing by zero, and every entry is at least 1
						// unit.
						pattern[i] = Math.Max( ConvertValue( (uint)Math.Max( dash[i], 0 ) ), 1 ) / (float)Math.Max( w, 10 );
					}
					pen.DashPattern = pattern;
				}

				Point[] p = pts;
				int n = count;
				// A closed outline started at a vertex would end there with two caps instead of a
				// join. Starting mid-way along the first edge puts every vertex inside the path.
				if( count > 2 && pts[0] == pts[count - 1] )
				{
					// 閉じた線は最初の辺の中ほどから描き始めて、閉じる角もつなぐ
					p = new Point[count + 1];
					p[0] = new Point( ( pts[0].X + pts[1].X ) / 2, ( pts[0].Y + pts[1].Y ) / 2 );
					// p becomes: the midpoint, then pts[1]..pts[count - 1] (the last of which is
					// pts[0] again), then the midpoint.
					Array.Copy( pts, 1, p, 1, count - 1 );
					p[count] = p[0];
					n = count + 1;
				}
				m_Graphics.DrawPolyline( pen, p, n );
			}
		}

		/// <summary>
		/// rc (LTRB) の from% から to% までの帯を、clip の多角形で切り抜いて fromColor から toColor へ少しずつ変わる色で塗ります。
		/// </summary>
		/// <param name="rc">グラデーションの範囲 (LTRB)</param>
		/// <param name="clip">切り抜く多角形 (配列すべてを使います。null なら rc だけ)</param>
		/// <param name="kind">1: 横の縞 (0% が上、100% が下)、2: 縦の縞 (0% が左)、
		/// 3: 右上がりの斜めの縞 (0% が左上、100% が右下)、4: 右下がりの斜めの縞 (0% が右上、100% が左下)、
		/// 5〜8: 角から (0% が左上・右上・左下・右下の角、100% が向かいの 2 辺)、9: 中央から (0% が外周、100% が中央)</param>
		/// <param name="from">始めの位置 (%)</param>
		/// <param name="to">終わりの位置 (%)</param>
		/// <param name="fromColor">from の位置の色</param>
		/// <param name="toColor">to の位置の色</param>
		public void DrawGradation2( Rectangle rc, Point[] clip, int kind, int from, int to, Color fromColor, Color toColor )
		{
			int l = Math.Min( rc.X, rc.Width ), t = Math.Min( rc.Y, rc.Height );
			int w = Math.Abs( rc.Width - rc.X ), h = Math.Abs( rc.Height - rc.Y );

			// Only kinds 1 to 9 draw. A flat rectangle, equal positions or two transparent colours
			// draw nothing.
			if( m_Graphics == null || w == 0 || h == 0 || from == to || kind < 1 || ( kind > 8 && kind != 9 )
				|| ( fromColor.A == 0 && toColor.A == 0 ) )
			{
				return;
			}
			// Swapping both the positions and the colours keeps the same gradient with from < to.
			if( from > to )
			{
				int swapPos = from;
				from = to;
				to = swapPos;
				Color swapColor = fromColor;
				fromColor = toColor;
				toColor = swapColor;
			}

			// 色の変わる向きの長さから段の数を決める (0.5 ポイントごと、色の差より細かくはしない)
			double len = ( kind == 1 ) ? h : ( kind == 2 ) ? w : ( kind == 9 ) ? Math.Max( w, h ) / 2.0d
				: ( kind <= 4 ) ? 2.0d * w * h / Math.Sqrt( (double)w * w + (double)h * h ) : Math.Max( w, h );
			int diff = Math.Max( Math.Abs( toColor.R - fromColor.R ), Math.Max( Math.Abs( toColor.G - fromColor.G ), Math.Abs( toColor.B - fromColor.B ) ) );
			int steps = (int)Math.Ceiling( len * ( to - from ) / 100.0d / ( XlsGraphics.UNIT / 2 ) );
			// The step count is capped by the largest channel difference, alpha included, so
			// neighbouring steps never share a colour. It is at least 1, and black to red gives at
			// most 255 steps.
			steps = Math.Max( 1, Math.Min( steps, Math.Max( diff, Math.Abs( toColor.A - fromColor.A ) ) ) );

			// The clip is set between Save and Restore so it does not leak into later drawing.
			object state = m_Graphics.Save();
			m_Graphics.SetClip( new Rectangle( l, t, w, h ) );
			if( clip != null && clip.Length >= 3 )
			{
				m_Graphics.SetClip( clip, clip.Length );
			}

			Point[] pg = new Point[10];
			double[] u = new double[10];
			double[] v = new double[10];
			double[] box = new double[8];
			// 外側の矩形 (左上, 右上, 右下, 左下, 左上) から内側の矩形 (左上, 左下, 右下, 右上, 左上) へ。交互の規則で輪になる
			int[] ring = { 0, 1, 2, 1, 2, 3, 0, 3, 0, 1, 4, 5, 4, 7, 6, 7, 6, 5, 4, 5 };
			for( int k = 0 ; k < steps ; k ++ )
			{
				// 段の始めから帯の終わりまでを塗り、次の段を上に重ねる (段の境に地の色が透けないように)
				double s0 = ( from + ( to - from ) * (double)k / steps ) / 100.0d;
				double s1 = to / 100.0d;
				// Colour is sampled at the middle of each step. With 4 steps f is 0.125, 0.375,
				// 0.625 and 0.875, so neither end is painted exactly in its end colour.
				double f = ( k + 0.5d ) / steps;
				int m;

				if( kind <= 4 )
				{
					// 縞: 段の境の線を矩形の外まで伸ばした四角形 (q は線に沿った位置)
					for( int i = 0 ; i < 4 ; i ++ )
					{
						double s = ( i < 2 ) ? s0 : s1;
						// q runs from -1 to 2 so every stripe reaches past the rectangle on both
						// sides, and the clip trims it. This way slanted stripes leave no corner
						// unpainted.
						double q = ( i == 1 || i == 2 ) ? 2.0d : -1.0d;
						u[i] = ( kind == 1 ) ? q : ( kind == 2 ) ? s : ( kind == 3 ) ? 2 * s - q : 1 - 2 * s + q;
						v[i] = ( kind == 2 ) ? q : ( kind == 1 ) ? s : q;
					}
					m = 4;
				}
				else
				{
					// 角から・中央から: 外側の矩形から内側の矩形を除いた輪
					for( int j = 0 ; j < 2 ; j ++ )
					{
						// Corner boxes grow with s, so the outer box uses s1. The centre box
						// shrinks as s grows, so its outer box uses s0.
						double s = ( kind == 9 ) ? ( j == 0 ? s0 : s1 ) : ( j == 0 ? s1 : s0 );
						int corner = kind - 5;
						// Bit 0 of corner moves the box to the right edge and bit 1 to the bottom:
						// kind 5 is top-left, 6 top-right, 7 bottom-left and 8 bottom-right.
						box[j * 4] = ( kind == 9 ) ? s / 2 : ( corner & 1 ) == 0 ? 0 : 1 - s;
						box[j * 4 + 1] = ( kind == 9 ) ? s / 2 : ( corner & 2 ) == 0 ? 0 : 1 - s;
						box[j * 4 + 2] = ( kind == 9 ) ? 1 - s / 2 : ( corner & 1 ) == 0 ? s : 1;
						box[j * 4 + 3] = ( kind == 9 ) ? 1 - s / 2 : ( corner & 2 ) == 0 ? s : 1;
					}
					for( int i = 0 ; i < 10 ; i ++ )
					{
						u[i] = box[ring[i * 2]];
						v[i] = box[ring[i * 2 + 1]];
					}
					m = 10;
				}
				for( int i = 0 ; i < m ; i ++ )
				{
					pg[i].X = l + (int)Math.Floor( u[i] * w + 0.5d );
					pg[i].Y = t + (int)Math.Floor( v[i] * h + 0.5d );
				}

				// f stays between 0 and 1, so each channel stays between its two end values and
				// FromArgb always gets 0..255.
				Color c = Color.FromArgb(
					fromColor.A + (int)Math.Round( ( toColor.A - fromColor.A ) * f ),
					fromColor.R + (int)Math.Round( ( toColor.R - fromColor.R ) * f ),
					fromColor.G + (int)Math.Round( ( toColor.G - fromColor.G ) * f ),
					fromColor.B + (int)Math.Round( ( toColor.B - fromColor.B ) * f ) );
				using( SolidBrush brush = new SolidBrush( c ) )
				{
					m_Graphics.FillPolygon( brush, pg, m );
				}
			}
			m_Graphics.Restore( state );
		}
	}
}
