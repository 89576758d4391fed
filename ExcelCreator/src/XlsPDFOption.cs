/*
 * Gives a narrow set of PDF output settings that forwards each assignment straight to the
 * XlsCreator passed to the constructor, keeping no state of its own. Almost every property has
 * only a setter, so values cannot be read back through this object; ProgressDialog is the one
 * property that also reads the creator's current value. A later assignment simply overwrites the
 * creator's member, and the timing and effect of each value are decided by the creator, not here.
 */
namespace ExcelCreator
{
	using System.ComponentModel;
   
   //*****************************************************************************
   //
   // XlsPDFOption
   // - XlsPDF option
   //*****************************************************************************
   /// <include file='ApiDocs.xml' path="//Member[@name='T:ExcelCreator.PDFOption']/Docs/*"/>
   public class XlsPDFOption{
      /// <summary>
      /// The creator that receives every value. It is not checked for null, so a null report makes
      /// every setter, and the ProgressDialog getter, throw NullReferenceException.
      /// </summary>
      XlsCreator  m_XlsReport;
                                                            
      //===========================================================================
      //
      // constructor
      //   XlsPDFOption($xls)
      //   - $xls : XlsCreator object
      //
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='M:ExcelCreator.PDFOption.#ctor']/Docs/*"/>
      public XlsPDFOption(XlsCreator report){
         // Only the reference is stored, so settings written here and settings written directly on
         // the same creator affect the same members.
         m_XlsReport= report;
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Title']/Docs/*"/>
      public string Title{
         // Write-only: there is no getter, so a caller who needs the current title must read it
         // from the creator.
         set{  m_XlsReport.PDFTitle= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Author']/Docs/*"/>
      public string Author{
         set{  m_XlsReport.PDFAuthor= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Subject']/Docs/*"/>
      public string Subject{
         set{  m_XlsReport.PDFSubject= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Creator']/Docs/*"/>
      public string Creator{
         set{  m_XlsReport.PDFCreator= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Producer']/Docs/*"/>
      public string Producer{
         set{  m_XlsReport.PDFProducer= value;
         }
      }
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.ImageType']/Docs/*"/>
      public xlImageType ImageType{
         set{  m_XlsReport.PDFImageType= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.EmbedFonts']/Docs/*"/>
      public string[] EmbedFonts{
         // The array is handed to the creator as given; null or empty arrays are not checked here.
         set{  m_XlsReport.PDFEmbedFonts= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Quality']/Docs/*"/>
      [Browsable(false)]
      public int Quality{
         // Browsable(false) only hides the property from property grids; code can still set it
         // normally.
         set{  m_XlsReport.PDFQuality= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.IsReplaceYenSign']/Docs/*"/>
      [Browsable(false)]
      public bool IsReplaceYenSign{
         set{  m_XlsReport.PDFIsReplaceYenSign= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.IsRegacyFontStyle']/Docs/*"/>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public bool IsRegacyFontStyle{
         // EditorBrowsableState.Never hides the property from IntelliSense completion, but it
         // stays public and settable.
         set{  m_XlsReport.PDFIsRegacyFontStyle= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.ApplyPrintArea']/Docs/*"/>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public bool ApplyPrintArea{
         // Unlike the PDF-prefixed members above, this and OverFit write to creator members
         // without that prefix.
         set{  m_XlsReport.ApplyPrintArea= value;
         }
      }

      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.OwnerPassword']/Docs/*"/>
      private string  OwnerPassword{
         // This setter and the three below it are private, so they can be called only from inside
         // this class; like the others they just forward to the creator.
         set{  m_XlsReport.OwnerPassword= value;  }
      }

      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.UserPassword']/Docs/*"/>
      private string  UserPassword{
         set{  m_XlsReport.UserPassword= value;  }
      }

      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.EncryptionType']/Docs/*"/>
      private xlPDFEncryptionType EncryptionType{
         set{  m_XlsReport.PDFEncryptionType= value;  }
      }

      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.Permit']/Docs/*"/>
      private xlPDFPermit Permit{
         set{  m_XlsReport.PDFPermit= value;  }
      }

      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.OverFit']/Docs/*"/>
      [Browsable(false)]
      public bool OverFit{
         set{  m_XlsReport.OverFit= value;  }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.IsDrawingImage']/Docs/*"/>
      [Browsable(false)]
      public bool IsDrawingImage{
         set{  m_XlsReport.PDFIsDrawingImage= value;
         }
      }
      
      //===========================================================================
      /// <include file='ApiDocs.xml' path="//Member[@name='P:ExcelCreator.PDFOption.ProgressDialog']/Docs/*"/>
      public bool ProgressDialog{
         // Reads straight from the creator, so it also reflects changes made on the creator
         // directly.
         get{  return m_XlsReport.ProgressDialog;  }
         set{  m_XlsReport.ProgressDialog=value;  }
      }
   }
}
