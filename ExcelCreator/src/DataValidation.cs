namespace ExcelCreator
{
	/// <summary>
	/// 入力規則の種類 (値は NPOI の ValidationType).
	/// </summary>
	public enum DataValidationType
	{
		/// <summary>
		/// すべての値
		/// </summary>
		Any = 0,
		/// <summary>
		/// 整数
		/// </summary>
		Integer = 1,
		/// <summary>
		/// 小数点数
		/// </summary>
		Decimal = 2,
		/// <summary>
		/// リスト
		/// </summary>
		List = 3,
		/// <summary>
		/// 日付
		/// </summary>
		Date = 4,
		/// <summary>
		/// 時刻
		/// </summary>
		Time = 5,
		/// <summary>
		/// 文字列 (長さ指定)
		/// </summary>
		TextLength = 6,
		/// <summary>
		/// ユーザー設定 (数式)
		/// </summary>
		Custom = 7,
	}

	/// <summary>
	/// 入力規則の比較演算子 (値は NPOI の OperatorType).
	/// </summary>
	public enum DataValidationOperator
	{
		/// <summary>
		/// 次の値の間
		/// </summary>
		Between = 0,
		/// <summary>
		/// 次の値の間以外
		/// </summary>
		NotBetween = 1,
		/// <summary>
		/// 次の値に等しい
		/// </summary>
		Equal = 2,
		/// <summary>
		/// 次の値に等しくない
		/// </summary>
		NotEqual = 3,
		/// <summary>
		/// 次の値より大きい
		/// </summary>
		GreaterThan = 4,
		/// <summary>
		/// 次の値より小さい
		/// </summary>
		LessThan = 5,
		/// <summary>
		/// 次の値以上
		/// </summary>
		GreaterThanOrEqual = 6,
		/// <summary>
		/// 次の値以下
		/// </summary>
		LessThanOrEqual = 7,
	}

	/// <summary>
	/// 入力規則 (GetDataValidation の結果).
	/// </summary>
	public class DataValidation
	{
		/// <summary>
		/// 種類
		/// </summary>
		public DataValidationType					type;
		/// <summary>
		/// 比較演算子
		/// </summary>
		public DataValidationOperator				_operator;
		/// <summary>
		/// 空白を無視する (1) / しない (0)
		/// </summary>
		public int									allowBlank;
		/// <summary>
		/// 入力時メッセージを表示する (1) / しない (0)
		/// </summary>
		public int									showInputMessage;
		/// <summary>
		/// エラーメッセージを表示する (1) / しない (0)
		/// </summary>
		public int									showErrorMessage;
		/// <summary>
		/// 最小値
		/// </summary>
		public double								min;
		/// <summary>
		/// 最大値
		/// </summary>
		public double								max;
		/// <summary>
		/// 入力時メッセージのタイトル
		/// </summary>
		public string								promptTitle;
		/// <summary>
		/// 入力時メッセージ
		/// </summary>
		public string								prompt;
		/// <summary>
		/// エラーメッセージのタイトル
		/// </summary>
		public string								errorTitle;
		/// <summary>
		/// エラーメッセージ
		/// </summary>
		public string								error;
		/// <summary>
		/// 対象のセル範囲
		/// </summary>
		public CellPositionCollection				cellPositions;
		/// <summary>
		/// 値 (リストは項目ごと, それ以外は 1 つ)
		/// </summary>
		public string[]								data;
	}
}
