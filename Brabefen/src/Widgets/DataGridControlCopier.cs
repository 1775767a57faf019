using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    /// <summary>
    /// DataGridControl with a row menu (Copy, Paste, Replace within selected items) and a column header
    /// item (Replace in this column). The commands are only raised as requests, with this control as
    /// sender; their owner does the work.
    /// </summary>
    public class DataGridControlCopier : DataGridControl
    {
        private ContextMenuStrip w_contextMenuRow;
        private ToolStripMenuItem w_menuItemCopy;
        private ToolStripMenuItem w_menuItemPaste;
        private ToolStripMenuItem w_menuItemReplace;
        private ToolStripMenuItem w_menuItemReplaceColumn;
        private bool m_bItemsToPaste;

        /// <summary>Argument: the selected row indices (int[]).</summary>
        public event DoWorkEventHandler CopySelectedRequest;
        /// <summary>Argument: the selected row indices (int[]) or the column's PropertyDescriptor.</summary>
        public event DoWorkEventHandler ReplaceRequest;
        /// <summary>Raised before the row menu opens; the handler sets ItemsToPaste.</summary>
        public event DoWorkEventHandler PageRequestIsItemsToPaste;
        public event DoWorkEventHandler PageRequestPasteItems;

        public DataGridControlCopier()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whether there is something to paste; Paste is enabled from it.
        /// </summary>
        public bool ItemsToPaste
        {
            get { return m_bItemsToPaste; }
            set { m_bItemsToPaste = value; }
        }

        /// <summary>
        /// A right click on a row that is not selected makes it the only selected row, then shows the row menu.
        /// </summary>
        protected override void On_dataGrid_RightClick(Point p)
        {
            DataGrid.HitTestInfo hit = w_dataGrid.HitTest(p);
            if (hit.Row >= 0 && !w_dataGrid.IsSelected(hit.Row))
                CurrentRow = hit.Row;

            m_bItemsToPaste = false;
            Fire(PageRequestIsItemsToPaste, null);
            bool bSelected = SelectedIndices.Length > 0;
            w_menuItemCopy.Enabled = bSelected;
            w_menuItemReplace.Enabled = bSelected;
            w_menuItemPaste.Enabled = m_bItemsToPaste;
            w_contextMenuRow.Show(this, p);
        }

        private void Fire(DoWorkEventHandler handler, object argument)
        {
            if (handler != null)
                handler(this, new DoWorkEventArgs(argument));
        }

        private void On_menuItemCopy_Click(object sender, EventArgs e)
        {
            Fire(CopySelectedRequest, SelectedIndices);
        }

        private void On_menuItemPaste_Click(object sender, EventArgs e)
        {
            Fire(PageRequestPasteItems, null);
        }

        private void On_menuItemReplace_Click(object sender, EventArgs e)
        {
            Fire(ReplaceRequest, SelectedIndices);
        }

        private void On_menuItemReplaceColumn_Click(object sender, EventArgs e)
        {
            // Column is the header the menu was shown for.
            Fire(ReplaceRequest, w_dataGrid.TableStyles[0].GridColumnStyles[w_contextMenuColumnHeader.Column].PropertyDescriptor);
        }

        private void InitializeComponent()
        {
            this.w_contextMenuRow = new System.Windows.Forms.ContextMenuStrip();
            this.w_menuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemReplace = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemReplaceColumn = new System.Windows.Forms.ToolStripMenuItem();
            // 
            // w_contextMenuRow
            // 
            this.w_contextMenuRow.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_menuItemCopy,
            this.w_menuItemPaste,
            new System.Windows.Forms.ToolStripSeparator(),
            this.w_menuItemReplace});
            this.w_contextMenuRow.Name = "w_contextMenuRow";
            // 
            // w_menuItemCopy
            // 
            this.w_menuItemCopy.Name = "w_menuItemCopy";
            this.w_menuItemCopy.Text = "&Copy";
            this.w_menuItemCopy.Click += new System.EventHandler(this.On_menuItemCopy_Click);
            // 
            // w_menuItemPaste
            // 
            this.w_menuItemPaste.Name = "w_menuItemPaste";
            this.w_menuItemPaste.Text = "&Paste";
            this.w_menuItemPaste.Click += new System.EventHandler(this.On_menuItemPaste_Click);
            // 
            // w_menuItemReplace
            // 
            this.w_menuItemReplace.Name = "w_menuItemReplace";
            this.w_menuItemReplace.Text = "&Replace within selected items...";
            this.w_menuItemReplace.Click += new System.EventHandler(this.On_menuItemReplace_Click);
            // 
            // w_menuItemReplaceColumn
            // 
            this.w_menuItemReplaceColumn.Name = "w_menuItemReplaceColumn";
            this.w_menuItemReplaceColumn.Text = "Replace in this column...";
            this.w_menuItemReplaceColumn.Click += new System.EventHandler(this.On_menuItemReplaceColumn_Click);
            this.w_contextMenuColumnHeader.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            this.w_contextMenuColumnHeader.Items.Add(this.w_menuItemReplaceColumn);
            // 
            // DataGridControlCopier
            // 
            this.Name = "DataGridControlCopier";
        }
    }
}
