/*
 * Builds a help toolbar button whose context menu opens a compiled help file beside the executing
 * assembly, shows the about dialog, or runs a license update. The constructor builds the controls
 * first, then hides the license-update item unless the entry assembly's full name starts and ends
 * with fixed strings. Any exception during that setup is swallowed, leaving the control as built
 * so far.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using Brabefen;
using Brabefen.Actions;
using Brabefen.Interfaces;
using Brabefen.Security;
using Brabefen.SharePoint;
using Brabefen.UI.WinForms.Dialogs;
using Brabefen.UI.WinForms.Widgets;
using Brabefen.ViewPoint.Actions;
using Brabefen.Widgets;

namespace Brabefen.ViewPoint.Widgets
{
	public class HelpMenu : System.Windows.Forms.UserControl
	{
		#region Constructors

		public HelpMenu()
		{
			try
			{
				// This call must come first because it creates w_mnuUpdateLicense, which the check
				// below may hide.
				InitializeComponent();

				// If there is no entry assembly, aExe is null and the empty catch swallows the
				// failure, so the update item stays visible.
				System.Reflection.Assembly aExe = System.Reflection.Assembly.GetEntryAssembly();

				bool bMLUpdateMenuVisible = false;
				string sName = aExe.FullName.Trim();
				// Both ends of the trimmed full name must match, and either mismatch keeps the
				// flag false.
				if( sName.StartsWith("ObreTro") &&
						  sName.EndsWith("3b240fac3e39fc03") )
				{
					bMLUpdateMenuVisible = true;
				}

				if( !bMLUpdateMenuVisible )
				{
					this.w_mnuUpdateLicense.Visible = false;
				}
			}
			catch{}
		}

		#endregion

		#region Disposal
        protected override void Dispose(bool disposing)
		{
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Events

        #region General

        /// <summary>
        /// This handler delegates entirely to the license provider and, unlike the other two
        /// handlers, catches no exception.
        /// </summary>
        private void On_UpateLicense(object sender, System.EventArgs e)
		{
			Brabefen.Licensing.MLLicenseProvider.Update();
		}

		private void On_mnuItemHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				ViewPointAboutDialog dialog = new ViewPointAboutDialog();
				// Any exception while creating or showing the dialog is reported as a warning
				// instead of propagating.
				dialog.ShowDialog();
			}
			catch(Exception oEx)
			{
				MessageBox.Show("Error: \n" + oEx.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void On_mnuHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The help file is looked up in the folder of the assembly that contains this
				// control, not in the folder of the entry assembly.
				string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
				DirectoryInfo di = Directory.GetParent(location);
				System.Diagnostics.Process helpOpener = new System.Diagnostics.Process();
				helpOpener.StartInfo.FileName = Path.Combine(di.FullName, "SharePoint Site Migration Manager Documentation.chm");
				// Shell execution lets the registered viewer open the .chm, and a missing file
				// surfaces as an exception shown in the message box below.
				helpOpener.StartInfo.UseShellExecute = true;
                helpOpener.Start();
			}
			catch(Exception error)
			{
				System.Windows.Forms.MessageBox.Show(error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#endregion

		#region GeneratedCode

		private System.Windows.Forms.ContextMenu w_contextMenuHelp;
		private System.Windows.Forms.MenuItem w_mnuHelp;
		private System.Windows.Forms.MenuItem w_mnuHelpAbout;
        private System.Windows.Forms.MenuItem w_mnuUpdateLicense;
        private ToolbarDropDownButton w_toolbar;
        private ImageList w_imageListWide;
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// The three menu items are added in order with Index values 0 to 2 matching that order,
		/// and the menu is attached to the toolbar button.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpMenu));
            this.w_toolbar = new ToolbarDropDownButton();
            this.w_contextMenuHelp = new System.Windows.Forms.ContextMenu();
            this.w_mnuHelp = new System.Windows.Forms.MenuItem();
            this.w_mnuHelpAbout = new System.Windows.Forms.MenuItem();
            this.w_mnuUpdateLicense = new System.Windows.Forms.MenuItem();
            this.w_imageListWide = new ImageList(this.components);
            this.SuspendLayout();
            // 
            // w_toolbar
            // 
            this.w_toolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_toolbar.Location = new System.Drawing.Point(0, 0);
            this.w_toolbar.Name = "w_toolbar";
            this.w_toolbar.Size = new System.Drawing.Size(80, 81);
            this.w_toolbar.TabIndex = 26;
            this.w_toolbar.ToolBarContextMenu = this.w_contextMenuHelp;
            this.w_toolbar.ToolBarImageIndex = 0;
            this.w_toolbar.ToolBarImageList = this.w_imageListWide;
            this.w_toolbar.ToolBarText = "";
            this.w_toolbar.ToolBarToolTipText = "Help";
            // 
            // w_contextMenuHelp
            // 
            this.w_contextMenuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.w_mnuHelp,
            this.w_mnuHelpAbout,
            this.w_mnuUpdateLicense});
            // 
            // w_mnuHelp
            // 
            this.w_mnuHelp.Index = 0;
            this.w_mnuHelp.Text = "Help Topics";
            this.w_mnuHelp.Click += new System.EventHandler(this.On_mnuHelp_Click);
            // 
            // w_mnuHelpAbout
            // 
            this.w_mnuHelpAbout.Index = 1;
            this.w_mnuHelpAbout.Text = "About...";
            this.w_mnuHelpAbout.Click += new System.EventHandler(this.On_mnuItemHelp_Click);
            // 
            // w_mnuUpdateLicense
            // 
            this.w_mnuUpdateLicense.Index = 2;
            this.w_mnuUpdateLicense.Text = "Update License...";
            this.w_mnuUpdateLicense.Click += new System.EventHandler(this.On_UpateLicense);
            // 
            // w_imageListWide
            // 
            this.w_imageListWide.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.w_imageListWide.ImageSize = new System.Drawing.Size(54, 16);
            this.w_imageListWide.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("w_imageListWide.ImageStream")));
            this.w_imageListWide.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // HelpMenu
            // 
            this.Controls.Add(this.w_toolbar);
            this.Name = "HelpMenu";
            this.Size = new System.Drawing.Size(80, 81);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
