/*
 * Collects the options for a site copy in a modal form. Callers push the current settings in
 * through the properties, the user edits them with check boxes, radio buttons, template combos and
 * several child dialogs, and callers read the properties back after the form closes. UpdateUI
 * alone decides which controls are enabled, clears checks whose controls become disabled, relabels
 * the rename box and bolds buttons whose filters or mappings are non-empty; most handlers and
 * several setters call it. It reads site versions from the parent operation, so that operation
 * must be stored before UpdateUI first runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brabefen;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Widgets;
using Brabefen.ViewPoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Defines the dialog box for specifying options pertinent to the SPCopySiteOperation
    /// </summary>
    public class CopySiteOptionsDialog : Form
    {
        #region Member Variables

        /// <summary>
        /// Live list options handed to the list options dialog; replaced by a clone whenever
        /// ListOptions is set.
        /// </summary>
        private SPCopyListOptions m_listOptions = new SPCopyListOptions();
        /// <summary>
        /// List filters kept apart from the site filters; the setter refills this list with fresh
        /// copies, while the filter dialog replaces it outright.
        /// </summary>
        private List<SPCopySiteOperation.ListFilter> m_listFilters = new List<SPCopySiteOperation.ListFilter>();
		/// <summary>
		/// Site filters; only SiteFilter instances are ever stored here, since the SiteFilters
		/// setter drops every other ListFilter.
		/// </summary>
		private List<SPCopySiteOperation.SiteFilter> m_siteFilters = new List<SPCopySiteOperation.SiteFilter>();

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox w_checkBoxCopyChild;
        private System.Windows.Forms.CheckBox w_checkBoxCopyListContent;
        private System.Windows.Forms.ComboBox w_comboChildTemplate;
        private System.Windows.Forms.Button w_btnOK;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.Button w_btnListOptions;
        private CheckBox w_checkBoxCreateNewSubSite;
        private RadioButton w_radioButtonUsingTemplate;
        private RadioButton w_radioButtonMapTemplates;
        private Button w_btnMapTemplates;
        private Label label1;
        private ComboBox w_comboRootTemplate;
		/// <summary>
		/// The copy operation whose source and destination sites decide which options are offered;
		/// it is read on every UpdateUI call.
		/// </summary>
		private SPCopySiteOperation m_parentOperation;
        /// <summary>
        /// Stays null until TemplateMappings is set or the mapping dialog returns OK.
        /// </summary>
        private SPTemplateMappingCollection m_templateMappings;
        private CheckBox w_checkBoxCopyWebPartPage;
        private Button w_btnWebPartPageOptions;
        /// <summary>
        /// Holds the web part settings only while the web part box is checked; otherwise the
        /// CopyWebPartPageOperation getter hands out a fresh default instance instead.
        /// </summary>
        private SPCopyWebPartPageOperation m_CopyWebPartPageOperation = new SPCopyWebPartPageOperation();
        private CheckBox w_cbPermissions;
        /// <summary>
        /// Starts true and changes only through the property or when the permissions sub-dialog
        /// returns OK.
        /// </summary>
        private bool m_bDeleteExistingPermissions = true;
        private Dictionary<string, string> m_ListNameMappings = new Dictionary<string, string>();
        private Button w_btnMapListNames;
        private Button w_btnEditListFilters;
        private CheckBox w_cbTheme;
        private CheckBox w_cbMasterPage;
        private Button w_bSubSiteNameMappings;
        private CheckBox w_cbRenameSite;
        /// <summary>
        /// When false, the rename box stays disabled and unchecked even if a new sub-site is being
        /// created.
        /// </summary>
        private bool m_bAllowRename = true;
        private bool m_bIgnoreListFilterCase;
        /// <summary>
        /// Exclude mode for list filters, passed to and read back from the filter dialog.
        /// </summary>
        private bool m_bFilterExcludes;
		/// <summary>
		/// Exclude mode for site filters, kept apart from the list filter flag.
		/// </summary>
		private bool m_bsFilterExcludes;
        private bool m_bIgnoreSiteFilterCase;
        private string m_sNewSiteUrlName;
        private string m_sNewSiteTitle;
        private CheckBox w_cbComprehensiveLinkCorrection;
        /// <summary>
        /// Null means no child site renames; UpdateUI bolds the mapping button only when this holds
        /// at least one entry.
        /// </summary>
        private Dictionary<string, SPCopySiteOperation.SiteRenameValues> m_subSiteNameMappings;
        private Button w_btnPermissionsOptions;
        private Button w_btnEditSiteFilters;
        private CheckBox w_cbCopyNavigation;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CopySiteOptionsDialog(SPCopySiteOperation parent)
        {
            // Controls must exist before anything else runs, and the parent must be stored before
            // UpdateUI because UpdateUI reads its source and destination versions.
            InitializeComponent();

            // Save the parent operation
            m_parentOperation = parent;

            // Update the UI
            UpdateUI();
        }

        #endregion

        #region Properties

		public SPCopySiteOperation ParentOperation
		{
			get { return m_parentOperation; }
		}

        /// <summary>
        /// Write-only in effect for the choices: setting it replaces the items of both template
        /// combos.
        /// </summary>
        public SPTemplate[] TargetTemplates
        {
            set
            {
                // Clearing the items drops any selection, so callers should set the templates
                // before SelectedTemplate or SelectedSubSiteTemplate.
                this.w_comboChildTemplate.Items.Clear();
                this.w_comboRootTemplate.Items.Clear();
                foreach(SPTemplate template in value)
                {
                    // Hidden and root-web-only templates are left out of both combos; everything
                    // else goes into both, and the combos sort their items.
                    if (!template.IsHidden && !template.IsRootWebOnly)
                    {
                        this.w_comboChildTemplate.Items.Add(template);
                        this.w_comboRootTemplate.Items.Add(template);
                    }
                }
            }
            get
            {
                // Reads back from the child combo only; both combos hold the same filtered set.
                SPTemplate[] rst = new SPTemplate[this.w_comboChildTemplate.Items.Count];
                this.w_comboChildTemplate.Items.CopyTo(rst, 0);
                return rst;
            }
        }

        public SPTemplateMappingCollection TemplateMappings
        {
            // Both accessors clone, so neither the caller nor the mapping dialog shares this
            // dialog's instance.
            get { return m_templateMappings.Clone(); }
            set { m_templateMappings = value.Clone(); }
        }

        public SPTemplate SelectedTemplate
        {
            set { this.w_comboRootTemplate.SelectedItem = value;}
            get { return (SPTemplate)this.w_comboRootTemplate.SelectedItem; }
        }

        public SPTemplate SelectedSubSiteTemplate
        {
            set { this.w_comboChildTemplate.SelectedItem = value; }
            get { return (SPTemplate)this.w_comboChildTemplate.SelectedItem; }
        }

        public bool MapTemplates
        {
            set
            {
                // Both radio buttons are set explicitly so the two values stay opposite even
                // before the form is shown.
                this.w_radioButtonMapTemplates.Checked = value;
                this.w_radioButtonUsingTemplate.Checked = !value;
            }
            get { return this.w_radioButtonMapTemplates.Checked; }
        }
        public bool CreateNewSubSite
        {
            set { this.w_checkBoxCreateNewSubSite.Checked = value; }
            get { return this.w_checkBoxCreateNewSubSite.Checked; }
        }

        public bool CopyChildren
        {
            set { this.w_checkBoxCopyChild.Checked = value; }
            get { return this.w_checkBoxCopyChild.Checked; }
        }

        public bool CopyListContent
        {
            set { this.w_checkBoxCopyListContent.Checked = value; }
            get { return this.w_checkBoxCopyListContent.Checked; }
        }

        public SPCopyListOptions ListOptions
        {
            get { return m_listOptions; }
            // The getter returns the live instance, while the setter stores a clone of the
            // caller's object.
            set { m_listOptions = value.Clone(); }
        }

        public List<SPCopySiteOperation.ListFilter> ListFilters
        {
            // Returns the live list, while the setter copies each filter's FilterObject and
            // FilterType into new ListFilter objects.
            get { return m_listFilters; }
            set
            {
                m_listFilters.Clear();
                foreach (SPCopySiteOperation.ListFilter listFilter in value)
                {
                    SPCopySiteOperation.ListFilter newFilter = new SPCopySiteOperation.ListFilter();
                    newFilter.FilterObject = listFilter.FilterObject;
                    newFilter.FilterType = listFilter.FilterType;

                    m_listFilters.Add(newFilter);
                }
            }
        }

        public bool IgnoreListFilterCase
        {
            get { return m_bIgnoreListFilterCase; }
            set { m_bIgnoreListFilterCase = value; }
        }

		public List<SPCopySiteOperation.ListFilter> SiteFilters
        {
			get {
				// Builds a new list each time that holds the same SiteFilter objects, so adding to
				// the returned list does not change the dialog's filters.
				List<SPCopySiteOperation.ListFilter> retVal = new List<SPCopySiteOperation.ListFilter>();
				foreach(SPCopySiteOperation.SiteFilter filter in m_siteFilters)
					retVal.Add(filter);
				return retVal;
			}
            set
            {
                m_siteFilters.Clear();
                foreach (SPCopySiteOperation.ListFilter listFilter in value)
                {
					// Entries that are plain ListFilters are skipped, so only site filters survive
					// the copy.
					if (listFilter is SPCopySiteOperation.SiteFilter)
					{
						SPCopySiteOperation.SiteFilter newFilter = new SPCopySiteOperation.SiteFilter();
						newFilter.FilterObject = listFilter.FilterObject;
						newFilter.FilterType = listFilter.FilterType;

						m_siteFilters.Add(newFilter);
					}
                }
            }
        }

        public bool IgnoreSiteFilterCase
        {
            get { return m_bIgnoreSiteFilterCase; }
            set { m_bIgnoreSiteFilterCase = value; }
        }

        public bool CopyWebPartPage
        {
            set
            {
                this.w_checkBoxCopyWebPartPage.Checked = value;                
            }
            get { return this.w_checkBoxCopyWebPartPage.Checked; }
        }
        public SPCopyWebPartPageOperation CopyWebPartPageOperation
        {
            set
            {
                m_CopyWebPartPageOperation = value;
            }
            get 
            {
                // Callers get the configured operation only while the web part box is checked;
                // otherwise they get a new default one.
                if (CopyWebPartPage) return m_CopyWebPartPageOperation;
                return new SPCopyWebPartPageOperation();
            }
        }
        public bool CopyPermissions
        {
            set { w_cbPermissions.Checked = value; }
            get { return w_cbPermissions.Checked; }
        }
        public bool DeleteExistingPermissions
        {
            set { m_bDeleteExistingPermissions = value; }
            get { return m_bDeleteExistingPermissions; }
        }
        public Dictionary<string, string> ListNameMappings
        {
            get { return m_ListNameMappings; }
            set
            {
                // Copies every pair into the dialog's own dictionary; a duplicate key cannot arise
                // because the source is itself a dictionary.
                m_ListNameMappings.Clear();
                foreach (string key in value.Keys)
                {
                    m_ListNameMappings.Add(key, value[key]);
                }
            }
        }

        #region new Properities

        public bool ApplySiteTheme
        {
            get { return w_cbTheme.Checked; } 
            set { w_cbTheme.Checked = value;}
        }
        public bool ApplyMasterPage
        {
            get { return w_cbMasterPage.Checked; }
            set { w_cbMasterPage.Checked = value; }
        }
        public bool AllowRename
        {
            get { return m_bAllowRename; }
            set 
            { 
                // UpdateUI runs at once so the rename box's enabled state follows the new value.
                m_bAllowRename = value;
                UpdateUI();
            }
        }

        public bool RenameSite
        {
            // Reports true only when the box is both checked and enabled.
            get { return w_cbRenameSite.Checked && w_cbRenameSite.Enabled; }
            set { w_cbRenameSite.Checked = value; }
        }


        public string NewSiteUrlName
        {
            get { return m_sNewSiteUrlName; }
            set 
            {
                // UpdateUI runs again so the rename box label shows the new name when the box is
                // checked.
                m_sNewSiteUrlName = value;
                UpdateUI();
            }
        }


        public string NewSiteTitle
        {
            get { return m_sNewSiteTitle; }
            set { m_sNewSiteTitle = value; }
        }

        public bool ComprehensiveLinkCorrection
        {
            get { return w_cbComprehensiveLinkCorrection.Checked; }
            set { w_cbComprehensiveLinkCorrection.Checked = value;}

        }

        public Dictionary<string, SPCopySiteOperation.SiteRenameValues> SubSiteNameMappings
        {
            get { return m_subSiteNameMappings; }
            set
            {
                // Null is kept as null; otherwise each entry's URL name and title are copied into
                // new SiteRenameValues objects.
                if (value == null)
                {
                    m_subSiteNameMappings = null;
                }
                else
                {
                    Dictionary<string, SPCopySiteOperation.SiteRenameValues> temp 
                        = new Dictionary<string, SPCopySiteOperation.SiteRenameValues>();
                    foreach (KeyValuePair<string, SPCopySiteOperation.SiteRenameValues> vals in value)
                    {
                        SPCopySiteOperation.SiteRenameValues newValue = new SPCopySiteOperation.SiteRenameValues();
                        newValue.NewSiteUrlName = vals.Value.NewSiteUrlName;
                        newValue.NewSiteTitle = vals.Value.NewSiteTitle;
                        temp.Add(vals.Key, newValue);
                    }
                    this.m_subSiteNameMappings = temp;
                }
            }
        }
        public bool CopyNavigation
        {
            get { return w_cbCopyNavigation.Checked; }
            set { w_cbCopyNavigation.Checked = value; }
        }

        #endregion
        #endregion

        #region Events

        /// <summary>
        /// Show list options dialog
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The arguments</param>
        private void On_btnListOptions_Click(object sender, System.EventArgs e)
        {
            // The options object is handed to the list options dialog, and the dialog result is
            // not read afterwards.
            SPCopyListOptionsDialog dlg = new SPCopyListOptionsDialog(null, ParentOperation.DestinationContainer.Node, true);
            dlg.Options = this.ListOptions;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Update the UI
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The arguments</param>
        private void On_checkBoxCopyListContent_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateUI();
        }

        private void w_checkBoxCopyChild_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateUI();
        }

        private void w_checkBoxCreateNewSubSite_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateUI();
        }

        private void On_checkBoxCopyWebPartPage_CheckChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }


        /// <summary>
        /// Update the UI
        /// </summary>
        private void UpdateUI()
        {
            // The master page option needs both sites' SharePointVersion to begin with "12"; for
            // example "12.0" on both sides enables it, while "6.0" on either side disables it.
            w_cbMasterPage.Enabled = m_parentOperation.SourceNode.Node.ParentSite.SharePointVersion.StartsWith("12") && m_parentOperation.DestinationContainer.Node.ParentSite.SharePointVersion.StartsWith("12");
            // An option that becomes unavailable is also unchecked, so a hidden true value never
            // reaches the caller.
            w_cbMasterPage.Checked = w_cbMasterPage.Checked && w_cbMasterPage.Enabled;
            this.w_comboRootTemplate.Enabled = this.w_checkBoxCreateNewSubSite.Checked;
            this.w_cbRenameSite.Enabled = this.w_checkBoxCreateNewSubSite.Checked && AllowRename;
            // Unchecking here raises the rename box's CheckedChanged, which calls UpdateUI again;
            // that call finds the box unchecked and ends in the same state.
            this.w_cbRenameSite.Checked = this.w_cbRenameSite.Enabled ? this.w_cbRenameSite.Checked : false;
            this.w_radioButtonUsingTemplate.Enabled = this.w_checkBoxCopyChild.Checked; 
            this.w_radioButtonMapTemplates.Enabled = this.w_checkBoxCopyChild.Checked;
            // Non-short-circuit "&" on bools gives the same result as "&&" here; the child combo
            // is usable only when child sites are copied with a single template.
            this.w_comboChildTemplate.Enabled = this.w_checkBoxCopyChild.Checked & this.w_radioButtonUsingTemplate.Checked;
            this.w_btnMapTemplates.Enabled = this.w_checkBoxCopyChild.Checked & this.w_radioButtonMapTemplates.Checked;
            this.w_bSubSiteNameMappings.Enabled = this.w_checkBoxCopyChild.Checked;
            this.w_btnListOptions.Enabled = this.w_checkBoxCopyListContent.Checked;
            this.w_btnMapListNames.Enabled = this.w_checkBoxCopyListContent.Checked;
            this.w_btnEditListFilters.Enabled = this.w_checkBoxCopyListContent.Checked;
            this.w_btnWebPartPageOptions.Enabled = this.w_checkBoxCopyWebPartPage.Checked;
            // Link correction is disabled only when the destination is a portal whose version
            // begins with "6"; any other destination leaves it available.
            this.w_cbComprehensiveLinkCorrection.Enabled = !(m_parentOperation.DestinationContainer.Node.ParentSite.IsPortal && m_parentOperation.DestinationContainer.Node.ParentSite.SharePointVersion.StartsWith("6"));
            this.w_cbComprehensiveLinkCorrection.Checked = w_cbComprehensiveLinkCorrection.Enabled ? w_cbComprehensiveLinkCorrection.Checked : false;
            // The navigation check needs "12." with a dot, so a bare "12" version enables the
            // master page option but not this one.
            this.w_cbCopyNavigation.Enabled = m_parentOperation.SourceNode.Node.ParentSite.SharePointVersion.StartsWith("12.") && m_parentOperation.DestinationContainer.Node.ParentSite.SharePointVersion.StartsWith("12.");
            this.w_cbCopyNavigation.Checked = w_cbCopyNavigation.Checked && w_cbCopyNavigation.Enabled;

            // The label shows the chosen URL name only while renaming is actually checked.
            if (w_cbRenameSite.Checked)
            {
                w_cbRenameSite.Text = "Rename site to: " + NewSiteUrlName;
            }
            else
            {
                w_cbRenameSite.Text = "Rename site";
            }

            // Each helper button is drawn bold when its mappings or filters hold at least one
            // entry, so the user can see configured settings at a glance.
            if (SubSiteNameMappings != null && SubSiteNameMappings.Count > 0)
            {
                Font bold = new Font(w_bSubSiteNameMappings.Font, FontStyle.Bold);
                w_bSubSiteNameMappings.Font = bold;
            }
            else
            {
                Font normal = new Font(w_bSubSiteNameMappings.Font, FontStyle.Regular);
                w_bSubSiteNameMappings.Font = normal;
            }
            // The SiteFilters getter builds a new list, so the count is that of the stored site
            // filters.
            if (SiteFilters != null && SiteFilters.Count > 0)
            {
                Font bold = new Font(w_btnEditSiteFilters.Font, FontStyle.Bold);
                w_btnEditSiteFilters.Font = bold;
            }
            else
            {
                Font normal = new Font(w_btnEditSiteFilters.Font, FontStyle.Regular);
                w_btnEditSiteFilters.Font = normal;
            }
            if (m_listFilters != null && m_listFilters.Count > 0)
            {
                Font bold = new Font(w_btnEditListFilters.Font, FontStyle.Bold);
                w_btnEditListFilters.Font = bold;
            }
            else
            {
                Font normal = new Font(w_btnEditListFilters.Font, FontStyle.Regular);
                w_btnEditListFilters.Font = normal;
            }
            if (ListNameMappings != null && ListNameMappings.Count > 0)
            {
                Font bold = new Font(w_btnMapListNames.Font, FontStyle.Bold);
                w_btnMapListNames.Font = bold;
            }
            else
            {
                Font normal = new Font(w_btnMapListNames.Font, FontStyle.Regular);
                w_btnMapListNames.Font = normal;
            }
        }

        /// <summary>
        /// OK Dialog close
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">The arguments</param>
        private void w_btnOK_Click(object sender, System.EventArgs e)
        {
            // Verify a root template is selected
            if (this.CreateNewSubSite && (this.SelectedTemplate == null))
            {
                // The OK button already sets the form's DialogResult to OK before this handler
                // runs, so setting None here keeps the form open.
                this.w_comboRootTemplate.Focus();
                MessageBox.Show("You must select a template", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
            }
            else if (this.CopyChildren && (this.SelectedSubSiteTemplate == null) && (!this.MapTemplates))
            {
                this.w_comboChildTemplate.Focus();
                MessageBox.Show("You must select a template", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Radio buttons sharing a parent uncheck each other, so this handler also fires when the
        /// map option is chosen; the map button therefore needs no handler of its own.
        /// </summary>
        private void w_radioButtonUsingTemplate_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void w_btnMapTemplates_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Setup the mapping dialog                
                TemplateMappingDialog dlg = new TemplateMappingDialog();
                // The getter clones, so the mapping dialog edits a copy and a cancelled dialog
                // leaves the stored mappings unchanged.
                dlg.DataSource = this.TemplateMappings;

                // Show the dialog
                DialogResult result = dlg.ShowDialog();
                if(result != DialogResult.OK)return;

                // Save to member var
                m_templateMappings = dlg.DataSource;
            }
            catch (Exception x)
            {
                // Any failure opening or filling the mapping dialog is reported, and the previous
                // mappings stay as they were.
                MessageBox.Show("Error mapping templates: " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }


        private void On_btnWebPartPageOptions_Click(object sender, EventArgs e)
        {
            SPCopyWebPartPageOptionsDialog dlg = new SPCopyWebPartPageOptionsDialog();
            // The button is enabled only while the web part box is checked, so this getter returns
            // the stored operation rather than a fresh one.
            dlg.ExistingWebPartsAction = CopyWebPartPageOperation.ExistingWebPartsAction;
            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                // The new action is applied by exporting the operation's settings to XML,
                // rewriting the ExistingWebPartsAction element's text and importing the result
                // back.
                string settingsXML = CopyWebPartPageOperation.ExportSettings();
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(settingsXML);
                System.Xml.XmlNode xmlNode = xmlDoc.DocumentElement;
                System.Xml.XmlNode nodeAction = xmlNode.SelectSingleNode("./ExistingWebPartsAction");
                // If the exported XML has no such element, the settings are re-imported unchanged.
                if (nodeAction != null)
                {
                    nodeAction.InnerText = dlg.ExistingWebPartsAction.ToString();
                }
                CopyWebPartPageOperation.ImportSettings(xmlNode);
            }
        }

        private void On_MapListNames_Clicked(object sender, EventArgs e)
        {
            SPListNameMappingDialog dlg = new SPListNameMappingDialog();
            dlg.Mappings = this.ListNameMappings;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Goes through the setter, which copies the dialog's mappings into this dialog's
                // own dictionary.
                ListNameMappings = dlg.Mappings;
                UpdateUI();
            }
        }

        private void w_btnEditListFilters_Click(object sender, EventArgs e)
        {
            // The filter dialog gets the live list, the exclude flag and the case flag; nothing is
            // stored unless it returns OK.
            SPEditListFiltersDialog dlg = new SPEditListFiltersDialog(ListFilters);
            dlg.FilterExcludes = m_bFilterExcludes;
            dlg.IgnoreCase = IgnoreListFilterCase;
            // Show the dialog
            DialogResult result = dlg.ShowDialog();
            if (result != DialogResult.OK) return;

            // Takes the dialog's list object directly rather than a copy.
            m_listFilters = dlg.ListFilters;
            m_bFilterExcludes = dlg.FilterExcludes;
            IgnoreListFilterCase = dlg.IgnoreCase;
            UpdateUI();
        }

        private void w_cbRenameSite_CheckedChanged(object sender, EventArgs e)
        {
            // The prompt opens only for a user check on a visible form, so setting RenameSite
            // before the form is shown does not open it.
            if (this.Visible && w_cbRenameSite.Checked)
            {
                // The entered values are read back from ReturnDictionary using the same label
                // strings passed in here.
                MLShortTextEntryDialog renameDlg = new MLShortTextEntryDialog("Site Rename Settings", "New URL Name:", NewSiteUrlName);
                renameDlg.Add("New Title:", NewSiteTitle);
                if (renameDlg.ShowDialog() == DialogResult.OK)
                {
                    Dictionary<string, object> returnDic = renameDlg.ReturnDictionary;
                    // Loops until the URL name passes ValidSiteName; cancelling either the error
                    // box or the re-opened entry dialog unchecks the box and leaves the stored
                    // names unchanged.
                    while (!RPCUtil.ValidSiteName(returnDic["New URL Name:"].ToString()))
                    {
                        if (MessageBox.Show("The URL name you specified was not a valid SharePoint site name. Please specify a valid SharePoint site name.", "Invalid URL Name", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) != DialogResult.OK)
                        {
                            // Unchecking raises this handler again, which skips the prompt and
                            // just runs UpdateUI.
                            w_cbRenameSite.Checked = false;
                            return;
                        }
                        if (renameDlg.ShowDialog() != DialogResult.OK)
                        {
                            w_cbRenameSite.Checked = false;
                            return;
                        }
                        returnDic = renameDlg.ReturnDictionary;
                    }
                    // Assigning the name calls UpdateUI through its setter, so the label picks it
                    // up before the title is stored.
                    NewSiteUrlName = returnDic["New URL Name:"].ToString();
                    NewSiteTitle = returnDic["New Title:"].ToString();
                }

            }
            UpdateUI();
        }

        private void w_bSubSiteNameMappings_Click(object sender, EventArgs e)
        {
            SPSiteNameMappingDialog dlg = new SPSiteNameMappingDialog();
            // May pass null when no child site renames exist yet.
            dlg.Mappings = SubSiteNameMappings;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SubSiteNameMappings = dlg.Mappings;
                UpdateUI();
            }
        }

        private void w_cbComprehensiveLinkCorrect_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void On_Permissions_Checked(object sender, EventArgs e)
        {
            // The permissions options button follows only this check box and is not handled in
            // UpdateUI.
            w_btnPermissionsOptions.Enabled = w_cbPermissions.Checked;
        }

        private void On_PermissionsOptions_Clicked(object sender, EventArgs e)
        {
            SPCopyPermissionsSubactionDialog dlg = new SPCopyPermissionsSubactionDialog();
            dlg.DeleteExistingPermissions = DeleteExistingPermissions;
            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                DeleteExistingPermissions = dlg.DeleteExistingPermissions;
            }
        }

        public bool FilterExcludes
        {
            get { return m_bFilterExcludes; }
            set { m_bFilterExcludes = value; }
        }

		public bool SFilterExcludes
		{
			get { return m_bsFilterExcludes; }
			set { m_bsFilterExcludes = value; }
		}

        private void w_btnEditSiteFilters_Click(object sender, EventArgs e)
        {
			// Reuses the list filter dialog; the extra true argument is passed for site filters,
			// and the site-specific exclude flag goes through SFilterExcludes.
			SPEditListFiltersDialog dlg = new SPEditListFiltersDialog(this.SiteFilters, true);
			dlg.IgnoreCase = IgnoreSiteFilterCase;
            dlg.SFilterExcludes = m_bsFilterExcludes;
            // Show the dialog
            DialogResult result = dlg.ShowDialog();
            if (result != DialogResult.OK) return;

            // Goes through the SiteFilters setter, so only SiteFilter entries from the dialog are
            // kept.
            SiteFilters = dlg.ListFilters;
			m_bsFilterExcludes = dlg.SFilterExcludes;
			IgnoreSiteFilterCase = dlg.IgnoreCase;
            UpdateUI();
        }

        private void w_cbCopyNavigation_CheckedChanged(object sender, EventArgs e)
        {
            if (this.Visible && w_cbCopyNavigation.Checked)
            {
                // Shows at most one warning: if the destination lacks the extensions service, the
                // source is not checked. The box stays checked either way.
                if (!m_parentOperation.DestinationContainer.Node.ParentSite.SPExtensionsServiceRunning)
                {
                    MessageBox.Show("No extensions service detected on target server. The extensions service must be installed on both the source and target servers to ensure that all settings are copied correctly. Without them, not all settings will be copied.", "Extensions Not Detected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (!m_parentOperation.SourceNode.Node.ParentSite.SPExtensionsServiceRunning)
                {
                    MessageBox.Show("No extensions service detected on source server. The extensions service must be installed on both the source and target servers to ensure that all settings are copied correctly. Without them, not all settings will be copied.", "Extensions Not Detected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases designer-created components only on an explicit dispose; the base class
            // then disposes the controls.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopySiteOptionsDialog));
            this.w_checkBoxCopyChild = new System.Windows.Forms.CheckBox();
            this.w_checkBoxCopyListContent = new System.Windows.Forms.CheckBox();
            this.w_comboChildTemplate = new System.Windows.Forms.ComboBox();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnListOptions = new System.Windows.Forms.Button();
            this.w_checkBoxCreateNewSubSite = new System.Windows.Forms.CheckBox();
            this.w_radioButtonUsingTemplate = new System.Windows.Forms.RadioButton();
            this.w_radioButtonMapTemplates = new System.Windows.Forms.RadioButton();
            this.w_btnMapTemplates = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.w_comboRootTemplate = new System.Windows.Forms.ComboBox();
            this.w_checkBoxCopyWebPartPage = new System.Windows.Forms.CheckBox();
            this.w_btnWebPartPageOptions = new System.Windows.Forms.Button();
            this.w_cbPermissions = new System.Windows.Forms.CheckBox();
            this.w_btnMapListNames = new System.Windows.Forms.Button();
            this.w_btnEditListFilters = new System.Windows.Forms.Button();
            this.w_cbTheme = new System.Windows.Forms.CheckBox();
            this.w_cbMasterPage = new System.Windows.Forms.CheckBox();
            this.w_bSubSiteNameMappings = new System.Windows.Forms.Button();
            this.w_cbRenameSite = new System.Windows.Forms.CheckBox();
            this.w_cbComprehensiveLinkCorrection = new System.Windows.Forms.CheckBox();
            this.w_btnPermissionsOptions = new System.Windows.Forms.Button();
            this.w_btnEditSiteFilters = new System.Windows.Forms.Button();
            this.w_cbCopyNavigation = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // w_checkBoxCopyChild
            // 
            this.w_checkBoxCopyChild.AutoSize = true;
            this.w_checkBoxCopyChild.Location = new System.Drawing.Point(25, 99);
            this.w_checkBoxCopyChild.Name = "w_checkBoxCopyChild";
            this.w_checkBoxCopyChild.Size = new System.Drawing.Size(99, 17);
            this.w_checkBoxCopyChild.TabIndex = 0;
            this.w_checkBoxCopyChild.Text = "Copy child sites";
            this.w_checkBoxCopyChild.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyChild.CheckedChanged += new System.EventHandler(this.w_checkBoxCopyChild_CheckedChanged);
            // 
            // w_checkBoxCopyListContent
            // 
            this.w_checkBoxCopyListContent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_checkBoxCopyListContent.AutoSize = true;
            this.w_checkBoxCopyListContent.Location = new System.Drawing.Point(25, 244);
            this.w_checkBoxCopyListContent.Name = "w_checkBoxCopyListContent";
            this.w_checkBoxCopyListContent.Size = new System.Drawing.Size(155, 17);
            this.w_checkBoxCopyListContent.TabIndex = 1;
            this.w_checkBoxCopyListContent.Text = "Copy list and library content";
            this.w_checkBoxCopyListContent.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyListContent.CheckedChanged += new System.EventHandler(this.On_checkBoxCopyListContent_CheckedChanged);
            // 
            // w_comboChildTemplate
            // 
            this.w_comboChildTemplate.DisplayMember = "DisplayName";
            this.w_comboChildTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboChildTemplate.FormattingEnabled = true;
            this.w_comboChildTemplate.Location = new System.Drawing.Point(171, 125);
            this.w_comboChildTemplate.Name = "w_comboChildTemplate";
            this.w_comboChildTemplate.Size = new System.Drawing.Size(196, 21);
            this.w_comboChildTemplate.Sorted = true;
            this.w_comboChildTemplate.TabIndex = 2;
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(226, 460);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 5;
            this.w_btnOK.Text = "&OK";
            this.w_btnOK.UseVisualStyleBackColor = true;
            this.w_btnOK.Click += new System.EventHandler(this.w_btnOK_Click);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(307, 460);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 6;
            this.w_btnCancel.Text = "&Cancel";
            this.w_btnCancel.UseVisualStyleBackColor = true;
            // 
            // w_btnListOptions
            // 
            this.w_btnListOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnListOptions.Enabled = false;
            this.w_btnListOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnListOptions.Location = new System.Drawing.Point(186, 245);
            this.w_btnListOptions.Name = "w_btnListOptions";
            this.w_btnListOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnListOptions.TabIndex = 20;
            this.w_btnListOptions.Text = "...";
            this.w_btnListOptions.Click += new System.EventHandler(this.On_btnListOptions_Click);
            // 
            // w_checkBoxCreateNewSubSite
            // 
            this.w_checkBoxCreateNewSubSite.AutoSize = true;
            this.w_checkBoxCreateNewSubSite.Location = new System.Drawing.Point(25, 15);
            this.w_checkBoxCreateNewSubSite.Name = "w_checkBoxCreateNewSubSite";
            this.w_checkBoxCreateNewSubSite.Size = new System.Drawing.Size(179, 17);
            this.w_checkBoxCreateNewSubSite.TabIndex = 23;
            this.w_checkBoxCreateNewSubSite.Text = "Create new sub-site under target";
            this.w_checkBoxCreateNewSubSite.UseVisualStyleBackColor = true;
            this.w_checkBoxCreateNewSubSite.CheckedChanged += new System.EventHandler(this.w_checkBoxCreateNewSubSite_CheckedChanged);
            // 
            // w_radioButtonUsingTemplate
            // 
            this.w_radioButtonUsingTemplate.AutoSize = true;
            this.w_radioButtonUsingTemplate.Location = new System.Drawing.Point(59, 126);
            this.w_radioButtonUsingTemplate.Name = "w_radioButtonUsingTemplate";
            this.w_radioButtonUsingTemplate.Size = new System.Drawing.Size(95, 17);
            this.w_radioButtonUsingTemplate.TabIndex = 25;
            this.w_radioButtonUsingTemplate.TabStop = true;
            this.w_radioButtonUsingTemplate.Text = "Using template";
            this.w_radioButtonUsingTemplate.UseVisualStyleBackColor = true;
            this.w_radioButtonUsingTemplate.CheckedChanged += new System.EventHandler(this.w_radioButtonUsingTemplate_CheckedChanged);
            // 
            // w_radioButtonMapTemplates
            // 
            this.w_radioButtonMapTemplates.AutoSize = true;
            this.w_radioButtonMapTemplates.Location = new System.Drawing.Point(59, 152);
            this.w_radioButtonMapTemplates.Name = "w_radioButtonMapTemplates";
            this.w_radioButtonMapTemplates.Size = new System.Drawing.Size(94, 17);
            this.w_radioButtonMapTemplates.TabIndex = 26;
            this.w_radioButtonMapTemplates.TabStop = true;
            this.w_radioButtonMapTemplates.Text = "Map templates";
            this.w_radioButtonMapTemplates.UseVisualStyleBackColor = true;
            // 
            // w_btnMapTemplates
            // 
            this.w_btnMapTemplates.Enabled = false;
            this.w_btnMapTemplates.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnMapTemplates.Location = new System.Drawing.Point(186, 152);
            this.w_btnMapTemplates.Name = "w_btnMapTemplates";
            this.w_btnMapTemplates.Size = new System.Drawing.Size(24, 16);
            this.w_btnMapTemplates.TabIndex = 27;
            this.w_btnMapTemplates.Text = "...";
            this.w_btnMapTemplates.Click += new System.EventHandler(this.w_btnMapTemplates_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(56, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Using template";
            // 
            // w_comboRootTemplate
            // 
            this.w_comboRootTemplate.DisplayMember = "DisplayName";
            this.w_comboRootTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboRootTemplate.FormattingEnabled = true;
            this.w_comboRootTemplate.Location = new System.Drawing.Point(171, 38);
            this.w_comboRootTemplate.Name = "w_comboRootTemplate";
            this.w_comboRootTemplate.Size = new System.Drawing.Size(196, 21);
            this.w_comboRootTemplate.Sorted = true;
            this.w_comboRootTemplate.TabIndex = 24;
            // 
            // w_checkBoxCopyWebPartPage
            // 
            this.w_checkBoxCopyWebPartPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_checkBoxCopyWebPartPage.AutoSize = true;
            this.w_checkBoxCopyWebPartPage.Location = new System.Drawing.Point(25, 322);
            this.w_checkBoxCopyWebPartPage.Name = "w_checkBoxCopyWebPartPage";
            this.w_checkBoxCopyWebPartPage.Size = new System.Drawing.Size(99, 17);
            this.w_checkBoxCopyWebPartPage.TabIndex = 28;
            this.w_checkBoxCopyWebPartPage.Text = "Copy web parts";
            this.w_checkBoxCopyWebPartPage.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyWebPartPage.CheckedChanged += new System.EventHandler(this.On_checkBoxCopyWebPartPage_CheckChanged);
            // 
            // w_btnWebPartPageOptions
            // 
            this.w_btnWebPartPageOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnWebPartPageOptions.Enabled = false;
            this.w_btnWebPartPageOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnWebPartPageOptions.Location = new System.Drawing.Point(186, 321);
            this.w_btnWebPartPageOptions.Name = "w_btnWebPartPageOptions";
            this.w_btnWebPartPageOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnWebPartPageOptions.TabIndex = 29;
            this.w_btnWebPartPageOptions.Text = "...";
            this.w_btnWebPartPageOptions.Click += new System.EventHandler(this.On_btnWebPartPageOptions_Click);
            // 
            // w_cbPermissions
            // 
            this.w_cbPermissions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbPermissions.AutoSize = true;
            this.w_cbPermissions.Location = new System.Drawing.Point(25, 345);
            this.w_cbPermissions.Name = "w_cbPermissions";
            this.w_cbPermissions.Size = new System.Drawing.Size(126, 17);
            this.w_cbPermissions.TabIndex = 30;
            this.w_cbPermissions.Text = "Copy site permissions";
            this.w_cbPermissions.UseVisualStyleBackColor = true;
            this.w_cbPermissions.CheckedChanged += new System.EventHandler(this.On_Permissions_Checked);
            // 
            // w_btnMapListNames
            // 
            this.w_btnMapListNames.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnMapListNames.Location = new System.Drawing.Point(59, 294);
            this.w_btnMapListNames.Name = "w_btnMapListNames";
            this.w_btnMapListNames.Size = new System.Drawing.Size(151, 21);
            this.w_btnMapListNames.TabIndex = 32;
            this.w_btnMapListNames.Text = "Map List Names...";
            this.w_btnMapListNames.UseVisualStyleBackColor = true;
            this.w_btnMapListNames.Click += new System.EventHandler(this.On_MapListNames_Clicked);
            // 
            // w_btnEditListFilters
            // 
            this.w_btnEditListFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnEditListFilters.Location = new System.Drawing.Point(59, 267);
            this.w_btnEditListFilters.Name = "w_btnEditListFilters";
            this.w_btnEditListFilters.Size = new System.Drawing.Size(151, 21);
            this.w_btnEditListFilters.TabIndex = 33;
            this.w_btnEditListFilters.Text = "Edit List Filters...";
            this.w_btnEditListFilters.UseVisualStyleBackColor = true;
            this.w_btnEditListFilters.Click += new System.EventHandler(this.w_btnEditListFilters_Click);
            // 
            // w_cbTheme
            // 
            this.w_cbTheme.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbTheme.AutoSize = true;
            this.w_cbTheme.Location = new System.Drawing.Point(25, 413);
            this.w_cbTheme.Name = "w_cbTheme";
            this.w_cbTheme.Size = new System.Drawing.Size(103, 17);
            this.w_cbTheme.TabIndex = 34;
            this.w_cbTheme.Text = "Apply site theme";
            this.w_cbTheme.UseVisualStyleBackColor = true;
            // 
            // w_cbMasterPage
            // 
            this.w_cbMasterPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbMasterPage.AutoSize = true;
            this.w_cbMasterPage.Location = new System.Drawing.Point(25, 436);
            this.w_cbMasterPage.Name = "w_cbMasterPage";
            this.w_cbMasterPage.Size = new System.Drawing.Size(113, 17);
            this.w_cbMasterPage.TabIndex = 35;
            this.w_cbMasterPage.Text = "Apply master page";
            this.w_cbMasterPage.UseVisualStyleBackColor = true;
            // 
            // w_bSubSiteNameMappings
            // 
            this.w_bSubSiteNameMappings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_bSubSiteNameMappings.Location = new System.Drawing.Point(59, 202);
            this.w_bSubSiteNameMappings.Name = "w_bSubSiteNameMappings";
            this.w_bSubSiteNameMappings.Size = new System.Drawing.Size(151, 21);
            this.w_bSubSiteNameMappings.TabIndex = 36;
            this.w_bSubSiteNameMappings.Text = "Map Child Site Names...";
            this.w_bSubSiteNameMappings.UseVisualStyleBackColor = true;
            this.w_bSubSiteNameMappings.Click += new System.EventHandler(this.w_bSubSiteNameMappings_Click);
            // 
            // w_cbRenameSite
            // 
            this.w_cbRenameSite.AutoSize = true;
            this.w_cbRenameSite.Location = new System.Drawing.Point(59, 65);
            this.w_cbRenameSite.Name = "w_cbRenameSite";
            this.w_cbRenameSite.Size = new System.Drawing.Size(85, 17);
            this.w_cbRenameSite.TabIndex = 37;
            this.w_cbRenameSite.Text = "Rename site";
            this.w_cbRenameSite.UseVisualStyleBackColor = true;
            this.w_cbRenameSite.CheckedChanged += new System.EventHandler(this.w_cbRenameSite_CheckedChanged);
            // 
            // w_cbComprehensiveLinkCorrection
            // 
            this.w_cbComprehensiveLinkCorrection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbComprehensiveLinkCorrection.AutoSize = true;
            this.w_cbComprehensiveLinkCorrection.Location = new System.Drawing.Point(25, 391);
            this.w_cbComprehensiveLinkCorrection.Name = "w_cbComprehensiveLinkCorrect";
            this.w_cbComprehensiveLinkCorrection.Size = new System.Drawing.Size(203, 17);
            this.w_cbComprehensiveLinkCorrection.TabIndex = 38;
            this.w_cbComprehensiveLinkCorrection.Text = "Enable comprehensive link correction";
            this.w_cbComprehensiveLinkCorrection.UseVisualStyleBackColor = true;
            this.w_cbComprehensiveLinkCorrection.CheckedChanged += new System.EventHandler(this.w_cbComprehensiveLinkCorrect_CheckedChanged);
            // 
            // w_btnPermissionsOptions
            // 
            this.w_btnPermissionsOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnPermissionsOptions.Enabled = false;
            this.w_btnPermissionsOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnPermissionsOptions.Location = new System.Drawing.Point(186, 346);
            this.w_btnPermissionsOptions.Name = "w_btnPermissionsOptions";
            this.w_btnPermissionsOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnPermissionsOptions.TabIndex = 39;
            this.w_btnPermissionsOptions.Text = "...";
            this.w_btnPermissionsOptions.Click += new System.EventHandler(this.On_PermissionsOptions_Clicked);
            // 
            // w_btnEditSiteFilters
            // 
            this.w_btnEditSiteFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnEditSiteFilters.Location = new System.Drawing.Point(59, 175);
            this.w_btnEditSiteFilters.Name = "w_btnEditSiteFilters";
            this.w_btnEditSiteFilters.Size = new System.Drawing.Size(151, 21);
            this.w_btnEditSiteFilters.TabIndex = 40;
            this.w_btnEditSiteFilters.Text = "Edit Site Filters...";
            this.w_btnEditSiteFilters.UseVisualStyleBackColor = true;
            this.w_btnEditSiteFilters.Click += new System.EventHandler(this.w_btnEditSiteFilters_Click);
            // 
            // w_cbCopyNavigation
            // 
            this.w_cbCopyNavigation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbCopyNavigation.AutoSize = true;
            this.w_cbCopyNavigation.BackColor = System.Drawing.SystemColors.Control;
            this.w_cbCopyNavigation.Location = new System.Drawing.Point(25, 368);
            this.w_cbCopyNavigation.Name = "w_cbCopyNavigation";
            this.w_cbCopyNavigation.Size = new System.Drawing.Size(141, 17);
            this.w_cbCopyNavigation.TabIndex = 41;
            this.w_cbCopyNavigation.Text = "Copy navigation settings";
            this.w_cbCopyNavigation.UseVisualStyleBackColor = false;
            this.w_cbCopyNavigation.CheckedChanged += new System.EventHandler(this.w_cbCopyNavigation_CheckedChanged);
            // 
            // CopySiteOptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 495);
            this.Controls.Add(this.w_cbCopyNavigation);
            this.Controls.Add(this.w_btnEditSiteFilters);
            this.Controls.Add(this.w_btnPermissionsOptions);
            this.Controls.Add(this.w_cbComprehensiveLinkCorrection);
            this.Controls.Add(this.w_cbRenameSite);
            this.Controls.Add(this.w_bSubSiteNameMappings);
            this.Controls.Add(this.w_cbMasterPage);
            this.Controls.Add(this.w_cbTheme);
            this.Controls.Add(this.w_btnEditListFilters);
            this.Controls.Add(this.w_btnMapListNames);
            this.Controls.Add(this.w_cbPermissions);
            this.Controls.Add(this.w_btnWebPartPageOptions);
            this.Controls.Add(this.w_checkBoxCopyWebPartPage);
            this.Controls.Add(this.w_btnMapTemplates);
            this.Controls.Add(this.w_radioButtonMapTemplates);
            this.Controls.Add(this.w_radioButtonUsingTemplate);
            this.Controls.Add(this.w_comboRootTemplate);
            this.Controls.Add(this.w_checkBoxCreateNewSubSite);
            this.Controls.Add(this.w_btnListOptions);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_comboChildTemplate);
            this.Controls.Add(this.w_checkBoxCopyListContent);
            this.Controls.Add(this.w_checkBoxCopyChild);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CopySiteOptionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Copy Site options";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		#endregion
    }
}
