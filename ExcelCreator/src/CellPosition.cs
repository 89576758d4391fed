using System.Collections.ObjectModel;
using System.Text;

namespace ExcelCreator
{
	/// <summary>
	/// セル範囲 (0 から数える列 X と行 Y). StartX = EndX = -1 は行全体, StartY = EndY = -1 は列全体.
	/// </summary>
	public class CellPosition
	{
		/// <summary>
		/// 名前
		/// </summary>
		private string								m_strName;
		/// <summary>
		/// 開始列
		/// </summary>
		private int									m_nStartX;
		/// <summary>
		/// 開始行
		/// </summary>
		private int									m_nStartY;
		/// <summary>
		/// 終了列
		/// </summary>
		private int									m_nEndX;
		/// <summary>
		/// 終了行
		/// </summary>
		private int									m_nEndY;

		/// <summary>
		/// 範囲を作る.
		/// </summary>
		public CellPosition( int sx, int sy, int ex, int ey ) : this( "", sx, sy, ex, ey )
		{
		}

		/// <summary>
		/// 名前付きの範囲を作る.
		/// </summary>
		public CellPosition( string name, int sx, int sy, int ex, int ey )
		{
			// Values are stored without checks; CellAddress returns "" for any range it cannot
			// express.
			m_strName = name;
			m_nStartX = sx;
			m_nStartY = sy;
			m_nEndX = ex;
			m_nEndY = ey;
		}

		/// <summary>
		/// 名前 (変数名など).
		/// </summary>
		public string Name
		{
			get
			{
				return m_strName;
			}
		}

		/// <summary>
		/// 開始列.
		/// </summary>
		public int StartX
		{
			get
			{
				return m_nStartX;
			}
		}

		/// <summary>
		/// 開始行.
		/// </summary>
		public int StartY
		{
			get
			{
				return m_nStartY;
			}
		}

		/// <summary>
		/// 終了列.
		/// </summary>
		public int EndX
		{
			get
			{
				return m_nEndX;
			}
		}

		/// <summary>
		/// 終了行.
		/// </summary>
		public int EndY
		{
			get
			{
				return m_nEndY;
			}
		}

		/// <summary>
		/// A1 形式のアドレス ("A1", "A1:C3", 列全体 "A:B", 行全体 "1:2"). 不正な範囲は "".
		/// </summary>
		public string CellAddress
		{
			get
			{
				bool bRows = ( m_nStartX == -1 && m_nEndX == -1 );
				bool bCols = ( m_nStartY == -1 && m_nEndY == -1 );
				// Both pairs at -1 would mean the whole sheet, which has no A1 form here.
				if( bRows && bCols )
				{
					return "";
				}
				// Whole rows. Rows count from 0, so StartY 0 and EndY 1 give "1:2".
				if( bRows )
				{
					if( m_nStartY < 0 || m_nStartY > m_nEndY )
					{
						return "";
					}
					return ( m_nStartY + 1 ).ToString() + ":" + ( m_nEndY + 1 ).ToString();
				}
				if( bCols )
				{
					if( m_nStartX < 0 || m_nStartX > m_nEndX )
					{
						return "";
					}
					return ColumnName( m_nStartX ) + ":" + ColumnName( m_nEndX );
				}
				if( m_nStartX < 0 || m_nStartY < 0 || m_nStartX > m_nEndX || m_nStartY > m_nEndY )
				{
					return "";
				}
				string strStart = ColumnName( m_nStartX ) + ( m_nStartY + 1 ).ToString();
				// A single cell gets no ":" part, so (0,0,0,0) gives "A1".
				if( m_nStartX == m_nEndX && m_nStartY == m_nEndY )
				{
					return strStart;
				}
				return strStart + ":" + ColumnName( m_nEndX ) + ( m_nEndY + 1 ).ToString();
			}
		}

		/// <summary>
		/// 列番号 (0 から) を列名 ("A", "Z", "AA", ...) にする.
		/// </summary>
		private static string ColumnName( int x )
		{
			StringBuilder sb = new StringBuilder();
			// Base 26 with no zero digit. n counts from 1, and subtracting 1 before each % and /
			// makes Z go on to AA. For x = 26, n = 27 gives 'A', then n = 1 gives 'A', so the
			// result is "AA". x = 25 gives "Z".
			for( int n = x + 1 ; n > 0 ; n = ( n - 1 ) / 26 )
			{
				sb.Insert( 0, (char)( 'A' + ( n - 1 ) % 26 ) );
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// CellPosition のコレクション (名前の範囲, 結合セル, 変数, 入力規則の範囲).
	/// </summary>
	public class CellPositionCollection : Collection<CellPosition>
	{
		/// <summary>
		/// 名前
		/// </summary>
		private string								m_strName;

		/// <summary>
		/// 空のコレクションを作る.
		/// </summary>
		public CellPositionCollection() : this( "" )
		{
		}

		/// <summary>
		/// 名前付きのコレクションを作る.
		/// </summary>
		public CellPositionCollection( string name )
		{
			m_strName = name;
		}

		/// <summary>
		/// 名前 (範囲の名前).
		/// </summary>
		public string Name
		{
			get
			{
				return m_strName;
			}
		}
	}
}
