namespace JalvoRia.PDF.Drawing.EMF
{
	/// <summary>
	/// レコードから見た EMF のドキュメント。作られたオブジェクトの表と再生中の DC の状態を持ちます。
	/// </summary>
	interface IDocument
	{
		/// <summary>
		/// Returns the record that last created handle id during playback, or null.
		/// </summary>
		Records.Record GetObject(int id);

		/// <summary>オブジェクトを表から外します(EMR_DELETEOBJECT)。</summary>
		void DeleteObject(int id);

		/// <summary>再生中の DC の状態。</summary>
		DeviceContext DC { get; }

		/// <summary>DC の状態を積みます(EMR_SAVEDC)。</summary>
		void SaveDC(Graphics g);

		/// <summary>積んだ DC の状態に戻します(EMR_RESTOREDC)。</summary>
		void RestoreDC(Graphics g, int relative);
	}
}
