using System;
using System.IO;

namespace ExcelCreator
{
	/// <summary>
	/// 保存したブックを読み直してページに分け、PDF に描きます。
	/// </summary>
	internal class XlsView
	{
		private XlsCreator							m_Owner;

		public LegacyDraw							viewLegacyDraw;

		private string								m_strTitle;
		private string								m_strAuthor;
		private string								m_strSubject;
		private string								m_strCreator;
		private string								m_strProducer;
		private xlImageType							m_ImageType;
		private string[]							m_EmbedFonts;
		private int									m_nQuality;
		private bool								m_bReplaceYenSign;
		private bool								m_bRegacyFontStyle;
		private bool								m_bApplyPrintArea;
		private string								m_strOwnerPassword;
		private string								m_strUserPassword;
		private xlPDFEncryptionType					m_EncryptionType;
		private xlPDFPermit							m_Permit;
		private bool								m_bDrawingImage;

		public XlsView( XlsCreator owner )
		{
			m_Owner = owner;
		}

		public string PDFTitle { set { m_strTitle = value; } }
		public string PDFAuthor { set { m_strAuthor = value; } }
		public string PDFSubject { set { m_strSubject = value; } }
		public string PDFCreator { set { m_strCreator = value; } }
		public string PDFProducer { set { m_strProducer = value; } }
		public xlImageType PDFImageType { set { m_ImageType = value; } }
		public string[] PDFEmbedFonts { set { m_EmbedFonts = value; } }
		public int PDFQuality { set { m_nQuality = value; } }
		public bool PDFIsReplaceYenSign { set { m_bReplaceYenSign = value; } }
		public bool PDFIsRegacyFontStyle { set { m_bRegacyFontStyle = value; } }
		public bool ApplyPrintArea { set { m_bApplyPrintArea = value; } }
		public string OwnerPassword { set { m_strOwnerPassword = value; } }
		public string UserPassword { set { m_strUserPassword = value; } }
		public xlPDFEncryptionType PDFEncryptionType { set { m_EncryptionType = value; } }
		public xlPDFPermit PDFPermit { set { m_Permit = value; } }
		public bool PDFIsDrawingImage { set { m_bDrawingImage = value; } }

		/// <summary>
		/// 選ばれているプリンタ名 (プリンタは使わないので空)
		/// </summary>
		public string GetSelectedPrinter()
		{
			return "";
		}

		/// <summary>
		/// 作業データをすべて閉じます。
		/// </summary>
		public void AllClose()
		{
			TermData( true );
		}

		public void InitViewData( bool reset )
		{
			throw new NotImplementedException();
		}

		public void InitData()
		{
			throw new NotImplementedException();
		}

		public void SetData( string fileName, string password, int sheetNo, string area )
		{
			throw new NotImplementedException();
		}

		public void TermData( bool all )
		{
		}

		public void ViewSavePDF( Stream pdf, int sheetCount )
		{
			throw new NotImplementedException();
		}

		public void DeleteWorkFile()
		{
		}
	}
}
