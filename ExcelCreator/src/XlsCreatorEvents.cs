using System;

namespace ExcelCreator
{
	/// <summary>
	/// Error イベントのハンドラ.
	/// </summary>
	public delegate void XlsCreatorEventHandler( object sender, XlsCreatorEventArgs e );

	/// <summary>
	/// Progress イベントのハンドラ.
	/// </summary>
	public delegate void XlsCreatorProgressHandler( object sender, XlsCreatorProgressArgs e );

	/// <summary>
	/// Error イベントのデータ.
	/// </summary>
	public class XlsCreatorEventArgs : EventArgs
	{
		/// <summary>
		/// エラー番号
		/// </summary>
		private xlErrorNo							m_nErrorNo;

		/// <summary>
		/// エラー番号を持つデータを作る.
		/// </summary>
		public XlsCreatorEventArgs( xlErrorNo nErrorNo )
		{
			m_nErrorNo = nErrorNo;
		}

		/// <summary>
		/// エラー番号.
		/// </summary>
		public xlErrorNo ErrorNo
		{
			get
			{
				return m_nErrorNo;
			}
		}
	}

	/// <summary>
	/// Progress イベントのデータ. Stop を true にすると処理を中止する.
	/// </summary>
	public class XlsCreatorProgressArgs : EventArgs
	{
		/// <summary>
		/// 種類
		/// </summary>
		private xlProgressType						m_nType;
		/// <summary>
		/// 現在の数
		/// </summary>
		private int									m_nCount;
		/// <summary>
		/// 全体の数
		/// </summary>
		private int									m_nTotal;
		/// <summary>
		/// 中止フラグ
		/// </summary>
		private bool								m_bStop;

		/// <summary>
		/// 進捗のデータを作る.
		/// </summary>
		public XlsCreatorProgressArgs( xlProgressType nType, int nCount, int nTotal, bool bStop )
		{
			// Values are stored as given. Nothing checks that Count lies in 0..Total or that Total
			// is nonzero, so a handler that computes a ratio must guard against Total = 0.
			m_nType = nType;
			m_nCount = nCount;
			m_nTotal = nTotal;
			m_bStop = bStop;
		}

		/// <summary>
		/// 種類.
		/// </summary>
		public xlProgressType Type
		{
			get
			{
				return m_nType;
			}
		}

		/// <summary>
		/// 現在の数.
		/// </summary>
		public int Count
		{
			get
			{
				return m_nCount;
			}
		}

		/// <summary>
		/// 全体の数.
		/// </summary>
		public int Total
		{
			get
			{
				return m_nTotal;
			}
		}

		/// <summary>
		/// true にすると処理を中止する.
		/// </summary>
		public bool Stop
		{
			get
			{
				return m_bStop;
			}
			// This is the only writable member. A value a handler sets stays on this instance, and
			// that is how a stop request reaches whoever raised the event.
			set
			{
				m_bStop = value;
			}
		}
	}
}
