/*
 * Keeps PDF objects in Add order, numbers each from 1 by its position, and carries the PDF
 * version.
 */
using System;
using System.Collections;

namespace JalvoRia.PDF
{
	/// <summary>
	/// PDFObject の順序付きコレクション。Add した順に 1 から番号を振ります。
	/// </summary>
	public class PDFObjectCollection : IEnumerable
	{
		private ArrayList m_List = new ArrayList();

		private float m_Version = 1.4f;

		public PDFObjectCollection()
		{
		}

		/// <summary>
		/// PDF のバージョン
		/// </summary>
		public float Version
		{
			get { return m_Version; }
			set { m_Version = value; }
		}

		public float VersionNumber
		{
			get { return m_Version; }
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public void Add(PDFObject obj)
		{
			// A repeated Add is ignored, so an object keeps its first number.
			if (m_List.Contains(obj))
				return;
			m_List.Add(obj);
			// The number equals the new count, so the third object added gets 3.
			obj.Number = m_List.Count;
		}

		public PDFObject FindObject(Type type)
		{
			foreach (PDFObject obj in m_List)
			{
				if (type.IsInstanceOfType(obj))
					return obj;
			}
			return null;
		}

		/// <summary>
		/// 列挙中に追加されたオブジェクトも列挙します。
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Count is read on every step, so objects added during the loop are also visited.
			for (int i = 0; i < m_List.Count; i++)
				yield return m_List[i];
		}
	}
}
