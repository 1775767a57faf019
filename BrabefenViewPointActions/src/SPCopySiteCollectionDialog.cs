/*
 * Collects the settings for copying a site collection in a modal WinForms dialog. The embedded
 * SPCreateSiteCollectionControl holds the new collection's own settings, and the rest of the form
 * adds copy options for child sites, templates, lists, web parts, permissions, filters, themes,
 * master pages and link correction. Callers set the properties before showing the dialog and read
 * them afterwards: most booleans are check boxes, while list options, filters, mappings,
 * permission deletion and gallery settings live in fields edited through sub-dialogs.
 * UpdateSiteCopyUI recomputes enabled states and bold button fonts on Load, on check changes and
 * after sub-dialog OKs, and it reads ParentOperation's TargetServer, SourceNode and
 * DestinationContainer, so the parent operation must supply them before the form loads.
 */
namespace Brabefen.ViewPoint.Actions
{
    using Brabefen.SharePoint;
    using Brabefen.SharePoint.Widgets;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;

    public partial class SPCopySiteCollectionDialog : Form
    {
        /// <summary>
        /// Kept in a field so the same delegate instance that was subscribed to the control's
        /// LanguageChanged event is available later.
        /// </summary>
        private CollectionChangeEventHandler m_LanguageChanged;
        private SPCopySiteCollectionOperation m_parentOperation;
        /// <summary>
        /// Has no initializer, so it must be assigned through TemplateMappings before the getter is
        /// read or a language change arrives, because both dereference it.
        /// </summary>
        private SPTemplateMappingCollection m_templateMappings;
        private bool m_bIgnoreListFilterCase;
        private bool m_bIgnoreSiteFilterCase;
        private IContainer components;
        private SPCreateSiteCollectionControl w_createSiteControl;
        private Button w_btnCancel;
        private Button w_btnOK;
        private CheckBox w_cbPermissions;
        private Button w_btnWebPartPageOptions;
        private CheckBox w_checkBoxCopyWebPartPage;
        private Button w_btnMapTemplates;
        private RadioButton w_radioButtonMapTemplates;
        private RadioButton w_radioButtonUsingTemplate;
        private Button w_btnListOptions;
        private ComboBox w_comboChildTemplate;
        private CheckBox w_checkBoxCopyListContent;
        private CheckBox w_checkBoxCopyChild;
        private GroupBox w_gbSiteCopyOptions;
        /// <summary>
        /// Edited through the Map List Names sub-dialog; a non-empty map makes that button bold.
        /// </summary>
        private Dictionary<string, string> m_ListNameMappings = new Dictionary<string, string>();
        private SPCopyListOptions m_listOptions = new SPCopyListOptions();
        private SPCopyWebPartPageOperation m_CopyWebPartPageOperation = new SPCopyWebPartPageOperation();
        /// <summary>
        /// Defaults to true and is only changed through the permissions sub-dialog on OK.
        /// </summary>
        private bool m_bDeleteExistingPermissions = true;
        private Button w_btnMapListNames;
        private Button w_btnEditIgnoreList;
        /// <summary>
        /// Returned live by ListFilters and replaced wholesale when the list filter sub-dialog
        /// closes with OK.
        /// </summary>
        private List<SPCopySiteOperation.ListFilter> m_listFilters = new List<SPCopySiteOperation.ListFilter>();
        /// <summary>
        /// Holds only SiteFilter instances, because the SiteFilters setter drops every other filter
        /// type.
        /// </summary>
        private List<SPCopySiteOperation.SiteFilter> m_siteFilters = new List<SPCopySiteOperation.SiteFilter>();
        private CheckBox w_cbApplySiteTheme;
        private CheckBox w_cbCopyMasterPages;
        private CheckBox w_cbMasterPage;
        private Button w_btnMasterPageGalleryOptions;
        private Button w_btnPermissionsOptions;
        private CheckBox w_cbComprehensiveLinkCorrection;
        private Button w_btnEditSiteFilters;
        /// <summary>
        /// Never replaced: the PagesGallerySettings setter copies flags into this instance, and the
        /// gallery options button configures this same object.
        /// </summary>
        private SPCopyPagesGalleryOperation m_CopyPagesGallerySettings = new SPCopyPagesGalleryOperation();

        public SPCopySiteCollectionDialog(SPCopySiteCollectionOperation parent)
        {
            // Must run first, because it creates w_createSiteControl, which the handler is then
            // attached to.
            this.InitializeComponent();
            this.m_LanguageChanged = new CollectionChangeEventHandler(this.On_CreateSiteControl_LanguageChanged);
            this.w_createSiteControl.LanguageChanged += this.m_LanguageChanged;
            this.m_parentOperation = parent;
        }

        public SPCopySiteCollectionOperation ParentOperation
        {
            get
            {
                return this.m_parentOperation;
            }
        }

        /// <summary>
        /// Stored on the embedded control; LoadUI on Load and SaveUI on OK work from it, so set it
        /// before the dialog is shown.
        /// </summary>
        public SPCreateSiteCollectionSettings SiteCollectionSettings
        {
            get
            {
                return this.w_createSiteControl.Settings;
            }
            set
            {
                this.w_createSiteControl.Settings = value;
            }
        }

        /// <summary>
        /// The getter copies the combo's current items; the setter skips hidden and root-web-only
        /// templates, so five templates with two hidden come back as three, and because the combo
        /// is sorted the order can differ from the input.
        /// </summary>
        public SPTemplate[] TargetTemplates
        {
            get
            {
                SPTemplate[] templates = new SPTemplate[this.w_comboChildTemplate.Items.Count];
                this.w_comboChildTemplate.Items.CopyTo(templates, 0);
                return templates;
            }
            set
            {
                // Clearing the items also drops the current selection, which is why the language
                // handler captures the selected name before calling this setter.
                this.w_comboChildTemplate.Items.Clear();
                foreach (SPTemplate template in value)
                {
                    if (!template.IsHidden && !template.IsRootWebOnly)
                    {
                        this.w_comboChildTemplate.Items.Add(template);
                    }
                }
            }
        }

        /// <summary>
        /// The getter hands out the live dictionary, while the setter copies every entry into the
        /// existing one, so the object identity never changes.
        /// </summary>
        public Dictionary<string, string> ListNameMappings
        {
            get
            {
                return this.m_ListNameMappings;
            }
            set
            {
                this.m_ListNameMappings.Clear();
                foreach (string key in value.Keys)
                {
                    this.m_ListNameMappings.Add(key, value[key]);
                }
            }
        }

        /// <summary>
        /// Cloning on both sides keeps the caller's collection and the dialog's collection
        /// independent, so editing one does not alter the other.
        /// </summary>
        public SPTemplateMappingCollection TemplateMappings
        {
            get
            {
                return this.m_templateMappings.Clone();
            }
            set
            {
                this.m_templateMappings = value.Clone();
            }
        }

        public SPTemplate SelectedSubSiteTemplate
        {
            get
            {
                return (SPTemplate) this.w_comboChildTemplate.SelectedItem;
            }
            set
            {
                this.w_comboChildTemplate.SelectedItem = value;
            }
        }

        /// <summary>
        /// Both radio buttons are set explicitly, so assigning false leaves Using template checked
        /// rather than neither button checked.
        /// </summary>
        public bool MapTemplates
        {
            get
            {
                return this.w_radioButtonMapTemplates.Checked;
            }
            set
            {
                this.w_radioButtonMapTemplates.Checked = value;
                this.w_radioButtonUsingTemplate.Checked = !value;
            }
        }

        public bool CopyChildren
        {
            get
            {
                return this.w_checkBoxCopyChild.Checked;
            }
            set
            {
                this.w_checkBoxCopyChild.Checked = value;
            }
        }

        public bool CopyListContent
        {
            get
            {
                return this.w_checkBoxCopyListContent.Checked;
            }
            set
            {
                this.w_checkBoxCopyListContent.Checked = value;
            }
        }

        public SPCopyListOptions ListOptions
        {
            get
            {
                return this.m_listOptions;
            }
            set
            {
                this.m_listOptions = value;
            }
        }

        public bool CopyWebPartPage
        {
            get
            {
                return this.w_checkBoxCopyWebPartPage.Checked;
            }
            set
            {
                this.w_checkBoxCopyWebPartPage.Checked = value;
            }
        }

        /// <summary>
        /// Yields null whenever the web part check box is unchecked; the options button is only
        /// enabled while it is checked, so its handler receives the stored operation.
        /// </summary>
        public SPCopyWebPartPageOperation CopyWebPartPageOperation
        {
            get
            {
                if (!this.CopyWebPartPage)
                {
                    return null;
                }
                return this.m_CopyWebPartPageOperation;
            }
            set
            {
                this.m_CopyWebPartPageOperation = value;
            }
        }

        public bool CopyPermissions
        {
            get
            {
                return this.w_cbPermissions.Checked;
            }
            set
            {
                this.w_cbPermissions.Checked = value;
            }
        }

        public bool DeleteExistingPermissions
        {
            get
            {
                return this.m_bDeleteExistingPermissions;
            }
            set
            {
                this.m_bDeleteExistingPermissions = value;
            }
        }

        /// <summary>
        /// The setter builds new filter objects carrying each FilterObject and FilterType, so later
        /// additions to the caller's list do not reach this dialog.
        /// </summary>
        public List<SPCopySiteOperation.ListFilter> ListFilters
        {
            get
            {
                return this.m_listFilters;
            }
            set
            {
                this.m_listFilters.Clear();
                foreach (SPCopySiteOperation.ListFilter filter in value)
                {
                    SPCopySiteOperation.ListFilter copy = new SPCopySiteOperation.ListFilter();
                    copy.FilterObject = filter.FilterObject;
                    copy.FilterType = filter.FilterType;
                    this.m_listFilters.Add(copy);
                }
            }
        }

        public bool IgnoreListFilterCase
        {
            get
            {
                return this.m_bIgnoreListFilterCase;
            }
            set
            {
                this.m_bIgnoreListFilterCase = value;
            }
        }

        /// <summary>
        /// The getter builds a fresh list on every call, upcasting each SiteFilter; the setter
        /// keeps only SiteFilter items, so a list of three holding one plain ListFilter stores two.
        /// </summary>
        public List<SPCopySiteOperation.ListFilter> SiteFilters
        {
            get
            {
                List<SPCopySiteOperation.ListFilter> filters = new List<SPCopySiteOperation.ListFilter>();
                foreach (SPCopySiteOperation.SiteFilter filter in this.m_siteFilters)
                {
                    filters.Add(filter);
                }
                return filters;
            }
            set
            {
                this.m_siteFilters.Clear();
                foreach (SPCopySiteOperation.ListFilter filter in value)
                {
                    if (filter is SPCopySiteOperation.SiteFilter)
                    {
                        SPCopySiteOperation.SiteFilter copy = new SPCopySiteOperation.SiteFilter();
                        copy.FilterObject = filter.FilterObject;
                        copy.FilterType = filter.FilterType;
                        this.m_siteFilters.Add(copy);
                    }
                }
            }
        }

        public bool IgnoreSiteFilterCase
        {
            get
            {
                return this.m_bIgnoreSiteFilterCase;
            }
            set
            {
                this.m_bIgnoreSiteFilterCase = value;
            }
        }

        public bool ApplySiteTheme
        {
            get
            {
                return this.w_cbApplySiteTheme.Checked;
            }
            set
            {
                this.w_cbApplySiteTheme.Checked = value;
            }
        }

        public bool ApplyMasterPage
        {
            get
            {
                return this.w_cbMasterPage.Checked;
            }
            set
            {
                this.w_cbMasterPage.Checked = value;
            }
        }

        /// <summary>
        /// The check is only applied while the box is enabled, so setting true on a disabled box
        /// leaves it unchecked.
        /// </summary>
        public bool CopyMasterPageGallery
        {
            get
            {
                return this.w_cbCopyMasterPages.Checked;
            }
            set
            {
                this.w_cbCopyMasterPages.Checked = value && this.w_cbCopyMasterPages.Enabled;
            }
        }

        public bool ComprehensiveLinkCorrection
        {
            get
            {
                return this.w_cbComprehensiveLinkCorrection.Checked;
            }
            set
            {
                this.w_cbComprehensiveLinkCorrection.Checked = value;
            }
        }

        /// <summary>
        /// Copies the three flags instead of keeping the given object, so the instance used by the
        /// gallery options button stays the same.
        /// </summary>
        public SPCopyPagesGalleryOperation PagesGallerySettings
        {
            get
            {
                return this.m_CopyPagesGallerySettings;
            }
            set
            {
                this.m_CopyPagesGallerySettings.CopyMasterPages = value.CopyMasterPages;
                this.m_CopyPagesGallerySettings.CopyPageLayouts = value.CopyPageLayouts;
                this.m_CopyPagesGallerySettings.CopyResources = value.CopyResources;
            }
        }

        private void On_btnListOptions_Click(object sender, EventArgs e)
        {
            // No list is passed, only the destination container's node; the dialog's result is not
            // checked and nothing is read back from it afterwards.
            SPCopyListOptionsDialog dialog = new SPCopyListOptionsDialog((SPList) null, this.ParentOperation.DestinationContainer.Node, true);
            dialog.Options = this.ListOptions;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Wired to Click rather than CheckedChanged, so setting CopyListContent in code does not
        /// refresh the UI until the next UpdateSiteCopyUI call, such as on Load.
        /// </summary>
        private void On_checkBoxCopyListContent_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateSiteCopyUI();
        }

        /// <summary>
        /// Also wired to Click, so assigning CopyChildren in code changes no enabled states until
        /// UpdateSiteCopyUI runs again.
        /// </summary>
        private void w_checkBoxCopyChild_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateSiteCopyUI();
        }

        private void On_checkBoxCopyWebPartPage_CheckChanged(object sender, EventArgs e)
        {
            this.UpdateSiteCopyUI();
        }

        private void On_MapListNames_Clicked(object sender, EventArgs e)
        {
            SPListNameMappingDialog dialog = new SPListNameMappingDialog();
            dialog.Mappings = this.ListNameMappings;
            // On OK the mappings are copied back and the UI is refreshed so the button's bold
            // state follows whether any mapping remains.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.ListNameMappings = dialog.Mappings;
                this.UpdateSiteCopyUI();
            }
        }

        private void On_Permissions_Checked(object sender, EventArgs e)
        {
            // Wired to CheckedChanged, so this also fires when CopyPermissions is set in code.
            this.w_btnPermissionsOptions.Enabled = this.w_cbPermissions.Checked;
        }

        /// <summary>
        /// Derives every dependent control state from the current check boxes and stored settings;
        /// it is safe to call repeatedly because it only assigns values.
        /// </summary>
        private void UpdateSiteCopyUI()
        {
            // Master page gallery copying is allowed only when the target server and the source's
            // parent site both report a version beginning with 12; the cast throws if TargetServer
            // is not an SPSite.
            this.w_cbCopyMasterPages.Enabled = ((SPSite) this.ParentOperation.TargetServer).SharePointVersion.StartsWith("12") && this.ParentOperation.SourceNode.Node.ParentSite.SharePointVersion.StartsWith("12");
            this.w_radioButtonUsingTemplate.Enabled = this.w_checkBoxCopyChild.Checked;
            this.w_radioButtonMapTemplates.Enabled = this.w_checkBoxCopyChild.Checked;
            // The template combo is usable only when child sites are copied in Using template
            // mode, and the map button only in Map templates mode.
            this.w_comboChildTemplate.Enabled = this.w_checkBoxCopyChild.Checked & this.w_radioButtonUsingTemplate.Checked;
            this.w_btnMapTemplates.Enabled = this.w_checkBoxCopyChild.Checked & this.w_radioButtonMapTemplates.Checked;
            this.w_btnListOptions.Enabled = this.w_checkBoxCopyListContent.Checked;
            this.w_btnMapListNames.Enabled = this.w_checkBoxCopyListContent.Checked;
            this.w_btnWebPartPageOptions.Enabled = this.w_checkBoxCopyWebPartPage.Checked;
            // Disabled only when the destination site is a portal whose version begins with 6; any
            // other destination keeps the option available.
            this.w_cbComprehensiveLinkCorrection.Enabled = !this.ParentOperation.DestinationContainer.Node.ParentSite.IsPortal || !this.ParentOperation.DestinationContainer.Node.ParentSite.SharePointVersion.StartsWith("6");
            // Clears the check whenever the option is disabled, so a hidden choice is never
            // reported through ComprehensiveLinkCorrection.
            this.w_cbComprehensiveLinkCorrection.Checked = this.w_cbComprehensiveLinkCorrection.Enabled ? this.w_cbComprehensiveLinkCorrection.Checked : false;
            // Bold text marks buttons whose sub-dialogs hold settings; SiteFilters never returns
            // null, so its check rests on the count.
            if ((this.SiteFilters != null) && (this.SiteFilters.Count > 0))
            {
                Font boldFont = new Font(this.w_btnEditSiteFilters.Font, FontStyle.Bold);
                this.w_btnEditSiteFilters.Font = boldFont;
            }
            else
            {
                Font font2 = new Font(this.w_btnEditSiteFilters.Font, FontStyle.Regular);
                this.w_btnEditSiteFilters.Font = font2;
            }
            if ((this.m_listFilters != null) && (this.m_listFilters.Count > 0))
            {
                Font font3 = new Font(this.w_btnEditIgnoreList.Font, FontStyle.Bold);
                this.w_btnEditIgnoreList.Font = font3;
            }
            else
            {
                Font font4 = new Font(this.w_btnEditIgnoreList.Font, FontStyle.Regular);
                this.w_btnEditIgnoreList.Font = font4;
            }
            if ((this.ListNameMappings != null) && (this.ListNameMappings.Count > 0))
            {
                Font font5 = new Font(this.w_btnMapListNames.Font, FontStyle.Bold);
                this.w_btnMapListNames.Font = font5;
            }
            else
            {
                Font font6 = new Font(this.w_btnMapListNames.Font, FontStyle.Regular);
                this.w_btnMapListNames.Font = font6;
            }
        }

        private void w_btnOK_Click(object sender, EventArgs e)
        {
            // SaveUI runs first, so problems in the site collection settings are reported before
            // the template check; setting DialogResult to None keeps the form open.
            if (!this.w_createSiteControl.SaveUI())
            {
                base.DialogResult = DialogResult.None;
            }
            else if ((this.CopyChildren && (this.SelectedSubSiteTemplate == null)) && !this.MapTemplates)
            {
                this.w_comboChildTemplate.Focus();
                MessageBox.Show("You must select a template", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                base.DialogResult = DialogResult.None;
            }
        }

        private void w_radioButtonUsingTemplate_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateSiteCopyUI();
        }

        private void w_btnMapTemplates_Click(object sender, EventArgs e)
        {
            try
            {
                TemplateMappingDialog dialog = new Brabefen.SharePoint.Widgets.TemplateMappingDialog();
                // The dialog receives a clone, so cancelling leaves the stored mappings untouched;
                // on OK its DataSource is stored directly without another clone.
                dialog.DataSource = this.TemplateMappings;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.m_templateMappings = dialog.DataSource;
                }
            }
            catch (Exception exception)
            {
                // Any failure while building or showing the mapping dialog is reported in a
                // message box instead of propagating out of the click handler.
                MessageBox.Show($"Error mapping templates: {exception.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void On_btnWebPartPageOptions_Click(object sender, EventArgs e)
        {
            SPCopyWebPartPageOptionsDialog dialog = new SPCopyWebPartPageOptionsDialog();
            // Seeds the sub-dialog with the operation's current action so it opens showing the
            // existing choice.
            dialog.ExistingWebPartsAction = this.CopyWebPartPageOperation.ExistingWebPartsAction;
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The new action is applied by round-tripping the operation's exported settings
                // XML, patching ExistingWebPartsAction and importing the document element back; if
                // that element is absent, the settings are re-imported unchanged.
                string xml = this.CopyWebPartPageOperation.ExportSettings();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode node = doc.DocumentElement;
                XmlNode actionNode = node.SelectSingleNode("./ExistingWebPartsAction");
                if (actionNode != null)
                {
                    actionNode.InnerText = dialog.ExistingWebPartsAction.ToString();
                }
                this.CopyWebPartPageOperation.ImportSettings(node);
            }
        }

        private void On_CreateSiteControl_LanguageChanged(object sender, CollectionChangeEventArgs e)
        {
            // Only SPLanguage elements are handled; any other change element is ignored.
            if (e.Element is SPLanguage)
            {
                SPLanguage element = (SPLanguage) e.Element;
                // The selected name must be captured before TargetTemplates is reassigned, because
                // that setter clears the combo and its selection.
                string selectedTemplateName = (this.SelectedSubSiteTemplate != null) ? this.SelectedSubSiteTemplate.Name : null;
                this.TargetTemplates = element.TemplateArray;
                // Reselects the template with the same name in the new language's list, so the
                // user's choice survives a language switch when the name exists there.
                this.SelectedSubSiteTemplate = new SPTemplateCollection(this.TargetTemplates)[selectedTemplateName];
                // Keeps the template mappings aligned with the language now chosen on the
                // create-site control.
                this.m_templateMappings.LCID = element.LCID.ToString();
            }
        }

        private void SPCopySiteCollectionDialog_Load(object sender, EventArgs e)
        {
            // LoadUI fills the embedded control before UpdateSiteCopyUI computes the dependent
            // states.
            this.w_createSiteControl.LoadUI();
            this.UpdateSiteCopyUI();
        }

        private void w_btnEditIgnoreList_Click(object sender, EventArgs e)
        {
            // The sub-dialog is given the live list; on OK its result list replaces the field
            // outright and the button's bold state is refreshed.
            SPEditListFiltersDialog dlg = new SPEditListFiltersDialog(this.ListFilters);
            dlg.IgnoreCase = this.IgnoreListFilterCase;
            DialogResult dr = dlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                this.m_listFilters = dlg.ListFilters;
                this.IgnoreListFilterCase = dlg.IgnoreCase;
                this.UpdateSiteCopyUI();
            }
        }

        private void w_btnEditSiteFilters_Click(object sender, EventArgs e)
        {
            // The extra true argument opens the editor for site filters; on OK the result passes
            // through the SiteFilters setter, which keeps only SiteFilter items.
            SPEditListFiltersDialog dlg = new SPEditListFiltersDialog(this.SiteFilters, true);
            dlg.IgnoreCase = this.IgnoreSiteFilterCase;
            DialogResult dr = dlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                this.SiteFilters = dlg.ListFilters;
                this.IgnoreSiteFilterCase = dlg.IgnoreCase;
                this.UpdateSiteCopyUI();
            }
        }

        private void On_btnPageGallery_Click(object sender, EventArgs e)
        {
            // Configures the stored gallery settings object in place; false is passed as its only
            // argument.
            this.PagesGallerySettings.Configure(false);
        }

        private void On_cbCopyMasterPages_Checked(object sender, EventArgs e)
        {
            this.w_btnMasterPageGalleryOptions.Enabled = this.w_cbCopyMasterPages.Checked;
        }

        private void On_cbCopyMasterPageGallery_Enabled(object sender, EventArgs e)
        {
            // Reassigning the current value re-runs the setter's enabled check, so disabling the
            // box also unchecks it, while enabling it leaves it as it was.
            this.CopyMasterPageGallery = this.CopyMasterPageGallery;
        }

        private void On_PermissionsOptions_Clicked(object sender, EventArgs e)
        {
            SPCopyPermissionsSubactionDialog dlg = new SPCopyPermissionsSubactionDialog();
            // The sub-dialog starts from the stored choice, and the value is written back only on
            // OK, so Cancel keeps the previous setting.
            dlg.DeleteExistingPermissions = this.DeleteExistingPermissions;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.DeleteExistingPermissions = dlg.DeleteExistingPermissions;
            }
        }
    }
}
