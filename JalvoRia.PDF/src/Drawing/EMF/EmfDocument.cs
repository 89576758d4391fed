/*
 * Parses EMF bytes into record objects once, then replays them as vectors onto a PDF drawing
 * surface. The constructor walks the records by their size fields, builds the known types through
 * s_Types, and tags each SELECTOBJECT with the type of the record that last created its handle.
 * Play builds a fresh DeviceContext whose Device matrix maps the picture frame onto the target
 * rectangle, then plays the records in order. Records reach the current DC, the handle table and
 * save/restore through the IDocument members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using JalvoRia.PDF.Drawing.EMF.Records;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;

namespace JalvoRia.PDF.Drawing.EMF
{
	/// <summary>EMF(拡張メタファイル)。バイト列をレコードに読み込み、Drawing.Graphics にベクトルのまま再生します。</summary>
	/// <remarks>
	/// Record.cs にある種類のレコードだけを読み、ほかの種類は読み飛ばします。
	/// 作られた GDI オブジェクトは再生の順に [ObjectID] のハンドルで表に入れ、SELECTOBJECT / DELETEOBJECT が使います。
	/// </remarks>
	public class EmfDocument : IDocument
	{
		/// <summary>EMR の種類 → レコードのクラス</summary>
		private static readonly Dictionary<uint, Type> s_Types = new Dictionary<uint, Type>
		{
			{ 1, typeof(EMR_HEADER) }, { 3, typeof(EMR_POLYGON) }, { 8, typeof(EMR_POLYPOLYGON) },
			{ 9, typeof(EMR_SETWINDOWEXTEX) }, { 10, typeof(EMR_SETWINDOWORGEX) }, { 11, typeof(EMR_SETVIEWPORTEXTEX) },
			{ 14, typeof(EMR_EOF) }, { 17, typeof(EMR_SETMAPMODE) }, { 18, typeof(EMR_SETBKMODE) },
			{ 19, typeof(EMR_SETPOLYFILLMODE) }, { 20, typeof(EMR_SETROP2) }, { 21, typeof(EMR_SETSTRETCHBLTMODE) },
			{ 22, typeof(EMR_SETTEXTALIGN) }, { 24, typeof(EMR_SETTEXTCOLOR) }, { 25, typeof(EMR_SETBKCOLOR) },
			{ 30, typeof(EMR_INTERSECTCLIPRECT) }, { 33, typeof(EMR_SAVEDC) }, { 34, typeof(EMR_RESTOREDC) },
			{ 36, typeof(EMR_MODIFYWORLDTRANSFORM) }, { 37, typeof(EMR_SELECTOBJECT) }, { 40, typeof(EMR_DELETEOBJECT) },
			{ 48, typeof(EMR_SELECTPALETTE) }, { 58, typeof(EMR_SETMITERLIMIT) }, { 59, typeof(EMR_BEGINPATH) },
			{ 60, typeof(EMR_ENDPATH) }, { 70, typeof(EMR_GDICOMMENT) }, { 75, typeof(EMR_EXTSELECTCLIPRGN) },
			{ 76, typeof(EMR_BITBLT) }, { 81, typeof(EMR_STRETCHDIBITS) }, { 82, typeof(EMR_EXTCREATEFONTINDIRECTW) },
			{ 84, typeof(EMR_EXTTEXTOUTW) }, { 86, typeof(EMR_POLYGON16) }, { 91, typeof(EMR_POLYPOLYGON16) },
			{ 98, typeof(EMR_SETICMMODE) },
		};

		/// <summary>オブジェクトを作るレコードの種類(CREATEPEN, CREATEBRUSHINDIRECT, EXTCREATEFONTINDIRECTW, CREATEMONOBRUSH, CREATEDIBPATTERNBRUSHPT, EXTCREATEPEN)</summary>
		private static readonly uint[] s_Creators = { 38, 39, 82, 93, 94, 95 };

		/// <summary>
		/// The records are kept in file order, and Play replays them in this order.
		/// </summary>
		private List<Record> m_Records = new List<Record>();

		private EMR_HEADER m_Header;

		/// <summary>ハンドル → それを作ったレコード(再生中)</summary>
		private Dictionary<int, Record> m_Objects = new Dictionary<int, Record>();

		private DeviceContext m_DC;

		/// <summary>
		/// Saved DCs, with the most recent save on top.
		/// </summary>
		private Stack<DeviceContext> m_Saved = new Stack<DeviceContext>();

		/// <summary>EMF のバイト列から読み込みます。</summary>
		public EmfDocument(byte[] data)
		{
			// The data must be at least 88 bytes, with record type 1 at offset 0 and the signature
			// at offset 40.
			if (data.Length < 88 || BitConverter.ToUInt32(data, 0) != 1 || BitConverter.ToUInt32(data, 40) != 0x464D4520)	// " EMF"
			{
				throw new ArgumentException("EMF ではありません。", "data");
			}
			// ハンドル → それを作ったレコードの種類(SELECTOBJECT がペンかブラシかを知るため)
			Dictionary<uint, uint> creators = new Dictionary<uint, uint>();
			// Each record starts with its type and total size in bytes, and the loop advances by
			// that size.
			for (int pos = 0, size; pos + 8 <= data.Length; pos += size)
			{
				uint type = BitConverter.ToUInt32(data, pos);
				size = BitConverter.ToInt32(data, pos + 4);
				// A size below 8 could not cover its own header, and one past the end would
				// overrun, so reading stops and the records read so far are kept.
				if (size < 8 || size > data.Length - pos)
				{
					break;	// 壊れた長さ。ここまでを使う
				}
				// The handle is the first value after type and size. A later create for the same
				// handle overwrites the entry, so each SELECTOBJECT sees the latest creator before
				// it.
				if (size >= 12 && Array.IndexOf(s_Creators, type) >= 0)
				{
					creators[BitConverter.ToUInt32(data, pos + 8)] = type;
				}
				Type t;
				if (s_Types.TryGetValue(type, out t))
				{
					Record r = (Record)Activator.CreateInstance(t);
					r.SetDocument(this);
					// Each record reads only its payload: from offset pos + 8, for size - 8 bytes.
					r.Read(data, pos + 8, size - 8);	// EMR の種類と長さの後ろから。オフセットはレコードの先頭から数える
					m_Records.Add(r);
					if (r is EMR_SELECTOBJECT)
					{
						// A handle with no creator, such as a stock object, leaves ObjectType at
						// 0.
						creators.TryGetValue(((EMR_SELECTOBJECT)r).ihObject, out ((EMR_SELECTOBJECT)r).ObjectType);
					}
				}
				if (type == 14)	// EMR_EOF
				{
					break;
				}
			}
			// Offset 0 was checked to be type 1, so the first record read is the header.
			m_Header = (EMR_HEADER)m_Records[0];
		}

		public EMR_HEADER Header
		{
			get { return m_Header; }
		}

		/// <summary>読み込んだレコード(読み飛ばした種類は含みません)</summary>
		public IList<Record> Records
		{
			get { return m_Records.AsReadOnly(); }
		}

		/// <summary>絵の大きさ(rclFrame をポイントで)</summary>
		public SizeF Size
		{
			get
			{
				RECTL f = m_Header.rclFrame;
				// rclFrame is in 0.01 mm, and multiplying by 72 / 2540 gives points; e.g. 21000
				// (210 mm) gives about 595.3.
				return new SizeF((f.right - f.left) * 72f / 2540f, (f.bottom - f.top) * 72f / 2540f);
			}
		}

		/// <summary>
		/// 描画面の矩形 dest(今の単位と変換での座標)に絵の rclFrame を合わせて再生します。dest の外はクリップします。
		/// 描画面の状態は再生の前に戻ります。
		/// </summary>
		public void Play(Graphics g, RectangleF dest)
		{
			// A zero-sized target cannot be mapped, so nothing is drawn and the surface is left
			// untouched.
			if (dest.Width == 0 || dest.Height == 0)
			{
				return;
			}
			Graphics.GraphicsState outer = g.Save();
			g.SetClip(dest);

			SIZEL dev = m_Header.szlDevice;
			SIZEL mm = m_Header.szlMillimeters;
			// Pixels per millimetre of the reference device come from the header; if any value is
			// not positive, 96 dpi (about 3.78) is used.
			SizeF ppmm = (dev.cx > 0 && dev.cy > 0 && mm.cx > 0 && mm.cy > 0)
				? new SizeF((float)dev.cx / mm.cx, (float)dev.cy / mm.cy) : new SizeF(96 / 25.4f, 96 / 25.4f);
			// rclFrame(0.01 mm)を参照デバイスの単位にして dest に写す。枠がなければ rclBounds(デバイス単位)
			RECTL f = m_Header.rclFrame;
			RectangleF frame = RectangleF.FromLTRB(f.left * ppmm.Width / 100, f.top * ppmm.Height / 100,
				f.right * ppmm.Width / 100, f.bottom * ppmm.Height / 100);
			if (frame.Width <= 0 || frame.Height <= 0)
			{
				RECTL b = m_Header.rclBounds;
				// The bounds are inclusive, so right and bottom get +1.
				frame = RectangleF.FromLTRB(b.left, b.top, b.right + 1, b.bottom + 1);
			}
			m_DC = new DeviceContext();
			m_DC.PixelsPerMM = ppmm;
			m_DC.Device = new GdiMatrix();
			// Device maps device units onto dest: it moves the frame to the origin, scales it,
			// moves it to dest, then applies the surface's current transform. For example, a 1000
			// x 1000 frame onto a 100 x 50 dest scales by 0.1 and 0.05.
			m_DC.Device.Translate(-frame.X, -frame.Y, MatrixOrder.Append);
			m_DC.Device.Scale(dest.Width / frame.Width, dest.Height / frame.Height, MatrixOrder.Append);
			m_DC.Device.Translate(dest.X, dest.Y, MatrixOrder.Append);
			m_DC.Device.Multiply(g.Transform.TransformMatrix, MatrixOrder.Append);
			// フォントの大きさ(論理単位)をそのまま使えるよう、再生の間は単位をポイントにする
			float unit = (float)Graphics.UnitScale(g.PageUnit);
			// The old unit's scale is folded into Device before the switch to points, so device
			// coordinates land where they did under the old unit.
			m_DC.Device.Scale(unit, unit, MatrixOrder.Append);
			g.PageUnit = GraphicsUnit.Point;

			// Clearing both tables lets Play run again on the same document.
			m_Saved.Clear();
			m_Objects.Clear();
			foreach (Record r in m_Records)
			{
				if (r.ObjectID >= 0)
				{
					// Each handle is registered just before its record plays, so the table follows
					// playback order, and a reused handle points at its newest creator.
					m_Objects[r.ObjectID] = r;
				}
				r.Play(g);
			}
			g.Restore(outer);
			m_Saved.Clear();
			// Outside Play, the DC is null.
			m_DC = null;
		}

		#region IDocument

		/// <summary>ハンドル id のオブジェクトを作ったレコード。ないときは null。</summary>
		public Record GetObject(int id)
		{
			Record r;
			return m_Objects.TryGetValue(id, out r) ? r : null;
		}

		void IDocument.DeleteObject(int id)
		{
			m_Objects.Remove(id);
		}

		DeviceContext IDocument.DC
		{
			get { return m_DC; }
		}

		void IDocument.SaveDC(Graphics g)
		{
			// The surface state is stored in the DC being pushed, so a restore can rewind the
			// surface as well.
			m_DC.Saved = g.Save();
			m_Saved.Push(m_DC);
			// Playback continues on a copy, and the pushed DC keeps its values.
			m_DC = m_DC.Clone();
		}

		void IDocument.RestoreDC(Graphics g, int relative)
		{
			// 負なら今から数えて何個前、正なら何番目の保存
			int n = (relative < 0 ? -relative : m_Saved.Count - relative + 1);
			// Out-of-range values change nothing.
			if (n > 0 && n <= m_Saved.Count)
			{
				while (n-- > 0)
				{
					m_DC = m_Saved.Pop();
				}
				// The DC popped last is the one saved at that level, and its surface state is
				// restored.
				g.Restore(m_DC.Saved);
			}
		}

		#endregion
	}
}
