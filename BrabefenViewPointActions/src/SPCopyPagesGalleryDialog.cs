/*
 * Offers three check boxes whose states a caller sets and reads through the boolean properties.
 * The OK and Cancel buttons carry DialogResult values, and the Enter and Escape keys map to them
 * through AcceptButton and CancelButton.
 */
#region

using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyPagesGalleryDialog : Form
	{
		private IContainer components = null;
		private Button w_btnCancel;
		private Button w_btnOK;
		private CheckBox w_cbMasterPages;
		private CheckBox w_cbPageLayouts;
		private CheckBox w_cbResources;

		#region Public Properties

		/// <summary>
		/// Each property reads and writes its check box directly, so it works only after the
		/// constructor has run InitializeComponent.
		/// </summary>
		public bool CopyMasterPages
		{
			get { return w_cbMasterPages.Checked; }
			set { w_cbMasterPages.Checked = value; }
		}

		public bool CopyPageLayouts
		{
			get { return w_cbPageLayouts.Checked; }
			set { w_cbPageLayouts.Checked = value; }
		}

		public bool CopyResources
		{
			get { return w_cbResources.Checked; }
			set { w_cbResources.Checked = value; }
		}

		#endregion

		public SPCopyPagesGalleryDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Disposes the component container only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SPCopyPagesGalleryDialog));
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_cbMasterPages = new System.Windows.Forms.CheckBox();
			this.w_cbPageLayouts = new System.Windows.Forms.CheckBox();
			this.w_cbResources = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((AnchorStyles) (AnchorStyles.Bottom | AnchorStyles.Right));
			this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(188, 97);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(64, 23);
			this.w_btnCancel.TabIndex = 4;
			this.w_btnCancel.Text = "Cancel";
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((AnchorStyles) (AnchorStyles.Bottom | AnchorStyles.Right));
			this.w_btnOK.Cursor = System.Windows.Forms.Cursors.Default;
			this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(108, 97);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(72, 24);
			this.w_btnOK.TabIndex = 3;
			this.w_btnOK.Text = "OK";
			// 
			// w_cbMasterPages
			// 
			this.w_cbMasterPages.Anchor =
				((AnchorStyles)
				 (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			this.w_cbMasterPages.Location = new System.Drawing.Point(12, 12);
			this.w_cbMasterPages.Name = "w_cbMasterPages";
			this.w_cbMasterPages.Size = new System.Drawing.Size(240, 24);
			this.w_cbMasterPages.TabIndex = 5;
			this.w_cbMasterPages.Text = "Copy Master Pages";
			this.w_cbMasterPages.UseVisualStyleBackColor = true;
			// 
			// w_cbPageLayouts
			// 
			this.w_cbPageLayouts.Anchor =
				((AnchorStyles)
				 (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			this.w_cbPageLayouts.Location = new System.Drawing.Point(12, 36);
			this.w_cbPageLayouts.Name = "w_cbPageLayouts";
			this.w_cbPageLayouts.Size = new System.Drawing.Size(240, 24);
			this.w_cbPageLayouts.TabIndex = 6;
			this.w_cbPageLayouts.Text = "Copy Page Layouts";
			this.w_cbPageLayouts.UseVisualStyleBackColor = true;
			// 
			// w_cbResources
			// 
			this.w_cbResources.Anchor =
				((AnchorStyles)
				 (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			this.w_cbResources.Location = new System.Drawing.Point(12, 60);
			this.w_cbResources.Name = "w_cbResources";
			this.w_cbResources.Size = new System.Drawing.Size(240, 24);
			this.w_cbResources.TabIndex = 7;
			this.w_cbResources.Text = "Copy Other Resources";
			this.w_cbResources.UseVisualStyleBackColor = true;
			// 
			// SPCopyPagesGalleryDialog
			// 
			this.AcceptButton = this.w_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_btnCancel;
			this.ClientSize = new System.Drawing.Size(264, 132);
			this.Controls.Add(this.w_cbResources);
			this.Controls.Add(this.w_cbPageLayouts);
			this.Controls.Add(this.w_cbMasterPages);
			this.Controls.Add(this.w_btnCancel);
			this.Controls.Add(this.w_btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.Name = "SPCopyPagesGalleryDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Copy Master Page Gallery Options";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
