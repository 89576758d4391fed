using System;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	/// <summary>
	/// 作成した GDI オブジェクトのハンドルを持つフィールドに付けます。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	internal class ObjectIDAttribute : Attribute
	{
	}
}
