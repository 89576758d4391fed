using System;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// 画像の XObject。RGB とパレット番号は Writer が Flate 圧縮し、JPEG はそのまま /DCTDecode で書きます。
	/// アルファがあれば、そのグレー画像を /SMask にします。
	/// </summary>
	public class ImageObject : StreamObject
	{
		private string m_Name;

		private int m_Width;

		private int m_Height;

		private bool m_TransparentImage;

		private ImageBinary m_Image;

		private ImageObject m_SMask;

		protected ImageObject()
		{
		}

		/// <summary>
		/// 画像の XObject を作ります。
		/// </summary>
		/// <param name="image">画像</param>
		/// <param name="objs">パレットと /SMask を足すコレクション</param>
		/// <param name="disableTransParent">true なら透過を使いません</param>
		/// <param name="transparentIObj">この画像を重ねる透過画像。その /SMask(なければその画像自身)を /SMask に使います</param>
		internal ImageObject(ImageBinary image, PDFObjectCollection objs, bool disableTransParent, ImageObject transparentIObj)
			: this(image.Width, image.Height)
		{
			m_Image = image;
			if (image.IsJpeg)
			{
				// One component means gray and four means CMYK. Anything else is treated as RGB.
				this.Dictionary["ColorSpace"] = image.Components == 1 ? "/DeviceGray" : image.Components == 4 ? "/DeviceCMYK" : "/DeviceRGB";
				this.Dictionary["Filter"] = "/DCTDecode";
				// The bytes are already DCT-encoded, so the writer must store them without
				// compressing them again.
				m_FilterType = enum_FilterType.None;
			}
			else if (image.Palette != null)
			{
				BinaryStreamObject palette = new BinaryStreamObject(image.Palette);
				// The palette is added to objs so it has an object number before the reference to
				// it is written.
				objs.Add(palette);
				this.Dictionary["ColorSpace"] = new ReferenceObject(palette);
			}
			else
			{
				this.Dictionary["ColorSpace"] = "/DeviceRGB";
			}
			m_MemoryStream.Write(image.Data, 0, image.Data.Length);

			// This flag is set even when disableTransParent is true, so ResourceManager still will
			// not share the image.
			m_TransparentImage = image.Alpha != null || transparentIObj != null;
			if (disableTransParent)
				return;
			if (transparentIObj != null)
			{
				// Every image stacked on the same transparent image points at one mask, never at a
				// mask of a mask.
				m_SMask = transparentIObj.m_SMask != null ? transparentIObj.m_SMask : transparentIObj;
			}
			else if (image.Alpha != null)
			{
				// The mask has the same size and 8 bits per component, so one gray byte per pixel
				// lines up with Alpha.
				m_SMask = new ImageObject(image.Width, image.Height);
				m_SMask.Dictionary["ColorSpace"] = "/DeviceGray";
				m_SMask.m_MemoryStream.Write(image.Alpha, 0, image.Alpha.Length);
				objs.Add(m_SMask);
			}
			if (m_SMask != null)
				this.Dictionary["SMask"] = new ReferenceObject(m_SMask);
		}

		/// <summary>
		/// /Type /XObject /Subtype /Image /Width /Height /BitsPerComponent までを作ります。
		/// </summary>
		private ImageObject(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			this.Dictionary["Type"] = "/XObject";
			this.Dictionary["Subtype"] = "/Image";
			this.Dictionary["Width"] = width;
			this.Dictionary["Height"] = height;
			this.Dictionary["BitsPerComponent"] = 8;
		}

		public override string ToString()
		{
			return base.ToString() + "(Image)";
		}

		/// <summary>
		/// リソース名(Img + 番号)。ResourceManager が設定します。
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// 透過を持つ画像なら true。ResourceManager はこの画像を共有しません。
		/// </summary>
		public bool TransparentImage
		{
			get { return m_TransparentImage; }
		}

		/// <summary>
		/// 幅(ピクセル)
		/// </summary>
		public int Width
		{
			get { return m_Width; }
		}

		/// <summary>
		/// 高さ(ピクセル)
		/// </summary>
		public int Height
		{
			get { return m_Height; }
		}

		/// <summary>
		/// ImageBinary と比べるときは画像の中身で比べます。
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ImageBinary)
				return m_Image != null && m_Image.Equals(obj);
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
