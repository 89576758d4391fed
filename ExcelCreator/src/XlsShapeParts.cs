using System.Drawing;

namespace ExcelCreator
{
	/// <summary>
	/// 図形の線.
	/// </summary>
	internal class ShapeLine
	{
		public int			nStyle;						//線のスタイル (下位 4 ビット: 破線の種類, 0 は線なし)
		/// <summary>
		/// EMU, 12700 per point; Legacy drawing multiplies it by 100 over the page scale before
		/// drawing.
		/// </summary>
		public int			nWidth;						//線の太さ (EMU)
		public Color		clrForeColor;				//線の色
		public Color		clrBackColor;				//線の背景色 (パターン)
		public byte			bArrowStyleS;				//始点の矢印の形 (xlArrowType)
		public byte			bArrowStyleE;				//終点の矢印の形 (xlArrowType)
		public byte			bArrowSizeS;				//始点の矢印の大きさ (xlArrowSize)
		public byte			bArrowSizeE;				//終点の矢印の大きさ (xlArrowSize)
	}

	/// <summary>
	/// 図形の塗り.
	/// </summary>
	internal class ShapeFill
	{
		/// <summary>
		/// ReadShapes sets 0 for one colour and the pattern number otherwise.
		/// </summary>
		public int			nStyle;						//塗りのスタイル (0xff は塗りなし)
		public Color		clrForeColor;				//前景色
		public Color		clrBackColor;				//背景色
	}

	/// <summary>
	/// 図形のテキスト.
	/// </summary>
	internal class ShapeText
	{
		public int			nPos;						//テキストの位置 (-1 はなし)
	}

	/// <summary>
	/// 図形のオートフィルターのドロップダウン.
	/// </summary>
	internal class ShapeObject
	{
		public int			nPos;						//オブジェクトの位置 (-1 はなし)
	}
}
