using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Reflection;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	/// <summary>
	/// EMFレコードの基底クラス
	/// </summary>
	public class Record : IDisposable
	{
		#region フィールド

		/// <summary>
		/// ドキュメント
		/// </summary>
		private IDocument m_Document;

		/// <summary>
		/// オブジェクトのID
		/// </summary>
		protected int m_ObjectID = -1;

		#endregion

		#region プロパティ

		/// <summary>
		/// オブジェクトのID
		/// </summary>
		public int ObjectID
		{
			// Stays -1 unless a field marked [ObjectID] was read. EmfDocument registers only
			// values of 0 or more.
			get{return m_ObjectID;}
		}

		/// <summary>
		/// ドキュメント(再生中の DC の状態を持つ)
		/// </summary>
		internal IDocument Owner
		{
			get{return m_Document;}
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 構築
		/// </summary>
		public Record()
		{
		}

		/// <summary>
		/// リソースを破棄します。
		/// </summary>
		public void Dispose()
		{
			// Only the document reference is dropped.
			m_Document = null;
		}

		/// <summary>
		/// ドキュメントをセットする。
		/// </summary>
		internal void SetDocument(IDocument doc)
		{
			m_Document = doc;
		}

		/// <summary>
		/// レコードをバッファからロードする。
		/// </summary>
		public virtual int Read(byte[] buf,int pos,int len)
		{
			int readLen = 0;

			// The layout is the declaration order of the public instance fields. Adding, removing
			// or reordering a public field changes what is read. Private and internal fields are
			// skipped.
			foreach(FieldInfo fi in this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public))
			{
				int fieldLen = 0;

				object obj = fi.GetValue(this);	// 現在の値を取得

				bool bObjectID = fi.GetCustomAttributes(typeof(ObjectIDAttribute),true).Length>0;

				// Only fields whose direct base is Record are read as nested records. When no
				// bytes remain they stay null, and ToString allows for that. Arrays and strings
				// are skipped here and left to overrides.
				if(fi.FieldType.BaseType==typeof(Record) && len>0)
				{
					// Nested record types need a public parameterless constructor.
					ConstructorInfo ci = fi.FieldType.GetConstructor(new Type[]{});
					InstanceDescriptor id = new InstanceDescriptor(ci,new ArrayList());
					Record r = (Record)id.Invoke();
					fieldLen = r.Read(buf,pos,len);
					fi.SetValue(this,r);
				}
				else if(fi.FieldType==typeof(byte))
				{
					// len is not checked for primitive fields. Reading past the end of buf throws.
					fi.SetValue(this,buf[pos]);
					fieldLen = 1;
				}
				else if(fi.FieldType==typeof(short))
				{
					fi.SetValue(this,BitConverter.ToInt16(buf,pos));
					fieldLen = 2;
				}
				else if(fi.FieldType==typeof(ushort))
				{
					fi.SetValue(this,BitConverter.ToUInt16(buf,pos));
					fieldLen = 2;
				}
				else if(fi.FieldType==typeof(int))
				{
					int val = BitConverter.ToInt32(buf,pos);
					fi.SetValue(this,val);
					// Handles above int.MaxValue become negative and are then not registered.
					if(bObjectID) m_ObjectID=val;
					fieldLen = 4;
				}
				else if(fi.FieldType==typeof(uint))
				{
					uint val = BitConverter.ToUInt32(buf,pos);
					fi.SetValue(this,val);
					if(bObjectID) m_ObjectID=(int)val;
					fieldLen = 4;
				}
				else if(fi.FieldType==typeof(float))
				{
					fi.SetValue(this,BitConverter.ToSingle(buf,pos));
					fieldLen = 4;
				}
				else if(fi.FieldType.IsEnum)
				{
					// Enums are always read as 4 bytes, whatever their underlying type.
					fi.SetValue(this,Enum.ToObject(fi.FieldType,BitConverter.ToInt32(buf,pos)));
					fieldLen = 4;
				}

				// Fields of other types take 0 bytes and keep their current value.
				pos+=fieldLen;
				len-=fieldLen;
				readLen+=fieldLen;
			}

			return readLen;
		}

		/// <summary>
		/// レコードを描画する。
		/// </summary>
		public virtual void Play(Graphics g)
		{
		}

		/// <summary>
		/// レコードの中の DIB(BITMAPINFO と ビット)を BMP ファイルの形にして返します。ないときは null。
		/// </summary>
		/// <param name="rec">レコードの先頭(オフセットの基点)</param>
		protected static byte[] ReadDib(byte[] buf,int rec,uint offBmi,int cbBmi,uint offBits,int cbBits)
		{
			// Fewer than 40 bytes cannot hold a BITMAPINFOHEADER.
			if(cbBmi<40 || cbBits<=0)
				return null;

			// A 14-byte BMP file header is put in front: "BM", the file size at 2, and the pixel
			// offset at 10. Example: cbBmi 40 and cbBits 1000 give a size of 1054 and an offset of
			// 54.
			byte[] bmp = new byte[14+cbBmi+cbBits];
			bmp[0] = (byte)'B';
			bmp[1] = (byte)'M';
			BitConverter.GetBytes(bmp.Length).CopyTo(bmp,2);
			BitConverter.GetBytes(14+cbBmi).CopyTo(bmp,10);
			// The offsets count from the record start. An out-of-range offset makes Array.Copy
			// throw.
			Array.Copy(buf,rec+(int)offBmi,bmp,14,cbBmi);
			Array.Copy(buf,rec+(int)offBits,bmp,14+cbBmi,cbBits);
			return bmp;
		}

		/// <summary>
		/// 文字列化する。
		/// </summary>
		private string ToString(string spc)
		{
			string str = "";
			str+=GetType().Name + " = {\n";
			foreach(MemberInfo mi in GetType().GetMembers(BindingFlags.Instance|BindingFlags.Public|BindingFlags.GetProperty|BindingFlags.GetField))
			{
				if(mi is FieldInfo)
				{
					FieldInfo fi = (FieldInfo)mi;
					object obj = fi.GetValue(this);

					if(fi.FieldType.BaseType==typeof(Record) && obj!=null)	// 読まなかった入れ子は null
					{
						str+=spc + "  " + fi.Name + " " + ((Record)obj).ToString(spc+"  ");
					}
					else if(fi.FieldType==typeof(byte))
					{
						str+=spc + "  " + fi.Name + " = " + obj + string.Format(" ({0:X2})\n",obj);
					}
					else if(fi.FieldType==typeof(short) || fi.FieldType==typeof(ushort))
					{
						str+=spc + "  " + fi.Name + " = " + obj + string.Format(" ({0:X4})\n",obj);
					}
					else if(fi.FieldType==typeof(int) || fi.FieldType==typeof(uint))
					{
						str+=spc + "  " + fi.Name + " = " + obj + string.Format(" ({0:X8})\n",obj);
					}
					else
					{
						str+=spc + "  " + fi.Name + " = " + obj + "\n";
					}
				}
				else if(mi is PropertyInfo)
				{
					PropertyInfo pi = (PropertyInfo)mi;
					try
					{
						object obj = pi.GetValue(this,null);
						str+=spc + "  " + pi.Name + " = " + obj + "\n";
					}
					catch(System.Exception)
					{
						// Properties that need arguments, such as the RGNDATA indexer, throw here
						// and are printed by their declaring type name.
						str+=spc + "  " + pi.Name + " = " + pi.DeclaringType.Name + "[]\n";
					}
				}
			}
			str+=spc + "}\n";
			return str;
		}

		/// <summary>
		/// 文字列化する。
		/// </summary>
		public override string ToString()
		{
			return ToString("");
		}

		#endregion
	}

	/// <summary>
	/// RECTLレコード
	/// </summary>
	public class RECTL : Record
	{
		public int left;		///< 左上隅の x 座標(論理単位)
		public int top;			///< 左上隅の y 座標(論理単位)
		public int right;		///< 右下隅の x 座標(論理単位)
		public int bottom;		///< 右下隅の y 座標(論理単位)
	}

	/// <summary>
	/// POINTSレコード
	/// </summary>
	public class POINTS : Record
	{
		public short x;			///< 論理座標の X 座標。
		public short y;			///< 論理座標の Y 座標。
	}

	/// <summary>
	/// POINTLレコード
	/// </summary>
	public class POINTL : Record
	{
		public int x;			///< 論理座標の X 座標。
		public int y;			///< 論理座標の Y 座標。
	}

	/// <summary>
	/// SIZELレコード
	/// </summary>
	public class SIZEL : Record
	{
		public int cx;			///< cx
		public int cy;			///< cy
	}

	/// <summary>
	/// XFORMレコード
	/// </summary>
	public class XFORM : Record
	{
		public float eM11;		///< eM11
		public float eM12;		///< eM12
		public float M21;		///< M21
		public float M22;		///< M22
		public float eDx;		///< eDx
		public float eDy;		///< eDY
	}

	/// <summary>
	/// RGNDATAHEADERレコード
	/// </summary>
	public class RGNDATAHEADER : Record
	{
		public uint dwSize;			///< 構造体のサイズ (バイト)
		public uint iType;			///< 領域の種類。RDH_RECTANGLES (=1) でなければならない。
		public uint nCount;			///< 矩形の数
		public uint nRgnSize;		///< 矩形を格納するのに要るバッファのバイト数
		public RECTL rcBound;		///< 領域を囲む矩形
	}

	/// <summary>
	/// RGNDATAレコード
	/// </summary>
	public class RGNDATA : Record
	{
		public RGNDATAHEADER rdh;		///< RGNDATAHEADERレコード
		private ArrayList m_Rects = new ArrayList();

		public RECTL this[int idx]
		{
			get{return (RECTL)m_Rects[idx];}
		}

		/// <summary>
		/// 読み込んだ矩形の数
		/// </summary>
		public int Count
		{
			get{return m_Rects.Count;}
		}

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			// The header takes 32 bytes: four uints and a 16-byte RECTL.
			int size = base.Read(buf,pos,len);
			pos+=size;
			len-=size;
			readLen+=size;

			// Rectangles are counted from the remaining length, not from nCount. Trailing bytes
			// shorter than 16 are ignored.
			while(len>=16)
			{
				RECTL r = new RECTL();

				size = r.Read(buf,pos,len);
				m_Rects.Add(r);
				pos+=size;
				len-=size;
				readLen+=size;
			}

			return readLen;
		}
	}

	/// <summary>
	/// LOGFONTレコード
	/// </summary>
	public class LOGFONT : Record
	{
		public int lfHeight;		///< 文字セルの高さ(正の値)または文字の高さ(負の値)
		public int lfWidth;			///< The average width, in logical units, of characters in the requested font. If this value is zero, the font mapper chooses a closest match value. The closest match value is determined by comparing the absolute values of the difference between the current device's aspect ratio and the digitized aspect ratio of available fonts. 
		public int lfEscapement;	///< The angle, in tenths of degrees, between the escapement vector and the x-axis of the device. The escapement vector is parallel to the base line of a row of text. When the graphics mode is set to GM_COMPATIBLE, lfEscapement specifies both the escapement and orientation. You should set lfEscapement and lfOrientation to the same value.
		public int lfOrientation;	///< The angle, in tenths of degrees, between each character's base line and the x-axis of the device.
		public int lfWeight;		///< The weight of the font. This member can be a value from 0 through 1000; however, several of the most common values are: 0, 400 (normal), 700(bold), and 900	
		public byte lfItalic;		///< 斜体にする
		public byte lfUnderline;	///< 下線を引く
		public byte lfStrikeOut;	///< 消し線を引く
		public byte lfCharSet;		///< フォントの文字セット
		public byte lfOutPrecision;	///< The output precision is an enumerated type. The values are as follows: 
		public byte lfClipPrecision;///< クリッピング精度
		public byte lfQuality;		///< Specifies the output quality. The output quality defines how closely GDI must attempt to match the logical-font attributes to those of an actual physical font. It can be one of these values: 
		public byte lfPitchAndFamily;	///< The pitch and family of the font. Two members of this value are used to specify this member: pitch and family. The pitch value (in the low-order 4 bits) indicates the pitch of the font. Use any combination of the pitch constants, except that you cannot combine FIXED_PITCH and VARIABLE_PITCH. 
		private string m_lfFaceName;	///< A null-terminated string that specifies the typeface name of the font. The length of the string must not exceed 32 characters, including the terminating null character. 

		/// <summary>
		/// lfFaceNameプロパティ(Read only)
		/// </summary>
		public string lfFaceName
		{
			get{return m_lfFaceName;}
		}

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			readLen+=size;

			// The face name is 32 UTF-16 units (64 bytes), read right after the 28 bytes of fixed
			// fields.
			m_lfFaceName = System.Text.Encoding.Unicode.GetString(buf,pos,64);
			if(m_lfFaceName.IndexOf('\0')>=0)	// 32 文字ちょうどなら NULL はない
				m_lfFaceName = m_lfFaceName.Substring(0,m_lfFaceName.IndexOf('\0'));
			size = 64+4+4; // 文字列+pad+NULLが末尾に入る
			readLen +=size;

			return readLen;
		}
	}

	/// <summary>
	/// EMRTEXTレコード
	/// </summary>
	public class EMRTEXT : Record
	{
		public POINTL ptlReference;		///< 文字列描画の参照点
		public int nChars;				///< 文字列長
		public uint offString;			///< 文字列位置へのオフセット(EMRレコード構造体の先頭からのオフセット値) - Unicode 0で文字列終端
		public uint fOptions;			///< オプション
		public RECTL rcl;				///< 矩形
		public uint offDx;				///< 文字毎の幅の指定(EMRレコード構造体の先頭からのオフセット値）
		private string m_strText;		///< 文字列
		private ArrayList m_Dxs = new ArrayList();

		public string strText
		{
			get{return m_strText;}
		}

		public int[] Dxs
		{
			// Each call builds a new array.
			get{return (int[])m_Dxs.ToArray(typeof(int));}
		}

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			readLen+=size;

			// The text is taken from the bytes right after the fixed fields. This check makes sure
			// nChars UTF-16 units fit in buf.
			if(nChars<0 || nChars>(buf.Length-pos)/2)
				throw new ArgumentOutOfRangeException("nChars");

			m_strText = System.Text.Encoding.Unicode.GetString(buf,pos,nChars*2);
			// Example: 3 chars take 6 bytes, padded to 8.
			size = (nChars*2+3)&~3;	// 文字列の後ろは 4 バイト境界まで詰める
			pos+=size;
			readLen+=size;

			// After padding, pos can pass the end of buf. The Dx values need 4 bytes per char.
			if(nChars>0 && (pos>buf.Length || nChars>(buf.Length-pos)/4))
				throw new ArgumentOutOfRangeException("nChars");

			for(int i=0;i<nChars;i++)
			{
				m_Dxs.Add(BitConverter.ToInt32(buf,pos+i*4));
			}
			size = nChars*4;
			pos+=size;
			readLen+=size;

			return readLen;
		}
	}

	/// <summary>
	/// BITMAPINFOHEADERレコード
	/// </summary>
	public class BITMAPINFOHEADER : Record
	{
		public uint biSize;				///< このレコードの指定バイトサイズ
		public int biWidth;				///< BitMapの幅（ピクセル数指定）
		public int biHeight;			///< BitMapの高さ（ピクセル数指定）
		public ushort biPlanes;			///< 目的とするデバイスプレーン数（設定値は１とする）
		public ushort biBitCount;		///< １ピクセル当りのビット数（Indexモード））
		public uint biCompression;		///< 圧縮の状態
		public uint biSizeImage;		///< イメージのバイト数(BI_RGB なら 0 でもよい)
		public int biXPelsPerMeter;		///< 水平方向の解像度(1 メートルあたりの画素数)
		public int biYPelsPerMeter;		///< 垂直方向の解像度(1 メートルあたりの画素数)
		public uint biClrUsed;			///< ColorTableで指定されている色数
		public uint biClrImportant;		///< ColorTableのindex、表示上重要な色を指定
	}

	/// <summary>
	/// EMR_POLYGONレコード
	/// </summary>
	public class EMR_POLYGON : Record
	{
		public RECTL rclBounds;
		public uint cpts;
		public POINTL[] apts;

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			len-=size;
			readLen+=size;

			// The check uses division so that a huge cpts cannot overflow. It tests against the
			// whole buffer, not len.
			if(cpts>(buf.Length-pos)/8)
				throw new ArgumentOutOfRangeException("cpts");

			apts = new POINTL[cpts];

			for(uint i=0;i<cpts;i++)
			{
				apts[i] = new POINTL();
				size = apts[i].Read(buf,pos,len);
				pos+=size;
				len-=size;
				readLen+=size;
			}

			return readLen;
		}

		public override void Play(Graphics g) => Owner.DC.DrawPolygons(g,new PointF[][]{DeviceContext.Points(apts)});
	}

	/// <summary>
	/// EMR_POLYGON16レコード
	/// </summary>
	public class EMR_POLYGON16 : Record
	{
		public RECTL rclBounds;
		public uint cpts;
		public POINTS[] apts;

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			len-=size;
			readLen+=size;

			if(cpts>(buf.Length-pos)/4)
				throw new ArgumentOutOfRangeException("cpts");

			apts = new POINTS[cpts];

			for(uint i=0;i<cpts;i++)
			{
				apts[i] = new POINTS();
				size = apts[i].Read(buf,pos,len);
				pos+=size;
				len-=size;
				readLen+=size;
			}

			return readLen;
		}

		public override void Play(Graphics g) => Owner.DC.DrawPolygons(g,new PointF[][]{DeviceContext.Points(apts)});
	}

	/// <summary>
	/// EMR_POLYPOLYGONレコード
	/// </summary>
	public class EMR_POLYPOLYGON : Record
	{
		public RECTL rclBounds;		///< 外接矩形(論理単位)
		public uint nPolys;			///< 多角形の数
		public uint cpts;			///< すべての多角形の頂点の総数
		public uint[] aPolyCounts;	///< 多角形ごとの頂点の数(nPolys 個)
		public POINTL[] apts;

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			len-=size;
			readLen+=size;

			if(nPolys>(buf.Length-pos)/4)
				throw new ArgumentOutOfRangeException("nPolys");

			aPolyCounts = new uint[nPolys];
			for(uint i=0;i<nPolys;i++)
			{
				aPolyCounts[i] = BitConverter.ToUInt32(buf,pos);
				size=4;
				pos+=size;
				len-=size;
				readLen+=size;
			}

			// cpts is not checked against the sum of aPolyCounts. Split cuts or drops any
			// mismatch.
			if(cpts>(buf.Length-pos)/8)
				throw new ArgumentOutOfRangeException("cpts");

			apts = new POINTL[cpts];

			for(uint i=0;i<cpts;i++)
			{
				apts[i] = new POINTL();
				size = apts[i].Read(buf,pos,len);
				pos+=size;
				len-=size;
				readLen+=size;
			}

			return readLen;
		}

		public override void Play(Graphics g) => Owner.DC.DrawPolygons(g,DeviceContext.Split(DeviceContext.Points(apts),aPolyCounts));
	}

	/// <summary>
	/// EMR_POLYPOLYGON16レコード
	/// </summary>
	public class EMR_POLYPOLYGON16 : Record
	{
		public RECTL rclBounds;		///< 外接矩形(論理単位)
		public uint nPolys;			///< 多角形の数
		public uint cpts;			///< すべての多角形の頂点の総数
		public uint[] aPolyCounts;	///< 多角形ごとの頂点の数(nPolys 個)
		public POINTS[] apts;

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			len-=size;
			readLen+=size;

			if(nPolys>(buf.Length-pos)/4)
				throw new ArgumentOutOfRangeException("nPolys");

			aPolyCounts = new uint[nPolys];
			for(uint i=0;i<nPolys;i++)
			{
				aPolyCounts[i] = BitConverter.ToUInt32(buf,pos);
				size=4;
				pos+=size;
				len-=size;
				readLen+=size;
			}

			if(cpts>(buf.Length-pos)/4)
				throw new ArgumentOutOfRangeException("cpts");

			apts = new POINTS[cpts];

			for(uint i=0;i<cpts;i++)
			{
				apts[i] = new POINTS();
				size = apts[i].Read(buf,pos,len);
				pos+=size;
				len-=size;
				readLen+=size;
			}

			return readLen;
		}

		public override void Play(Graphics g) => Owner.DC.DrawPolygons(g,DeviceContext.Split(DeviceContext.Points(apts),aPolyCounts));
	}

	/// <summary>
	/// EMR_SETPOLYFILLMODEレコード
	/// </summary>
	public class EMR_SETPOLYFILLMODE : Record
	{
		public uint iMode;		///< ALTERNATE=1, WINDING=2

		/// <summary>
		/// Any value other than 2, including invalid ones, means ALTERNATE.
		/// </summary>
		public override void Play(Graphics g) => Owner.DC.PolyFillMode = (iMode==2 ? System.Drawing.Drawing2D.FillMode.Winding : System.Drawing.Drawing2D.FillMode.Alternate);
	}

	/// <summary>
	/// EMR_SAVEDCレコード
	/// </summary>
	public class EMR_SAVEDC : Record
	{
		public override void Play(Graphics g) => Owner.SaveDC(g);
	}

	/// <summary>
	/// EMR_GDICOMMENTレコード
	/// </summary>
	public class EMR_GDICOMMENT : Record
	{
	}

	/// <summary>
	/// EMR_SETICMMODEレコード
	/// </summary>
	public class EMR_SETICMMODE : Record
	{
		public uint iMode;		///< ICM_OFF=1, ICM_ON=2, ICM_QUERY=3 ...

		public override void Play(Graphics g) => Owner.DC.IcmMode = iMode;
	}

	/// <summary>
	/// EMR_SETMITERLIMITレコード
	/// </summary>
	public class EMR_SETMITERLIMIT : Record
	{
		public uint eMiterLimit;	///< [MS-EMF] は整数、wingdi.h は FLOAT(どちらも読む)

		/// <summary>
		/// Values below 0x01000000 are used as integers and others as float bits. Example: 10 gives
		/// 10, and 0x41200000 gives 10.0f.
		/// </summary>
		public override void Play(Graphics g) => Owner.DC.MiterLimit = (eMiterLimit<0x01000000 ? eMiterLimit : BitConverter.ToSingle(BitConverter.GetBytes(eMiterLimit),0));
	}

	/// <summary>
	/// EMR_BEGINPATHレコード
	/// </summary>
	public class EMR_BEGINPATH : Record
	{
		/// <summary>
		/// Drawing records are skipped until ENDPATH.
		/// </summary>
		public override void Play(Graphics g) => Owner.DC.InPath = true;
	}

	/// <summary>
	/// EMR_ENDPATHレコード
	/// </summary>
	public class EMR_ENDPATH : Record
	{
		public override void Play(Graphics g) => Owner.DC.InPath = false;
	}

	/// <summary>
	/// EMR_HEADERレコード
	/// </summary>
	public class EMR_HEADER : Record
	{
		public RECTL rclBounds;
		public RECTL rclFrame;
		public uint dSignature;
		public uint nVersion;
		public uint nBytes;
		public uint nRecords;
		public ushort nHandles;
		public ushort sReserved;
		public uint nDescription;
		public uint offDescription;
		public uint nPalEntries;
		public SIZEL szlDevice;
		public SIZEL szlMillimeters;
	}

	/// <summary>
	/// EMR_SETWINDOWEXTEXレコード
	/// </summary>
	public class EMR_SETWINDOWEXTEX : Record
	{
		public SIZEL szlExtent;

		public override void Play(Graphics g) => Owner.DC.WindowExt = new Size(szlExtent.cx,szlExtent.cy);
	}

	/// <summary>
	/// EMR_SETVIEWPORTEXTEXレコード
	/// </summary>
	public class EMR_SETVIEWPORTEXTEX : Record
	{
		public SIZEL szlExtent;

		public override void Play(Graphics g) => Owner.DC.ViewportExt = new Size(szlExtent.cx,szlExtent.cy);
	}

	/// <summary>
	/// EMR_SETWINDOWORGEXレコード
	/// </summary>
	public class EMR_SETWINDOWORGEX : Record
	{
		public POINTL ptlOrigin;

		public override void Play(Graphics g) => Owner.DC.WindowOrg = new Point(ptlOrigin.x,ptlOrigin.y);
	}

	/// <summary>
	/// EMR_EOFレコード
	/// </summary>
	public class EMR_EOF : Record
	{
	}

	/// <summary>
	/// EMR_SETMAPMODEレコード
	/// </summary>
	public class EMR_SETMAPMODE : Record
	{
		public uint iMode;		///< MAPMODE_xxxx 定数

		public override void Play(Graphics g) => Owner.DC.MapMode = iMode;
	}

	/// <summary>
	/// EMR_SETBKMODEレコード
	/// </summary>
	public class EMR_SETBKMODE : Record
	{
		public uint iMode;		///< BKMODE_xxxx 定数

		/// <summary>
		/// The value is cast unchecked. Anything other than OPAQUE leaves the text background
		/// unfilled.
		/// </summary>
		public override void Play(Graphics g) => Owner.DC.BkMode = (BkMode)iMode;
	}

	/// <summary>
	/// EMR_SETROP2レコード
	/// </summary>
	public class EMR_SETROP2 : Record
	{
		public ROP2 iMode;

		public override void Play(Graphics g) => Owner.DC.Rop2 = iMode;
	}

	/// <summary>
	/// EMR_SETSTRETCHBLTMODEレコード
	/// </summary>
	public class EMR_SETSTRETCHBLTMODE : Record
	{
		public uint iMode;		///<  StretchBLT 操作のためのカラー コンバージョン モード。 

		public override void Play(Graphics g) => Owner.DC.StretchBltMode = iMode;
	}

	/// <summary>
	/// EMR_SETTEXTALIGNレコード
	/// </summary>
	public class EMR_SETTEXTALIGN : Record
	{
		public uint iMode;		///< Specifies text-alignment flags.

		public override void Play(Graphics g) => Owner.DC.TextAlign = iMode;
	}

	/// <summary>
	/// EMR_SETTEXTCOLORレコード
	/// </summary>
	public class EMR_SETTEXTCOLOR : Record
	{
		public uint crColor;		///< Text color

		public override void Play(Graphics g) => Owner.DC.TextColor = DeviceContext.ToColor(crColor);
	}

	/// <summary>
	/// EMR_SETBKCOLORレコード
	/// </summary>
	public class EMR_SETBKCOLOR : Record
	{
		public uint crColor;		///< Background color

		public override void Play(Graphics g) => Owner.DC.BkColor = DeviceContext.ToColor(crColor);
	}

	/// <summary>
	/// EMR_INTERSECTCLIPRECTレコード
	/// </summary>
	public class EMR_INTERSECTCLIPRECT : Record
	{
		public RECTL rclClip;

		/// <summary>
		/// The rectangle is in logical units and is added to the current clip without replacing it.
		/// </summary>
		public override void Play(Graphics g) => Owner.DC.Clip(g,new PointF[][]{DeviceContext.Points(rclClip)},false,false);
	}

	/// <summary>
	/// EMR_RESTOREDCレコード
	/// </summary>
	public class EMR_RESTOREDC : Record
	{
		public int iRelative;

		public override void Play(Graphics g) => Owner.RestoreDC(g,iRelative);
	}

	/// <summary>
	/// EMR_MODIFYWORLDTRANSFORMレコード
	/// </summary>
	public class EMR_MODIFYWORLDTRANSFORM : Record
	{
		public XFORM xform;			///< ワールド変換を変えるための行列
		public uint iMode;			///< 変え方(MWT_IDENTITY=1, MWT_LEFTMULTIPLY=2, MWT_RIGHTMULTIPLY=3, MWT_SET=4)

		public override void Play(Graphics g) => Owner.DC.ModifyWorld(xform,iMode);
	}

	/// <summary>
	/// EMR_SELECTOBJECTレコード
	/// </summary>
	public class EMR_SELECTOBJECT : Record
	{
		public uint ihObject;
		/// <summary>
		/// Internal, so the base Read skips it.
		/// </summary>
		internal uint ObjectType;	///< ihObject を作ったレコードの種類(読み込みのときに決まる。0 は不明)

		public override void Play(Graphics g) => Owner.DC.Select(Owner,ihObject,ObjectType);
	}

	/// <summary>
	/// EMR_SELECTPALETTEレコード
	/// </summary>
	public class EMR_SELECTPALETTE : Record
	{
		public uint ihPal;

		public override void Play(Graphics g) => Owner.DC.Palette = ihPal;
	}
	
	/// <summary>
	/// EMR_DELETEOBJECTレコード
	/// </summary>
	public class EMR_DELETEOBJECT : Record
	{
		public uint ihObject;

		/// <summary>
		/// A font that is already selected stays in the DC after it is deleted.
		/// </summary>
		public override void Play(Graphics g) => Owner.DeleteObject((int)ihObject);
	}

	/// <summary>
	/// EMR_EXTSELECTCLIPRGNレコード
	/// </summary>
	public class EMR_EXTSELECTCLIPRGN : Record
	{
		public uint cbRgnData;
		public int iMode;
		public RGNDATA rgnData;

		/// <summary>
		/// RGN_AND(1) は重ね、RGN_COPY(5) はこの階層のクリップを置き換えます(領域がなければ外すだけ)。
		/// 領域は GDI の記録どおりデバイス単位。RGN_OR, RGN_XOR, RGN_DIFF は PDF のクリップでは表せないので使いません。
		/// </summary>
		public override void Play(Graphics g)
		{
			// The smaller of nCount and the rectangles actually read is used. An empty region
			// under RGN_COPY only removes this level's clip. Under RGN_AND it leaves the clip as
			// it is.
			int n = (cbRgnData==0 || rgnData==null ? 0 : (int)Math.Min(rgnData.rdh.nCount,(uint)rgnData.Count));
			PointF[][] rects = new PointF[n][];
			for(int i=0;i<n;i++)
				rects[i] = DeviceContext.Points(rgnData[i]);
			if(iMode==1 || iMode==5)
				Owner.DC.Clip(g,rects,iMode==5,true);
		}
	}

	/// <summary>
	/// EMR_BITBLTレコード
	/// </summary>
	public class EMR_BITBLT : Record
	{
		public RECTL rclBounds;
		public int xDest;
		public int yDest;
		public int cxDest;
		public int cyDest;
		public uint dwRop;
		public int xSrc;
		public int ySrc;
		public XFORM xformSrc;
		public uint crBkColorSrc;
		public uint iUsageSrc;
		public uint offBmiSrc;
		public uint cbBmiSrc;
		public uint offBitsSrc;
		public uint cbBitsSrc;
		private byte[] m_Dib;				///< BMP ファイルの形にした転送元(なければ null)

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = base.Read(buf,pos,len);
			// pos - 8 is the record start, the base for the offsets.
			m_Dib = ReadDib(buf,pos-8,offBmiSrc,(int)cbBmiSrc,offBitsSrc,(int)cbBitsSrc);
			return readLen;
		}

		/// <summary>
		/// BitBlt does not stretch: the source is cxDest by cyDest, with ySrc counted from the top.
		/// </summary>
		public override void Play(Graphics g) => Owner.DC.Blt(g,m_Dib,new Rectangle(xSrc,ySrc,cxDest,cyDest),false,new RectangleF(xDest,yDest,cxDest,cyDest),dwRop);
	}

	/// <summary>
	/// EMR_EXTCREATEFONTINDIRECTW レコード
	/// </summary>
	public class EMR_EXTCREATEFONTINDIRECTW : Record
	{
		[ObjectID]
		public uint ihFont;					///< The font handle of an existing font object in an enhanced metafile. This value is used in subsequent calls to the SelectObject function.   
		public LOGFONT elfw;				///< A LOGFONT structure that contains font attributes. The elfFullName member of this structure contains the full Unicode name (up to LF_FULLFACESIZE characters) of a font. The elfStyle member contains the font's style (up to LF_FACESIZE characters). The lfFaceName member of the LOGFONT structure contains the Win32 name (LF_FACESIZE characters) of the font.  
		private System.Drawing.Font m_Font;

		/// <summary>
		/// 作ったフォント(Play の後)。大きさは論理単位で、単位は Point(再生中は 1 論理単位を 1 ポイントとして描く)。
		/// </summary>
		public System.Drawing.Font Font
		{
			get{return m_Font;}
		}

		public override void Play(Graphics g)
		{
			if(m_Font==null)
			{
				float emSize = Math.Abs(elfw.lfHeight);
				// Example: lfHeight 0 gives 12. Negative values use their magnitude as the em
				// height.
				if(emSize==0) emSize = 12;	// 0 は既定の大きさ
				System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;

				if(elfw.lfItalic!=0) fs|=System.Drawing.FontStyle.Italic;
				if(elfw.lfStrikeOut!=0) fs|=System.Drawing.FontStyle.Strikeout;
				if(elfw.lfUnderline!=0) fs|=System.Drawing.FontStyle.Underline;
				// Any weight above 400 is bold. Example: 500 is bold.
				if(elfw.lfWeight>400) fs|=System.Drawing.FontStyle.Bold;

				// The font is built once and kept for every later Play. Its size in points equals
				// its size in logical units.
				m_Font = new System.Drawing.Font(elfw.lfFaceName,emSize,fs,System.Drawing.GraphicsUnit.Point,elfw.lfCharSet);

				if(elfw.lfHeight>0)
				{
					// 正の値はセルの高さ(アセント + ディセント)なので em の高さに直す
					FontFamily ff = m_Font.FontFamily;
					int cell = ff.GetCellAscent(FontStyle.Regular)+ff.GetCellDescent(FontStyle.Regular);
					if(cell>0)
					{
						m_Font.Dispose();
						// Example: lfHeight 20, em 2048 and cell 2355 give 20 * 2048 / 2355, about
						// 17.4.
						m_Font = new System.Drawing.Font(elfw.lfFaceName,emSize*ff.GetEmHeight(FontStyle.Regular)/cell,fs,System.Drawing.GraphicsUnit.Point,elfw.lfCharSet);
					}
				}
			}

		}
	}

	/// <summary>
	/// EMR_STRETCHDIBITS レコード
	/// </summary>
	public class EMR_STRETCHDIBITS : Record
	{
		public RECTL rclBounds;
		public int xDest;					///< 転送先の左上指定位置
		public int yDest;					///< 転送先の左上指定位置
		public int xSrc;					///< 転送元の左上指定位置
		public int ySrc;					///< 転送元の左上指定位置
		public int cxSrc;					///< 転送元のビットマップ幅
		public int cySrc;					///< 転送元のビットマップ高さ
		public uint offBmiSrc;				///< 転送元のBITMAPINFOHEADERへのオフセット
		public int cbBmiSrc;				///< 転送元のBITMAPINFOのバイトサイズ
		public uint offBitsSrc;				///< 転送元データへのオフセット
		public int cbBitsSrc;				///< 転送元データのバイトサイズ
		public uint iUsageSrc;				///< The kind of color table provided by Bits. This member can be DIB_RGB_COLORS or DIB_PAL_COLORS.   
		public uint dwRop;					///< The 32-bit raster operation code. 
		public int cxDest;					///< 転送先のビットマップ幅指定
		public int cyDest;					///< 転送先のビットマップ高さ指定
		public BITMAPINFOHEADER BmiSrc;		///< 転送元のBITMAPINFOHEADER
		public byte[] BitsSrc;				///< ビットマップデータ

		private byte[] m_Dib;				///< BMP ファイルの形にした転送元(なければ null)

		public override int Read(byte[] buf, int pos, int len)
		{
			int rec = pos-8;	// オフセットの基点はレコードの先頭
			int readLen = base.Read(buf,pos,len);

			// The sum is taken as long so that a large offBitsSrc cannot overflow.
			if(cbBitsSrc<0 || offBitsSrc+(long)cbBitsSrc>buf.Length-rec)
				throw new ArgumentOutOfRangeException("cbBitsSrc");

			// BITMAPINFOHEADER は offBmiSrc、ビットは色テーブルの後ろの offBitsSrc にある
			if(BmiSrc!=null && cbBmiSrc>=40)
				BmiSrc.Read(buf,rec+(int)offBmiSrc,cbBmiSrc);
			// base.Read filled BmiSrc from the bytes after cyDest. The read at offBmiSrc above
			// replaces those values.
			BitsSrc = new byte[cbBitsSrc];
			Array.Copy(buf,rec+(int)offBitsSrc,BitsSrc,0,cbBitsSrc);
			m_Dib = ReadDib(buf,rec,offBmiSrc,cbBmiSrc,offBitsSrc,cbBitsSrc);
			readLen+=cbBitsSrc;

			return readLen;
		}

		public override void Play(Graphics g)
		{
			// 下から上の DIB(biHeight>0)の ySrc は下から数える
			Owner.DC.Blt(g,m_Dib,new Rectangle(xSrc,ySrc,cxSrc,cySrc),BmiSrc!=null && BmiSrc.biHeight>0,new RectangleF(xDest,yDest,cxDest,cyDest),dwRop);
		}
	}

	/// <summary>
	/// EMR_EXTTEXTOUTW レコード
	/// </summary>
	public class EMR_EXTTEXTOUTW : Record
	{
		public RECTL rclBounds;			///< 外接矩形(論理単位)
		public uint iGraphicsMode;		///< グラフィックスモード
		public float exScale;			///<  Specifies X-coordinates scale for the output. 
		public float eyScale;			///< Specifies Y-coordinates scale for the output.
		public EMRTEXT emrtext;			///< EMRTEXT構造体

		private const uint ETO_OPAQUE = 0x0002;
		private const uint ETO_CLIPPED = 0x0004;

		/// <summary>
		/// 文字列を参照点に文字の配置で置き、文字色で描きます。
		/// 文字ごとの幅(Dx)の合計が PDF のフォントでの幅と 2% より違えば、1 文字ずつ Dx の位置に描きます。
		/// </summary>
		public override void Play(Graphics g)
		{
			DeviceContext dc = Owner.DC;
			string s = emrtext.strText;
			// Inside a path no text is drawn.
			if(dc.InPath || s==null)
				return;

			dc.Apply(g);
			// The state is saved after Apply, so the translate, flip and rotate below are undone
			// by the Restore.
			Graphics.GraphicsState state = g.Save();
			RectangleF rc = RectangleF.FromLTRB(emrtext.rcl.left,emrtext.rcl.top,emrtext.rcl.right,emrtext.rcl.bottom);
			// ETO_OPAQUE fills rcl with BkColor whatever BkMode is.
			if((emrtext.fOptions & ETO_OPAQUE)!=0 && !rc.IsEmpty)
				DeviceContext.FillRect(g,dc.BkColor,rc);
			if((emrtext.fOptions & ETO_CLIPPED)!=0)
				g.SetClip(rc);
			// An empty string still gets the opaque box and the clip.
			if(s.Length==0)
			{
				g.Restore(state);
				return;
			}

			bool created;
			System.Drawing.Font font = dc.GetFont(out created);
			SizeF size = g.MeasureString(s,font);
			int[] dx = emrtext.Dxs;
			float width = size.Width;
			bool each = false;
			if(dx.Length==s.Length)
			{
				float sum = 0;
				foreach(int d in dx) sum+=d;
				// Example: width 200 allows a difference of 4, so a Dx sum of 205 draws per
				// character. Widths below 50 allow 1.
				each = Math.Abs(sum-width)>Math.Max(1f,width*0.02f);
				// When Dx is used, its sum becomes the width for alignment and for moving the
				// current position.
				width = sum;
			}

			// 参照点を原点にし、裏返しの写像でも文字は正立させ、エスケープメントで回す
			bool cp = (dc.TextAlign & DeviceContext.TA_UPDATECP)!=0;
			PointF p = cp ? dc.CurrentPosition : new PointF(emrtext.ptlReference.x,emrtext.ptlReference.y);
			g.TranslateTransform(p.X,p.Y);
			// Text is flipped back upright when the mapping mirrors y, as in metric map modes.
			if(dc.Determinant()<0)
				g.ScaleTransform(1,-1);
			if(dc.Font!=null && dc.Font.elfw.lfEscapement!=0)
				g.RotateTransform(-dc.Font.elfw.lfEscapement/10f);

			uint h = dc.TextAlign & DeviceContext.TA_CENTER;
			uint v = dc.TextAlign & DeviceContext.TA_BASELINE;
			float x = (h==DeviceContext.TA_CENTER ? -width/2 : h==DeviceContext.TA_RIGHT ? -width : 0);
			// Top alignment (0) draws from the reference point. Baseline alignment moves up by the
			// ascent.
			float y = (v==DeviceContext.TA_BASELINE ? -g.GetAscent(font) : v==DeviceContext.TA_BOTTOM ? -size.Height : 0);
			if(dc.BkMode==BkMode.OPAQUE)
				DeviceContext.FillRect(g,dc.BkColor,new RectangleF(x,y,width,size.Height));

			using(SolidBrush brush = new SolidBrush(dc.TextColor))
			{
				for(int i=0;i<s.Length;i++)
				{
					// 1 文字ずつなら Dx の位置に(サロゲート ペアは 2 つで 1 文字)
					int n = (!each ? s.Length : char.IsHighSurrogate(s[i]) && i+1<s.Length ? 2 : 1);
					g.DrawString(s.Substring(i,n),font,brush,new PointF(x,y));
					for(int j=0;j<n && each;j++)
						x+=dx[i+j];
					i+=n-1;
				}
			}
			if(created)
				font.Dispose();
			g.Restore(state);

			// The current position moves right by width for left alignment and left for right
			// alignment. Centered text does not move it.
			if(cp && h!=DeviceContext.TA_CENTER)
				dc.CurrentPosition = new PointF(p.X+(h==DeviceContext.TA_RIGHT ? -width : width),p.Y);
		}
	}

}
