/*
 * Captures an image's content in a form ready to write to a PDF. JPEG bytes are kept when a frame
 * header yields a component count. Otherwise the pixels, read from a 32bpp ARGB copy, become RGB
 * triples or palette indices, plus an alpha plane when any pixel is not fully opaque. The hash is
 * computed once from the size and all arrays, and Equals compares every byte, so equal content
 * gives equal objects.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// 画像の中身。JPEG は符号化したバイト列、それ以外は画素(RGB かパレット番号)とアルファを持ちます。
	/// 中身が同じなら Equals が true になります(ResourceManager が同じ画像を共有するため)。
	/// </summary>
	public class ImageBinary
	{
		private int m_Width;

		private int m_Height;

		private bool m_IsJpeg;

		/// <summary>
		/// Zero unless JPEG bytes are kept.
		/// </summary>
		private int m_Components;

		private byte[] m_Data;

		private byte[] m_Palette;

		private byte[] m_Alpha;

		private int m_Hash;

		public ImageBinary(System.Drawing.Image image)
		{
			m_Width = image.Width;
			m_Height = image.Height;
			// The image is saved again through the JPEG encoder into memory. If no frame header is
			// found, those bytes are replaced by ReadPixels.
			if (image.RawFormat.Guid == ImageFormat.Jpeg.Guid)
			{
				MemoryStream ms = new MemoryStream();
				image.Save(ms, ImageFormat.Jpeg);
				m_Data = ms.ToArray();
				m_Components = GetJpegComponents(m_Data);
				m_IsJpeg = m_Components != 0;
			}
			if (!m_IsJpeg)
				ReadPixels(image);

			// A null array still changes the hash. For a 2 by 3 image the seed is 2 * 31 + 3 = 65.
			m_Hash = m_Width * 31 + m_Height;
			m_Hash = Hash(m_Hash, m_Data);
			m_Hash = Hash(m_Hash, m_Palette);
			m_Hash = Hash(m_Hash, m_Alpha);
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
		/// true なら Data は JPEG のバイト列です。
		/// </summary>
		internal bool IsJpeg
		{
			get { return m_IsJpeg; }
		}

		/// <summary>
		/// JPEG の色成分の数(1, 3, 4)
		/// </summary>
		internal int Components
		{
			get { return m_Components; }
		}

		/// <summary>
		/// JPEG のバイト列、RGB の並び、またはパレット番号の並び
		/// </summary>
		internal byte[] Data
		{
			get { return m_Data; }
		}

		/// <summary>
		/// パレット(RGB の並び)。パレットを使わないときは null。
		/// </summary>
		internal byte[] Palette
		{
			get { return m_Palette; }
		}

		/// <summary>
		/// アルファ(1 画素 1 バイト)。全部不透明なら null。
		/// </summary>
		internal byte[] Alpha
		{
			get { return m_Alpha; }
		}

		public override bool Equals(object obj)
		{
			ImageBinary other = obj as ImageBinary;
			if (other == null)
				return false;
			if (other == this)
				return true;
			// The cached hash rejects most non-matching images before any byte comparison.
			return m_Hash == other.m_Hash && m_Width == other.m_Width && m_Height == other.m_Height
				&& m_IsJpeg == other.m_IsJpeg && SameBytes(m_Data, other.m_Data)
				&& SameBytes(m_Palette, other.m_Palette) && SameBytes(m_Alpha, other.m_Alpha);
		}

		public override int GetHashCode()
		{
			return m_Hash;
		}

		/// <summary>
		/// 32bpp ARGB の複製から画素を読みます。256 色以下のパレット画像はパレットと番号で持ちます。
		/// </summary>
		private void ReadPixels(System.Drawing.Image image)
		{
			int n = m_Width * m_Height;
			int[] argb = new int[n];
			Rectangle rect = new Rectangle(0, 0, m_Width, m_Height);
			// Bitmaps are converted by Clone, and other images are drawn onto a fresh ARGB bitmap
			// below.
			Bitmap bmp = image is Bitmap ? ((Bitmap)image).Clone(rect, PixelFormat.Format32bppArgb) : new Bitmap(m_Width, m_Height, PixelFormat.Format32bppArgb);
			try
			{
				if (!(image is Bitmap))
				{
					using (Graphics g = Graphics.FromImage(bmp))
						g.DrawImage(image, rect);
				}
				BitmapData bd = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < m_Height; y++)
					Marshal.Copy(new IntPtr(bd.Scan0.ToInt64() + (long)bd.Stride * y), argb, y * m_Width, m_Width);
				bmp.UnlockBits(bd);
			}
			finally
			{
				bmp.Dispose();
			}

			byte[] alpha = new byte[n];
			bool opaque = true;
			for (int i = 0; i < n; i++)
			{
				alpha[i] = (byte)(argb[i] >> 24);
				// Alpha is kept only if at least one pixel is not 255.
				opaque &= alpha[i] == 255;
			}
			if (!opaque)
				m_Alpha = alpha;

			// A failed palette mapping leaves m_Palette and m_Data unset, so the RGB path below
			// still runs.
			if ((image.PixelFormat & PixelFormat.Indexed) != 0 && ReadIndexed(image.Palette.Entries, argb))
				return;

			m_Data = new byte[n * 3];
			for (int i = 0; i < n; i++)
			{
				// In the ARGB int, bits 16 to 23 are red, 8 to 15 green and 0 to 7 blue.
				m_Data[i * 3] = (byte)(argb[i] >> 16);
				m_Data[i * 3 + 1] = (byte)(argb[i] >> 8);
				m_Data[i * 3 + 2] = (byte)argb[i];
			}
		}

		/// <summary>
		/// 画素をパレット番号にします。パレットにない色があれば false。
		/// </summary>
		private bool ReadIndexed(Color[] entries, int[] argb)
		{
			// Indices are stored as one byte each, so at most 256 entries fit.
			if (entries.Length == 0 || entries.Length > 256)
				return false;
			byte[] palette = new byte[entries.Length * 3];
			Hashtable index = new Hashtable();
			for (int i = 0; i < entries.Length; i++)
			{
				palette[i * 3] = entries[i].R;
				palette[i * 3 + 1] = entries[i].G;
				palette[i * 3 + 2] = entries[i].B;
				// For duplicate palette colours, the first index wins.
				if (!index.Contains(entries[i].ToArgb()))
					index[entries[i].ToArgb()] = (byte)i;
			}
			byte[] data = new byte[argb.Length];
			for (int i = 0; i < argb.Length; i++)
			{
				object idx = index[argb[i]];
				if (idx == null)
					return false;
				data[i] = (byte)idx;
			}
			m_Palette = palette;
			m_Data = data;
			return true;
		}

		/// <summary>
		/// JPEG の SOF から色成分の数を取ります。見つからなければ 0。
		/// </summary>
		private static int GetJpegComponents(byte[] jpeg)
		{
			// Scanning starts after the 2-byte start marker and walks the segments by their
			// lengths.
			int pos = 2;
			while (pos + 9 < jpeg.Length && jpeg[pos] == 0xFF)
			{
				byte marker = jpeg[pos + 1];
				// Start-of-frame markers span 0xC0 to 0xCF, except the three in that range that
				// are not frame headers.
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					return jpeg[pos + 9];
				// The big-endian length includes its own 2 bytes, so a length of 16 moves on 18
				// bytes.
				pos += 2 + (jpeg[pos + 2] << 8 | jpeg[pos + 3]);
			}
			return 0;
		}

		private static int Hash(int hash, byte[] bytes)
		{
			if (bytes == null)
				return hash * 31;
			foreach (byte b in bytes)
				hash = hash * 31 + b;
			return hash;
		}

		private static bool SameBytes(byte[] a, byte[] b)
		{
			// Two nulls count as equal. One null and one array do not.
			return a == b || a != null && b != null && System.Linq.Enumerable.SequenceEqual(a, b);
		}
	}
}
