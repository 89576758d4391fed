/*
 * Copies every non-private instance field of this object onto the field with the same name on
 * another object, found by reflection. The Writer's wrapper classes rely on this to take over a
 * source object's state before serializing it.
 */
using JalvoRia.PDF;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// PDF オブジェクトの基底クラスです。
	/// </summary>
	public class ObjectBase
	{
		#region CloneTo & Clone
		/// <summary>
		/// 同じフィールドをobjに コピー します。
		/// </summary>
		/// <param name="obj">コピー先のオブジェクト</param>
		public virtual void CloneTo(ObjectBase obj)
		{
			// 全範囲
			foreach (
				System.Reflection.FieldInfo thisField in 
				GetType().GetFields(
				System.Reflection.BindingFlags.Public | 
				System.Reflection.BindingFlags.NonPublic |
				System.Reflection.BindingFlags.Instance ) )
			{
				// Private を 除く
				if ( !thisField.IsPrivate )
				{
					// 同じ名前のフィールドを探す
					System.Reflection.FieldInfo destField = 
						obj.GetType().GetField( 
								thisField.Name , 
							System.Reflection.BindingFlags.Public | 
							System.Reflection.BindingFlags.NonPublic |
							System.Reflection.BindingFlags.Instance );

					// A field the target type lacks is skipped. A matching field gets the same
					// value assigned, so reference-type fields end up shared by both objects
					// rather than duplicated.
					if ( destField != null )
					{
						// データを取り出す
						object fieldValue = thisField.GetValue( this );

						// データを設定する
						destField.SetValue( obj , fieldValue );
					}
				}
			}
		}
		#endregion
	}
}
