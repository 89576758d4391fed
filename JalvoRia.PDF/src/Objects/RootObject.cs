/*
 * Forms the PDF document catalog: a /Catalog dictionary that refers to the page tree; the
 * parameterless constructor leaves the dictionary unset.
 */
using System;
using System.Drawing.Drawing2D;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// RootObject の概要の説明だ。
	/// </summary>
	public class RootObject : PDFObject
	{
		public RootObject()
		{
		}

		public RootObject(PagesObject pages)
		{
			this.Dictionary = new PDFObject.DictionaryObject();
			this.Dictionary["Type"] = "/Catalog";
			this.Dictionary["Pages"] = new PDFObject.ReferenceObject(pages);
		}

		public override string ToString(){
			return base.ToString() + "(Root)";
		}
		
	}
}
