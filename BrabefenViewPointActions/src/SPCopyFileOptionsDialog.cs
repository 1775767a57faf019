/*
 * A modal form that edits an SPCopyFileOptions object in place. Setting Options copies its flags
 * into the checkboxes and disables the ones that do not apply to the destination list's type. OK
 * validates the choices, writes them back and closes with DialogResult.OK. Cancel closes without
 * writing. Options must be set before the form is shown, because both UpdateUI and SaveUI read its
 * DestinationList.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Brabefen.SharePoint;
using Brabefen.SharePoint.Adapters;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyFileOptionsDialog : System.Windows.Forms.Form
	{

		#region Fields (7) 

		private System.ComponentModel.Container components = null;
		private SPCopyFileOptions m_options;
		private System.Windows.Forms.Button w_btnCancel;
		private System.Windows.Forms.Button w_btnOK;
		private System.Windows.Forms.CheckBox w_cbAddMetadata;
		private System.Windows.Forms.CheckBox w_cbAttachments;
		private System.Windows.Forms.CheckBox w_cbPreserveFolders;

		#endregion Fields 

		#region Constructors (1) 

		public SPCopyFileOptionsDialog()
		{
			InitializeComponent();
		}

		#endregion Constructors 

		#region Properties (1) 

		public SPCopyFileOptions Options
		{
			get { return this.m_options; }
			// Setting this immediately runs UpdateUI, so a null value or a null DestinationList
			// fails here. SaveUI later writes into the object held here.
			set
			{
				this.m_options = value;
				UpdateUI();
			}
		}

		#endregion Properties 

		#region Methods (6) 

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPCopyFileOptionsDialog));
			this.w_cbPreserveFolders = new System.Windows.Forms.CheckBox();
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.w_cbAddMetadata = new System.Windows.Forms.CheckBox();
			this.w_cbAttachments = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// w_cbPreserveFolders
			// 
			this.w_cbPreserveFolders.Location = new System.Drawing.Point(16, 16);
			this.w_cbPreserveFolders.Name = "w_cbPreserveFolders";
			this.w_cbPreserveFolders.Size = new System.Drawing.Size(112, 24);
			this.w_cbPreserveFolders.TabIndex = 0;
			this.w_cbPreserveFolders.Text = "Preserve Folders";
			// 
			// w_btnOK
			// 
			this.w_btnOK.Location = new System.Drawing.Point(152, 104);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(56, 24);
			this.w_btnOK.TabIndex = 1;
			this.w_btnOK.Text = "OK";
			this.w_btnOK.Click += new System.EventHandler(this.On_OK);
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Location = new System.Drawing.Point(216, 104);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(64, 23);
			this.w_btnCancel.TabIndex = 2;
			this.w_btnCancel.Text = "Cancel";
			this.w_btnCancel.Click += new System.EventHandler(this.On_Cancel);
			// 
			// w_cbAddMetadata
			// 
			this.w_cbAddMetadata.Location = new System.Drawing.Point(16, 40);
			this.w_cbAddMetadata.Name = "w_cbAddMetadata";
			this.w_cbAddMetadata.Size = new System.Drawing.Size(200, 24);
			this.w_cbAddMetadata.TabIndex = 3;
			this.w_cbAddMetadata.Text = "Add Source Directory Metadata";
			// 
			// w_cbAttachments
			// 
			this.w_cbAttachments.Location = new System.Drawing.Point(16, 64);
			this.w_cbAttachments.Name = "w_cbAttachments";
			this.w_cbAttachments.Size = new System.Drawing.Size(208, 24);
			this.w_cbAttachments.TabIndex = 4;
			this.w_cbAttachments.Text = "Include Files as Attachments";
			// 
			// SPCopyFileOptionsDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 133);
			this.Controls.Add(this.w_cbAttachments);
			this.Controls.Add(this.w_cbAddMetadata);
			this.Controls.Add(this.w_btnCancel);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_cbPreserveFolders);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SPCopyFileOptionsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "File Copy Options";
			this.ResumeLayout(false);
		}

		private void On_Cancel(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void On_OK(object sender, System.EventArgs e)
		{
			// If validation fails, the form stays open and DialogResult is left unchanged.
			if (!SaveUI())
				return;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private bool SaveUI()
		{
			// A destination that is not a document library must have metadata or attachments
			// checked, or the copy would produce items with nothing in them.
			if (this.m_options.DestinationList.Properties.BaseType != ListType.DocumentLibrary && !(this.w_cbAddMetadata.Checked || this.w_cbAttachments.Checked))
			{
				MessageBox.Show("To avoid creating empty list items, the file metadata or attachment option must be selected.", "Invalid Options", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
			// ANDing with Enabled keeps any option disabled by UpdateUI false in the saved result.
			this.m_options.PreserveFolders = this.w_cbPreserveFolders.Checked && this.w_cbPreserveFolders.Enabled;
			this.m_options.AddDirectoryMetadata = this.w_cbAddMetadata.Checked && this.w_cbAddMetadata.Enabled;
			this.m_options.IncludeAttachements = this.w_cbAttachments.Checked && this.w_cbAttachments.Enabled;
			return true;
		}

		private void UpdateUI()
		{
			this.w_cbPreserveFolders.Checked = this.m_options.PreserveFolders;
			this.w_cbAddMetadata.Checked = this.m_options.AddDirectoryMetadata;
			this.w_cbAttachments.Checked = this.m_options.IncludeAttachements;
			ListType baseType = this.m_options.DestinationList.Properties.BaseType;
			// A non-library list on a site whose version string does not start with "12" gets
			// Preserve Folders cleared and locked.
			if (baseType != ListType.DocumentLibrary && !((SPNode)this.m_options.DestinationList).ParentSite.SharePointVersion.StartsWith("12"))
			{
				this.w_cbPreserveFolders.Checked = false;
				this.w_cbPreserveFolders.Enabled = false;
			}
			// Document libraries and discussion lists never keep the attachments option.
			if (baseType == ListType.DocumentLibrary || baseType == ListType.Discussion)
			{
				this.w_cbAttachments.Checked = false;
				this.w_cbAttachments.Enabled = false;
			}
		}

		#endregion Methods 
	}
}
