namespace ExcelCreator
{
	/// <summary>
	/// 用紙の向き (エンジンの値: 1 縦, 2 横).
	/// </summary>
	public enum xlOrientation
	{
		/// <summary>
		/// 縦
		/// </summary>
		orPortrait = 1,
		/// <summary>
		/// 横
		/// </summary>
		orLandscape = 2,
	}

	/// <summary>
	/// 印刷時のページ中央 (エンジンのビット: 1 水平, 2 垂直).
	/// </summary>
	[System.Flags]
	public enum xlPageCenter
	{
		/// <summary>
		/// 中央に置かない
		/// </summary>
		pcNone = 0,
		/// <summary>
		/// 水平方向の中央
		/// </summary>
		pcHorizontal = 1,
		/// <summary>
		/// 垂直方向の中央
		/// </summary>
		pcVertical = 2,
		/// <summary>
		/// 水平・垂直の両方
		/// </summary>
		pcBoth = 3,
	}

	/// <summary>
	/// ページの順序.
	/// </summary>
	public enum xlPageOrder
	{
		/// <summary>
		/// 上から下 (下へ進んでから右へ)
		/// </summary>
		poDownThenOver = 0,
		/// <summary>
		/// 左から右 (右へ進んでから下へ)
		/// </summary>
		poOverThenDown = 1,
	}

	/// <summary>
	/// Progress イベントの種類.
	/// </summary>
	public enum xlProgressType
	{
		/// <summary>
		/// シートの読み込み (Count = シート番号, Total = シート数)
		/// </summary>
		prgSheet = 0,
		/// <summary>
		/// PDF ページの出力 (Count = ページ番号, Total = ページ数)
		/// </summary>
		prgPage = 1,
	}

	/// <summary>
	/// PDF に書く画像の圧縮形式.
	/// </summary>
	public enum xlImageType
	{
		/// <summary>
		/// Flate (可逆圧縮)
		/// </summary>
		itFlate = 0,
		/// <summary>
		/// JPEG (PDF.Quality の品質)
		/// </summary>
		itJpeg = 1,
	}

	/// <summary>
	/// PDF の暗号化 (JalvoRia.PDF.Objects.EncryptObject.EncryptionType と同じ値).
	/// </summary>
	public enum xlPDFEncryptionType
	{
		/// <summary>
		/// 暗号化しない
		/// </summary>
		NoPassword = 0,
		/// <summary>
		/// RC4 40bit (Acrobat 3)
		/// </summary>
		Acrobat3_RC4_40 = 1,
		/// <summary>
		/// RC4 128bit (Acrobat 5)
		/// </summary>
		Acrobat5_RC4_128 = 2,
		/// <summary>
		/// RC4 128bit (Acrobat 6)
		/// </summary>
		Acrobat6_RC4_128 = 3,
	}

	/// <summary>
	/// PDF の許可 (JalvoRia.PDF.Objects.EncryptObject.Permit と同じビット).
	/// </summary>
	[System.Flags]
	public enum xlPDFPermit : uint
	{
		/// <summary>
		/// 許可なし
		/// </summary>
		None = 0,
		/// <summary>
		/// 印刷
		/// </summary>
		Print = 0x4,
		/// <summary>
		/// 変更
		/// </summary>
		Change = 0x8,
		/// <summary>
		/// コピー
		/// </summary>
		Copy = 0x10,
		/// <summary>
		/// 注釈
		/// </summary>
		Comment = 0x20,
		/// <summary>
		/// フォームへの入力
		/// </summary>
		FormField = 0x100,
		/// <summary>
		/// アクセシビリティのための内容抽出
		/// </summary>
		ContentAccess = 0x200,
		/// <summary>
		/// 文書の組み立て
		/// </summary>
		DocumentAssembly = 0x400,
		/// <summary>
		/// 高品質印刷
		/// </summary>
		PrintHigh = 0x800,
	}

	/// <summary>
	/// 長さの単位 (XlsCell の列幅・行高など).
	/// </summary>
	public enum ScaleMode
	{
		/// <summary>
		/// ミリメートル (既定)
		/// </summary>
		Millimeter = 0,
		/// <summary>
		/// センチメートル
		/// </summary>
		Centimeter = 1,
		/// <summary>
		/// インチ
		/// </summary>
		Inch = 2,
		/// <summary>
		/// ポイント (1/72 インチ)
		/// </summary>
		Point = 3,
	}

	/// <summary>
	/// PDF の描画方法.
	/// </summary>
	public enum LegacyDraw
	{
		/// <summary>
		/// 現在の描画
		/// </summary>
		None = 0,
		/// <summary>
		/// 旧来の描画
		/// </summary>
		Legacy = 1,
	}

	/// <summary>
	/// 図形の種類 (値は Office 図形の種類番号 MSOSPT).
	/// </summary>
	public enum xlShapeType
	{
		/// <summary>
		/// 四角形
		/// </summary>
		astQuadrangle = 1,
		/// <summary>
		/// 角丸四角形
		/// </summary>
		astCornerQuadrangle = 2,
		/// <summary>
		/// 楕円
		/// </summary>
		astEllipse = 3,
		/// <summary>
		/// ひし形
		/// </summary>
		astRhombic = 4,
		/// <summary>
		/// 二等辺三角形
		/// </summary>
		astIsoscelesTriangle = 5,
		/// <summary>
		/// 直角三角形
		/// </summary>
		astRightTriangle = 6,
		/// <summary>
		/// 平行四辺形
		/// </summary>
		astParallelogram = 7,
		/// <summary>
		/// 台形
		/// </summary>
		astTrapezoid = 8,
		/// <summary>
		/// 六角形
		/// </summary>
		astHexagon = 9,
		/// <summary>
		/// 八角形
		/// </summary>
		astOctagon = 10,
		/// <summary>
		/// 十字形
		/// </summary>
		astCrissCross = 11,
		/// <summary>
		/// 直方体
		/// </summary>
		astRectangular = 16,
		/// <summary>
		/// 直線
		/// </summary>
		astLine = 20,
		/// <summary>
		/// ブローチ
		/// </summary>
		astBroach = 21,
		/// <summary>
		/// 円柱
		/// </summary>
		astCylinder = 22,
		/// <summary>
		/// 五角形
		/// </summary>
		astPentagonal = 56,
		/// <summary>
		/// メモ
		/// </summary>
		astMemo = 65,
		/// <summary>
		/// 四角形 (塗りなし; 画像の枠)
		/// </summary>
		astRectangle = 75,
		/// <summary>
		/// 額縁
		/// </summary>
		astPictureFrame = 84,
		/// <summary>
		/// 左大かっこ
		/// </summary>
		astLeftBrackets = 85,
		/// <summary>
		/// 右大かっこ
		/// </summary>
		astRightBrackets = 86,
		/// <summary>
		/// 角丸の四角形 (四角形として描く)
		/// </summary>
		astRectangleRound = 176,
		/// <summary>
		/// 大かっこ
		/// </summary>
		astBrackets = 185,
		/// <summary>
		/// 中かっこ
		/// </summary>
		astCurlyBrace = 186,
	}

	/// <summary>
	/// 矢印の形 (線のスタイルの下位 4 ビット; 0 は矢印なし).
	/// </summary>
	public enum xlArrowType
	{
		/// <summary>
		/// 三角矢印
		/// </summary>
		aatTriangle = 1,
		/// <summary>
		/// 鋭角矢印
		/// </summary>
		aatEdge = 2,
		/// <summary>
		/// ひし形矢印
		/// </summary>
		aatRhombic = 3,
		/// <summary>
		/// 円形矢印
		/// </summary>
		aatCircle = 4,
		/// <summary>
		/// 開いた矢印
		/// </summary>
		aatLine = 5,
	}

	/// <summary>
	/// 矢印の大きさ (長さ 0xC0, 幅 0x30 のビット; 0 は小).
	/// </summary>
	public enum xlArrowSize
	{
		/// <summary>
		/// 幅: 中
		/// </summary>
		aasHalf = 0x10,
		/// <summary>
		/// 幅: 大
		/// </summary>
		aasBig = 0x20,
		/// <summary>
		/// 長さ: 中
		/// </summary>
		aasMedium = 0x40,
		/// <summary>
		/// 長さ: 大
		/// </summary>
		aasLong = 0x80,
	}

	/// <summary>
	/// グラデーションの種類 (スタイル agtBIAS のビット | バリエーション agbBIAS のビット).
	/// </summary>
	public enum xlGradationType
	{
		/// <summary>
		/// 横
		/// </summary>
		agtHorz = 1,
		/// <summary>
		/// 縦
		/// </summary>
		agtVert = 2,
		/// <summary>
		/// 斜め上
		/// </summary>
		agtRightUp = 3,
		/// <summary>
		/// 斜め下
		/// </summary>
		agtRightDown = 4,
		/// <summary>
		/// 角から
		/// </summary>
		agtCorner = 5,
		/// <summary>
		/// 中央から
		/// </summary>
		agtCenter = 6,
		/// <summary>
		/// スタイルのマスク
		/// </summary>
		agtBIAS = 0x0F,
		/// <summary>
		/// バリエーション 1
		/// </summary>
		agbVariation1 = 0x10,
		/// <summary>
		/// バリエーション 2
		/// </summary>
		agbVariation2 = 0x20,
		/// <summary>
		/// バリエーション 3
		/// </summary>
		agbVariation3 = 0x30,
		/// <summary>
		/// バリエーション 4
		/// </summary>
		agbVariation4 = 0x40,
		/// <summary>
		/// バリエーションのマスク
		/// </summary>
		agbBIAS = 0xF0,
	}
}
