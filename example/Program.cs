/*
 * Runs the same three steps once per format, ver97 then ver2007, on one shared XlsCreator
 * instance, so each CreateBook, OpenBook or ReadBook is closed with CloseBook before the next book
 * is opened. Files written in steps 1 and 2 are the inputs read back in step 3, and the exit code
 * reflects the instance's error state at the end.
 */
using System;
using System.IO;
using ExcelCreator;

namespace Example
{
	/// <summary>
	/// ExcelCreator の使い方: ブックを作り (.xls と .xlsx) PDF にもし、テンプレートの変数を埋め、結果を読んで表示します。
	/// 使い方: mono Example.exe 出力フォルダ
	/// </summary>
	class Program
	{
		static int Main( string[] args )
		{
			string dir = args.Length > 0 ? args[0] : ".";
			Directory.CreateDirectory( dir );
			XlsCreator xls = new XlsCreator();
			// The handler reads ErrorMessage from the shared instance rather than from the event
			// arguments.
			xls.Error += delegate( object sender, XlsCreatorEventArgs e ) { Console.Error.WriteLine( "error: " + xls.ErrorMessage ); };

			foreach( xlVersion version in new xlVersion[] { xlVersion.ver97, xlVersion.ver2007 } )
			{
				// 1. 新しいブック: 値、計算式、属性、罫線
				string book = Path.Combine( dir, "sales" + ( version == xlVersion.ver97 ? ".xls" : ".xlsx" ) );
				xls.CreateBook( book, 1, version );
				xls.SheetName = "Sales";
				xls.Cell( "A1" ).Value = "Item";
				xls.Cell( "B1" ).Value = "Price";
				xls.Cell( "A2" ).Value = "Apple";
				xls.Cell( "B2" ).Value = 120;
				xls.Cell( "A3" ).Value = "Melon";
				xls.Cell( "B3" ).Value = 980.5;
				xls.Cell( "A4" ).Value = "Total";
				xls.Cell( "B4" ).Func = "=SUM(B2:B3)";
				xls.Pos( 0, 0, 1, 0 ).Font( "IPAGothic", 12, 8, 1, 0 );
				xls.Cell( "B2:B4" ).Format = "#,##0.00";
				xls.Cell( "A1:B4" ).Box( xlBoxType.Ltc, 1 );
				xls.Cell( "A1" ).ColWidth = 30;
				// Excel ファイルを保存し、同じブックを PDF にもする
				xls.PDF.Title = "Sales";
				// The PDF path keeps the Excel extension: sales.xls gives sales.xls.pdf, and
				// sales.xlsx gives sales.xlsx.pdf.
				xls.CloseBook( true, Path.ChangeExtension( book, Path.GetExtension( book ).Substring( 1 ) + ".pdf" ), false );

				// 2. テンプレート: 変数 (**名前) を埋めて別のファイルに保存する
				string template = Path.Combine( dir, "template" + Path.GetExtension( book ) );
				xls.CreateBook( template, 1, version );
				xls.Cell( "A1" ).Value = "Invoice for **customer";
				xls.Cell( "B3" ).Value = "**amount";
				xls.CloseBook( true );

				string invoice = Path.Combine( dir, "invoice" + Path.GetExtension( book ) );
				// The template saved just above must already exist; invoice names the output file.
				xls.OpenBook( invoice, template );
				xls.VarInsertMode = xlVarInsertMode.varInsert;
				xls.Cell( "**customer" ).Value = "Example Co.";
				xls.VarInsertMode = xlVarInsertMode.varReplace;
				xls.Cell( "**amount" ).Value = 1100.5;
				xls.CloseBook( true );

				// 3. 読んで表示する
				foreach( string file in new string[] { book, invoice } )
				{
					xls.ReadBook( file );
					System.Drawing.Size last = xls.MaxData( xlPoint.ptMaxPoint );
					Console.WriteLine( "{0} (sheet {1}):", Path.GetFileName( file ), xls.SheetName );
					// Both bounds are inclusive, treating MaxData's Width and Height as the last
					// column and row index.
					for( int y = 0; y <= last.Height; y++ )
					{
						string line = "";
						for( int x = 0; x <= last.Width; x++ )
						{
							line += ( x > 0 ? "\t" : "  " ) + xls.Pos( x, y ).Value;
						}
						Console.WriteLine( line );
					}
					xls.CloseBook( false );
				}
			}
			xls.Dispose();
			// ErrorNo as it stands after Dispose decides the exit code: 0 for errNoError,
			// otherwise 1.
			return xls.ErrorNo == xlErrorNo.errNoError ? 0 : 1;
		}
	}
}
