using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// Control that asks for what a new site collection is made with: web application, managed
	/// path, URL name, title, description, language, template and owners.
	/// </summary>
	public class SPCreateSiteCollectionControl : UserControl
	{
		private SPCreateSiteCollectionSettings m_settings;
		private SPServer m_target;

		private Label w_lblWebApp;
		private ComboBox w_cmbWebApp;
		private Label w_lblPath;
		private ComboBox w_cmbPath;
		private Label w_lblUrl;
		private TextBox w_tbUrl;
		private Label w_lblTitle;
		private TextBox w_tbTitle;
		private Label w_lblDescription;
		private TextBox w_tbDescription;
		private Label w_lblLang;
		private ComboBox w_cmbLang;
		private Label w_lblTemplate;
		private ComboBox w_cmbTemplate;
		private Label w_lblOwner;
		private TextBox w_tbOwner;
		private Label w_lblSecondaryOwner;
		private TextBox w_tbSecondaryOwner;

		/// <summary>
		/// Raised when another language is chosen; the element is the SPLanguage.
		/// </summary>
		public event CollectionChangeEventHandler LanguageChanged;

		public SPCreateSiteCollectionControl()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.w_lblWebApp = new System.Windows.Forms.Label();
			this.w_cmbWebApp = new System.Windows.Forms.ComboBox();
			this.w_lblPath = new System.Windows.Forms.Label();
			this.w_cmbPath = new System.Windows.Forms.ComboBox();
			this.w_lblUrl = new System.Windows.Forms.Label();
			this.w_tbUrl = new System.Windows.Forms.TextBox();
			this.w_lblTitle = new System.Windows.Forms.Label();
			this.w_tbTitle = new System.Windows.Forms.TextBox();
			this.w_lblDescription = new System.Windows.Forms.Label();
			this.w_tbDescription = new System.Windows.Forms.TextBox();
			this.w_lblLang = new System.Windows.Forms.Label();
			this.w_cmbLang = new System.Windows.Forms.ComboBox();
			this.w_lblTemplate = new System.Windows.Forms.Label();
			this.w_cmbTemplate = new System.Windows.Forms.ComboBox();
			this.w_lblOwner = new System.Windows.Forms.Label();
			this.w_tbOwner = new System.Windows.Forms.TextBox();
			this.w_lblSecondaryOwner = new System.Windows.Forms.Label();
			this.w_tbSecondaryOwner = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			Label[] labels = { w_lblWebApp, w_lblPath, w_lblUrl, w_lblTitle, w_lblDescription, w_lblLang, w_lblTemplate, w_lblOwner, w_lblSecondaryOwner };
			Control[] fields = { w_cmbWebApp, w_cmbPath, w_tbUrl, w_tbTitle, w_tbDescription, w_cmbLang, w_cmbTemplate, w_tbOwner, w_tbSecondaryOwner };
			string[] texts = { "Web application:", "Managed path:", "URL name:", "Title:", "Description:", "Language:", "Template:", "Primary owner login:", "Secondary owner login:" };
			// One row per setting: the label on the left, its field stretching to the right.
			for (int i = 0; i < labels.Length; i++)
			{
				labels[i].Location = new System.Drawing.Point(12, 8 + i * 28);
				labels[i].Size = new System.Drawing.Size(150, 21);
				labels[i].TabIndex = 2 * i;
				labels[i].Text = texts[i];
				labels[i].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				fields[i].Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
				fields[i].Location = new System.Drawing.Point(168, 8 + i * 28);
				fields[i].Size = new System.Drawing.Size(364, 21);
				fields[i].TabIndex = 2 * i + 1;
				if (fields[i] is ComboBox)
					((ComboBox)fields[i]).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.Controls.Add(labels[i]);
				this.Controls.Add(fields[i]);
			}
			this.w_cmbWebApp.SelectedIndexChanged += new System.EventHandler(this.On_WebApp_Changed);
			this.w_cmbLang.SelectedIndexChanged += new System.EventHandler(this.On_Lang_Changed);
			// 
			// SPCreateSiteCollectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "SPCreateSiteCollectionControl";
			this.Size = new System.Drawing.Size(544, 268);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The settings shown by LoadUI and written by SaveUI.
		/// </summary>
		public SPCreateSiteCollectionSettings Settings
		{
			get { return m_settings; }
			set { m_settings = value; }
		}

		/// <summary>
		/// The server whose web applications and languages are offered; when null, the
		/// settings' TargetServer.
		/// </summary>
		public SPServer Target
		{
			get { return m_target; }
			set { m_target = value; }
		}

		/// <summary>
		/// Fills the fields from the settings and the target server.
		/// </summary>
		public void LoadUI()
		{
			if (m_settings == null)
				return;
			SPServer server = m_target != null ? m_target : m_settings.TargetServer;
			w_tbUrl.Text = m_settings.URL;
			w_tbTitle.Text = m_settings.Title;
			w_tbDescription.Text = m_settings.Description;
			w_tbOwner.Text = m_settings.OwnerLogin;
			w_tbSecondaryOwner.Text = m_settings.SecondaryOwnerLogin;
			if (server == null)
				return;

			w_cmbWebApp.Items.Clear();
			foreach (SPWebApplication webApp in server.WebApplications)
			{
				w_cmbWebApp.Items.Add(webApp);
				if (m_settings.WebApplication != null && webApp.URL == m_settings.WebApplication.URL)
					w_cmbWebApp.SelectedItem = webApp;
			}
			if (w_cmbWebApp.SelectedIndex < 0 && w_cmbWebApp.Items.Count > 0)
				w_cmbWebApp.SelectedIndex = 0;
			if (m_settings.Path != null)
				w_cmbPath.SelectedItem = m_settings.Path.Trim('/');

			w_cmbLang.Items.Clear();
			foreach (SPLanguage language in server.Languages)
			{
				w_cmbLang.Items.Add(language);
				if (m_settings.Language != null && language.LCID == m_settings.Language.LCID)
					w_cmbLang.SelectedItem = language;
			}
			if (w_cmbLang.SelectedIndex < 0 && w_cmbLang.Items.Count > 0)
				w_cmbLang.SelectedIndex = 0;
			if (m_settings.Template != null && w_cmbLang.SelectedItem != null)
				w_cmbTemplate.SelectedItem = ((SPLanguage)w_cmbLang.SelectedItem).Templates[m_settings.Template.Name];
		}

		/// <summary>
		/// Writes the fields to the settings; false (after telling the user) when one that is
		/// needed is missing.
		/// </summary>
		public bool SaveUI()
		{
			string sMissing = null;
			if (w_cmbWebApp.SelectedItem == null)
				sMissing = "a web application";
			else if (w_tbUrl.Text.Trim() == "")
				sMissing = "a URL name";
			else if (w_tbTitle.Text.Trim() == "")
				sMissing = "a title";
			else if (w_cmbLang.SelectedItem == null)
				sMissing = "a language";
			else if (w_cmbTemplate.SelectedItem == null)
				sMissing = "a template";
			else if (w_tbOwner.Text.Trim() == "")
				sMissing = "a primary owner login";
			if (sMissing != null)
			{
				MessageBox.Show("You must specify " + sMissing + ".", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			m_settings.WebApplication = (SPWebApplication)w_cmbWebApp.SelectedItem;
			// The managed path is kept with the separator that the URL name follows ("sites/").
			m_settings.Path = w_cmbPath.SelectedItem == null ? "" : w_cmbPath.SelectedItem + "/";
			m_settings.URL = w_tbUrl.Text.Trim();
			m_settings.Title = w_tbTitle.Text;
			m_settings.Description = w_tbDescription.Text;
			m_settings.Language = (SPLanguage)w_cmbLang.SelectedItem;
			m_settings.Template = (SPTemplate)w_cmbTemplate.SelectedItem;
			m_settings.OwnerLogin = w_tbOwner.Text.Trim();
			m_settings.SecondaryOwnerLogin = w_tbSecondaryOwner.Text.Trim();
			return true;
		}

		private void On_WebApp_Changed(object sender, EventArgs e)
		{
			w_cmbPath.Items.Clear();
			foreach (string sPath in ((SPWebApplication)w_cmbWebApp.SelectedItem).Paths)
				w_cmbPath.Items.Add(sPath);
			if (w_cmbPath.Items.Count > 0)
				w_cmbPath.SelectedIndex = 0;
		}

		private void On_Lang_Changed(object sender, EventArgs e)
		{
			SPLanguage language = (SPLanguage)w_cmbLang.SelectedItem;
			string sTemplate = w_cmbTemplate.SelectedItem == null ? null : ((SPTemplate)w_cmbTemplate.SelectedItem).Name;
			w_cmbTemplate.Items.Clear();
			foreach (SPTemplate template in language.TemplateArray)
			{
				if (!template.IsHidden)
					w_cmbTemplate.Items.Add(template);
			}
			// The template chosen before stays chosen when the new language has it too.
			if (sTemplate != null)
				w_cmbTemplate.SelectedItem = language.Templates[sTemplate];
			if (LanguageChanged != null)
				LanguageChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, language));
		}
	}
}
