/*
 * Represents one page dictionary of type /Page, holding a reference to the parent page tree, a
 * resources object, an optional content stream and an optional MediaBox. When the page has no
 * MediaBox, the paper size is read from the parent's. GetGraphics creates the page's drawing
 * surface as its content on the first call, adds it to the shared object collection so it is
 * written out, and returns that same object on later calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// PageObject の概要の説明だ。
	/// </summary>
	public class PageObject : PDFObject
	{
		protected PDFObjectCollection m_Objects;

		internal PageObject(PDFObjectCollection objs)
		{
			m_Objects = objs;
			this.Dictionary = new DictionaryObject();
			this.Dictionary["Type"] = "/Page";
		}

		public override string ToString(){
			return base.ToString() + "(Page)";
		}

		/// <summary>
		/// Only the dictionary is cleared; the shared object collection belongs to its creator and
		/// is left untouched.
		/// </summary>
		public override void Dispose()
		{
			if(this.Dictionary != null){
				this.Dictionary.Clear();
				this.Dictionary = null;
			}
		}

		public SizeF PaperSize
		{
			get {
				ArrayObject mediaBox = (ArrayObject)this.Dictionary["MediaBox"];
				if(mediaBox == null){
					mediaBox = (ArrayObject)this.Parent.Dictionary["MediaBox"];
				}
				// The box is stored as x0, y0, x1, y1 with a zero origin, so entries 2 and 3 serve
				// as width and height; the unboxing casts need float entries, which both MediaBox
				// creators use.
				return new SizeF((float)mediaBox.Values[2],(float)mediaBox.Values[3]);
			}
			set {
				ArrayObject mediaBox = (ArrayObject)this.Dictionary["MediaBox"];
				if(mediaBox == null){
					// MediaBox がないのでここで作る
					this.Dictionary["MediaBox"] = mediaBox = new ArrayObject(0f, 0f, 0f,0f);
				}
				mediaBox.Values[2] = value.Width;
				mediaBox.Values[3] = value.Height;
			}
		}

		public ContentObject Content
		{
			get {
				if(this.Dictionary["Contents"] == null){
					return null;
				}
				// The Contents entry holds a ReferenceObject, so the content is reached through
				// it.
				return (ContentObject)((ReferenceObject)this.Dictionary["Contents"]).Object;
			}
			set {
				this.Dictionary["Contents"] = new ReferenceObject(value);
			}
		}

		public ResourcesObject Resource
		{
			get {
				return (ResourcesObject)this.Dictionary["Resources"];
			}
			set {
				this.Dictionary["Resources"] = value;
			}
		}

		public PagesObject Parent
		{
			get{
				return (PagesObject)((ReferenceObject)this.Dictionary["Parent"]).Object;
			}
			set {
				this.Dictionary["Parent"] = new ReferenceObject(value);
			}
		}

		public JalvoRia.PDF.Drawing.Graphics GetGraphics()
		{
			return GetGraphics(null);
		}

		public JalvoRia.PDF.Drawing.Graphics GetGraphics(System.Drawing.Graphics g)
		{
			if(this.Content == null){
				this.Content = new JalvoRia.PDF.Drawing.Graphics(this,g);
				m_Objects.Add( this.Content);
			}
			// This cast holds when the content was created above; content assigned through the
			// setter as another ContentObject type would fail here.
			return (JalvoRia.PDF.Drawing.Graphics)this.Content;
		}

	}
}
