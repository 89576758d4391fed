/*
 * Builds one page's resources dictionary, recording which fonts, images and patterns the page
 * uses. The Font, XObject and Pattern sub-dictionaries are created on first need and filled with
 * references to objects obtained from the shared ResourceManager, so pages share one object per
 * resource while each page lists only what it uses.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// ResourcesObject の概要の説明だ。
	/// </summary>
	public class ResourcesObject : PDFObject
	{
		public ResourceManager ResourceManager;

		protected Hashtable m_UseFont = null;

		protected DictionaryObject m_FontDic = null;

		protected DictionaryObject m_ImageDic = null;

		protected DictionaryObject m_PatternDic = null;

		internal  ResourcesObject(ResourceManager resman)
		{
			m_UseFont = new Hashtable();
			this.ResourceManager = resman;
			this.Dictionary = new DictionaryObject();
			this.Dictionary["ProcSet"] = new ArrayObject("/PDF", "/Text", "/ImageC","/ImageB","/ImageI");
		}

		public override string ToString(){
			return base.ToString() + "(Resources)";
		}

		internal FontObject GetFontObject(System.Drawing.Font font)
		{
			// The name originally asked for is preferred over the substituted one; Bold and Italic
			// together add ",BoldItalic", and underline or strikeout add nothing.
			string name = font.OriginalFontName ?? font.Name;
			if((font.Style & (FontStyle.Bold|FontStyle.Italic)) == (FontStyle.Bold|FontStyle.Italic)){
				name += ",BoldItalic";
			}else if((font.Style & FontStyle.Bold) == FontStyle.Bold){
				name += ",Bold";
			}else if((font.Style & FontStyle.Italic) == FontStyle.Italic){
				name += ",Italic";
			}
			// Embedding is decided by the resolved name, while the cache key uses the name built
			// above.
			return this.ResourceManager.GetFontObject(name,this.ResourceManager.IsEmbed(font.Name));
		}

		internal void UseFontObject(FontObject font)
		{
			// Tracked by font number, so repeated use on this page does nothing; the first use
			// also pulls the font's pending objects into the document.
			if(!m_UseFont.Contains(font.Number)){
				this.ResourceManager.UseFontObject(font);
				m_UseFont.Add(font.Number,font);
				if(m_FontDic == null){
					m_FontDic = new DictionaryObject();
					this.Dictionary["Font"] = m_FontDic;
				}
				m_FontDic[font.Name] = new ReferenceObject(font);
			}
		}

		internal ImageObject UseImageObject(ImageBinary image)
		{
			if(m_ImageDic == null){
				m_ImageDic = new DictionaryObject();
				this.Dictionary["XObject"] =  m_ImageDic;
			}
			ImageObject iObj = ResourceManager.GetImageObject(image);
			// The entry is rewritten on every call, pointing again at the same shared image
			// object.
			m_ImageDic[iObj.Name] = new ReferenceObject(iObj);
			return iObj;
		}

		internal PatternObject UsePatternObject(TextureBrush brush,short dpi)
		{
			if(m_PatternDic == null){
				m_PatternDic = new DictionaryObject();
				this.Dictionary["Pattern"] = m_PatternDic;
			}
			PatternObject patObj = ResourceManager.GetPatternObject(brush, dpi);
			// Each pattern is listed once per page, keyed by its PTN name.
			if(!m_PatternDic.ContainsKey(patObj.Name)){
				m_PatternDic[patObj.Name] = new ReferenceObject(patObj);
			}
			return patObj;
		}


	}
}
