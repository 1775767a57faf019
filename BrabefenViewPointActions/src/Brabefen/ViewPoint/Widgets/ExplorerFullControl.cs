/*
 * Lays out a toolbar above two explorer panes and a batch copy pane, and keeps the toolbar's check
 * buttons, both panes and the dialog settings in step. Each toggle button's Click handler sets the
 * matching property, which updates the panes and the button, and then stores the new state in
 * DialogSettings.Instance. Pane sizes live in fields, so a hidden or Fill-docked pane can still
 * report and later restore its size. Add-to-batch requests from either explorer go into one shared
 * operation collection and open the batch pane. Splitter moves reach the settings only after
 * AddSplitterMovedEventHandlers is called.
 */
using System;
using System.Windows.Forms;

using Brabefen.SharePoint;
using Brabefen.ViewPoint.Actions;

namespace Brabefen.ViewPoint.Widgets
{
	/// <summary>
	/// The main window's content: a toolbar, two explorer panes (the second shown by DetailsShowing)
	/// and the batch copy pane below them.
	/// </summary>
	public class ExplorerFullControl : System.Windows.Forms.UserControl
	{
		private ToolStrip w_toolStrip;
		private ToolStripButton w_tsbConnect;
		private ToolStripButton w_tsbSecondExplorer;
		private ToolStripButton w_tsbBatchCopyView;
		private ToolStripButton w_tsbSiteUrls;
		private ToolStripButton w_tsbListInternalNames;
		private HelpMenu w_helpMenu;
		private Panel w_panelTop;
		private Panel w_panelExplorers;
		private ExplorerControlWithDetails w_explorerPrimary;
		private ExplorerControlWithDetails w_explorerSecond;
		private Splitter w_splitterExplorers;
		private Splitter w_splitterBatch;
		private BatchCopyControl w_batchCopy;

		// Sizes are kept in fields, so the settings can be applied in any order and before the
		// panes are shown.
		private int m_iExplorerWidth = 375;
		private int m_iBatchCopyViewHeight = 140;
		private bool m_bDetailsShowing;
		/// <summary>
		/// Set by AddSplitterMovedEventHandlers so that repeated calls do not subscribe the
		/// splitter handlers twice.
		/// </summary>
		private bool m_bSplitterHandlersAdded;

		public ExplorerFullControl()
		{
			InitializeComponent();
			// The batch pane starts with an empty collection, so BatchFileDirty and BatchFileName
			// have something to read before any operation is added.
			w_batchCopy.CopyOperations = new SPCopyListOperationCollection();
			// Both panes feed the same handler, so either one appends to the single batch below.
			w_explorerPrimary.Explorer.AddToBatchClicked += new RichExplorerControl.AddToBatchHandler(On_Explorer_AddToBatchClicked);
			w_explorerSecond.Explorer.AddToBatchClicked += new RichExplorerControl.AddToBatchHandler(On_Explorer_AddToBatchClicked);
			// Applies the hidden state: the second pane and its splitter are hidden, the primary
			// pane switches from Left to Fill, and the toolbar button is unchecked.
			DetailsShowing = false;
		}

		/// <summary>
		/// WinForms docks controls in reverse order of adding, so the controls added last claim
		/// their edge first. The top panel takes the top, then the batch pane and its splitter take
		/// the bottom, and the explorers panel fills the rest. The primary pane and its splitter
		/// take the left of that panel before the second pane fills what remains.
		/// </summary>
		private void InitializeComponent()
		{
			this.w_toolStrip = new ToolStrip();
			this.w_tsbConnect = new ToolStripButton("Connect to site...");
			this.w_tsbSecondExplorer = new ToolStripButton("Second explorer");
			this.w_tsbBatchCopyView = new ToolStripButton("Batch copy view");
			this.w_tsbSiteUrls = new ToolStripButton("Show site URLs");
			this.w_tsbListInternalNames = new ToolStripButton("Show list internal names");
			this.w_helpMenu = new HelpMenu();
			this.w_panelTop = new Panel();
			this.w_panelExplorers = new Panel();
			this.w_explorerPrimary = new ExplorerControlWithDetails();
			this.w_explorerSecond = new ExplorerControlWithDetails();
			this.w_splitterExplorers = new Splitter();
			this.w_splitterBatch = new Splitter();
			this.w_batchCopy = new BatchCopyControl();
			this.SuspendLayout();

			this.w_tsbSecondExplorer.CheckOnClick = true;
			this.w_tsbBatchCopyView.CheckOnClick = true;
			this.w_tsbSiteUrls.CheckOnClick = true;
			this.w_tsbListInternalNames.CheckOnClick = true;
			this.w_tsbConnect.Click += new EventHandler(On_tsbConnect_Click);
			this.w_tsbSecondExplorer.Click += new EventHandler(On_tsbSecondExplorer_Click);
			this.w_tsbBatchCopyView.Click += new EventHandler(On_tsbBatchCopyView_Click);
			this.w_tsbSiteUrls.Click += new EventHandler(On_tsbSiteUrls_Click);
			this.w_tsbListInternalNames.Click += new EventHandler(On_tsbListInternalNames_Click);
			this.w_toolStrip.Items.AddRange(new ToolStripItem[] { w_tsbConnect, new ToolStripSeparator(), w_tsbSecondExplorer, w_tsbBatchCopyView, w_tsbSiteUrls, w_tsbListInternalNames });
			this.w_toolStrip.Dock = DockStyle.Fill;
			this.w_toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			this.w_helpMenu.Dock = DockStyle.Right;
			this.w_helpMenu.Width = 80;
			this.w_panelTop.Dock = DockStyle.Top;
			this.w_panelTop.Height = 28;
			this.w_panelTop.Controls.Add(this.w_toolStrip);
			this.w_panelTop.Controls.Add(this.w_helpMenu);

			this.w_explorerPrimary.Dock = DockStyle.Left;
			this.w_explorerPrimary.Width = m_iExplorerWidth;
			this.w_splitterExplorers.Dock = DockStyle.Left;
			this.w_explorerSecond.Dock = DockStyle.Fill;
			this.w_panelExplorers.Dock = DockStyle.Fill;
			this.w_panelExplorers.Controls.Add(this.w_explorerSecond);
			this.w_panelExplorers.Controls.Add(this.w_splitterExplorers);
			this.w_panelExplorers.Controls.Add(this.w_explorerPrimary);

			this.w_batchCopy.Dock = DockStyle.Bottom;
			this.w_batchCopy.Height = m_iBatchCopyViewHeight;
			this.w_batchCopy.Visible = false;
			this.w_splitterBatch.Dock = DockStyle.Bottom;
			this.w_splitterBatch.Visible = false;

			this.Controls.Add(this.w_panelExplorers);
			this.Controls.Add(this.w_splitterBatch);
			this.Controls.Add(this.w_batchCopy);
			this.Controls.Add(this.w_panelTop);
			this.Name = "ExplorerFullControl";
			this.Size = new System.Drawing.Size(664, 301);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Whether the second explorer pane is shown.
		/// </summary>
		public bool DetailsShowing
		{
			get { return m_bDetailsShowing; }
			set
			{
				m_bDetailsShowing = value;
				w_explorerSecond.Visible = value;
				w_splitterExplorers.Visible = value;
				// While alone, the primary pane fills the panel; its Fill width is not kept, so
				// the stored width is restored when the second pane returns.
				w_explorerPrimary.Dock = value ? DockStyle.Left : DockStyle.Fill;
				if (value)
					w_explorerPrimary.Width = m_iExplorerWidth;
				w_tsbSecondExplorer.Checked = value;
			}
		}

		/// <summary>
		/// The width of the primary explorer pane while the second one is shown.
		/// </summary>
		public int ExplorerWidth
		{
			// While the pane is Fill-docked its Width is the whole panel (for example 664), not
			// the split width, so the stored value (375 by default) is returned instead.
			get { return m_bDetailsShowing ? w_explorerPrimary.Width : m_iExplorerWidth; }
			set
			{
				m_iExplorerWidth = value;
				// While the second pane is hidden, only the field changes; the setter of
				// DetailsShowing applies the value later.
				if (m_bDetailsShowing)
					w_explorerPrimary.Width = value;
			}
		}

		public bool BatchCopyViewShowing
		{
			get { return w_batchCopy.Visible; }
			set
			{
				w_batchCopy.Visible = value;
				w_splitterBatch.Visible = value;
				w_tsbBatchCopyView.Checked = value;
			}
		}

		public int BatchCopyViewHeight
		{
			// A hidden pane returns the stored height; a shown pane returns its live height, which
			// the splitter may have changed.
			get { return w_batchCopy.Visible ? w_batchCopy.Height : m_iBatchCopyViewHeight; }
			set
			{
				m_iBatchCopyViewHeight = value;
				// The height is applied even while the pane is hidden, so it is ready when the
				// pane is shown.
				w_batchCopy.Height = value;
			}
		}

		public bool SiteUrlsShowing
		{
			// Only the primary pane is read, since every setter writes both panes alike.
			get { return w_explorerPrimary.Explorer.ShowSiteUrl; }
			set
			{
				w_explorerPrimary.Explorer.ShowSiteUrl = value;
				w_explorerSecond.Explorer.ShowSiteUrl = value;
				w_tsbSiteUrls.Checked = value;
			}
		}

		public bool ListInternalNamesShowing
		{
			get { return w_explorerPrimary.Explorer.ShowListInternalNames; }
			set
			{
				w_explorerPrimary.Explorer.ShowListInternalNames = value;
				w_explorerSecond.Explorer.ShowListInternalNames = value;
				w_tsbListInternalNames.Checked = value;
			}
		}

		public ServerTemplate ListTemplateFilter
		{
			get { return w_explorerPrimary.Explorer.ListTemplateFilter; }
			set
			{
				w_explorerPrimary.Explorer.ListTemplateFilter = value;
				w_explorerSecond.Explorer.ListTemplateFilter = value;
			}
		}

		public SPLocation SharePointLocation
		{
			get { return w_explorerPrimary.Explorer.SharePointLocation; }
			// Only the primary pane receives the location.
			set { w_explorerPrimary.Explorer.SharePointLocation = value; }
		}

		public SPSiteCollection Sites
		{
			get { return w_explorerPrimary.Explorer.Sites; }
		}

		public bool BatchFileDirty
		{
			// False when no collection is attached.
			get { return w_batchCopy.CopyOperations != null && w_batchCopy.CopyOperations.Dirty; }
		}

		/// <summary>
		/// The batch file's name; null when the batch has never been saved.
		/// </summary>
		public string BatchFileName
		{
			get { return w_batchCopy.CopyOperations != null ? w_batchCopy.CopyOperations.FileName : null; }
		}

		public bool SaveBatchFile()
		{
			return w_batchCopy.Save();
		}

		/// <summary>
		/// Connects to a site in both explorer panes; false when none was added.
		/// </summary>
		public bool AddSite()
		{
			if (!w_explorerPrimary.Explorer.AddSite())
				return false;
			// The new site is the last one; the second pane shows it too.
			SPSite added = null;
			// The last site the primary pane enumerates is taken as the one just added.
			foreach (SPSite site in w_explorerPrimary.Explorer.Sites)
				added = site;
			w_explorerSecond.Explorer.AddSite(added);
			return true;
		}

		/// <summary>
		/// Writes the user's splitter moves to the dialog settings. Called once the saved sizes
		/// are applied, so applying them does not overwrite them.
		/// </summary>
		public void AddSplitterMovedEventHandlers()
		{
			if (m_bSplitterHandlersAdded)
				return;
			m_bSplitterHandlersAdded = true;
			w_splitterExplorers.SplitterMoved += new SplitterEventHandler(On_splitterExplorers_SplitterMoved);
			w_splitterBatch.SplitterMoved += new SplitterEventHandler(On_splitterBatch_SplitterMoved);
		}

		private void On_splitterExplorers_SplitterMoved(object sender, SplitterEventArgs e)
		{
			// The pane's width after the drag becomes the stored width, so hiding and reshowing
			// the second pane keeps it.
			m_iExplorerWidth = w_explorerPrimary.Width;
			DialogSettings.Instance.PrimaryExplorerWidth = m_iExplorerWidth;
		}

		private void On_splitterBatch_SplitterMoved(object sender, SplitterEventArgs e)
		{
			m_iBatchCopyViewHeight = w_batchCopy.Height;
			DialogSettings.Instance.BatchCopyViewHeight = m_iBatchCopyViewHeight;
		}

		private void On_Explorer_AddToBatchClicked(SPCopyListOperationCollection operations)
		{
			// A collection is created if none is attached, so the batch can always receive
			// operations.
			if (w_batchCopy.CopyOperations == null)
				w_batchCopy.CopyOperations = new SPCopyListOperationCollection();
			SPCopyListOperationCollection batch = w_batchCopy.CopyOperations;
			batch.BeginUpdate();
			// Every incoming operation is appended; duplicates are not checked here.
			for (int i = 0; i < operations.Count; i++)
				batch.Add(operations[i]);
			batch.EndUpdate();
			BatchCopyViewShowing = true;
			DialogSettings.Instance.BatchCopyViewShow = true;
		}

		private void On_tsbConnect_Click(object sender, EventArgs e)
		{
			AddSite();
		}

		private void On_tsbSecondExplorer_Click(object sender, EventArgs e)
		{
			// With CheckOnClick the button has already toggled Checked before Click is raised, so
			// Checked holds the new state.
			DetailsShowing = w_tsbSecondExplorer.Checked;
			DialogSettings.Instance.SecondExplorerShow = DetailsShowing;
		}

		private void On_tsbBatchCopyView_Click(object sender, EventArgs e)
		{
			BatchCopyViewShowing = w_tsbBatchCopyView.Checked;
			DialogSettings.Instance.BatchCopyViewShow = BatchCopyViewShowing;
		}

		private void On_tsbSiteUrls_Click(object sender, EventArgs e)
		{
			SiteUrlsShowing = w_tsbSiteUrls.Checked;
			DialogSettings.Instance.SiteUrlsShow = SiteUrlsShowing;
		}

		private void On_tsbListInternalNames_Click(object sender, EventArgs e)
		{
			ListInternalNamesShowing = w_tsbListInternalNames.Checked;
			DialogSettings.Instance.ListInternalNamesShow = ListInternalNamesShowing;
		}
	}
}
