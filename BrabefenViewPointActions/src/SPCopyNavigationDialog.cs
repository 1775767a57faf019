/*
 * Shows a modal form of navigation-copy options that the caller presets, shows, and reads back
 * after OK. Three check boxes are exposed as bool properties. CanCopyTopNav can disable the
 * top-bar option, and CopyTopNavBar then reports false. A button opens SPListNameMappingDialog on
 * a copy-in, copy-out dictionary of list name mappings that this form owns.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyNavigationDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private CheckBox w_cbCopyTopNavBar;
		private CheckBox w_cbCopyQuickLaunch;
		private CheckBox w_cbCopySubSiteNavigation;
		private Button w_bCancel;
		private Button w_bOkay;
		private Button w_bEditListNameMappings;

		/// <summary>
		/// This instance is never replaced. The setter copies entries into it instead of swapping
		/// references.
		/// </summary>
		private Dictionary<string, string> m_ListNameMappings = new Dictionary<string, string>();

		public SPCopyNavigationDialog()
		{
			InitializeComponent();
		}

		public bool CopyTopNavBar 
		{
			// Reports true only when the box is both checked and enabled, so a checked but
			// disabled box reads as false.
			get { return w_cbCopyTopNavBar.Checked && w_cbCopyTopNavBar.Enabled; }
			set { w_cbCopyTopNavBar.Checked = value; }
		}

		public bool CopyQuickLaunch
		{
			get { return w_cbCopyQuickLaunch.Checked; }
			set { w_cbCopyQuickLaunch.Checked = value; }
		}

		public bool CopySubSiteNavigation
		{
			get { return w_cbCopySubSiteNavigation.Checked; }
			set { w_cbCopySubSiteNavigation.Checked = value; }
		}

		public bool CanCopyTopNav
		{
			get { return w_cbCopyTopNavBar.Enabled; }
			set
			{
				w_cbCopyTopNavBar.Enabled = value;
				// Disabling also unchecks the box, so enabling it again later does not restore an
				// earlier checked state. Enabling leaves Checked as it is.
				if (!value) 
					w_cbCopyTopNavBar.Checked = value;
			}
		}

		public Dictionary<string, string> ListNameMappings
		{
			// Returns the live internal dictionary, so a caller who changes it changes this form's
			// mappings.
			get { return m_ListNameMappings; }
			set 
			{ 
				// Clearing and then copying makes the result hold exactly the entries of value,
				// and later changes to value do not reach this dictionary.
				m_ListNameMappings.Clear();
				foreach (string key in value.Keys)
					m_ListNameMappings.Add(key, value[key]);
			}
		}

		private void w_bEditListNameMappings_Click(object sender, System.EventArgs e)
		{
			SPListNameMappingDialog dialog = new SPListNameMappingDialog();
			// If the user does not press OK, nothing is copied back from the dialog.
			dialog.Mappings = this.ListNameMappings;
			if (dialog.ShowDialog() == DialogResult.OK)
				this.ListNameMappings = dialog.Mappings;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion Windows Form Designer generated code

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
			Justification = "Designer code is excluded")]
		private void InitializeComponent()
		{
			this.w_cbCopyTopNavBar = new System.Windows.Forms.CheckBox();
			this.w_cbCopyQuickLaunch = new System.Windows.Forms.CheckBox();
			this.w_cbCopySubSiteNavigation = new System.Windows.Forms.CheckBox();
			this.w_bCancel = new System.Windows.Forms.Button();
			this.w_bOkay = new System.Windows.Forms.Button();
			this.w_bEditListNameMappings = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_cbCopyTopNavBar
			// 
			this.w_cbCopyTopNavBar.AutoSize = true;
			this.w_cbCopyTopNavBar.Location = new System.Drawing.Point(12, 12);
			this.w_cbCopyTopNavBar.Name = "w_cbCopyTopNavBar";
			this.w_cbCopyTopNavBar.Size = new System.Drawing.Size(186, 17);
			this.w_cbCopyTopNavBar.TabIndex = 0;
			this.w_cbCopyTopNavBar.Text = "Copy Top Navigation Bar Settings";
			this.w_cbCopyTopNavBar.UseVisualStyleBackColor = true;
			// 
			// w_cbCopyQuickLaunch
			// 
			this.w_cbCopyQuickLaunch.AutoSize = true;
			this.w_cbCopyQuickLaunch.Location = new System.Drawing.Point(12, 35);
			this.w_cbCopyQuickLaunch.Name = "w_cbCopyQuickLaunch";
			this.w_cbCopyQuickLaunch.Size = new System.Drawing.Size(191, 17);
			this.w_cbCopyQuickLaunch.TabIndex = 1;
			this.w_cbCopyQuickLaunch.Text = "Copy Quick Launch Menu Settings";
			this.w_cbCopyQuickLaunch.UseVisualStyleBackColor = true;
			// 
			// w_cbCopySubSiteNavigation
			// 
			this.w_cbCopySubSiteNavigation.AutoSize = true;
			this.w_cbCopySubSiteNavigation.Location = new System.Drawing.Point(12, 58);
			this.w_cbCopySubSiteNavigation.Name = "w_cbCopySubSiteNavigation";
			this.w_cbCopySubSiteNavigation.Size = new System.Drawing.Size(147, 17);
			this.w_cbCopySubSiteNavigation.TabIndex = 2;
			this.w_cbCopySubSiteNavigation.Text = "Copy Sub Site Navigation";
			this.w_cbCopySubSiteNavigation.UseVisualStyleBackColor = true;
			// 
			// w_bCancel
			// 
			this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_bCancel.Location = new System.Drawing.Point(128, 110);
			this.w_bCancel.Name = "w_bCancel";
			this.w_bCancel.Size = new System.Drawing.Size(75, 23);
			this.w_bCancel.TabIndex = 3;
			this.w_bCancel.Text = "Cancel";
			this.w_bCancel.UseVisualStyleBackColor = true;
			// 
			// w_bOkay
			// 
			this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.w_bOkay.Location = new System.Drawing.Point(47, 110);
			this.w_bOkay.Name = "w_bOkay";
			this.w_bOkay.Size = new System.Drawing.Size(75, 23);
			this.w_bOkay.TabIndex = 4;
			this.w_bOkay.Text = "OK";
			this.w_bOkay.UseVisualStyleBackColor = true;
			// 
			// w_bEditListNameMappings
			// 
			this.w_bEditListNameMappings.Location = new System.Drawing.Point(12, 81);
			this.w_bEditListNameMappings.Name = "w_bEditListNameMappings";
			this.w_bEditListNameMappings.Size = new System.Drawing.Size(147, 23);
			this.w_bEditListNameMappings.TabIndex = 5;
			this.w_bEditListNameMappings.Text = "Edit list name mappings...";
			this.w_bEditListNameMappings.UseVisualStyleBackColor = true;
			this.w_bEditListNameMappings.Click += new System.EventHandler(this.w_bEditListNameMappings_Click);
			// 
			// SPCopyNavigationDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(211, 141);
			this.ControlBox = false;
			this.Controls.Add(this.w_bEditListNameMappings);
			this.Controls.Add(this.w_bOkay);
			this.Controls.Add(this.w_bCancel);
			this.Controls.Add(this.w_cbCopySubSiteNavigation);
			this.Controls.Add(this.w_cbCopyQuickLaunch);
			this.Controls.Add(this.w_cbCopyTopNavBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "SPCopyNavigationDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Copy Navigation Settings";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Component Designer generated code
	}
}
