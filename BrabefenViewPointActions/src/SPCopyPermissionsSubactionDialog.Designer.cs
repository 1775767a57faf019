namespace Brabefen.ViewPoint.Actions
{
	using System;
	using System.Windows.Forms;
	public class SPCopyPermissionsSubactionDialog : Form
	{		
		#region Non-generated

		public SPCopyPermissionsSubactionDialog()
		{
			InitializeComponent();
		}

		public bool DeleteExistingPermissions
		{
			get
			{
				return this.w_cbDeleteExistingPermissions.Checked;
			}
			set
			{
				this.w_cbDeleteExistingPermissions.Checked = value;
			}
		}

		private void On_btnOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void On_btnCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Clean up any resources used by the form
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Designer Methods

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.w_btnOk = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.w_cbDeleteExistingPermissions = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// w_btnOk
			// 
			this.w_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnOk.Location = new System.Drawing.Point(206, 39);
			this.w_btnOk.Name = "w_btnOk";
			this.w_btnOk.Size = new System.Drawing.Size(71, 28);
			this.w_btnOk.TabIndex = 1;
			this.w_btnOk.Text = "&OK";
			this.w_btnOk.UseVisualStyleBackColor = true;
			this.w_btnOk.Click += new System.EventHandler(this.On_btnOk_Click);
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(283, 39);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(71, 28);
			this.w_btnCancel.TabIndex = 2;
			this.w_btnCancel.Text = "&Cancel";
			this.w_btnCancel.UseVisualStyleBackColor = true;
			this.w_btnCancel.Click += new System.EventHandler(this.On_btnCancel_Click);
            // 
            // w_cbDeleteExistingPermissions
            // 
            this.w_cbDeleteExistingPermissions.AutoSize = true;
            this.w_cbDeleteExistingPermissions.Checked = true;
            this.w_cbDeleteExistingPermissions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.w_cbDeleteExistingPermissions.Location = new System.Drawing.Point(12, 12);
            this.w_cbDeleteExistingPermissions.Name = "w_cbDeleteExistingPermissions";
            this.w_cbDeleteExistingPermissions.Size = new System.Drawing.Size(336, 17);
            this.w_cbDeleteExistingPermissions.TabIndex = 6;
            this.w_cbDeleteExistingPermissions.Text = "Delete all permissions on the target that do not exist on the source";
            this.w_cbDeleteExistingPermissions.UseVisualStyleBackColor = true;
            // 
            // SPCopyPermissionsSubactionDialog
            // 
            this.AcceptButton = this.w_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(366, 79);
            this.ControlBox = false;
            this.Controls.Add(this.w_cbDeleteExistingPermissions);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SPCopyPermissionsSubactionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Permissions Options";
            this.ResumeLayout(false);
            this.PerformLayout();
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button w_btnOk;
		private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.CheckBox w_cbDeleteExistingPermissions;
        #endregion
	}
}
