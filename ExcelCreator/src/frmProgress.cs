/*
 * A fixed dialog with a progress bar, a page count label and a Cancel button. The caller reports
 * progress through SetPage and polls GetState to learn whether Cancel was pressed. The button and
 * title switch to English only when the resource culture's language is English.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExcelCreator
{
	/// <summary>
	/// PDF 出力の進捗ダイアログ (プログレスバー, ページ数, キャンセルボタン).
	/// XlsView が PDF.ProgressDialog のときに作って表示し, 終わったら閉じる.
	/// </summary>
	internal class frmProgress : Form
	{
		/// <summary>
		/// プログレスバー
		/// </summary>
		private ProgressBar							m_ProgressBar;
		/// <summary>
		/// ページ数の表示
		/// </summary>
		private Label								m_lblPage;
		/// <summary>
		/// キャンセルボタン
		/// </summary>
		private Button								m_btnCancel;
		/// <summary>
		/// キャンセルが押された
		/// </summary>
		private bool								m_bCancel;

		/// <summary>
		/// ダイアログを作る.
		/// </summary>
		public frmProgress()
		{
			InitializeComponent();
			m_bCancel = false;
		}

		/// <summary>
		/// コントロールを作る.
		/// </summary>
		private void InitializeComponent()
		{
			bool bEnglish = ( Resource.Culture != null && Resource.Culture.TwoLetterISOLanguageName == "en" );

			m_ProgressBar = new ProgressBar();
			m_lblPage = new Label();
			m_btnCancel = new Button();
			SuspendLayout();

			m_ProgressBar.Location = new Point( 12, 12 );
			m_ProgressBar.Size = new Size( 296, 20 );
			m_ProgressBar.Minimum = 0;
			m_ProgressBar.Maximum = 1;

			m_lblPage.Location = new Point( 12, 42 );
			m_lblPage.Size = new Size( 200, 20 );
			m_lblPage.Text = "";

			m_btnCancel.Location = new Point( 218, 40 );
			m_btnCancel.Size = new Size( 90, 24 );
			m_btnCancel.Text = bEnglish ? "Cancel" : "キャンセル";
			m_btnCancel.Click += new EventHandler( btnCancel_Click );

			ClientSize = new Size( 320, 76 );
			Controls.Add( m_ProgressBar );
			Controls.Add( m_lblPage );
			Controls.Add( m_btnCancel );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = bEnglish ? "Saving PDF" : "PDF 出力中";
			ResumeLayout( false );
		}

		/// <summary>
		/// 進捗を表示する.
		/// </summary>
		/// <param name="nTotal">全ページ数</param>
		/// <param name="nPage">出力済みのページ数</param>
		public void SetPage( int nTotal, int nPage )
		{
			// A total below 1 becomes 1, so the bar's Maximum stays above its Minimum of 0.
			if( nTotal < 1 )
			{
				nTotal = 1;
			}
			m_ProgressBar.Maximum = nTotal;
			// The value is clamped into 0..total; e.g. total 0 and page 0 show "0 / 1" with an
			// empty bar.
			m_ProgressBar.Value = Math.Max( 0, Math.Min( nPage, nTotal ) );
			m_lblPage.Text = nPage.ToString() + " / " + nTotal.ToString();
		}

		/// <summary>
		/// キャンセルが押されたかどうか.
		/// </summary>
		public bool GetState()
		{
			return m_bCancel;
		}

		/// <summary>
		/// キャンセルボタン.
		/// </summary>
		private void btnCancel_Click( object sender, EventArgs e )
		{
			// The flag only ever goes from false to true, and disabling the button makes it a
			// single press.
			m_bCancel = true;
			m_btnCancel.Enabled = false;
		}
	}
}
