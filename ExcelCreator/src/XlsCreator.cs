/*
 * Wraps a workbook engine held in m_XlsCrt as a designer component. Nearly every public member
 * forwards to the engine and then copies the engine's ErrorNo into m_nErrorNo through SetError,
 * which raises the Error event for any code other than errNoError. Books are opened in one of two
 * ways: the plain methods keep one handle in m_hBook and reset it to -1 on close, while the Ex
 * methods address a book by a 32-bit ID that is passed to SelectBook before each close. The PDF
 * close paths read the book's file name and sheet count, close the book, and then load that file
 * into m_XlsView to render pages into a stream. Cell and Pos set the engine's current position and
 * return one shared XlsCell, and the internal PDF properties forward their settings to the view.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Globalization;
using XlsCrtR;
namespace ExcelCreator
{
	/// <summary>
	/// utility component for Excel Editing.
	/// </summary>
	[ToolboxBitmap(typeof(XlsCreator))]
	public class XlsCreator : System.ComponentModel.Component
	{
#region private inner instance
		/// <summary>
		/// XlsCrt
		/// </summary>
		private XlsCrt								m_XlsCrt;
		/// <summary>
		/// XlsView
		/// </summary>
		private XlsView								m_XlsView;
        /// <summary>
        /// XlsCell
        /// </summary>
        private XlsCell                             m_XlsCell;
		/// <summary>
		/// XlsPDFOption
		/// </summary>
		private XlsPDFOption						m_XlsPDFOption;
		/// <summary>
		/// Threading Flag
		/// </summary>
		private bool								m_bDoubleMode;
		/// <summary>
		/// OverFit Flag
		/// </summary>
		private bool								m_bOverFit;
		/// <summary>
		/// Error Code
		/// </summary>
		private xlErrorNo							m_nErrorNo;
		/// <summary>
		/// Error Message
		/// </summary>
		private string								m_strErrorMessage;
		/// <summary>
		/// Progress Dialog
		/// </summary>
		private bool								m_bProgressDialog = false;
		/// <summary>
		/// Handle returned by the last plain CreateBook, ReadBook or OpenBook call. A value of -1
		/// means no book is open through these methods, and every plain CloseBook overload returns
		/// at once on a negative value. The Ex methods never read or change it.
		/// </summary>
		private int									m_hBook;
		/// <summary>
		/// Local copy of the temporary folder path, kept so TempPath can be read back; the setter
		/// writes the same value to the engine.
		/// </summary>
		private string								m_strTempPath;
		/// <summary>
		/// Holds the last path given to LogFilePath; the path is also sent to the engine, and no
		/// getter exposes it.
		/// </summary>
		private string								m_strLogFilePath = "";
		/// <summary>
		/// Only stored and returned through ScaleMode in this class; Initialize starts it at
		/// Millimeter.
		/// </summary>
		private ScaleMode							m_scaleMode;
		/// <summary>
		/// Progress form that SetProgress updates when ProgressDialog is true. It starts null, so
		/// it has to be assigned before progress is reported in dialog mode.
		/// </summary>
		internal frmProgress						m_Progress = null;
		/// <summary>
		/// Container created in InitializeComponent and disposed only on the disposing path of
		/// Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
#endregion

		/// <summary>
		/// Release unmanaged resources
		/// </summary> 
        override protected void Dispose( bool disposing )
        {
			// The view is closed on every Dispose call, including the finalizer path where
			// disposing is false, and it is closed before the engine is released.
			m_XlsView.AllClose();
			// Initialize builds m_XlsCrt only outside design mode, so it is released only under
			// the same condition.
			if( ! DesignMode )
			{
				// No entry in design mode.
				m_XlsCrt.Dispose();
			}
			// Child components are released only when called through Dispose(), not from the
			// finalizer.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
        }
		
		/// <summary>
		/// initializes the component.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
        }
		
		/// <summary>
		/// occurs when an error has occurred.
		/// </summary>
        public event XlsCreatorEventHandler Error;
		
		/// <summary>
		/// occurs during the execution of a queued event.
		/// </summary>
		public event XlsCreatorProgressHandler Progress;
		
		/// <summary>
		/// fires the Error event.
		/// </summary>
		protected virtual void OnError( XlsCreatorEventArgs e )
		{
			// With no handler attached nothing is raised, and a failure is then visible only
			// through ErrorNo and ErrorMessage.
			if( Error != null )
			{
				Error( this, e );
			}
		}

		/// <summary>
		/// fires the Progress event.
		/// </summary>
		protected virtual void OnProgress( XlsCreatorProgressArgs e )
		{
			// With no handler attached, SetProgress reads Stop from event args that nobody has
			// changed.
			if( Progress != null )
			{
				Progress( this, e );
			}
		}

		/// <summary>
		/// constructor of the class.
		/// </summary>
		public XlsCreator()
		{
			// Standard of Windows Forms Designer support
			InitializeComponent();
			// Runs after the container exists; it builds the engine, view, cell and PDF option
			// objects and sets the default state.
			Initialize();
		}

		/// <summary>
		/// constructor of the class.
		/// </summary>
		public XlsCreator( System.ComponentModel.IContainer container )
		{
			// Necessary for the UI Designer.
			container.Add( this );
			InitializeComponent();
			Initialize();
		}
		
		private void Initialize()
		{
			// The engine is built only at run time, matching the guard in Dispose.
			if( ! DesignMode )
			{
				// No entry in design mode.
				m_XlsCrt = new XlsCrt( 0x2FBCF525, typeof( XlsCreator ) );
			}
			// The view, cell and PDF option objects each get a reference back to this component.
			m_XlsView = new XlsView( this );
            m_XlsCell = new XlsCell( this );
			m_XlsPDFOption = new XlsPDFOption( this );
			m_bDoubleMode = false;
			m_bProgressDialog = false;
			m_bOverFit = false;
			m_strErrorMessage = "";
			m_nErrorNo = xlErrorNo.errNoError;
			// Marks that no book is open through the plain methods, so a CloseBook before any open
			// does nothing.
			m_hBook = -1;
			m_strTempPath = "";
			m_scaleMode = ScaleMode.Millimeter;
		}
		
        /// <summary>
        /// Stores the engine's handle in m_hBook so the plain CloseBook overloads act on this book,
        /// then records the engine's error code. The value is stored even when it is negative, and
        /// a negative value makes later CloseBook calls return without doing anything.
        /// </summary>
        public int CreateBook(string strFileName, int sheetmax, xlVersion version)
        {
			m_hBook = m_XlsCrt.CreateBook( strFileName, sheetmax, version );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
        }

        public int ReadBook(string strFileName)
        {
			m_hBook = m_XlsCrt.ReadBook( strFileName );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
        }

        /// <summary>
        /// Same handle-and-error pattern as CreateBook. A new handle overwrites m_hBook without
        /// closing the book it held before.
        /// </summary>
        public int OpenBook(string strFileName, string strOverlay)
        {
            m_hBook = m_XlsCrt.OpenBook( strFileName, strOverlay );
		    SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
        }

		/// <summary>
		/// Alias for OpenBookEmbed with the template supplied as a byte array.
		/// </summary>
		public int OpenBook( string outputFileName, byte[] templateBinary )
		{
			return OpenBookEmbed( outputFileName, templateBinary );
		}

		/// <summary>
		/// Alias for OpenBookEmbed with the template supplied as a stream.
		/// </summary>
		public int OpenBook( string outputFileName, Stream templateStream )
		{
			return OpenBookEmbed( outputFileName, templateStream );
		}

		public int OpenBookEmbed( string strFileName, byte[] bytes )
		{
			m_hBook = m_XlsCrt.OpenBookEmbed( strFileName, bytes );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
		}

		public int OpenBookEmbed( string strFileName, Stream stream )
		{
			m_hBook = m_XlsCrt.OpenBookEmbed( strFileName, stream );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
		}

        /// <summary>
        /// m_hBook is cleared before the engine call, so the component counts the book as closed
        /// even if the engine then reports an error; a second call returns immediately.
        /// SelectBook(0) points the engine at its default book before closing.
        /// </summary>
        public void CloseBook(bool mode)
        {
			if( m_hBook < 0 )
				return;

			m_hBook = -1;
			// set book pointer to default.
			m_XlsCrt.SelectBook( 0 );
			// close
			m_XlsCrt.CloseBook( mode );
			
			SetError( m_XlsCrt.ErrorNo );
        }

		#region For double book
		/// <summary>
		/// These overloads take no output file name but store the handle in m_hBook exactly like
		/// the single-book methods.
		/// </summary>
		public int CreateBook( int sheetmax, xlVersion version )
		{
			m_hBook = m_XlsCrt.CreateBook( sheetmax, version );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
		}

        public int OpenBook(string strOverlay)
        {
            m_hBook = m_XlsCrt.OpenBook(strOverlay);
		    SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
        }

		/// <summary>
		/// Alias for OpenBookEmbed(byte[]).
		/// </summary>
		public int OpenBook( byte[] templateBinary )
		{
			return OpenBookEmbed( templateBinary );
		}

		/// <summary>
		/// Alias for OpenBookEmbed(Stream).
		/// </summary>
		public int OpenBook( Stream templateStream )
		{
			return OpenBookEmbed( templateStream );
		}

		public int OpenBookEmbed( byte[] bytes )
		{
			m_hBook = m_XlsCrt.OpenBookEmbed( bytes );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
		}

		public int OpenBookEmbed( Stream stream )
		{
			m_hBook = m_XlsCrt.OpenBookEmbed( stream );
			SetError( m_XlsCrt.ErrorNo );
			return m_hBook;
		}

        /// <summary>
        /// Closes the current plain book and writes it through stream. The file name and stream
        /// flag are read after SelectBook(0) and before the close, because they are needed
        /// afterwards. When the engine reports the book as stream-backed, that file is deleted
        /// after closing.
        /// </summary>
        public void CloseBook( bool mode, Stream stream )
        {
			if( m_hBook < 0 )
				return;

			m_hBook = -1;
			// set book pointer to default.
			m_XlsCrt.SelectBook( 0 );

			string		strFileName	= m_XlsCrt.GetFileName();
			bool		bIsStream	= m_XlsCrt.IsStream;

			// close
			m_XlsCrt.CloseBook( mode, stream );
			
			// A failed delete is ignored: the file stays on disk, no error code is set and Error
			// is not raised, so ErrorNo reflects only the close.
			try
			{
				if( bIsStream )
					File.Delete( strFileName );
			}
			catch
			{
			}
			SetError( m_XlsCrt.ErrorNo );
        }
		#endregion

		#region
		/// <summary>
		/// One Thread Method
		/// </summary>
		public int CreateBookEx( string strFileName, int sheetmax, xlVersion version, ref uint pID )
		{
			// Returns the engine's result and fills pID with the book ID. m_hBook is not changed,
			// so later closes must address this book by ID through CloseBookEx.
			int nRet = m_XlsCrt.CreateBookEx( strFileName, sheetmax, version, ref pID );
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// The engine takes a uint by reference, so a local uint receives the ID and is then
		/// widened into pID. The incoming pID value is ignored.
		/// </summary>
		public int CreateBookEx( string strFileName, int sheetmax, xlVersion version, ref ulong pID )
		{
			uint	pTempID = 0;
			int		nRet = m_XlsCrt.CreateBookEx( strFileName, sheetmax, version, ref pTempID );
			pID = pTempID;
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>      
        public int ReadBookEx(string strFileName, ref uint pID)
        {
			// Unlike the other open methods, this one casts the engine's return value itself to
			// xlErrorNo and records it, instead of reading ErrorNo. The caller gets back that same
			// number.
			int nRet = m_XlsCrt.ReadBookEx( strFileName, ref pID );
			SetError( (xlErrorNo)nRet );
			return nRet;
        }

		/// <summary>
		/// ulong form of ReadBookEx; the ID is returned through a local uint, and the return value
		/// is again recorded as the error code.
		/// </summary>
		public int ReadBookEx( string strFileName, ref ulong pID )
		{
			uint	pTempID = 0;
			int		nRet = m_XlsCrt.ReadBookEx( strFileName, ref pTempID );
			pID = pTempID;
			SetError( (xlErrorNo)nRet );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>       
        public int OpenBookEx(string strFileName, string strOverlay, ref uint pID)
        {
			int nRet = m_XlsCrt.OpenBookEx( strFileName, strOverlay, ref pID );
		    SetError( m_XlsCrt.ErrorNo );
			return nRet;
        }

		/// <summary>
		/// ulong wrapper that narrows and widens the ID through a local uint, like CreateBookEx.
		/// </summary>
		public int OpenBookEx( string strFileName, string strOverlay, ref ulong pID )
		{
			uint	pTempID = 0;
			int nRet = m_XlsCrt.OpenBookEx( strFileName, strOverlay, ref pTempID );
			pID = pTempID;
		    SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// Alias for OpenBookEmbedEx with a byte-array template and a ulong ID.
		/// </summary>
		public int OpenBookEx( string outputFileName, byte[] templateBinary, ref ulong pID )
		{
			return OpenBookEmbedEx( outputFileName, templateBinary, ref pID );
		}

		/// <summary>
		/// Alias for OpenBookEmbedEx with a stream template and a ulong ID.
		/// </summary>
		public int OpenBookEx( string outputFileName, Stream templateStream, ref ulong pID )
		{
			return OpenBookEmbedEx( outputFileName, templateStream, ref pID );
		}

		public int OpenBookEmbedEx( string strFileName, byte[] bytes, ref uint pID)
		{
			int nRet = m_XlsCrt.OpenBookEmbedEx( strFileName, bytes, ref pID );
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// The ID comes back through a local uint that starts at 0, so the caller's pID value is
		/// not passed in.
		/// </summary>
		public int OpenBookEmbedEx( string strFileName, byte[] bytes, ref ulong pID )
		{
			uint	pTempID = 0;
			int		nRet = m_XlsCrt.OpenBookEmbedEx( strFileName, bytes, ref pTempID );
			pID = pTempID;
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		public int OpenBookEmbedEx( string strFileName, Stream stream, ref uint pID )
		{
			int nRet = m_XlsCrt.OpenBookEmbedEx( strFileName, stream, ref pID );
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// This overload seeds the local ID from pID, keeping only its low 32 bits, while the
		/// byte-array ulong overload starts from 0. In both cases the engine's value then replaces
		/// pID.
		/// </summary>
		public int OpenBookEmbedEx( string strFileName, Stream stream, ref ulong pID )
		{
			uint	pTempID = (uint)pID;
			int		nRet = m_XlsCrt.OpenBookEmbedEx( strFileName, stream, ref pTempID );
			pID = pTempID;
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
        public void CloseBookEx(bool mode, uint uiID)
        {
			// The book is selected before closing so that it is the engine's current book, and
			// uiID is also passed to CloseBookEx itself.
			m_XlsCrt.SelectBook( uiID );     
			// close
			m_XlsCrt.CloseBookEx( mode, uiID );
			SetError( m_XlsCrt.ErrorNo );
        }

		public void CloseBookEx( bool mode, ulong uiID )
		{
			// The cast keeps only the low 32 bits of the ID; for example, 0x100000005 selects ID
			// 5.
			uint pTempID = (uint)uiID;
			m_XlsCrt.SelectBook( pTempID );     
			// close
			m_XlsCrt.CloseBookEx( mode, pTempID );
			SetError( m_XlsCrt.ErrorNo );
		}

		#region Double book
		/// <summary>
		/// One Thread Method
		/// </summary>
		public int CreateBookEx( int sheetmax, xlVersion version, ref uint pID )
		{
			int nRet = m_XlsCrt.CreateBookEx( sheetmax, version, ref pID );
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
        public int OpenBookEx(string strOverlay, ref uint pID)
        {
			int nRet = m_XlsCrt.OpenBookEx( strOverlay, ref pID );
		    SetError( m_XlsCrt.ErrorNo );
			return nRet;
        }

		/// <summary>
		/// One Thread Method
		/// </summary>
		public int OpenBookEx( byte[] bytes, ref ulong pID )
		{
			// Forwards to a private helper that returns the ID through a local uint.
			return OpenBookEmbedEx( bytes, ref pID );
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public int OpenBookEx( Stream stream, ref ulong pID )
		{
			// Forwards to a private helper that returns the ID through a local uint.
			return OpenBookEmbedEx( stream, ref pID );
		}

		/// <summary>
		/// Helper behind OpenBookEx(byte[], ref ulong). The local ID starts at 0 and is widened
		/// into pID after the engine call.
		/// </summary>
		private int OpenBookEmbedEx( byte[] bytes, ref ulong pID )
		{
			uint	pTempID = 0;
			int		nRet = m_XlsCrt.OpenBookEmbedEx( bytes, ref pTempID );
			pID = pTempID;
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public int OpenBookEmbedEx( byte[] bytes, ref uint pID)
		{
			int nRet = m_XlsCrt.OpenBookEmbedEx( bytes, ref pID );
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// Helper behind OpenBookEx(Stream, ref ulong), with the same zero-seeded local ID as the
		/// byte-array helper.
		/// </summary>
		private int OpenBookEmbedEx( Stream stream, ref ulong pID )
		{
			uint	pTempID = 0;
			int		nRet = m_XlsCrt.OpenBookEmbedEx( stream, ref pTempID );
			pID = pTempID;
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public int OpenBookEmbedEx( Stream stream, ref uint pID )
		{
			int nRet = m_XlsCrt.OpenBookEmbedEx( stream, ref pID );
			SetError( m_XlsCrt.ErrorNo );
			return nRet;
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public void CloseBookEx( bool mode, ulong uiID, Stream stream )
		{
			// Narrows the ID to 32 bits and forwards to the uint overload.
			CloseBookEx( mode, (uint)uiID, stream );
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public void CloseBookEx( bool mode, uint uiID, Stream stream )
		{
			// Same select-then-close order as CloseBookEx(bool, uint), with the workbook written
			// through stream.
			m_XlsCrt.SelectBook( uiID );     

			// close
			m_XlsCrt.CloseBookEx( mode, uiID, stream );
			SetError( m_XlsCrt.ErrorNo );
		}
		#endregion
		#endregion

		#region Save as PDF
		/// <summary>
		/// Closes the current plain book and, when mode is true, renders it to a PDF file at
		/// strPDFName. The file is created before anything is closed. If creation fails, the error
		/// is set and the method returns with m_hBook unchanged, so the book stays open for another
		/// attempt. FileMode.Create replaces any existing file of that name.
		/// </summary>
		public void CloseBook( bool mode, string strPDFName, bool bDelete )
		{
			if( m_hBook < 0 )
				return;

			FileStream fs = null;
			try
			{
				// When mode is false no file is created and fs stays null; _CloseBook then skips
				// PDF output, so the null stream is accepted.
				if( mode )
				{
					fs = new FileStream( strPDFName, FileMode.Create );
				}
			}
			catch( ArgumentException )
			{
				// An ArgumentException, such as from an empty path or one with invalid characters,
				// maps to errInvalidFileName; any other failure maps to errSaveAbort.
				SetError( xlErrorNo.errInvalidFileName );
				return;
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			// From here on the book counts as closed, whatever _CloseBook reports.
			m_hBook = -1;
			// A uiID of 0 with bID false makes _CloseBook select the default book and use the
			// engine's plain close.
			bool bClosed = _CloseBook( mode, bDelete, 0, false, fs );
			try
			{
				// Closing the file flushes the rendered PDF to disk; a failure here is reported as
				// errSaveAbort and replaces any earlier code.
				if( fs != null )
					fs.Close();
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			// _CloseBook returns true only when no error was recorded. In that case the code is
			// refreshed from the engine; otherwise the error _CloseBook set is kept.
			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// Stream variant of the PDF close: no stream is created or closed in this method. When
		/// mode is true and strm is null, _CloseBook reports errSaveAbort.
		/// </summary>
		public void CloseBook( bool mode, Stream strm, bool bDelete )
		{
			if( m_hBook < 0 )
				return;

			m_hBook = -1;
			bool bClosed = _CloseBook( mode, bDelete, 0, false, strm );
			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// One Thread Method Save as Local File
		/// </summary>
		public void CloseBookEx( bool mode, uint uiID, string strPDFName, bool bDelete )
		{
			// The ID is selected first so that GetOpenMode describes that book. A negative mode
			// returns without setting any error code.
			m_XlsCrt.SelectBook( uiID );     
			if( m_XlsCrt.GetOpenMode() < 0 )
				return;

			FileStream fs = null;
			try
			{
				if( mode )
				{
					fs = new FileStream( strPDFName, FileMode.Create );
				}
			}
			catch( ArgumentException )
			{
				SetError( xlErrorNo.errInvalidFileName );
				return;
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			// bID true makes _CloseBook close the book by ID through CloseBookEx.
			bool bClosed = _CloseBook( mode, bDelete, uiID, true, fs );

			try
			{
				if( fs != null )
					fs.Close();
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		public void CloseBookEx( bool mode, ulong uiID, string strPDFName, bool bDelete )
		{
			// Only the low 32 bits of the ID are used for both the select and the close.
			uint pTempID = (uint)uiID;
			m_XlsCrt.SelectBook( pTempID );     
			if( m_XlsCrt.GetOpenMode() < 0 )
				return;

			FileStream fs = null;
			try
			{
				if( mode )
				{
					fs = new FileStream( strPDFName, FileMode.Create );
				}
			}
			catch( ArgumentException )
			{
				SetError( xlErrorNo.errInvalidFileName );
				return;
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			bool bClosed = _CloseBook( mode, bDelete, pTempID, true, fs );

			try
			{
				if( fs != null )
					fs.Close();
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public void CloseBookEx( bool mode, uint uiID, Stream strm, bool bDelete )
		{
			// Same open-mode guard as the file-based overload; the caller supplies the PDF stream.
			m_XlsCrt.SelectBook( uiID );     
			if( m_XlsCrt.GetOpenMode() < 0 )
				return;

			// close
			bool bClosed = _CloseBook( mode, bDelete, uiID, true, strm );
			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public void CloseBookEx( bool mode, ulong uiID, Stream strm, bool bDelete )
		{
			uint pTempID = (uint)uiID;
			m_XlsCrt.SelectBook( pTempID );     
			if( m_XlsCrt.GetOpenMode() < 0 )
				return;

			// close
			bool bClosed = _CloseBook( mode, bDelete, pTempID, true, strm );
			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		#region Double Book
		/// <summary>
		/// Close for a book whose workbook is written to ExcelStream and whose PDF goes to a file.
		/// Unlike the single-book overload, this one creates the PDF file whatever mode is, so
		/// _CloseBook always receives a stream.
		/// </summary>
		public void CloseBook( bool mode, Stream ExcelStream, string strPDFName )
		{
			if( m_hBook < 0 )
				return;

			FileStream fs = null;
			try
			{
				fs = new FileStream( strPDFName, FileMode.Create );
			}
			catch( ArgumentException )
			{
				SetError( xlErrorNo.errInvalidFileName );
				return;
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			m_hBook = -1;
			// This _CloseBook overload renders the PDF whether or not mode is set, and passes mode
			// only to the engine's close.
			bool bClosed = _CloseBook( mode, 0, false, ExcelStream, fs );
			try
			{
				// fs is not null here, because its creation succeeded above.
				fs.Close();
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// Both streams come from the caller, and neither is created or closed in this method.
		/// </summary>
		public void CloseBook( bool mode, Stream ExcelStream, Stream PDFStream )
		{
			if( m_hBook < 0 )
				return;

			m_hBook = -1;
			bool bClosed = _CloseBook( mode, 0, false, ExcelStream, PDFStream );

			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// One Thread Method Save as Local File
		/// </summary>
		public void CloseBookEx( bool mode, ulong uiID, Stream ExcelStream, string strPDFName )
		{
			// Narrows the ID to 32 bits and forwards to the uint overload.
			CloseBookEx( mode, (uint)uiID, ExcelStream, strPDFName );
		}

		/// <summary>
		/// One Thread Method Save as Local File
		/// </summary>
		public void CloseBookEx( bool mode, uint uiID, Stream ExcelStream, string strPDFName )
		{
			// Selecting first lets GetOpenMode reject an ID with no open book before the PDF file
			// is created.
			m_XlsCrt.SelectBook( uiID );     
			if( m_XlsCrt.GetOpenMode() < 0 )
				return;

			FileStream fs = null;
			try
			{
				fs = new FileStream( strPDFName, FileMode.Create );
			}
			catch( ArgumentException )
			{
				SetError( xlErrorNo.errInvalidFileName );
				return;
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			bool bClosed = _CloseBook( mode, uiID, true, ExcelStream, fs );
			try
			{
				fs.Close();
			}
			catch
			{
				SetError( xlErrorNo.errSaveAbort );
				return;
			}

			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public void CloseBookEx( bool mode, ulong uiID, Stream ExcelStream, Stream PDFStream )
		{
			CloseBookEx( mode, (uint)uiID, ExcelStream, PDFStream );
		}

		/// <summary>
		/// One Thread Method
		/// </summary>
		public void CloseBookEx( bool mode, uint uiID, Stream ExcelStream, Stream PDFStream )
		{
			// Same guard as above, with both output streams supplied by the caller.
			m_XlsCrt.SelectBook( uiID );     
			if( m_XlsCrt.GetOpenMode() < 0 )
				return;

			bool bClosed = _CloseBook( mode, uiID, true, ExcelStream, PDFStream );

			if( bClosed ) SetError( m_XlsCrt.ErrorNo );
		}
		#endregion
		#endregion

		#region One Thread Method
		/// <summary>
		/// Selects uiID in the engine and records no error code.
		/// </summary>
		public void SelectBook( uint uiID )
		{
			m_XlsCrt.SelectBook( uiID );     
		}
		public void SelectBook( ulong uiID )
		{
			// Only the low 32 bits of the ID are passed to the engine.
			uint pTempID = (uint)uiID;
			m_XlsCrt.SelectBook( pTempID );     
		}
		#endregion

        /// <summary>
        /// The sheet, row and column edits below share one pattern: call the engine on its current
        /// book, then copy its ErrorNo so that Error fires on failure.
        /// </summary>
        public void AddSheet(int count)
        {
			m_XlsCrt.AddSheet(count);
		    SetError( m_XlsCrt.ErrorNo );
        }

        public void DelSheet(int sheetno, int count)
        {
	        m_XlsCrt.DelSheet(sheetno, count);
		    SetError( m_XlsCrt.ErrorNo );
        }

        public void CopySheet(int sheetno, int insertpos, string sheetname)
        {
	        m_XlsCrt.CopySheet(sheetno, insertpos, sheetname);
		    SetError( m_XlsCrt.ErrorNo );
        }

        /// <summary>
        /// Values go straight to SetMargin2 in the order left, right, top, bottom, header, footer.
        /// No unit conversion happens here, and m_scaleMode is not applied.
        /// </summary>
        public void Margin(int left, int right, int top, int bottom, int header, int footer)
        {
			m_XlsCrt.SetMargin2( left, right, top, bottom, header, footer );
		    SetError( m_XlsCrt.ErrorNo );
        }

        /// <summary>
        /// Each part has CRLF reduced to LF before the engine call; for example, "Page\r\n1"
        /// becomes "Page\n1". A lone CR is left as it is, and a null part throws before anything is
        /// sent.
        /// </summary>
        public void Header(string left, string center, string right)
        {
			string strLeft   = left.Replace("\r\n", "\n");
			string strCenter = center.Replace("\r\n", "\n");
			string strRight  = right.Replace("\r\n", "\n");
			m_XlsCrt.Header(strLeft, strCenter, strRight);
		    SetError( m_XlsCrt.ErrorNo );
        }

		/// <summary>
		/// Same line-ending rule as Header.
		/// </summary>
		public void Footer(string left, string center, string right)
        {
			string strLeft   = left.Replace("\r\n", "\n");
			string strCenter = center.Replace("\r\n", "\n");
			string strRight  = right.Replace("\r\n", "\n");
	        m_XlsCrt.Footer(strLeft, strCenter, strRight);
		    SetError( m_XlsCrt.ErrorNo );
        }

		public void RowDelete(int sy, int count)
		{
			m_XlsCrt.RowDelete( sy, count );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void RowClear(int sy, int count)
		{
			m_XlsCrt.RowClear( sy, count );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void RowInsert(int sy, int count)
		{
			m_XlsCrt.RowInsert( sy, count );
			SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// The copy methods take a source and a destination, while RowPaste and ColumnPaste take
		/// only a destination.
		/// </summary>
		public void RowCopy(int sy, int dy)
		{
			m_XlsCrt.RowCopy( sy, dy );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void RowPaste(int dy)
		{
			m_XlsCrt.RowPaste( dy );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void ColumnDelete(int sx, int count)
		{
			m_XlsCrt.ColumnDelete( sx, count );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void ColumnClear(int sx, int count)
		{
			m_XlsCrt.ColumnClear( sx, count );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void ColumnInsert(int sx, int count)
		{
			m_XlsCrt.ColumnInsert( sx, count );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void ColumnCopy(int sx, int dx)
		{
			m_XlsCrt.ColumnCopy( sx, dx );
			SetError( m_XlsCrt.ErrorNo );
		}

		public void ColumnPaste(int dx)
		{
			m_XlsCrt.ColumnPaste( dx );
			SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// Returns the engine's answer directly and, unlike most members, leaves ErrorNo unchanged.
		/// </summary>
		public bool VarCheck( string strVarName)
		{
			return m_XlsCrt.VarCheck( strVarName );
		}

        /// <summary>
        /// Every Size overload calls SetPageMode2 with orientation, scale, paper kind and a fourth
        /// value. Any argument an overload does not take is passed as -2, and the fourth slot is -2
        /// in all of them.
        /// </summary>
        public void Size(xlOrientation nOrientation, int nScale, PaperKind nPaperSize)
        {
			m_XlsCrt.SetPageMode2( (int)nOrientation, nScale, (int)nPaperSize, -2 );
	        SetError( m_XlsCrt.ErrorNo );
        }

        /// <summary>
        /// Only the paper kind is sent, as its enum integer, with -2 in the other three slots.
        /// </summary>
        public void Size(PaperKind nPaperSize)
        {
			m_XlsCrt.SetPageMode2( -2, -2, (int)nPaperSize, -2 );
	        SetError( m_XlsCrt.ErrorNo );
        }

        public void Size(xlOrientation nOrientation, PaperKind nPaperSize)
        {
			m_XlsCrt.SetPageMode2((int)nOrientation, -2, (int)nPaperSize, -2);
	        SetError( m_XlsCrt.ErrorNo );
        }

        public void Size(int nScale, PaperKind nPaperSize)
        {
			m_XlsCrt.SetPageMode2(-2, nScale, (int)nPaperSize, -2);
	        SetError( m_XlsCrt.ErrorNo );
        }

		/// <summary>
		/// The engine receives Height before Width, together with the printer that m_XlsView
		/// reports as selected.
		/// </summary>
		public void SizeFree( double Width, double Height, string strPaperName )
		{
			m_XlsCrt.SetPaperSize( Height, Width, strPaperName, m_XlsView.GetSelectedPrinter() );
			SetError( m_XlsCrt.ErrorNo );
		}


        public void ResetAllPageBreaks()
        {
	        m_XlsCrt.ResetAllPageBreaks();
		    SetError( m_XlsCrt.ErrorNo );
        }

        public string KeyWord
        {
            set { m_XlsCrt.KeyWord = value; }
        }
		
		/// <summary>
		/// Sets Resource.Culture, which decides the language of the strings ErrorMessage returns.
		/// </summary>
		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public CultureInfo ResourceCulture
		{
            set
            {
                Resource.Culture = value;
            }
		}

        public string Password
        {
            set { m_XlsCrt.Password = value; }
        }

		[ Browsable( false ) ]
		public string TempPath
		{
			get
			{
				return m_strTempPath;
			}
			set
			{
				// The chained assignment stores the value locally for the getter and in the engine
				// in one step.
				m_XlsCrt.TempPath = m_strTempPath = value;
			}
		}

		/// <summary>
		/// Only stored; nothing in this class converts values by this mode.
		/// </summary>
		[ Browsable( false ) ]
		public ScaleMode ScaleMode
		{
            get
            {
                return m_scaleMode;
            }
			set
			{
                m_scaleMode = value;
			}
        }

		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public string LogFilePath
		{
			// Write-only; the path is kept in m_strLogFilePath and sent to the engine.
			set { m_XlsCrt.LogFilePath = m_strLogFilePath = value; }
		}

		[ Browsable( false ) ]
        public int SheetNo
        {
            set
            {
                m_XlsCrt.SheetNo = value;
				SetError( m_XlsCrt.ErrorNo );
            }
        }

		[ Browsable( false ) ]
        public string RefSheet
        {
            set
            {
                m_XlsCrt.RefSheet = value;
				SetError( m_XlsCrt.ErrorNo );
            }
        }

		/// <summary>
		/// Setting the name goes to the engine and records its error; reading returns the engine's
		/// current sheet name.
		/// </summary>
		[ Browsable( false ), ReadOnly( true )]
        public string SheetName
        {
            set
			{
                m_XlsCrt.SheetName = value;
				SetError( m_XlsCrt.ErrorNo );
			}
            get
            {
				return (string)m_XlsCrt.SheetName.Clone();
            }
        }

		[ Browsable( false ) ]
        public int SheetCount
        {
            get
			{
                return m_XlsCrt.SheetCount;
			}
        }

		[ Browsable( false ), ReadOnly( true )]
        public int ActiveSheet
        {
            set
            {
                // Writes made in design mode are ignored, so a value set in the designer never
                // reaches the engine.
                if( ! DesignMode )
                {
                    m_XlsCrt.ActiveSheet = value;
				    SetError( m_XlsCrt.ErrorNo );
                }
            }
            get
            {
				return m_XlsCrt.ActiveSheet;
            }
        }

		[ Browsable( false ), ReadOnly( true )]
        public bool TabSelected
        {
            set
			{
                m_XlsCrt.TabSelected = value;
				SetError( m_XlsCrt.ErrorNo );
			}
            get
            {
				return m_XlsCrt.TabSelected;
            }
        }

		[ Browsable( false ) ]
        public bool IsHiddenSheet
        {
            get
            {
                return m_XlsCrt.IsHiddenSheet;
            }
        }

		/// <summary>
		/// Write-only flag passed to the engine without recording an error code.
		/// </summary>
		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public bool IgnoreChangeNameAddress
		{
			set { m_XlsCrt.IgnoreChangeNameAddress = value; }
		}

		[ Browsable( false ) ]
		public string DefFontName
		{
			set
			{
				m_XlsCrt.DefFontName = value;
				SetError( m_XlsCrt.ErrorNo );
			}
		}

		[ Browsable( false ) ]
		public double DefFontPoint
		{
			set
			{
				m_XlsCrt.DefFontPoint = value;
				SetError( m_XlsCrt.ErrorNo );
			}
		}

		[ Browsable( false ) ]
		public bool ModeGrid
		{
			set
			{
				m_XlsCrt.ModeGrid = value;
				SetError( m_XlsCrt.ErrorNo );
			}
		}

		[ Browsable( false ) ]
		public int Zoom
		{
			set
			{
				m_XlsCrt.Zoom = value;
				SetError( m_XlsCrt.ErrorNo );
			}
		}

		[ Browsable( false ) ]
		public bool ProtectedSheet
		{
			get
			{
				return m_XlsCrt.ProtectedSheet;
			}
		}

		[ Browsable (false) ]
		public bool IsProtectedSheet
		{
			get
			{
				return m_XlsCrt.IsProtectedSheet;
			}
		}

		/// <summary>
		/// Builds the list in two passes: the first counts entries that are non-null with non-empty
		/// text, and the second copies only those. For example, engine values {"A", null, "", "B"}
		/// give {"A", "B"}. The result is null rather than an empty array when the engine returns
		/// null or no entry qualifies.
		/// </summary>
		[ Browsable ( false ) ]
		public string [] RangeNames
		{
			get
			{
                Array objRanges = m_XlsCrt.RangeNames();
                string[] strNames = null;
                if( objRanges != null )
                {
                    int nCount = 0;
                    for( int i = 0 ; i < objRanges.Length ; i++ )
                    {
                        if( ( objRanges.GetValue( i ) != null ) && ( objRanges.GetValue( i ).ToString() != "" ) )
                        {
                            nCount++;
                        }
                    }
                    if( nCount > 0 )
                    {
                        strNames = new string[ nCount ];
                        nCount = 0;
                        for( int i = 0 ; i < objRanges.Length ; i++ )
                        {
                            if( ( objRanges.GetValue( i ) != null ) && ( objRanges.GetValue( i ).ToString() != "" ) )
                            {
                                strNames[ nCount ] = objRanges.GetValue( i ).ToString();
                                nCount++;
                            }
                        }
                    }
                }
                else
                {
                    strNames = null;
                }
                return strNames;
			}
		}
	
		public string SheetName2( int sheetno )
		{
			string name = m_XlsCrt.SheetName2( sheetno );
			return (string)name.Clone();
		}

		public int SheetNo2( string sheetname )
		{
			return m_XlsCrt.SheetNo2( sheetname );
		}

		/// <summary>
		/// Both size queries return the engine's Size unchanged and record no error code.
		/// </summary>
		public Size MaxData( xlPoint pt )
		{
			return m_XlsCrt.MaxData( pt );
		}

		public Size MaxArea( xlPoint pt )
		{
			return m_XlsCrt.MaxArea( pt );
		}

		/// <summary>
		/// The enum is passed to the engine as its integer value.
		/// </summary>
		public xlPageCenter Center
		{
			set
			{
	            m_XlsCrt.SetPrintCenter( (int)value );
				SetError( m_XlsCrt.ErrorNo );
			}
		}

		/// <summary>
		/// Only the last argument varies; the first five are fixed at true, true, true, true and
		/// -2.
		/// </summary>
		public xlPageOrder PageOrder
		{
			set
			{
            	m_XlsCrt.SetSheetMode( true, true, true, true, -2, (int)value );
				SetError( m_XlsCrt.ErrorNo );
			}
		}
		
		public xlVarInsertMode VarInsertMode
		{
			set
			{
				m_XlsCrt.VarInsertMode = value;
			}
		}
		
		/// <summary>
		/// Goes to the view rather than the engine.
		/// </summary>
		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public LegacyDraw LegacyDraw
		{
			set
			{
				m_XlsView.viewLegacyDraw = value;
			}
		}

		public void PrintArea( int sx, int sy, int ex, int ey )
		{
			m_XlsCrt.PrintArea( sx, sy, ex, ey );
			SetError( m_XlsCrt.ErrorNo );
		}
		
		public Size GetVarNamePos( string strVarName, int nIndex )
		{
			Size size = m_XlsCrt.VarNamePos( strVarName, nIndex );
			SetError( m_XlsCrt.ErrorNo );
			return size;
		}

		public Size GetNamePos( string strCellName )
		{
			Size size = m_XlsCrt.NamePos( strCellName );
			SetError( m_XlsCrt.ErrorNo );
			return size;
		}

		/// <summary>
		/// Converts each engine rectangle into a CellPosition. The rectangles carry end coordinates
		/// in Width and Height rather than sizes, which is also how the range methods below build
		/// them. A Width of 255 turns both X values into -1, and a Height of -1 with a Width other
		/// than -1 turns the start Y into -1. For example, (0, 4, 255, 9) becomes (-1, 4, -1, 9),
		/// and (2, 0, 5, -1) becomes (2, -1, 5, -1).
		/// </summary>
		public CellPositionCollection GetRangeAddress( string name )
		{
			Array range = m_XlsCrt.NameRangePos( name );
            CellPositionCollection collection;
            if( range != null )
            {
                collection = new CellPositionCollection( name );
                CellPosition cellPosition = null;
                // foreach casts each element to Rectangle, so every entry in the engine's array
                // must be a Rectangle.
                foreach( System.Drawing.Rectangle rect in range )
                {
                    cellPosition = new CellPosition( ( rect.Width == 255 ) ? -1 : rect.X, ( rect.Height == -1 && rect.Width != -1 ) ? -1 : rect.Y, ( rect.Width == 255 ) ? -1 : rect.Width, rect.Height );
                    collection.Add( cellPosition );
                }
            }
            else
            {
                collection = null;
            }
			// The error code is recorded both when a collection is built and when null is
			// returned.
			SetError( m_XlsCrt.ErrorNo );
            return collection;
		}

		/// <summary>
		/// Rebuilds the engine rectangle from cellPosition by reversing the -1 markers that
		/// GetRangeAddress produces. The end corner is then shifted by modifyX and modifyY. If the
		/// shifted end still lies at or after the start, or the end row is -1, the range is
		/// modified; otherwise the range is deleted. For example, (2, 3, 5, 8) with modifyX of -4
		/// gives end column 1, which is before start column 2, so the range is deleted.
		/// </summary>
		public void ModifyRange( string name, CellPosition cellPosition, int modifyX, int modifyY )
		{
            System.Drawing.Rectangle r;
            System.Drawing.Rectangle rm;
            try
            {
                // A null position or an empty CellAddress is reported as errLocate without calling
                // the engine.
                if( cellPosition != null && cellPosition.CellAddress != "" )
                {
                    int sx = cellPosition.StartX;
                    int sy = cellPosition.StartY;
                    int ex = cellPosition.EndX;
                    int ey = cellPosition.EndY;
                    // The row check runs first, so a position with -1 in all four fields gets only
                    // the row treatment: rows 0 to -1 with its X values kept.
                    if( cellPosition.StartY == -1 && cellPosition.EndY == -1 )
                    {
                        sy = 0;
                        ey = -1;
                    }
                    else if( cellPosition.StartX == -1 && cellPosition.EndX == -1 )
                    {
                        // -1 in both X fields becomes the column span 0 to 255.
                        sx = 0;
                        ex = 255;
                    }
                    r = new System.Drawing.Rectangle( sx, sy, ex, ey );
                    rm = new System.Drawing.Rectangle( r.X, r.Y, r.Width + modifyX, r.Height + modifyY );
                }
                else
                {
                    SetError( xlErrorNo.errLocate );
                    return;
                }
            }
            catch
            {
                // Any exception while reading the position's properties is also reported as
                // errLocate.
                SetError( xlErrorNo.errLocate );
                return;
            }
            // rm.Height == -1 keeps an open-ended row range alive even though -1 is less than its
            // start row.
            if( rm.X <= rm.Width && ( rm.Y <= rm.Height || rm.Height == -1 ) ) m_XlsCrt.ModifyRange( name, r, rm );
            else m_XlsCrt.DeleteRange( name, r );
			SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// Applies the same -1 conversion and errLocate rules as ModifyRange, then adds the
		/// rectangle to the name.
		/// </summary>
		public void AppendRange( string name, CellPosition cellPosition )
		{
            System.Drawing.Rectangle r;
            try
            {
                if( cellPosition != null && cellPosition.CellAddress != "" )
                {
                    int sx = cellPosition.StartX;
                    int sy = cellPosition.StartY;
                    int ex = cellPosition.EndX;
                    int ey = cellPosition.EndY;
                    if( cellPosition.StartY == -1 && cellPosition.EndY == -1 )
                    {
                        sy = 0;
                        ey = -1;
                    }
                    else if( cellPosition.StartX == -1 && cellPosition.EndX == -1 )
                    {
                        sx = 0;
                        ex = 255;
                    }
                    r = new System.Drawing.Rectangle( sx, sy, ex, ey );
                }
                else
                {
                    SetError( xlErrorNo.errLocate );
                    return;
                }
            }
            catch
            {
                SetError( xlErrorNo.errLocate );
                return;
            }
			m_XlsCrt.AppendRange( name, r );
			SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// Applies the same conversion and errLocate rules as ModifyRange, then removes that
		/// rectangle from the name.
		/// </summary>
		public void DeleteRange( string name, CellPosition cellPosition )
		{
            System.Drawing.Rectangle r;
            try
            {
                if( cellPosition != null && cellPosition.CellAddress != "" )
                {
                    int sx = cellPosition.StartX;
                    int sy = cellPosition.StartY;
                    int ex = cellPosition.EndX;
                    int ey = cellPosition.EndY;
                    if( cellPosition.StartY == -1 && cellPosition.EndY == -1 )
                    {
                        sy = 0;
                        ey = -1;
                    }
                    else if( cellPosition.StartX == -1 && cellPosition.EndX == -1 )
                    {
                        sx = 0;
                        ex = 255;
                    }
                    r = new System.Drawing.Rectangle( sx, sy, ex, ey );
                }
                else
                {
                    SetError( xlErrorNo.errLocate );
                    return;
                }
            }
            catch
            {
                SetError( xlErrorNo.errLocate );
                return;
            }
			m_XlsCrt.DeleteRange( name, r );
			SetError( m_XlsCrt.ErrorNo );
		}

		/// <summary>
		/// Passes -2 as the index, unlike the overload that takes one.
		/// </summary>
		public void DeleteName( string name )
		{
			m_XlsCrt.DeleteName( name, -2 );
			SetError( m_XlsCrt.ErrorNo );
		}
		
		public void DeleteName( string name, int index )
		{
			m_XlsCrt.DeleteName( name, index );
			SetError( m_XlsCrt.ErrorNo );
		}
		
		/// <summary>
		/// Asks for the count first and returns null when it is zero, without recording an error
		/// code. Otherwise the engine fills an array of that size, and each rectangle's four values
		/// become a CellPosition.
		/// </summary>
		public CellPositionCollection GetMergeCells()
		{
			int count = m_XlsCrt.GetfMCellCnt();
			if( count == 0 )
				return null;

			System.Drawing.Rectangle[] rects = new System.Drawing.Rectangle[ count ];
			m_XlsCrt.GetfMCellScope( rects, count );
            CellPositionCollection collection = new CellPositionCollection();
            CellPosition cellPosition;
            foreach( System.Drawing.Rectangle rect in rects )
            {
                cellPosition = new CellPosition( rect.X, rect.Y, rect.Width, rect.Height );
                collection.Add( cellPosition );
            }
			SetError( m_XlsCrt.ErrorNo );
			return collection;
		}

		/// <summary>
		/// A null array from the engine gives null, and an empty array gives an empty collection.
		/// Each element is cast to XlsCrtR.CellPositions, whose name and corner fields are copied.
		/// </summary>
		public CellPositionCollection GetVarNames
		{
			get
			{
                Array varNames = m_XlsCrt.GetVarNames();
                CellPositionCollection collection;
                if( varNames != null )
                {
                    collection = new CellPositionCollection();
                    CellPosition cellPosition;
                    int count = varNames.Length;
                    if( count > 0 )
                    {
                        for( int i = 0; i < count; i++ )
                        {
                            XlsCrtR.CellPositions c = (XlsCrtR.CellPositions)varNames.GetValue( i );
                            cellPosition = new CellPosition( c.name, c.sx, c.sy, c.ex, c.ey );
                            collection.Add( cellPosition );
                        }
                    }
                }
                else
                {
                    collection = null;
                }
				SetError( m_XlsCrt.ErrorNo );
                return collection;
			}
		}

		/// <summary>
		/// set this property when locks or changes occur frequently.
		/// </summary>
		public uint WaitTimeout
		{
			set { m_XlsCrt.WaitTimeout = value; }
		}

		public int SharedStringCount
		{
			get
			{
				return m_XlsCrt.SharedStringCount;
			}
		}

		public string SharedStringData( int index )
		{
			string data = m_XlsCrt.SharedStringData( index );
			return (string)data.Clone();
		}

		public int GetDataValidationCount()
		{
			return m_XlsCrt.GetDataValidationCount();
		}

		/// <summary>
		/// Returns null when the engine's entry has no sqref. Otherwise every field is copied and
		/// each sqref rectangle becomes a CellPosition. data is split on commas only for List
		/// validations, so "Yes,No" becomes two items, while "Yes, No" keeps the leading space on "
		/// No". Other types keep the whole text as one item, and a null data leaves validation.data
		/// unset.
		/// </summary>
		public DataValidation GetDataValidation( int index )
		{
			DataValidation validation = null;

			XlsCrtR.DataValidation dv = m_XlsCrt.GetDataValidation( index );
            if( dv.sqref != null )
            {
            	validation = new DataValidation();
				validation.type = (DataValidationType)dv.type;
				validation._operator = (DataValidationOperator)dv._operator;
				validation.allowBlank = dv.allowBlank;
				validation.showInputMessage = dv.showInputMessage;
				validation.showErrorMessage = dv.showErrorMessage;
				validation.min = dv.min;
				validation.max = dv.max;
				validation.promptTitle = dv.promptTitle;
				validation.prompt = dv.prompt;
				validation.errorTitle = dv.errorTitle;
				validation.error = dv.error;
	            validation.cellPositions = new CellPositionCollection();
    	        for( int i = 0 ; i < dv.sqref.Length ; i++ )
    	        {
					validation.cellPositions.Add( new CellPosition( dv.sqref[ i ].X, dv.sqref[ i ].Y, dv.sqref[ i ].Width, dv.sqref[ i ].Height ) );
				}
				if( dv.data != null )
				{
					if( validation.type == DataValidationType.List )
					{
						validation.data = dv.data.Split( new char[1] { ',' } );
					}
					else
					{
						validation.data = new string[ 1 ] { dv.data };
					}
				}
			}

			return validation;
		}
		
		/// <summary>
		/// Cell, CellOff, Pos and PosOff set the engine's target and all return the same m_XlsCell
		/// instance, so a reference kept from an earlier call is the same object that is returned
		/// now. None of them records an error code.
		/// </summary>
		public XlsCell Cell( string cell )
		{
			m_XlsCrt.Cell( cell );

			return m_XlsCell;
		}

		public XlsCell Cell( string cell, int cx, int cy )
		{
			m_XlsCrt.Cell( cell, cx, cy );

			return m_XlsCell;
		}

		public XlsCell CellOff( string cell, int cx, int cy )
		{
			m_XlsCrt.CellOff( cell, cx, cy );

			return m_XlsCell;
		}

		public XlsCell Pos( int sx, int sy )
		{
			m_XlsCrt.Pos( sx, sy );

			return m_XlsCell;
		}

		public XlsCell Pos( int sx, int sy, int ex, int ey )
		{
			m_XlsCrt.Pos( sx, sy, ex, ey );

			return m_XlsCell;
		}

		public XlsCell PosOff( int sx, int sy, int ex, int ey )
		{
			m_XlsCrt.PosOff( sx, sy, ex, ey );

			return m_XlsCell;
		}
		
		[ Browsable( false ) ]
		public XlsPDFOption PDF
		{
			get
			{
				return m_XlsPDFOption;
			}
		}

		[ Browsable( false ) ]
        public xlErrorNo ErrorNo
		{
			get
			{
                return m_nErrorNo;
			}
        }

		/// <summary>
		/// Maps m_nErrorNo to a Resource string in the culture set through ResourceCulture, and
		/// caches it in m_strErrorMessage. A code with no case keeps the text from the previous
		/// read, and errNoError gives an empty string.
		/// </summary>
		[ Browsable( false ) ]
        public string ErrorMessage
		{
			get
			{
                switch( m_nErrorNo )
                {
				case xlErrorNo.errNoError:
                    m_strErrorMessage = "";
					break;

				case xlErrorNo.errDontOpen:
                    m_strErrorMessage = Resource.errDontOpen;
					break;

				case xlErrorNo.errFileHandle:
                    m_strErrorMessage = Resource.errFileHandle;
					break;
                    
				case xlErrorNo.errNotOpen:
                    m_strErrorMessage = Resource.errNotOpen;
					break;
                    
				case xlErrorNo.errSheetNo:
                    m_strErrorMessage = Resource.errSheetNo;
					break;

				case xlErrorNo.errWrite:
                    m_strErrorMessage = Resource.errWrite;
					break;

				case xlErrorNo.errAction:
                    m_strErrorMessage = Resource.errAction;
					break;

				case xlErrorNo.errDataCat:
                    m_strErrorMessage = Resource.errDataCat;
					break;

				case xlErrorNo.errErrorValue:
                    m_strErrorMessage = Resource.errErrorValue;
					break;

				case xlErrorNo.errComboFile:
                    m_strErrorMessage = Resource.errComboFile;
					break;

				case xlErrorNo.errClear:
                    m_strErrorMessage = Resource.errClear;
					break;

				case xlErrorNo.errCopy:
                    m_strErrorMessage = Resource.errCopy;
					break;

				case xlErrorNo.errPaste:
                    m_strErrorMessage = Resource.errPaste;
					break;

				case xlErrorNo.errInsert:
                    m_strErrorMessage = Resource.errInsert;
					break;

				case xlErrorNo.errDelete:
                    m_strErrorMessage = Resource.errDelete;
					break;

				case xlErrorNo.errLength:
                    m_strErrorMessage = Resource.errLength;
					break;

				case xlErrorNo.errLocate:
                    m_strErrorMessage = Resource.errLocate;
					break;

				case xlErrorNo.errAttr:
                    m_strErrorMessage = Resource.errAttr;
					break;

				case xlErrorNo.errParam:
                    m_strErrorMessage = Resource.errParam;
					break;

				case xlErrorNo.errNoData:
                    m_strErrorMessage = Resource.errNoData;
					break;

				case xlErrorNo.errEndOfData:
                    m_strErrorMessage = Resource.errEndOfData;
					break;

				case xlErrorNo.errVarPoint:
                    m_strErrorMessage = Resource.errVarPoint;
					break;

				case xlErrorNo.errBreakCount:
                    m_strErrorMessage = Resource.errBreakCount;
					break;

				case xlErrorNo.errMemory1:
                    m_strErrorMessage = Resource.errMemory1;
					break;

				case xlErrorNo.errMemory2:
                    m_strErrorMessage = Resource.errMemory2;
					break;

				case xlErrorNo.errOther:
                    m_strErrorMessage = Resource.errOther;
					break;

				case xlErrorNo.errFunction:
                    m_strErrorMessage = Resource.errFunction;
					break;

				case xlErrorNo.errDupOpen:
                    m_strErrorMessage = Resource.errDupOpen;
					break;

				case xlErrorNo.errNotSheet:
                    m_strErrorMessage = Resource.errNotSheet;
					break;

				case xlErrorNo.errAppError:
                    m_strErrorMessage = Resource.errAppError;
					break;

				case xlErrorNo.errSaveAbort:
                    m_strErrorMessage = Resource.errSaveAbort;
					break;

				case xlErrorNo.errNotVariable:
                    m_strErrorMessage = Resource.errNotVariable;
					break;

				case xlErrorNo.errFileType:
                    m_strErrorMessage = Resource.errFileType;
					break;

				case xlErrorNo.errVersion:
                    m_strErrorMessage = Resource.errVersion;
					break;

				case xlErrorNo.errSaveStream:
					m_strErrorMessage = Resource.errSaveStream;
					break;

				case xlErrorNo.errSaveDelete:
					m_strErrorMessage = Resource.errSaveDelete;
					break;

				case xlErrorNo.errCreate:
					m_strErrorMessage = Resource.errCreate;
					break;

				case xlErrorNo.errTempCreate:
					m_strErrorMessage = Resource.errTempCreate;
					break;

				case xlErrorNo.errTempOpen:
					m_strErrorMessage = Resource.errTempOpen;
					break;

				case xlErrorNo.errStream:
					m_strErrorMessage = Resource.errStream;
					break;

				case xlErrorNo.errProtect:
					m_strErrorMessage = Resource.errProtect;
					break;

				case xlErrorNo.errDoubleOpen:
					m_strErrorMessage = Resource.errDoubleOpen;
					break;

				case xlErrorNo.errMutex:
					m_strErrorMessage = Resource.errMutex;
					break;

				case xlErrorNo.errMaxFileName:
					m_strErrorMessage = Resource.errMaxFileName;
					break;

				case xlErrorNo.errInvalidFileName:
					m_strErrorMessage = Resource.errInvalidFileName;
					break;

				case xlErrorNo.errEmbedFile:
					m_strErrorMessage = Resource.errEmbedFile;
					break;
				}
				// A null Resource entry returns a fixed fallback text instead of null.
				if( m_strErrorMessage == null )
				{
					return "エラーメッセージが取得できません。";
				}
				else
				{
					return (string)m_strErrorMessage.Clone();
				}
			}
		}

		/// <summary>
		/// When true, SetProgress drives m_Progress instead of raising the Progress event.
		/// </summary>
		internal bool ProgressDialog
		{
			get
			{
				return m_bProgressDialog;
			}
			set
			{
				m_bProgressDialog = value;
			}
		}

		/// <summary>
		/// Records the code as the component's last error. Only codes other than errNoError raise
		/// Error, so a successful call clears ErrorNo without raising the event. Handlers run
		/// synchronously inside the wrapper method that reported the error.
		/// </summary>
		internal void SetError( xlErrorNo nErrorNo )
		{
			m_nErrorNo = nErrorNo;
			if( m_nErrorNo != xlErrorNo.errNoError )
			{
				XlsCreatorEventArgs	e = new XlsCreatorEventArgs( m_nErrorNo );
				OnError( e );
			}
		}

		/// <summary>
		/// Returns whether the operation should stop. Without the dialog, a Progress event carries
		/// the type, count and total, and the handler's Stop value decides. With the dialog,
		/// m_Progress receives the total before the count and its GetState value is returned, and
		/// Application.DoEvents lets the form repaint and take input.
		/// </summary>
		internal bool SetProgress( xlProgressType nType, int nCount, int nTotal )
		{
			bool bResult = false;
			if( ! m_bProgressDialog )
			{
				XlsCreatorProgressArgs e = new XlsCreatorProgressArgs( nType, nCount, nTotal, bResult );
				OnProgress( e );
				bResult = e.Stop;
			}
			else
			{
				m_Progress.SetPage( nTotal, nCount );
				bResult = m_Progress.GetState();
				Application.DoEvents();
			}
			return bResult;
		}

		/// <summary>
		/// Prepares the view from the closed file in this order: InitViewData(true) once, then
		/// InitViewData(false) per sheet, then InitData, then SetData for sheet indexes 0 to
		/// nSheetCount-1, and finally TermData(true). For example, three sheets give four
		/// InitViewData calls and SetData for 0, 1 and 2.
		/// </summary>
		private void SetViewData( string strFileName, int nSheetCount )
		{
			// Initial View Data
			m_XlsView.InitViewData( true );
			for( int i = 0 ; i < nSheetCount ; i ++ )
			{
				m_XlsView.InitViewData( false );
			}

			// 基本データ設定
			m_XlsView.InitData();
			for( int i = 0 ; i < nSheetCount ; i ++ )
			{
				m_XlsView.SetData( strFileName, "", i, "" );
			}

			// View解放
			m_XlsView.TermData( true );
		}

		/// <summary>
		/// Shared close for the single-stream PDF overloads. It selects the book and reads its file
		/// name, stream flag, open mode and sheet count before closing, since all four are used
		/// after the close. The close goes through CloseBookEx when bID is true and CloseBook
		/// otherwise. It returns true only when no error is recorded at the end.
		/// </summary>
		private bool _CloseBook( bool mode, bool bDelete, uint uiID, bool bID, Stream PDFStream )
		{
			// Openしたファイルの取得
			m_XlsCrt.SelectBook( uiID );     
			string	strFileName		= m_XlsCrt.GetFileName();
			bool	bIsStream		= m_XlsCrt.IsStream;
			int		nOpenMode		= m_XlsCrt.GetOpenMode();
			int		nSheetCount		= m_XlsCrt.SheetCount;

			// close
			if( bID )
			{
				m_XlsCrt.CloseBookEx( mode, uiID );
			}
			else
			{
				m_XlsCrt.CloseBook( mode );
			}
			SetError( m_XlsCrt.ErrorNo );

			// PDF output happens only when mode is true. A null stream in that case is reported as
			// errSaveAbort, and the method stops before any deletion.
			if( mode )
			{
				if( PDFStream == null )
				{
					SetError( xlErrorNo.errSaveAbort );
					return false;
				}
				SavePDF( strFileName, PDFStream, nSheetCount );
			}
			// With bDelete, the file is removed only for open modes 1 and 4. A successful delete
			// clears bIsStream so the cleanup below does not try to delete it again, and a failed
			// delete is reported as errSaveAbort.
			if( bDelete )
			{
				if( nOpenMode == 1 || nOpenMode == 4 )
				{
					try
					{
						File.Delete( strFileName );
						bIsStream = false;
					}
					catch
					{
						SetError( xlErrorNo.errSaveAbort );
						return false;
					}
				}
			}
			// A stream-backed book's file is deleted after the PDF has been rendered from it.
			if( bIsStream )
				File.Delete( strFileName );
			return m_nErrorNo == xlErrorNo.errNoError;
		}

		/// <summary>
		/// Variant for closes that write the workbook to ExcelStream. The engine's close takes that
		/// stream, and the PDF is rendered whatever mode is, with a null PDFStream reported as
		/// errSaveAbort. There is no bDelete step; only a stream-backed file is removed.
		/// </summary>
		private bool _CloseBook( bool mode, uint uiID, bool bID, Stream ExcelStream, Stream PDFStream )
		{
			// Openしたファイルの取得
			m_XlsCrt.SelectBook( uiID );     
			string	strFileName		= m_XlsCrt.GetFileName();
			bool	bIsStream		= m_XlsCrt.IsStream;
			int		nOpenMode		= m_XlsCrt.GetOpenMode();
			int		nSheetCount		= m_XlsCrt.SheetCount;

			// close
			if( bID )
			{
				m_XlsCrt.CloseBookEx( mode, uiID, ExcelStream );
			}
			else
			{
				m_XlsCrt.CloseBook( mode, ExcelStream );
			}
			SetError( m_XlsCrt.ErrorNo );

            if (PDFStream == null)
            {
                SetError(xlErrorNo.errSaveAbort);
                return false;
            }

            SavePDF(strFileName, PDFStream, nSheetCount);
			if( bIsStream )
				File.Delete( strFileName );
			return m_nErrorNo == xlErrorNo.errNoError;
		}

		/// <summary>
		/// Loads the view from the file, writes nSheetCount sheets into strm, then removes the
		/// view's work file, in that order.
		/// </summary>
		private void SavePDF( string strFileName, Stream strm, int nSheetCount )
		{
			SetViewData( strFileName, nSheetCount );
			m_XlsView.ViewSavePDF( strm, nSheetCount );
			m_XlsView.DeleteWorkFile();
		}

		//
		//  Ex
		//
		internal XlsCrt XlsCrtR
		{
			// Gives code in the same assembly direct access to the engine instance.
			get
			{
				return m_XlsCrt;
			}
		}

		///
		/// Threadingをするフラグ
		///
		public bool DoubleMode
		{
			// Only stored and returned; nothing in this class reads it.
			get
			{
				return m_bDoubleMode;
			}
			set
			{
				m_bDoubleMode = value;
			}
		}

		///
		/// OverFitフラグ
		///
		internal bool OverFit
		{
			get
			{
				// Internal flag that is only stored and returned in this class.
				return m_bOverFit;
			}
			set
			{
				m_bOverFit = value;
			}
		}
		
		/// <summary>
		/// The internal PDF settings from here on are write-only and forward straight to m_XlsView.
		/// Nothing is kept in this class and nothing is sent to the engine.
		/// </summary>
		internal string PDFTitle
		{
			set
			{
				m_XlsView.PDFTitle = value;
			}
		}
		
		internal string PDFAuthor
		{
			set
			{
				m_XlsView.PDFAuthor = value;
			}
		}
		
		internal string PDFSubject
		{
			set
			{
				m_XlsView.PDFSubject = value;
			}
		}
		
		internal string PDFCreator
		{
			set
			{
				m_XlsView.PDFCreator = value;
			}
		}
		
		internal string PDFProducer
		{
			set
			{
				m_XlsView.PDFProducer = value;
			}
		}
		
		internal xlImageType PDFImageType
		{
			set
			{
				m_XlsView.PDFImageType = value;
			}
		}		

		internal string[]	PDFEmbedFonts
		{
			set
			{
				m_XlsView.PDFEmbedFonts = value;
			}
		}

		/// <summary>
		/// Passed to the view unchanged, with no range check here.
		/// </summary>
		internal int PDFQuality
		{
			set
			{
				m_XlsView.PDFQuality = value;
			}
		}

		internal bool PDFIsReplaceYenSign
		{
			set
			{
				m_XlsView.PDFIsReplaceYenSign = value;
			}
		}

		internal bool PDFIsRegacyFontStyle
		{
			set
			{
				m_XlsView.PDFIsRegacyFontStyle = value;
			}
		}

		internal bool ApplyPrintArea
		{
			set
			{
				m_XlsView.ApplyPrintArea = value;
			}
		}

		/// <summary>
		/// The owner and user passwords go to the view alongside the encryption type and permission
		/// settings below, and this class does not check them.
		/// </summary>
		internal string OwnerPassword
		{
			set
			{
				m_XlsView.OwnerPassword = value;
			}
		}

		internal string UserPassword
		{
			set
			{
				m_XlsView.UserPassword = value;
			}
		}

		internal xlPDFEncryptionType PDFEncryptionType
		{
			set
			{
				m_XlsView.PDFEncryptionType = value;
			}
		}

		internal xlPDFPermit PDFPermit
		{
			set
			{
				m_XlsView.PDFPermit = value;
			}
		}

		internal bool PDFIsDrawingImage
		{
			set
			{
				m_XlsView.PDFIsDrawingImage = value;
			}
		}
	}
}
