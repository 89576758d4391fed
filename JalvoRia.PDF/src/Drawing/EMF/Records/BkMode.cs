namespace JalvoRia.PDF.Drawing.EMF.Records
{
	/// <summary>
	/// バックグラウンド モードを設定します
	/// </summary>
	public enum BkMode :int {
		/// <summary>
		/// Values follow the EMF background mode codes, so keep the numbers.
		/// </summary>
		TRANSPARENT		=    1,
		OPAQUE			=    2,
	}
}
