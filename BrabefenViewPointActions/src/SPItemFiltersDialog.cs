using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Form for selecting, adding, and editing list item filters 
    /// </summary>
    public class SPItemFiltersDialog : System.Windows.Forms.Form
    {
        #region UI Variables
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Lists the filters
        /// </summary>
        private ListBox w_lbFilters;
        /// <summary>
        /// A tool strip for holding the buttons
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
        /// Cancel button
        /// </summary>
        private Button w_bCancel;
        /// <summary>
        /// Okay button
        /// </summary>
        private Button w_bOkay;
        /// <summary>
        /// Checkbox for ignoring the case values in comparisons
        /// </summary>
        private CheckBox w_cbIgnoreCase;
        /// <summary>
        /// Radio button for excluding items column value filters
        /// </summary>
        private RadioButton w_rbExclude;
        /// <summary>
        /// Radio button for including items column value filters
        /// </summary>
        private RadioButton w_rbInclude;
        #endregion

        /// <summary>
        /// The source list
        /// </summary>
        private SPList m_sourceList;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPItemFiltersDialog));
            this.w_lbFilters = new System.Windows.Forms.ListBox();
            this.w_tsToolStrip = new System.Windows.Forms.ToolStrip();
            this.w_tsbAdd = new System.Windows.Forms.ToolStripButton();
            this.w_tsbEdit = new System.Windows.Forms.ToolStripButton();
            this.w_tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_cbIgnoreCase = new System.Windows.Forms.CheckBox();
            this.w_rbExclude = new System.Windows.Forms.RadioButton();
            this.w_rbInclude = new System.Windows.Forms.RadioButton();
            this.w_tsToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_lbFilters
            // 
            this.w_lbFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lbFilters.FormattingEnabled = true;
            this.w_lbFilters.Location = new System.Drawing.Point(12, 74);
            this.w_lbFilters.Name = "w_lbFilters";
            this.w_lbFilters.Size = new System.Drawing.Size(323, 186);
            this.w_lbFilters.TabIndex = 0;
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
            this.w_tsToolStrip.Size = new System.Drawing.Size(355, 25);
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
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(260, 266);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 2;
            this.w_bCancel.Text = "Cancel";
            this.w_bCancel.UseVisualStyleBackColor = true;
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.Location = new System.Drawing.Point(179, 266);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 3;
            this.w_bOkay.Text = "OK";
            this.w_bOkay.UseVisualStyleBackColor = true;
            this.w_bOkay.Click += new System.EventHandler(this.w_bOkay_Click);
            // 
            // w_cbIgnoreCase
            // 
            this.w_cbIgnoreCase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbIgnoreCase.AutoSize = true;
            this.w_cbIgnoreCase.Location = new System.Drawing.Point(12, 270);
            this.w_cbIgnoreCase.Name = "w_cbIgnoreCase";
            this.w_cbIgnoreCase.Size = new System.Drawing.Size(111, 17);
            this.w_cbIgnoreCase.TabIndex = 4;
            this.w_cbIgnoreCase.Text = "Ignore value case";
            this.w_cbIgnoreCase.UseVisualStyleBackColor = true;
            // 
            // w_rbExclude
            // 
            this.w_rbExclude.AutoSize = true;
            this.w_rbExclude.Location = new System.Drawing.Point(12, 28);
            this.w_rbExclude.Name = "w_rbExclude";
            this.w_rbExclude.Size = new System.Drawing.Size(312, 17);
            this.w_rbExclude.TabIndex = 5;
            this.w_rbExclude.TabStop = true;
            this.w_rbExclude.Text = "Do not copy items whose column values match the following:";
            this.w_rbExclude.UseVisualStyleBackColor = true;
            // 
            // w_rbInclude
            // 
            this.w_rbInclude.AutoSize = true;
            this.w_rbInclude.Location = new System.Drawing.Point(12, 51);
            this.w_rbInclude.Name = "w_rbInclude";
            this.w_rbInclude.Size = new System.Drawing.Size(301, 17);
            this.w_rbInclude.TabIndex = 6;
            this.w_rbInclude.TabStop = true;
            this.w_rbInclude.Text = "Only copy items whose column values match the following:";
            this.w_rbInclude.UseVisualStyleBackColor = true;
            // 
            // SPItemFiltersDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(355, 310);
            this.Controls.Add(this.w_rbInclude);
            this.Controls.Add(this.w_rbExclude);
            this.Controls.Add(this.w_cbIgnoreCase);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.Controls.Add(this.w_tsToolStrip);
            this.Controls.Add(this.w_lbFilters);
            this.MinimumSize = new System.Drawing.Size(363, 337);
            this.Name = "SPItemFiltersDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "List Item Filters";
            this.w_tsToolStrip.ResumeLayout(false);
            this.w_tsToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="SPItemFiltersDialog"/> class.
        /// </summary>
        public SPItemFiltersDialog()
        {
            // Without a source list, m_sourceList stays null, and null is what the edit dialogs
            // receive.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPItemFiltersDialog"/> class.
        /// </summary>
        /// <param name="sourceList">The source list.</param>
        public SPItemFiltersDialog(SPList sourceList)
        {
            InitializeComponent();
            m_sourceList = sourceList;
        }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>
        /// The filters.
        /// </value>
        public List<SPCopyListOptions.ItemFilter> Filters
        {
            get 
            {
                // Builds a new list on each read. Every list box item must be an ItemFilter, or
                // the cast throws.
                List<SPCopyListOptions.ItemFilter> filters = new List<SPCopyListOptions.ItemFilter>();
                foreach (object o in w_lbFilters.Items)
                {
                    filters.Add((SPCopyListOptions.ItemFilter)o);
                }
                return filters;
            }
            set 
            {
                // A null value clears the list box and adds nothing.
                w_lbFilters.Items.Clear();
                if (value != null)
                {
                    List<SPCopyListOptions.ItemFilter> filters = new List<SPCopyListOptions.ItemFilter>();
                    foreach (SPCopyListOptions.ItemFilter f in value)
                    {
                        // Copies value, condition and column into new instances, so the list box
                        // never holds the caller's filter objects.
                        SPCopyListOptions.ItemFilter filter = new SPCopyListOptions.ItemFilter();
                        filter.FilterValue = f.FilterValue;
                        filter.FilterCondition = f.FilterCondition;
                        filter.FilterColumn = f.FilterColumn;
                        filters.Add(filter);
                    }
                    w_lbFilters.Items.AddRange(filters.ToArray());
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [filter excludes].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [filter excludes]; otherwise, <c>false</c>.
        /// </value>
        public bool FilterExcludes
        {
            // Neither radio button is checked until this is set; until then the getter returns
            // false.
            get { return this.w_rbExclude.Checked; }
            set
            {
                // Setting both keeps exactly one option checked.
                w_rbExclude.Checked = value;
                w_rbInclude.Checked = !value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [filter ignores case].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [filter ignores case]; otherwise, <c>false</c>.
        /// </value>
        public bool FilterIgnoresCase
        {
            get { return this.w_cbIgnoreCase.Checked; }
            set
            {
                this.w_cbIgnoreCase.Checked = value;
            }
        }

        /// <summary>
        /// Handles the Click event of the w_bOkay control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void w_bOkay_Click(object sender, EventArgs e)
        {
            // The OK button has no DialogResult of its own, so the result is set here before
            // closing.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the w_tsbAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void w_tsbAdd_Click(object sender, EventArgs e)
        {
            SPCopyListOptions.ItemFilter filter = new SPCopyListOptions.ItemFilter();
            // The edit dialog starts from an empty filter. The item added is whatever its Filter
            // holds after OK.
            SPEditItemFilterDialog dialog = new SPEditItemFilterDialog(m_sourceList);
            dialog.Filter = filter;
            dialog.Text = "New Item Filter";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                w_lbFilters.Items.Add(dialog.Filter);
            }
        }

        /// <summary>
        /// Handles the Click event of the w_tsbEdit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void w_tsbEdit_Click(object sender, EventArgs e)
        {
            // With nothing selected, nothing happens and no message is shown.
            if(w_lbFilters.SelectedItem != null)
            {
                SPCopyListOptions.ItemFilter filter = (SPCopyListOptions.ItemFilter)w_lbFilters.SelectedItem;
                SPEditItemFilterDialog dialog = new SPEditItemFilterDialog(m_sourceList);
                dialog.Filter = filter;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Removing and inserting at the same index keeps the filter's position and
                    // makes the row show the edited filter's text.
                    int itemIndex = w_lbFilters.Items.IndexOf(filter);
                    w_lbFilters.Items.Remove(filter);
                    w_lbFilters.Items.Insert(itemIndex, dialog.Filter);
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the w_tsbDelete control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void w_tsbDelete_Click(object sender, EventArgs e)
        {
            // With nothing selected, nothing happens and no message is shown.
            if(w_lbFilters.SelectedItem != null)
            {
                w_lbFilters.Items.Remove(w_lbFilters.SelectedItem);
            }
        }
    }
}
