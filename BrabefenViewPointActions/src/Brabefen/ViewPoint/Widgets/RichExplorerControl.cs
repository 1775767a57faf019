/*
 * Adds copy, paste, batch and file-drop handling for SharePoint nodes to the explorer tree. Copy
 * commands and shortcuts fill a buffer shared by every instance: the base BufferedNode,
 * SelectedItems and a set of static mode flags. AddCopyMenus and AddPasteMenus then build
 * context-menu entries from the node type, the SharePoint version, the extensions service and that
 * buffer state. Every paste entry leads to PasteList, which builds one typed copy operation per
 * buffered node, configures the first one and runs them all as one SPCopyList action, or to
 * PasteToBatch, which builds the same operations and only hands them to AddToBatchClicked. A copy
 * must come before a paste, because a paste reads whatever the last copy command left in the
 * shared buffer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Brabefen.SharePoint;
using Brabefen.ViewPoint.Actions;
using Brabefen.SharePoint.Widgets;
using Brabefen.Widgets;

namespace Brabefen.ViewPoint.Widgets
{
    /// <summary>
    /// Explorer tree with copy, paste, batch and file-drop support for SharePoint nodes. What gets
    /// pasted depends on the static buffer flags set by the last copy command.
    /// </summary>
    public class RichExplorerControl : ExplorerControl
    {
        /// <summary>
        /// Key under which the options for multi-node pastes are stored and read back in
        /// OperationDefaults.
        /// </summary>
        private const string m_sCopyChildListsDefaultsKey = "CopyChildListsDefaults";
        /// <summary>
        /// The order here must match the image list indices loaded in InitializeComponent, because
        /// GetRichContextImage casts the enum to an index.
        /// </summary>
        private enum RichContextImages
        {
            Copy,
            Folder,
            List,
            Site,
            ChildLists,
            WebParts,
            Permissions,
            CopyAllItems,
            Paste,
            Replace,
            Publish,
            Users,
            View,
            Alert,
            PortalListings,
            LinkCheck,
            MasterPageGallery,
            ExportToFile,
            Edit,
			PasteSpecial,
			PasteBatch
        }

        /// <summary>
        /// The handlers are kept in fields so the finished callback can detach exactly the delegate
        /// it attached.
        /// </summary>
        private Action.BatchFinishedHandler m_ehCopyAction;
        /// <summary>
        /// Holds the handler that ExecuteAction attaches to the action it starts. Each call assigns
        /// a new delegate, so only the most recent one is remembered here.
        /// </summary>
        private Action.BatchFinishedHandler m_ehEditAction;

        /// <summary>
        /// These buffer fields are static, so every RichExplorerControl shares one copy buffer
        /// state; copying in one tree and pasting in another works. SelectedItems null means the
        /// whole node was copied; an array holding only -1 means all items of the list.
        /// </summary>
        private static int[] m_aiSelectedItems = null;
        /// <summary>
        /// Each flag marks one paste mode. Every copy handler clears the flags it does not set, and
        /// AddPasteMenus and PasteList branch on them to choose the entries and the operation type.
        /// </summary>
        private static bool m_bCopyRoleMembershipSelected = false;
        private static bool m_bCopyWebPartsSelected = false;
        private static bool m_bCopyMySitesSelected = false;
        private static bool m_bCopyUsersSelected = false;
        private static bool m_bCopyViewsSelected = false;
        private static bool m_bCopyPortalListingSelected = false;
        private static bool m_bCopyAlertsSelected = false;
        private static bool m_bCopyPagesGallerySelected = false;
        private static bool m_bCopyAudiencesSelected = false;
        private static bool m_bCopyNavigationSelected = false;

        /// <summary>
        /// Icons for the context-menu entries, loaded from the resource stream in
        /// InitializeComponent. The image at index i belongs to the RichContextImages value i.
        /// </summary>
        private ImageList w_richContextImages;
		/// <summary>
		/// Designer container that owns the image list created in InitializeComponent.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Raised with the prepared operations when pasting to a batch. The batch menu entries for
		/// folders, items, views, alerts and lists appear only if someone subscribes.
		/// </summary>
		public delegate void AddToBatchHandler(SPCopyListOperationCollection operation);
		/// <summary>
		/// PasteList raises this after it starts the copy, and PasteToBatch raises it instead of
		/// running anything. The batch entries for sites, users, permissions, master page gallery,
		/// portal listings, web parts, navigation, MySites and audiences are added without checking
		/// for subscribers.
		/// </summary>
		public event AddToBatchHandler AddToBatchClicked;

        /// <summary>
        /// Reads and writes the static m_aiSelectedItems, so every instance sees the same
        /// selection. Null means a whole-node copy, {-1} means all items, and any other values are
        /// passed as SelectedItemIDs to SPCopySelectedOperation.
        /// </summary>
        protected int[] SelectedItems
        {
            get { return m_aiSelectedItems; }
            set 
            {
                // Null is kept as null rather than turned into an empty array, because
                // HasItemsToPaste and the paste menus test for null to tell a whole-node copy from
                // an item selection.
                if (value != null)
                {
                    // The array is cloned so a caller that later changes its own array cannot
                    // alter what is waiting to be pasted.
                    m_aiSelectedItems = (int[])value.Clone();
                }
                else m_aiSelectedItems = null; 
            }
        }

        /// <summary>
        /// There is something to paste only when an item selection exists. Whole-node copies leave
        /// SelectedItems null and return false here.
        /// </summary>
        public bool HasItemsToPaste
        {
            get { return (SelectedItems != null); }
        }

        /// <summary>
        /// Pasting from outside the control goes through the same path as the menu.
        /// </summary>
        public void PasteItems()
        {
            // When only a whole node is buffered this does nothing, even though the menu could
            // still paste that node.
            if (HasItemsToPaste)
            {
                // A null sender is not a ToolStripMenuItem, so On_mnuItemPaste_Click takes its
                // default path and calls PasteList(true, null).
                On_mnuItemPaste_Click(null, null);
            }
        }		

        /// <summary>
        /// The tree's KeyDown handler and the menu icons are wired up by InitializeComponent.
        /// Without that call the keyboard shortcuts would not work and every GetRichContextImage
        /// call would fail on the missing image list.
        /// </summary>
        public RichExplorerControl()
        {
            InitializeComponent();
		}

        /// <summary>
        /// Only file drops are judged here. For any other data format the effect is left unchanged.
        /// </summary>
        protected override void On_treeView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Drag coordinates arrive in screen space. PointToClient converts them to this
                // control's client coordinates, which are then passed to the tree's GetNodeAt.
                System.Drawing.Point p = this.PointToClient(new System.Drawing.Point(e.X, e.Y));
                System.Windows.Forms.TreeNode nTargetNode = w_treeView.GetNodeAt(p.X, p.Y);
                // Drops are refused on empty space, on non-SharePoint nodes and on MySites nodes.
                if (nTargetNode == null ||
                    !(nTargetNode is SPTreeNode) ||
                    ((SPTreeNode)nTargetNode).SPNode.Type == SPNodeType.SPMySites)
                {
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    SPNode nTarget = ((SPTreeNode)nTargetNode).SPNode;
                    // Copy is shown over any other SharePoint node, including types that the drop
                    // handler later ignores, so showing the copy cursor does not promise that the
                    // drop uploads anything.
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Uploads dropped files into the list or folder under the cursor. On a web, site or area
        /// it first offers to create a document library and uploads into it. Every failure is
        /// reported through the single catch at the end.
        /// </summary>
        protected override void On_treeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    Point p = this.PointToClient(new Point(e.X, e.Y));
                    TreeNode nTargetNode = w_treeView.GetNodeAt(p.X, p.Y);
                    if (nTargetNode == null ||
                        !(nTargetNode is SPTreeNode))
                        return;
                    SPNode nTarget = ((SPTreeNode)nTargetNode).SPNode;
                    // A tree node that has no SPNode gives nothing to upload into, so the drop is
                    // ignored.
                    if (nTarget == null)
                        return;
                    SPList spDropList = null;
                    // FileDrop data is an array of the full paths of the dropped files and
                    // folders.
                    string[] astrFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                    // Lists and folders take the files directly. Webs, sites and areas first get a
                    // new document library.
                    if (nTarget.Type == SPNodeType.SPGenericList ||
                        nTarget.Type == SPNodeType.SPFolder)
                    {
                        //nTarget will be the doc library
                        spDropList = (SPList)nTarget;
                    }
                    else if (nTarget.Type == SPNodeType.SPWeb ||
                             nTarget.Type == SPNodeType.SPSite ||
                             nTarget.Type == SPNodeType.SPArea)
                    {
                        //Possibly add doc library...
                        string sFileName = null;
                        // sPath is assigned only when at least one path was dropped.
                        string sPath;
                        // The new library is named after the first dropped file or folder. If that
                        // path no longer exists, the default name is used.
                        if (astrFilePaths.Length > 0)
                        {
                            // Only the first path counts. For example, dropping a folder named
                            // Reports together with some files suggests the library name Reports.
                            // A path that is neither an existing file nor an existing folder
                            // leaves sFileName null.
                            sPath = astrFilePaths[0];
                            if (Directory.Exists(sPath))
                            {
                                sFileName = new DirectoryInfo(sPath).Name;
                            }
                            else if (File.Exists(sPath))
                            {
                                sFileName = new FileInfo(sPath).Name;
                            }
                        }
                        // The cast relies on the node type checked above being one of the web
                        // kinds. The form is prefilled with the suggested name and the Document
                        // Library template, and its values are read back after the dialog closes.
                        EditListForm frm = new EditListForm((SPWeb)nTarget);
                        frm.ListName = (sFileName == null ? "NewDocumentLibrary" : sFileName);
                        frm.SelectTemplate(@"Document Library");
                        DialogResult dr = frm.ShowDialog();
                        // Any result other than OK ends the drop before any library is created.
                        if (dr != DialogResult.OK)
                            return;
                        //User has decided to do it...
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        // The list is created with the name, description and template read from
                        // the form. If this call throws, the catch resets the wait cursor and
                        // reports the error.
                        SharePoint.RPC.Lists.AddList(nTarget.SiteContext, frm.ListName, frm.ListDescription, frm.ListTemplate);
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                        ((SPWeb)nTarget).FetchChildren();
                        // The new library is found by exact name after the children are fetched
                        // again. If no list has that name, spDropList stays null and nothing is
                        // uploaded.
                        foreach (SPList list in ((SPWeb)nTarget).Lists)
                        {
                            if (list.Name == frm.ListName)
                            {
                                spDropList = list;
                                break;
                            }
                        }
                    }
                    // With no library to upload into, for example when the drop target is another
                    // node type, nothing happens.
                    if (spDropList == null)
                    {
                        return;
                    }
                    
                    // The dropped paths go unchanged to SPCopyFile, with the chosen list as the
                    // destination.
                    SPCopyFile actionCopy = new SPCopyFile();
                    actionCopy.Items = astrFilePaths;
                    actionCopy.DestinationList = spDropList;
                    // Configure can be cancelled by the user; in that case nothing is uploaded.
                    if (!actionCopy.Configure())
                        return;
                    // ParentControl is set after Configure succeeds and before the status dialog
                    // is created.
                    actionCopy.ParentControl = this;
                    ActionStatusDialog statusdlg = new ActionStatusDialog(actionCopy);
                    statusdlg.Owner = this.ParentForm;
                    statusdlg.Show();
                    // The handler is stored in m_ehCopyAction so On_CopyAction_Finished can detach
                    // exactly this delegate.
                    m_ehCopyAction = new Action.BatchFinishedHandler(this.On_CopyAction_Finished);
                    actionCopy.BatchFinished += m_ehCopyAction;
                    // The status dialog was opened with Show rather than ShowDialog, so this
                    // method does not wait on it before calling Run.
                    actionCopy.Run();
                }
            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                // Errors from the dialog, the list creation, the fetch or the upload setup all end
                // up in this message.
                MessageBox.Show("Error adding files: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Maps keyboard shortcuts to the same copy and paste routines that the context menu uses.
        /// Modifiers are compared exactly, so one key press never matches both the Ctrl and the
        /// Ctrl+Shift branch.
        /// </summary>
        private void On_treeView_KeyDown(object sender, KeyEventArgs e)
        {
            // Copy
            if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.C) && w_treeView.SelectedNode is SPTreeNode)
            {
                SPNode spNode = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (spNode is SPList)
                {
                    // SuppressKeyPress keeps the key from going on to a KeyPress event once the
                    // shortcut has been handled.
                    e.SuppressKeyPress = true;
                    // For node types other than lists and webs, Ctrl+C is not suppressed and
                    // nothing is buffered.
                    CopySelectedList();
                }
                else if (spNode is SPWeb)
                {
                    e.SuppressKeyPress = true;
                    CopySelectedSite();
                }
            }
            // Ctrl+Shift+C copies all items of a list, or all child lists of a site.
            if ((e.Modifiers == (Keys.Control | Keys.Shift)) && (e.KeyCode == Keys.C) && w_treeView.SelectedNode is SPTreeNode)
            {
                SPNode spNode = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (spNode is SPList)
                {
                    e.SuppressKeyPress = true;
                    // Buffers the list with the {-1} selection, so the following paste copies
                    // every item.
                    CopyAllListItems();
                }
                else if (spNode is SPWeb)
                {
                    e.SuppressKeyPress = true;
                    // Buffers each list of the web as its own node, which turns the next paste
                    // into a multi-node paste.
                    CopyAllLists();
                }
            }

      
            // Paste
            if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.V))
            {
                // Ctrl+V always pastes whole content, including items.
                e.SuppressKeyPress = true;
                // Neither the buffer nor the target is checked here. PasteList returns early when
                // nothing is buffered or no node is selected.
                PasteList(true, null);
            }
			// PasteToBatch
			if ((e.Modifiers == (Keys.Control | Keys.Shift)) && (e.KeyCode == Keys.V))
			{
				e.SuppressKeyPress = true;
				// PasteToBatch returns early when the buffer is empty or its first node is neither
				// a list nor a web.
				PasteToBatch();
			}
        }

        /// <summary>
        /// Adds copy entries for the right-clicked node. Direct copies (folder, list, site,
        /// MySites, and permissions when nothing else is offered) go on the top-level menu. Partial
        /// copies collect in a "Copy ... elements" submenu that is added only if it gains entries.
        /// Which entries appear depends on the node type, the extensions service, portal status and
        /// the version string.
        /// </summary>
        protected override void AddCopyMenus(SPNode sourceNode)
        {
            // A separator is added only when the menu is not empty and its last entry is not
            // already a separator.
            if (w_contextMenuStripRightClick.Items.Count > 0 && w_contextMenuStripRightClick.Items[w_contextMenuStripRightClick.Items.Count - 1].Text != "")
            {
                // Adding "-" to a ToolStrip item collection creates a separator. A separator's
                // Text is empty, which is what the check above tests.
                w_contextMenuStripRightClick.Items.Add("-");
            }
            string sNodeType;
            // sNodeType feeds the submenu title and the permissions and portal-listing labels. For
            // example, an SPArea gives "Copy site elements..." and "Copy site permissions".
            switch (sourceNode.Type)
            {
                case Brabefen.SharePoint.SPNodeType.SPServer:
                    sNodeType = "server";
                    break;
                case SPNodeType.SPSite:
                    sNodeType = "site";
                    break;
                case SPNodeType.SPWeb:
                    sNodeType = "site";
                    break;
                case SPNodeType.SPArea:
                    sNodeType = "site";
                    break;
                case SPNodeType.SPGenericList:
                    sNodeType = "list";
                    break;
                case SPNodeType.SPFolder:
                    sNodeType = "folder";
                    break;
                default:
                    sNodeType = "node";
                    break;
            }
            ToolStripMenuItem copyParent = new ToolStripMenuItem("Copy " + sNodeType + " elements...");
            // The submenu is created before this check; if the node cannot be used, it is dropped
            // and nothing is added.
            if (sourceNode == null ||
                !sourceNode.SiteContext.IsValidConnection ||
                sourceNode.ParentSite.SharePointVersion == null ||
                ((sourceNode.Type == SPNodeType.SPServer) && !sourceNode.ParentSite.SPExtensionsServiceRunning))
            {
                return;
            }
            // Folders get the same copy handlers as lists, with folder wording, and no views or
            // alerts entries.
            if (sourceNode.Type == SPNodeType.SPFolder)
            {
                ToolStripMenuItem copyList = new ToolStripMenuItem("Copy folder", this.GetRichContextImage(RichContextImages.Copy), new EventHandler(this.On_mnuItemCopyList_Click));
                // The shortcut text shown here matches what On_treeView_KeyDown does with Ctrl+C
                // on an SPList node.
                copyList.ShortcutKeys = Keys.Control | Keys.C;
                copyList.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(copyList);
                // This is the menu form of Ctrl+Shift+C. It buffers the folder with the {-1}
                // all-items selection.
                ToolStripMenuItem copyAllListItems = new ToolStripMenuItem("Copy all folder items", this.GetRichContextImage(RichContextImages.CopyAllItems), new EventHandler(this.On_mnuItemCopyAllListItems_Click));
                copyAllListItems.ShortcutKeys = Keys.Control | Keys.Shift | Keys.C;
                copyAllListItems.ShowShortcutKeys = true;
                copyParent.DropDownItems.Add(copyAllListItems);
                // Buffers every subfolder as a separate node, so the next paste is a multi-node
                // folder paste.
                ToolStripMenuItem copyAllChildLists = new ToolStripMenuItem("Copy all subfolders", this.GetRichContextImage(RichContextImages.ChildLists), new EventHandler(this.On_mnuItemCopyAllLists_Click));
                copyParent.DropDownItems.Add(copyAllChildLists);
            }
            else if (sourceNode.Type == SPNodeType.SPGenericList)
            {
                // For a generic list the copy entry sits on the top level and the partial copies
                // go into the submenu.
                ToolStripMenuItem copyList = new ToolStripMenuItem("Copy list", this.GetRichContextImage(RichContextImages.Copy), new EventHandler(this.On_mnuItemCopyList_Click));
                copyList.ShortcutKeys = Keys.Control | Keys.C;
                copyList.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(copyList);
                ToolStripMenuItem copyAllListItems = new ToolStripMenuItem("Copy all list items", this.GetRichContextImage(RichContextImages.CopyAllItems), new EventHandler(this.On_mnuItemCopyAllListItems_Click));
                copyAllListItems.ShortcutKeys = Keys.Control | Keys.Shift | Keys.C;
                copyAllListItems.ShowShortcutKeys = true;
                copyParent.DropDownItems.Add(copyAllListItems);
                // The views copy buffers the list with {-1} and the views flag, and AddPasteMenus
                // then offers "Paste views".
                ToolStripMenuItem copyAllListViews = new ToolStripMenuItem("Copy all list views", this.GetRichContextImage(RichContextImages.View), new EventHandler(this.On_mnuItemCopyAllListViews_Click));
                copyParent.DropDownItems.Add(copyAllListViews);
                // Alert copying needs the extensions service on the parent site, so the entry is
                // left out without it.
                if (sourceNode.ParentSite.SPExtensionsServiceRunning)
                {
                    ToolStripMenuItem copyAllListAlerts = new ToolStripMenuItem("Copy all list alerts", this.GetRichContextImage(RichContextImages.Alert), new EventHandler(this.On_mnuItemCopyAllListAlerts_Click));
                    copyParent.DropDownItems.Add(copyAllListAlerts);
                }
                ToolStripMenuItem copyAllChildLists = new ToolStripMenuItem("Copy all subfolders", this.GetRichContextImage(RichContextImages.ChildLists), new EventHandler(this.On_mnuItemCopyAllLists_Click));
                copyParent.DropDownItems.Add(copyAllChildLists);
            }
            else if (sourceNode is SPWeb && sourceNode.Type != SPNodeType.SPServer)
            {
                // Reached by webs, sites and areas. Server nodes are excluded and get the MySites
                // and Audiences entries instead.
                ToolStripMenuItem copySite = new ToolStripMenuItem("Copy site", this.GetRichContextImage(RichContextImages.Copy), new EventHandler(this.On_mnuItemCopySite_Click));
                copySite.ShortcutKeys = Keys.Control | Keys.C;
                copySite.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(copySite);
                // On a web, Ctrl+Shift+C buffers all child lists rather than items, matching
                // On_treeView_KeyDown.
                ToolStripMenuItem copyAllChildLists = new ToolStripMenuItem("Copy all child lists", this.GetRichContextImage(RichContextImages.ChildLists), new EventHandler(this.On_mnuItemCopyAllLists_Click));
                copyAllChildLists.ShortcutKeys = Keys.Control | Keys.Shift | Keys.C;
                copyAllChildLists.ShowShortcutKeys = true;
                copyParent.DropDownItems.Add(copyAllChildLists);
                // Buffers the web with the users flag. PasteList later reads the web's Users
                // collection to collect login names.
                ToolStripMenuItem copyUsers = new ToolStripMenuItem("Copy users", this.GetRichContextImage(RichContextImages.Users), new EventHandler(On_mnuItemCopyUsers_Click));
                copyParent.DropDownItems.Add(copyUsers);
                ToolStripMenuItem copyWebParts = new ToolStripMenuItem("Copy web parts", this.GetRichContextImage(RichContextImages.WebParts), new EventHandler(On_mnuItemCopyWebParts_Click));
                copyParent.DropDownItems.Add(copyWebParts);
                if (sourceNode.ParentSite.SPExtensionsServiceRunning)
                {
                    // The web alert entry uses the same handler as lists, which buffers the node
                    // with {-1} and the alerts flag.
                    ToolStripMenuItem copyNavigation = new ToolStripMenuItem("Copy alerts", this.GetRichContextImage(RichContextImages.Alert), new EventHandler(this.On_mnuItemCopyAllListAlerts_Click));
                    copyParent.DropDownItems.Add(copyNavigation);
                }
                // Navigation copy is hidden only for portals whose version starts with "6.".
                if (!sourceNode.ParentSite.IsPortal || !sourceNode.ParentSite.SharePointVersion.StartsWith("6."))
                {
                    ToolStripMenuItem copyNavigation = new ToolStripMenuItem("Copy navigation", this.GetRichContextImage(RichContextImages.Copy), new EventHandler(this.On_mnuItemCopyNavigation_Click));
                    copyParent.DropDownItems.Add(copyNavigation);
                }
                // Master page gallery copy is offered only on a site collection root whose version
                // starts with "12". Both addresses are compared without a trailing slash.
                if (((SPWeb)sourceNode.ParentSite).SiteCollectionURL.TrimEnd('/') == sourceNode.Address.TrimEnd('/') &&
                    sourceNode.ParentSite.SharePointVersion.StartsWith("12"))
                {
                    ToolStripMenuItem copyPagesGallery = new ToolStripMenuItem("Copy master page gallery", this.GetRichContextImage(RichContextImages.MasterPageGallery), new EventHandler(this.On_mnuItemCopyPagesGallery_Click));
                    copyParent.DropDownItems.Add(copyPagesGallery);
                }
            }
            // Permissions are offered on every node type except servers, including types that fall
            // into the default "node" label.
            if (sourceNode.Type != SPNodeType.SPServer)
            {
                ToolStripMenuItem copyRoleMembership = new ToolStripMenuItem("Copy " + sNodeType + " permissions", this.GetRichContextImage(RichContextImages.Permissions), new EventHandler(this.On_mnuItemCopyRoleMembership_Click));
                // Permissions go into the submenu when it has entries. Otherwise they go on the
                // top-level menu, without an icon.
                if (copyParent.DropDownItems.Count > 0)
                {
                    copyParent.DropDownItems.Add(copyRoleMembership);
                }
                else
                {
                    copyRoleMembership.Image = null;
                    w_contextMenuStripRightClick.Items.Add(copyRoleMembership);
                }
            }
            if (sourceNode.Type == SPNodeType.SPServer)
            {
                // MySites goes on the top-level menu and Audiences into the submenu. The early
                // return above has already required the extensions service for server nodes.
                ToolStripMenuItem copyMysites = new ToolStripMenuItem("Copy MySites", this.GetRichContextImage(RichContextImages.Copy), new EventHandler(this.On_mnuitemCopyMySites_Click));
                w_contextMenuStripRightClick.Items.Add(copyMysites);
                ToolStripMenuItem copyAudiences = new ToolStripMenuItem("Copy Audiences", this.GetRichContextImage(RichContextImages.Copy), new EventHandler(this.On_mnuItemCopyAudiences_Click));
                copyParent.DropDownItems.Add(copyAudiences);
            }
            // For example, a web on a portal whose version starts with "6" gets "Copy site portal
            // listings", while a web whose version starts with "12" gets no portal-listing entry.
            if ((sourceNode is SPWeb) || (sourceNode.Type == SPNodeType.SPMySites))
            {
                // Portal listings are offered only on version 6 portals.
                if (sourceNode.Type != SPNodeType.SPServer && sourceNode.ParentSite.SharePointVersion.StartsWith("6") && sourceNode.ParentSite.IsPortal)
                {
                    ToolStripMenuItem copyPortalListings = new ToolStripMenuItem("Copy " + sNodeType + " portal listings", this.GetRichContextImage(RichContextImages.PortalListings), new EventHandler(this.On_mnuItemCopyPortalListing_Click));
                    copyParent.DropDownItems.Add(copyPortalListings);
                }
            }
            // The submenu is shown only when it has at least one entry.
            if (copyParent.DropDownItems.Count > 0)
            {
                w_contextMenuStripRightClick.Items.Add(copyParent);
            }    
        }

        /// <summary>
        /// Adds paste entries for the current buffer to the right-clicked target. Each region tests
        /// the source and target types plus the mode flags. The folder region returns once it has
        /// added its entries, while later regions can add entries side by side. Most regions add a
        /// normal entry and an "in batch" entry that calls PasteToBatch.
        /// </summary>
        protected override void AddPasteMenus(SPNode[] sourceNodes, SPNode targetNode)
        {
            // No menus are added when there is nothing buffered, no target, or a server target
            // without the extensions service.
            if (sourceNodes == null || sourceNodes.Length == 0 || targetNode == null ||
                ((targetNode.Type == SPNodeType.SPServer) && !targetNode.ParentSite.SPExtensionsServiceRunning))
            {
                return;
            }
            // A null SharePointVersion means the version is not known. Several regions below call
            // StartsWith on it, so this return has to come before them.
            if (!targetNode.SiteContext.IsValidConnection ||
                targetNode.ParentSite.SharePointVersion == null)
            {
                return;
            }

            

            #region Paste Folder
            // Folders paste only between two libraries or two non-libraries. The return after
            // adding these entries stops any other paste menus for this target.
            if (sourceNodes[0] is IFolder && targetNode is SPList)
            {
                // For example, a folder from a document library can be pasted into another library
                // but not into a generic list, and the reverse is refused as well.
                if ((!(sourceNodes[0] is SPLibrary) && !(targetNode is SPLibrary)) ||
                    (sourceNodes[0] is SPLibrary && targetNode is SPLibrary))
                {
                    // Only a whole-node copy qualifies. Item selections, permissions, web parts
                    // and portal listings are handled by the regions below.
                    if (SelectedItems == null && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyPortalListingSelected)
                    {
                        ToolStripMenuItem pasteFolders = new ToolStripMenuItem("Paste folder" + ((sourceNodes.Length > 1) ? "s" : "") + "...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPaste_Click));
                        pasteFolders.ShortcutKeys = Keys.Control | Keys.V;
                        pasteFolders.ShowShortcutKeys = true;
                        w_contextMenuStripRightClick.Items.Add(pasteFolders);
						if(AddToBatchClicked != null)
						{
							ToolStripMenuItem mnu_PasteFoldersBatch = new ToolStripMenuItem("Paste folder" + ((sourceNodes.Length > 1) ? "s" : "") + " in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
							mnu_PasteFoldersBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
							mnu_PasteFoldersBatch.ShowShortcutKeys = true;
							w_contextMenuStripRightClick.Items.Add(mnu_PasteFoldersBatch);
						}
                        return;
                    }
                }
            }
            #endregion

            #region Paste List Item
            if (sourceNodes[0] is SPList && targetNode is SPList)
            {
                // Views and alerts also use a non-null selection ({-1}), so their flags are
                // excluded here to keep this entry for item selections.
                if (SelectedItems != null && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyViewsSelected && !m_bCopyAlertsSelected && !m_bCopyPortalListingSelected)
                {
                    // A single -1 entry stands for all items, so it counts as plural. For example
                    // {5} gives "Paste item...", while {5, 7} or {-1} gives "Paste items...".
                    bool bMultipleSelected = SelectedItems.Length > 1 || (SelectedItems.Length == 1 && SelectedItems[0] == -1); 
                    // The entry calls On_mnuItemPaste_Click, which ends in PasteList, where the
                    // non-null selection builds an SPCopySelectedOperation.
                    ToolStripMenuItem pasteItems = new ToolStripMenuItem("Paste item" + (bMultipleSelected ? "s" : "") + "...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPaste_Click));
                    pasteItems.ShortcutKeys = Keys.Control | Keys.V;
                    pasteItems.ShowShortcutKeys = true;
                    w_contextMenuStripRightClick.Items.Add(pasteItems);
					if (AddToBatchClicked != null)
					{
						ToolStripMenuItem mnu_PasteItemsBatch = new ToolStripMenuItem("Paste item" + (bMultipleSelected ? "s" : "") + " in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
						mnu_PasteItemsBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
						mnu_PasteItemsBatch.ShowShortcutKeys = true;
						w_contextMenuStripRightClick.Items.Add(mnu_PasteItemsBatch);
					}
                }
            }
            #endregion

            #region Paste List View
            if (sourceNodes[0] is SPList && targetNode is SPList)
            {
                // Views reuse the item selection, which is set to {-1}, and are told apart by the
                // views flag.
                if (SelectedItems != null && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && m_bCopyViewsSelected && !m_bCopyPortalListingSelected && !m_bCopyAlertsSelected)
                {
                    bool bMultipleSelected = SelectedItems.Length > 1 || (SelectedItems.Length == 1 && SelectedItems[0] == -1);
                    // Views always carry {-1}, so the label is always plural. Unlike the item
                    // entries, the view entries carry no shortcut keys.
                    ToolStripMenuItem pasteViews = new ToolStripMenuItem("Paste view" + (bMultipleSelected ? "s" : "") + "...", GetRichContextImage(RichContextImages.Paste), new EventHandler(this.On_mnuItemPaste_Click));
                    w_contextMenuStripRightClick.Items.Add(pasteViews);
					if (AddToBatchClicked != null)
					{
						ToolStripMenuItem mnu_PasteViewsBatch = new ToolStripMenuItem("Paste view" + (bMultipleSelected ? "s" : "") + " in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
						w_contextMenuStripRightClick.Items.Add(mnu_PasteViewsBatch);
					}
                }
            }
            #endregion

            #region Paste Alert
            // Alerts can be pasted list to list or web to web.
            if ((sourceNodes[0] is SPList && targetNode is SPList) || (sourceNodes[0] is SPWeb && targetNode is SPWeb))
            {
                // Alerts can reach this region from a web source as well. The alert copy handler
                // buffers the node whatever its type.
                if (SelectedItems != null && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyViewsSelected && m_bCopyAlertsSelected)
                {
                    bool bMultipleSelected = SelectedItems.Length > 1 || (SelectedItems.Length == 1 && SelectedItems[0] == -1);
                    // Pasting routes through PasteList, where the alerts flag picks
                    // SPCopyAlertsOperation before the selection is considered.
                    ToolStripMenuItem pasteAlerts = new ToolStripMenuItem("Paste alert" + (bMultipleSelected ? "s" : "") + "...", GetRichContextImage(RichContextImages.Paste), new EventHandler(this.On_mnuItemPaste_Click));
                    w_contextMenuStripRightClick.Items.Add(pasteAlerts);
					if (AddToBatchClicked != null)
					{
						ToolStripMenuItem mnu_PasteAlertsBatch = new ToolStripMenuItem("Paste alert" + (bMultipleSelected ? "s" : "") + " in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
						w_contextMenuStripRightClick.Items.Add(mnu_PasteAlertsBatch);
					}
                }
            }
            #endregion

            #region Paste List
            // A list can go onto any web, site or area, but not onto a server node.
            if (sourceNodes[0] is SPList &&
                targetNode is SPWeb &&
                targetNode.Type != SPNodeType.SPServer)
            {
                // Only whole-list copies qualify. For example, after "Copy all child lists"
                // several lists are buffered and the labels turn plural.
                if (SelectedItems == null && !
                    m_bCopyRoleMembershipSelected && !
                    m_bCopyWebPartsSelected && !
                    m_bCopyPortalListingSelected)
                {
                    ToolStripMenuItem mnu_PasteLists = new ToolStripMenuItem("Paste list" + ((sourceNodes.Length > 1) ? "s" : "") + "...",
                        GetRichContextImage(RichContextImages.Paste), new EventHandler(this.On_mnuItemPaste_Click));
                    mnu_PasteLists.ShortcutKeys = Keys.Control | Keys.V;
                    mnu_PasteLists.ShowShortcutKeys = true;
                    w_contextMenuStripRightClick.Items.Add(mnu_PasteLists);
					if (AddToBatchClicked != null)
					{
						ToolStripMenuItem mnu_PasteListsBatch = new ToolStripMenuItem("Paste list" + ((sourceNodes.Length > 1) ? "s" : "") + " in batch...",
						GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
						mnu_PasteListsBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
						mnu_PasteListsBatch.ShowShortcutKeys = true;
						w_contextMenuStripRightClick.Items.Add(mnu_PasteListsBatch);
					}
                    // Paste special is built first and added to the menu only if it ends up with
                    // at least one template entry.
                    ToolStripMenuItem mnu_PasteSpecial = new ToolStripMenuItem("Paste special...",
                        GetRichContextImage(RichContextImages.PasteSpecial));
                    ToolStripMenuItem mnu_UseDifferentTemplate = new ToolStripMenuItem("Paste list" + ((sourceNodes.Length > 1) ? "s" : "") + " using different template");
                    // Only the first buffered list's base type chooses the templates, even when
                    // several lists are buffered.
                    SPList copyList = (SPList)sourceNodes[0];
                    // Only visible templates with the same base type as the first source list are
                    // offered. The chosen template travels in the menu item's Tag.
                    foreach (SPListTemplate temp in ((SPWeb)targetNode).ListTemplates)
                    {
                        if (copyList.Properties.BaseType == temp.BaseType && !temp.Hidden)
                        {
                            // Choosing a template calls On_mnuItemPaste_Click, which finds the
                            // template in Tag and passes it to PasteList along with item content.
                            ToolStripMenuItem mnu_templateItem = new ToolStripMenuItem(temp.DisplayName, null, new EventHandler(this.On_mnuItemPaste_Click));
                            mnu_templateItem.Tag = temp;
                            mnu_UseDifferentTemplate.DropDownItems.Add(mnu_templateItem);
                        }
                    }
                    if (mnu_UseDifferentTemplate.DropDownItems.Count > 0)
                        mnu_PasteSpecial.DropDownItems.Add(mnu_UseDifferentTemplate);
                    if (mnu_PasteSpecial.DropDownItems.Count > 0)
                        w_contextMenuStripRightClick.Items.Add(mnu_PasteSpecial);

                }
            }
            #endregion

            #region Paste Site
            // Any specialised flag blocks a plain site paste. For example, after "Copy users" only
            // the users region below matches for two webs.
            if (sourceNodes[0] is SPWeb && targetNode is SPWeb &&
                !m_bCopyAlertsSelected && !m_bCopyPagesGallerySelected && !m_bCopyMySitesSelected && !m_bCopyAudiencesSelected &&
                !m_bCopyRoleMembershipSelected && !m_bCopyUsersSelected && !m_bCopyWebPartsSelected && !m_bCopyPortalListingSelected && !m_bCopyNavigationSelected)
            {
                // A server target takes a site collection, and only on version 12. With more than
                // one site buffered, the server-target entries are not offered.
                if (!(targetNode is SPServer) || targetNode.ParentSite.SharePointVersion.StartsWith("12"))
                {
                    if (!(targetNode is SPServer) || BufferedNode.Length <= 1)
                    {
                        // For example, one site onto a server gives "Paste site collection...",
                        // and two sites onto a web give "Paste sites...".
                        string pasteParent = "Paste site" + ((targetNode is SPServer) ? " collection" : "") + ((sourceNodes.Length > 1) ? "s" : "");
                        ToolStripMenuItem mnu_PasteSites = new ToolStripMenuItem(pasteParent + "...", GetRichContextImage(RichContextImages.Paste), new EventHandler(this.On_mnuPasteSite_Click));
                        mnu_PasteSites.ShortcutKeys = Keys.Control | Keys.V;
                        mnu_PasteSites.ShowShortcutKeys = true;
                        w_contextMenuStripRightClick.Items.Add(mnu_PasteSites);
                        ToolStripMenuItem mnu_PasteSitesBatch = new ToolStripMenuItem(pasteParent + " in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                        mnu_PasteSitesBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                        mnu_PasteSitesBatch.ShowShortcutKeys = true;
                        w_contextMenuStripRightClick.Items.Add(mnu_PasteSitesBatch);
                    }
                }
            }
            #endregion

            #region Paste Users
            // Users can be pasted web to web but not onto a server, and only while no MySites,
            // permissions or web part mode is active.
            if (m_bCopyUsersSelected &&
                sourceNodes[0] is SPWeb && 
                targetNode is SPWeb &&
                !(targetNode is SPServer) && 
                !m_bCopyMySitesSelected &&
                !m_bCopyRoleMembershipSelected &&
                !m_bCopyWebPartsSelected)
            {
                ToolStripMenuItem mnu_pasteUsers = new ToolStripMenuItem("Paste users...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuPasteUsers_Click));
                mnu_pasteUsers.ShortcutKeys = Keys.Control | Keys.V;
                mnu_pasteUsers.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pasteUsers);
                ToolStripMenuItem mnu_PasteUsersBatch = new ToolStripMenuItem("Paste users in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                mnu_PasteUsersBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                mnu_PasteUsersBatch.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_PasteUsersBatch);
            }
            #endregion

            #region Paste Role Membership
            // The web parts flag overrides permissions here, which matches PasteList, where web
            // parts exempt the same checks.
            if (m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected)
            {
                // Permissions paste between webs, excluding servers, or between lists on version
                // 12.
                if ((sourceNodes[0] is SPWeb && 
                     targetNode is SPWeb && 
                     targetNode.Type != SPNodeType.SPServer) || 
                     (sourceNodes[0] is SPList &&
                      targetNode is SPList && 
                      targetNode.ParentSite.SharePointVersion.StartsWith("12")))
                {
                    // This entry uses PasteList with items included. There the permissions flag
                    // picks SPCopyRoleMembershipOperation ahead of every other mode.
                    ToolStripMenuItem mnu_pasteRoleMembership = new ToolStripMenuItem("Paste permissions...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPasteRoleMembership_Click));
                    mnu_pasteRoleMembership.ShortcutKeys = Keys.Control | Keys.V;
                    mnu_pasteRoleMembership.ShowShortcutKeys = true;
                    w_contextMenuStripRightClick.Items.Add(mnu_pasteRoleMembership);
					ToolStripMenuItem mnu_pasteRoleMembershipBatch = new ToolStripMenuItem("Paste permissions in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
					mnu_pasteRoleMembershipBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
					mnu_pasteRoleMembershipBatch.ShowShortcutKeys = true;
					w_contextMenuStripRightClick.Items.Add(mnu_pasteRoleMembershipBatch);
				}
            }
            #endregion

            #region Paste Pages Gallery
            // Both nodes must be site collection roots on version 12.
            if (m_bCopyPagesGallerySelected &&
                sourceNodes[0].Address.TrimEnd('/') == ((SPWeb)sourceNodes[0].ParentSite).SiteCollectionURL.TrimEnd('/') &&
                targetNode.Address.TrimEnd('/') == ((SPWeb)(targetNode.ParentSite)).SiteCollectionURL.TrimEnd('/') &&
                sourceNodes[0].ParentSite.SharePointVersion.StartsWith("12") &&
                targetNode.ParentSite.SharePointVersion.StartsWith("12"))
            {
                // The gallery flag is set only by the master page gallery copy command. The region
                // checks addresses and versions but not node types.
                ToolStripMenuItem mnu_pastePagesGallery = new ToolStripMenuItem("Paste master page gallery...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPastePagesGallery_Click));
                mnu_pastePagesGallery.ShortcutKeys = Keys.Control | Keys.V;
                mnu_pastePagesGallery.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pastePagesGallery);
                ToolStripMenuItem mnu_pastePagesGalleryBatch = new ToolStripMenuItem("Paste master page gallery in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                mnu_pastePagesGalleryBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                mnu_pastePagesGalleryBatch.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pastePagesGalleryBatch);
            }
            #endregion

            #region Paste Portal Listing
            // Portal listings can target a web or an existing portal listing node. The source type
            // is not tested.
            if ((targetNode is SPWeb || targetNode is SPPortalListing) &&
                 m_bCopyPortalListingSelected)
            {
                ToolStripMenuItem mnu_pastePortalListing = new ToolStripMenuItem("Paste portal listings...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPastePortalListing_Click));
                mnu_pastePortalListing.ShortcutKeys = Keys.Control | Keys.V;
                mnu_pastePortalListing.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pastePortalListing);
                ToolStripMenuItem mnu_pastePortalListingBatch = new ToolStripMenuItem("Paste portal listings in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                mnu_pastePortalListingBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                mnu_pastePortalListingBatch.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pastePortalListingBatch);
            }
            #endregion

            #region Paste Web Part
            // Web parts allow the source web itself as the target, which PasteList also permits
            // for this flag.
            if (sourceNodes[0] is SPWeb && targetNode is SPWeb && !m_bCopyRoleMembershipSelected && m_bCopyWebPartsSelected)
            {
                ToolStripMenuItem mnu_pasteWebParts = new ToolStripMenuItem("Paste web parts", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuPasteWebPart_Click));
                mnu_pasteWebParts.ShortcutKeys = Keys.Control | Keys.V;
                mnu_pasteWebParts.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pasteWebParts);
                ToolStripMenuItem mnu_PastWebPartsBatch = new ToolStripMenuItem("Paste web parts in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                mnu_PastWebPartsBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                mnu_PastWebPartsBatch.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_PastWebPartsBatch);
            }
            #endregion

            #region Paste Navigation
            // Navigation cannot be pasted onto a server node, and portals whose version starts
            // with "6." are left out, as on the copy side.
            if (m_bCopyNavigationSelected && sourceNodes[0] is SPWeb && targetNode is SPWeb && !(targetNode is SPServer))
            {
                if (!targetNode.ParentSite.IsPortal || !targetNode.ParentSite.SharePointVersion.StartsWith("6."))
                {
                    if (!m_bCopyMySitesSelected && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyUsersSelected)
                    {
                        ToolStripMenuItem mnu_pasteNav = new ToolStripMenuItem("Paste navigation...", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPaste_Click));
                        mnu_pasteNav.ShortcutKeys = Keys.Control | Keys.V;
                        mnu_pasteNav.ShowShortcutKeys = true;
                        w_contextMenuStripRightClick.Items.Add(mnu_pasteNav);
                        ToolStripMenuItem mnu_pasteNavBatch = new ToolStripMenuItem("Paste navigation in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                        mnu_pasteNavBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                        mnu_pasteNavBatch.ShowShortcutKeys = true;
                        w_contextMenuStripRightClick.Items.Add(mnu_pasteNavBatch);
                    }
                }
            }
            #endregion

            #region Paste MySites
            // MySites paste only from server to server on version 12.
            if (sourceNodes[0] is SPServer && targetNode is SPServer && m_bCopyMySitesSelected)
            {
                if (targetNode.ParentSite.SharePointVersion.StartsWith("12"))
                {
                    // In PasteList the MySites flag builds SPCopyMySitesOperation with the target
                    // server as the creation target.
                    ToolStripMenuItem mnu_pasteMysites = new ToolStripMenuItem("Paste MySites", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPaste_Click));
                    mnu_pasteMysites.ShortcutKeys = Keys.Control | Keys.V;
                    mnu_pasteMysites.ShowShortcutKeys = true;
                    w_contextMenuStripRightClick.Items.Add(mnu_pasteMysites);
                    ToolStripMenuItem mnu_pasteMysitesBatch = new ToolStripMenuItem("Paste MySites in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                    mnu_pasteMysitesBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                    mnu_pasteMysitesBatch.ShowShortcutKeys = true;
                    w_contextMenuStripRightClick.Items.Add(mnu_pasteMysitesBatch);
                }
            }
            #endregion

            #region Paste Audiences
            // Unlike MySites, audiences have no version check on the target server.
            if (sourceNodes[0] is SPServer && targetNode is SPServer && m_bCopyAudiencesSelected)
            {
                ToolStripMenuItem mnu_pasteAudiences = new ToolStripMenuItem("Paste Audiences", GetRichContextImage(RichContextImages.Paste), new EventHandler(On_mnuItemPaste_Click));
                mnu_pasteAudiences.ShortcutKeys = Keys.Control | Keys.V;
                mnu_pasteAudiences.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pasteAudiences);
                ToolStripMenuItem mnu_pasteAudiencesBatch = new ToolStripMenuItem("Paste Audiences in batch...", GetRichContextImage(RichContextImages.PasteBatch), new EventHandler(On_mnuItemAddToBatch_Click));
                mnu_pasteAudiencesBatch.ShortcutKeys = Keys.Control | Keys.Shift | Keys.V;
                mnu_pasteAudiencesBatch.ShowShortcutKeys = true;
                w_contextMenuStripRightClick.Items.Add(mnu_pasteAudiencesBatch);
            }
            #endregion

        }


        /// <summary>
        /// Adds link checking, navigation settings and list tools after the base class's edit
        /// entries.
        /// </summary>
        protected override void AddEditMenus(SPNode node)
        {
            // The base entries are added before the connection checks, so they appear even when
            // the connection is unchecked or invalid.
            base.AddEditMenus(node);

            // Extra actions appear only after the connection has been checked and is valid.
            if (!node.SiteContext.ConnectionChecked ||
                !node.SiteContext.IsValidConnection ||
                node.ParentSite.SharePointVersion == null)
            {
                return;
            }
            // Link checking is offered on every node type once the connection is valid.
            ToolStripMenuItem checkLinks = new ToolStripMenuItem("Check links...", GetRichContextImage(RichContextImages.LinkCheck), new EventHandler(On_mnuNodeLinkCheck_Click));
            w_contextMenuStripRightClick.Items.Add(checkLinks);
            // Navigation settings are offered only on version "12." webs that are not servers.
            if (node is SPWeb && !(node is SPServer) && node.ParentSite.SharePointVersion.StartsWith("12."))
            {
                ToolStripMenuItem changeNavSettings = new ToolStripMenuItem("Change navigation settings...", GetRichContextImage(RichContextImages.Edit), new EventHandler(On_mnuChangeNavSettings_Click));
                w_contextMenuStripRightClick.Items.Add(changeNavSettings);
            }

            // Only generic list nodes get the replace, publish, export and column entries. Every
            // other type adds nothing more here.
            switch (node.Type)
            {
                case SPNodeType.SPGenericList:
                    // For example, a document library gets "Export library to file system...", and
                    // any other list gets "Export list to file system...".
                    string itemDescriptor = "list";
                    w_contextMenuStripRightClick.Items.Add(("Replace within field..."), GetRichContextImage(RichContextImages.Replace), new EventHandler(On_mnuItemSearchReplace_Click));
                    if (node is SPLibrary)
                    {
                        w_contextMenuStripRightClick.Items.Add(("Publish documents or pages..."), GetRichContextImage(RichContextImages.Publish), new EventHandler(On_mnuItemPublish_Click));
                        itemDescriptor = "library";
                    }
                    w_contextMenuStripRightClick.Items.Add(("Export " + itemDescriptor + " to file system..."), GetRichContextImage(RichContextImages.ExportToFile), new EventHandler(On_ExportToFile_Click));
                    if (node is SPList)
                    {
                        w_contextMenuStripRightClick.Items.Add(("Modify Columns..."), GetRichContextImage(RichContextImages.Edit), new EventHandler(On_mnuItemChangeColumns_Click));
                    }
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Buffers one node with an item selection. Only the permissions and web part flags are
        /// reset here; the other flags keep their earlier values.
        /// </summary>
        public void SetSelectiveCopyBuffer(SPTreeNode sourceNode, int[] selectedItems)
        {
            try
            {
                // sourceNode.SPNode is read here, so a null sourceNode throws, and the catch
                // reports it.
                base.BufferedNode = new SPNode[] { sourceNode.SPNode };
                SelectedItems = selectedItems;
                // Every mode flag is cleared here, so the next paste treats the buffer as a plain
                // item selection. For example, {3, 8} becomes an SPCopySelectedOperation with
                // those two IDs.
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyMySitesSelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;
            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

        }


        /// <summary>
        /// Turns each buffered node into a copy operation, configures the first one, and runs them
        /// all as one SPCopyList action. bIncludeItems decides whether item content is copied, and
        /// a non-null spListTemplate overrides the target list template. The buffer is not cleared,
        /// so the same content can be pasted again.
        /// </summary>
        private void PasteList(bool bIncludeItems, SPListTemplate spListTemplate)
        {
			// The wait cursor is reset in finally and also before each early return inside the
			// try.
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				// A selected node that is not an SPTreeNode makes this cast throw, and the catch
				// reports it as a paste error.
				SPTreeNode spTargetTreeNode = (SPTreeNode)w_treeView.SelectedNode;
				SPNode spTargetNode = (spTargetTreeNode == null) ? null : spTargetTreeNode.SPNode;
				if (BufferedNode == null ||
					spTargetNode == null)
				{
					return;
				}

				// Holds settings exported from the first site operation so that later site
				// operations in the loop can import them.
				string sTemplateValues = null;

				// Collects one operation for each buffered node that passes the checks, and they
				// run together under one status dialog.
				SPCopyList actionPasteList = new SPCopyList();
				// Holds the list options chosen for the first node. Every later node reuses them.
				SPCopyListOptions choices = null;
				// Counts loop passes. n == 0 marks the first buffered node, where defaults are
				// loaded and dialogs are shown.
				int n = 0;
				foreach (SPNode source in BufferedNode)
				{
					// Web parts and MySites are allowed to use the same node as both source and
					// target. Every other kind is cancelled.
					if (source == spTargetNode && !m_bCopyWebPartsSelected && !m_bCopyMySitesSelected)
					{
						MessageBox.Show("Cannot perform copy. Target node is the same as the source.", "Copy cancelled", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						this.Cursor = System.Windows.Forms.Cursors.Default;
						return;
					}

					// A node cannot be pasted under its own descendant. Permissions, web parts,
					// navigation and item selections are exempt because they do not create a child
					// node.
					if (spTargetNode.IsChildOf(source) && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyNavigationSelected && SelectedItems == null)
					{
						MessageBox.Show("Cannot perform copy. Target node is a child of the source.", "Copy cancelled", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						this.Cursor = System.Windows.Forms.Cursors.Default;
						return;
					}

					bool bTargetIsParent = false;
					// A target that is the source's direct parent would overwrite the source. That
					// is allowed only if the operation below sets RenameRequired, which happens
					// only when a single node is buffered.
					if (source.ParentNode == spTargetNode && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyNavigationSelected && SelectedItems == null)
					{
						bTargetIsParent = true;
					}
					SPCopyListOperation spCopyListOperation;
					// The order of these checks decides the operation type when more than one flag
					// is set. The copy handlers clear the other flags, so normally only one is
					// set.
					if (m_bCopyRoleMembershipSelected)
					{
						spCopyListOperation = new SPCopyRoleMembershipOperation();
					}
					else if (m_bCopyPagesGallerySelected)
					{
						spCopyListOperation = new SPCopyPagesGalleryOperation();
					}
					else if (m_bCopyPortalListingSelected)
					{
						spCopyListOperation = new SPCopyPortalListingsOperation();
					}
					else if (m_bCopyViewsSelected)
					{
						spCopyListOperation = new SPCopyViewsOperation();
					}
					else if (m_bCopyAlertsSelected)
					{
						spCopyListOperation = new SPCopyAlertsOperation();
					}
					else if (SelectedItems != null)
					{
						// "Copy all list items" stores {-1}, so it ends up here too, with -1
						// passed on as the selection.
						spCopyListOperation = new SPCopySelectedOperation();
						((SPCopySelectedOperation)spCopyListOperation).SelectedItemIDs = SelectedItems;
					}
					else if (m_bCopyMySitesSelected)
					{
						spCopyListOperation = new SPCopyMySitesOperation();

						// MySites are only buffered from server nodes, so this cast relies on that
						// source.
						SPServer myHost = (SPServer)source.Location.Node;
						// These MySites settings are set before the saved defaults are imported
						// for the first node, so imported defaults can replace them.
						spCopyListOperation.CopyListSettings.OverWriteExisting = false;
						spCopyListOperation.CopyListSettings.CopyVersions = false;
						spCopyListOperation.CopyListSettings.ViewOptions.CopyViews = false;
						spCopyListOperation.CopyListSettings.AlertOptions.CopyAlerts = false;

						((SPCopySiteOperation)spCopyListOperation).CopyListContent = true;

						((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.TargetServer = (SPServer)spTargetNode;
					}
					else if (m_bCopyAudiencesSelected)
					{
						spCopyListOperation = new SPCopyAudiencesOperation();
					}
					else if (source.Location.Node is SPWeb && !m_bCopyWebPartsSelected && !m_bCopyUsersSelected && !m_bCopyNavigationSelected)
					{
						// A site pasted onto a server becomes a site collection copy. Pasted onto
						// any other web, it becomes a subsite copy.
						SPWeb spWeb = (SPWeb)source.Location.Node;
						spCopyListOperation = (spTargetNode is SPServer) ? new SPCopySiteCollectionOperation() : new SPCopySiteOperation();
						spCopyListOperation.CopyListSettings.OverWriteExisting = false;
						spCopyListOperation.CopyListSettings.CopyVersions = false;
						spCopyListOperation.CopyListSettings.ViewOptions.CopyViews = false;
						spCopyListOperation.CopyListSettings.AlertOptions.CopyAlerts = false;
						((SPCopySiteOperation)spCopyListOperation).SelectedTemplate = spWeb.SiteTemplate;
						((SPCopySiteOperation)spCopyListOperation).SelectedSubSiteTemplate = spWeb.SiteTemplate;

						((SPCopySiteOperation)spCopyListOperation).CopyListContent = true;

						((SPCopySiteOperation)spCopyListOperation).TemplateMappings =
							new SPTemplateMappingCollection(spWeb.ParentSite,
							spTargetNode.ParentSite);
						// The new collection is named after the last segment of the source URL.
						// For example, a URL ending in /sites/team gives "team", while a URL
						// ending in "/" gives an empty string.
						if (spCopyListOperation is SPCopySiteCollectionOperation)
						{
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.TargetServer = (SPServer)spTargetNode;
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.Template = spWeb.SiteTemplate;
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.Title = source.Name;
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.URL = source.Location.URL.Substring(source.Location.URL.LastIndexOf('/') + 1);
						}
						else if (bTargetIsParent && BufferedNode.Length == 1)
						{
							spCopyListOperation.RenameRequired = true;
							MessageBox.Show("This operation will require that you rename the site or do not create a new sub site under the target to avoid over writing your source data.", "Copy Requirement", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
					else
					{
						// The login names are collected when the paste starts, so users added to
						// the source web after this point are not included.
						if (m_bCopyUsersSelected)
						{
							spCopyListOperation = new SPCopyUsersOperation();
							foreach (SPUser user in ((SPWeb)source.Location.Node).Users)
							{
								((SPCopyUsersOperation)spCopyListOperation).UserLoginNames.Add(user.LoginName);
							}
						}
						else if (m_bCopyWebPartsSelected)
						{
							spCopyListOperation = new SPCopyWebPartPageOperation();
						}
						else if (m_bCopyNavigationSelected)
						{
							spCopyListOperation = new SPCopyNavigationOperation();
						}
						else
						{
							// A plain list copy, used for lists and folders that were buffered as
							// whole nodes.
							spCopyListOperation = new SPCopyListOperation();
							// Document library copies do not keep item IDs.
							if (source.Location.Node is SPList && ((SPList)source.Location.Node).BaseType == ListType.DocumentLibrary)
							{
								spCopyListOperation.CopyListSettings.PreserveIDs = false;
							}
							if (bTargetIsParent && BufferedNode.Length == 1)
							{
								spCopyListOperation.RenameRequired = true;
								MessageBox.Show("This operation will require that you rename the list to avoid over writing your source data.", "Copy Requirement", MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
						}
					}

					// If a single-node site or list paste did not set RenameRequired, pasting into
					// the parent is refused here.
					if (bTargetIsParent && !spCopyListOperation.RenameRequired)
					{
						MessageBox.Show("Cannot perform copy. Target node is the parent of the source.", "Copy cancelled", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						this.Cursor = System.Windows.Forms.Cursors.Default;
						return;
					}

					// With several nodes buffered, renaming is switched off before configuring the
					// first one, because one name cannot fit every copy. Site and folder paths
					// turn it back on after Configure.
					if (BufferedNode.Length > 1 && n == 0)
					{
						spCopyListOperation.AllowRename = false;
					}

					// The operation gets the nodes' Location objects rather than the tree nodes.
					spCopyListOperation.SourceNode = source.Location;
					spCopyListOperation.DestinationContainer = spTargetNode.Location;
					// These are set for every node. For the first node they are set again after
					// the defaults import, and later nodes get them through choices.
					spCopyListOperation.CopyListSettings.IncludeItems = bIncludeItems;
					spCopyListOperation.CopyListSettings.ListTemplate = spListTemplate;

					//set defaults on first obtaining the choices
					if (n == 0)
					{
						// Missing or unreadable defaults are ignored, and the operation keeps the
						// settings it already has.
						try
						{
							if (BufferedNode.Length > 1)
							{
								// Multi-node pastes share one defaults entry under the child-lists
								// key, whatever the operation type.
								if (OperationDefaults.HasDefaults(RichExplorerControl.m_sCopyChildListsDefaultsKey))
								{
									sTemplateValues = OperationDefaults.GetDefaults(RichExplorerControl.m_sCopyChildListsDefaultsKey);
									spCopyListOperation.ImportSettings(sTemplateValues);
								}
							}
							else
							{
								// Single-node pastes look defaults up by the operation itself
								// rather than by the shared child-lists key.
								if (OperationDefaults.HasDefaults(spCopyListOperation))
								{
									sTemplateValues = OperationDefaults.GetDefaults(spCopyListOperation);
									spCopyListOperation.ImportSettings(sTemplateValues);
								}
							}

						}
						catch
						{
						}
						// The template is the menu's choice for this paste alone, whatever the saved defaults hold
						// (PasteToBatch does the same); a template chosen there also brings its items.
						spCopyListOperation.CopyListSettings.ListTemplate = spListTemplate;
						if (spListTemplate != null)
							spCopyListOperation.CopyListSettings.IncludeItems = bIncludeItems;
						if (BufferedNode.Length == 1)
						{
							// A false result from Configure ends the paste before anything runs.
							if (!spCopyListOperation.Configure())
							{
								this.Cursor = System.Windows.Forms.Cursors.Default;
								return;
							}
							// With one node buffered this is the only pass, and choices becomes
							// the configured settings so the operation is queued below.
							choices = spCopyListOperation.CopyListSettings;

						}
						else // multiple selected so not allowing configuring for each
						{
							// Site operations are configured once, and their settings are exported
							// for every other site in the loop.
							if (spCopyListOperation is SPCopySiteOperation) //should work for categories, site collections and sites
							{
								if (!spCopyListOperation.Configure())
								{
									this.Cursor = System.Windows.Forms.Cursors.Default;
									return;
								}
								spCopyListOperation.AllowRename = true;

								choices = spCopyListOperation.CopyListSettings;
								// The exported settings are imported again by every site
								// operation, this one included, in the queueing step below.
								sTemplateValues = ((SPCopySiteOperation)spCopyListOperation).ExportSettings();
							}
							else
							{
								// For folders, normal configuration is shown. For child lists, the
								// saved options dialog is used instead.
								if (BufferedNode[0] is IFolder) //hide the options for copying childlists
								{
									// Folders get the normal configure dialog even in a multi-node
									// paste.
									if (!spCopyListOperation.Configure())
									{
										this.Cursor = System.Windows.Forms.Cursors.Default;
										return;
									}
									spCopyListOperation.AllowRename = true;
									choices = spCopyListOperation.CopyListSettings;
								}
								else
								{
									try
									{
										string sHold = OperationDefaults.GetDefaults(RichExplorerControl.m_sCopyChildListsDefaultsKey);
										// The stored defaults hold a whole operation's settings;
										// only the <SPCopyListOptions> block is cut out. If the
										// tag is missing, IndexOf returns -1, Substring throws,
										// and the catch falls back to fresh options.
										sHold = sHold.Substring(sHold.IndexOf("<SPCopyListOptions>"));
										// 20 is the length of "</SPCopyListOptions>", so the
										// closing tag is kept in the cut.
										sHold = sHold.Substring(0, sHold.IndexOf("</SPCopyListOptions>") + 20);
										// The options dialog is prefilled from the saved block,
										// and a null result ends the paste below.
										choices = SPCopyListOptions.GetOptions(spCopyListOperation, sHold);
									}
									catch
									{
										// Any failure reading the saved block, including when no
										// defaults are saved yet, falls back to the dialog with
										// default options.
										choices = SPCopyListOptions.GetOptions(spCopyListOperation);
									}
								} //end of folder is parent or not
								if (choices == null)
								{
									this.Cursor = System.Windows.Forms.Cursors.Default;
									return;
								}
								spCopyListOperation.CopyListSettings = choices;
								try
								{
									// For example, if sValues is
									// A<SPCopyListOptions>old</SPCopyListOptions>B, the saved text
									// becomes A, then the new options block, then B.
									string sValues = spCopyListOperation.ExportSettings();
									string sNewValues = choices.ExportSettings();
									// This rebuilds the exported settings with the user's new
									// options spliced in: the text before the opening tag, the new
									// options block, then the text after the last closing tag. The
									// result is saved under the shared child-lists key, so the
									// next multi-paste starts from these choices.
									string sDefaultValues = sValues.Substring(0, sValues.IndexOf("<SPCopyListOptions>"));
									sDefaultValues += sNewValues;
									sDefaultValues += sValues.Substring(sValues.LastIndexOf("</SPCopyListOptions>") + 20);
									OperationDefaults.SetDefaults(sDefaultValues, RichExplorerControl.m_sCopyChildListsDefaultsKey);
								}
								catch
								{
								}
							} //multi-selected and site is not parent

						}
					}
					else if (choices != null)
					{
						// Later nodes take over the first node's settings object, replacing
						// whatever their branch set, such as OverWriteExisting and the
						// IncludeItems and ListTemplate set above.
						spCopyListOperation.CopyListSettings = choices;
					}

					// An operation is queued only once choices exist. Every path that leaves
					// choices null at n == 0 has already returned.
					if (choices != null)
					{

						// Settings exported from the first site operation are imported into each
						// site operation, so every site in a multi-paste gets the same template
						// and options.
						if (spCopyListOperation is SPCopySiteOperation && sTemplateValues != null)
						{
							spCopyListOperation.ImportSettings(sTemplateValues);
						}

						// Operations are added in buffer order, and one operation is added for
						// each buffered node.
						actionPasteList.CopyOperations.Add(spCopyListOperation);
					}
					// n goes up for every node, so only the first pass loads defaults and shows
					// dialogs.
					n++;
				}

				// ParentControl is set only after all operations are built, just before the status
				// dialog is created.
				actionPasteList.ParentControl = this;
				ActionStatusDialog statusdlg = new ActionStatusDialog(actionPasteList);
				statusdlg.Owner = this.ParentForm;
				statusdlg.Show();
				
				// The stored delegate lets On_CopyAction_Finished detach exactly this handler when
				// the copy ends.
				m_ehCopyAction = new Action.BatchFinishedHandler(this.On_CopyAction_Finished);
				actionPasteList.BatchFinished += m_ehCopyAction;
				actionPasteList.Run();
				// After the copy starts, the same operations are also handed to any batch
				// listener.
				if (AddToBatchClicked != null)
				{
					// Listeners receive the CopyOperations of the action that was just started.
					AddToBatchClicked(actionPasteList.CopyOperations);
				}
			}
			catch (Exception except)
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
				// EndUpdate also runs in finally, so on an error it is called twice.
				w_treeView.EndUpdate();
				MessageBox.Show("Error pasting list: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
				w_treeView.EndUpdate();
			}
        }

        /// <summary>
        /// Runs an action with its own configure dialog. The completion dialog appears through
        /// On_EditAction_Finished only for actions that show status.
        /// </summary>
        public void ExecuteAction(Action action)
        {
            if (action == null)
            {
                return;
            }

            try
            {
                // ParentControl is set before Configure here, while the paste, link-check and drop
                // paths set it after Configure.
                action.ParentControl = this;
                bool tempVal = action.Configure();
                if (!tempVal)
                {
                    return;
                }
                // Actions without a status dialog run with no progress window, and
                // On_EditAction_Finished shows them no completion dialog either.
                if (action.ShowStatusDialog)
                {
                    ActionStatusDialog statusdlg = new ActionStatusDialog(action);
                    statusdlg.Owner = this.ParentForm;
                    statusdlg.Show();
                }

                
                // The delegate is attached before Run, so a finish during Run still reaches
                // On_EditAction_Finished.
                m_ehEditAction = new Action.BatchFinishedHandler(this.On_EditAction_Finished);
                action.BatchFinished += m_ehEditAction;
                action.Run();
            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

		private void On_mnuItemAddToBatch_Click(object sender, EventArgs e)
		{
			PasteToBatch();
        }

		/// <summary>
		/// Builds the same copy operations as PasteList and passes them to AddToBatchClicked
		/// without running them. No item or template choice comes from the caller: ListTemplate is
		/// cleared, and IncludeItems comes from the saved defaults or the configure dialog. The
		/// cursor is not changed.
		/// </summary>
		private void PasteToBatch()
		{
			try
			{
				// Only lists and webs can be queued in a batch.
				if (BufferedNode == null || BufferedNode.Length == 0)
				{
					return;
				}
				if (!(BufferedNode[0] is SPList || BufferedNode[0] is SPWeb))
				{
					return;
				}

				// As in PasteList, a selected node that is not an SPTreeNode makes this cast
				// throw, and the catch reports it as a batch error.
				SPTreeNode spTargetTreeNode = (SPTreeNode)w_treeView.SelectedNode;
				SPNode spTargetNode = (spTargetTreeNode == null) ? null : spTargetTreeNode.SPNode;
				if (BufferedNode == null ||
					spTargetNode == null)
				{
					return;
				}

				// A plain operation collection rather than an SPCopyList action, since nothing
				// runs here.
				SPCopyListOperationCollection actionPasteList = new SPCopyListOperationCollection();
				SPCopyListOptions choices = null;
				int n = 0;
				// This loop mirrors PasteList but builds operations without running them. Here the
				// parent check comes before the child check.
				foreach (SPNode source in BufferedNode)
				{
					// Only the web parts flag allows the source itself as the target here.
					if (source == spTargetNode && !m_bCopyWebPartsSelected)
					{
						MessageBox.Show("Cannot perform copy. Target node is the same as the source.", "Copy cancelled", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return;
					}
					bool bTargetIsParent = false;
					if (source.ParentNode == spTargetNode && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyNavigationSelected && SelectedItems == null)
					{
						bTargetIsParent = true;
					}
					if (spTargetNode.IsChildOf(source) && !m_bCopyRoleMembershipSelected && !m_bCopyWebPartsSelected && !m_bCopyNavigationSelected && SelectedItems == null)
					{
						MessageBox.Show("Cannot add selected node: The destination is a child of the source.", "Copy cancelled", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return;
					}

					SPCopyListOperation spCopyListOperation;
					if (m_bCopyRoleMembershipSelected)
					{
						spCopyListOperation = new SPCopyRoleMembershipOperation();
					}
					else if (m_bCopyPagesGallerySelected)
					{
						spCopyListOperation = new SPCopyPagesGalleryOperation();
					}
					else if (m_bCopyPortalListingSelected)
					{
						spCopyListOperation = new SPCopyPortalListingsOperation();
					}
					else if (m_bCopyViewsSelected)
					{
						spCopyListOperation = new SPCopyViewsOperation();
					}
					else if (m_bCopyAlertsSelected)
					{
						spCopyListOperation = new SPCopyAlertsOperation();
					}
					else if (SelectedItems != null)
					{
						spCopyListOperation = new SPCopySelectedOperation();
						((SPCopySelectedOperation)spCopyListOperation).SelectedItemIDs = SelectedItems;
					}
					else if (m_bCopyMySitesSelected)
					{
						spCopyListOperation = new SPCopyMySitesOperation();

						// As in PasteList, this cast relies on MySites being buffered from a
						// server node.
						SPServer myHost = (SPServer)source.Location.Node;
						spCopyListOperation.CopyListSettings.OverWriteExisting = false;
						spCopyListOperation.CopyListSettings.CopyVersions = false;
						spCopyListOperation.CopyListSettings.ViewOptions.CopyViews = false;
						spCopyListOperation.CopyListSettings.AlertOptions.CopyAlerts = false;

						((SPCopySiteOperation)spCopyListOperation).CopyListContent = true;

						((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.TargetServer = (SPServer)spTargetNode;
						
					}
					else if (m_bCopyAudiencesSelected)
					{
						spCopyListOperation = new SPCopyAudiencesOperation();
					}
					else if (source.Location.Node is SPWeb && !m_bCopyWebPartsSelected && !m_bCopyUsersSelected && !m_bCopyNavigationSelected)
					{
						// Onto a server the site becomes a site collection copy, otherwise a
						// subsite copy.
						spCopyListOperation = (spTargetNode is SPServer) ? new SPCopySiteCollectionOperation() : new SPCopySiteOperation();
						SPWeb spWeb = (SPWeb)source.Location.Node;
						spCopyListOperation.CopyListSettings.OverWriteExisting = false;
						spCopyListOperation.CopyListSettings.CopyVersions = false;
						spCopyListOperation.CopyListSettings.ViewOptions.CopyViews = false;
						spCopyListOperation.CopyListSettings.AlertOptions.CopyAlerts = false;
						((SPCopySiteOperation)spCopyListOperation).SelectedTemplate = spWeb.SiteTemplate;
						((SPCopySiteOperation)spCopyListOperation).SelectedSubSiteTemplate = spWeb.SiteTemplate;

						((SPCopySiteOperation)spCopyListOperation).CopyListContent = true;

						((SPCopySiteOperation)spCopyListOperation).TemplateMappings =
							new SPTemplateMappingCollection(spWeb.ParentSite,
							spTargetNode.ParentSite);
						if (spCopyListOperation is SPCopySiteCollectionOperation)
						{
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.TargetServer = (SPServer)spTargetNode;
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.Template = spWeb.SiteTemplate;
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.Title = source.Name;
							((SPCopySiteCollectionOperation)spCopyListOperation).SiteCollectionCreationSettings.URL = source.Location.URL.Substring(source.Location.URL.LastIndexOf('/') + 1);
						}
						else if (bTargetIsParent && BufferedNode.Length == 1)
						{
							spCopyListOperation.RenameRequired = true;
							MessageBox.Show("This operation will require that you rename the site or do not create a new sub site under the target to avoid over writing your source data.", "Copy Requirement", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
					else if (m_bCopyUsersSelected)
					{
						// Login names are gathered when the batch entry is built, not when the
						// batch later runs.
						spCopyListOperation = new SPCopyUsersOperation();
						foreach (SPUser user in ((SPWeb)source.Location.Node).Users)
						{
							((SPCopyUsersOperation)spCopyListOperation).UserLoginNames.Add(user.LoginName);
						}
					}
					else if (m_bCopyWebPartsSelected)
					{
						spCopyListOperation = new SPCopyWebPartPageOperation();
					}
					else if (m_bCopyNavigationSelected)
					{
						spCopyListOperation = new SPCopyNavigationOperation();
					}
					else
					{
						spCopyListOperation = new SPCopyListOperation();
						if (source.Location.Node is SPList && ((SPList)source.Location.Node).BaseType == ListType.DocumentLibrary)
						{
							spCopyListOperation.CopyListSettings.PreserveIDs = false;
						}
						if (bTargetIsParent && BufferedNode.Length == 1)
						{
							spCopyListOperation.RenameRequired = true;
							MessageBox.Show("This operation will require that you rename the list to avoid over writing your source data.", "Copy Requirement", MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}

					if (bTargetIsParent && !spCopyListOperation.RenameRequired)
					{
						MessageBox.Show("Cannot perform copy. Target node is the parent of the source.", "Copy cancelled", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return;
					}
					// As in PasteList, renaming is switched off for the first node when several
					// nodes are buffered.
					if (BufferedNode.Length > 1 && n == 0)
					{
						spCopyListOperation.AllowRename = false;
					}
					// Unlike PasteList, IncludeItems and ListTemplate are not set from a caller
					// before the defaults are loaded.
					spCopyListOperation.SourceNode = source.Location;
					spCopyListOperation.DestinationContainer = spTargetNode.Location;

					//set defaults on first obtaining the choices
					if (n == 0)
					{
						try
						{
							// sTemplateValues is local to this block, so site settings are not
							// exported and then imported into later site operations as PasteList
							// does.
							string sTemplateValues;
							if (BufferedNode.Length > 1)
							{
								if (OperationDefaults.HasDefaults(RichExplorerControl.m_sCopyChildListsDefaultsKey))
								{
									sTemplateValues = OperationDefaults.GetDefaults(RichExplorerControl.m_sCopyChildListsDefaultsKey);
									spCopyListOperation.ImportSettings(sTemplateValues);
								}
							}
							else
							{
								if (OperationDefaults.HasDefaults(spCopyListOperation))
								{
									sTemplateValues = OperationDefaults.GetDefaults(spCopyListOperation);
									spCopyListOperation.ImportSettings(sTemplateValues);
								}
							}

						}
						catch
						{
						}
						// A template is chosen for one paste (Paste special), whatever the saved defaults hold.
						spCopyListOperation.CopyListSettings.ListTemplate = null;
						// One buffered node gets its own configure dialog, and a false result
						// queues nothing.
						if (BufferedNode.Length == 1)
						{
							if (!spCopyListOperation.Configure())
							{
								return;
							}
							choices = spCopyListOperation.CopyListSettings;

						}
						else // multiple selected so not allowing configuring for each
						{
							if (spCopyListOperation is SPCopySiteOperation)
							{
								if (!spCopyListOperation.Configure())
								{
									return;
								}
								// Renaming is turned back on after configuring the first site,
								// matching PasteList.
								spCopyListOperation.AllowRename = true;

								choices = spCopyListOperation.CopyListSettings;
							}
							else
							{
								if (BufferedNode[0] is IFolder)
								{
									if (!spCopyListOperation.Configure())
									{
										return;
									}
									spCopyListOperation.AllowRename = true;
									choices = spCopyListOperation.CopyListSettings;
								}
								else
								{
									try
									{
										string sHold = OperationDefaults.GetDefaults(RichExplorerControl.m_sCopyChildListsDefaultsKey);
										// The <SPCopyListOptions> block is cut out of the saved
										// defaults in the same way as in PasteList.
										sHold = sHold.Substring(sHold.IndexOf("<SPCopyListOptions>"));
										sHold = sHold.Substring(0, sHold.IndexOf("</SPCopyListOptions>") + 20);
										choices = SPCopyListOptions.GetOptions(spCopyListOperation, sHold);
									}
									catch
									{
										choices = SPCopyListOptions.GetOptions(spCopyListOperation);
									}
								} //end of folder is parent or not

								if (choices == null)
								{
									return;
								}
								// The chosen options replace the operation's settings before they
								// are exported and saved as the new child-lists defaults.
								spCopyListOperation.CopyListSettings = choices;
								try
								{
									string sValues = spCopyListOperation.ExportSettings();
									string sNewValues = choices.ExportSettings();
									// The user's options block is spliced into the exported
									// settings and saved under the shared key for the next
									// multi-node paste.
									string sDefaultValues = sValues.Substring(0, sValues.IndexOf("<SPCopyListOptions>"));
									sDefaultValues += sNewValues;
									sDefaultValues += sValues.Substring(sValues.LastIndexOf("</SPCopyListOptions>") + 20);
									OperationDefaults.SetDefaults(sDefaultValues, RichExplorerControl.m_sCopyChildListsDefaultsKey);
								}
								catch
								{
								}
							}

						}
					}
					else if (choices != null)
					{
						// Later nodes take the first node's options object.
						spCopyListOperation.CopyListSettings = choices;
					}

					// Nodes are added only after the first pass has produced choices, and every
					// path that leaves it null has already returned.
					if (choices != null)
					{
						actionPasteList.Add(spCopyListOperation);
					}
					// Only the first pass loads defaults and shows dialogs.
					n++;
				}
				// The collection is passed to the batch even when nothing was added to it.
				if (AddToBatchClicked != null)
				{
					AddToBatchClicked(actionPasteList);
				}
			}
			catch (Exception except)
			{
				// Unlike the rest of this control, this resets Cursor.Current rather than
				// this.Cursor.
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				MessageBox.Show("Error adding operation to batch: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

        /// <summary>
        /// Pastes structure only, without items.
        /// </summary>
        private void On_mnuItemPasteSchema_Click(object sender, System.EventArgs e)
        {
			PasteList(false, null);
        }

        private void On_CopyAction_Finished(object sender)
        {
            // Only list copies fire the completion event. The handler is detached so the finished
            // action does not keep this control referenced.
            if (!(sender is SPCopyList))
            {
                return;
            }

            // The type check above makes this cast safe to reach.
            SPCopyList copyAction = (SPCopyList)sender;
            if (copyAction.ParentControl.InvokeRequired)
            {
            }
            // Detaching by the stored delegate needs m_ehCopyAction to still hold the delegate
            // that was attached before Run.
            copyAction.BatchFinished -= m_ehCopyAction;
            // Subscribers of ActionCompleted receive the finished copy action.
            FireActionCompleted(copyAction);
        }

        /// <summary>
        /// Raised from On_CopyAction_Finished when the finished action is an SPCopyList.
        /// </summary>
        public event Action.BatchFinishedHandler ActionCompleted;
        /// <summary>
        /// With no subscribers nothing is called.
        /// </summary>
        private void FireActionCompleted(Action action)
        {
            if (ActionCompleted != null)
            {
                ActionCompleted(action);
            }
        }

        /// <summary>
        /// Handles BatchFinished for actions started through ExecuteAction and ignores senders that
        /// are not Actions.
        /// </summary>
        private void On_EditAction_Finished(object sender)
        {
            if (sender is Action)
            {
                Action action = (Action)sender;
                // The completion dialog is modal for actions that show status.
                if (action.ShowStatusDialog)
                {
                    ActionCompletedDialog statusdlg = new ActionCompletedDialog(action);
                    // ShowDialog blocks until the completion dialog closes. No owner is set,
                    // unlike the status dialogs opened in this control.
                    statusdlg.ShowDialog();
                }
            }
        }


        private void On_mnuPasteSite_Click(System.Object sender, System.EventArgs e)
        {
			// Sites are pasted with item content included. The flags decide between site, subsite
			// and site collection copies.
			PasteList(true, null);
        }


        private void On_mnuPasteUsers_Click(System.Object sender, System.EventArgs e)
        {
			// Users and web parts are pasted with item content switched off.
			PasteList(false, null);
        }


        private void On_mnuPasteWebPart_Click(System.Object sender, System.EventArgs e)
        {
			// The web parts flag makes PasteList build an SPCopyWebPartPageOperation, and the same
			// web is allowed as both source and target.
			PasteList(false, null);
        }


        private void On_mnuItemPaste_Click(System.Object sender, System.EventArgs e)
        {
            // Template menu entries carry their SPListTemplate in Tag; every other paste uses the
            // source template.
            if (sender is ToolStripMenuItem)
            {
                object tag = ((ToolStripMenuItem)sender).Tag;
                if (tag is SPListTemplate)
                {
                    PasteList(true, (SPListTemplate)tag);
                    return;
                }
            }
			// Entries without a template Tag, and calls with a null sender from PasteItems, end up
			// here with item content included.
			PasteList(true, null);
        }

        private void On_mnuItemCopyList_Click(object sender, System.EventArgs e)
        {
            // The menu entry and Ctrl+C on a list share this routine.
            CopySelectedList();
        }

        /// <summary>
        /// Buffers the selected list or folder as a whole node for a later list or folder paste.
        /// </summary>
        private void CopySelectedList()
        {
            try
            {
                // A selection that is null or not an SPTreeNode makes this line throw, and the
                // catch shows the error.
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // For any other node type the previous buffer is kept, but the mode flags below
                // are still cleared.
                if (node is SPList)
                {
                    base.BufferedNode = new SPNode[] { node };
                }
                // Every copy command clears the other mode flags so only one paste mode is active.
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyUsersSelected = false;
                // Clearing the selection marks the buffer as a whole-node copy, which the folder
                // and list paste regions require.
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }


        private void On_mnuItemCopySite_Click(System.Object sender, System.EventArgs e)
        {
            CopySelectedSite();
        }

        /// <summary>
        /// Buffers the selected web, site or area as one node for a site, subsite or site
        /// collection paste.
        /// </summary>
        private void CopySelectedSite()
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // For non-web nodes the previous buffer stays, but all mode flags are still
                // cleared.
                if (node is SPWeb)
                {
                    base.BufferedNode = new SPNode[] { node };
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyUsersSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Buffers the web with the users flag. PasteList later reads its Users collection for
        /// login names.
        /// </summary>
        private void On_mnuItemCopyUsers_Click(object sender, EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // The users flag is set only together with a web buffer, so the flag never points
                // at a non-web buffer from this handler.
                if (node is SPWeb)
                {
                    base.BufferedNode = new SPNode[] { node };
                    m_bCopyUsersSelected = true;
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Buffers the node for an audience paste, which AddPasteMenus offers only between server
        /// nodes.
        /// </summary>
        private void On_mnuItemCopyAudiences_Click(object sender, EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // The flag and the buffer change only when the node is an SPWeb. Otherwise only
                // the other flags are cleared.
                if (node is SPWeb)
                {
                    base.BufferedNode = new SPNode[] { node };
                    m_bCopyAudiencesSelected = true;
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Buffers the web for a navigation paste onto another web.
        /// </summary>
        private void On_mnuItemCopyNavigation_Click(object sender, EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (node is SPWeb)
                {
                    base.BufferedNode = new SPNode[] {node};
                    m_bCopyNavigationSelected = true;
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyAudiencesSelected = false;
            }
            catch
            {
            }
        }


        /// <summary>
        /// Buffers the web for a web part paste, which allows pasting onto the same web.
        /// </summary>
        private void On_mnuItemCopyWebParts_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (node is SPWeb)
                {
                    base.BufferedNode = new SPNode[] { node };
                    m_bCopyWebPartsSelected = true;
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyUsersSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Buffers the web for a master page gallery paste. The paste entry then also requires both
        /// nodes to be site collection roots.
        /// </summary>
        private void On_mnuItemCopyPagesGallery_Click(object sender, EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (node is SPWeb)
                {
                    base.BufferedNode = new SPNode[] { node };
                    m_bCopyPagesGallerySelected = true;
                }
                m_bCopyWebPartsSelected = false;
                m_bCopyRoleMembershipSelected = false;
                m_bCopyUsersSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void On_mnuItemCopyAllLists_Click(object sender, System.EventArgs e)
        {
            // The menu entry and Ctrl+Shift+C on a web share this routine.
            CopyAllLists();
        }

        /// <summary>
        /// Buffers the list for a views paste, which AddPasteMenus offers only from list to list.
        /// </summary>
        private void On_mnuItemCopyAllListViews_Click(object sender, System.EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (node is SPList)
                {
                    base.BufferedNode = new SPNode[] { node };
                    // Views are copied as all items, {-1}, plus the views flag.
                    SelectedItems = new int[1] { -1 };
                    m_bCopyViewsSelected = true;
                }

                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyMySitesSelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;
            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void On_mnuItemChangeColumns_Click(object sender, EventArgs e)
        {
            // The column action gets the selected node and runs through ExecuteAction's configure,
            // status and completion steps.
            SPChangeColumnsAction action = new SPChangeColumnsAction(this.SelectedNode.SPNode);
            this.ExecuteAction(action);
        }

        private void On_mnuItemCopyAllListAlerts_Click(object sender, EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // Alerts buffer the node whatever its type, because both lists and webs offer this
                // command.
                base.BufferedNode = new SPNode[] { node };
                SelectedItems = new int[1] { -1 };
                m_bCopyAlertsSelected = true;

                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyMySitesSelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;
            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Buffers many nodes at once for a multi-node paste, in which the first node's dialog or
        /// saved options apply to all.
        /// </summary>
        private void CopyAllLists()
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // A web buffers all its lists. A list buffers its subfolders, which makes a
                // multi-node paste.
                if (node is SPWeb)
                {
                    // For example, a web with three lists buffers three nodes, and the paste entry
                    // then reads "Paste lists...".
                    SPListCollection lstNodeCollection = ((SPWeb)node).Lists;
                    SPNode[] arrListNodes = new SPNode[lstNodeCollection.Length];
                    lstNodeCollection.CopyTo(arrListNodes, 0);
                    base.BufferedNode = arrListNodes;
                }
                else if (node is SPList)
                {
                    SPFolderCollection folNodeCollection = ((SPList)node).SubFolders;
                    // The array is sized from Count and filled in enumeration order, so
                    // BufferedNode[0] is an IFolder, which PasteList checks to show the normal
                    // configure dialog.
                    SPNode[] folNodes = new SPNode[folNodeCollection.Count];
                    int index = 0;
                    foreach (IFolder folNode in folNodeCollection)
                    {
                        folNodes[index] = (SPNode)folNode;
                        index++;
                    }
                    base.BufferedNode = folNodes;
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyUsersSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }


        private void On_mnuItemCopyAllListItems_Click(object sender, System.EventArgs e)
        {
            CopyAllListItems();
        }

        /// <summary>
        /// Buffers the list with the {-1} selection, so the paste builds an SPCopySelectedOperation
        /// for every item.
        /// </summary>
        private void CopyAllListItems()
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                if (node is SPList)
                {
                    base.BufferedNode = new SPNode[] { node };
                    // For non-list nodes the previous buffer and selection stay, but the mode
                    // flags below are still cleared.
                    SelectedItems = new int[1] { -1 };
                }

                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyMySitesSelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Permissions buffer any node type, because the menu offers them on every node type except
        /// servers.
        /// </summary>
        private void On_mnuItemCopyRoleMembership_Click(object sender, System.EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                base.BufferedNode = new SPNode[] { node };
                m_bCopyRoleMembershipSelected = true;
                m_bCopyWebPartsSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;
            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Buffers the node for a portal-listing paste onto a web or a portal listing node.
        /// </summary>
        private void On_mnuItemCopyPortalListing_Click(object sender, EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                base.BufferedNode = new SPNode[] { node };
                m_bCopyPortalListingSelected = true;
                m_bCopyWebPartsSelected = false;
                SelectedItems = null;
                m_bCopyMySitesSelected = false;
                m_bCopyUsersSelected = false;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyRoleMembershipSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void On_mnuitemCopyMySites_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                SPNode node = ((SPTreeNode)w_treeView.SelectedNode).SPNode;
                // MySites can only be buffered from a server node. For other nodes the flags are
                // still cleared, but the buffer is kept.
                if (node.Type == SPNodeType.SPServer)
                {
                    base.BufferedNode = new SPNode[] { node };
                    m_bCopyMySitesSelected = true;
                }
                m_bCopyRoleMembershipSelected = false;
                m_bCopyWebPartsSelected = false;
                m_bCopyUsersSelected = false;
                SelectedItems = null;
                m_bCopyViewsSelected = false;
                m_bCopyAlertsSelected = false;
                m_bCopyPortalListingSelected = false;
                m_bCopyPagesGallerySelected = false;
                m_bCopyAudiencesSelected = false;
                m_bCopyNavigationSelected = false;

            }
            catch (Exception except)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                MessageBox.Show("Error creating copying node: " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }


        private void On_mnuItemPastePagesGallery_Click(System.Object sender, System.EventArgs e)
        {
			// The gallery flag makes PasteList build an SPCopyPagesGalleryOperation.
			PasteList(true, null);
        }


        private void On_mnuItemPasteRoleMembership_Click(System.Object sender, System.EventArgs e)
        {
			// The permissions flag makes PasteList build an SPCopyRoleMembershipOperation,
			// skipping the child and parent checks.
			PasteList(true, null);
        }


        private void On_mnuItemPastePortalListing_Click(System.Object sender, System.EventArgs e)
        {
			// The portal listing flag makes PasteList build an SPCopyPortalListingsOperation.
			PasteList(true, null);
        }


        private void On_mnuItemSearchReplace_Click(System.Object sender, System.EventArgs e)
        {
            // The search and replace action is started on the selected node through ExecuteAction.
            SPSearchAndReplaceAction action = new SPSearchAndReplaceAction(this.SelectedNode.SPNode);
            this.ExecuteAction(action);
        }

        private void On_mnuItemPublish_Click(System.Object sender, System.EventArgs e)
        {
            // The publishing action is started on the selected library through ExecuteAction.
            SPUpdateWorkflowAction action = new SPUpdateWorkflowAction(this.SelectedNode.SPNode);
            this.ExecuteAction(action);
        }

        /// <summary>
        /// The link check is run here directly rather than through ExecuteAction. It always shows
        /// the status dialog and attaches no completion handler.
        /// </summary>
        private void On_mnuNodeLinkCheck_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                SPLinkCheck action = new SPLinkCheck();
                action.SourceNode = this.SelectedNode.SPNode;
                if (action.Configure())
                {
                    // The wait cursor covers only starting the link check.
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    action.ParentControl = this;
                    ActionStatusDialog statusdlg = new ActionStatusDialog(action);
                    statusdlg.Owner = this.ParentForm;
                    statusdlg.Show();
                    action.Run();
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
            catch (Exception except)
            {
                MessageBox.Show("Error: fail to check links because " + except.Message);
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }

        }

        /// <summary>
        /// The cast to SPWeb matches the menu, which offers this entry only on webs that are not
        /// servers.
        /// </summary>
        private void On_mnuChangeNavSettings_Click(object sender, EventArgs e)
        {
            try
            {
                SPNavSettingsChange action = new SPNavSettingsChange();
                // A selection that is not a web makes this cast throw, and the catch shows the
                // error.
                action.TargetWeb = (SPWeb)this.SelectedNode.SPNode;
                if (action.Configure())
                {
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    action.ParentControl = this;
                    ActionStatusDialog statusdlg = new ActionStatusDialog(action);
                    statusdlg.Owner = this.ParentForm;
                    statusdlg.Show();
                    action.Run();
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
            catch (Exception except)
            {
                MessageBox.Show("Error: failed to change navigation settings: " + except.Message);
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void On_ExportToFile_Click(System.Object sender, System.EventArgs e)
        {
            // Exports the selected list or library through ExecuteAction.
            SPExportLibraryToFile action = new SPExportLibraryToFile(this.SelectedNode.SPNode);
            this.ExecuteAction(action);
        }


        /// <summary>
        /// Returns the menu icon for an entry, or null when that enum value has no loaded image.
        /// </summary>
        private System.Drawing.Image GetRichContextImage(RichContextImages imageType)
        {
            // For example, RichContextImages.Paste is 8 and returns the image at index 8.
            int iType = (int)imageType;
            // The enum value is used as the image index. Values past the number of loaded images
            // get no icon; 19 images are loaded, so PasteSpecial and PasteBatch return null.
            if (iType < w_richContextImages.Images.Count)
            {
                return w_richContextImages.Images[iType];
            }
            return null;
        }

        /// <summary>
        /// Designer setup: hooks the tree's KeyDown to On_treeView_KeyDown and loads the icons from
        /// resources, naming them by index. The key names follow the order of RichContextImages,
        /// for example index 8 is Paste.ico for RichContextImages.Paste, so reordering either one
        /// breaks GetRichContextImage.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RichExplorerControl));
            this.w_richContextImages = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // w_treeView
            // 
            this.w_treeView.LineColor = System.Drawing.Color.Black;
            this.w_treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.On_treeView_KeyDown);
            // 
            // w_richContextImages
            // 
            this.w_richContextImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("w_richContextImages.ImageStream")));
            this.w_richContextImages.TransparentColor = System.Drawing.Color.Transparent;
            this.w_richContextImages.Images.SetKeyName(0, "Copy.ico");
            this.w_richContextImages.Images.SetKeyName(1, "SPFolder.ico");
            this.w_richContextImages.Images.SetKeyName(2, "SPList_Generic.ico");
            this.w_richContextImages.Images.SetKeyName(3, "SPArea.ico");
            this.w_richContextImages.Images.SetKeyName(4, "ChildLists.ico");
            this.w_richContextImages.Images.SetKeyName(5, "WebParts.ico");
            this.w_richContextImages.Images.SetKeyName(6, "Permissions.ico");
            this.w_richContextImages.Images.SetKeyName(7, "CopyAllItems.ico");
            this.w_richContextImages.Images.SetKeyName(8, "Paste.ico");
            this.w_richContextImages.Images.SetKeyName(9, "FindReplace.ico");
            this.w_richContextImages.Images.SetKeyName(10, "Publish-cs.ico");
            this.w_richContextImages.Images.SetKeyName(11, "Users.ico");
            this.w_richContextImages.Images.SetKeyName(12, "View.ico");
            this.w_richContextImages.Images.SetKeyName(13, "Alert.ico");
            this.w_richContextImages.Images.SetKeyName(14, "PortalListing..ico");
            this.w_richContextImages.Images.SetKeyName(15, "LinkCheck.ico");
            this.w_richContextImages.Images.SetKeyName(16, "MasterPageGallery.ico");
            this.w_richContextImages.Images.SetKeyName(17, "ExportToFileOrange.ico");
            this.w_richContextImages.Images.SetKeyName(18, "Edit.ico");
            // 
            // RichExplorerControl
            // 
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Name = "RichExplorerControl";
            this.Controls.SetChildIndex(this.w_treeView, 0);
            this.ResumeLayout(false);

        }

    }

}
