using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using XlsCrtR;
using PdfGraphics = JalvoRia.PDF.Drawing.Graphics;

namespace ExcelCreator
{
	/// <summary>
	/// 保存したブックを自分の XlsCrt で読み直し、シートをページに分けて PDF に描きます。
	/// <para>
	/// 単位: 描画の座標はすべて 1/100 ポイントの整数 (XlsGraphics.UNIT)。シートの座標は A1 の左上を原点とします。
	/// 列幅はエンジンの 1/100 文字を、ピクセル (96 dpi) = 文字数 × 7 + 5 (幅 0 は 0; XlsCell.ColWidth の逆) として
	/// ポイント = ピクセル × 0.75 に直します。行の高さはポイント、余白は mm、用紙は 0.1 mm、図形のアンカーは列 + 1/1024・行 + 1/256、
	/// 線の太さは EMU (12700 = 1 ポイント) です。
	/// </para>
	/// <para>
	/// ページ分け: 範囲は A1 から、値か書式のある最後のセルと図形の終わりまで (ApplyPrintArea で印刷範囲があればその範囲;
	/// 列全体・行全体の範囲は使っている所までに縮めます)。倍率 (10〜400 %) で割った印刷可能幅・高さに入るだけの列・行を 1 ページにし、
	/// 手動改ページではその前で切ります。「次のページ数に合わせる」では手動改ページを使わず、横 × 縦のページ数 (0 は制限なし) に
	/// 収まる最大の整数倍率を求めます (100 % まで; OverFit なら 400 % まで)。ページの順序は「下へ、それから右へ」か「右へ、それから下へ」、
	/// 中央揃えは印刷可能域の中で行います。ページ番号 (&amp;P) はシートごとに開始ページ番号から数え、&amp;N はそのシートのページ数です。
	/// 何も描くもののないシートはページを作りません (ブック全体で 0 ページなら白紙を 1 ページ作ります)。ヘッダーとフッターは拡大縮小しません。
	/// </para>
	/// <para>
	/// LegacyDraw.Legacy: 旧来の描き方として、セルの罫線と図形の線の太さを印刷倍率で拡大縮小せず、紙の上で固定の太さで描きます
	/// (None では罫線・線もほかの内容と同じく倍率に合わせて太く・細くなります)。
	/// </para>
	/// </summary>
	internal class XlsView
	{
		#region 内部の型

		/// <summary>
		/// セルの値 (XlsViewSheet.m_alCellData の要素)
		/// </summary>
		private class CellData
		{
			public int			X;							//列
			public int			Y;							//行
			public int			Xf;							//XF 番号
			/// <summary>
			/// The low 3 bits give the kind and the formula flag sits above them, so FormatValue
			/// tests Type &amp; 7.
			/// </summary>
			public int			Type;						//エンジンの型 (1 整数, 2 実数, 3 文字列, 4 論理, 5 エラー; 数式は +8)
			public object		Value;						//値
		}

		/// <summary>
		/// フォント (XlsViewSheet.m_alFontInfo の要素)
		/// </summary>
		private class FontInfo
		{
			public string		Name;
			public double		Point;
			/// <summary>
			/// 64 and other numbers past the palette fall back to the caller's automatic colour,
			/// black for text.
			/// </summary>
			public int			Color;						//パレット番号 (64 は自動)
			public int			Style;						//1 太字, 2 斜体, 4 取り消し線
			public int			ULine;						//0 なし, 1〜4 下線
		}

		/// <summary>
		/// 図形: XlsShape に、描くときに使うエンジンのデータを足したもの (XlsViewSheet.m_alXlsShape の要素)
		/// </summary>
		private class ShapeInfo : XlsShape
		{
			public ShapePos		Pos;						//アンカー (エンジンの値)
			public bool			Gradient;					//グラデーションで塗る
			public bool			PictureFill;				//図 (m_Image) で塗る
			public int			GradType;					//グラデーションの種類 (xlGradationType のスタイル | バリエーション)
			public bool			HasText;					//テキストがある
			public TextBox		Box;						//テキストボックスの設定
			public TextData		Text;						//テキストと書式の区切り
			public Rectangle	TextMargin;					//テキストの余白 (1/100 ポイント, 左上右下)
			public Image		Picture;					//読み込んだ画像 (読めなければ null)
			public bool			PictureLoaded;

			/// <summary>
			/// DrawShape は渡した XlsShape を書き換えるので、描くたびに写しを渡します。
			/// </summary>
			public XlsShape Copy()
			{
				// A fresh object per draw keeps the changes DrawShape makes from carrying over to
				// the next page.
				XlsShape s = new XlsShape();
				s.m_ShapeLine.nStyle = m_ShapeLine.nStyle;
				s.m_ShapeLine.nWidth = m_ShapeLine.nWidth;
				s.m_ShapeLine.clrForeColor = m_ShapeLine.clrForeColor;
				s.m_ShapeLine.clrBackColor = m_ShapeLine.clrBackColor;
				s.m_ShapeLine.bArrowStyleS = m_ShapeLine.bArrowStyleS;
				s.m_ShapeLine.bArrowStyleE = m_ShapeLine.bArrowStyleE;
				s.m_ShapeLine.bArrowSizeS = m_ShapeLine.bArrowSizeS;
				s.m_ShapeLine.bArrowSizeE = m_ShapeLine.bArrowSizeE;
				s.m_ShapeFill.nStyle = m_ShapeFill.nStyle;
				s.m_ShapeFill.clrForeColor = m_ShapeFill.clrForeColor;
				s.m_ShapeFill.clrBackColor = m_ShapeFill.clrBackColor;
				s.m_nShapeType = m_nShapeType;
				s.m_nAngle = m_nAngle;
				s.m_nYellowPoint1 = m_nYellowPoint1;
				s.m_nYellowPoint2 = m_nYellowPoint2;
				// Holds the start and end points as X, Y, Width, Height, as set in ReadSheet, not
				// a size.
				s.m_rcRect = m_rcRect;
				return s;
			}
		}

		/// <summary>
		/// シート: XlsViewSheet に、ページ分けと描画で使う表を足したもの
		/// </summary>
		private class ViewSheet : XlsViewSheet
		{
			/// <summary>
			/// Uses X, Y, Width, Height as left, top, right, bottom cell indices; the -1 default
			/// makes the sheet empty.
			/// </summary>
			public Rectangle	Area = new Rectangle( 0, 0, -1, -1 );	//印刷するセルの範囲 (左上右下; 右 &lt; 0 は空)
			public Rectangle[]	Merges = new Rectangle[0];				//結合セル (左上右下)
			/// <summary>
			/// ColX[c] is the sum of the widths before column c, so ColX[c + 1] - ColX[c] is the
			/// width of c.
			/// </summary>
			public int[]		ColX;									//列の左端 (1/100 ポイント; 列数 + 1 個)
			public int[]		RowY;									//行の上端 (1/100 ポイント; 行数 + 1 個)
			public int[]		ColXf;									//列の XF 番号
			/// <summary>
			/// Keyed by Key(x, y).
			/// </summary>
			public Dictionary<long, CellData>	Cells = new Dictionary<long, CellData>();
			/// <summary>
			/// Maps each cell of a merge to its index in Merges.
			/// </summary>
			public Dictionary<long, int>		MergeOf = new Dictionary<long, int>();
			public int			FitWidth;								//横のページ数 (0 は制限なし)
			public int			FitHeight;								//縦のページ数 (0 は制限なし)
			public bool			Fit;									//ページ数に合わせる
			public int			PageStart;								//開始ページ番号
			public string		FileName;								//ファイル名 (&amp;F)
		}

		/// <summary>
		/// 同じフォントと色の文字の一続き
		/// </summary>
		private class TextRun
		{
			public string		Text;
			public Font			Font;
			public Color		Color;

			public TextRun( string text, Font font, Color color )
			{
				Text = text;
				Font = font;
				Color = color;
			}
		}

		/// <summary>
		/// 並べた 1 行の一片
		/// </summary>
		private class Piece
		{
			public TextRun		Run;
			public string		Text;
			public int			Width;
		}

		/// <summary>
		/// 並べた 1 行
		/// </summary>
		private class Line
		{
			public List<Piece>	Pieces = new List<Piece>();
			public int			Width;
			public int			Height;
		}

		#endregion

		#region 定数

		/// <summary>
		/// セルの文字の左右の余白 (1/100 ポイント; 2 ピクセル)
		/// </summary>
		private const int							CELL_PAD = 150;

		/// <summary>
		/// インデント 1 つの幅 (1/100 ポイント; 10 ピクセル)
		/// </summary>
		private const int							INDENT = 750;

		/// <summary>
		/// 罫線の太さ (1/100 ポイント; 添え字は罫線の種類 0〜13)
		/// </summary>
		private static readonly int[]				s_BorderWidth = { 0, 50, 100, 50, 50, 150, 50, 25, 100, 50, 100, 50, 100, 100 };

		/// <summary>
		/// 罫線の破線 (線と間の長さ, 1/100 ポイント; null は実線)
		/// </summary>
		private static readonly int[][]				s_BorderDash = {
			null, null, null, new int[] { 225, 75 }, new int[] { 75, 75 }, null, null, null,
			new int[] { 675, 225 }, new int[] { 675, 225, 225, 225 }, new int[] { 675, 225, 225, 225 },
			new int[] { 675, 225, 225, 225, 225, 225 }, new int[] { 675, 225, 225, 225, 225, 225 }, new int[] { 675, 225, 225, 225 } };

		/// <summary>
		/// 図形の破線 (MSOLINEDASHING 0〜10) に当たる XlsDraw の線の種類
		/// </summary>
		private static readonly int[]				s_LineDash = { 1, 2, 3, 4, 5, 3, 2, 2, 4, 4, 5 };

		/// <summary>
		/// 二重線の線の間隔の半分 (1/100 ポイント)
		/// </summary>
		private const int							DOUBLE_GAP = 75;

		/// <summary>
		/// パレット 0〜7 の色
		/// </summary>
		private static readonly Color[]				s_BasicColors = {
			Color.FromArgb( 0, 0, 0 ), Color.FromArgb( 255, 255, 255 ), Color.FromArgb( 255, 0, 0 ), Color.FromArgb( 0, 255, 0 ),
			Color.FromArgb( 0, 0, 255 ), Color.FromArgb( 255, 255, 0 ), Color.FromArgb( 255, 0, 255 ), Color.FromArgb( 0, 255, 255 ) };

		/// <summary>
		/// 切り抜かずに矩形の左上から描く書式
		/// </summary>
		private static readonly StringFormat		s_NoClip = new StringFormat( StringFormatFlags.NoClip );

		#endregion

		private XlsCreator							m_Owner;

		/// <summary>
		/// Legacy keeps border and shape line widths fixed on paper; None lets them scale with the
		/// page.
		/// </summary>
		public LegacyDraw							viewLegacyDraw;

		private string								m_strTitle;
		private string								m_strAuthor;
		private string								m_strSubject;
		private string								m_strCreator;
		private string								m_strProducer;
		private xlImageType							m_ImageType;
		private string[]							m_EmbedFonts;
		private int									m_nQuality;
		private bool								m_bReplaceYenSign;
		private bool								m_bRegacyFontStyle;
		private bool								m_bApplyPrintArea;
		private string								m_strOwnerPassword;
		private string								m_strUserPassword;
		private xlPDFEncryptionType					m_EncryptionType;
		private xlPDFPermit							m_Permit;
		private bool								m_bDrawingImage;

		/// <summary>
		/// 読み直しに使う XlsCrt と、開いているファイル (null は閉じている)
		/// </summary>
		private XlsCrt								m_XlsCrt;
		private string								m_strOpenFile;
		/// <summary>
		/// 読み直しに失敗した (エラーは報告済み)
		/// </summary>
		private bool								m_bFailed;
		/// <summary>
		/// シート (ViewSheet)
		/// </summary>
		private ArrayList							m_alSheet = new ArrayList();
		/// <summary>
		/// ブックの表: XF (CellAttr か null)、フォント (FontInfo か null)、表示形式、パレット
		/// </summary>
		private ArrayList							m_alAttr = new ArrayList();
		private ArrayList							m_alFont = new ArrayList();
		private Dictionary<int, string>				m_Formats = new Dictionary<int, string>();
		private uint[]								m_Palette;
		/// <summary>
		/// 数値の表示形式
		/// </summary>
		private NPOI.SS.UserModel.DataFormatter		m_Formatter;
		/// <summary>
		/// 図形を描く道具
		/// </summary>
		private XlsDraw								m_XlsDraw;
		/// <summary>
		/// 作ったフォントと、フォントごとの文字の幅と行の高さ
		/// </summary>
		private Dictionary<string, Font>			m_Fonts = new Dictionary<string, Font>();
		private Dictionary<Font, Dictionary<char, int>>	m_CharWidth = new Dictionary<Font, Dictionary<char, int>>();
		private Dictionary<Font, int>				m_LineHeight = new Dictionary<Font, int>();
		/// <summary>
		/// 描いているページの倍率 (%)
		/// </summary>
		private int									m_nCurScale = 100;

		/// <summary>
		/// 既定: 画像を描く, JPEG の品質 80, ¥ の置き換えと太字・斜体のまね (JalvoRia.PDF.Drawing.Graphics の既定と同じ)。
		/// </summary>
		public XlsView( XlsCreator owner )
		{
			m_Owner = owner;
			m_nQuality = 80;
			m_bDrawingImage = true;
			m_bReplaceYenSign = true;
			m_bRegacyFontStyle = true;
		}

		public string PDFTitle { set { m_strTitle = value; } }
		public string PDFAuthor { set { m_strAuthor = value; } }
		public string PDFSubject { set { m_strSubject = value; } }
		public string PDFCreator { set { m_strCreator = value; } }
		public string PDFProducer { set { m_strProducer = value; } }
		public xlImageType PDFImageType { set { m_ImageType = value; } }
		public string[] PDFEmbedFonts { set { m_EmbedFonts = value; } }
		public int PDFQuality { set { m_nQuality = value; } }
		public bool PDFIsReplaceYenSign { set { m_bReplaceYenSign = value; } }
		public bool PDFIsRegacyFontStyle { set { m_bRegacyFontStyle = value; } }
		public bool ApplyPrintArea { set { m_bApplyPrintArea = value; } }
		public string OwnerPassword { set { m_strOwnerPassword = value; } }
		public string UserPassword { set { m_strUserPassword = value; } }
		public xlPDFEncryptionType PDFEncryptionType { set { m_EncryptionType = value; } }
		public xlPDFPermit PDFPermit { set { m_Permit = value; } }
		public bool PDFIsDrawingImage { set { m_bDrawingImage = value; } }

		/// <summary>
		/// 選ばれているプリンタ名 (プリンタは使わないので空)
		/// </summary>
		public string GetSelectedPrinter()
		{
			return "";
		}

		#region 読み直し

		/// <summary>
		/// 作業データをすべて閉じます。
		/// </summary>
		public void AllClose()
		{
			// Tables are read and the book closed before the sheets go; the fonts are disposed
			// here because m_Fonts owns them, and the width caches keyed by Font are cleared with
			// them.
			TermData( true );
			ClearSheets();
			foreach( Font font in m_Fonts.Values )
			{
				font.Dispose();
			}
			m_Fonts.Clear();
			m_CharWidth.Clear();
			m_LineHeight.Clear();
		}

		/// <summary>
		/// reset が true ならシートを空にし、false ならシートを 1 つ足します。
		/// </summary>
		public void InitViewData( bool reset )
		{
			if( reset )
			{
				ClearSheets();
				// A failure is forgotten only on reset, so one failure skips every sheet added
				// afterwards.
				m_bFailed = false;
			}
			else
			{
				// The sheet is added empty; SetData fills it by index later.
				m_alSheet.Add( new ViewSheet() );
			}
		}

		/// <summary>
		/// シートに共通のデータを用意します。
		/// </summary>
		public void InitData()
		{
			if( m_Formatter == null )
			{
				m_Formatter = new NPOI.SS.UserModel.DataFormatter();
			}
			if( m_XlsDraw == null )
			{
				m_XlsDraw = new XlsDraw();
			}
		}

		/// <summary>
		/// 保存したファイルを (まだなら) 開き、シート sheetNo のデータを読みます。password と area は使いません。
		/// </summary>
		public void SetData( string fileName, string password, int sheetNo, string area )
		{
			// sheetNo must name a sheet already added through InitViewData(false).
			if( m_bFailed || sheetNo < 0 || sheetNo >= m_alSheet.Count )
			{
				return;
			}
			if( m_XlsCrt == null )
			{
				m_XlsCrt = new XlsCrt( 0, typeof( XlsView ) );
			}
			// The book is reopened only when the file changes; TermData(false) first reads the
			// tables of the previous book, then closes it.
			if( m_strOpenFile != fileName )
			{
				TermData( false );
				m_XlsCrt.ReadBook( fileName );
				if( m_XlsCrt.ErrorNo != xlErrorNo.errNoError )
				{
					// Once set, ViewSavePDF writes nothing; the error is reported here only.
					m_bFailed = true;
					m_Owner.SetError( m_XlsCrt.ErrorNo );
					return;
				}
				m_strOpenFile = fileName;
			}
			ViewSheet s = (ViewSheet)m_alSheet[sheetNo];
			s.FileName = Path.GetFileName( fileName );
			try
			{
				// ReadSheet reads whichever sheet is current, so it must be selected first.
				m_XlsCrt.SheetNo = sheetNo;
				ReadSheet( s );
			}
			catch( Exception )
			{
				m_bFailed = true;
				m_Owner.SetError( xlErrorNo.errSaveAbort );
			}
		}

		/// <summary>
		/// 読み直しを終えます: ブックの表 (XF, フォント, 表示形式, パレット) を読んでブックを閉じます。all なら XlsCrt も捨てます。
		/// </summary>
		public void TermData( bool all )
		{
			// Tables are read on close so every sheet read so far receives them; a closed book has
			// nothing to read.
			if( m_strOpenFile != null )
			{
				try
				{
					ReadTables();
				}
				catch( Exception )
				{
					m_bFailed = true;
					m_Owner.SetError( xlErrorNo.errSaveAbort );
				}
				// Closed even when reading the tables failed.
				m_XlsCrt.CloseBook( false );
				m_strOpenFile = null;
			}
			if( all && m_XlsCrt != null )
			{
				m_XlsCrt.Dispose();
				m_XlsCrt = null;
			}
		}

		/// <summary>
		/// 作業ファイルを消します (画像などはメモリーで扱い、作業ファイルは作りません)。
		/// </summary>
		public void DeleteWorkFile()
		{
		}

		private void ClearSheets()
		{
			foreach( ViewSheet s in m_alSheet )
			{
				s.Clear();
			}
			m_alSheet.Clear();
		}

		/// <summary>
		/// 今のシートの設定、セル、結合、図形、列幅と行の高さを読みます。
		/// </summary>
		private void ReadSheet( ViewSheet s )
		{
			XlsCrt crt = m_XlsCrt;
			s.m_strSheetName = crt.SheetName;
			s.m_bIsHiddenSheet = crt.IsHiddenSheet;
			if( s.m_bIsHiddenSheet )
			{
				// A hidden sheet keeps only its name; Area stays empty, so it gets no pages.
				return;
			}
			s.m_bIsDspZeros = crt.GetDisplayZeros();

			// 用紙と倍率
			int orientation, scale, fitWidth, fitHeight, paper, resolution, pageStart, fit;
			crt.GetPageMode2( out orientation, out scale, out fitWidth, out fitHeight, out paper, out resolution, out pageStart, out fit );
			s.m_nOrientation = orientation;
			s.m_nScale = scale;
			s.m_nPaperSize = paper;
			s.m_nResolution = resolution;
			// Negative page counts count as 0, which means no limit.
			s.FitWidth = Math.Max( fitWidth, 0 );
			s.FitHeight = Math.Max( fitHeight, 0 );
			// Fitting is used only when at least one direction has a limit; otherwise the normal
			// scale applies.
			s.Fit = fit != 0 && ( s.FitWidth > 0 || s.FitHeight > 0 );
			s.PageStart = pageStart;
			int width, height, quality;
			if( paper == 256 )
			{
				// Note the order of the out values: height comes before width.
				s.m_strPaperName = crt.GetPaperSize( out height, out width, out quality );
				s.m_bUserPaper = true;
			}
			else
			{
				PaperInfo info = crt.GetPaperDimensions( paper );
				width = info.Width;
				height = info.Height;
			}
			// The sizes are in 0.1 mm: 2100 by 2970 is A4.
			if( width <= 0 || height <= 0 )
			{
				// 分からない用紙は A4
				width = 2100;
				height = 2970;
			}
			// Mm(210) = 210 × 72 / 25.4 × 100, about 59528; 297 mm gives 84189.
			s.m_nPaperWidthOrg = Mm( width / 10.0 );
			s.m_nPaperHeightOrg = Mm( height / 10.0 );
			bool landscape = ( orientation == (int)xlOrientation.orLandscape );
			// The Org values stay portrait; landscape swaps only the working width and height.
			s.m_nPaperWidth = landscape ? s.m_nPaperHeightOrg : s.m_nPaperWidthOrg;
			s.m_nPaperHeight = landscape ? s.m_nPaperWidthOrg : s.m_nPaperHeightOrg;

			// 余白, ヘッダーとフッター, 順序と中央揃え, 改ページ
			int header, footer;
			Rectangle margin = crt.GetMargins( out header, out footer );
			s.m_rcMarginOrg = margin;
			// X, Y, Width, Height are the left, top, right and bottom margins in mm.
			s.m_rcMargin = new Rectangle( Mm( margin.X ), Mm( margin.Y ), Mm( margin.Width ), Mm( margin.Height ) );
			s.m_nHeader = Mm( header );
			s.m_nFooter = Mm( footer );
			crt.GetHeaderFooter( out s.m_strHeader, out s.m_strFooter );
			int gridLine, blackWhite, draft, headNo, comment;
			crt.GetSheetMode( out gridLine, out blackWhite, out draft, out headNo, out comment, out s.m_nOrder, out s.m_nCenter );
			int[] breakV, breakH;
			crt.GetBreaks( out breakV, out breakH );
			s.m_alBreakV.AddRange( breakV );
			s.m_alBreakH.AddRange( breakH );
			Rectangle printArea = crt.GetPrintArea();
			// ErrorNo is read right after GetPrintArea. An area counts only when right ≥ left and
			// bottom ≥ top.
			bool hasPrintArea = ( crt.ErrorNo == xlErrorNo.errNoError && printArea.Width >= printArea.X && printArea.Height >= printArea.Y );
			if( hasPrintArea )
			{
				s.m_rcPrintAreas = new Rectangle[] { printArea };
			}
			s.Merges = crt.GetMergedCells();

			// セル
			int offset = 0, x, y, xf, type;
			object value;
			// Each call returns the next offset and a negative value at the end.
			while( ( offset = crt.GetReadBinary( offset, out x, out y, out xf, out type, out value ) ) >= 0 )
			{
				CellData cell = new CellData();
				cell.X = x;
				cell.Y = y;
				cell.Xf = xf;
				cell.Type = type;
				cell.Value = value;
				s.m_alCellData.Add( cell );
				// A second value at the same cell replaces the first in Cells, but both stay in
				// m_alCellData.
				s.Cells[Key( x, y )] = cell;
			}
			s.m_nDataCount = s.m_alCellData.Count;

			// 図形 (アンカーの座標は列幅と行の高さを読んでから)
			ReadShapes( s );

			// 印刷する範囲
			Size last = crt.MaxArea( xlPoint.ptMaxPoint );
			// Shape anchors are read first so their end cells widen the area; their positions need
			// the widths computed below.
			int lastX = last.Width, lastY = last.Height;
			foreach( ShapeInfo si in s.m_alXlsShape )
			{
				lastX = Math.Max( lastX, Math.Max( si.Pos.Sx, si.Pos.Ex ) );
				lastY = Math.Max( lastY, Math.Max( si.Pos.Sy, si.Pos.Ey ) );
			}
			// A print area that runs to the version's last column or row (255/65535 for ver97,
			// 16383/1048575 otherwise) is cut to the used extent. The column and row arrays are
			// sized from it, and Max keeps right ≥ left.
			if( m_bApplyPrintArea && hasPrintArea )
			{
				bool ver97 = ( crt.GetVersion() == (int)xlVersion.ver97 );
				int maxX = ver97 ? 255 : 16383, maxY = ver97 ? 65535 : 1048575;
				s.Area = new Rectangle( printArea.X, printArea.Y,
					printArea.Width >= maxX ? Math.Max( printArea.X, lastX ) : printArea.Width,
					printArea.Height >= maxY ? Math.Max( printArea.Y, lastY ) : printArea.Height );
			}
			else if( lastX >= 0 && lastY >= 0 )
			{
				s.Area = new Rectangle( 0, 0, lastX, lastY );
			}
			// Two beyond the last index leaves room for an end anchor one cell past: lastX 5 gives
			// 7 widths and 8 ColX entries.
			int cols = Math.Max( Math.Max( s.Area.Width, lastX ), 0 ) + 2, rows = Math.Max( Math.Max( s.Area.Height, lastY ), 0 ) + 2;

			// 列幅と行の高さ
			s.m_alWidth = new int[cols];
			s.m_alHeight = new int[rows];
			s.ColXf = new int[cols];
			s.ColX = new int[cols + 1];
			s.RowY = new int[rows + 1];
			for( int c = 0 ; c < cols ; c ++ )
			{
				int w = crt.GetColumnWidth( c );
				// For example, 843 (8.43 characters) is 8.43 × 7 + 5 = 64.01 px; 64.01 × 75 (0.75
				// pt per px × 100) = 4801.
				s.m_alWidth[c] = ( w <= 0 ) ? 0 : (int)Math.Round( ( w / 100.0 * 7 + 5 ) * 75 );
				s.ColXf[c] = crt.GetColumnXfNo( c );
				s.ColX[c + 1] = s.ColX[c] + s.m_alWidth[c];
			}
			for( int r = 0 ; r < rows ; r ++ )
			{
				// Points × 100; a negative height counts as 0.
				s.m_alHeight[r] = (int)Math.Round( Math.Max( crt.GetRowHeight( r ), 0 ) * XlsGraphics.UNIT );
				s.RowY[r + 1] = s.RowY[r] + s.m_alHeight[r];
			}
			// The Org fields share these arrays rather than copies.
			s.m_alWidthOrg = s.m_alWidth;
			s.m_alHeightOrg = s.m_alHeight;

			// 結合セルの表 (範囲の中だけ)
			for( int i = 0 ; i < s.Merges.Length ; i ++ )
			{
				// Cells past the arrays are left out of MergeOf, so the loops never go beyond rows
				// - 1 or cols - 1.
				Rectangle merge = s.Merges[i];
				for( int my = merge.Y ; my <= Math.Min( merge.Height, rows - 1 ) ; my ++ )
				{
					for( int mx = merge.X ; mx <= Math.Min( merge.Width, cols - 1 ) ; mx ++ )
					{
						s.MergeOf[Key( mx, my )] = i;
					}
				}
			}

			// 図形の矩形 (シートの座標, 始点と終点)
			foreach( ShapeInfo si in s.m_alXlsShape )
			{
				// The result holds start and end points, and the end may lie left of or above the
				// start; DrawShapes normalises it.
				Point p1 = AnchorPoint( s, si.Pos.Sx, si.Pos.Sxh, si.Pos.Sy, si.Pos.Syv );
				Point p2 = AnchorPoint( s, si.Pos.Ex, si.Pos.Exh, si.Pos.Ey, si.Pos.Eyv );
				si.m_rcRect = new Rectangle( p1.X, p1.Y, p2.X, p2.Y );
			}
		}

		/// <summary>
		/// 今のシートの図形を読みます (画像のバイト列、テキストボックスの文字も)。
		/// </summary>
		private void ReadShapes( ViewSheet s )
		{
			XlsCrt crt = m_XlsCrt;
			int count = crt.GetShapeCount();
			for( int i = 0 ; i < count ; i ++ )
			{
				ShapePos pos;
				ShapeData d = crt.GetShapeData( i, out pos );
				if( crt.ErrorNo != xlErrorNo.errNoError )
				{
					continue;
				}
				ShapeInfo si = new ShapeInfo();
				si.Pos = pos;
				si.m_nShapeType = (xlShapeType)( d.FigureNo == 202 ? (int)xlShapeType.astQuadrangle : d.FigureNo );
				// Folds any angle into 0 to 359: -30 becomes 330.
				si.m_nAngle = ( ( d.Angle % 360 ) + 360 ) % 360;
				si.m_nYellowPoint1 = d.YelowPoint;
				si.m_nYellowPoint2 = d.YelowPoint2;

				// 線: 下位 4 ビットは XlsDraw の破線の種類 (0 線なし, 1 実線, 2 破線, 3 点線, 4 一点鎖線, 5 二点鎖線)
				bool line = ( d.LinePattern != 0 && d.LineWidth > 0 );
				// A line needs both a pattern and a positive width; a dash number outside the
				// table uses entry 0.
				si.m_ShapeLine.nStyle = line ? s_LineDash[( d.LineDash >= 0 && d.LineDash < s_LineDash.Length ) ? d.LineDash : 0] : 0;
				si.m_ShapeLine.nWidth = line ? d.LineWidth : 0;
				si.m_ShapeLine.clrForeColor = line ? RgbColor( d.LineColor ) : Color.Transparent;
				si.m_ShapeLine.clrBackColor = line ? RgbColor( d.LineBcolor ) : Color.Transparent;
				si.m_ShapeLine.bArrowStyleS = (byte)d.SArrowStyl;
				si.m_ShapeLine.bArrowStyleE = (byte)d.EArrowStyl;
				si.m_ShapeLine.bArrowSizeS = (byte)d.SArrowSize;
				si.m_ShapeLine.bArrowSizeE = (byte)d.EArrowSize;

				// 塗り: 0xff なし, 0 一色, 1〜18 パターン (グラデーションと図は XlsDraw.SetFill で図形の形に描く)
				si.Gradient = !d.NoFillFlg && d.FillEffect >= 4 && d.FillEffect <= 8;
				// Gradation sits in the low 4 bits and variation above: gradation 2, variation 1
				// gives 0x12.
				si.GradType = d.Gradation | d.Variation << 4;
				// No fill wins over every effect; only effect 1 keeps its pattern number, and the
				// rest fill with one colour.
				si.m_ShapeFill.nStyle = d.NoFillFlg ? 0xff : ( d.FillEffect == 1 ) ? d.PatternNo : 0;
				si.m_ShapeFill.clrForeColor = RgbColor( si.Gradient ? d.GradFcolor : d.FillColor );
				si.m_ShapeFill.clrBackColor = RgbColor( si.Gradient ? d.GradBcolor : d.PatBcolor );

				// 画像 (図の塗りつぶしの画像は図形の塗りとして描く)
				if( d.BlipNo > 0 )
				{
					int imageType;
					si.m_Image = crt.GetImageBinary( d.BlipNo, out imageType );
					// With effect 3 the image fills the shape; otherwise it is drawn as a picture
					// of its own.
					si.PictureFill = ( si.m_Image != null && !d.NoFillFlg && d.FillEffect == 3 );
					si.m_bImage = ( si.m_Image != null && d.FillEffect != 3 );
					// Types 2 and 3 try the EMF reader first; DrawPicture falls back to
					// System.Drawing if that fails.
					si.imageType = ( imageType == 2 || imageType == 3 ) ? typeof( Metafile ) : typeof( Bitmap );
				}

				// テキスト (ない図形は errNoData)
				TextBox box = crt.GetTextBox( i, 0 );
				// A shape without text leaves ErrorNo set, and its text is skipped.
				if( crt.ErrorNo == xlErrorNo.errNoError && box.cchTxt > 0 )
				{
					si.Box = box;
					si.Text = crt.GetTextData( i, box );
					si.HasText = ( crt.ErrorNo == xlErrorNo.errNoError && !string.IsNullOrEmpty( si.Text.strText ) );
					Rectangle margin = d.TxtBoxMrg;
					// An all-zero margin takes 720 and 360, which are Emu(91440) and Emu(45720):
					// 7.2 pt left and right, 3.6 pt top and bottom.
					si.TextMargin = ( margin.X == 0 && margin.Y == 0 && margin.Width == 0 && margin.Height == 0 )
						? new Rectangle( 720, 360, 720, 360 )
						: new Rectangle( Emu( margin.X ), Emu( margin.Y ), Emu( margin.Width ), Emu( margin.Height ) );
				}
				s.m_alXlsShape.Add( si );
			}
			s.m_nShapeCount = s.m_alXlsShape.Count;
		}

		/// <summary>
		/// ブックの表 (XF, フォント, 表示形式, パレット) を読み、各シートに渡します。
		/// </summary>
		private void ReadTables()
		{
			XlsCrt crt = m_XlsCrt;
			int xfCount, formatCount, fontCount;
			crt.GetAttributeCounts( out xfCount, out formatCount, out fontCount );
			m_alAttr = new ArrayList();
			for( int i = 0 ; i < xfCount ; i ++ )
			{
				CellAttr a = crt.GetCellAttr( i );
				// A null keeps later XF numbers in place; Attr returns null for it.
				m_alAttr.Add( crt.ErrorNo == xlErrorNo.errNoError ? (object)a : null );
			}
			m_alFont = new ArrayList();
			for( int i = 0 ; i < fontCount ; i ++ )
			{
				FontInfo f = new FontInfo();
				f.Name = crt.GetFont( i, out f.Point, out f.Color, out f.Style, out f.ULine );
				// A null keeps font numbers aligned; FontAt falls back to font 0.
				m_alFont.Add( crt.ErrorNo == xlErrorNo.errNoError ? f : null );
			}
			m_Formats.Clear();
			for( int i = 0 ; i < formatCount ; i ++ )
			{
				string format = crt.GetFormat( i );
				if( crt.ErrorNo == xlErrorNo.errNoError )
				{
					// Missing numbers make FormatValue use General.
					m_Formats[i] = format;
				}
			}
			// Covers palette numbers 8 to 63; PaletteColor subtracts 8.
			m_Palette = crt.GetPalette();
			foreach( ViewSheet s in m_alSheet )
			{
				s.m_alAttrInfo = m_alAttr;
				s.m_nAttrCount = m_alAttr.Count;
				s.m_alFontInfo = m_alFont;
				s.m_nFontCount = m_alFont.Count;
			}
		}

		#endregion

		#region PDF の保存

		/// <summary>
		/// 読み直したシートをページに分けて PDF に描き、pdf に書きます。中止や失敗では何も書きません。
		/// PDF はメモリーに作ってから一度に書きます (pdf はシークできなくてもよく、閉じません)。
		/// </summary>
		public void ViewSavePDF( Stream pdf, int sheetCount )
		{
			// The failure was already reported, and pdf is not touched.
			if( m_bFailed )
			{
				return;
			}
			// ページ分け (シートと、シートの中のページ番号)
			List<ViewSheet> pageSheet = new List<ViewSheet>();
			// Every sheet is paginated before drawing so the total is known for progress.
			List<int> pageIndex = new List<int>();
			for( int i = 0 ; i < Math.Min( sheetCount, m_alSheet.Count ) ; i ++ )
			{
				ViewSheet s = (ViewSheet)m_alSheet[i];
				Paginate( s );
				for( int p = 0 ; p < s.m_nPageRectCount ; p ++ )
				{
					pageSheet.Add( s );
					pageIndex.Add( p );
				}
			}
			int total = pageSheet.Count;

			// 進捗ダイアログ (表示できなければ進捗は報告しない)
			bool report = true;
			// If the dialog cannot be shown, only progress reporting stops; saving goes on.
			if( m_Owner.ProgressDialog )
			{
				try
				{
					m_Owner.m_Progress = new frmProgress();
					m_Owner.m_Progress.Show();
					System.Windows.Forms.Application.DoEvents();
				}
				catch( Exception )
				{
					m_Owner.m_Progress = null;
					report = false;
				}
			}

			Document doc = new Document();
			try
			{
				SetDocument( doc );
				for( int i = 0 ; i < total ; i ++ )
				{
					ViewSheet s = pageSheet[i];
					// Page numbers count from the sheet's start page, and &N is the page count of
					// this sheet alone.
					DrawPage( doc, s, (Rectangle)s.m_alPageRect[pageIndex[i]], s.PageStart + pageIndex[i], s.m_nPageRectCount );
					// A true result means cancel; returning skips the write, and finally still
					// disposes the document and dialog.
					if( report && m_Owner.SetProgress( xlProgressType.prgPage, i + 1, total ) )
					{
						m_Owner.SetError( xlErrorNo.errSaveAbort );
						return;
					}
				}
				// The empty band makes DrawPage add a blank page and stop; with no sheets, a
				// default ViewSheet gives an A4 page.
				if( total == 0 )
				{
					// 描くものがなくても PDF には 1 ページ要る
					DrawPage( doc, m_alSheet.Count > 0 ? (ViewSheet)m_alSheet[0] : new ViewSheet(), new Rectangle( 0, 0, -1, -1 ), 1, 1 );
				}
				// Building in memory keeps a failure inside doc.Save from leaving part of a file
				// in pdf.
				MemoryStream ms = new MemoryStream();
				doc.Save( ms );
				byte[] data = ms.ToArray();
				try
				{
					pdf.Write( data, 0, data.Length );
					pdf.Flush();
				}
				catch( Exception )
				{
					// Write failures are reported apart from drawing failures.
					m_Owner.SetError( xlErrorNo.errWrite );
				}
			}
			catch( Exception )
			{
				m_Owner.SetError( xlErrorNo.errSaveAbort );
			}
			finally
			{
				doc.Dispose();
				if( m_Owner.m_Progress != null )
				{
					m_Owner.m_Progress.Close();
					m_Owner.m_Progress.Dispose();
					m_Owner.m_Progress = null;
				}
			}
		}

		/// <summary>
		/// 文書情報、埋め込むフォント、暗号化を設定します。
		/// </summary>
		private void SetDocument( Document doc )
		{
			doc.Info.Title = m_strTitle;
			doc.Info.Author = m_strAuthor;
			doc.Info.Subject = m_strSubject;
			doc.Info.Creator = m_strCreator;
			doc.Info.Producer = m_strProducer;
			doc.ResourceManager.EmbedFonts = m_EmbedFonts;
			// A null password is passed as an empty string.
			doc.Encrypt.OwnerPassword = m_strOwnerPassword ?? "";
			doc.Encrypt.UserPassword = m_strUserPassword ?? "";
			// The casts rely on both enums sharing the same numeric values.
			doc.Encrypt.PDFEncryptionType = (EncryptObject.EncryptionType)(int)m_EncryptionType;
			doc.Encrypt.PDFPermit = (EncryptObject.Permit)(uint)m_Permit;
		}

		/// <summary>
		/// シートをページ (セルの範囲, 左上右下) に分け、倍率を決めます。
		/// </summary>
		private void Paginate( ViewSheet s )
		{
			s.m_alPageRect.Clear();
			s.m_nPageRectCount = 0;
			// Hidden sheets and an empty area give no pages.
			if( s.m_bIsHiddenSheet || s.Area.Width < s.Area.X || s.Area.Height < s.Area.Y )
			{
				return;
			}
			// Floored at 1 pt so the space per page is never zero or negative.
			int printW = Math.Max( s.m_nPaperWidth - s.m_rcMargin.X - s.m_rcMargin.Width, XlsGraphics.UNIT );
			int printH = Math.Max( s.m_nPaperHeight - s.m_rcMargin.Y - s.m_rcMargin.Height, XlsGraphics.UNIT );
			// 0 or less means 100; anything else is held to 10 to 400.
			int scale = ( s.m_nScale <= 0 ) ? 100 : Math.Min( Math.Max( s.m_nScale, 10 ), 400 );
			List<int> cols, rows;
			if( s.Fit )
			{
				// long keeps the products below from overflowing int.
				long totalW = Math.Max( s.ColX[s.Area.Width + 1] - s.ColX[s.Area.X], 1 );
				long totalH = Math.Max( s.RowY[s.Area.Height + 1] - s.RowY[s.Area.Y], 1 );
				scale = m_Owner.OverFit ? 400 : 100;
				if( s.FitWidth > 0 )
				{
					// For example, printW 48000, one page wide and totalW 96000 give 50.
					scale = (int)Math.Min( scale, (long)printW * s.FitWidth * 100 / totalW );
				}
				if( s.FitHeight > 0 )
				{
					scale = (int)Math.Min( scale, (long)printH * s.FitHeight * 100 / totalH );
				}
				// The estimate can still overflow because pages break only between whole columns,
				// so the scale drops 1 % at a time until the counts fit or 10 % is reached. Manual
				// breaks are ignored.
				for( scale = Math.Max( scale, 10 ) ; ; scale -- )
				{
					// Space per page in sheet units: 48000 at 50 % gives 96000.
					cols = Split( s.m_alWidth, s.Area.X, s.Area.Width, printW * 100 / scale, null );
					rows = Split( s.m_alHeight, s.Area.Y, s.Area.Height, printH * 100 / scale, null );
					if( scale <= 10 || ( s.FitWidth == 0 || cols.Count <= s.FitWidth ) && ( s.FitHeight == 0 || rows.Count <= s.FitHeight ) )
					{
						break;
					}
				}
			}
			else
			{
				cols = Split( s.m_alWidth, s.Area.X, s.Area.Width, printW * 100 / scale, s.m_alBreakV );
				rows = Split( s.m_alHeight, s.Area.Y, s.Area.Height, printH * 100 / scale, s.m_alBreakH );
			}
			// DrawPage draws with the scale stored here.
			s.m_nScale = scale;
			// The closing entry is one past the last index, so page c covers cols[c] to cols[c +
			// 1] - 1.
			cols.Add( s.Area.Width + 1 );
			rows.Add( s.Area.Height + 1 );
			int nc = cols.Count - 1, nr = rows.Count - 1;
			// With nc 2 and nr 3, the down order visits (0,0), (0,1), (0,2), (1,0); the over order
			// visits (0,0), (1,0), (0,1).
			for( int i = 0 ; i < nc * nr ; i ++ )
			{
				// 0: 下へ進んでから右へ, 1: 右へ進んでから下へ
				int c = ( s.m_nOrder == (int)xlPageOrder.poOverThenDown ) ? i % nc : i / nr;
				int r = ( s.m_nOrder == (int)xlPageOrder.poOverThenDown ) ? i / nc : i % nr;
				// Cell indices as left, top, right, bottom.
				s.m_alPageRect.Add( new Rectangle( cols[c], rows[r], cols[c + 1] - 1, rows[r + 1] - 1 ) );
			}
			s.m_nPageRectCount = s.m_alPageRect.Count;
		}

		/// <summary>
		/// from〜to の列 (行) を avail に入るだけずつに分け、各ページの最初の列 (行) を返します。breaks の前でも切ります。
		/// </summary>
		private static List<int> Split( int[] sizes, int from, int to, int avail, ArrayList breaks )
		{
			List<int> starts = new List<int>();
			starts.Add( from );
			int used = 0;
			for( int i = from ; i <= to ; i ++ )
			{
				// A column that already starts a page never starts another, so one too wide gets a
				// page to itself. Sizes 40, 40, 40 with avail 100 give starts 0 and 2; a break
				// entry starts its page at that index.
				if( i > starts[starts.Count - 1] && ( used + sizes[i] > avail || breaks != null && breaks.Contains( i ) ) )
				{
					starts.Add( i );
					used = 0;
				}
				used += sizes[i];
			}
			return starts;
		}

		#endregion

		#region ページ

		/// <summary>
		/// 1 ページを描きます。band はセルの範囲 (左上右下; 右 &lt; 左なら白紙)。
		/// </summary>
		private void DrawPage( Document doc, ViewSheet s, Rectangle band, int page, int pages )
		{
			PageObject po = doc.Pages.CreatePage();
			// A size of 0 falls back to A4.
			int paperW = ( s.m_nPaperWidth > 0 ) ? s.m_nPaperWidth : Mm( 210 );
			int paperH = ( s.m_nPaperHeight > 0 ) ? s.m_nPaperHeight : Mm( 297 );
			po.PaperSize = new SizeF( (float)paperW / XlsGraphics.UNIT, (float)paperH / XlsGraphics.UNIT );
			PdfGraphics pg = po.GetGraphics();
			pg.IsReplaceYenSign = m_bReplaceYenSign;
			pg.IsEmulateFontStyle = m_bRegacyFontStyle;
			XlsGraphics g = new XlsGraphics( pg );
			// A blank page gets neither header nor footer.
			if( band.Width < band.X )
			{
				return;
			}
			// Drawn before any transform, so it is not scaled.
			DrawHeaderFooter( g, s, page, pages );

			// 印刷可能域の左上 (中央揃え) に、倍率を掛けて範囲の左上を置く
			m_nCurScale = s.m_nScale;
			// m_nCurScale must be set before DrawBorders and DrawShapes read it.
			float zoom = s.m_nScale / 100f;
			Rectangle clip = Rectangle.FromLTRB( s.ColX[band.X], s.RowY[band.Y], s.ColX[band.Width + 1], s.RowY[band.Height + 1] );
			int printW = paperW - s.m_rcMargin.X - s.m_rcMargin.Width;
			int printH = paperH - s.m_rcMargin.Y - s.m_rcMargin.Height;
			// Half the space left over, never negative, so oversized content stays at the margin.
			// For example, printW 48000 and a clip of 40000 at 100 % add 4000.
			int left = s.m_rcMargin.X + ( ( s.m_nCenter & (int)xlPageCenter.pcHorizontal ) != 0 ? Math.Max( (int)( ( printW - clip.Width * zoom ) / 2 ), 0 ) : 0 );
			int top = s.m_rcMargin.Y + ( ( s.m_nCenter & (int)xlPageCenter.pcVertical ) != 0 ? Math.Max( (int)( ( printH - clip.Height * zoom ) / 2 ), 0 ) : 0 );
			s.m_ptOffset = new Point( left, top );
			object state = g.Save();
			// The transforms compose, so a sheet point at clip.X, clip.Y lands at left, top after
			// scaling.
			pg.TranslateTransform( (float)left / XlsGraphics.UNIT, (float)top / XlsGraphics.UNIT );
			pg.ScaleTransform( zoom, zoom );
			pg.TranslateTransform( (float)-clip.X / XlsGraphics.UNIT, (float)-clip.Y / XlsGraphics.UNIT );


			// 塗り → 文字 → 罫線 (線の太さの分だけはみ出してよい) → 図形
			object inner = g.Save();
			// Fills go before text so text sits on top. Borders get 3 pt beyond the band so lines
			// on its edge are not cut in half, and shapes are clipped to the band.
			g.SetClip( clip );
			DrawCells( g, s, band, false );
			DrawCells( g, s, band, true );
			g.Restore( inner );
			inner = g.Save();
			Rectangle wide = clip;
			wide.Inflate( 300, 300 );
			g.SetClip( wide );
			DrawBorders( g, s, band );
			g.Restore( inner );
			inner = g.Save();
			g.SetClip( clip );
			DrawShapes( g, s, clip );
			g.Restore( inner );
			g.Restore( state );
		}

		/// <summary>
		/// ヘッダーとフッターを描きます (左・中央・右の 3 つ; 余白の位置, 拡大縮小なし)。
		/// </summary>
		private void DrawHeaderFooter( XlsGraphics g, ViewSheet s, int page, int pages )
		{
			// Always font 0.
			FontInfo fi = FontAt( 0 );
			Font font = MakeFont( fi.Name, fi.Point, fi.Style, fi.ULine );
			Color color = PaletteColor( fi.Color, Color.Black );
			int width = s.m_nPaperWidth - s.m_rcMargin.X - s.m_rcMargin.Width;
			for( int i = 0 ; i < 2 ; i ++ )
			{
				string[] parts = HeadFootParts( i == 0 ? s.m_strHeader : s.m_strFooter, s, page, pages );
				// The box has no height: a header hangs below m_nHeader, and a footer (v 2) sits
				// on the line m_nFooter above the paper bottom.
				Rectangle rc = new Rectangle( s.m_rcMargin.X, ( i == 0 ) ? s.m_nHeader : s.m_nPaperHeight - s.m_nFooter, width, 0 );
				for( int j = 0 ; j < 3 ; j ++ )
				{
					if( parts[j].Length > 0 )
					{
						DrawBlock( g, new List<TextRun> { new TextRun( parts[j], font, color ) }, rc, j, ( i == 0 ) ? 0 : 2, false, 0 );
					}
				}
			}
		}

		/// <summary>
		/// ヘッダー (フッター) の文字列を &amp;L &amp;C &amp;R で左・中央・右に分け、&amp;P &amp;N &amp;D &amp;T &amp;F &amp;A を置き換えます。
		/// ほかの &amp; の指定 (フォント, 大きさ, 色, 太字など) は捨てます。
		/// </summary>
		private static string[] HeadFootParts( string text, ViewSheet s, int page, int pages )
		{
			StringBuilder[] parts = { new StringBuilder(), new StringBuilder(), new StringBuilder() };
			// Text before any &L, &C or &R goes to the centre.
			int part = 1;
			text = text ?? "";
			for( int i = 0 ; i < text.Length ; i ++ )
			{
				// A trailing lone & stays literal.
				if( text[i] != '&' || i + 1 >= text.Length )
				{
					parts[part].Append( text[i] );
					continue;
				}
				char c = text[++ i];
				// Codes are not case sensitive; &D and &T use the current culture.
				switch( char.ToUpperInvariant( c ) )
				{
					case 'L': part = 0; break;
					case 'C': part = 1; break;
					case 'R': part = 2; break;
					case 'P': parts[part].Append( page ); break;
					case 'N': parts[part].Append( pages ); break;
					case 'D': parts[part].Append( DateTime.Now.ToShortDateString() ); break;
					case 'T': parts[part].Append( DateTime.Now.ToShortTimeString() ); break;
					case 'F': parts[part].Append( s.FileName ); break;
					case 'A': parts[part].Append( s.m_strSheetName ); break;
					case '&': parts[part].Append( '&' ); break;
					// The font spec is skipped through its closing quote, or to the end if
					// unterminated.
					case '"':
						// &"フォント名,スタイル"
						while( i + 1 < text.Length && text[++ i] != '"' )
						{
						}
						break;
					// Skips the 6 colour digits, never past the end.
					case 'K':
						// &K 色 (6 桁)
						i = Math.Min( i + 6, text.Length - 1 );
						break;
					// A run of digits is dropped whole: &14Title gives Title. Other unknown codes
					// lose only the letter.
					default:
						// &12 (大きさ) など
						while( char.IsDigit( c ) && i + 1 < text.Length && char.IsDigit( text[i + 1] ) )
						{
							i ++;
						}
						break;
				}
			}
			return new string[] { parts[0].ToString(), parts[1].ToString(), parts[2].ToString() };
		}

		#endregion

		#region セル

		/// <summary>
		/// 範囲のセルの塗り (text が false) か文字 (true) を描きます。結合セルは範囲で最初に見えるセルのところで一度、結合の範囲に描きます。
		/// 値のないセルは列の書式で塗ります。
		/// </summary>
		private void DrawCells( XlsGraphics g, ViewSheet s, Rectangle band, bool text )
		{
			for( int y = band.Y ; y <= band.Height ; y ++ )
			{
				for( int x = band.X ; x <= band.Width ; x ++ )
				{
					int mergeNo, cx = x, cy = y;
					Rectangle rc;
					bool merged = s.MergeOf.TryGetValue( Key( x, y ), out mergeNo );
					if( merged )
					{
						Rectangle merge = s.Merges[mergeNo];
						// A merge is drawn once, at its first cell inside the band, so one
						// starting on an earlier page still shows. B2:D5 with a band from row 4
						// draws at B4.
						if( x != Math.Max( merge.X, band.X ) || y != Math.Max( merge.Y, band.Y ) )
						{
							continue;
						}
						cx = merge.X;
						cy = merge.Y;
						// The full merge rectangle is used; the page clip cuts what lies outside.
						rc = CellRect( s, merge.X, merge.Y, merge.Width, merge.Height );
					}
					else
					{
						rc = CellRect( s, x, y, x, y );
					}
					CellData cell;
					s.Cells.TryGetValue( Key( cx, cy ), out cell );
					CellAttr? attr = AttrAt( s, cx, cy );
					// Empty cells still fill from the column XF.
					if( !text && attr != null && attr.Value.fPat > 0 )
					{
						CellAttr a = attr.Value;
						using( Brush brush = XlsGraphics.MakePatternBrush( a.fPat, PaletteColor( a.fPatFG, Color.Black ), PaletteColor( a.fPatBG, Color.White ) ) )
						{
							g.FillRectangle( brush, rc );
						}
					}
					else if( text && cell != null && cell.Value != null )
					{
						DrawCellText( g, s, cell, attr, rc, band, merged );
					}
				}
			}
		}

		/// <summary>
		/// セルの値を表示形式で文字にし、フォント、配置、折り返し、縮小、回転、インデントに従って描きます。
		/// 折り返さない文字列は、隣の空のセルにはみ出して描きます。
		/// </summary>
		private void DrawCellText( XlsGraphics g, ViewSheet s, CellData cell, CellAttr? attr, Rectangle rc, Rectangle band, bool merged )
		{
			// Without an XF, text sits at the bottom (alcV 2).
			CellAttr a = attr ?? new CellAttr { alcV = 2 };
			int kind;
			string text = FormatValue( s, cell, a.FmtNo, out kind );
			// Covers hidden zeros as well.
			if( text.Length == 0 )
			{
				return;
			}
			FontInfo fi = FontAt( a.FntNo );
			Font font = MakeFont( fi.Name, fi.Point, fi.Style, fi.ULine );

			// 横 (0 左, 1 中央, 2 右): 標準は数値が右、論理値とエラーが中央、文字列が左
			int h;
			switch( a.alcH )
			{
				// General alignment puts numbers right and logical values and errors centre.
				case 0: h = ( kind == 1 ) ? 2 : ( kind == 2 ) ? 1 : 0; break;
				case 2: case 6: case 7: h = 1; break;
				case 3: h = 2; break;
				default: h = 0; break;
			}
			// 0 and 3 map to the top, 2 to the bottom, and the rest to the middle.
			int v = ( a.alcV == 0 || a.alcV == 3 ) ? 0 : ( a.alcV == 2 ) ? 2 : 1;
			bool wrap = ( a.alcK == 1 || a.alcH == 5 );
			// 1 to 90 turn counter-clockwise; 91 to 180 become 90 - value, so 135 gives -45. 255
			// stacks the characters.
			int angle = ( a.alcO97 > 0 && a.alcO97 <= 90 ) ? a.alcO97 : ( a.alcO97 > 90 && a.alcO97 <= 180 ) ? 90 - a.alcO97 : 0;
			if( a.alcO97 == 255 )
			{
				// 縦書き: 1 文字ずつ縦に並べる
				text = string.Join( "\n", Array.ConvertAll( text.ToCharArray(), delegate( char c ) { return c.ToString(); } ) );
				wrap = false;
			}

			// 余白とインデント
			Rectangle inner = new Rectangle( rc.X + CELL_PAD, rc.Y, rc.Width - CELL_PAD * 2, rc.Height );
			// inner already loses CELL_PAD (1.5 pt) on each side. Centred text ignores indent, and
			// sIdnt 2 takes 1500 off the width and also moves left-aligned text.
			int indent = ( h == 1 ) ? 0 : a.sIdnt * INDENT;
			inner.Width -= indent;
			if( h == 0 )
			{
				inner.X += indent;
			}

			// 縮小して全体を表示
			if( a.fSFit == 1 && !wrap && angle == 0 )
			{
				// The point size shrinks in proportion: 11 pt text 8000 wide in 6000 gives 8.25
				// pt, never below 1.
				int w = g.MeasureString( text, font ).Width;
				if( w > inner.Width && inner.Width > 0 )
				{
					font = MakeFont( fi.Name, Math.Max( fi.Point * inner.Width / w, 1 ), fi.Style, fi.ULine );
				}
			}

			// 切り抜き: 折り返さない文字列は隣の空のセルへはみ出してよい
			Rectangle clip = rc;
			// Only plain strings spill over. They run right unless right-aligned and left unless
			// left-aligned, stopping at the band edge or the first cell that is not empty.
			if( kind == 0 && !wrap && angle == 0 && !merged && a.fSFit != 1 )
			{
				int l = cell.X, r = cell.X;
				while( h != 2 && r < band.Width && IsEmpty( s, r + 1, cell.Y ) )
				{
					r ++;
				}
				while( h != 0 && l > band.X && IsEmpty( s, l - 1, cell.Y ) )
				{
					l --;
				}
				clip = CellRect( s, l, cell.Y, r, cell.Y );
			}
			object state = g.Save();
			g.SetClip( clip );
			DrawBlock( g, new List<TextRun> { new TextRun( text, font, PaletteColor( fi.Color, Color.Black ) ) }, inner, h, v, wrap, angle );
			g.Restore( state );
		}

		/// <summary>
		/// セルの値の文字。kind は 0 文字列, 1 数値, 2 論理値・エラー。数値は表示形式で (日付も)、0 はシートの設定で消します。
		/// </summary>
		private string FormatValue( ViewSheet s, CellData cell, int fmtNo, out int kind )
		{
			kind = 0;
			object value = cell.Value;
			// Tested before the number types.
			if( value is bool )
			{
				kind = 2;
				return (bool)value ? "TRUE" : "FALSE";
			}
			if( value is int || value is double )
			{
				kind = 1;
				double d = Convert.ToDouble( value );
				// Zero is hidden when the sheet does not display zeros.
				if( d == 0 && !s.m_bIsDspZeros )
				{
					return "";
				}
				string format;
				if( !m_Formats.TryGetValue( fmtNo, out format ) )
				{
					format = "General";
				}
				try
				{
					// If NPOI cannot apply the format, the invariant number text is used.
					return m_Formatter.FormatRawCellContents( d, fmtNo, format );
				}
				catch( Exception )
				{
					return d.ToString( System.Globalization.CultureInfo.InvariantCulture );
				}
			}
			// The formula flag is masked off; the error text is the string value.
			if( ( cell.Type & 7 ) == 5 )
			{
				kind = 2;
			}
			// Any other value type gives no text.
			return value as string ?? "";
		}

		/// <summary>
		/// 範囲のセルの罫線を描きます。結合セルは結合の外周だけ、斜線は結合の範囲に描きます。
		/// </summary>
		private void DrawBorders( XlsGraphics g, ViewSheet s, Rectangle band )
		{
			for( int y = band.Y ; y <= band.Height ; y ++ )
			{
				for( int x = band.X ; x <= band.Width ; x ++ )
				{
					CellAttr? attr = AttrAt( s, x, y );
					if( attr == null )
					{
						continue;
					}
					CellAttr a = attr.Value;
					int mergeNo;
					// A single cell acts as a 1 × 1 merge.
					Rectangle merge = s.MergeOf.TryGetValue( Key( x, y ), out mergeNo ) ? s.Merges[mergeNo] : new Rectangle( x, y, x, y );
					// Only this cell's rectangle, so a merge's outer edge is drawn cell by cell.
					Rectangle rc = CellRect( s, x, y, x, y );
					// 上と左の辺は、上 (左) のセルが同じ線を下 (右) の辺に描くなら描かない
					CellAttr? up = ( y > band.Y ) ? AttrAt( s, x, y - 1 ) : null;
					// A shared edge is drawn only once when the neighbour's bottom (right) edge
					// has the same style and colour. At the band edge the neighbour is not
					// consulted, so the line is drawn.
					CellAttr? left = ( x > band.X ) ? AttrAt( s, x - 1, y ) : null;
					if( y == merge.Y && !( up != null && up.Value.sBtm == a.sTop && up.Value.pBtm == a.pTop ) )
					{
						DrawBorder( g, a.sTop, a.pTop, rc.Left, rc.Top, rc.Right, rc.Top );
					}
					if( y == merge.Height )
					{
						DrawBorder( g, a.sBtm, a.pBtm, rc.Left, rc.Bottom, rc.Right, rc.Bottom );
					}
					if( x == merge.X && !( left != null && left.Value.sRit == a.sLft && left.Value.pRit == a.pLft ) )
					{
						DrawBorder( g, a.sLft, a.pLft, rc.Left, rc.Top, rc.Left, rc.Bottom );
					}
					if( x == merge.Width )
					{
						DrawBorder( g, a.sRit, a.pRit, rc.Right, rc.Top, rc.Right, rc.Bottom );
					}
					// Diagonals span the whole merge from its top-left cell: bit 1 runs
					// down-right, bit 2 up-right.
					if( a.sgDiag > 0 && x == merge.X && y == merge.Y )
					{
						Rectangle d = CellRect( s, merge.X, merge.Y, merge.Width, merge.Height );
						if( ( a.sgDiag & 1 ) != 0 )
						{
							DrawBorder( g, a.sDiag, a.pDiag, d.Left, d.Top, d.Right, d.Bottom );
						}
						if( ( a.sgDiag & 2 ) != 0 )
						{
							DrawBorder( g, a.sDiag, a.pDiag, d.Left, d.Bottom, d.Right, d.Top );
						}
					}
				}
			}
		}

		/// <summary>
		/// 罫線を 1 本描きます (種類で太さと破線、二重線は平行な 2 本)。Legacy では倍率によらない太さです。
		/// </summary>
		private void DrawBorder( XlsGraphics g, int style, int color, int x1, int y1, int x2, int y2 )
		{
			// style indexes both border tables, which must stay the same length.
			if( style <= 0 || style >= s_BorderWidth.Length )
			{
				return;
			}
			// Legacy divides by the page scale so the width is fixed on paper: 100 at 50 % becomes
			// 200 in sheet units, which is 1 pt.
			float lineScale = ( viewLegacyDraw == LegacyDraw.Legacy ) ? 100f / m_nCurScale : 1f;
			using( Pen pen = XlsGraphics.MakePen( PaletteColor( color, Color.Black ), (int)( s_BorderWidth[style] * lineScale ), DashStyle.Solid ) )
			{
				int[] dash = s_BorderDash[style];
				// Dash lengths are divided by the pen width: 225, 75 at 0.5 pt become 4.5, 1.5.
				if( dash != null )
				{
					// PDF の破線は線の太さの倍数
					pen.DashPattern = Array.ConvertAll( dash, delegate( int d ) { return d * lineScale / XlsGraphics.UNIT / pen.Width; } );
				}
				// Style 6 is the one drawn as two parallel lines.
				if( style != 6 )
				{
					g.DrawLine( pen, x1, y1, x2, y2 );
					return;
				}
				double dx = x2 - x1, dy = y2 - y1, len = Math.Max( Math.Sqrt( dx * dx + dy * dy ), 1 );
				// The offset is perpendicular and DOUBLE_GAP long; a horizontal line gets ox 0, oy
				// 75, so the lines are 1.5 pt apart. len is at least 1 so a zero-length line never
				// divides by zero.
				int ox = (int)Math.Round( -dy / len * DOUBLE_GAP * lineScale ), oy = (int)Math.Round( dx / len * DOUBLE_GAP * lineScale );
				g.DrawLine( pen, x1 + ox, y1 + oy, x2 + ox, y2 + oy );
				g.DrawLine( pen, x1 - ox, y1 - oy, x2 - ox, y2 - oy );
			}
		}

		/// <summary>
		/// セルの範囲 sx, sy〜ex, ey のシート上の矩形 (X, Y, Width, Height)
		/// </summary>
		private static Rectangle CellRect( ViewSheet s, int sx, int sy, int ex, int ey )
		{
			// The end is clamped so ex + 1 stays inside ColX and RowY; the start must already be
			// in range.
			ex = Math.Min( ex, s.ColX.Length - 2 );
			ey = Math.Min( ey, s.RowY.Length - 2 );
			return Rectangle.FromLTRB( s.ColX[sx], s.RowY[sy], s.ColX[ex + 1], s.RowY[ey + 1] );
		}

		/// <summary>
		/// 文字がはみ出してよい空のセルか (値がなく、結合していない)
		/// </summary>
		private static bool IsEmpty( ViewSheet s, int x, int y )
		{
			// Merged cells stop overflow; an empty string counts as empty.
			CellData cell;
			return !s.MergeOf.ContainsKey( Key( x, y ) )
				&& ( !s.Cells.TryGetValue( Key( x, y ), out cell ) || cell.Value == null || "".Equals( cell.Value ) );
		}

		#endregion

		#region 図形と画像

		/// <summary>
		/// 範囲に掛かる図形を描きます: 画像、XlsDrawShape の形と線 (グラデーションと図の塗りは FillShape で)、テキスト。
		/// </summary>
		private void DrawShapes( XlsGraphics g, ViewSheet s, Rectangle clip )
		{
			foreach( ShapeInfo si in s.m_alXlsShape )
			{
				Rectangle rc = si.m_rcRect;
				// Normalises start and end into a positive rectangle.
				Rectangle box = Rectangle.FromLTRB( Math.Min( rc.X, rc.Width ), Math.Min( rc.Y, rc.Height ), Math.Max( rc.X, rc.Width ), Math.Max( rc.Y, rc.Height ) );
				Rectangle reach = box;
				// Grows each side by half the other dimension plus 10 pt so a rotated shape whose
				// drawn extent crosses the band is still drawn.
				reach.Inflate( box.Height / 2 + 1000, box.Width / 2 + 1000 );
				// When images are off, image shapes are skipped outline and all.
				if( !reach.IntersectsWith( clip ) || si.m_bImage && !m_bDrawingImage )
				{
					continue;
				}
				if( si.m_bImage )
				{
					// The picture goes first, so the outline from DrawShape lies on top.
					DrawPicture( g, s, si, box );
				}
				XlsShape shape = si.Copy();
				if( si.Gradient || si.PictureFill )
				{
					// The callback is set just for this shape and cleared after DrawShape, so it
					// never fills another shape.
					m_XlsDraw.SetFill( delegate( Point[] outline ) { FillShape( g, s, si, box, outline ); } );
				}
				if( viewLegacyDraw == LegacyDraw.Legacy )
				{
					// 12700 EMU at 50 % becomes 25400, which is still 1 pt on paper.
					shape.m_ShapeLine.nWidth = shape.m_ShapeLine.nWidth * 100 / m_nCurScale;
				}
				new XlsDrawShape( m_XlsDraw ).DrawShape( g, rc, shape, false );
				m_XlsDraw.SetFill( null );
				if( si.HasText )
				{
					// Text goes last, on top of fill and line.
					DrawShapeText( g, si, box );
				}
			}
		}

		/// <summary>
		/// 画像を描きます (読めない画像は描きません)。
		/// </summary>
		private void DrawPicture( XlsGraphics g, ViewSheet s, ShapeInfo si, Rectangle box )
		{
			// If the EMF reader refuses the data, the System.Drawing load below is tried.
			if( si.imageType == typeof( Metafile ) && DrawMetafile( g, si.m_Image, box ) )
			{
				return;
			}
			// Loaded once; later pages reuse the image, which is kept in the sheet's image list.
			if( !si.PictureLoaded )
			{
				si.PictureLoaded = true;
				si.Picture = LoadPicture( si.m_Image );
				if( si.Picture != null )
				{
					s.m_alCanvasImage.Add( si.Picture );
				}
			}
			if( si.Picture != null )
			{
				g.DrawImage( si.Picture, box );
			}
		}

		/// <summary>
		/// EMF の画像は EMF リーダーでベクターのまま描きます (EMF でなければ false)。
		/// </summary>
		private static bool DrawMetafile( XlsGraphics g, byte[] data, Rectangle box )
		{
			JalvoRia.PDF.Drawing.EMF.EmfDocument emf;
			try
			{
				// Only ArgumentException means "not EMF"; any other failure reaches ViewSavePDF's
				// catch.
				emf = new JalvoRia.PDF.Drawing.EMF.EmfDocument( data );
			}
			catch( ArgumentException )
			{
				return false;
			}
			float unit = XlsGraphics.UNIT;
			// Drawn straight on the page graphics, so the box is converted to points here.
			emf.Play( g.Graphics, new RectangleF( box.X / unit, box.Y / unit, box.Width / unit, box.Height / unit ) );
			return true;
		}

		/// <summary>
		/// 画像のバイト列を読みます。itJpeg なら品質 Quality の JPEG に直し (透明な所は白)、itFlate ならそのまま使います。
		/// </summary>
		private Image LoadPicture( byte[] data )
		{
			Image image;
			try
			{
				// Image.FromStream needs its stream open for the image's life, so the stream is
				// not disposed.
				image = Image.FromStream( new MemoryStream( data ) );
			}
			catch( Exception )
			{
				// System.Drawing が読めない画像 (WMF など) は描かない
				return null;
			}
			if( m_ImageType != xlImageType.itJpeg )
			{
				return image;
			}
			ImageCodecInfo jpeg = Array.Find( ImageCodecInfo.GetImageEncoders(), delegate( ImageCodecInfo c ) { return c.FormatID == ImageFormat.Jpeg.Guid; } );
			MemoryStream ms = new MemoryStream();
			// 24 bpp has no alpha; clearing to white turns transparent parts white.
			using( Bitmap bmp = new Bitmap( image.Width, image.Height, PixelFormat.Format24bppRgb ) )
			{
				using( System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage( bmp ) )
				{
					gr.Clear( Color.White );
					gr.DrawImage( image, 0, 0, image.Width, image.Height );
				}
				using( EncoderParameters ep = new EncoderParameters( 1 ) )
				{
					// Quality is held to 1 to 100.
					ep.Param[0] = new EncoderParameter( System.Drawing.Imaging.Encoder.Quality, (long)Math.Min( Math.Max( m_nQuality, 1 ), 100 ) );
					bmp.Save( ms, jpeg, ep );
				}
			}
			image.Dispose();
			ms.Position = 0;
			return Image.FromStream( ms );
		}

		/// <summary>
		/// XlsDrawShape が塗る形 outline の中を、グラデーション (前景色から背景色へ、図形のスタイルとバリエーションで) か図で塗ります。
		/// 範囲は図形の矩形で、回転してはみ出す形はその外接矩形まで広げます。
		/// </summary>
		private void FillShape( XlsGraphics g, ViewSheet s, ShapeInfo si, Rectangle box, Point[] outline )
		{
			foreach( Point pt in outline )
			{
				// Grows the area to every outline point, covering rotated shapes.
				box = Rectangle.Union( box, new Rectangle( pt, Size.Empty ) );
			}
			if( si.Gradient )
			{
				XlsGradation grad = new XlsGradation();
				grad.Add( 0, si.m_ShapeFill.clrForeColor );
				grad.Add( 100, si.m_ShapeFill.clrBackColor );
				grad.SetType( si.GradType );
				// XlsGradation gets the area as left, top, right, bottom.
				grad.Draw( m_XlsDraw, new Rectangle( box.Left, box.Top, box.Right, box.Bottom ), outline );
				return;
			}
			object state = g.Save();
			// The picture is clipped to the shape's outline.
			g.SetClip( outline, outline.Length );
			DrawPicture( g, s, si, box );
			g.Restore( state );
		}

		/// <summary>
		/// 図形のテキストを、書式の区切りごとのフォントで、余白の内側に配置して描きます (図形の回転も掛けます)。
		/// </summary>
		private void DrawShapeText( XlsGraphics g, ShapeInfo si, Rectangle box )
		{
			string text = si.Text.strText;
			List<TextRun> runs = new List<TextRun>();
			short[] first = si.Text.StrFirst ?? new short[0];
			for( int i = -1 ; i < first.Length ; i ++ )
			{
				// i = -1 covers the text before the first run, which uses font 0; positions past
				// the text are clamped.
				int start = ( i < 0 ) ? 0 : Math.Min( first[i], text.Length );
				int end = ( i + 1 < first.Length ) ? Math.Min( first[i + 1], text.Length ) : text.Length;
				if( end > start )
				{
					FontInfo fi = FontAt( i < 0 ? 0 : si.Text.FntNo[i] );
					runs.Add( new TextRun( text.Substring( start, end - start ), MakeFont( fi.Name, fi.Point, fi.Style, fi.ULine ), PaletteColor( fi.Color, Color.Black ) ) );
				}
			}
			// 配置 (TXO): 横 1 左, 2 中央, 3 右, 4 両端, 7 均等; 縦 1 上, 2 中央, 3 下, 4 両端, 7 均等
			TextBox b = si.Box;
			int h = ( b.alcH == 2 || b.alcH == 7 ) ? 1 : ( b.alcH == 3 ) ? 2 : 0;
			int v = ( b.alcV == 2 || b.alcV == 7 ) ? 1 : ( b.alcV == 3 ) ? 2 : 0;
			// rot 2 turns 90, 3 turns -90, and 1 stacks the characters.
			int angle = ( b.rot == 2 ) ? 90 : ( b.rot == 3 ) ? -90 : 0;
			if( b.rot == 1 )
			{
				foreach( TextRun run in runs )
				{
					run.Text = string.Join( "\n", Array.ConvertAll( run.Text.ToCharArray(), delegate( char c ) { return c.ToString(); } ) );
				}
			}
			// TextMargin is left, top, right, bottom.
			Rectangle inner = Rectangle.FromLTRB( box.Left + si.TextMargin.X, box.Top + si.TextMargin.Y, box.Right - si.TextMargin.Width, box.Bottom - si.TextMargin.Height );
			object state = g.Save();
			g.SetClip( box );
			// Subtracting the shape's angle turns the text clockwise with the shape. Stacked text
			// never wraps.
			DrawBlock( g, runs, inner, h, v, b.SpaceFlg && b.rot != 1, angle - si.m_nAngle );
			g.Restore( state );
		}

		#endregion

		#region 文字の配置

		/// <summary>
		/// 文字の一続きを rc (X, Y, Width, Height) に並べて描きます。h: 0 左, 1 中央, 2 右; v: 0 上, 1 中央, 2 下;
		/// wrap なら幅で折り返します。angle (反時計回りの度) が 0 でなければ、rc の中心で回した向きに並べます。
		/// </summary>
		private void DrawBlock( XlsGraphics g, List<TextRun> runs, Rectangle rc, int h, int v, bool wrap, int angle )
		{
			object state = null;
			// A whole turn such as 360 counts as no rotation.
			if( angle % 360 != 0 )
			{
				state = g.Save();
				g.Graphics.TranslateTransform( ( rc.X + rc.Width / 2f ) / XlsGraphics.UNIT, ( rc.Y + rc.Height / 2f ) / XlsGraphics.UNIT );
				g.Graphics.RotateTransform( -angle );
				// Between 45 and 135 degrees width and height swap: -90 gives a 90 and a swap.
				int a = Math.Abs( angle % 180 );
				Size size = ( a > 45 && a < 135 ) ? new Size( rc.Height, rc.Width ) : rc.Size;
				rc = new Rectangle( -size.Width / 2, -size.Height / 2, size.Width, size.Height );
			}
			List<Line> lines = Layout( g, runs, rc.Width, wrap );
			int total = 0;
			foreach( Line line in lines )
			{
				total += line.Height;
			}
			// Text taller than rc gets a negative offset and spills out on both sides when
			// centred.
			int y = rc.Y + ( ( v == 1 ) ? ( rc.Height - total ) / 2 : ( v == 2 ) ? rc.Height - total : 0 );
			foreach( Line line in lines )
			{
				int x = rc.X + ( ( h == 1 ) ? ( rc.Width - line.Width ) / 2 : ( h == 2 ) ? rc.Width - line.Width : 0 );
				foreach( Piece p in line.Pieces )
				{
					// 行の下端にそろえる
					int ph = LineHeight( g, p.Run.Font );
					// angle 0 because any rotation is already applied above. NoClip keeps glyphs
					// that overhang the measured width.
					g.DrawString( p.Text, p.Run.Font, p.Run.Color, new Rectangle( x, y + line.Height - ph, p.Width, ph ), s_NoClip, 0 );
					x += p.Width;
				}
				y += line.Height;
			}
			if( state != null )
			{
				g.Restore( state );
			}
		}

		/// <summary>
		/// 文字の一続きを行に分けます (改行で、wrap なら幅 width でも; 折り返しはできれば空白の後で)。
		/// </summary>
		private List<Line> Layout( XlsGraphics g, List<TextRun> runs, int width, bool wrap )
		{
			List<Line> lines = new List<Line>();
			Line line = new Line();
			// There is always at least one line, even for empty runs.
			lines.Add( line );
			foreach( TextRun run in runs )
			{
				int lh = LineHeight( g, run.Font );
				line.Height = Math.Max( line.Height, lh );
				StringBuilder sb = new StringBuilder();
				int w = 0;
				foreach( char c in run.Text )
				{
					// \r is dropped; after \n the new line starts at the current font's height.
					if( c == '\r' )
					{
						continue;
					}
					if( c == '\n' )
					{
						AddPiece( line, run, sb, w );
						line = new Line();
						line.Height = lh;
						lines.Add( line );
						w = 0;
						continue;
					}
					int cw = CharWidth( g, run.Font, c );
					// A line breaks only when it already holds something, so one character wider
					// than width stays on its line.
					if( wrap && line.Width + w + cw > width && line.Width + w > 0 )
					{
						string rest = "";
						int sp = sb.ToString().LastIndexOf( ' ' );
						// The break goes after the last space in this run's buffer; a trailing
						// space moves nothing, and earlier pieces are not searched.
						if( sp >= 0 && sp < sb.Length - 1 )
						{
							rest = sb.ToString( sp + 1, sb.Length - sp - 1 );
							sb.Length = sp + 1;
						}
						// Remeasured because summed character widths can differ from the width of
						// the string.
						AddPiece( line, run, sb, TextWidth( g, run.Font, sb.ToString() ) );
						line = new Line();
						line.Height = lh;
						lines.Add( line );
						sb.Append( rest );
						w = TextWidth( g, run.Font, rest );
					}
					sb.Append( c );
					w += cw;
				}
				AddPiece( line, run, sb, w );
			}
			return lines;
		}

		/// <summary>
		/// sb の文字を行の一片にして sb を空にします。
		/// </summary>
		private static void AddPiece( Line line, TextRun run, StringBuilder sb, int width )
		{
			if( sb.Length == 0 )
			{
				return;
			}
			Piece p = new Piece();
			p.Run = run;
			p.Text = sb.ToString();
			p.Width = width;
			line.Pieces.Add( p );
			line.Width += width;
			sb.Length = 0;
		}

		private static int TextWidth( XlsGraphics g, Font font, string text )
		{
			return ( text.Length == 0 ) ? 0 : g.MeasureString( text, font ).Width;
		}

		/// <summary>
		/// 行の高さ (フォントごとに覚えておく)
		/// </summary>
		private int LineHeight( XlsGraphics g, Font font )
		{
			int h;
			if( !m_LineHeight.TryGetValue( font, out h ) )
			{
				// The height of "A" stands for every line in this font.
				h = g.MeasureString( "A", font ).Height;
				m_LineHeight[font] = h;
			}
			return h;
		}

		/// <summary>
		/// 1 文字の幅 (フォントごとに覚えておく)
		/// </summary>
		private int CharWidth( XlsGraphics g, Font font, char c )
		{
			Dictionary<char, int> widths;
			// Keyed by the Font instance; MakeFont returns its cached Font, so the same name, size
			// and style share one table.
			if( !m_CharWidth.TryGetValue( font, out widths ) )
			{
				widths = new Dictionary<char, int>();
				m_CharWidth[font] = widths;
			}
			int w;
			if( !widths.TryGetValue( c, out w ) )
			{
				w = TextWidth( g, font, c.ToString() );
				widths[c] = w;
			}
			return w;
		}

		#endregion

		#region 表と単位

		/// <summary>
		/// XF 番号 xf の属性 (ないときは null)
		/// </summary>
		private CellAttr? Attr( int xf )
		{
			return ( xf >= 0 && xf < m_alAttr.Count && m_alAttr[xf] != null ) ? (CellAttr)m_alAttr[xf] : (CellAttr?)null;
		}

		/// <summary>
		/// セル x, y の属性 (値のないセルは列の属性)
		/// </summary>
		private CellAttr? AttrAt( ViewSheet s, int x, int y )
		{
			CellData cell;
			// A cell without a value takes its column's XF; past the columns, -1 gives null.
			return Attr( s.Cells.TryGetValue( Key( x, y ), out cell ) ? cell.Xf : ( x < s.ColXf.Length ) ? s.ColXf[x] : -1 );
		}

		/// <summary>
		/// フォント番号 no のフォント (ないときはフォント 0, それもなければ既定のフォント)
		/// </summary>
		private FontInfo FontAt( int no )
		{
			FontInfo fi = ( no >= 0 && no < m_alFont.Count ) ? (FontInfo)m_alFont[no] : null;
			// Recurses at most once, to font 0; without font 0 the built-in default is used.
			if( fi == null && no != 0 )
			{
				return FontAt( 0 );
			}
			if( fi == null )
			{
				fi = new FontInfo();
				fi.Name = "ＭＳ Ｐゴシック";
				fi.Point = 11;
				fi.Color = 64;
			}
			return fi;
		}

		/// <summary>
		/// フォントを作ります (作ったものは覚えておく)。style: 1 太字, 2 斜体, 4 取り消し線; uline が 0 でなければ下線。
		/// </summary>
		private Font MakeFont( string name, double point, int style, int uline )
		{
			FontStyle fs = ( ( style & 1 ) != 0 ? FontStyle.Bold : 0 ) | ( ( style & 2 ) != 0 ? FontStyle.Italic : 0 )
				| ( ( style & 4 ) != 0 ? FontStyle.Strikeout : 0 ) | ( uline != 0 ? FontStyle.Underline : 0 );
			float size = (float)Math.Max( point, 1 );
			// The invariant culture keeps the key the same whatever the decimal separator. Any
			// nonzero uline gives a single underline.
			string key = name + "|" + size.ToString( System.Globalization.CultureInfo.InvariantCulture ) + "|" + (int)fs;
			Font font;
			if( !m_Fonts.TryGetValue( key, out font ) )
			{
				try
				{
					font = new Font( string.IsNullOrEmpty( name ) ? "ＭＳ Ｐゴシック" : name, size, fs, GraphicsUnit.Point );
				}
				catch( ArgumentException )
				{
					// その書体にないスタイル
					font = new Font( FontFamily.GenericSansSerif, size, fs, GraphicsUnit.Point );
				}
				m_Fonts[key] = font;
			}
			return font;
		}

		/// <summary>
		/// パレット番号の色 (0〜7 は基本の色, 8〜63 はブックのパレット; 64 以上は auto)
		/// </summary>
		private Color PaletteColor( int index, Color auto )
		{
			if( index >= 0 && index < 8 )
			{
				return s_BasicColors[index];
			}
			if( index >= 8 && index < 64 && m_Palette != null )
			{
				// Palette numbers start at 8, so number 8 reads entry 0.
				return RgbColor( (int)m_Palette[index - 8] );
			}
			return auto;
		}

		/// <summary>
		/// COLORREF (0x00BBGGRR) の色
		/// </summary>
		private static Color RgbColor( int rgb )
		{
			// 0x0000FF gives red.
			return Color.FromArgb( rgb & 0xFF, ( rgb >> 8 ) & 0xFF, ( rgb >> 16 ) & 0xFF );
		}

		/// <summary>
		/// mm → 1/100 ポイント
		/// </summary>
		private static int Mm( double mm )
		{
			// 72 pt per 25.4 mm: 10 mm gives 2835.
			return (int)Math.Round( mm * 72 / 25.4 * XlsGraphics.UNIT );
		}

		/// <summary>
		/// EMU → 1/100 ポイント
		/// </summary>
		private static int Emu( int emu )
		{
			// 12700 EMU per point: 6350 gives 50.
			return (int)Math.Round( emu * (double)XlsGraphics.UNIT / 12700 );
		}

		/// <summary>
		/// アンカー (列 + 1/1024, 行 + 1/256) のシート上の点
		/// </summary>
		private static Point AnchorPoint( ViewSheet s, int col, int colOff, int row, int rowOff )
		{
			col = Math.Min( col, s.m_alWidth.Length - 1 );
			row = Math.Min( row, s.m_alHeight.Length - 1 );
			// Offsets are capped at one full cell: width 4800 with offset 512 adds 2400. long
			// keeps the product from overflowing.
			return new Point( s.ColX[col] + (int)( (long)s.m_alWidth[col] * Math.Min( colOff, 1024 ) / 1024 ),
				s.RowY[row] + (int)( (long)s.m_alHeight[row] * Math.Min( rowOff, 256 ) / 256 ) );
		}

		/// <summary>
		/// セルの表のキー
		/// </summary>
		private static long Key( int x, int y )
		{
			// x must stay below 16384, or keys collide: (2, 3) gives 49154.
			return (long)y * 16384 + x;
		}

		#endregion
	}
}
