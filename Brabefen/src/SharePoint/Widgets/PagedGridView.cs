using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Brabefen.Widgets;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// The items of a list, iPageSize items at a time in ID order, in a DataGridControlCopier. The grid's
	/// copy and replace requests are passed on with the SharePoint item IDs of the selected rows; the
	/// paste requests keep the grid as sender.
	/// </summary>
	public class PagedGridView : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolStrip w_toolStripPages;
		private System.Windows.Forms.ToolStripButton w_btnPrevious;
		private System.Windows.Forms.ToolStripLabel w_lblPage;
		private System.Windows.Forms.ToolStripButton w_btnNext;
		private DataGridControlCopier w_grid;
		private System.Windows.Forms.PropertyGrid w_propertyGrid;

		private SPList m_list;
		private SPList[] m_listPages = new SPList[0];
		private int m_iCurrentPage;
		private int m_iPageSize = 400;
		private bool m_bLastPage = true;
		private bool m_bShowPropertyGrid;
		/// <summary>
		/// The highest item ID of each page read so far: page n holds the items after entry n-1.
		/// </summary>
		private List<int> m_pageEnds = new List<int>();

		/// <summary>Argument: the item IDs of the selected rows (int[]).</summary>
		public event DoWorkEventHandler CopySelectedRequest;
		/// <summary>Argument: the item IDs of the selected rows (int[]) or a column's PropertyDescriptor.</summary>
		public event DoWorkEventHandler ReplaceRequest;
		/// <summary>Sender: the DataGridControlCopier, whose ItemsToPaste the handler sets.</summary>
		public event DoWorkEventHandler PageRequestIsItemsToPaste;
		public event DoWorkEventHandler PageRequestPasteItems;

		public PagedGridView()
		{
			InitializeComponent();
			UpdatePager();
		}

		public IList DataSource
		{
			get { return w_grid.DataSource; }
			set { w_grid.DataSource = value; }
		}

		public int iCurrentPage
		{
			get { return m_iCurrentPage; }
			set { m_iCurrentPage = value; }
		}

		public int iPageSize
		{
			get { return m_iPageSize; }
			set { m_iPageSize = value; }
		}

		/// <summary>
		/// The list shown; RefreshData does nothing while it is null.
		/// </summary>
		public SPList List
		{
			get { return m_list; }
			set { m_list = value; }
		}

		public SPList[] ListPages
		{
			get { return m_listPages; }
			set { m_listPages = value; }
		}

		/// <summary>
		/// Shows the properties of the double-clicked item at the right.
		/// </summary>
		public bool ShowPropertyGrid
		{
			get { return m_bShowPropertyGrid; }
			set
			{
				m_bShowPropertyGrid = value;
				w_propertyGrid.Visible = value;
			}
		}

		/// <summary>
		/// Shows the first page of the list; null empties the grid.
		/// </summary>
		public void Navigate(SPList list)
		{
			m_list = list;
			m_iCurrentPage = 0;
			m_pageEnds.Clear();
			if (list == null)
			{
				w_grid.DataSource = null;
				m_bLastPage = true;
				UpdatePager();
				return;
			}
			RefreshData();
		}

		/// <summary>
		/// Reads the current page of List again.
		/// </summary>
		public void RefreshData()
		{
			if (m_list == null)
				return;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				int iAfter = m_iCurrentPage == 0 ? 0 : m_pageEnds[m_iCurrentPage - 1];
				string sAfter = "<Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + iAfter + "</Value></Gt>";
				string sOrder = "<OrderBy><FieldRef Name=\"ID\" /></OrderBy>";
				// The IDs of the page come first, then its items are read between the first and last.
				XmlNodeList rows = m_list.QueryRows("<Where>" + sAfter + "</Where>" + sOrder, "<FieldRef Name=\"ID\" />", null, m_iPageSize.ToString(CultureInfo.InvariantCulture));
				int iLast = rows.Count == 0 ? iAfter : Int32.Parse(rows[rows.Count - 1].Attributes["ows_ID"].Value, CultureInfo.InvariantCulture);
				m_bLastPage = rows.Count < m_iPageSize;
				// Later pages are found again, as items may have been added or removed.
				m_pageEnds.RemoveRange(m_iCurrentPage, m_pageEnds.Count - m_iCurrentPage);
				m_pageEnds.Add(iLast);
				w_grid.DataSource = m_list.FetchItems("<Where><And>" + sAfter + "<Leq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + iLast + "</Value></Leq></And></Where>" + sOrder, "");
				Cursor.Current = Cursors.Default;
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Error reading the items: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			UpdatePager();
		}

		private void UpdatePager()
		{
			w_btnPrevious.Enabled = m_iCurrentPage > 0;
			w_btnNext.Enabled = !m_bLastPage;
			w_lblPage.Text = "Page " + (m_iCurrentPage + 1);
		}

		/// <summary>
		/// The item IDs of the given rows of the page.
		/// </summary>
		private int[] ItemIDs(int[] rows)
		{
			int[] ids = new int[rows.Length];
			for (int i = 0; i < rows.Length; i++)
				ids[i] = ((SPListItem)w_grid.DataSource[rows[i]]).IntegerID;
			return ids;
		}

		private void On_btnPrevious_Click(object sender, EventArgs e)
		{
			m_iCurrentPage--;
			RefreshData();
		}

		private void On_btnNext_Click(object sender, EventArgs e)
		{
			m_iCurrentPage++;
			RefreshData();
		}

		private void On_grid_DoubleClick(int iRowNumber, object itemClicked)
		{
			w_propertyGrid.SelectedObject = itemClicked;
		}

		private void On_grid_CopySelectedRequest(object sender, DoWorkEventArgs e)
		{
			if (CopySelectedRequest != null)
				CopySelectedRequest(this, new DoWorkEventArgs(ItemIDs((int[])e.Argument)));
		}

		private void On_grid_ReplaceRequest(object sender, DoWorkEventArgs e)
		{
			if (ReplaceRequest != null)
				ReplaceRequest(this, new DoWorkEventArgs(e.Argument is int[] ? ItemIDs((int[])e.Argument) : e.Argument));
		}

		private void On_grid_PageRequestIsItemsToPaste(object sender, DoWorkEventArgs e)
		{
			if (PageRequestIsItemsToPaste != null)
				PageRequestIsItemsToPaste(sender, e);
		}

		private void On_grid_PageRequestPasteItems(object sender, DoWorkEventArgs e)
		{
			if (PageRequestPasteItems != null)
				PageRequestPasteItems(sender, e);
		}

		private void InitializeComponent()
		{
			this.w_toolStripPages = new System.Windows.Forms.ToolStrip();
			this.w_btnPrevious = new System.Windows.Forms.ToolStripButton();
			this.w_lblPage = new System.Windows.Forms.ToolStripLabel();
			this.w_btnNext = new System.Windows.Forms.ToolStripButton();
			this.w_grid = new Brabefen.Widgets.DataGridControlCopier();
			this.w_propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.w_toolStripPages.SuspendLayout();
			this.SuspendLayout();
			// 
			// w_toolStripPages
			// 
			this.w_toolStripPages.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.w_toolStripPages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.w_btnPrevious,
			this.w_lblPage,
			this.w_btnNext});
			this.w_toolStripPages.Name = "w_toolStripPages";
			this.w_toolStripPages.TabIndex = 0;
			// 
			// w_btnPrevious
			// 
			this.w_btnPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.w_btnPrevious.Name = "w_btnPrevious";
			this.w_btnPrevious.Text = "< Previous";
			this.w_btnPrevious.Click += new System.EventHandler(this.On_btnPrevious_Click);
			// 
			// w_lblPage
			// 
			this.w_lblPage.Name = "w_lblPage";
			// 
			// w_btnNext
			// 
			this.w_btnNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.w_btnNext.Name = "w_btnNext";
			this.w_btnNext.Text = "Next >";
			this.w_btnNext.Click += new System.EventHandler(this.On_btnNext_Click);
			// 
			// w_grid
			// 
			this.w_grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.w_grid.Name = "w_grid";
			this.w_grid.TabIndex = 1;
			this.w_grid.DoubleClickEvent += new Brabefen.Widgets.DataGridControl.DoubleClickHandler(this.On_grid_DoubleClick);
			this.w_grid.CopySelectedRequest += new System.ComponentModel.DoWorkEventHandler(this.On_grid_CopySelectedRequest);
			this.w_grid.ReplaceRequest += new System.ComponentModel.DoWorkEventHandler(this.On_grid_ReplaceRequest);
			this.w_grid.PageRequestIsItemsToPaste += new System.ComponentModel.DoWorkEventHandler(this.On_grid_PageRequestIsItemsToPaste);
			this.w_grid.PageRequestPasteItems += new System.ComponentModel.DoWorkEventHandler(this.On_grid_PageRequestPasteItems);
			// 
			// w_propertyGrid
			// 
			this.w_propertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
			this.w_propertyGrid.Name = "w_propertyGrid";
			this.w_propertyGrid.Size = new System.Drawing.Size(200, 150);
			this.w_propertyGrid.TabIndex = 2;
			this.w_propertyGrid.Visible = false;
			// 
			// PagedGridView
			// 
			this.Controls.Add(this.w_grid);
			this.Controls.Add(this.w_propertyGrid);
			this.Controls.Add(this.w_toolStripPages);
			this.Name = "PagedGridView";
			this.Size = new System.Drawing.Size(480, 194);
			this.w_toolStripPages.ResumeLayout(false);
			this.w_toolStripPages.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
