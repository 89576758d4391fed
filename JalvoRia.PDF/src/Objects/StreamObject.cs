/*
 * Stream objects hold their bytes in a MemoryStream until GetStream reads them, and CloseStream
 * releases that buffer. ContentObject appends operator text as single bytes, and
 * BinaryStreamObject is built from an RGB byte array.
 */
using System;
using System.IO;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// ストリームを持つオブジェクト。m_MemoryStream のバイト列を Writer が圧縮して書きます。
	/// </summary>
	public class StreamObject : PDFObject
	{
		public enum enum_FilterType
		{
			None,
			Flate
		}

		protected MemoryStream m_MemoryStream;

		protected enum_FilterType m_FilterType = enum_FilterType.Flate;

		protected StreamObject()
		{
			this.Dictionary = new DictionaryObject();
			m_MemoryStream = new MemoryStream();
		}

		public virtual byte[] GetStream()
		{
			if (m_MemoryStream == null)
				return null;
			// ToArray copies every byte written, whatever the stream position.
			return m_MemoryStream.ToArray();
		}

		public int GetStreamLength()
		{
			return m_MemoryStream == null ? 0 : (int)m_MemoryStream.Length;
		}

		public void CloseStream()
		{
			if (m_MemoryStream != null)
				m_MemoryStream.Close();
			// After this, GetStream returns null and GetStreamLength returns 0. Append must not
			// follow, because it writes to this field.
			m_MemoryStream = null;
		}
	}

	/// <summary>
	/// パレット付き画像の色空間 [/Indexed /DeviceRGB hival (RGB...)]。m_Value に RGB の並びを持ちます。
	/// </summary>
	public class BinaryStreamObject : StreamObject
	{
		public BinaryStreamObject()
		{
		}

		internal BinaryStreamObject(byte[] rgb)
		{
			m_Value = rgb;
		}

		public override string ToString()
		{
			return base.ToString() + "(BinaryStream)";
		}
	}

	/// <summary>
	/// ページの内容ストリーム。PDF の演算子を書きためます。
	/// </summary>
	public class ContentObject : StreamObject
	{
		/// <summary>
		/// Code page 28591 is ISO-8859-1, where each character from U+0000 to U+00FF becomes one
		/// byte of the same value.
		/// </summary>
		private static readonly System.Text.Encoding s_Latin1 = System.Text.Encoding.GetEncoding(28591);

		protected ContentObject()
		{
		}

		public override string ToString()
		{
			return base.ToString() + "(Content)";
		}

		/// <summary>
		/// 演算子を書き足します。0x20-0xFF の文字は 1 バイトで書きます。
		/// </summary>
		public void Append(string text)
		{
			byte[] bytes = s_Latin1.GetBytes(text);
			m_MemoryStream.Write(bytes, 0, bytes.Length);
		}
	}
}
