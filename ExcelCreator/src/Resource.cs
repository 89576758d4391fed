using System.Globalization;
using System.Resources;

namespace ExcelCreator
{
	/// <summary>
	/// エラーメッセージのリソース.
	/// 既定 (Culture が null) は日本語 (Resource.resx), Culture = "en" で英語 (Resource.en.resx).
	/// </summary>
	internal static class Resource
	{
		/// <summary>
		/// リソースマネージャ
		/// </summary>
		private static ResourceManager				m_ResourceManager;
		/// <summary>
		/// メッセージのカルチャ
		/// </summary>
		private static CultureInfo					m_Culture;

		/// <summary>
		/// リソースマネージャを取得する.
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				// Created on first use and then reused. The base name must match the embedded
				// resource name, or every lookup fails.
				if( m_ResourceManager == null )
				{
					// The assembly given here ties lookups to this assembly and its satellite
					// assemblies, such as the one for "en".
					m_ResourceManager = new ResourceManager( "ExcelCreator.Resource", typeof( Resource ).Assembly );
				}
				return m_ResourceManager;
			}
		}

		/// <summary>
		/// メッセージのカルチャ. null なら日本語 (ニュートラルリソース) になる.
		/// </summary>
		internal static CultureInfo Culture
		{
			get
			{
				return m_Culture;
			}
			set
			{
				// Static, so one setting is shared by every XlsCreator in the process. It takes
				// effect from the next message lookup.
				m_Culture = value;
			}
		}

		/// <summary>
		/// 名前のメッセージを Culture で取得する.
		/// </summary>
		private static string GetString( string name )
		{
			CultureInfo culture = m_Culture;
			// With InvariantCulture the ResourceManager uses the neutral resources, which are the
			// Japanese ones. CurrentUICulture is never consulted.
			if( culture == null )
			{
				culture = CultureInfo.InvariantCulture;
			}
			// Returns null when the key exists neither for the culture nor for its fallbacks.
			// ErrorMessage turns that null into a fixed Japanese text.
			return ResourceManager.GetString( name, culture );
		}

		/// <summary>
		/// エラーはありません。
		/// </summary>
		internal static string errNoError
		{
			get
			{
				// Each property passes its own name as the key. Renaming a property or a resx
				// entry means renaming the other to match.
				return GetString( "errNoError" );
			}
		}

		/// <summary>
		/// ファイルを開けません。
		/// </summary>
		internal static string errDontOpen
		{
			get
			{
				return GetString( "errDontOpen" );
			}
		}

		/// <summary>
		/// ファイルハンドルが不正です。
		/// </summary>
		internal static string errFileHandle
		{
			get
			{
				return GetString( "errFileHandle" );
			}
		}

		/// <summary>
		/// ブックが開かれていません。
		/// </summary>
		internal static string errNotOpen
		{
			get
			{
				return GetString( "errNotOpen" );
			}
		}

		/// <summary>
		/// シート番号が不正です。
		/// </summary>
		internal static string errSheetNo
		{
			get
			{
				return GetString( "errSheetNo" );
			}
		}

		/// <summary>
		/// 書き込みに失敗しました。
		/// </summary>
		internal static string errWrite
		{
			get
			{
				return GetString( "errWrite" );
			}
		}

		/// <summary>
		/// この操作は実行できません。
		/// </summary>
		internal static string errAction
		{
			get
			{
				return GetString( "errAction" );
			}
		}

		/// <summary>
		/// データの種類が不正です。
		/// </summary>
		internal static string errDataCat
		{
			get
			{
				return GetString( "errDataCat" );
			}
		}

		/// <summary>
		/// 値が不正です。
		/// </summary>
		internal static string errErrorValue
		{
			get
			{
				return GetString( "errErrorValue" );
			}
		}

		/// <summary>
		/// ファイルの組み合わせが不正です。
		/// </summary>
		internal static string errComboFile
		{
			get
			{
				return GetString( "errComboFile" );
			}
		}

		/// <summary>
		/// クリアに失敗しました。
		/// </summary>
		internal static string errClear
		{
			get
			{
				return GetString( "errClear" );
			}
		}

		/// <summary>
		/// コピーに失敗しました。
		/// </summary>
		internal static string errCopy
		{
			get
			{
				return GetString( "errCopy" );
			}
		}

		/// <summary>
		/// 貼り付けに失敗しました。
		/// </summary>
		internal static string errPaste
		{
			get
			{
				return GetString( "errPaste" );
			}
		}

		/// <summary>
		/// 挿入に失敗しました。
		/// </summary>
		internal static string errInsert
		{
			get
			{
				return GetString( "errInsert" );
			}
		}

		/// <summary>
		/// 削除に失敗しました。
		/// </summary>
		internal static string errDelete
		{
			get
			{
				return GetString( "errDelete" );
			}
		}

		/// <summary>
		/// 文字列が長すぎます。
		/// </summary>
		internal static string errLength
		{
			get
			{
				return GetString( "errLength" );
			}
		}

		/// <summary>
		/// ファイルの種類が不正です。
		/// </summary>
		internal static string errFileType
		{
			get
			{
				return GetString( "errFileType" );
			}
		}

		/// <summary>
		/// 属性の指定が不正です。
		/// </summary>
		internal static string errAttr
		{
			get
			{
				return GetString( "errAttr" );
			}
		}

		/// <summary>
		/// パラメータが不正です。
		/// </summary>
		internal static string errParam
		{
			get
			{
				return GetString( "errParam" );
			}
		}

		/// <summary>
		/// データがありません。
		/// </summary>
		internal static string errNoData
		{
			get
			{
				return GetString( "errNoData" );
			}
		}

		/// <summary>
		/// データの終わりに達しました。
		/// </summary>
		internal static string errEndOfData
		{
			get
			{
				return GetString( "errEndOfData" );
			}
		}

		/// <summary>
		/// 変数の位置が不正です。
		/// </summary>
		internal static string errVarPoint
		{
			get
			{
				return GetString( "errVarPoint" );
			}
		}

		/// <summary>
		/// 改ページの数が多すぎます。
		/// </summary>
		internal static string errBreakCount
		{
			get
			{
				return GetString( "errBreakCount" );
			}
		}

		/// <summary>
		/// メモリが不足しています。(1)
		/// </summary>
		internal static string errMemory1
		{
			get
			{
				return GetString( "errMemory1" );
			}
		}

		/// <summary>
		/// メモリが不足しています。(2)
		/// </summary>
		internal static string errMemory2
		{
			get
			{
				return GetString( "errMemory2" );
			}
		}

		/// <summary>
		/// その他のエラーが発生しました。
		/// </summary>
		internal static string errOther
		{
			get
			{
				return GetString( "errOther" );
			}
		}

		/// <summary>
		/// 数式が不正です。
		/// </summary>
		internal static string errFunction
		{
			get
			{
				return GetString( "errFunction" );
			}
		}

		/// <summary>
		/// ブックは既に開かれています。
		/// </summary>
		internal static string errDupOpen
		{
			get
			{
				return GetString( "errDupOpen" );
			}
		}

		/// <summary>
		/// シートが存在しません。
		/// </summary>
		internal static string errNotSheet
		{
			get
			{
				return GetString( "errNotSheet" );
			}
		}

		/// <summary>
		/// 内部エラーが発生しました。
		/// </summary>
		internal static string errAppError
		{
			get
			{
				return GetString( "errAppError" );
			}
		}

		/// <summary>
		/// 保存に失敗しました。
		/// </summary>
		internal static string errSaveAbort
		{
			get
			{
				return GetString( "errSaveAbort" );
			}
		}

		/// <summary>
		/// 変数が見つかりません。
		/// </summary>
		internal static string errNotVariable
		{
			get
			{
				return GetString( "errNotVariable" );
			}
		}

		/// <summary>
		/// セル位置の指定が不正です。
		/// </summary>
		internal static string errLocate
		{
			get
			{
				return GetString( "errLocate" );
			}
		}

		/// <summary>
		/// 対応していないバージョンです。
		/// </summary>
		internal static string errVersion
		{
			get
			{
				return GetString( "errVersion" );
			}
		}

		/// <summary>
		/// ストリームへの保存に失敗しました。
		/// </summary>
		internal static string errSaveStream
		{
			get
			{
				return GetString( "errSaveStream" );
			}
		}

		/// <summary>
		/// 既存のファイルを削除できません。
		/// </summary>
		internal static string errSaveDelete
		{
			get
			{
				return GetString( "errSaveDelete" );
			}
		}

		/// <summary>
		/// ファイルを作成できません。
		/// </summary>
		internal static string errCreate
		{
			get
			{
				return GetString( "errCreate" );
			}
		}

		/// <summary>
		/// 一時ファイルを作成できません。
		/// </summary>
		internal static string errTempCreate
		{
			get
			{
				return GetString( "errTempCreate" );
			}
		}

		/// <summary>
		/// 一時ファイルを開けません。
		/// </summary>
		internal static string errTempOpen
		{
			get
			{
				return GetString( "errTempOpen" );
			}
		}

		/// <summary>
		/// ストリームが不正です。
		/// </summary>
		internal static string errStream
		{
			get
			{
				return GetString( "errStream" );
			}
		}

		/// <summary>
		/// シートまたはブックが保護されています。
		/// </summary>
		internal static string errProtect
		{
			get
			{
				return GetString( "errProtect" );
			}
		}

		/// <summary>
		/// ファイルは使用中です。
		/// </summary>
		internal static string errDoubleOpen
		{
			get
			{
				return GetString( "errDoubleOpen" );
			}
		}

		/// <summary>
		/// 排他待ちがタイムアウトしました。
		/// </summary>
		internal static string errMutex
		{
			get
			{
				return GetString( "errMutex" );
			}
		}

		/// <summary>
		/// ファイル名が長すぎます。
		/// </summary>
		internal static string errMaxFileName
		{
			get
			{
				return GetString( "errMaxFileName" );
			}
		}

		/// <summary>
		/// ファイル名が不正です。
		/// </summary>
		internal static string errInvalidFileName
		{
			get
			{
				return GetString( "errInvalidFileName" );
			}
		}

		/// <summary>
		/// 埋め込みテンプレートが不正です。
		/// </summary>
		internal static string errEmbedFile
		{
			get
			{
				return GetString( "errEmbedFile" );
			}
		}
	}
}
