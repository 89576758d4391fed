namespace JalvoRia.PDF.Drawing.EMF
{
	/// <summary>
	/// Document の概要の説明だ。
	/// </summary>
	interface IDocument
	{
		Records.Record GetObject(int id);

	}
}
