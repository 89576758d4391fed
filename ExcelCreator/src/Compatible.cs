using System.Windows.Forms;

namespace ExcelCreator
{
	/// <summary>
	/// 兼容类
	/// </summary>
	internal class Compatible
	{
		/// <summary>
		/// 判断字符串是否为空
		/// </summary>
		internal static bool IsNullOrEmpty(string value)
		{
			if (value == null)
			{
				return true;
			}
			return value == "";
		}
	}
}
