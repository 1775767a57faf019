using System;
using System.Windows.Forms;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// Asks for the address of a site to connect to and the account to connect with (an empty user
	/// name connects with the current Windows account).
	/// </summary>
	public class ConnectToSiteDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label w_labelUrl;
		private System.Windows.Forms.TextBox w_textBoxUrl;
		private System.Windows.Forms.Label w_labelUserName;
		private System.Windows.Forms.TextBox w_textBoxUserName;
		private System.Windows.Forms.Label w_labelPassword;
		private System.Windows.Forms.TextBox w_textBoxPassword;
		private System.Windows.Forms.Button w_buttonOK;
		private System.Windows.Forms.Button w_buttonCancel;

		public ConnectToSiteDialog()
		{
			InitializeComponent();
		}

		/// <summary>The site's address, e.g. http://server/sites/team.</summary>
		public string SiteUrl
		{
			get { return w_textBoxUrl.Text.Trim(); }
			set { w_textBoxUrl.Text = value; }
		}

		/// <summary>The login, as "user" or "domain\user".</summary>
		public string UserName
		{
			// An all-blank entry reads as "", the current-account case.
			get { return w_textBoxUserName.Text.Trim(); }
			set { w_textBoxUserName.Text = value; }
		}

		public string Password
		{
			// Returned as typed, spaces kept, unlike SiteUrl and UserName.
			get { return w_textBoxPassword.Text; }
			set { w_textBoxPassword.Text = value; }
		}

		private void InitializeComponent()
		{
			this.w_labelUrl = new System.Windows.Forms.Label();
			this.w_textBoxUrl = new System.Windows.Forms.TextBox();
			this.w_labelUserName = new System.Windows.Forms.Label();
			this.w_textBoxUserName = new System.Windows.Forms.TextBox();
			this.w_labelPassword = new System.Windows.Forms.Label();
			this.w_textBoxPassword = new System.Windows.Forms.TextBox();
			this.w_buttonOK = new System.Windows.Forms.Button();
			this.w_buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_labelUrl
			// 
			this.w_labelUrl.Location = new System.Drawing.Point(12, 15);
			this.w_labelUrl.Name = "w_labelUrl";
			this.w_labelUrl.Size = new System.Drawing.Size(80, 16);
			this.w_labelUrl.TabIndex = 0;
			this.w_labelUrl.Text = "Site URL:";
			// 
			// w_textBoxUrl
			// 
			this.w_textBoxUrl.Location = new System.Drawing.Point(96, 12);
			this.w_textBoxUrl.Name = "w_textBoxUrl";
			this.w_textBoxUrl.Size = new System.Drawing.Size(280, 20);
			this.w_textBoxUrl.TabIndex = 1;
			this.w_textBoxUrl.Text = "http://";
			// 
			// w_labelUserName
			// 
			this.w_labelUserName.Location = new System.Drawing.Point(12, 43);
			this.w_labelUserName.Name = "w_labelUserName";
			this.w_labelUserName.Size = new System.Drawing.Size(80, 16);
			this.w_labelUserName.TabIndex = 2;
			this.w_labelUserName.Text = "User name:";
			// 
			// w_textBoxUserName
			// 
			this.w_textBoxUserName.Location = new System.Drawing.Point(96, 40);
			this.w_textBoxUserName.Name = "w_textBoxUserName";
			this.w_textBoxUserName.Size = new System.Drawing.Size(280, 20);
			this.w_textBoxUserName.TabIndex = 3;
			// 
			// w_labelPassword
			// 
			this.w_labelPassword.Location = new System.Drawing.Point(12, 71);
			this.w_labelPassword.Name = "w_labelPassword";
			this.w_labelPassword.Size = new System.Drawing.Size(80, 16);
			this.w_labelPassword.TabIndex = 4;
			this.w_labelPassword.Text = "Password:";
			// 
			// w_textBoxPassword
			// 
			this.w_textBoxPassword.Location = new System.Drawing.Point(96, 68);
			this.w_textBoxPassword.Name = "w_textBoxPassword";
			this.w_textBoxPassword.Size = new System.Drawing.Size(280, 20);
			this.w_textBoxPassword.TabIndex = 5;
			this.w_textBoxPassword.UseSystemPasswordChar = true;
			// 
			// w_buttonOK
			// 
			this.w_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.w_buttonOK.Location = new System.Drawing.Point(220, 104);
			this.w_buttonOK.Name = "w_buttonOK";
			this.w_buttonOK.Size = new System.Drawing.Size(75, 23);
			this.w_buttonOK.TabIndex = 6;
			this.w_buttonOK.Text = "OK";
			// 
			// w_buttonCancel
			// 
			this.w_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_buttonCancel.Location = new System.Drawing.Point(301, 104);
			this.w_buttonCancel.Name = "w_buttonCancel";
			this.w_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.w_buttonCancel.TabIndex = 7;
			this.w_buttonCancel.Text = "Cancel";
			// 
			// ConnectToSiteDialog
			// 
			this.AcceptButton = this.w_buttonOK;
			this.CancelButton = this.w_buttonCancel;
			this.ClientSize = new System.Drawing.Size(390, 139);
			this.Controls.Add(this.w_labelUrl);
			this.Controls.Add(this.w_textBoxUrl);
			this.Controls.Add(this.w_labelUserName);
			this.Controls.Add(this.w_textBoxUserName);
			this.Controls.Add(this.w_labelPassword);
			this.Controls.Add(this.w_textBoxPassword);
			this.Controls.Add(this.w_buttonOK);
			this.Controls.Add(this.w_buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConnectToSiteDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to Site";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
