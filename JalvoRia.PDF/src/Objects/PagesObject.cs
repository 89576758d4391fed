/*
 * Builds the root of the page tree: a /Pages dictionary whose Kids array holds references to its
 * pages and whose Count entry is updated as pages are added. Its default MediaBox of 595 by 842
 * with zero rotation is what pages without their own MediaBox report as their size. CreatePage is
 * the way pages come into being: it links the page to this node, gives it a fresh resources object
 * from the shared resource manager, and registers it both in the document's object collection and
 * in Kids.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// PagesObject の概要の説明だ。
	/// </summary>
	public class PagesObject : PDFObject
	{
		protected PDFObjectCollection m_Objects;

		protected ArrayObject m_Pages = null;

		protected ResourceManager m_ResourceManager = null;

		internal PagesObject(ResourceManager resources,PDFObjectCollection objs)
		{
			m_ResourceManager = resources;
			m_Objects = objs;
			m_Pages= new ArrayObject();
			this.Dictionary = new DictionaryObject();
			this.Dictionary["Type"] = "/Pages";
			this.Dictionary["Count"] = 0;
			this.Dictionary["Kids"] = m_Pages;

			this.Dictionary["MediaBox"] = new ArrayObject(0f, 0f, 595f, 842f);
			this.Dictionary["Rotate"] = 0;

		}

		public override string ToString(){
			return base.ToString() + "(Pages)";
		}

		public SizeF PaperSize
		{
			get {
				ArrayObject mediaBox = (ArrayObject)this.Dictionary["MediaBox"];
				return new SizeF((float)mediaBox.Values[2],(float)mediaBox.Values[3]);
			}
			set {
				ArrayObject mediaBox = (ArrayObject)this.Dictionary["MediaBox"];
				mediaBox.Values[2] = value.Width;
				mediaBox.Values[3] = value.Height;
			}
		}

		/// <summary>
		/// Counts the Kids list directly rather than reading the Count entry.
		/// </summary>
		public int Count
		{
			get {
				return m_Pages.Values.Count;
			}
		}

		public PageObject this[int idx]
		{
			get {
				// Kids holds references, so the page is unwrapped; an index outside 0..Count-1
				// throws from the underlying list.
				return (PageObject)((ReferenceObject)m_Pages.Values[idx]).Object;
			}
		}


		public PageObject CreatePage()
		{
			PageObject page = new PageObject(m_Objects);
			page.Parent = this;
			page.Resource = m_ResourceManager.CreateResourcesObject();
			this.Add(page);
			return page;
		}


		protected void Add(PageObject page)
		{
			m_Objects.Add( page );
			m_Pages.Values.Add( new ReferenceObject( page ) );
			// Count is rewritten after each add so the written dictionary matches the Kids length,
			// e.g. 3 after the third page.
			this.Dictionary["Count"] = m_Pages.Values.Count;
		}
	}


}
