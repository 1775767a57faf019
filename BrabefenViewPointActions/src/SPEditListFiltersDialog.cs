/*
 * A Windows Forms dialog for editing a set of copy filters, either for sites or for lists, with an
 * include/exclude choice and an ignore-case option. The constructors copy the incoming filters
 * into the list box, so edits change the copies and not the caller's objects. The Add, Edit and
 * Remove toolbar buttons open the single-filter editor or change the list box items directly.
 * After the dialog closes with OK, callers read ListFilters, FilterExcludes and IgnoreCase.
 */
namespace Brabefen.ViewPoint.Actions
{
    using SP;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class SPEditListFiltersDialog : Form
    {
        private IContainer components;
        /// <summary>
        /// Set only in the constructors; it chooses between SiteFilter and ListFilter in Add and
        /// Edit and picks the label text in UpdateLabels.
        /// </summary>
        private bool m_bFilterSites;
        private Button w_bCancel;
        private Button w_bOk;
        private CheckBox w_cbIgnoreCase;
        private ListBox w_lbFilterList;
        private RadioButton w_rbExclude;
        private RadioButton w_rbInclude;
        private ToolStrip w_tsToolStrip;
        private ToolStripButton w_tsbAdd;
        private ToolStripButton w_tsbEdit;
        private ToolStripButton w_tsbRemove;

        /// <summary>
        /// In site mode, only the SiteFilter items in filters are kept and the rest are dropped. In
        /// list mode, every filter is copied as a plain ListFilter, so a SiteFilter loses its
        /// subtype. Each copy carries only FilterType and FilterObject.
        /// </summary>
        public SPEditListFiltersDialog(List<SPCopySiteOperation.ListFilter> filters, bool bFilterSites)
        {
            this.InitializeComponent();
            this.m_bFilterSites = bFilterSites;
            foreach (SPCopySiteOperation.ListFilter filter in filters)
            {
                if (bFilterSites)
                {
                    if (filter is SPCopySiteOperation.SiteFilter)
                    {
                        SPCopySiteOperation.SiteFilter filter2 = new SPCopySiteOperation.SiteFilter {
                            FilterType = filter.FilterType,
                            FilterObject = filter.FilterObject
                        };
                        this.w_lbFilterList.Items.Add(filter2);
                    }
                }
                else
                {
                    SPCopySiteOperation.ListFilter filter3 = new SPCopySiteOperation.ListFilter {
                        FilterType = filter.FilterType,
                        FilterObject = filter.FilterObject
                    };
                    this.w_lbFilterList.Items.Add(filter3);
                }
            }
            // Must run after m_bFilterSites is assigned, because it reads that field to pick the
            // texts.
            this.UpdateLabels();
        }

        /// <summary>
        /// Always list mode, and UpdateLabels is not called here, so the texts stay as set in
        /// InitializeComponent, which are the list-mode wording.
        /// </summary>
        public SPEditListFiltersDialog(List<SPCopySiteOperation.ListFilter> filters)
        {
            this.InitializeComponent();
            this.m_bFilterSites = false;
            foreach (SPCopySiteOperation.ListFilter filter in filters)
            {
                SPCopySiteOperation.ListFilter item = new SPCopySiteOperation.ListFilter {
                    FilterType = filter.FilterType,
                    FilterObject = filter.FilterObject
                };
                this.w_lbFilterList.Items.Add(item);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SPEditListFiltersDialog));
            this.w_tsToolStrip = new ToolStrip();
            this.w_tsbAdd = new ToolStripButton();
            this.w_tsbEdit = new ToolStripButton();
            this.w_tsbRemove = new ToolStripButton();
            this.w_bCancel = new Button();
            this.w_lbFilterList = new ListBox();
            this.w_bOk = new Button();
            this.w_cbIgnoreCase = new CheckBox();
            this.w_rbInclude = new RadioButton();
            this.w_rbExclude = new RadioButton();
            this.w_tsToolStrip.SuspendLayout();
            base.SuspendLayout();
            this.w_tsToolStrip.Items.AddRange(new ToolStripItem[] { this.w_tsbAdd, this.w_tsbEdit, this.w_tsbRemove });
            this.w_tsToolStrip.Location = new Point(0, 0);
            this.w_tsToolStrip.Name = "w_tsToolStrip";
            this.w_tsToolStrip.Size = new Size(355, 25);
            this.w_tsToolStrip.TabIndex = 0;
            this.w_tsToolStrip.Text = "toolStrip1";
            this.w_tsbAdd.Image = (Image) resources.GetObject("w_tsbAdd.Image");
            this.w_tsbAdd.ImageTransparentColor = Color.Magenta;
            this.w_tsbAdd.Name = "w_tsbAdd";
            this.w_tsbAdd.Size = new Size(46, 22);
            this.w_tsbAdd.Text = "Add";
            this.w_tsbAdd.Click += new EventHandler(this.w_tsbAdd_Click);
            this.w_tsbEdit.Image = (Image) resources.GetObject("w_tsbEdit.Image");
            this.w_tsbEdit.ImageTransparentColor = Color.Magenta;
            this.w_tsbEdit.Name = "w_tsbEdit";
            this.w_tsbEdit.Size = new Size(45, 22);
            this.w_tsbEdit.Text = "Edit";
            this.w_tsbEdit.Click += new EventHandler(this.w_tsbEdit_Click);
            this.w_tsbRemove.Image = (Image) resources.GetObject("w_tsbRemove.Image");
            this.w_tsbRemove.ImageTransparentColor = Color.Magenta;
            this.w_tsbRemove.Name = "w_tsbRemove";
            this.w_tsbRemove.Size = new Size(66, 22);
            this.w_tsbRemove.Text = "Remove";
            this.w_tsbRemove.Click += new EventHandler(this.w_tsbRemove_Click);
            this.w_bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.w_bCancel.DialogResult = DialogResult.Cancel;
            this.w_bCancel.Location = new Point(260, 266);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new Size(75, 23);
            this.w_bCancel.TabIndex = 2;
            this.w_bCancel.Text = "Cancel";
            this.w_bCancel.UseVisualStyleBackColor = true;
            this.w_bCancel.Click += new EventHandler(this.w_bClose_Click);
            this.w_lbFilterList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.w_lbFilterList.FormattingEnabled = true;
            this.w_lbFilterList.Location = new Point(12, 74);
            this.w_lbFilterList.Name = "w_lbFilterList";
            this.w_lbFilterList.SelectionMode = SelectionMode.MultiExtended;
            this.w_lbFilterList.Size = new Size(323, 186);
            this.w_lbFilterList.TabIndex = 3;
            this.w_bOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.w_bOk.Location = new Point(179, 266);
            this.w_bOk.Name = "w_bOk";
            this.w_bOk.Size = new Size(75, 23);
            this.w_bOk.TabIndex = 5;
            this.w_bOk.Text = "OK";
            this.w_bOk.UseVisualStyleBackColor = true;
            this.w_bOk.Click += new EventHandler(this.w_bOk_Click);
            this.w_cbIgnoreCase.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.w_cbIgnoreCase.AutoSize = true;
            this.w_cbIgnoreCase.Location = new Point(12, 270);
            this.w_cbIgnoreCase.Name = "w_cbIgnoreCase";
            this.w_cbIgnoreCase.Size = new Size(83, 17);
            this.w_cbIgnoreCase.TabIndex = 6;
            this.w_cbIgnoreCase.Text = "Ignore Case";
            this.w_cbIgnoreCase.UseVisualStyleBackColor = true;
            this.w_rbInclude.AutoSize = true;
            this.w_rbInclude.Location = new Point(12, 51);
            this.w_rbInclude.Name = "w_rbInclude";
            this.w_rbInclude.Size = new Size(210, 17);
            this.w_rbInclude.TabIndex = 8;
            this.w_rbInclude.TabStop = true;
            this.w_rbInclude.Text = "Only copy lists that match the following:";
            this.w_rbInclude.UseVisualStyleBackColor = true;
            this.w_rbExclude.AutoSize = true;
            this.w_rbExclude.Location = new Point(12, 28);
            this.w_rbExclude.Name = "w_rbExclude";
            this.w_rbExclude.Size = new Size(221, 17);
            this.w_rbExclude.TabIndex = 7;
            this.w_rbExclude.TabStop = true;
            this.w_rbExclude.Text = "Do not copy lists that match the following:";
            this.w_rbExclude.UseVisualStyleBackColor = true;
            base.AcceptButton = this.w_bOk;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.w_bCancel;
            base.ClientSize = new Size(355, 310);
            base.Controls.Add(this.w_rbInclude);
            base.Controls.Add(this.w_rbExclude);
            base.Controls.Add(this.w_cbIgnoreCase);
            base.Controls.Add(this.w_bOk);
            base.Controls.Add(this.w_lbFilterList);
            base.Controls.Add(this.w_bCancel);
            base.Controls.Add(this.w_tsToolStrip);
            this.MinimumSize = new Size(300, 308);
            base.Name = "SPEditListFiltersDialog";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit List Filters";
            this.w_tsToolStrip.ResumeLayout(false);
            this.w_tsToolStrip.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void w_bClose_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        /// <summary>
        /// w_bOk has no DialogResult set in InitializeComponent, so this handler is what makes
        /// ShowDialog return OK.
        /// </summary>
        private void w_bOk_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        private void w_tsbAdd_Click(object sender, EventArgs e)
        {
            SPCopySiteOperation.ListFilter filter;
            SPEditListFilterDialog dialog;
            if (this.m_bFilterSites)
            {
                // The new SiteFilter is passed to the site editor, which needs that type; the cast
                // is valid because filter was just created as a SiteFilter.
                filter = new SPCopySiteOperation.SiteFilter();
                dialog = new SPEditSiteFilterDialog((SPCopySiteOperation.SiteFilter) filter);
            }
            else
            {
                filter = new SPCopySiteOperation.ListFilter();
                dialog = new SPEditListFilterDialog(filter);
            }
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Only the first entry of NewFilters is added, replacing the empty filter that was
                // passed in.
                filter = dialog.NewFilters[0];
                this.w_lbFilterList.Items.Add(filter);
            }
        }

        private void w_tsbEdit_Click(object sender, EventArgs e)
        {
            // All selected filters go to one editor at once; with no selection, nothing happens.
            if (this.w_lbFilterList.SelectedItems.Count > 0)
            {
                SPCopySiteOperation.ListFilter[] filters = new SPCopySiteOperation.ListFilter[this.w_lbFilterList.SelectedItems.Count];
                for (int i = 0; i < this.w_lbFilterList.SelectedItems.Count; i++)
                {
                    filters[i] = (SPCopySiteOperation.ListFilter) this.w_lbFilterList.SelectedItems[i];
                }
                SPEditListFilterDialog dialog = this.m_bFilterSites ? ((SPEditListFilterDialog) new SPEditSiteFilterDialog(filters)) : ((SPEditListFilterDialog) new SPEditListFilterDialog(filters));
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SPCopySiteOperation.ListFilter[] newFilters = dialog.NewFilters;
                    // NewFilters is read by index, assuming it lines up with filters.
                    for (int j = 0; j < filters.Length; j++)
                    {
                        // The values are copied into the existing objects rather than replacing
                        // them, so the items in the list box keep the same references.
                        filters[j].FilterObject = newFilters[j].FilterObject;
                        filters[j].FilterType = newFilters[j].FilterType;
                        // The item is removed and reinserted at the same index so the list box
                        // redraws its text; the list box does not notice property changes on its
                        // own.
                        int index = this.w_lbFilterList.Items.IndexOf(filters[j]);
                        this.w_lbFilterList.Items.Remove(filters[j]);
                        this.w_lbFilterList.Items.Insert(index, filters[j]);
                    }
                }
            }
        }

        private void w_tsbRemove_Click(object sender, EventArgs e)
        {
            // The selection is first copied to a separate list, because removing items changes
            // SelectedItems while it is being read.
            List<object> list = new List<object>();
            for (int i = 0; i < this.w_lbFilterList.SelectedItems.Count; i++)
            {
                list.Add(this.w_lbFilterList.SelectedItems[i]);
            }
            foreach (object filter in list)
            {
                this.w_lbFilterList.Items.Remove(filter);
            }
        }

        /// <summary>
        /// Setting this also sets the include radio button to the opposite value, so exactly one of
        /// the pair is checked. If neither was ever set, reading it returns false.
        /// </summary>
        public bool FilterExcludes
        {
            get
            {
                return this.w_rbExclude.Checked;
            }
            set
            {
                this.w_rbExclude.Checked = value;
                this.w_rbInclude.Checked = !value;
            }
        }

        /// <summary>
        /// Each call builds a new list, but it holds the list box's own filter objects, which are
        /// the copies made in the constructor.
        /// </summary>
        public List<SPCopySiteOperation.ListFilter> ListFilters
        {
            get
            {
                List<SPCopySiteOperation.ListFilter> list = new List<SPCopySiteOperation.ListFilter>();
                foreach (object filter in this.w_lbFilterList.Items)
                {
                    list.Add((SPCopySiteOperation.ListFilter) filter);
                }
                return list;
            }
        }

        public bool IgnoreCase
        {
            get
            {
                return this.w_cbIgnoreCase.Checked;
            }
            set
            {
                this.w_cbIgnoreCase.Checked = value;
            }
        }

        /// <summary>
        /// Reads and writes the same radio pair as FilterExcludes, so the two properties always
        /// agree.
        /// </summary>
        public bool SFilterExcludes
        {
            get
            {
                return this.w_rbExclude.Checked;
            }
            set
            {
                this.w_rbExclude.Checked = value;
                this.w_rbInclude.Checked = !value;
            }
        }

        /// <summary>
        /// Switches the window title and both radio texts between site wording and list wording.
        /// </summary>
        private void UpdateLabels()
        {
            if (this.m_bFilterSites)
            {
                this.Text = "Edit Site Filters";
                this.w_rbExclude.Text = "Do not copy any sites that match the following:";
                this.w_rbInclude.Text = "Only copy sites that match the following:";
            }
            else
            {
                this.Text = "Edit List Filters";
                this.w_rbExclude.Text = "Do not copy lists that match the following:";
                this.w_rbInclude.Text = "Only copy lists that match the following:";
            }
        }
    }
}
