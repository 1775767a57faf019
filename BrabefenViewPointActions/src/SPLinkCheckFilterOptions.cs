/*
 * A dialog that edits three lists of link-check filter strings, each shaped
 * "Operator;Condition;Value", and shows them as rows in a three-column list view. The list setters
 * take the caller's lists and append a row for every entry, while the Add, Edit and Delete
 * handlers open SPLinkCheckEditFilterOptions and then keep the lists in step with the rows.
 * Syncing goes through CommandAddItemToList and CommandRemoveItemFromList, which join a row's
 * cells with ';' and pick the target list by which condition text the joined string contains. The
 * setters need the list view, so they only work after the constructor has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// The dialog for adding or editing a Link check filter
    /// </summary>
    public class SPLinkCheckFilterOptions : System.Windows.Forms.Form
    {
        #region UI
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The Tool Strip
        /// </summary>
        private ToolStrip w_tsToolStrip;
        /// <summary>
        /// The add button
        /// </summary>
        private ToolStripButton w_tsbAdd;
        /// <summary>
        /// The edit button
        /// </summary>
        private ToolStripButton w_tsbEdit;
        /// <summary>
        /// The delete button
        /// </summary>
        private ToolStripButton w_tsbDelete;
        /// <summary>
        /// The filters chosen
        /// </summary>
        private ListView w_listViewFilters;
        /// <summary>
        /// The Okay button
        /// </summary>
        private Button w_buttonOK;
        /// <summary>
        /// The Cancel button
        /// </summary>
        private Button w_buttonCancel;
        /// <summary>
        /// The operator condition column
        /// </summary>
        private ColumnHeader columnHeader1;
        /// <summary>
        /// The condition condition column
        /// </summary>
        private ColumnHeader columnHeader2;
        /// <summary>
        /// The value condition column
        /// </summary>
        private ColumnHeader columnHeader3;
        #endregion

        /// <summary>
        /// Lists of chosen filters
        /// </summary>
        private List<string> m_llStartsWith = new List<string>();
        /// <summary>
        /// Entries whose joined text contains "Ends with", in the same "Operator;Condition;Value"
        /// form as the other two lists.
        /// </summary>
        private List<string> m_llEndsWith = new List<string>();
        /// <summary>
        /// Entries whose joined text contains "Contains" but neither "Starts with" nor "Ends with".
        /// </summary>
        private List<string> m_llContains = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SPLinkCheckFilterOptions"/> class.
        /// </summary>
        public SPLinkCheckFilterOptions()
        {
            // Creates w_listViewFilters, which the three condition setters write rows into.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the 'Starts with' filters.
        /// </summary>
        /// <value>
        /// The 'Starts with' filters.
        /// </value>
        public List<string> StartsWithConditions
        {
            get { return m_llStartsWith; }
            set
            {
                // The caller's list becomes the backing list itself, so later Add, Edit and Delete
                // change it in place and the caller sees those changes.
                m_llStartsWith = value;

                // A null or empty list adds no rows.
                if (m_llStartsWith != null && m_llStartsWith.Count > 0)
                {
                    foreach (string condition in m_llStartsWith)
                    {
                        // Only entries with a ';' are shown: "A;Starts with;x" splits into three
                        // cells in column order. Entries without one stay in the list but get no
                        // row. Rows are appended, not replaced.
                        if (condition.Contains(";"))
                            w_listViewFilters.Items.Add(new ListViewItem(condition.Split(';')));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Ends with' filters.
        /// </summary>
        /// <value>
        /// The 'Ends with' filters.
        /// </value>
        public List<string> EndsWithConditions
        {
            get { return m_llEndsWith; }
            set
            {
                // Same as StartsWithConditions: the given list is kept by reference and its
                // entries become rows.
                m_llEndsWith = value;

                if (m_llEndsWith != null && m_llEndsWith.Count > 0)
                {
                    foreach (string condition in m_llEndsWith)
                    {
                        if (condition.Contains(";"))
                            w_listViewFilters.Items.Add(new ListViewItem(condition.Split(';')));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the 'Contains' filters.
        /// </summary>
        /// <value>
        /// The 'Contains' filters.
        /// </value>
        public List<string> ContainsConditions
        {
            get { return m_llContains; }
            set
            {
                // Same as StartsWithConditions: the given list is kept by reference and its
                // entries become rows.
                m_llContains = value;

                if (m_llContains != null && m_llContains.Count > 0)
                {
                    foreach (string condition in m_llContains)
                    {
                        if (condition.Contains(";"))
                            w_listViewFilters.Items.Add(new ListViewItem(condition.Split(';')));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the w_tsbAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void w_tsbAdd_Click(object sender, EventArgs e)
        {
            try
            {
                SPLinkCheckEditFilterOptions form = new SPLinkCheckEditFilterOptions();
                var result = form.ShowDialog();

                // Cancelling leaves both the rows and the lists untouched.
                if (result != System.Windows.Forms.DialogResult.OK)
                    return;

                // Cell order must match the Operator, Condition and Value columns, because
                // CommandAddItemToList joins cells in this order.
                string[] filterOption = { form.Operator, form.Condition, form.Value };
                var item = new ListViewItem(filterOption);
                w_listViewFilters.Items.Add(item);
                // The row is shown first, then its joined text is routed into one of the three
                // lists.
                CommandAddItemToList(item);
            }
            catch (Exception ex)
            {
                // Any failure is reported in a message box and this dialog stays open.
                MessageBox.Show("Error in filter options: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Click event of the w_tsbEdit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void w_tsbEdit_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so index 0 is the only possible selection.
            if (w_listViewFilters.SelectedIndices == null || w_listViewFilters.SelectedIndices.Count == 0)
            {
                MessageBox.Show("Please select an item", "Invalid Selection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                var oldIndex = w_listViewFilters.SelectedIndices[0];
                var oldItem = w_listViewFilters.SelectedItems[0];

                SPLinkCheckEditFilterOptions form = new SPLinkCheckEditFilterOptions();

                // Cells are copied into the editor by position; a row with fewer than three cells
                // leaves the rest at the editor's own defaults.
                for (int iter = 0; iter < oldItem.SubItems.Count; iter++)
                {
                    switch (iter)
                    {
                        case 0: form.Operator = oldItem.SubItems[iter].Text; break;
                        case 1: form.Condition = oldItem.SubItems[iter].Text; break;
                        case 2: form.Value = oldItem.SubItems[iter].Text; break;
                    }
                }

                var result = form.ShowDialog();

                if (result != System.Windows.Forms.DialogResult.OK)
                    return;

                string[] filterOption = { form.Operator, form.Condition, form.Value };
                // Replacing the row at the same index keeps its place in the list.
                w_listViewFilters.Items[oldIndex] = new ListViewItem(filterOption);
                // oldItem still holds the old cells, so its old text is removed before the edited
                // text is added; an edit that changes the condition moves the entry to a different
                // list.
                CommandRemoveItemFromList(oldItem);
                CommandAddItemToList(w_listViewFilters.Items[oldIndex]);
                oldItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in filter options: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles the Click event of the w_tsbDelete control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void w_tsbDelete_Click(object sender, EventArgs e)
        {
            if (w_listViewFilters.SelectedIndices == null || w_listViewFilters.SelectedIndices.Count == 0)
            {
                MessageBox.Show("Please select an item", "Invalid Selection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // The string must be removed before the row, because after RemoveAt the row is no
                // longer selected.
                CommandRemoveItemFromList(w_listViewFilters.SelectedItems[0]);
                w_listViewFilters.Items.RemoveAt(w_listViewFilters.SelectedIndices[0]);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in filter options: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds the item to list.
        /// </summary>
        /// <param name="item">The item.</param>
        private void CommandAddItemToList(ListViewItem item)
        {
            // Rebuilds the stored key from the row so it matches the strings the setters turned
            // into rows.
            var strItem = String.Empty;

            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                strItem += subItem.Text + ";";

            // Cells "A", "Ends with", "x" give "A;Ends with;x;", and trimming leaves "A;Ends
            // with;x".
            strItem = strItem.TrimEnd(';');

            // Checks run in order and the first match wins, so text holding both "Starts with" and
            // "Contains" goes to StartsWithConditions. An existing string is not added twice, so
            // identical rows share one entry.
            if (strItem.Contains("Starts with") && !StartsWithConditions.Contains(strItem))
                StartsWithConditions.Add(strItem);
            else if (strItem.Contains("Ends with") && !EndsWithConditions.Contains(strItem))
                EndsWithConditions.Add(strItem);
            else if (strItem.Contains("Contains") && !ContainsConditions.Contains(strItem))
                ContainsConditions.Add(strItem);
        }

        /// <summary>
        /// Removes the item to list.
        /// </summary>
        /// <param name="item">The item.</param>
        private void CommandRemoveItemFromList(ListViewItem item)
        {
            var strItem = String.Empty;

            foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                strItem += subItem.Text + ";";

            // Same joining as CommandAddItemToList, so a row yields the exact string that was
            // stored for it.
            strItem = strItem.TrimEnd(';');

            // Same routing order as CommandAddItemToList, so the string is looked for in the list
            // it was added to; List.Remove drops only the first match.
            if (strItem.Contains("Starts with") && StartsWithConditions.Contains(strItem))
                StartsWithConditions.Remove(strItem);
            else if (strItem.Contains("Ends with") && EndsWithConditions.Contains(strItem))
                EndsWithConditions.Remove(strItem);
            else if (strItem.Contains("Contains") && ContainsConditions.Contains(strItem))
                ContainsConditions.Remove(strItem);
        }

        #region UI Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPLinkCheckFilterOptions));
            this.w_tsToolStrip = new System.Windows.Forms.ToolStrip();
            this.w_tsbAdd = new System.Windows.Forms.ToolStripButton();
            this.w_tsbEdit = new System.Windows.Forms.ToolStripButton();
            this.w_tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.w_listViewFilters = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.w_buttonOK = new System.Windows.Forms.Button();
            this.w_buttonCancel = new System.Windows.Forms.Button();
            this.w_tsToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_tsToolStrip
            // 
            this.w_tsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_tsbAdd,
            this.w_tsbEdit,
            this.w_tsbDelete});
            this.w_tsToolStrip.Location = new System.Drawing.Point(0, 0);
            this.w_tsToolStrip.Name = "w_tsToolStrip";
            this.w_tsToolStrip.ShowItemToolTips = false;
            this.w_tsToolStrip.Size = new System.Drawing.Size(376, 25);
            this.w_tsToolStrip.TabIndex = 1;
            // 
            // w_tsbAdd
            // 
            this.w_tsbAdd.Image = ((System.Drawing.Image)(resources.GetObject("w_tsbAdd.Image")));
            this.w_tsbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsbAdd.Name = "w_tsbAdd";
            this.w_tsbAdd.Size = new System.Drawing.Size(49, 22);
            this.w_tsbAdd.Text = "Add";
            this.w_tsbAdd.Click += new System.EventHandler(this.w_tsbAdd_Click);
            // 
            // w_tsbEdit
            // 
            this.w_tsbEdit.Image = ((System.Drawing.Image)(resources.GetObject("w_tsbEdit.Image")));
            this.w_tsbEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsbEdit.Name = "w_tsbEdit";
            this.w_tsbEdit.Size = new System.Drawing.Size(47, 22);
            this.w_tsbEdit.Text = "Edit";
            this.w_tsbEdit.ToolTipText = "Edit";
            this.w_tsbEdit.Click += new System.EventHandler(this.w_tsbEdit_Click);
            // 
            // w_tsbDelete
            // 
            this.w_tsbDelete.Image = ((System.Drawing.Image)(resources.GetObject("w_tsbDelete.Image")));
            this.w_tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsbDelete.Name = "w_tsbDelete";
            this.w_tsbDelete.Size = new System.Drawing.Size(60, 22);
            this.w_tsbDelete.Text = "Delete";
            this.w_tsbDelete.Click += new System.EventHandler(this.w_tsbDelete_Click);
            // 
            // w_listViewFilters
            // 
            this.w_listViewFilters.AllowColumnReorder = true;
            this.w_listViewFilters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.w_listViewFilters.FullRowSelect = true;
            this.w_listViewFilters.HideSelection = false;
            this.w_listViewFilters.Location = new System.Drawing.Point(12, 28);
            this.w_listViewFilters.MultiSelect = false;
            this.w_listViewFilters.Name = "w_listViewFilters";
            this.w_listViewFilters.Size = new System.Drawing.Size(352, 249);
            this.w_listViewFilters.TabIndex = 2;
            this.w_listViewFilters.UseCompatibleStateImageBehavior = false;
            this.w_listViewFilters.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Operator";
            this.columnHeader1.Width = 65;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Condition";
            this.columnHeader2.Width = 80;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Value";
            this.columnHeader3.Width = 200;
            // 
            // w_buttonOK
            // 
            this.w_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_buttonOK.Location = new System.Drawing.Point(208, 283);
            this.w_buttonOK.Name = "w_buttonOK";
            this.w_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.w_buttonOK.TabIndex = 3;
            this.w_buttonOK.Text = "OK";
            this.w_buttonOK.UseVisualStyleBackColor = true;
            // 
            // w_buttonCancel
            // 
            this.w_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_buttonCancel.Location = new System.Drawing.Point(289, 283);
            this.w_buttonCancel.Name = "w_buttonCancel";
            this.w_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.w_buttonCancel.TabIndex = 4;
            this.w_buttonCancel.Text = "Cancel";
            this.w_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SPLinkCheckFilterOptions
            // 
            this.AcceptButton = this.w_buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_buttonCancel;
            this.ClientSize = new System.Drawing.Size(376, 318);
            this.ControlBox = false;
            this.Controls.Add(this.w_buttonCancel);
            this.Controls.Add(this.w_buttonOK);
            this.Controls.Add(this.w_listViewFilters);
            this.Controls.Add(this.w_tsToolStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(300, 308);
            this.Name = "SPLinkCheckFilterOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Link Check Filters";
            this.w_tsToolStrip.ResumeLayout(false);
            this.w_tsToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
