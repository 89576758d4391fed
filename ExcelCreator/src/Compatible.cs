using System.Windows.Forms;

namespace ExcelCreator
{
	/// <summary>
	/// 互換用のクラス
	/// </summary>
	internal class Compatible
	{
		/// <summary>
		/// 文字列が null または空かどうかを調べる
		/// </summary>
		internal static bool IsNullOrEmpty(string value)
		{
			// Same result as string.IsNullOrEmpty: true for null and for the empty string.
			if (value == null)
			{
				return true;
			}
			return value == "";
		}
	}
}
