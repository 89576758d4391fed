/*
 * Builds an empty PDF object tree and writes it out. The constructor creates the shared object
 * collection, a resource manager over it and the page tree. It then adds root, pages, encrypt and
 * info in that order, so they take numbers 1 to 4. Save makes the encryption key before handing
 * the whole document to the writer, and Dispose releases the resource manager.
 */
using System;
using System.IO;

using JalvoRia.PDF.Objects;

namespace JalvoRia.PDF
{
	/// <summary>
	/// PDF ドキュメント。オブジェクトの木を作って持ちます。
	/// Root が 1、Pages が 2、Encrypt が 3、Info が 4 番です(Writer は 3 番を暗号化辞書とみなします)。
	/// </summary>
	public class Document : IDisposable
	{
		private PDFObjectCollection m_Objects;

		private ResourceManager m_ResourceManager;

		private PagesObject m_Pages;

		private InfoObject m_Info;

		private EncryptObject m_Encrypt;

		public Document()
		{
			m_Objects = new PDFObjectCollection();
			m_ResourceManager = new ResourceManager(m_Objects);
			m_Pages = new PagesObject(m_ResourceManager, m_Objects);
			m_Info = new InfoObject();
			m_Encrypt = new EncryptObject();
			m_Encrypt.Dictionary = new PDFObject.DictionaryObject();
			m_Objects.Add(new RootObject(m_Pages));
			m_Objects.Add(m_Pages);
			// Adding these in another order would shift the object numbers that the writer relies
			// on.
			m_Objects.Add(m_Encrypt);
			m_Objects.Add(m_Info);
		}

		public PDFObjectCollection Objects
		{
			get { return m_Objects; }
		}

		public PagesObject Pages
		{
			get { return m_Pages; }
		}

		public InfoObject Info
		{
			get { return m_Info; }
		}

		public EncryptObject Encrypt
		{
			get { return m_Encrypt; }
		}

		public ResourceManager ResourceManager
		{
			get { return m_ResourceManager; }
		}

		/// <summary>
		/// PDF のバージョン(1.4 など)
		/// </summary>
		public float Version
		{
			get { return m_Objects.Version; }
			set { m_Objects.Version = value; }
		}

		/// <summary>
		/// ストリームに PDF を書き出して閉じます。
		/// </summary>
		public void Save(Stream strm)
		{
			// The key is made on every save, before anything is written.
			m_Encrypt.MakeKey();
			Writer.Write(this, strm);
		}

		public void Dispose()
		{
			m_ResourceManager.Dispose();
		}
	}
}
