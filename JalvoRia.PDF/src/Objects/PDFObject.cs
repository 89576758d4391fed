/*
 * Models a PDF indirect object: a number, a value and an optional encryption object. The nested
 * classes stand for the value kinds of references, arrays, ordered dictionaries and strings.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using JalvoRia.PDF.Objects;

namespace JalvoRia.PDF
{
	/// <summary>
	/// PDF の間接オブジェクトです。番号と値(通常は DictionaryObject)を持ちます。
	/// </summary>
	public class PDFObject : ObjectBase, IDisposable
	{
		protected int m_Number;

		protected object m_Value;

		protected DictionaryObject m_Dictionary;

		protected EncryptObject m_Encrypt;

		public PDFObject()
		{
		}

		/// <summary>
		/// オブジェクト番号。コレクションが設定します。
		/// </summary>
		public int Number
		{
			get { return m_Number; }
			// Only code in this assembly can renumber an object.
			internal set { m_Number = value; }
		}

		/// <summary>
		/// 値。インラインで書くときもこれを使います。
		/// </summary>
		public object Value
		{
			get { return m_Value; }
		}

		public DictionaryObject Dictionary
		{
			get { return m_Dictionary; }
			// Setting the dictionary also sets Value. Value has no setter of its own, so this is
			// how it is set here.
			set
			{
				m_Dictionary = value;
				m_Value = value;
			}
		}

		public EncryptObject Encrypt
		{
			get { return m_Encrypt; }
			set { m_Encrypt = value; }
		}

		/// <summary>
		/// 書き出す前に呼ばれます。
		/// </summary>
		public virtual void Commit()
		{
		}

		public virtual void Dispose()
		{
		}

		public override string ToString()
		{
			return "PDFObject";
		}

		#region 値の型
		/// <summary>
		/// 間接参照 "n 0 R"
		/// </summary>
		public class ReferenceObject
		{
			private PDFObject m_Object;

			public ReferenceObject(PDFObject obj)
			{
				m_Object = obj;
			}

			public PDFObject Object
			{
				get { return m_Object; }
			}
		}

		/// <summary>
		/// 配列 "[ ... ]"
		/// </summary>
		public class ArrayObject
		{
			private ArrayList m_Values;

			public ArrayObject(params object[] values)
			{
				m_Values = new ArrayList(values);
			}

			public ArrayList Values
			{
				get { return m_Values; }
			}
		}

		/// <summary>
		/// 辞書 "&lt;&lt; /Key value &gt;&gt;"。追加した順に書き出します。
		/// </summary>
		public class DictionaryObject
		{
			/// <summary>
			/// OrderedDictionary keeps insertion order. Assigning an existing key replaces its
			/// value in place, and reading a missing key returns null.
			/// </summary>
			private OrderedDictionary m_Items = new OrderedDictionary();

			public DictionaryObject()
			{
			}

			public object this[string key]
			{
				get { return m_Items[key]; }
				set { m_Items[key] = value; }
			}

			public ICollection Keys
			{
				// A copy is returned, so callers may remove keys while iterating it.
				get { return new ArrayList(m_Items.Keys); }
			}

			public void Remove(string key)
			{
				m_Items.Remove(key);
			}

			public void Clear()
			{
				m_Items.Clear();
			}

			public bool ContainsKey(string key)
			{
				return m_Items.Contains(key);
			}
		}

		/// <summary>
		/// 文字列
		/// </summary>
		public class StringObject
		{
			private string m_Value;

			public StringObject(string value)
			{
				m_Value = value;
			}

			public string Value
			{
				get { return m_Value; }
			}
		}
		#endregion
	}
}
