/*
 * Hosts the main window: outside the designer it first checks the license, then builds an embedded
 * explorer control, restores the window size and panel layout from DialogSettings.Instance, and
 * puts the current license type in the title. While the window is open, its size, maximized state
 * and panel settings are written back into the same settings object, and that object and three
 * other settings stores are saved once the window has closed. A LicenseUpdated event retitles the
 * window. Painting can show a one-time license notice. Closing can be held back by running
 * processes or an unsaved batch file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;



using Brabefen.ViewPoint.Actions;
using Brabefen.Licensing;
using Brabefen.SharePoint;


namespace Brabefen.ViewPoint.Widgets
{
	public class ViewPointDialog : Form
	{
		/// <summary>
		/// Only child control, docked to fill the form; the sites, batch file state and panel
		/// layout this form reads or restores all come through it.
		/// </summary>
		private Brabefen.ViewPoint.Widgets.ExplorerFullControl w_explorerFullControl;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

	    /// <summary>
	    /// Set on the first call to DisplayEvalMessage, so the license notice appears at most once
	    /// per dialog instance.
	    /// </summary>
	    private bool m_bHasDisplayedMessage;

        public ViewPointDialog()
        {
			LicenseContext context = LicenseManager.CurrentContext;

            // Outside the designer, a failed license check disposes the form and returns before
            // InitializeComponent runs, so no child control is built and no LicenseUpdated handler
            // is attached; in the designer the check is skipped.
            if ( context.UsageMode != LicenseUsageMode.Designtime )
            if(!MLLicenseProvider.Validate())
            {
                Dispose();
                return;
            }
            // Keeps the title in step with the license type whenever the provider raises
            // LicenseUpdated.
            MLLicenseProvider.LicenseUpdated += new EventHandler(On_MLLicenseProvider_LicenseUpdated);
			InitializeComponent();
            // Runs after InitializeComponent so the stored size and panel settings replace the
            // designer defaults (664 by 301 client size, explorer width 375, batch view height
            // 140).
            this.Size = new System.Drawing.Size(DialogSettings.Instance.MainDialogWidth, DialogSettings.Instance.MainDialogHeight);
            w_explorerFullControl.DetailsShowing = DialogSettings.Instance.SecondExplorerShow;
            w_explorerFullControl.ExplorerWidth = DialogSettings.Instance.PrimaryExplorerWidth;
			w_explorerFullControl.BatchCopyViewShowing = DialogSettings.Instance.BatchCopyViewShow;
            w_explorerFullControl.BatchCopyViewHeight = DialogSettings.Instance.BatchCopyViewHeight;
            w_explorerFullControl.AddSplitterMovedEventHandlers();
            w_explorerFullControl.SiteUrlsShowing = DialogSettings.Instance.SiteUrlsShow;
            w_explorerFullControl.ListInternalNamesShowing = DialogSettings.Instance.ListInternalNamesShow;
            UpdateUI();
        }
        
        public void UpdateUI()
        {
            // With a LicenseType of "Evaluation" the title becomes ProductName followed by "
            // (Evaluation License)", replacing the designer's fixed title.
            this.Text = this.ProductName + " (" + Brabefen.Licensing.MLLicenseProvider.LicenseType + " License)";
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewPointDialog));
            this.w_explorerFullControl = new Brabefen.ViewPoint.Widgets.ExplorerFullControl();
            this.SuspendLayout();
            // 
            // w_explorerFullControl
            // 
            this.w_explorerFullControl.BatchCopyViewHeight = 140;
            this.w_explorerFullControl.BatchCopyViewShowing = false;
            this.w_explorerFullControl.DetailsShowing = false;
            this.w_explorerFullControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_explorerFullControl.ExplorerWidth = 375;
            this.w_explorerFullControl.ListTemplateFilter = Brabefen.SharePoint.ServerTemplate.Any;
            this.w_explorerFullControl.Location = new System.Drawing.Point(0, 0);
            this.w_explorerFullControl.Name = "w_explorerFullControl";
            this.w_explorerFullControl.SharePointLocation = null;
            this.w_explorerFullControl.SiteUrlsShowing = false;
            this.w_explorerFullControl.Size = new System.Drawing.Size(664, 301);
            this.w_explorerFullControl.TabIndex = 0;
            // 
            // ViewPointDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(664, 301);
            this.Controls.Add(this.w_explorerFullControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(441, 235);
            this.Name = "ViewPointDialog";
            this.Text = "List and Library Migration Manager";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.On_ViewPointDialog_Paint);
            this.SizeChanged += new System.EventHandler(this.On_ViewPointDialog_SizeChanged);
            this.Shown += new System.EventHandler(this.On_ViewPointDialog_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.On_ViewPointDialog_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.On_ViewPointDialog_FormClosing);
            this.ResumeLayout(false);

		}
		#endregion
        /// <summary>
        /// Passes through to the explorer control; this form keeps no site list of its own.
        /// </summary>
        public SPSiteCollection Sites {
            get { return w_explorerFullControl.Sites; }
        }

        public bool AddSite()
        {
            return w_explorerFullControl.AddSite();
        }

        public void DisplayEvalMessage()
        {
            // Any exception is swallowed so that the Paint handler calling this never throws.
            try
            {
                if (m_bHasDisplayedMessage)
                    return;

                // The flag is set before any message box opens, so Paint events raised while the
                // box is up return early instead of opening a second box.
                m_bHasDisplayedMessage = true;
                // Only the "Evaluation" and "Partner" license types get a notice; any other type
                // just sets the flag.
                if (MLLicenseProvider.LicenseType == "Evaluation")
                {
                    MessageBox.Show("You are using an evaluation license. Only 50% of list items may be copied at one time using an evaluation license.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else if (Brabefen.Licensing.MLLicenseProvider.LicenseType == "Partner")
                {
                    //temporary messagebox for partner licenses only
                    MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@vendor.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception) { 
            }
        }

        /// <summary>
        /// Runs on every paint, but only the first call can show anything.
        /// </summary>
        private void On_ViewPointDialog_Paint(object sender, PaintEventArgs e)
        {
            DisplayEvalMessage();
        }

        private void On_MLLicenseProvider_LicenseUpdated(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void On_ViewPointDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // The four stores are saved in this order; an exception from one skips the ones
                // after it and is only shown as a warning, because the form has already closed.
                DialogSettings.Instance.Save();
                OperationDefaults.SaveDefaults();
                ViewPointGlobalSettings.SaveGlobalSettings();
                SPUserMappings.SaveGlobalSettings();
            }
            catch (Exception storageException)
            {
                MessageBox.Show(storageException.Message, "Sticky Settings Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Keeps DialogSettings holding the last normal-state size, so minimizing or maximizing
        /// never overwrites the size restored on the next start.
        /// </summary>
        private void On_ViewPointDialog_SizeChanged(object sender, EventArgs e)
        {
            if (!this.Visible)
                return; // Ignore the size-change that occurs as the page is initialized before it's shown

            if (this.WindowState == FormWindowState.Minimized)
                return; // Ignore the size-change that occurs when the user minimizes the dialog

            if (this.WindowState == FormWindowState.Maximized)
            {
                DialogSettings.Instance.MainDialogMaximized = true;
                return; // Ignore the size-change that occurs when the user maximizes the dialog (we save off this event, and will reset on the shown event)
            }

            // In the normal state the maximized flag is cleared and the outer size stored;
            // resizing to 800 by 600 records Width 800 and Height 600.
            DialogSettings.Instance.MainDialogMaximized = false;
            DialogSettings.Instance.MainDialogHeight = this.Height;
            DialogSettings.Instance.MainDialogWidth = this.Width;
        }

        /// <summary>
        /// The constructor has already applied the stored normal size, which becomes the restore
        /// size once the window is maximized here.
        /// </summary>
        private void On_ViewPointDialog_Shown(object sender, EventArgs e)
        {
            if (DialogSettings.Instance.MainDialogMaximized)
                this.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Either prompt can cancel closing; the batch prompt below runs whether or not the process
        /// prompt has already cancelled.
        /// </summary>
        private void On_ViewPointDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Action.HasRunningProcesses)
            {
                DialogResult confirmationResult = MessageBox.Show("There are still processes running.\nAre you sure you want to close SharePoint Site Migration Manager?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (confirmationResult != DialogResult.Yes)
                {                    
                    e.Cancel = true;
                }
            }
			if (w_explorerFullControl.BatchFileDirty)
			{
                string batchFileName = w_explorerFullControl.BatchFileName;
                // With no file name, a generic save prompt is shown instead of naming the file.
                string message = (batchFileName != null) ? "Do you want to save changes to " + batchFileName + "?" : "Your batch file has not been saved. Save?";
				DialogResult saveBatchFilePrompt = MessageBox.Show(message, "SharePoint Site Migration Manager", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				// Cancel keeps the form open; No falls through and lets it close without saving.
				if (saveBatchFilePrompt == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				else if (saveBatchFilePrompt == DialogResult.Yes)
				{
					// A failed save keeps the form open so the unsaved batch is not lost.
					bool savedBatchFile = w_explorerFullControl.SaveBatchFile();
					if (!savedBatchFile)
						e.Cancel = true;
				}
			}
            
		}
	}
}
