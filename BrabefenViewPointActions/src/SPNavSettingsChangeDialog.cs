/*
 * Holds a site's navigation settings in form controls: the caller sets the properties before
 * showing the dialog and reads them back afterwards, and each property maps directly onto a
 * control. The current-navigation type is one of three radio buttons, ordering and sorting are
 * combo box indexes, and the rest are check boxes. The write-only ExtensionsRunning only enables
 * or disables three of those check boxes. Nothing here ties the group's controls to
 * ChangeQuicklaunch or ChangeTopNavBar, so they stay editable whichever way those are checked.
 */
using System.Windows.Forms;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Modal editor of a site's navigation settings and of the sites they are pushed to; OK and
    /// Cancel close it through their DialogResult values. The quick launch, tree view and top
    /// navigation inheritance settings need the extensions service.
    /// </summary>
    public class SPNavSettingsChangeDialog : Form
    {
        #region Fields

        private System.Windows.Forms.Button w_bOkay;
        private System.Windows.Forms.Button w_bCancel;
        private System.Windows.Forms.CheckBox w_cbChangeQuicklaunch;
        private System.Windows.Forms.GroupBox w_gbCurrentNavigation;
        private System.Windows.Forms.RadioButton w_rbInheritParent;
        private System.Windows.Forms.RadioButton w_rbShowSiblings;
        private System.Windows.Forms.RadioButton w_rbStructuralOnly;
        private System.Windows.Forms.Label w_lblOrdering;
        private System.Windows.Forms.ComboBox w_cmbOrdering;
        private System.Windows.Forms.Label w_lblSorting;
        private System.Windows.Forms.ComboBox w_cmbSorting;
        private System.Windows.Forms.CheckBox w_cbSortAscending;
        private System.Windows.Forms.CheckBox w_cbShowSubSites;
        private System.Windows.Forms.CheckBox w_cbShowPages;
        private System.Windows.Forms.CheckBox w_cbQuickLaunchEnabled;
        private System.Windows.Forms.CheckBox w_cbTreeViewEnabled;
        private System.Windows.Forms.CheckBox w_cbChangeTopNavBar;
        private System.Windows.Forms.CheckBox w_cbInheritTopNavigation;
        private System.Windows.Forms.CheckBox w_cbPushToParentSites;
        private System.Windows.Forms.CheckBox w_cbPushToSubSites;

        #endregion Fields

        #region Constructors

        public SPNavSettingsChangeDialog()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Disabling leaves the Checked values alone, so QuickLaunchEnabled, TreeViewEnabled and
        /// InheritTopNavigation still return whatever the caller set.
        /// </summary>
        public bool ExtensionsRunning
        {
            set
            {
                w_cbQuickLaunchEnabled.Enabled = value;
                w_cbTreeViewEnabled.Enabled = value;
                w_cbInheritTopNavigation.Enabled = value;
            }
        }

        public bool ChangeQuicklaunch
        {
            get { return w_cbChangeQuicklaunch.Checked; }
            set { w_cbChangeQuicklaunch.Checked = value; }
        }

        public bool ChangeTopNavBar
        {
            get { return w_cbChangeTopNavBar.Checked; }
            set { w_cbChangeTopNavBar.Checked = value; }
        }

        public SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes CurrentNavigationType
        {
            get
            {
                // Tested in this order; when no button is checked, as on a fresh dialog, the
                // getter falls through to StructuralOnly.
                if (w_rbInheritParent.Checked)
                    return SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.InheritParent;
                else if (w_rbShowSiblings.Checked)
                    return SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.ShowSiblings;
                else
                    return SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.StructuralOnly;
            }
            // Each button is checked only if it matches, so exactly one ends up checked; a value
            // matching none clears all three, and the getter then reports StructuralOnly.
            set
            {
                w_rbInheritParent.Checked = value == SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.InheritParent;
                w_rbShowSiblings.Checked = value == SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.ShowSiblings;
                w_rbStructuralOnly.Checked = value == SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.StructuralOnly;
            }
        }

        /// <summary>
        /// A NavigationOrderingMethods value; the combo's items are in the order of the values, and
        /// NULL selects none.
        /// </summary>
        public int OrderingMethod
        {
            // Indexes 0 to 2 are "Automatic", "Manual, pages sorted automatically" and "Manual";
            // -1 means no selection and is what a fresh dialog returns. ComboBox throws
            // ArgumentOutOfRangeException for anything below -1 or above 2.
            get { return w_cmbOrdering.SelectedIndex; }
            set { w_cmbOrdering.SelectedIndex = value; }
        }

        /// <summary>
        /// An AutomaticSortingTypes value, shown like OrderingMethod.
        /// </summary>
        public int AutomaticSortingMethod
        {
            // Indexes 0 to 2 are "Title", "Created date" and "Last modified date"; -1 means no
            // selection, and any other value throws as for OrderingMethod.
            get { return w_cmbSorting.SelectedIndex; }
            set { w_cmbSorting.SelectedIndex = value; }
        }

        public bool SortAscending
        {
            get { return w_cbSortAscending.Checked; }
            set { w_cbSortAscending.Checked = value; }
        }

        public bool ShowSubSites
        {
            get { return w_cbShowSubSites.Checked; }
            set { w_cbShowSubSites.Checked = value; }
        }

        public bool ShowPages
        {
            get { return w_cbShowPages.Checked; }
            set { w_cbShowPages.Checked = value; }
        }

        public bool QuickLaunchEnabled
        {
            get { return w_cbQuickLaunchEnabled.Checked; }
            set { w_cbQuickLaunchEnabled.Checked = value; }
        }

        public bool TreeViewEnabled
        {
            get { return w_cbTreeViewEnabled.Checked; }
            set { w_cbTreeViewEnabled.Checked = value; }
        }

        public bool InheritTopNavigation
        {
            get { return w_cbInheritTopNavigation.Checked; }
            set { w_cbInheritTopNavigation.Checked = value; }
        }

        public bool PushToParentSites
        {
            get { return w_cbPushToParentSites.Checked; }
            set { w_cbPushToParentSites.Checked = value; }
        }

        public bool PushToSubSites
        {
            get { return w_cbPushToSubSites.Checked; }
            set { w_cbPushToSubSites.Checked = value; }
        }

        #endregion Properties

        #region Designer generated code

        /// <summary>
        /// The group box holds the quick launch controls, so their tab indexes restart at 0 inside
        /// it. Enter closes the dialog with OK through AcceptButton, Escape with Cancel, and
        /// FixedDialog stops resizing.
        /// </summary>
        private void InitializeComponent()
        {
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_cbChangeQuicklaunch = new System.Windows.Forms.CheckBox();
            this.w_gbCurrentNavigation = new System.Windows.Forms.GroupBox();
            this.w_rbInheritParent = new System.Windows.Forms.RadioButton();
            this.w_rbShowSiblings = new System.Windows.Forms.RadioButton();
            this.w_rbStructuralOnly = new System.Windows.Forms.RadioButton();
            this.w_lblOrdering = new System.Windows.Forms.Label();
            this.w_cmbOrdering = new System.Windows.Forms.ComboBox();
            this.w_lblSorting = new System.Windows.Forms.Label();
            this.w_cmbSorting = new System.Windows.Forms.ComboBox();
            this.w_cbSortAscending = new System.Windows.Forms.CheckBox();
            this.w_cbShowSubSites = new System.Windows.Forms.CheckBox();
            this.w_cbShowPages = new System.Windows.Forms.CheckBox();
            this.w_cbQuickLaunchEnabled = new System.Windows.Forms.CheckBox();
            this.w_cbTreeViewEnabled = new System.Windows.Forms.CheckBox();
            this.w_cbChangeTopNavBar = new System.Windows.Forms.CheckBox();
            this.w_cbInheritTopNavigation = new System.Windows.Forms.CheckBox();
            this.w_cbPushToParentSites = new System.Windows.Forms.CheckBox();
            this.w_cbPushToSubSites = new System.Windows.Forms.CheckBox();
            this.w_gbCurrentNavigation.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_cbChangeQuicklaunch
            // 
            this.w_cbChangeQuicklaunch.AutoSize = true;
            this.w_cbChangeQuicklaunch.Location = new System.Drawing.Point(12, 12);
            this.w_cbChangeQuicklaunch.Name = "w_cbChangeQuicklaunch";
            this.w_cbChangeQuicklaunch.TabIndex = 0;
            this.w_cbChangeQuicklaunch.Text = "Change the current navigation (quick launch)";
            // 
            // w_gbCurrentNavigation
            // 
            this.w_gbCurrentNavigation.Controls.Add(this.w_rbInheritParent);
            this.w_gbCurrentNavigation.Controls.Add(this.w_rbShowSiblings);
            this.w_gbCurrentNavigation.Controls.Add(this.w_rbStructuralOnly);
            this.w_gbCurrentNavigation.Controls.Add(this.w_lblOrdering);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cmbOrdering);
            this.w_gbCurrentNavigation.Controls.Add(this.w_lblSorting);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cmbSorting);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cbSortAscending);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cbShowSubSites);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cbShowPages);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cbQuickLaunchEnabled);
            this.w_gbCurrentNavigation.Controls.Add(this.w_cbTreeViewEnabled);
            this.w_gbCurrentNavigation.Location = new System.Drawing.Point(12, 35);
            this.w_gbCurrentNavigation.Name = "w_gbCurrentNavigation";
            this.w_gbCurrentNavigation.Size = new System.Drawing.Size(360, 222);
            this.w_gbCurrentNavigation.TabIndex = 1;
            this.w_gbCurrentNavigation.TabStop = false;
            this.w_gbCurrentNavigation.Text = "Current navigation";
            // 
            // w_rbInheritParent
            // 
            this.w_rbInheritParent.AutoSize = true;
            this.w_rbInheritParent.Location = new System.Drawing.Point(10, 20);
            this.w_rbInheritParent.Name = "w_rbInheritParent";
            this.w_rbInheritParent.TabIndex = 0;
            this.w_rbInheritParent.Text = "Same as the parent site";
            // 
            // w_rbShowSiblings
            // 
            this.w_rbShowSiblings.AutoSize = true;
            this.w_rbShowSiblings.Location = new System.Drawing.Point(10, 43);
            this.w_rbShowSiblings.Name = "w_rbShowSiblings";
            this.w_rbShowSiblings.TabIndex = 1;
            this.w_rbShowSiblings.Text = "This site, its siblings and the items below it";
            // 
            // w_rbStructuralOnly
            // 
            this.w_rbStructuralOnly.AutoSize = true;
            this.w_rbStructuralOnly.Location = new System.Drawing.Point(10, 66);
            this.w_rbStructuralOnly.Name = "w_rbStructuralOnly";
            this.w_rbStructuralOnly.TabIndex = 2;
            this.w_rbStructuralOnly.Text = "Only the items below this site";
            // 
            // w_lblOrdering
            // 
            this.w_lblOrdering.AutoSize = true;
            this.w_lblOrdering.Location = new System.Drawing.Point(10, 97);
            this.w_lblOrdering.Name = "w_lblOrdering";
            this.w_lblOrdering.Text = "Ordering:";
            // 
            // w_cmbOrdering
            // 
            this.w_cmbOrdering.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cmbOrdering.Items.AddRange(new object[] { "Automatic", "Manual, pages sorted automatically", "Manual" });
            this.w_cmbOrdering.Location = new System.Drawing.Point(120, 94);
            this.w_cmbOrdering.Name = "w_cmbOrdering";
            this.w_cmbOrdering.Size = new System.Drawing.Size(230, 21);
            this.w_cmbOrdering.TabIndex = 3;
            // 
            // w_lblSorting
            // 
            this.w_lblSorting.AutoSize = true;
            this.w_lblSorting.Location = new System.Drawing.Point(10, 124);
            this.w_lblSorting.Name = "w_lblSorting";
            this.w_lblSorting.Text = "Sort automatically by:";
            // 
            // w_cmbSorting
            // 
            this.w_cmbSorting.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cmbSorting.Items.AddRange(new object[] { "Title", "Created date", "Last modified date" });
            this.w_cmbSorting.Location = new System.Drawing.Point(120, 121);
            this.w_cmbSorting.Name = "w_cmbSorting";
            this.w_cmbSorting.Size = new System.Drawing.Size(230, 21);
            this.w_cmbSorting.TabIndex = 4;
            // 
            // w_cbSortAscending
            // 
            this.w_cbSortAscending.AutoSize = true;
            this.w_cbSortAscending.Location = new System.Drawing.Point(10, 150);
            this.w_cbSortAscending.Name = "w_cbSortAscending";
            this.w_cbSortAscending.TabIndex = 5;
            this.w_cbSortAscending.Text = "Sort ascending";
            // 
            // w_cbShowSubSites
            // 
            this.w_cbShowSubSites.AutoSize = true;
            this.w_cbShowSubSites.Location = new System.Drawing.Point(10, 173);
            this.w_cbShowSubSites.Name = "w_cbShowSubSites";
            this.w_cbShowSubSites.TabIndex = 6;
            this.w_cbShowSubSites.Text = "Show sub sites";
            // 
            // w_cbShowPages
            // 
            this.w_cbShowPages.AutoSize = true;
            this.w_cbShowPages.Location = new System.Drawing.Point(10, 196);
            this.w_cbShowPages.Name = "w_cbShowPages";
            this.w_cbShowPages.TabIndex = 7;
            this.w_cbShowPages.Text = "Show pages";
            // 
            // w_cbQuickLaunchEnabled
            // 
            this.w_cbQuickLaunchEnabled.AutoSize = true;
            this.w_cbQuickLaunchEnabled.Location = new System.Drawing.Point(180, 150);
            this.w_cbQuickLaunchEnabled.Name = "w_cbQuickLaunchEnabled";
            this.w_cbQuickLaunchEnabled.TabIndex = 8;
            this.w_cbQuickLaunchEnabled.Text = "Quick launch enabled";
            // 
            // w_cbTreeViewEnabled
            // 
            this.w_cbTreeViewEnabled.AutoSize = true;
            this.w_cbTreeViewEnabled.Location = new System.Drawing.Point(180, 173);
            this.w_cbTreeViewEnabled.Name = "w_cbTreeViewEnabled";
            this.w_cbTreeViewEnabled.TabIndex = 9;
            this.w_cbTreeViewEnabled.Text = "Tree view enabled";
            // 
            // w_cbChangeTopNavBar
            // 
            this.w_cbChangeTopNavBar.AutoSize = true;
            this.w_cbChangeTopNavBar.Location = new System.Drawing.Point(12, 267);
            this.w_cbChangeTopNavBar.Name = "w_cbChangeTopNavBar";
            this.w_cbChangeTopNavBar.TabIndex = 2;
            this.w_cbChangeTopNavBar.Text = "Change the top navigation bar";
            // 
            // w_cbInheritTopNavigation
            // 
            this.w_cbInheritTopNavigation.AutoSize = true;
            this.w_cbInheritTopNavigation.Location = new System.Drawing.Point(30, 290);
            this.w_cbInheritTopNavigation.Name = "w_cbInheritTopNavigation";
            this.w_cbInheritTopNavigation.TabIndex = 3;
            this.w_cbInheritTopNavigation.Text = "Use the top navigation bar of the parent site";
            // 
            // w_cbPushToParentSites
            // 
            this.w_cbPushToParentSites.AutoSize = true;
            this.w_cbPushToParentSites.Location = new System.Drawing.Point(12, 322);
            this.w_cbPushToParentSites.Name = "w_cbPushToParentSites";
            this.w_cbPushToParentSites.TabIndex = 4;
            this.w_cbPushToParentSites.Text = "Apply to the parent sites too";
            // 
            // w_cbPushToSubSites
            // 
            this.w_cbPushToSubSites.AutoSize = true;
            this.w_cbPushToSubSites.Location = new System.Drawing.Point(12, 345);
            this.w_cbPushToSubSites.Name = "w_cbPushToSubSites";
            this.w_cbPushToSubSites.TabIndex = 5;
            this.w_cbPushToSubSites.Text = "Apply to all sub sites too";
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_bOkay.Location = new System.Drawing.Point(216, 377);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 6;
            this.w_bOkay.Text = "OK";
            // 
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(297, 377);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 7;
            this.w_bCancel.Text = "Cancel";
            // 
            // SPNavSettingsChangeDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(384, 412);
            this.Controls.Add(this.w_cbChangeQuicklaunch);
            this.Controls.Add(this.w_gbCurrentNavigation);
            this.Controls.Add(this.w_cbChangeTopNavBar);
            this.Controls.Add(this.w_cbInheritTopNavigation);
            this.Controls.Add(this.w_cbPushToParentSites);
            this.Controls.Add(this.w_cbPushToSubSites);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SPNavSettingsChangeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Navigation";
            this.w_gbCurrentNavigation.ResumeLayout(false);
            this.w_gbCurrentNavigation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
