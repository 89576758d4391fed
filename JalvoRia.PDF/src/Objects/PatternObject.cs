/*
 * Turns a TextureBrush into a PDF tiling pattern of PatternType 1 with PaintType 1 and TilingType
 * 2, using the brush's transform as the pattern matrix. Its content stream draws the brush image
 * once, scaled to the tile step, and its resources give the image under its own name. For
 * resolutions above 96 dpi the step is shrunk slightly. Equals accepts a TextureBrush so the
 * resource manager can find an existing pattern for the same brush.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// PatternObject の概要の説明だ。
	/// </summary>
	public class PatternObject : StreamObject
	{
		private TextureBrush _brush;
		private string _name;

		public string Name{
			get { return _name; }
			set { _name = value; }
		}

		internal PatternObject()
		{
		}

		/// <summary>
		/// texture brush をpdfの型に変換する。
		/// </summary>
		/// <param name="brush">テクスチャブラシ</param>
		/// <param name="brushImage">ブラシの画像</param>
		/// <param name="dpi">解像度。ステップ幅を補正する時に使用する</param>
		internal PatternObject(TextureBrush brush,ImageObject brushImage, short dpi) : this()
		{
			_brush = brush;
			// The six elements come in the order m11, m12, m21, m22, dx, dy, matching the a b c d
			// e f layout of a PDF matrix.
			ArrayObject matrix = new ArrayObject(brush.Transform.Elements[0],
								brush.Transform.Elements[1],
								brush.Transform.Elements[2],
								brush.Transform.Elements[3],
								brush.Transform.Elements[4],
								brush.Transform.Elements[5]
				);
			
			DictionaryObject resDic  = new DictionaryObject();
			DictionaryObject xobjectDic  = new DictionaryObject();
			ArrayObject bbox = new ArrayObject(0,0, brushImage.Width,brushImage.Height);
			ArrayObject functions =  new ArrayObject();
			this.Dictionary["Type"] = "/Pattern";
			this.Dictionary["PatternType"] = 1;
			this.Dictionary["PaintType"] = 1;
			this.Dictionary["TilingType"] = 2;
			this.Dictionary["Matrix"] = matrix;
			
			// The pattern's content paints the image by this name, so it must appear in the
			// pattern's own XObject resources.
			xobjectDic[brushImage.Name] = new ReferenceObject(brushImage);
			resDic["ProcSet"] = new ArrayObject("/PDF",
												"/Text",
												"/ImageC",
												"/ImageB",
												"/ImageI");
			resDic["XObject"] = xobjectDic;
			this.Dictionary["Resources"] = resDic;

			double w = brushImage.Width;
			double h = brushImage.Height;
			// Above 96 dpi the step loses round(dpi/96) - 2 pixels, is kept at least 1, is
			// multiplied by 0.96 and is capped at the image size. Example with a 100-pixel image:
			// at 300 dpi round(3.125) is 3, so 100 - 1 = 99, then 95.04. At 120 dpi round(1.25) is
			// 1, so the step grows to 101 and becomes 96.96; a 10-pixel image at 120 dpi gives 11
			// then 10.56, which is capped to 10.
			if(dpi > 96){
				w -= Math.Round((float)dpi / (float)96) - 2;
				h -= Math.Round((float)dpi / (float)96) - 2;
				if(w < 1){
					w = 1;
				}
				if(h < 1){
					h = 1;
				}
				w *= 0.96; 
				h *= 0.96;

				if(w  > brushImage.Width){
					w = brushImage.Width;
				}
				if(h > brushImage.Height){
					h = brushImage.Height;
				}
			}
			this.Dictionary["XStep"] = w;
			this.Dictionary["YStep"] = h;
			this.Dictionary["BBox"] = bbox;

			// PDF paints an image into the unit square, so the cm operator stretches it to w by h;
			// the invariant culture keeps '.' as the decimal point.
			string strContent = string.Format(System.Globalization.CultureInfo.InvariantCulture, "q {0} {1} {2} {3} {4} {5} cm /{6} Do Q",
				w, 0, 0, h, 0, 0, brushImage.Name);
			
			byte[] bytes = Encoding.ASCII.GetBytes(strContent);
			m_MemoryStream.Write(bytes,0, bytes.Length);

		}

		public override bool Equals(object obj){
			if(obj is TextureBrush){
				// Compared with a TextureBrush, the match is made against the brush this pattern
				// was built from, via the brush's own Equals.
				return this._brush.Equals(obj);
			}
			return base.Equals(obj);
		}

		public override int GetHashCode(){
			return base.GetHashCode();
		}


	}
}
