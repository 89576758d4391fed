/*
 * Holds PDF document-information entries such as title, author and producer as string objects in
 * the dictionary, keyed by the entry name. Setting null removes an entry, and reading an entry
 * that is missing or not a string yields null. The creation date is stored as text in a
 * D:yyyyMMddHHmmss form and parsed back with the same pattern; the constructor sets it to the
 * current local time.
 */
using System;
using System.Drawing.Drawing2D;
using System.Text;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// InfoObject の概要の説明だ。
	/// </summary>
	public class InfoObject : PDFObject
	{
		internal InfoObject()
		{
			this.Dictionary = new PDFObject.DictionaryObject();
			this.CreationDate = DateTime.Now;
		}

		public override string ToString(){
			return base.ToString() + "(Info)";
		}

		#region プロパティ
		/// <summary>
		/// タイトル
		/// </summary>
		public string Title{
			get {
				return this.GetString("Title");
				}
			set {
				this.Set("Title",value);
			}
		}

		/// <summary>
		/// 作成者
		/// </summary>
		public string Author{
			get {
				return this.GetString("Author");
			}
			set {
				this.Set("Author",value);
			}
		}

		/// <summary>
		/// サブジェクト
		/// </summary>
		public string Subject{
			get {
				return this.GetString("Subject");
			}
			set {
				this.Set("Subject",value);
			}
		}

		/// <summary>
		/// 元の文書を作成したアプリケーション名
		/// </summary>
		public string Creator{
			get {
				return this.GetString("Creator");
			}
			set {
				this.Set("Creator",value);
			}
		}

		/// <summary>
		/// PDF に変換したプログラム名
		/// </summary>
		public string Producer{
			get {
				return this.GetString("Producer");
			}
			set {
				this.Set("Producer",value);
			}
		}

		public DateTime CreationDate{
			get {
				// Parses with the same pattern Set writes, so a stored value of "D:" followed by
				// fourteen digits round-trips; no time zone is stored or read.
				return DateTime.ParseExact(((StringObject)this.Get("CreationDate")).Value, "'D:'yyyyMMddHHmmss", null);
			}
			set {
				this.Set("CreationDate",value);
			}
		}
		#endregion


		#region 内部実装メソッド
		protected object Get(string item)
		{
				// If the dictionary gives null for the item, an empty string is returned instead,
				// which GetString then treats as not a string and turns into null.
				object obj = m_Dictionary[item];
				if(obj != null){
					return obj;
				}
				return "";
		}

		protected string GetString(string item)
		{
			object obj = this.Get(item);
			if(obj is StringObject == false){
				return null;
			}
			return ((StringObject)obj).Value;
		}

		protected void Set(string item, object val)
		{
			if(val==null){
				m_Dictionary.Remove(item);
			}else{
				// A DateTime is written with a literal "D:" and 24-hour digits, so 3:05:09 in the
				// afternoon ends in 150509; any other value is stored through its ToString.
				m_Dictionary[item] = new PDFObject.StringObject(val is DateTime ? ((DateTime)val).ToString("'D:'yyyyMMddHHmmss") : val.ToString());
			}
		}
		#endregion
	}

}
