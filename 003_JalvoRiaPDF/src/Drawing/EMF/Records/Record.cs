using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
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
			get{return m_ObjectID;}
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

			foreach(FieldInfo fi in this.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public))
			{
				int fieldLen = 0;

				object obj = fi.GetValue(this);	// 現在の値を取得

				bool bObjectID = fi.GetCustomAttributes(typeof(ObjectIDAttribute),true).Length>0;

				if(fi.FieldType.BaseType==typeof(Record))
				{
					ConstructorInfo ci = fi.FieldType.GetConstructor(new Type[]{});
					InstanceDescriptor id = new InstanceDescriptor(ci,new ArrayList());
					Record r = (Record)id.Invoke();
					fieldLen = r.Read(buf,pos,len);
					fi.SetValue(this,r);
				}
				else if(fi.FieldType==typeof(byte))
				{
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

					if(fi.FieldType.BaseType==typeof(Record))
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
		public int left;		///< X 座標。This member specifies the logical x-coordinate of the upper-left corner of the rectangle. 
		public int top;			///< Y 座標。This member specifies the logical y-coordinate of the upper-left corner of the rectangle. 
		public int right;		///< X 座標。This member specifies the logical x-coordinate of the lower-right corner of the rectangle. 
		public int bottom;		///< Y 座標。This member specifies the logical y-coordinate of the lower-right corner of the rectangle. 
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
		public uint iType;			///< 地域の種類を指定します。この値は RDH_RECTANGLES でなければなりません。 (=1)
		public uint nCount;			///< 矩形の数
		public uint nRgnSize;		///< The size, in bytes, of the buffer required if the data is to be stored rectangles..
		public RECTL rcBound;		///< エンベロープ矩形を含んでいる RECTL構造体。。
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

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			len-=size;
			readLen+=size;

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
		public int lfHeight;		///< 文字セルまたは文字の高さを指定するなんらかの値
		public int lfWidth;			///< The average width, in logical units, of characters in the requested font. If this value is zero, the font mapper chooses a closest match value. The closest match value is determined by comparing the absolute values of the difference between the current device's aspect ratio and the digitized aspect ratio of available fonts. 
		public int lfEscapement;	///< The angle, in tenths of degrees, between the escapement vector and the x-axis of the device. The escapement vector is parallel to the base line of a row of text. When the graphics mode is set to GM_COMPATIBLE, lfEscapement specifies both the escapement and orientation. You should set lfEscapement and lfOrientation to the same value.
		public int lfOrientation;	///< The angle, in tenths of degrees, between each character's base line and the x-axis of the device.
		public int lfWeight;		///< The weight of the font. This member can be a value from 0 through 1000; however, several of the most common values are: 0, 400 (normal), 700(bold), and 900	
		public byte lfItalic;		///< 斜体にする
		public byte lfUnderline;	///< 下線を引く
		public byte lfStrikeOut;	///< 消し線を引く
		public byte lfCharSet;		///< フォントの文字セットを指定するなんらかの値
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
			int sizeLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			sizeLen+=size;

			m_lfFaceName = System.Text.Encoding.Unicode.GetString(buf,pos,64);
			m_lfFaceName = m_lfFaceName.Substring(0,m_lfFaceName.IndexOf('\0'));
			size = 64+4+4; // 文字列+pad+NULLが末尾に入る
			sizeLen +=size;

			return sizeLen;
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
			get{return (int[])m_Dxs.ToArray(typeof(int));}
		}

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			readLen+=size;

			if(nChars<0 || nChars>(buf.Length-pos)/2)
				throw new ArgumentOutOfRangeException("nChars");

			m_strText = System.Text.Encoding.Unicode.GetString(buf,pos,nChars*2);
			size = nChars*2+2;
			pos+=size;
			readLen+=size;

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
		public uint biSizeImage;		///< ByteMap Arrayを持つイメージのBufferサイズ指定（but to be set as "0" in the case of BI_RGB) 
		public int biXPelsPerMeter;		///< 水平方向のResolution（ワールド座標当り）
		public int biYPelsPerMeter;		///< 垂直方向のResolution（ワールド座標当り）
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
	}

	/// <summary>
	/// EMR_POLYPOLYGONレコード
	/// </summary>
	public class EMR_POLYPOLYGON : Record
	{
		public RECTL rclBounds;		///< 包含する RECTLストラクチャを識別します。この範囲寸法は、論理単位です。
		public uint nPolys;			///< The number of polygons. 
		public uint cpts;			///< The total number of points in all polygons.
		public uint[] aPolyCounts;	///< アレイ内それぞれのポリゴンが、頂点の数を有する nPolysDWORDの配列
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
	}

	/// <summary>
	/// EMR_POLYPOLYGON16レコード
	/// </summary>
	public class EMR_POLYPOLYGON16 : Record
	{
		public RECTL rclBounds;		///< 包含する RECTLストラクチャを識別します。この範囲寸法は、論理単位です。
		public uint nPolys;			///< The number of polygons. 
		public uint cpts;			///< The total number of points in all polygons.
		public uint[] aPolyCounts;	///< アレイ内それぞれのポリゴンが、頂点の数を有する nPolysDWORDの配列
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
	}

	/// <summary>
	/// EMR_SETPOLYFILLMODEレコード
	/// </summary>
	public class EMR_SETPOLYFILLMODE : Record
	{
		public uint iMode;
	}

	/// <summary>
	/// EMR_SAVEDCレコード
	/// </summary>
	public class EMR_SAVEDC : Record
	{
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
	}

	/// <summary>
	/// EMR_SETMITERLIMITレコード
	/// </summary>
	public class EMR_SETMITERLIMIT : Record
	{
	}

	/// <summary>
	/// EMR_BEGINPATHレコード
	/// </summary>
	public class EMR_BEGINPATH : Record
	{
	}

	/// <summary>
	/// EMR_ENDPATHレコード
	/// </summary>
	public class EMR_ENDPATH : Record
	{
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
	}

	/// <summary>
	/// EMR_SETVIEWPORTEXTEXレコード
	/// </summary>
	public class EMR_SETVIEWPORTEXTEX : Record
	{
		public SIZEL szlExtent;
	}

	/// <summary>
	/// EMR_SETWINDOWORGEXレコード
	/// </summary>
	public class EMR_SETWINDOWORGEX : Record
	{
		public POINTL ptlOrigin;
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
	}

	/// <summary>
	/// EMR_SETBKMODEレコード
	/// </summary>
	public class EMR_SETBKMODE : Record
	{
		public uint iMode;		///< BKMODE_xxxx 定数
	}

	/// <summary>
	/// EMR_SETROP2レコード
	/// </summary>
	public class EMR_SETROP2 : Record
	{
		public ROP2 iMode;
	}

	/// <summary>
	/// EMR_SETSTRETCHBLTMODEレコード
	/// </summary>
	public class EMR_SETSTRETCHBLTMODE : Record
	{
		public uint iMode;		///<  StretchBLT 操作のためのカラー コンバージョン モード。 
	}

	/// <summary>
	/// EMR_SETTEXTALIGNレコード
	/// </summary>
	public class EMR_SETTEXTALIGN : Record
	{
		public uint iMode;		///< Specifies text-alignment flags.
	}

	/// <summary>
	/// EMR_SETTEXTCOLORレコード
	/// </summary>
	public class EMR_SETTEXTCOLOR : Record
	{
		public uint crColor;		///< Text color
	}

	/// <summary>
	/// EMR_SETBKCOLORレコード
	/// </summary>
	public class EMR_SETBKCOLOR : Record
	{
		public uint crColor;		///< Background color
	}

	/// <summary>
	/// EMR_INTERSECTCLIPRECTレコード
	/// </summary>
	public class EMR_INTERSECTCLIPRECT : Record
	{
		public RECTL rclClip;
	}

	/// <summary>
	/// EMR_RESTOREDCレコード
	/// </summary>
	public class EMR_RESTOREDC : Record
	{
		public int iRelative;
	}

	/// <summary>
	/// EMR_MODIFYWORLDTRANSFORMレコード
	/// </summary>
	public class EMR_MODIFYWORLDTRANSFORM : Record
	{
		public XFORM xform;			///< 変換の型と解釈に基づいて世界変換行列を変更する。。
		public uint iMode;			///< 転送試験モード。このメンバーはモードの 1 つを指定します。
	}

	/// <summary>
	/// EMR_SELECTOBJECTレコード
	/// </summary>
	public class EMR_SELECTOBJECT : Record
	{
		public uint ihObject;
	}

	/// <summary>
	/// EMR_SELECTPALETTEレコード
	/// </summary>
	public class EMR_SELECTPALETTE : Record
	{
		public uint ihPal;
	}
	
	/// <summary>
	/// EMR_DELETEOBJECTレコード
	/// </summary>
	public class EMR_DELETEOBJECT : Record
	{
		public uint ihObject;
	}

	/// <summary>
	/// EMR_EXTSELECTCLIPRGNレコード
	/// </summary>
	public class EMR_EXTSELECTCLIPRGN : Record
	{
		public uint cbRgnData;
		public int iMode;
		public RGNDATA rgnData;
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

		public override void Play(Graphics g)
		{
			if(m_Font==null)
			{
				float emSize = Math.Abs(elfw.lfHeight);
				System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;

				if(elfw.lfItalic!=0) fs|=System.Drawing.FontStyle.Italic;
				if(elfw.lfStrikeOut!=0) fs|=System.Drawing.FontStyle.Strikeout;
				if(elfw.lfUnderline!=0) fs|=System.Drawing.FontStyle.Underline;
				if(elfw.lfWeight>400) fs|=System.Drawing.FontStyle.Bold;

				m_Font = new System.Drawing.Font(elfw.lfFaceName,emSize,fs,System.Drawing.GraphicsUnit.Pixel,(byte)elfw.lfCharSet);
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

		public override int Read(byte[] buf, int pos, int len)
		{
			int readLen = 0;
			int size = base.Read(buf,pos,len);
			pos+=size;
			readLen+=size;

			if(cbBitsSrc<0 || cbBitsSrc>buf.Length-pos)
				throw new ArgumentOutOfRangeException("cbBitsSrc");

			BitsSrc = new byte[cbBitsSrc];
			Array.Copy(buf,pos,BitsSrc,0,cbBitsSrc);
			pos+=cbBitsSrc;
			readLen+=cbBitsSrc;

			return readLen;
		}
	}

	/// <summary>
	/// EMR_EXTTEXTOUTW レコード
	/// </summary>
	public class EMR_EXTTEXTOUTW : Record
	{
		public RECTL rclBounds;			///< 包含する RECTLストラクチャを識別します。この範囲寸法は、論理単位です。
		public uint iGraphicsMode;		///< グラフィックスモード
		public float exScale;			///<  Specifies X-coordinates scale for the output. 
		public float eyScale;			///< Specifies Y-coordinates scale for the output.
		public EMRTEXT emrtext;			///< EMRTEXT構造体
	}

}
