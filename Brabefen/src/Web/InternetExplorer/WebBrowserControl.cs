using System;
using System.Windows.Forms;

namespace Brabefen.Web.InternetExplorer
{
	/// <summary>
	/// The browser view: a WebBrowser that remembers the last address it was sent to. Of the settings,
	/// ScrollBarsEnabled and Silent (script errors suppressed) reach the browser; the others are kept.
	/// </summary>
	public class WebBrowserControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.WebBrowser w_webBrowser;
		private BrowserSettings m_settings = new BrowserSettings();
		private string m_sLastNavigatedURL;

		public WebBrowserControl()
		{
			InitializeComponent();
		}

		public BrowserSettings Settings
		{
			get { return m_settings; }
		}

		/// <summary>
		/// The address last passed to Navigate, null before the first; set whether or not the browser
		/// could show the page.
		/// </summary>
		public string LastNavigatedURL
		{
			get { return m_sLastNavigatedURL; }
		}

		public void Navigate( string url )
		{
			m_sLastNavigatedURL = url;
			w_webBrowser.ScrollBarsEnabled = m_settings.ScrollBarsEnabled;
			w_webBrowser.ScriptErrorsSuppressed = m_settings.Silent;
			w_webBrowser.Navigate( url );
		}

		private void InitializeComponent()
		{
			this.w_webBrowser = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// w_webBrowser
			// 
			this.w_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.w_webBrowser.Name = "w_webBrowser";
			this.w_webBrowser.TabIndex = 0;
			// 
			// WebBrowserControl
			// 
			this.Controls.Add( this.w_webBrowser );
			this.Name = "WebBrowserControl";
			this.Size = new System.Drawing.Size( 480, 194 );
			this.ResumeLayout( false );
		}

		/// <summary>
		/// The browser options the main window sets.
		/// </summary>
		public class BrowserSettings
		{
			public bool ActiveXEnabled { get; set; }
			public bool AllowInPlaceNavigation { get; set; }
			public bool BackroundSoundEnabled { get; set; }
			public bool Border3d { get; set; }
			public bool ConfigureAsIE45 { get; set; }
			public bool FlatScrollBars { get; set; }
			public bool ImagesDownloadEnabled { get; set; }
			public bool JavaEnabled { get; set; }
			public bool ScriptEnabled { get; set; }
			public bool ScrollBarsEnabled { get; set; }
			public bool Silent { get; set; }
			public bool VideoEnabled { get; set; }
		}
	}
}
