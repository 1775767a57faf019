/*
 * Site-level version of the list filter dialog: it fills condition combo boxes with site title and
 * URL-name match options and builds SiteFilter objects from the rows. NewFilters reads the
 * inherited parallel lists m_comboBoxes and m_dataEntryControls back by index. The constructors
 * start from a default SiteFilter, one existing filter, or an array of filters.
 */
using System;
using System.Windows.Forms;
using Brabefen.Actions;
using Brabefen.Explorer;
using Brabefen.Migration;
using Brabefen.Migration.SharePoint;
using Brabefen.Migration.Options;

namespace Brabefen.ViewPoint.Actions
{
    public class SPEditSiteFilterDialog : SPEditListFilterDialog
    {
        #region Windows Form Designer generated code

        protected override void Dispose( bool disposing )
        {
            // The designer container is released only on an explicit dispose, and the base runs in
            // both cases.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(386, 88);
            this.Name = "SPEditSiteFilterDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Site Filter Condition";
            this.ResumeLayout(false);

        }
        #endregion
       
        public SPEditSiteFilterDialog()
        {
            InitializeComponent();

            // A new default SiteFilter seeds the dialog, so the edited filter is site-specific.
            SPCopySiteOperation.SiteFilter ruleObj = new SPCopySiteOperation.SiteFilter();
            this.InitializeFromFilter(ruleObj);
            
        }

        /// <summary>
        /// The cast lets the base list-filter constructor take the site filter.
        /// </summary>
        public SPEditSiteFilterDialog(SPCopySiteOperation.SiteFilter filter)
            : base((SPCopySiteOperation.ListFilter)filter)
        {
            this.InitializeComponent();
           
        }
        public SPEditSiteFilterDialog(SPCopySiteOperation.ListFilter[] filters)
        {
            InitializeComponent();
            InitializeMulti(filters);
        }

        #region Methods



        protected override void InitializeComboBox(ComboBox box)
        {
            box.Items.Clear();
            box.Items.Add("Site title equals");
            box.Items.Add("Site title contains");
            box.Items.Add("Site title starts with");
            box.Items.Add("Site title ends with");
            box.Items.Add("Site URL name equals");
            box.Items.Add("Site URL name contains");
            box.Items.Add("Site URL name starts with");
            box.Items.Add("Site URL name ends with");
            // Copies style, size and anchor from w_cbFilterType so added boxes match it.
            box.DropDownStyle = w_cbFilterType.DropDownStyle;
            box.Width = w_cbFilterType.Width;
            box.Height = w_cbFilterType.Height;
            box.Anchor = w_cbFilterType.Anchor;
            box.SelectedIndexChanged += new EventHandler(On_FilterType_SelectedIndexChanged);
            // The handler is attached first, so selecting index 0 after Clear fires
            // On_FilterType_SelectedIndexChanged for "Site title equals".
            box.SelectedIndex = 0;
        }

        public override SPCopySiteOperation.ListFilter[] NewFilters
        {
            get
            {
                // One filter per combo box, so m_dataEntryControls needs at least as many entries.
                SPCopySiteOperation.ListFilter[] newFilters = new SPCopySiteOperation.ListFilter[this.m_comboBoxes.Count];

                for (int i = 0; i < this.m_comboBoxes.Count; i++)
                {
                    SPCopySiteOperation.ListFilter f = new SPCopySiteOperation.SiteFilter();
                    // The type stored is the displayed text, not the index.
                    f.FilterType = this.m_comboBoxes[i].Text;

                    // A DateTimePicker gives its DateTime Value, and any other control gives its
                    // Text.
                    if (this.m_dataEntryControls[i] is DateTimePicker)
                        f.FilterObject = ((DateTimePicker)this.m_dataEntryControls[i]).Value;
                    else
                        f.FilterObject = this.m_dataEntryControls[i].Text;
                    newFilters[i] = f;
                }

                return newFilters;
            }
        }
        #endregion
    }
}
