using System;
using System.Drawing;

namespace ExcelCreator
{
	/// <summary>
	/// 図形を XlsGraphics に描く道具 (XlsDrawShape, XlsGradation が使います)。
	/// </summary>
	public class XlsDraw
	{
		private XlsGraphics							m_Graphics;

		internal XlsGraphics GetGraphics()
		{
			return m_Graphics;
		}

		internal void SetGraphics( XlsGraphics g )
		{
			m_Graphics = g;
		}

		public double GetRadian( Point[] pt, int i )
		{
			throw new NotImplementedException();
		}

		public int ConvertValue( uint emu )
		{
			throw new NotImplementedException();
		}

		public void PolyOffset( int x, int y, int angle, Point[] pts, int count )
		{
			throw new NotImplementedException();
		}

		public Point[] MakePolyPoint( Point[] pts, ref int count, bool close, int inset, bool round )
		{
			throw new NotImplementedException();
		}

		public void MakeCircleArc( Point[] dst, Rectangle rc, ref int count, int start, int end )
		{
			throw new NotImplementedException();
		}

		public Point[] MakeRoundRect( Rectangle rc, int radius, ref int count )
		{
			throw new NotImplementedException();
		}

		public void PolygonEx( Point[] pts, int count, int style, Color fore, Color back )
		{
			throw new NotImplementedException();
		}

		public void PolylineEx( Point[] pts, int count, int width, int style, Color fore, Color back, int[] dash )
		{
			throw new NotImplementedException();
		}

		public void DrawGradation2( Rectangle rc, Point[] clip, int kind, int from, int to, Color fromColor, Color toColor )
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// PDF のページに描く面 (JalvoRia.PDF.Drawing.Graphics を包みます)。
	/// </summary>
	internal class XlsGraphics
	{
	}
}
