/*
 * Lets the user edit source-to-target list name pairs in a two-column list view and returns the
 * result through the Mappings dictionary. The caller assigns Mappings, which copies the pairs and
 * fills the list. Add, Edit and Remove, reachable from both the toolbar and the context menu,
 * change only the list view rows. Only the OK click rebuilds the dictionary from the rows, so
 * cancelling leaves it as it was assigned.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Dialog for editing the mappings of source list names to target list names.
	/// </summary>
	public class SPListNameMappingDialog : System.Windows.Forms.Form
	{
        private const string MAP_LIST_NAME_DIALOG_TITLE_ERROR = "Cannot add mapping";

        #region Member Variables
        private IContainer components = null;

        /// <summary>
        /// Created once and never replaced; the Mappings setter and the OK handler refill it in
        /// place, so a reference taken from the getter sees the final result.
        /// </summary>
        private Dictionary<string, string> m_dictMappings = new Dictionary<string, string>();
        #endregion

        private ListView w_lvMapList;
        private System.Windows.Forms.ColumnHeader w_hdrSource;
        private System.Windows.Forms.ColumnHeader w_hdrTarget;
        private Button w_btnCancel;
        private Button w_btnOK;
        private ToolStrip w_tsMenuBar;
        private ToolStripButton w_tsBtnAdd;
        private ToolStripButton w_tsBtnEdit;
        private ToolStripButton w_tsBtnRemove;
        private ContextMenuStrip w_ctxMappings;
        private ToolStripMenuItem w_ctxBtnAdd;
        private ToolStripMenuItem w_ctxBtnEdit;
        private ToolStripMenuItem w_ctxBtnRemove;

        #region Properties

        public Dictionary<string, string> Mappings
        {
            get
            {
                return m_dictMappings;
            }
            // Copies each entry instead of keeping the caller's instance, so the caller's own
            // dictionary is never changed by this dialog; the list is then rebuilt to match.
            set
            {
                m_dictMappings.Clear();
                foreach(string key in value.Keys)
                {
                    m_dictMappings.Add(key, value[key]);
                }
                this.UpdateList();
            }
        }

        #endregion

		public SPListNameMappingDialog()
		{
			InitializeComponent();
		}

		#region Methods
		/// <summary>
		/// The source name becomes the item text and the target the second subitem, the layout that
		/// GetItemByText and the OK handler read back.
		/// </summary>
		private void UpdateList()
		{
			w_lvMapList.Items.Clear();

            ListViewItem item;
            foreach (string source in this.Mappings.Keys)
            {
                item = new ListViewItem(source);
                item.SubItems.Add(this.Mappings[source]);
                w_lvMapList.Items.Add(item);
            }
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Web Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPListNameMappingDialog));
            this.w_lvMapList = new System.Windows.Forms.ListView();
            this.w_hdrSource = new System.Windows.Forms.ColumnHeader();
            this.w_hdrTarget = new System.Windows.Forms.ColumnHeader();
            this.w_ctxMappings = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.w_ctxBtnAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.w_ctxBtnEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.w_ctxBtnRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_tsMenuBar = new System.Windows.Forms.ToolStrip();
            this.w_tsBtnAdd = new System.Windows.Forms.ToolStripButton();
            this.w_tsBtnEdit = new System.Windows.Forms.ToolStripButton();
            this.w_tsBtnRemove = new System.Windows.Forms.ToolStripButton();
            this.w_ctxMappings.SuspendLayout();
            this.w_tsMenuBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_lvMapList
            // 
            this.w_lvMapList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lvMapList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.w_hdrSource,
            this.w_hdrTarget});
            this.w_lvMapList.ContextMenuStrip = this.w_ctxMappings;
            this.w_lvMapList.FullRowSelect = true;
            this.w_lvMapList.HideSelection = false;
            this.w_lvMapList.Location = new System.Drawing.Point(9, 30);
            this.w_lvMapList.Name = "w_lvMapList";
            this.w_lvMapList.Size = new System.Drawing.Size(325, 171);
            this.w_lvMapList.TabIndex = 3;
            this.w_lvMapList.UseCompatibleStateImageBehavior = false;
            this.w_lvMapList.View = System.Windows.Forms.View.Details;
            // 
            // w_hdrSource
            // 
            this.w_hdrSource.Text = "Source List Name";
            this.w_hdrSource.Width = 160;
            // 
            // w_hdrTarget
            // 
            this.w_hdrTarget.Text = "Target List Name";
            this.w_hdrTarget.Width = 160;
            // 
            // w_ctxMappings
            // 
            this.w_ctxMappings.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_ctxBtnAdd,
            this.w_ctxBtnEdit,
            this.w_ctxBtnRemove});
            this.w_ctxMappings.Name = "w_ctxMappings";
            this.w_ctxMappings.Size = new System.Drawing.Size(118, 70);
            this.w_ctxMappings.Opening += new System.ComponentModel.CancelEventHandler(this.w_ctxMappings_Opening);
            // 
            // w_ctxBtnAdd
            // 
            this.w_ctxBtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("w_ctxBtnAdd.Image")));
            this.w_ctxBtnAdd.Name = "w_ctxBtnAdd";
            this.w_ctxBtnAdd.Size = new System.Drawing.Size(117, 22);
            this.w_ctxBtnAdd.Text = "Add";
            this.w_ctxBtnAdd.Click += new System.EventHandler(this.On_Add_Clicked);
            // 
            // w_ctxBtnEdit
            // 
            this.w_ctxBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("w_ctxBtnEdit.Image")));
            this.w_ctxBtnEdit.Name = "w_ctxBtnEdit";
            this.w_ctxBtnEdit.Size = new System.Drawing.Size(117, 22);
            this.w_ctxBtnEdit.Text = "Edit";
            this.w_ctxBtnEdit.Click += new System.EventHandler(this.On_Edit_Clicked);
            // 
            // w_ctxBtnRemove
            // 
            this.w_ctxBtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("w_ctxBtnRemove.Image")));
            this.w_ctxBtnRemove.Name = "w_ctxBtnRemove";
            this.w_ctxBtnRemove.Size = new System.Drawing.Size(117, 22);
            this.w_ctxBtnRemove.Text = "Remove";
            this.w_ctxBtnRemove.Click += new System.EventHandler(this.On_Remove_Click);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(260, 214);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 13;
            this.w_btnCancel.Text = "&Cancel";
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(178, 214);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 12;
            this.w_btnOK.Text = "&OK";
            this.w_btnOK.Click += new System.EventHandler(this.On_btnOkay_Click);
            // 
            // w_tsMenuBar
            // 
            this.w_tsMenuBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.w_tsMenuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_tsBtnAdd,
            this.w_tsBtnEdit,
            this.w_tsBtnRemove});
            this.w_tsMenuBar.Location = new System.Drawing.Point(0, 0);
            this.w_tsMenuBar.Name = "w_tsMenuBar";
            this.w_tsMenuBar.Size = new System.Drawing.Size(342, 25);
            this.w_tsMenuBar.TabIndex = 14;
            this.w_tsMenuBar.Text = "toolStrip1";
            // 
            // w_tsBtnAdd
            // 
            this.w_tsBtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("w_tsBtnAdd.Image")));
            this.w_tsBtnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsBtnAdd.Name = "w_tsBtnAdd";
            this.w_tsBtnAdd.Size = new System.Drawing.Size(49, 22);
            this.w_tsBtnAdd.Text = "Add";
            this.w_tsBtnAdd.Click += new System.EventHandler(this.On_Add_Clicked);
            // 
            // w_tsBtnEdit
            // 
            this.w_tsBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("w_tsBtnEdit.Image")));
            this.w_tsBtnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsBtnEdit.Name = "w_tsBtnEdit";
            this.w_tsBtnEdit.Size = new System.Drawing.Size(47, 22);
            this.w_tsBtnEdit.Text = "Edit";
            this.w_tsBtnEdit.Click += new System.EventHandler(this.On_Edit_Clicked);
            // 
            // w_tsBtnRemove
            // 
            this.w_tsBtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("w_tsBtnRemove.Image")));
            this.w_tsBtnRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsBtnRemove.Name = "w_tsBtnRemove";
            this.w_tsBtnRemove.Size = new System.Drawing.Size(70, 22);
            this.w_tsBtnRemove.Text = "Remove";
            this.w_tsBtnRemove.Click += new System.EventHandler(this.On_Remove_Click);
            // 
            // SPListNameMappingDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(342, 243);
            this.Controls.Add(this.w_tsMenuBar);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_lvMapList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SPListNameMappingDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Map List Names";
            this.ResizeEnd += new System.EventHandler(this.SPListNameMappingDialog_ResizeEnd);
            this.w_ctxMappings.ResumeLayout(false);
            this.w_tsMenuBar.ResumeLayout(false);
            this.w_tsMenuBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region Events
        void On_Add_Clicked(object sender, EventArgs e)
        {
            string sSourceLabel = "Source list name";
            string sTargetLabel = "Target list name";
            string sDialogTitle = "Add list name mapping";

            Dictionary<string, object> dInput;
            string sSourceValue;
            string sTargetValue;

            // The entry dialog returns values keyed by the label strings; a null result adds
            // nothing.
            dInput = MLShortTextEntryDialog.ShowDialog(sDialogTitle, new string[] { sSourceLabel, sTargetLabel });
            if (dInput != null)
            {
                sSourceValue = dInput[sSourceLabel].ToString();
                sTargetValue = dInput[sTargetLabel].ToString();
                // Source names must be unique; GetItemByText compares item text exactly and
                // case-sensitively, so 'Docs' and 'docs' count as different names.
                if (GetItemByText(sSourceValue) == null)
                {
                    ListViewItem item = new ListViewItem(sSourceValue);
                    item.SubItems.Add(sTargetValue);
                    w_lvMapList.Items.Add(item);
                }
                else
                {
                    MessageBox.Show(dInput[sSourceLabel].ToString() + " has an existing mapping", MAP_LIST_NAME_DIALOG_TITLE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        void On_Edit_Clicked(object sender, EventArgs e)
        {
            if (w_lvMapList.SelectedItems.Count > 0)
            {
                List<string> lKeyList = new List<string>(w_lvMapList.SelectedItems.Count);
                List<string> lValList = new List<string>(w_lvMapList.SelectedItems.Count);

                foreach (ListViewItem lvItem in w_lvMapList.SelectedItems)
                {
                    lKeyList.Add(lvItem.SubItems[0].Text);
                    lValList.Add(lvItem.SubItems[1].Text);
                }

                // Each selected source name becomes a field label with its current target as the
                // initial value, so the returned keys are source names used to find each row
                // again.
                Dictionary<string, object> dInput = MLShortTextEntryDialog.ShowDialog("Edit list name mappings", lKeyList.ToArray(), lValList.ToArray());
                if (dInput != null)
                {
                    ListViewItem oItem;
                    foreach (string lKey in dInput.Keys)
                    {
                        oItem = GetItemByText(lKey);
                        if (oItem != null)
                        {
                            oItem.SubItems[1].Text = dInput[lKey].ToString();
                        }
                    }
                }
            }
        }

        private ListViewItem GetItemByText(string sText)
        {
            foreach (ListViewItem item in w_lvMapList.Items)
            {
                if (item.Text == sText)
                { return item; }
            }
            return null;
        }

        /// <summary>
        /// Removes rows from the list view only; the dictionary changes when OK is clicked.
        /// </summary>
        void On_Remove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in w_lvMapList.SelectedItems)
            {
                w_lvMapList.Items.Remove(item);
            }
        }

        /// <summary>
        /// Clears and refills the shared dictionary from the rows; the button's DialogResult of OK
        /// then closes the dialog.
        /// </summary>
        void On_btnOkay_Click(object sender, EventArgs e)
        {
            this.Mappings.Clear();
            foreach (ListViewItem item in w_lvMapList.Items)
            {
                this.Mappings.Add(item.SubItems[0].Text, item.SubItems[1].Text);
            }
        }

        /// <summary>
        /// The menu is rebuilt on each opening so that Edit and Remove appear only when at least
        /// one row is selected, while Add is always offered.
        /// </summary>
        private void w_ctxMappings_Opening(object sender, CancelEventArgs e)
        {
            w_ctxMappings.Items.Clear();
            w_ctxMappings.Items.Add(w_ctxBtnAdd);

            if (w_lvMapList.SelectedItems.Count > 0)
            {
                w_ctxMappings.Items.Add(w_ctxBtnEdit);
                w_ctxMappings.Items.Add(w_ctxBtnRemove);
            }
        }
        #endregion

        private void SPListNameMappingDialog_ResizeEnd(object sender, EventArgs e)
        {
            // Splits the list width, less 5 pixels, evenly between the two columns; a 325-pixel
            // list gives 320 / 2 = 160 per column, the designer's starting width.
            int iTotalWidth = w_lvMapList.Width - 5;
            int iIndividualWidth = iTotalWidth / 2;
            w_hdrSource.Width = iIndividualWidth;
            w_hdrTarget.Width = iIndividualWidth;
        }
    }		
}
