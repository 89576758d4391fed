using System;
using XlsCrtR;

namespace ExcelCreator
{
	/// <summary>
	/// 罫線の種類 (XlsCell.Box)
	/// </summary>
	public enum xlBoxType
	{
		/// <summary>範囲の外枠</summary>
		Box = 0,
		/// <summary>格子 (外枠と内側の線すべて)</summary>
		Ltc = 1,
		/// <summary>上辺</summary>
		Over = 2,
		/// <summary>下辺</summary>
		Under = 3,
		/// <summary>左辺</summary>
		Left = 4,
		/// <summary>右辺</summary>
		Right = 5
	}

	/// <summary>
	/// Cell / Pos / CellOff / PosOff で選んだセル (範囲) を操作します。
	/// </summary>
	public class XlsCell
	{
		private XlsCreator							m_Owner;

		internal XlsCell( XlsCreator owner )
		{
			m_Owner = owner;
		}

		private XlsCrt Crt
		{
			get
			{
				return m_Owner.XlsCrtR;
			}
		}

		private void SetError()
		{
			m_Owner.SetError( Crt.ErrorNo );
		}

		/// <summary>
		/// 値 (string, int, double)。変数のセルでは変数の位置に書きます。書き込みはセルの書式を保ちます。
		/// </summary>
		public object Value
		{
			get
			{
				object value = Crt.GetCellData();
				SetError();
				return value;
			}
			set
			{
				// The attribute number is read only for a plain cell cursor. On a variable -1 is
				// passed, so no cell format is fetched for it.
				int xfno = ( Crt.CursorVariable == null ) ? Crt.GetCellAttrNo() : -1;
				if( value is string )
				{
					Crt.WriteString( (string)value, xfno );
				}
				else if( value is int || value is short || value is byte )
				{
					Crt.WriteInteger( Convert.ToInt32( value ), xfno );
				}
				else
				{
					Crt.WriteDouble( Convert.ToDouble( value ), xfno );
				}
				SetError();
			}
		}

		/// <summary>
		/// 計算式 ("=" は省略可)。Value と同じくセルの書式を保ちます。
		/// </summary>
		public string Func
		{
			set
			{
				int xfno = ( Crt.CursorVariable == null ) ? Crt.GetCellAttrNo() : -1;
				// A negative number means there is no format to keep, so the overload without one
				// is used.
				if( xfno < 0 )
				{
					Crt.WriteFormula( value );
				}
				else
				{
					Crt.WriteFormula( value, xfno, null );
				}
				SetError();
			}
		}

		/// <summary>
		/// セルの属性。設定では -1 でないフィールドだけが範囲のセルに反映されます。
		/// </summary>
		public CellAttr Attr
		{
			get
			{
				CellAttr attr = new CellAttr();
				int xfno = Crt.GetCellAttrNo();
				// With no attribute number, the new CellAttr is returned as created.
				if( xfno >= 0 )
				{
					attr = Crt.GetCellAttr( xfno );
				}
				SetError();
				return attr;
			}
			set
			{
				Crt.SetCellAttr( value );
				SetError();
			}
		}

		/// <summary>
		/// フォントを設定します。style は 1 太字, 2 斜体, 4 取り消し線。underline は 0 なし, 1 一重, 2 二重。
		/// </summary>
		public void Font( string name, double point, int color, int style, int underline )
		{
			CellAttr attr = Crt.InitCellAttr();
			attr.FntNo = (short)Crt.CreateFont( name, point, color, style, underline );
			// Only FntNo is filled in. When CreateFont fails the cells are left unchanged, but its
			// error is still reported.
			if( Crt.ErrorNo == xlErrorNo.errNoError )
			{
				Crt.SetCellAttr( attr );
			}
			SetError();
		}

		/// <summary>
		/// 表示形式 ("#,##0" など)
		/// </summary>
		public string Format
		{
			set
			{
				CellAttr attr = Crt.InitCellAttr();
				attr.FmtNo = (short)Crt.CreateFormat( value );
				// Same pattern as Font: only FmtNo is set, and nothing is applied if CreateFormat
				// failed.
				if( Crt.ErrorNo == xlErrorNo.errNoError )
				{
					Crt.SetCellAttr( attr );
				}
				SetError();
			}
		}

		/// <summary>
		/// 罫線を引きます。style は線種 (1 細線, 2 中線, 5 太線 ...)。
		/// </summary>
		public void Box( xlBoxType type, int style )
		{
			switch( type )
			{
			case xlBoxType.Box:		Crt.DrawBoxLine( style );	break;
			case xlBoxType.Ltc:		Crt.DrawLtcLine( style );	break;
			case xlBoxType.Over:	Crt.DrawOverLine( style );	break;
			case xlBoxType.Under:	Crt.DrawUnderLine( style );	break;
			case xlBoxType.Left:	Crt.DrawLeftLine( style );	break;
			case xlBoxType.Right:	Crt.DrawRightLine( style );	break;
			}
			// An unknown type draws nothing. SetError then reports whatever error code the engine
			// already holds.
			SetError();
		}

		/// <summary>
		/// 範囲の列幅 (XlsCreator.ScaleMode の単位)
		/// </summary>
		public double ColWidth
		{
			set
			{
				// ポイント → ピクセル (96 dpi) → 文字数 (標準フォントの 1 文字 7 ピクセル + 余白 5 ピクセル) の 1/100
				double px = ToPoint( value ) * 96 / 72;
				// Example: 20 mm is 56.69 pt, which is 75.59 px, and (75.59 - 5) / 7 * 100 rounds
				// to 1008. Widths under 5 px become 0.
				Crt.SetColumnWidth( (int)Math.Round( Math.Max( 0, px - 5 ) / 7 * 100 ) );
				SetError();
			}
		}

		/// <summary>
		/// 範囲の行の高さ (XlsCreator.ScaleMode の単位)
		/// </summary>
		public double RowHeight
		{
			set
			{
				Crt.SetRowHeight( ToPoint( value ) );
				SetError();
			}
		}

		private double ToPoint( double value )
		{
			switch( m_Owner.ScaleMode )
			{
			// 720 / 25.4 equals 72 / 2.54, so 1 cm is about 28.35 pt.
			case ScaleMode.Centimeter:	return value * 720 / 25.4;
			case ScaleMode.Inch:		return value * 72;
			case ScaleMode.Point:		return value;
			// Millimeter and any other value land here.
			default:					return value * 72 / 25.4;
			}
		}

		/// <summary>
		/// セルの行の上で改ページします。
		/// </summary>
		public void Break()
		{
			Crt.SetPageBreak( 0 );
			SetError();
		}

		/// <summary>
		/// 範囲の値と書式を消去します。
		/// </summary>
		public void Clear()
		{
			Crt.ClearBlock();
			SetError();
		}

		/// <summary>
		/// 範囲を dx, dy へ複写します (-1, -1 ならクリップだけ)。
		/// </summary>
		public void Copy( int dx, int dy )
		{
			Crt.CopyBlock( dx, dy );
			SetError();
		}

		/// <summary>
		/// クリップした範囲をセルの位置に貼り付けます。
		/// </summary>
		public void Paste()
		{
			Crt.PasteBlock();
			SetError();
		}

		/// <summary>
		/// 画像ファイルをセルの位置に貼ります。
		/// </summary>
		public void DrawImage( string fileName, ImageProperties prop )
		{
			Crt.DrawImageFile( fileName, prop );
			SetError();
		}

		/// <summary>
		/// 画像 (バイト列) をセルの位置に貼ります。
		/// </summary>
		public void DrawImage( byte[] image, ImageProperties prop )
		{
			Crt.DrawImage( image, prop );
			SetError();
		}

		/// <summary>
		/// 図形をセルの位置に描きます。
		/// </summary>
		public void DrawShape( xlShapeType type, ImageProperties prop )
		{
			Crt.DrawShape( (int)type, prop );
			SetError();
		}
	}
}
