/*
 * Hosts a SharePoint explorer tree above three bottom tabs (the explorer tree, an embedded browser
 * and a paged item grid), with a location bar that shows the selected node's address. Selecting a
 * node in the explorer writes its address into the location button, which AdjustLink then trims to
 * fit. Switching tabs makes the browser or the grid follow the current selection. Copy, paste and
 * replace requests from the grid are forwarded to the explorer or run as a search-and-replace
 * action. Batch-finished callbacks from those actions refresh the grid when its data may have
 * changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Brabefen.Actions;
using Brabefen.Data;
using Brabefen.Licensing;
using Brabefen.Web.InternetExplorer;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Adapters;
using Brabefen.SharePoint.ConnectionLimits;
using Brabefen.SharePoint.Widgets;
using Brabefen.ViewPoint.Actions;
using Brabefen.ViewPoint.Widgets;
using Brabefen.Widgets;
using Action = Brabefen.Action;

namespace Brabefen.ViewPoint.Widgets
{
    /// <summary>
    /// Summary description for ExplorerControlWithDetails.
    /// </summary>
    public class ExplorerControlWithDetails : System.Windows.Forms.UserControl
	{		
        private System.Windows.Forms.Panel w_panelLocation;
		private System.Windows.Forms.GroupBox w_groupBoxDivider;
		private System.Windows.Forms.TabControl w_tabControl;
		private RichExplorerControl w_explorerControl;
		private System.Windows.Forms.ImageList w_imageList;
        private Brabefen.Web.InternetExplorer.WebBrowserControl w_browserControl;
		private System.Windows.Forms.TabPage w_tabPageExplorer;
		private System.Windows.Forms.TabPage w_tabPageBrowser;
		private System.Windows.Forms.TabPage w_tabPageListView;
        private PagedGridView w_listView;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip w_toolStripLocation;
        private System.Windows.Forms.ToolStripLabel w_lblLoc;
        private System.Windows.Forms.ToolStripButton w_toolStripButtonURL;
        private System.Windows.Forms.ContextMenuStrip w_contextMenuURL;
        private System.Windows.Forms.ToolStripMenuItem w_toolStripMenuItemCopy;
        private System.Windows.Forms.ToolStripMenuItem w_toolStripMenuItemOpen;
        /// <summary>
        /// Kept as a field so AdjustLink can detach and reattach this exact delegate around its
        /// trimming of the button text.
        /// </summary>
        private EventHandler m_locLink_TextChanged;
        private DoWorkEventHandler m_GridCopyEventHandler;
        private DoWorkEventHandler m_GridReplaceEventHandler;
        private DoWorkEventHandler m_GridRequestIsItemsToPaste;
        private DoWorkEventHandler m_GridRequestPasteItems;
        /// <summary>
        /// One shared delegate, subscribed both to the explorer's ActionCompleted and to each
        /// search-and-replace action's BatchFinished, so both routes end in On_Action_Finished.
        /// </summary>
        private Action.BatchFinishedHandler m_actionFinishedHandler;
        private bool m_bUpdatingUI;

		public ExplorerControlWithDetails()
		{
			// Must run first: every control wired below is created here.
			InitializeComponent();

            m_locLink_TextChanged = new EventHandler(On_toolStripButtonURL_TextChanged);
            w_toolStripButtonURL.TextChanged += m_locLink_TextChanged;
            // The designer text is five spaces, so setting null counts as a change and fires
            // TextChanged, which hides the button until a node is selected.
            w_toolStripButtonURL.Text = null;

            m_GridCopyEventHandler = new DoWorkEventHandler(On_CopySelectedRequest);
            w_listView.CopySelectedRequest += m_GridCopyEventHandler;

            m_actionFinishedHandler = new Action.BatchFinishedHandler(On_Action_Finished);
            m_GridReplaceEventHandler = new DoWorkEventHandler(On_ReplaceWithinSelectedRequest);
            w_listView.ReplaceRequest += m_GridReplaceEventHandler;

            m_GridRequestIsItemsToPaste = new DoWorkEventHandler(On_RequestIsItemsToPaste);
            w_listView.PageRequestIsItemsToPaste += m_GridRequestIsItemsToPaste;
            
            m_GridRequestPasteItems = new DoWorkEventHandler(On_RequestPasteItems);
            w_listView.PageRequestPasteItems += m_GridRequestPasteItems;

            w_explorerControl.ActionCompleted += m_actionFinishedHandler;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExplorerControlWithDetails));
            this.w_panelLocation = new System.Windows.Forms.Panel();
            this.w_toolStripLocation = new System.Windows.Forms.ToolStrip();
            this.w_lblLoc = new System.Windows.Forms.ToolStripLabel();
            this.w_toolStripButtonURL = new System.Windows.Forms.ToolStripButton();
            this.w_groupBoxDivider = new System.Windows.Forms.GroupBox();
            this.w_tabControl = new System.Windows.Forms.TabControl();
            this.w_tabPageExplorer = new System.Windows.Forms.TabPage();
            this.w_explorerControl = new Brabefen.ViewPoint.Widgets.RichExplorerControl();
            this.w_tabPageBrowser = new System.Windows.Forms.TabPage();
            this.w_browserControl = new Brabefen.Web.InternetExplorer.WebBrowserControl();
            this.w_tabPageListView = new System.Windows.Forms.TabPage();
            this.w_listView = new Brabefen.SharePoint.Widgets.PagedGridView();
            this.w_imageList = new System.Windows.Forms.ImageList(this.components);
            this.w_contextMenuURL = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.w_toolStripMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.w_toolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.w_panelLocation.SuspendLayout();
            this.w_toolStripLocation.SuspendLayout();
            this.w_tabControl.SuspendLayout();
            this.w_tabPageExplorer.SuspendLayout();
            this.w_tabPageBrowser.SuspendLayout();
            this.w_tabPageListView.SuspendLayout();
            this.w_contextMenuURL.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_panelLocation
            // 
            this.w_panelLocation.Controls.Add(this.w_toolStripLocation);
            this.w_panelLocation.Controls.Add(this.w_groupBoxDivider);
            this.w_panelLocation.Dock = System.Windows.Forms.DockStyle.Top;
            this.w_panelLocation.Location = new System.Drawing.Point(0, 0);
            this.w_panelLocation.Name = "w_panelLocation";
            this.w_panelLocation.Size = new System.Drawing.Size(488, 28);
            this.w_panelLocation.TabIndex = 23;
            // 
            // w_toolStripLocation
            // 
            this.w_toolStripLocation.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.w_toolStripLocation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_lblLoc,
            this.w_toolStripButtonURL});
            this.w_toolStripLocation.Location = new System.Drawing.Point(0, 0);
            this.w_toolStripLocation.Name = "w_toolStripLocation";
            this.w_toolStripLocation.Size = new System.Drawing.Size(488, 25);
            this.w_toolStripLocation.TabIndex = 18;
            this.w_toolStripLocation.Text = "toolStrip1";
            // 
            // w_lblLoc
            // 
            this.w_lblLoc.Name = "w_lblLoc";
            this.w_lblLoc.Size = new System.Drawing.Size(56, 22);
            this.w_lblLoc.Text = "Location:";
            // 
            // w_toolStripButtonURL
            // 
            this.w_toolStripButtonURL.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.w_toolStripButtonURL.Image = ((System.Drawing.Image)(resources.GetObject("w_toolStripButtonURL.Image")));
            this.w_toolStripButtonURL.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_toolStripButtonURL.Name = "w_toolStripButtonURL";
            this.w_toolStripButtonURL.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.w_toolStripButtonURL.Size = new System.Drawing.Size(26, 22);
            this.w_toolStripButtonURL.Text = "     ";
            this.w_toolStripButtonURL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.w_toolStripButtonURL.MouseUp += new System.Windows.Forms.MouseEventHandler(this.On_toolStripButtonURL_MouseUp);
            this.w_toolStripButtonURL.TextChanged += new System.EventHandler(this.On_toolStripButtonURL_TextChanged);
            this.w_toolStripButtonURL.Click += new System.EventHandler(this.On_toolStripMenuItemOpen_Click);
            // 
            // w_groupBoxDivider
            // 
            this.w_groupBoxDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_groupBoxDivider.Location = new System.Drawing.Point(0, 0);
            this.w_groupBoxDivider.Name = "w_groupBoxDivider";
            this.w_groupBoxDivider.Size = new System.Drawing.Size(600, 2);
            this.w_groupBoxDivider.TabIndex = 17;
            this.w_groupBoxDivider.TabStop = false;
            // 
            // w_tabControl
            // 
            this.w_tabControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.w_tabControl.Controls.Add(this.w_tabPageExplorer);
            this.w_tabControl.Controls.Add(this.w_tabPageBrowser);
            this.w_tabControl.Controls.Add(this.w_tabPageListView);
            this.w_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_tabControl.Location = new System.Drawing.Point(0, 28);
            this.w_tabControl.Name = "w_tabControl";
            this.w_tabControl.SelectedIndex = 0;
            this.w_tabControl.Size = new System.Drawing.Size(488, 220);
            this.w_tabControl.TabIndex = 24;
            this.w_tabControl.SelectedIndexChanged += new System.EventHandler(this.On_tabControl_SelectedIndexChanged);
            // 
            // w_tabPageExplorer
            // 
            this.w_tabPageExplorer.Controls.Add(this.w_explorerControl);
            this.w_tabPageExplorer.Location = new System.Drawing.Point(4, 4);
            this.w_tabPageExplorer.Name = "w_tabPageExplorer";
            this.w_tabPageExplorer.Size = new System.Drawing.Size(480, 194);
            this.w_tabPageExplorer.TabIndex = 0;
            this.w_tabPageExplorer.Text = "Explorer view";
            // 
            // w_explorerControl
            // 
            this.w_explorerControl.Cursor = System.Windows.Forms.Cursors.Default;
            this.w_explorerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_explorerControl.ListTemplateFilter = Brabefen.SharePoint.ServerTemplate.Any;
            this.w_explorerControl.ListTemplateFilters = ((System.Collections.Generic.List<Brabefen.SharePoint.ServerTemplate>)(resources.GetObject("w_explorerControl.ListTemplateFilters")));
            this.w_explorerControl.ListTypeFilter = Brabefen.SharePoint.ListType.Custom;
            this.w_explorerControl.Location = new System.Drawing.Point(0, 0);
            this.w_explorerControl.Name = "w_explorerControl";
            this.w_explorerControl.SharePointLocation = null;
            this.w_explorerControl.ShowListInternalNames = false;
            this.w_explorerControl.ShowSiteUrl = false;
            this.w_explorerControl.Size = new System.Drawing.Size(480, 194);
            this.w_explorerControl.TabIndex = 0;
            this.w_explorerControl.SelectedNodeChanged += new Brabefen.SharePoint.Widgets.ExplorerControl.SelectedNodeChangedHandler(this.On_explorerControl_SelectedNodeChanged);
            // 
            // w_tabPageBrowser
            // 
            this.w_tabPageBrowser.Controls.Add(this.w_browserControl);
            this.w_tabPageBrowser.Location = new System.Drawing.Point(4, 4);
            this.w_tabPageBrowser.Name = "w_tabPageBrowser";
            this.w_tabPageBrowser.Size = new System.Drawing.Size(480, 194);
            this.w_tabPageBrowser.TabIndex = 1;
            this.w_tabPageBrowser.Text = "Browser view";
            this.w_tabPageBrowser.Visible = false;
            // 
            // w_browserControl
            // 
            this.w_browserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_browserControl.Location = new System.Drawing.Point(0, 0);
            this.w_browserControl.Name = "w_browserControl";
            this.w_browserControl.Settings.ActiveXEnabled = true;
            this.w_browserControl.Settings.AllowInPlaceNavigation = false;
            this.w_browserControl.Settings.BackroundSoundEnabled = true;
            this.w_browserControl.Settings.Border3d = true;
            this.w_browserControl.Settings.ConfigureAsIE45 = false;
            this.w_browserControl.Settings.FlatScrollBars = false;
            this.w_browserControl.Settings.ImagesDownloadEnabled = true;
            this.w_browserControl.Settings.JavaEnabled = true;
            this.w_browserControl.Settings.ScriptEnabled = true;
            this.w_browserControl.Settings.ScrollBarsEnabled = true;
            this.w_browserControl.Settings.Silent = false;
            this.w_browserControl.Settings.VideoEnabled = true;
            this.w_browserControl.Size = new System.Drawing.Size(480, 194);
            this.w_browserControl.TabIndex = 4;
            // 
            // w_tabPageListView
            // 
            this.w_tabPageListView.Controls.Add(this.w_listView);
            this.w_tabPageListView.Location = new System.Drawing.Point(4, 4);
            this.w_tabPageListView.Name = "w_tabPageListView";
            this.w_tabPageListView.Size = new System.Drawing.Size(480, 194);
            this.w_tabPageListView.TabIndex = 2;
            this.w_tabPageListView.Text = "Items view";
            this.w_tabPageListView.Visible = false;
            // 
            // w_listView
            // 
            this.w_listView.DataSource = null;
            this.w_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_listView.iCurrentPage = 0;
            this.w_listView.iPageSize = 400;
            this.w_listView.List = null;
            this.w_listView.ListPages = new Brabefen.SharePoint.SPList[0];
            this.w_listView.Location = new System.Drawing.Point(0, 0);
            this.w_listView.Name = "w_listView";
            this.w_listView.ShowPropertyGrid = false;
            this.w_listView.Size = new System.Drawing.Size(480, 194);
            this.w_listView.TabIndex = 2;
            // 
            // w_imageList
            // 
            this.w_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("w_imageList.ImageStream")));
            this.w_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.w_imageList.Images.SetKeyName(0, "");
            this.w_imageList.Images.SetKeyName(1, "");
            this.w_imageList.Images.SetKeyName(2, "");
            // 
            // w_contextMenuURL
            // 
            this.w_contextMenuURL.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_toolStripMenuItemCopy,
            this.w_toolStripMenuItemOpen});
            this.w_contextMenuURL.Name = "w_contextMenuURL";
            this.w_contextMenuURL.ShowImageMargin = false;
            this.w_contextMenuURL.Size = new System.Drawing.Size(186, 48);
            // 
            // w_toolStripMenuItemCopy
            // 
            this.w_toolStripMenuItemCopy.Name = "w_toolStripMenuItemCopy";
            this.w_toolStripMenuItemCopy.Size = new System.Drawing.Size(185, 22);
            this.w_toolStripMenuItemCopy.Text = "Copy URL to clipboard";
            this.w_toolStripMenuItemCopy.Click += new System.EventHandler(this.On_toolStripMenuItemCopy_Click);
            // 
            // w_toolStripMenuItemOpen
            // 
            this.w_toolStripMenuItemOpen.Name = "w_toolStripMenuItemOpen";
            this.w_toolStripMenuItemOpen.Size = new System.Drawing.Size(185, 22);
            this.w_toolStripMenuItemOpen.Text = "Open URL in new window";
            this.w_toolStripMenuItemOpen.Click += new System.EventHandler(this.On_toolStripMenuItemOpen_Click);
            // 
            // ExplorerControlWithDetails
            // 
            this.Controls.Add(this.w_tabControl);
            this.Controls.Add(this.w_panelLocation);
            this.Name = "ExplorerControlWithDetails";
            this.Size = new System.Drawing.Size(488, 248);
            this.Resize += new System.EventHandler(this.ExplorerControlWithDetails_Resize);
            this.w_panelLocation.ResumeLayout(false);
            this.w_panelLocation.PerformLayout();
            this.w_toolStripLocation.ResumeLayout(false);
            this.w_toolStripLocation.PerformLayout();
            this.w_tabControl.ResumeLayout(false);
            this.w_tabPageExplorer.ResumeLayout(false);
            this.w_tabPageBrowser.ResumeLayout(false);
            this.w_tabPageListView.ResumeLayout(false);
            this.w_contextMenuURL.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Exposes the embedded explorer; its selection drives the location bar and what the
        /// browser and grid tabs show.
        /// </summary>
        public RichExplorerControl Explorer
        {
            get
            {
                return this.w_explorerControl;
            }
        }

        /// <summary>
        /// Handle selected node changed events raised from the explorer view
        /// </summary>
        private void On_explorerControl_SelectedNodeChanged(Brabefen.SharePoint.Widgets.SPTreeNode node)
        {
            // An empty string when nothing is selected makes the TextChanged handler hide the
            // button. The text is set before AdjustLink detaches that handler, so the tooltip
            // keeps the full address even after trimming.
            w_toolStripButtonURL.Text = w_explorerControl.SelectedNode != null ? w_explorerControl.SelectedNode.SPNode.Address : "";
            AdjustLink();
            UpdateUI();
        }

        /// <summary>
        /// Handle selected tab changed events raised from the tab control
        /// </summary>
        private void On_tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_bUpdatingUI)
            {
                return;
            }
            
            if (w_tabControl.SelectedTab == w_tabPageBrowser)
            {
                SPNode selectedNode = w_explorerControl.SelectedNode == null ? null : w_explorerControl.SelectedNode.SPNode;
                string address = selectedNode == null ? "about:blank" : selectedNode.Address;
                // Navigation is skipped when the address matches the browser's last URL, so
                // switching back to this tab keeps the page already loaded.
                if (address != w_browserControl.LastNavigatedURL)
                {
                    if (selectedNode != null)
                    {
                        // The site is registered with the IE credential cache at most once per
                        // site context, before the first navigation to it, under a wait cursor.
                        if (!selectedNode.SiteContext.SiteAddedToIECredentialCache)
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            selectedNode.SiteContext.AddSiteToIECredentialCache();
                            Cursor.Current = Cursors.Default;
                        }
                    }
                    w_browserControl.Navigate(address);
                }
            }
            else if (w_tabControl.SelectedTab == w_tabPageListView)
            {
                // A selected site or other non-list node gives null here, and null is what the
                // grid is navigated to.
                SPList selectedList = w_explorerControl.SelectedNode != null && w_explorerControl.SelectedNode.SPNode is SPList ? (SPList)w_explorerControl.SelectedNode.SPNode : null;
                this.w_listView.Navigate(selectedList);
            }
            else
            {
                // Leaving the grid tab clears its list. On_Action_Finished then finds no matching
                // list and skips the refresh.
                w_listView.List = null;
            }
        }

        /// <summary>
        /// Handle cut/copy events on the paged grid view
        /// </summary>
        private void On_CopySelectedRequest(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The argument is taken as an int[] of selected row indices; any other type makes this
            // cast throw.
            w_explorerControl.SetSelectiveCopyBuffer(w_explorerControl.SelectedNode, (int[])e.Argument);
        }

        /// <summary>
        /// Handle IsItemsToPaste events on the paged grid view
        /// </summary>
        private void On_RequestIsItemsToPaste(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Only a DataGridControlCopier sender gets an answer; for any other sender the request
            // is left unanswered.
            if (sender is DataGridControlCopier)
            {
                ((DataGridControlCopier)sender).ItemsToPaste = w_explorerControl.HasItemsToPaste;
            }
        }

        /// <summary>
        /// Handle paste/duplicate events on the paged grid view
        /// </summary>
        private void On_RequestPasteItems(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            w_explorerControl.PasteItems();
        }

        /// <summary>
        /// Handle replace/search and replace events on the paged grid view
        /// </summary>
        private void On_ReplaceWithinSelectedRequest(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The grid sends either selected row indices (int[]) or a single column
            // (PropertyDescriptor). With any other argument, neither is set and Configure gets a
            // null descriptor.
            SPSearchAndReplaceAction action = new SPSearchAndReplaceAction(w_explorerControl.SelectedNode.SPNode);            
            System.ComponentModel.PropertyDescriptor propertyDescriptor = null;
            if (e.Argument is int[])
            {
                action.SelectedIndices = (int[])e.Argument;
            }
            else if (e.Argument is System.ComponentModel.PropertyDescriptor)
            {
                propertyDescriptor = (System.ComponentModel.PropertyDescriptor)e.Argument;
            }

            action.ParentControl = this;
            // A false result from Configure ends the request before any dialog is shown or work
            // starts.
            bool proceed = action.Configure(propertyDescriptor);
            if (!proceed)
            {
                return;
            }
            ActionStatusDialog actionStatus = new ActionStatusDialog(action);
            actionStatus.Owner = this.ParentForm;
            actionStatus.Show();
            // Subscribed before Run, so the grid refresh in On_Action_Finished happens when the
            // batch ends.
            action.BatchFinished += m_actionFinishedHandler;
            action.Run();
        }

        /// <summary>
        /// Handle all batch finished actions
        /// </summary>
        private void On_Action_Finished(Object sender)
        {
            //if the sender is a SP search and replace action, refresh the grid
            if (sender is SPSearchAndReplaceAction)
            {
                this.w_listView.RefreshData();
            }
            //if a library is copied and its being viewed, update the paged grid
            else if (sender is SPCopyList && ((SPCopyList)sender).CopyOperations.Count > 0)
            {
                // Only the first copy operation is checked. The grid refreshes when that
                // operation's destination is a list at the same URL as the list the grid shows.
                SPCopyListOperation op = ((SPCopyList)sender).CopyOperations[0];

                if (op.DestinationContainer.Node is SPList && w_listView != null && w_listView.List != null
                    && (w_listView.List).Location.URL == op.DestinationContainer.Node.Location.URL)
                {
                    this.w_listView.RefreshData();
                }
            }
        }

        /// <summary>
        /// Handles the right mouse button when clicked on the location toolstrip - to show the copy,paste context menu
        /// </summary>
        private void On_toolStripButtonURL_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ToolStripButton menuStrip = (ToolStripButton)sender;
                // The button's Bounds are relative to the toolstrip, which sits at (0,0) in a
                // panel at (0,0). Adding the mouse offset therefore gives the click point in this
                // control's coordinates.
                w_contextMenuURL.Show(this, menuStrip.Bounds.X + e.X, menuStrip.Bounds.Y + e.Y);
            }
        }

        /// <summary>
        /// Copy the url to the clipboard
        /// </summary>
        private void On_toolStripMenuItemCopy_Click(object sender, System.EventArgs e)
        {
            // The node's address, as Open uses it: the displayed text may be cut by AdjustLink.
            Clipboard.SetData(DataFormats.Text, w_explorerControl.SelectedNode.SPNode.Address);
        }

        /// <summary>
        /// Show this url in the default browser
        /// </summary>
        private void On_toolStripMenuItemOpen_Click(object sender, System.EventArgs e)
        {
            try
            {
                Process process = new Process();
                // With UseShellExecute, the address opens in whatever handler the shell has for
                // it. A null selection or a failed start ends in the warning box below. The
                // location button's own Click also lands here.
                process.StartInfo.FileName = w_explorerControl.SelectedNode.SPNode.Address;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: \n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// When the text is changed on the toolstrip and if it is null show the button, otherwise hide the button
        /// </summary>
        private void On_toolStripButtonURL_TextChanged(object sender, System.EventArgs e)
        {
            // Null or empty text hides the location button. Any other text shows it and copies the
            // current text into the tooltip.
            if (w_toolStripButtonURL.Text == null || w_toolStripButtonURL.Text.Length == 0)
            {
                w_toolStripButtonURL.Visible = false;
                return;
            }

            w_toolStripButtonURL.Visible = true;
            w_toolStripButtonURL.ToolTipText = "Open URL in new window: " + w_toolStripButtonURL.Text;
        }

        /// <summary>
        /// Raises when the control is resized
        /// </summary>
        private void ExplorerControlWithDetails_Resize(object sender, System.EventArgs e)
        {
            // A new width changes how much of the address fits, so the text is trimmed again or
            // restored.
            AdjustLink();
        }

        /// <summary>
        /// Adjusts the link in the toolstrip to ensure it doesn't over run its space
        /// </summary>
        private void AdjustLink()
        {            
            // The TextChanged handler is detached so that each trimmed character does not toggle
            // visibility or overwrite the full-address tooltip. Reattachment comes after the
            // catch, so it happens even when the body throws.
            this.SuspendLayout();
            w_toolStripButtonURL.TextChanged -= m_locLink_TextChanged;
            try
            {
                // With no selected node this line throws; the empty catch below swallows it and
                // the text is left as is.
                if (w_explorerControl.SelectedNode.SPNode != null)
                {
                    // The button counts as too long once its width plus 15 px passes the toolstrip
                    // width. For example, a 488 px strip and a 520 px button give 520 + 15 - 488 =
                    // 47, so trimming starts.
                    int amountTooLong = w_toolStripButtonURL.Size.Width + 15 - w_toolStripLocation.Size.Width;

                    if (amountTooLong > 0)
                    {
                        // Characters are removed one at a time, re-reading the button width after
                        // each cut. This stops once there are 35 px of slack (a button of 438 px
                        // or less in the example) or the text is empty, and then "..." is
                        // appended.
                        while (amountTooLong > -35 && w_toolStripButtonURL.Text.Length > 0)
                        {
                            w_toolStripButtonURL.Text = w_toolStripButtonURL.Text.Substring(0, w_toolStripButtonURL.Text.Length - 1);
                            amountTooLong = w_toolStripButtonURL.Size.Width + 15 - w_toolStripLocation.Size.Width;
                        }

                        w_toolStripButtonURL.Text = w_toolStripButtonURL.Text + "...";
                    }
                    else if (w_toolStripButtonURL.Text != w_explorerControl.SelectedNode.SPNode.Address)
                    {
                        if (w_explorerControl.SelectedNode.SPNode.Address != null)
                        {
                            w_toolStripButtonURL.Text = w_explorerControl.SelectedNode.SPNode.Address;
                        }
                        else
                        {
                            w_toolStripButtonURL.Text = w_explorerControl.SelectedNode.SPNode.Address;
                        }

                        amountTooLong = w_toolStripButtonURL.Size.Width + 15 - w_toolStripLocation.Size.Width;

                        // The same trimming as above, applied to the restored address in case it
                        // still overflows.
                        if (amountTooLong > 0)
                        {
                            while (amountTooLong > -35 && w_toolStripButtonURL.Text.Length > 0)
                            {
                                w_toolStripButtonURL.Text = w_toolStripButtonURL.Text.Substring(0, w_toolStripButtonURL.Text.Length - 1);
                                amountTooLong = w_toolStripButtonURL.Size.Width + 15 - w_toolStripLocation.Size.Width;
                            }

                            w_toolStripButtonURL.Text = w_toolStripButtonURL.Text + "...";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            w_toolStripButtonURL.TextChanged += m_locLink_TextChanged;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Update the state of the controls
        /// </summary>
        public void UpdateUI()
        {
            return;
        }
    }
}
