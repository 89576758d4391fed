/*
 * Acts as the document-wide cache of fonts, images and pattern brushes that every page's resources
 * draw from, adding the PDF objects it creates to the document's object collection. Fonts are
 * keyed by name plus embed flag, and each is kept in its own pending collection until
 * UseFontObject moves it into the document on first use. Images and patterns are found by a linear
 * search with their Equals overloads and created when nothing matches. SetFontFiles builds a table
 * from lower-cased "name:link" keys to font file paths, first from the caller's pairs and then
 * from EUDC registry entries. EmbedFonts controls which fonts are embedded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// ResourceManager の概要の説明だ。
	/// </summary>
	public class ResourceManager : IDisposable
	{

		private const String IMAGE_NAME_STR = "Img";

		/// <summary>
		/// Null means no font is embedded; an empty table means every font is embedded; otherwise
		/// only the listed names.
		/// </summary>
		protected System.Collections.Hashtable m_EmbedFonts = null;

		protected Hashtable m_Fonts = null;

		/// <summary>
		/// Fonts created but not yet used by any page, keyed like m_Fonts and holding each font's
		/// own object collection.
		/// </summary>
		protected Hashtable m_FontsUnuse = null;

		protected Hashtable m_Images = null;

		protected Hashtable m_PatternBrushes = null;

		protected PDFObjectCollection m_Objects = null;

		protected Hashtable m_FontFiles;

		internal ResourceManager(PDFObjectCollection objs)
		{
			m_Objects = objs;
			m_Fonts = new Hashtable();
			m_FontsUnuse = new Hashtable();
			m_Images = new Hashtable();
			m_PatternBrushes = new Hashtable();
			SetFontFiles(null);
		}

		public void Dispose()
		{
			// Only fonts are disposed here; images and patterns stay in the object collection.
			foreach( FontObject font in m_Fonts.Values){
				font.Dispose();
			}
		}

		internal bool IsEmbed(string fontName)
		{
			bool ret = (m_EmbedFonts != null);
			if(ret){
				// The "*" setting leaves the table empty, which this check reads as embed
				// everything.
				ret = (m_EmbedFonts.Count == 0)  || m_EmbedFonts.Contains(fontName);
			}
			return ret;
		}

		internal FontObject GetFontObject(string fontName, bool embed,FontObject parentFont)
		{
			// A true embed request is kept as given; only a false one is checked against the embed
			// list.
			if(!embed){
				embed = this.IsEmbed(fontName);
			}
			// The key joins name and flag, e.g. "Foo,Bold:True", so the same font can exist both
			// embedded and not.
			FontObject font =(FontObject)m_Fonts[fontName + ":" + embed];
			if(font == null){
				PDFObjectCollection objs = new PDFObjectCollection();
				objs.Version = m_Objects.Version;
				// Fonts are numbered from 1 by creation order, and each gets its own collection so
				// its objects are not written until a page uses it.
				font = new FontObject(m_Fonts.Count+1,fontName, objs,embed,parentFont, this.m_FontFiles);

				objs.Add(font);
				m_Fonts.Add(fontName + ":" + embed, font);
				m_FontsUnuse.Add(fontName + ":" + embed,objs);
			}
			return font;
		}

		internal FontObject GetFontObject(string fontName, bool embed)
		{
			return GetFontObject(fontName,embed, null);
		}

		public ImageObject GetImageObject(ImageBinary image)
		{
			return GetImageObject(image,false);
		}

		public ImageObject GetImageObject(ImageBinary image, bool disableTransParent)
		{
			System.Collections.IDictionaryEnumerator e = m_Images.GetEnumerator();
			while(e.MoveNext()){
				// Transparent images are never reused; only a matching non-transparent image is
				// returned.
				if((e.Value).Equals(image) && ((ImageObject)e.Value).TransparentImage ==false)
				{
					return (ImageObject)e.Value;
				}
			}
			return this.AddImageResource(image,disableTransParent, null);
		}

		/// <summary>
		/// Transparent イメージに重ねるオブジェクトを取得する
		/// </summary>
		public ImageObject AddImageResource(ImageBinary image, ImageObject transparentIObj)
		{
			return AddImageResource(image,false, transparentIObj);
		}
		internal ImageObject AddImageResource(ImageBinary image,bool disableTransParent, ImageObject transparentIObj)
		{
			ImageObject iObj = new ImageObject(image,m_Objects,disableTransParent,transparentIObj);
			m_Objects.Add(iObj);
			// The name is built from the object number after the object is added, e.g. number 12
			// gives Img12 and a Name entry of /Img12.
			iObj.Name = IMAGE_NAME_STR + iObj.Number;
			iObj.Dictionary["Name"] = "/" + iObj.Name;
			m_Images[iObj.Number] = iObj;
			return iObj;
		}

		internal PatternObject GetPatternObject(TextureBrush brush,short dpi)
		{
			System.Collections.IDictionaryEnumerator e = this.m_PatternBrushes.GetEnumerator();
			while(e.MoveNext()){
				if((e.Value).Equals(brush))
				{
					return (PatternObject)e.Value;
				}
			}
			return AddPatternBrush(brush, dpi);
		}

		internal PatternObject AddPatternBrush(TextureBrush brush,short dpi)
		{
			ImageBinary image_bin = new ImageBinary(brush.Image);
			// Goes through GetImageObject so a matching image already in the cache is shared
			// rather than added again.
			ImageObject image_obj = GetImageObject(image_bin);
			PatternObject pat_obj = new PatternObject(brush, image_obj, dpi);
			m_Objects.Add(pat_obj);
			// Patterns are named "PTN" plus their object number and keyed by that name.
			pat_obj.Name = "PTN" + pat_obj.Number;
			m_PatternBrushes[pat_obj.Name]= pat_obj;
			return pat_obj;
		}
		internal void UseFontObject(FontObject font)
		{
			// Moves a font's pending objects into the document once; removing the entry makes
			// later calls do nothing.
			PDFObjectCollection objs =(PDFObjectCollection)m_FontsUnuse[font.FontName + ":" + font.Embed];
			if(objs != null){
				foreach( PDFObject obj in objs){
					m_Objects.Add(obj);
				}
				m_FontsUnuse.Remove(font.FontName + ":" + font.Embed);
			}
		}
		internal void AddFontObject(PDFObjectCollection objs)
		{
			foreach( PDFObject obj in objs){
				m_Objects.Add(obj);
			}
		}


		internal ResourcesObject CreateResourcesObject()
		{
			return new ResourcesObject(this);
		}

		/// <summary>
		/// 外字設定
		/// </summary>
		public void SetFontFiles( String[][] gaiji)
		{
			// Any entry with a null or empty font name turns off the registry scan below.
			bool is_system_default_font = false;
			m_FontFiles = new Hashtable();
			Hashtable not_exists_hash = new Hashtable();
			String UN_NONE_FONT_NAME = "unNoneFontName";
			string dummy_font_name = "";
			if(gaiji != null){
				try{
					// Creating a Font with a name that is not installed falls back to a
					// substitute, so this captures the substitute's name for the check below.
					using(System.Drawing.Font font = new System.Drawing.Font(UN_NONE_FONT_NAME, 10)){
						dummy_font_name = font.Name;
					}
				}catch{
					dummy_font_name = "Microsoft Sans Serif";
				}
				foreach( string[] fontInfo in gaiji){
					if(fontInfo != null && fontInfo.Length >= 2){
						if(fontInfo[0] == null || fontInfo[0] == ""){
							is_system_default_font = true;
						}
						// The registry value name SystemDefaultEUDCFont is stored under
						// "SystemDefault" without resolving it as a font.
						if(string.Compare(fontInfo[0],"SystemDefaultEUDCFont", true) == 0){
							fontInfo[0] = "SystemDefault";
						}else{
							using(System.Drawing.Font ff = new System.Drawing.Font(fontInfo[0], 10)){
								// When the resolved name is the substitute but the requested one
								// was not, the font is not installed and the entry is skipped.
								if(string.Compare(fontInfo[0], dummy_font_name, true) != 0
									&&  ff.Name == dummy_font_name){
									continue;
								}
								fontInfo[0] = ff.Name;
							}
						}

						fontInfo[0] += ":LINK";
						// Keys end up lower-case with ":link", e.g. "SystemDefault" becomes
						// "systemdefault:link"; for a duplicate key only the first entry counts.
						fontInfo[0] = fontInfo[0].ToLower();
						if(!m_FontFiles.ContainsKey(fontInfo[0])){
							if(System.IO.File.Exists(fontInfo[1])){
								// A path without a backslash is made absolute against the current
								// directory.
								if(fontInfo[1].IndexOf('\\') .Equals(-1)){
									fontInfo[1] = System.IO.Path.GetFullPath(fontInfo[1]);
								}
							}else{
								// A missing file with a non-empty path is skipped; an empty or
								// null path records the key so the registry scan leaves it unset.
								if(!(fontInfo[1] == null || fontInfo[1] == "")){
									continue;
								}
								not_exists_hash.Add(fontInfo[0],null);
								continue;
							}
							m_FontFiles.Add(fontInfo[0], fontInfo[1]);
						}

					}
				}
			}
			if(!is_system_default_font){
				string real_font_path = System.Environment.SystemDirectory;
				// The Fonts folder is taken as a sibling of the system directory, so X\System32
				// gives X\Fonts\.
				real_font_path = real_font_path.Substring(0,real_font_path.LastIndexOf('\\') + 1 ) 
					+ "Fonts\\";

				Microsoft.Win32.RegistryKey[] keys = new Microsoft.Win32.RegistryKey[2];
				// Entries are read for the current ANSI code page, per-user first and then the
				// default user; since existing keys are never replaced, per-user entries win.
				keys[0] = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("EUDC\\" + System.Text.Encoding.Default.CodePage.ToString());
				keys[1] = Microsoft.Win32.Registry.Users.OpenSubKey(".DEFAULT\\EUDC\\" + System.Text.Encoding.Default.CodePage.ToString());
				foreach(Microsoft.Win32.RegistryKey key in keys){
					if(key != null)
					{
						foreach(string valuename in key.GetValueNames()){
							object font_file_obj = key.GetValue(valuename);
							if(font_file_obj is String){
								string key_name = valuename;
								if(string.Compare(key_name,"SystemDefaultEUDCFont",true) == 0){
									key_name = "SystemDefault";
								}else{
									using(System.Drawing.Font ff = new System.Drawing.Font(valuename, 10)){
										key_name = ff.Name;
									}
								}
								key_name += ":LINK";
  							  
								key_name = key_name.ToLower();
								string font_name = font_file_obj.ToString();
								if(font_name != null){
									// A bare file name in the registry is taken to be in the Fonts
									// folder.
									if(font_name.IndexOf('\\').Equals(-1)){
										font_name = real_font_path + font_name;
									}
								}
								// Only existing files are added, and never over a key already
								// present or one blocked by an empty caller path.
								if(System.IO.File.Exists(font_name)
									&& !m_FontFiles.Contains(key_name)
									&& !not_exists_hash.ContainsKey(key_name)){
									m_FontFiles.Add(key_name, font_name);
								}
							}
						}
						key.Close();
					}
				}
			}
			not_exists_hash.Clear();
			not_exists_hash = null;
		}

		/// <summary>
		/// 埋め込むフォント名
		/// </summary>
		public String[] EmbedFonts
		{
			get {
				if(m_EmbedFonts == null){
					return null;
				}
				// The embed-everything state is reported as a single "*".
				if(m_EmbedFonts.Count == 0){
					return new String[]{"*"};
				}

				ArrayList fonts = new ArrayList(m_EmbedFonts.Values);
				return (string[])fonts.ToArray(typeof(string));
			}
			set {
				// A null or empty array turns embedding off entirely.
				if(value == null || value.Length == 0){
					m_EmbedFonts = null;
					return;
				}
				m_EmbedFonts = new Hashtable();
				foreach(string fontName in value){
					// A "*" anywhere clears names collected so far and stops, meaning embed
					// everything; repeated names are added once.
					if(fontName=="*"){
						m_EmbedFonts.Clear();
						break;
					}
					if(!m_EmbedFonts.Contains(fontName)){
						m_EmbedFonts.Add(fontName, fontName);
					}
				}
			}
		}

	}

}
