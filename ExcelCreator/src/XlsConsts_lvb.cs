/*
 * Holds the data and native handle wrappers used to lay out sheets for viewing and printing.
 * XlsShape carries one drawing shape's line, fill, text, anchor and image bytes. XlsViewSheet
 * gathers a sheet's page, margin, font, cell and shape lists, and its Clear empties them and
 * disposes canvas images. _hEnhMetafile and _hDC each own one GDI handle and free it through
 * Release, which their finalizers also call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Collections;

namespace ExcelCreator
{
	#region 図形用
	internal class XlsShape
	{
		public ShapeLine	m_ShapeLine;				//図形の線
		public ShapeFill	m_ShapeFill;				//図形の塗り情報
		public ShapeText	m_ShapeText;				//図形のテキスト
		public ShapeObject	m_ShapeObject;				//図形のオートフィルターのドロップダウン
		public xlShapeType	m_nShapeType;				//図形のタイプ
		public int			m_nAngle;					//図形の回転
		public int			m_nYellowPoint1;			//図形の黄色ポイント１
		public int			m_nYellowPoint2;			//図形の黄色ポイント２
		public Rectangle	m_rcRect;					//アンカー
		public Rectangle	m_rectRelative;				//Relative相対位置
		public bool			m_bImage;					//ImageData OffSet
		public byte[]		m_Image;					//図形を構成してるImage
		public Type			imageType;

		/// <summary>
		/// Text and object positions start at -1 rather than 0. Type, angle, both yellow points and
		/// the line and fill styles start at zero, and the image flag starts false. m_Image and
		/// imageType stay null until assigned.
		/// </summary>
		public XlsShape()
		{
			m_ShapeLine			= new ShapeLine();
			m_ShapeFill			= new ShapeFill();
			m_ShapeText			= new ShapeText();
			m_ShapeText.nPos	= -1;
			m_ShapeObject		= new ShapeObject();
			m_ShapeObject.nPos	= -1;
			m_nShapeType		= (xlShapeType)0;
			m_nAngle			= m_nYellowPoint1=m_nYellowPoint2=0;
			m_ShapeLine.nStyle	= m_ShapeFill.nStyle=0;
			m_bImage			= false;
		}
	}
    #endregion
	/// <summary>
	/// EnhancedMetaFile用のハンドルクラス.
	/// </summary>
	internal class _hEnhMetafile
	{
		[DllImport("gdi32.dll", EntryPoint="DeleteEnhMetaFile")]
		private static extern bool DeleteEnhMetaFile(IntPtr hEnhMetaFile);
		/// <summary>
		/// EnhancedMetaFileのハンドル.
		/// </summary>
		private IntPtr m_hEnhMetafile;
		/// <summary>
		/// Wraps a zero handle, so Release and the finalizer skip the delete.
		/// </summary>
		public _hEnhMetafile()
		{
			m_hEnhMetafile	= new System.IntPtr(0);
		}
		/// <summary>
		/// The wrapper takes the handle and deletes it in Release or the finalizer.
		/// </summary>
		public _hEnhMetafile(IntPtr hEnhMetafile)
		{
			m_hEnhMetafile	= hEnhMetafile;
		}
		~_hEnhMetafile()
		{
			Release();
		}
		public System.IntPtr hEnhMetafile
		{
			get
			{
				return m_hEnhMetafile;
			}
		}
		/// <summary>
		/// Deletes only a nonzero handle, then resets it to zero. A second call, such as the
		/// finalizer's after an explicit Release, finds zero and does not delete again.
		/// </summary>
		public void Release()
		{
			if(m_hEnhMetafile!=System.IntPtr.Zero){
				DeleteEnhMetaFile(m_hEnhMetafile);
			}
			m_hEnhMetafile	= new System.IntPtr(0);
		}
	}
	#region 図形用EnhMetaFile
	internal class _hDC
	{
		[DllImport("gdi32.dll", EntryPoint="CreateDC")]
		private static extern IntPtr CreateDC(string strDriver, string strDevice, string strOutput, IntPtr lpInitData);
		
		[DllImport("gdi32.dll", EntryPoint="DeleteDC")]
		private static extern bool DeleteDC(IntPtr hDC);
		
		private IntPtr m_hDC;
		
		public _hDC()
		{
			m_hDC	= new System.IntPtr(0);
		}
		
		/// <summary>
		/// m_hDC starts as zero. A null or empty name creates a display DC; a non-empty name skips
		/// that call and creates a DC with the name as the device. For example, "" gives
		/// CreateDC("DISPLAY", ...), and a printer name P gives CreateDC(null, P, ...). If the
		/// display call fails, the second call runs with the empty name.
		/// </summary>
		public _hDC(string strPrinterName)
		{
			if(strPrinterName==null || strPrinterName.Length==0){
				m_hDC		= CreateDC("DISPLAY", null, null, IntPtr.Zero);
			}

			if(m_hDC==IntPtr.Zero){
				m_hDC		= CreateDC(null, strPrinterName, null, IntPtr.Zero);
			}
		}

		~_hDC()
		{
			Release();
		}

		public System.IntPtr hDC{
			get{
				return m_hDC;
			}
		}
		
		/// <summary>
		/// Same zero-then-skip rule as the metafile Release: repeated calls delete the DC at most
		/// once.
		/// </summary>
		public void Release(){
			if(m_hDC!=System.IntPtr.Zero){
				DeleteDC(m_hDC);
			}
			m_hDC	= new System.IntPtr(0);
		}
	};
    #endregion
	/// <summary>
	/// Summary description for XlsViewSheet.
	/// </summary>
	internal class XlsViewSheet
	{
		/// <summary>
		/// Scaleを入れる.
		/// </summary>
		public int			m_nScale;
		/// <summary>
		/// 上記で設定した印刷ページサイズを入れる.
		/// </summary>
		public int			m_nPaperSize;
		/// <summary>
		/// 現在設定可能な印刷ページサイズを入れる.
		/// </summary>
		public PaperSize	m_PaperSize;
		/// <summary>
		/// ビューの方向.
		/// </summary>
		public int			m_nOrientation;

		public int			m_nResolution;
		public int			m_nAttrCount;
		public int			m_nFontCount;
		public int			m_nHeader;
		public int			m_nFooter;
		public int			m_nPaperWidth;
		public int			m_nPaperHeight;
		public int			m_nPageRectCount;
		public int			m_nDataCount;
		public Rectangle	m_rcMargin;
		public string		m_strSheetName;
		public int			[]m_alWidth;
		public int			[]m_alHeight;
		public ArrayList	m_alPageRect;
		public ArrayList	m_alCellData;
		public ArrayList	m_alAttrInfo;
		public ArrayList	m_alFontInfo;
		public string		m_strHeader;
		public string		m_strFooter;
		public ArrayList	m_alViewCanvas;
		public string		m_strArea;
		public string		m_strDefFontName;
		public double		m_dblDefFontPoint;
		public int			m_nDefFontColor;
		public int			m_nDefFontStyle;
		public int			m_nDefFontULine;
		public Rectangle	m_rcMarginOrg;
		public int			m_nHeaderOrg;
		public int			m_nFooterOrg;
		public int			m_nPaperWidthOrg;
		public int			m_nPaperHeightOrg;
		public int			[]m_alWidthOrg;
		public int			[]m_alHeightOrg;
		public string		m_strPaperName;
		public bool			m_bUserPaper;
		public ArrayList	m_alBreakV;
		public ArrayList	m_alBreakH;
		public ArrayList	m_alXlsShape;
		public int			m_nShapeCount;
		public int			m_nOrder;
		public int			m_nCenter;
		public Point		m_ptOffset;
		public ArrayList	m_alCanvasImage;
		public bool			m_bIsHiddenSheet	= false;
		public bool			m_bIsDspZeros		= false;
		public Rectangle	[]m_rcPrintAreas;
		
		/// <summary>
		/// Creates every list and sets the default font name. The size arrays, their Org copies and
		/// m_rcPrintAreas stay null. m_PaperSize is null until assigned.
		/// </summary>
		public XlsViewSheet(){
			m_alPageRect	= new ArrayList();
			m_alCellData	= new ArrayList();
			m_alAttrInfo	= new ArrayList();
			m_alFontInfo	= new ArrayList();
			m_alViewCanvas	= new ArrayList();
			m_alBreakV		= new ArrayList();
			m_alBreakH		= new ArrayList();
			m_alXlsShape	= new ArrayList();
			m_strDefFontName= "ＭＳ Ｐゴシック";
			m_strPaperName	= "";
			m_bUserPaper	= false;
			m_nShapeCount	= 0;
			m_PaperSize		= null;
			m_ptOffset		= new Point(0, 0);
			m_alCanvasImage = new ArrayList();
		}
		/// <summary>
		/// Empties every list but leaves scalar fields and arrays unchanged. Only canvas images are
		/// disposed; items in the other lists are just removed.
		/// </summary>
		public void Clear(){
			m_alPageRect.Clear();
			m_alCellData.Clear();
			m_alAttrInfo.Clear();
			m_alFontInfo.Clear();
			m_alViewCanvas.Clear();
			m_alBreakV.Clear();
			m_alBreakH.Clear();
			m_alXlsShape.Clear();
			// The list is a public field and may have been set to null.
			if (m_alCanvasImage != null)
			{
				foreach(object oObj in m_alCanvasImage)
				{
					// Chooses by runtime type name, so subclasses with other names fall to the
					// reflection branch.
					switch(oObj.GetType().Name)
					{
						case "Bitmap":
						case"Image":
							System.Drawing.Image image = (System.Drawing.Image)oObj;
							image.Dispose();
							break;
						case "Metafile":
							System.Drawing.Imaging.Metafile metafileImage = (System.Drawing.Imaging.Metafile) oObj;
							metafileImage.Dispose();
							break;
						default:
							// GetMethod finds a public method named Dispose and calls it with no
							// arguments. Any exception, such as from an ambiguous overload or a
							// parameter mismatch, is swallowed so the remaining items are still
							// disposed.
							try
							{
								Type objType = oObj.GetType();
								System.Reflection.MethodInfo mInfo = objType.GetMethod("Dispose");
								if(mInfo != null)
								{
									mInfo.Invoke(oObj, null);
								}
							}catch{}
							break;
					}
				}
				// Runs after the loop, because removing items while enumerating the ArrayList
				// would throw.
				m_alCanvasImage.Clear();
			}
		}
	}
}
