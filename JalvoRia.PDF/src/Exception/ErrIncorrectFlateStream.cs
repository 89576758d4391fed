using System;

namespace JalvoRia.PDF.Exception
{
	/// <summary>
	/// Flate 圧縮が失敗しました。
	/// </summary>
	public class ErrIncorrectFlateStream : System.Exception
	{
		private int m_Error;

		/// <summary>
		/// The message carries the code, e.g. -3 gives "Flate error -3".
		/// </summary>
		public ErrIncorrectFlateStream(int err) : base("Flate error " + err)
		{
			m_Error = err;
		}

		/// <summary>
		/// zlib のエラーコード
		/// </summary>
		public int Error
		{
			get { return m_Error; }
		}
	}
}
