using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// The tree of the connected SharePoint sites: their webs, lists and folders, read from the server
	/// when a node is first expanded. A right click selects the node and opens the menu that the
	/// AddEditMenus, AddCopyMenus and AddPasteMenus overrides fill.
	/// </summary>
	public class ExplorerControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The copy buffer is static, so that a node copied in one explorer can be pasted in another.
		/// </summary>
		private static SPNode[] s_bufferedNode = null;

		protected System.Windows.Forms.TreeView w_treeView;
		protected System.Windows.Forms.ContextMenuStrip w_contextMenuStripRightClick;
		private System.ComponentModel.IContainer components;

		private List<SPSite> m_siteList = new List<SPSite>();
		private SPSiteCollection m_sites;
		private ServerTemplate m_listTemplateFilter = ServerTemplate.Any;
		private List<ServerTemplate> m_listTemplateFilters = null;
		private ListType m_listTypeFilter = ListType.Custom;
		private bool m_bShowListInternalNames = false;
		private bool m_bShowSiteUrl = false;

		public delegate void SelectedNodeChangedHandler(SPTreeNode node);
		public event SelectedNodeChangedHandler SelectedNodeChanged;

		public ExplorerControl()
		{
			m_sites = new SPSiteCollection(m_siteList);
			InitializeComponent();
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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.w_treeView = new System.Windows.Forms.TreeView();
			this.w_contextMenuStripRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.SuspendLayout();
			// 
			// w_treeView
			// 
			this.w_treeView.AllowDrop = true;
			this.w_treeView.ContextMenuStrip = this.w_contextMenuStripRightClick;
			this.w_treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.w_treeView.HideSelection = false;
			this.w_treeView.Location = new System.Drawing.Point(0, 0);
			this.w_treeView.Name = "w_treeView";
			this.w_treeView.Size = new System.Drawing.Size(250, 300);
			this.w_treeView.TabIndex = 0;
			this.w_treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.On_treeView_BeforeExpand);
			this.w_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.On_treeView_AfterSelect);
			this.w_treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.On_treeView_MouseDown);
			this.w_treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.On_treeView_DragOver);
			this.w_treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.On_treeView_DragDrop);
			// 
			// w_contextMenuStripRightClick
			// 
			this.w_contextMenuStripRightClick.Name = "w_contextMenuStripRightClick";
			this.w_contextMenuStripRightClick.Opening += new System.ComponentModel.CancelEventHandler(this.On_contextMenuStripRightClick_Opening);
			// 
			// ExplorerControl
			// 
			this.Controls.Add(this.w_treeView);
			this.Name = "ExplorerControl";
			this.Size = new System.Drawing.Size(250, 300);
			this.ResumeLayout(false);
		}

		/// <summary>The copied nodes waiting to be pasted, null when nothing is copied.</summary>
		protected SPNode[] BufferedNode
		{
			get { return s_bufferedNode; }
			set { s_bufferedNode = value; }
		}

		/// <summary>The selected tree node, null when none is selected.</summary>
		public SPTreeNode SelectedNode
		{
			get { return w_treeView.SelectedNode as SPTreeNode; }
		}

		/// <summary>The connected sites, the roots of the tree.</summary>
		public SPSiteCollection Sites
		{
			get { return m_sites; }
		}

		/// <summary>Only lists of this template are shown (Any: every template).</summary>
		public ServerTemplate ListTemplateFilter
		{
			get { return m_listTemplateFilter; }
			set { m_listTemplateFilter = value; }
		}

		/// <summary>More templates whose lists are shown; null or empty adds no restriction.</summary>
		public List<ServerTemplate> ListTemplateFilters
		{
			get { return m_listTemplateFilters; }
			set { m_listTemplateFilters = value; }
		}

		/// <summary>Only lists of this base type are shown (Custom: every type).</summary>
		public ListType ListTypeFilter
		{
			get { return m_listTypeFilter; }
			set { m_listTypeFilter = value; }
		}

		/// <summary>The selected node's location; setting it selects that node in the tree.</summary>
		public SPLocation SharePointLocation
		{
			get { return SelectedNode == null ? null : SelectedNode.SPNode.Location; }
			set
			{
				if (value != null && value.Node != null)
				{
					SelectNode(value.Node);
				}
			}
		}

		public bool ShowListInternalNames
		{
			get { return m_bShowListInternalNames; }
			set
			{
				m_bShowListInternalNames = value;
				UpdateTexts(w_treeView.Nodes);
			}
		}

		public bool ShowSiteUrl
		{
			get { return m_bShowSiteUrl; }
			set
			{
				m_bShowSiteUrl = value;
				UpdateTexts(w_treeView.Nodes);
			}
		}

		/// <summary>
		/// Asks for a site's address and account, connects to it and adds it to the tree. A server's
		/// root address is connected as the server. Returns false when cancelled or when the site
		/// does not answer (the error is shown).
		/// </summary>
		public bool AddSite()
		{
			ConnectToSiteDialog dialog = new ConnectToSiteDialog();
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return false;
			}
			try
			{
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				ICredentials credentials = CredentialCache.DefaultCredentials;
				if (dialog.UserName != "")
				{
					int iSlash = dialog.UserName.IndexOf('\\');
					credentials = new NetworkCredential(dialog.UserName.Substring(iSlash + 1), dialog.Password, iSlash < 0 ? "" : dialog.UserName.Substring(0, iSlash));
				}
				SiteContext context = new SiteContext(dialog.SiteUrl, credentials);
				context.CheckConnection(true);
				SPSite site = new Uri(context.Address + "/").AbsolutePath == "/" ? new SPServer(context) : new SPSite(context);
				AddSite(site);
				this.Cursor = System.Windows.Forms.Cursors.Default;
				return true;
			}
			catch (Exception except)
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
				MessageBox.Show("Error connecting to " + dialog.SiteUrl + ": " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
		}

		/// <summary>Adds a connected site to the tree (another pane's site, for example).</summary>
		public void AddSite(SPSite site)
		{
			m_siteList.Add(site);
			w_treeView.Nodes.Add(NewTreeNode(site));
		}

		/// <summary>The generic node commands: Refresh reads the node's children again.</summary>
		protected virtual void AddEditMenus(SPNode node)
		{
			w_contextMenuStripRightClick.Items.Add("Refresh", null, new EventHandler(this.On_mnuItemRefresh_Click));
		}

		protected virtual void AddCopyMenus(SPNode sourceNode)
		{
		}

		protected virtual void AddPasteMenus(SPNode[] sourceNodes, SPNode targetNode)
		{
		}

		protected virtual void On_treeView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		protected virtual void On_treeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private SPTreeNode NewTreeNode(SPNode node)
		{
			SPTreeNode treeNode = new SPTreeNode(node);
			treeNode.UpdateText(m_bShowSiteUrl, m_bShowListInternalNames);
			return treeNode;
		}

		private void UpdateTexts(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node is SPTreeNode)
				{
					((SPTreeNode)node).UpdateText(m_bShowSiteUrl, m_bShowListInternalNames);
					UpdateTexts(node.Nodes);
				}
			}
		}

		/// <summary>Whether the list filters let the list show.</summary>
		private bool ShowList(SPList list)
		{
			List<ServerTemplate> templates = new List<ServerTemplate>();
			if (m_listTemplateFilter != ServerTemplate.Any)
			{
				templates.Add(m_listTemplateFilter);
			}
			if (m_listTemplateFilters != null)
			{
				templates.AddRange(m_listTemplateFilters);
			}
			if (templates.Count > 0 && !templates.Contains(list.ServerTemplate))
			{
				return false;
			}
			return m_listTypeFilter == ListType.Custom || list.BaseType == m_listTypeFilter;
		}

		/// <summary>
		/// Puts the node's children in the tree: a web's sub-webs (a server's site collections too)
		/// and lists, a list's or folder's folders.
		/// </summary>
		private void FillNode(SPTreeNode treeNode)
		{
			List<SPNode> children = new List<SPNode>();
			if (treeNode.SPNode is SPWeb)
			{
				SPWeb web = (SPWeb)treeNode.SPNode;
				foreach (SPWeb subWeb in web.SubWebs)
				{
					children.Add(subWeb);
				}
				if (web is SPServer)
				{
					foreach (SPSite site in ((SPServer)web).Sites)
					{
						if (site != web) children.Add(site);
					}
				}
				foreach (SPList list in web.Lists)
				{
					if (ShowList(list)) children.Add(list);
				}
			}
			else if (treeNode.SPNode is SPList)
			{
				foreach (IFolder folder in ((SPList)treeNode.SPNode).SubFolders)
				{
					children.Add(folder.Node);
				}
			}
			w_treeView.BeginUpdate();
			treeNode.Nodes.Clear();
			foreach (SPNode child in children)
			{
				treeNode.Nodes.Add(NewTreeNode(child));
			}
			w_treeView.EndUpdate();
		}

		/// <summary>Expands the tree down to the node and selects it.</summary>
		private void SelectNode(SPNode node)
		{
			List<SPNode> path = new List<SPNode>();
			for (SPNode parent = node; parent != null; parent = parent.ParentNode)
			{
				path.Insert(0, parent);
			}
			TreeNodeCollection nodes = w_treeView.Nodes;
			foreach (SPNode pathNode in path)
			{
				SPTreeNode found = null;
				foreach (TreeNode treeNode in nodes)
				{
					if (treeNode is SPTreeNode && ((SPTreeNode)treeNode).SPNode == pathNode) found = (SPTreeNode)treeNode;
				}
				if (found == null)
				{
					return;
				}
				if (pathNode == node)
				{
					w_treeView.SelectedNode = found;
					return;
				}
				found.Expand();
				nodes = found.Nodes;
			}
		}

		private void On_treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			SPTreeNode node = e.Node as SPTreeNode;
			if (node == null || node.Filled)
			{
				return;
			}
			try
			{
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				FillNode(node);
			}
			catch (Exception except)
			{
				e.Cancel = true;
				MessageBox.Show("Error reading " + node.Text + ": " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

		private void On_treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (SelectedNodeChanged != null)
			{
				SelectedNodeChanged(SelectedNode);
			}
		}

		private void On_treeView_MouseDown(object sender, MouseEventArgs e)
		{
			// The menu acts on the selected node, so a right click selects the node first.
			TreeNode node = w_treeView.GetNodeAt(e.X, e.Y);
			if (e.Button == MouseButtons.Right && node != null)
			{
				w_treeView.SelectedNode = node;
			}
		}

		private void On_contextMenuStripRightClick_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			w_contextMenuStripRightClick.Items.Clear();
			if (SelectedNode == null)
			{
				e.Cancel = true;
				return;
			}
			SPNode node = SelectedNode.SPNode;
			AddEditMenus(node);
			AddCopyMenus(node);
			AddPasteMenus(BufferedNode, node);
			e.Cancel = w_contextMenuStripRightClick.Items.Count == 0;
		}

		private void On_mnuItemRefresh_Click(object sender, EventArgs e)
		{
			SPTreeNode node = SelectedNode;
			try
			{
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				node.SPNode.FetchChildren();
				FillNode(node);
				node.Expand();
			}
			catch (Exception except)
			{
				MessageBox.Show("Error reading " + node.Text + ": " + except.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			finally
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}
	}
}
