/*
 * Lets the user edit a table of site renames, each keyed by a source site URL name and holding a
 * target URL name and title. The Mappings setter copies the given entries into the private
 * dictionary and fills the list view; after that, Add, Edit and Remove change only the list rows.
 * The dictionary is rebuilt from the rows only when OK is clicked, so cancelling leaves it as it
 * was. Row text is the key, sub-item 1 the target URL name and sub-item 2 the title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    public partial class SPSiteNameMappingDialog : Form
    {
        private Dictionary<string, SPCopySiteOperation.SiteRenameValues> m_dictMappings = new Dictionary<string, SPCopySiteOperation.SiteRenameValues>();

        /// <summary>
        /// The getter hands out the internal dictionary itself, so the caller reads the OK results
        /// from the same object.
        /// </summary>
        public Dictionary<string, SPCopySiteOperation.SiteRenameValues> Mappings
        {
            get
            {
                return this.m_dictMappings;
            }
            // Copies entry by entry instead of keeping the caller's dictionary, so later edits to
            // this dialog's dictionary don't reach the caller's instance.
            set
            {
                this.m_dictMappings.Clear();
                foreach (string key in value.Keys)
                {
                    this.m_dictMappings.Add(key, value[key]);
                }
                this.UpdateList();
            }
        }

        public SPSiteNameMappingDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Rebuilds every row from the dictionary, in its key enumeration order.
        /// </summary>
        private void UpdateList()
        {
            this.w_lvMapList.Items.Clear();
            foreach (string sSiteName in this.Mappings.Keys)
            {
                ListViewItem listViewItem = new ListViewItem(sSiteName);
                listViewItem.SubItems.Add(this.Mappings[sSiteName].NewSiteUrlName);
                listViewItem.SubItems.Add(this.Mappings[sSiteName].NewSiteTitle);
                this.w_lvMapList.Items.Add(listViewItem);
            }
        }

        #region Event Handlers
        private void On_Add_Clicked(object sender, EventArgs e)
        {
            String siteUrlNameParam = "Source site URL name";
            String newSiteUrlNameParam = "Target site URL name";
            String newSiteTitleParam = "Target site title";

            // A null result means the entry dialog gave nothing back, and then nothing is added.
            Dictionary<string, object> result = MLShortTextEntryDialog.ShowDialog("Add site name mapping", new string[]{ siteUrlNameParam, newSiteUrlNameParam, newSiteTitleParam });
            if (result != null)
            {
                String siteUrlName = result[siteUrlNameParam].ToString();
                String newSiteUrlName = result[newSiteUrlNameParam].ToString();
                String newSiteTitle = result[newSiteTitleParam].ToString();

                // Rejects a source name already present, keeping row texts unique so the
                // dictionary adds in On_btnOkay_Click cannot clash.
                if (this.GetItemByText(siteUrlName) == null)
                {
                    ListViewItem item = new ListViewItem(siteUrlName);
                    item.SubItems.Add(newSiteUrlName);
                    item.SubItems.Add(newSiteTitle);
                    this.w_lvMapList.Items.Add(item);
                }
                else
                {
                    MessageBox.Show(result[siteUrlNameParam].ToString() + " has an existing mapping", "Cannot add mapping", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        private void On_Edit_Clicked(object sender, EventArgs e)
        {
            if (this.w_lvMapList.SelectedItems.Count > 0)
            {
                String siteUrlNameParam = "Source site URL name";
                String newSiteUrlNameParam = "Target site URL name";
                String newSiteTitleParam = "Target site title";

                ListViewItem li = this.w_lvMapList.SelectedItems[0];
                // Pre-fills the entry dialog with the row's three current values.
                String[] defaults = { li.SubItems[0].Text, li.SubItems[1].Text, li.SubItems[2].Text };

                Dictionary<string, object> result = MLShortTextEntryDialog.ShowDialog("Edit site name mapping", new string[] { siteUrlNameParam, newSiteUrlNameParam, newSiteTitleParam }, defaults);
                if (result != null)
                {
                    String siteUrlName = result[siteUrlNameParam].ToString();
                    String newSiteUrlName = result[newSiteUrlNameParam].ToString();
                    String newSiteTitle = result[newSiteTitleParam].ToString();
                    ListViewItem existing = this.GetItemByText(siteUrlName);
                    // A match on the edited row itself is allowed, so a row keeps its own source
                    // name while its target values change.
                    if (existing == null || existing == li)
                    {
                        li.SubItems[0].Text = siteUrlName;
                        li.SubItems[1].Text = newSiteUrlName;
                        li.SubItems[2].Text = newSiteTitle;
                    }
                    else
                    {
                        MessageBox.Show(result[siteUrlNameParam].ToString() + " has an existing mapping", "Cannot change mapping", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan with case-sensitive string equality, returning the first matching row or
        /// null.
        /// </summary>
        private ListViewItem GetItemByText(string sText)
        {
            foreach (ListViewItem oItem in this.w_lvMapList.Items)
            {
                if (oItem.Text == sText)
                {
                    return oItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes rows from the list only; the dictionary changes when OK is clicked.
        /// </summary>
        private void On_Remove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem oItem in this.w_lvMapList.SelectedItems)
            {
                this.w_lvMapList.Items.Remove(oItem);
            }
        }

        /// <summary>
        /// Runs before the form closes with DialogResult.OK, so the caller reads a dictionary that
        /// matches the list exactly.
        /// </summary>
        private void On_btnOkay_Click(object sender, EventArgs e)
        {
            this.Mappings.Clear();

            foreach (ListViewItem item in this.w_lvMapList.Items)
            {
                SPCopySiteOperation.SiteRenameValues mapping = new SPCopySiteOperation.SiteRenameValues();
                mapping.NewSiteUrlName = item.SubItems[1].Text;
                mapping.NewSiteTitle = item.SubItems[2].Text;
                this.Mappings.Add(item.SubItems[0].Text, mapping);
            }
        }

        private void w_ctxMappings_Opening(object sender, CancelEventArgs e)
        {
            // Rebuilds the menu on each opening so Edit and Remove appear only while a row is
            // selected.
            this.w_ctxMappings.Items.Clear();
            this.w_ctxMappings.Items.Add(w_ctxBtnAdd);
            if (this.w_lvMapList.SelectedItems.Count > 0)
            {
                this.w_ctxMappings.Items.Add(w_ctxBtnEdit);
                this.w_ctxMappings.Items.Add(w_ctxBtnRemove);
            }
        }

        private void SPSiteNameMappingDialog_ResizeEnd(object sender, EventArgs e)
        {
            // Splits the list width, minus 5, evenly over the three columns with integer division.
            // At the designer width of 485, (485 - 5) / 3 gives 160 per column, the designer's
            // default.
            int iListWidth = this.w_lvMapList.Width - 5;
            int columnWidth = iListWidth / 3;
            this.w_hdrSource.Width = columnWidth;
            this.w_hdrTarget.Width = columnWidth;
            this.w_hdrTitle.Width = columnWidth;
        }
        #endregion
    }
}
