/*
 * Defines a site copy operation that extends the list copy operation with site-level choices:
 * target templates, site and subsite renaming, list renaming, list and site filters, and flags for
 * permissions, theme, master page, navigation and web part pages. Configure copies the current
 * settings into a CopySiteOptionsDialog, shows it again until any required rename is valid, then
 * copies the results back and saves them as defaults. ToXml/FromXml and
 * ExportSettings/ImportSettings handle the base list settings first or alongside, then a
 * CopySiteSettings element, with each pair covering a different set of attributes. ListIsFiltered
 * and SiteIsFiltered test a list or web against the stored ListFilter and SiteFilter entries,
 * which the nested classes define and serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Brabefen;
using Brabefen.Actions;
using Brabefen.Data;
using Brabefen.DataStructures.Generic;
using Brabefen.Explorer;
using Brabefen.Interfaces;
using Brabefen.SharePoint;
using Brabefen.Utilities;
using Brabefen.ViewPoint.Actions;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Site-level copy operation built on the list copy operation. CopyListSettings, SourceNode,
    /// DestinationContainer, FireChanged, RenameRequired and the base XML methods come from the
    /// base. Most state sits in the fields below and is reached through properties. The two filter
    /// lists and the subsite mappings are also read or replaced through their fields directly.
    /// </summary>
    public class SPCopySiteOperation : SPCopyListOperation
    {
        #region Member Variables
        
        /// <summary>
        /// Exposed as ComprehensiveLinkCorrectionEnabled but stored in XML under the attribute name
        /// BucketCorrect. Its setter raises no change event.
        /// </summary>
        private bool m_bComprehensiveLinkCorrectionEnabled = false;
        /// <summary>
        /// This and the subsite template start from the same template name. Configure replaces them
        /// with the matching objects from the destination's template list. FromXml replaces them
        /// with new SPTemplate objects built from the stored names alone.
        /// </summary>
        private SPTemplate m_selectedTemplate = new SPTemplate("STS#0");
        /// <summary>
        /// Public field behind CreateNewSubSite. Writing it directly skips the FireChanged call
        /// that the property setter makes.
        /// </summary>
        public bool m_bCreateNewSubSite = true;
        private SPTemplate m_selectedSubSiteTemplate = new SPTemplate("STS#0");
        /// <summary>
        /// Stays null until Configure or one of the readers supplies a collection. ToXmlSite and
        /// WriteSiteSettings skip writing it while it is null.
        /// </summary>
        public SPTemplateMappingCollection m_templateMappings = null;
        public bool m_bMapTemplates = true;
        
        private bool m_bCopyChildren               = false;
        private bool m_bCopyListContent            = false;
        private bool m_bAppySiteTheme              = false;
        private bool m_bApplyMasterPage            = false;

        private bool m_bCopyWebPartPage            = true;
        /// <summary>
        /// The nested web part operation starts as a fresh instance. ExportSettings writes its
        /// settings, and the readers pass the ExistingWebPartsAction attribute into it through
        /// FromXml2.
        /// </summary>
        private SPCopyWebPartPageOperation m_CopyWebPartPageOperation = new SPCopyWebPartPageOperation();

        private bool m_bCopyPermissions            = false;
        private bool m_bDeleteExistingPermissions  = true;

        /// <summary>
        /// Created on first read by the ListNameMappings getter, which has no setter, so callers
        /// fill this dictionary in place. Keys are source list names and values are target names.
        /// </summary>
        private Dictionary<string, string> m_dictListNameMappings = null;

        private bool m_bRenameSite             = false;
        /// <summary>
        /// Rename values for the copied site itself. FromXml may replace the whole object, while
        /// Configure writes into the existing one.
        /// </summary>
        private SiteRenameValues m_renameValues = new SiteRenameValues();

        /// <summary>
        /// Per-subsite rename values keyed by source name. Configure replaces the whole dictionary
        /// with the dialog's, and both readers clear and refill it.
        /// </summary>
        private Dictionary<string, SiteRenameValues> m_subSiteNameMappings = new Dictionary<string, SiteRenameValues>();

        /// <summary>
        /// ListIsFiltered and both XML writers read this field directly, so the ListFilters setter
        /// changes what they see.
        /// </summary>
        private List<ListFilter> m_listFilters = new List<ListFilter>();
        private bool m_bIgnoreListFilterCase = false;

        /// <summary>
        /// Typed as a list of ListFilter. The XML writers cast each entry to SiteFilter, so every
        /// entry must be a SiteFilter whenever the settings are written.
        /// </summary>
        private List<ListFilter> m_siteFilters = new List<ListFilter>();
        private bool m_bIgnoreSiteFilterCase = false;

		/// <summary>
		/// This flag and the one below only pass to and from the dialog. None of the XML methods in
		/// this class writes or reads them.
		/// </summary>
		private bool m_bFilterExcludes = true;
        private bool m_bsFilterExcludes = true;

		private bool m_bCopyNavigationSettings = false;

        #endregion
        #region Constructors

        public SPCopySiteOperation() : base()
        {
            // Gives each operation its own list options object. ExportSettings calls
            // CopyListSettings.ExportSettings without a null check, so this must stay non-null.
            this.CopyListSettings = new SPCopyListOptions();
        }

        #endregion
        #region Interface Methods

        /// <summary>
        /// Shows the options dialog and, on OK, stores the chosen settings. It returns false on
        /// cancel, or when the user gives up on a required rename, and true otherwise. The current
        /// values seed the dialog first, so reopening it shows the last choices.
        /// </summary>
        public override bool Configure()
        {   
            ShowNag();
 			
            CopySiteOptionsDialog oDialog      = new CopySiteOptionsDialog(this);

            // Templates come from the destination node's parent site. The cast requires that
            // parent to be an SPWeb, or this line throws.
            oDialog.TargetTemplates = ((SPWeb)DestinationContainer.Node.ParentSite).Templates;

            if (this.SelectedTemplate != null)
            {
                // Looks up the stored template by name among the target's templates. The dialog
                // therefore gets the target's own template object rather than the name-only one
                // that FromXml creates.
                oDialog.SelectedTemplate = new SPTemplateCollection(oDialog.TargetTemplates)[SelectedTemplate.Name];
            }
                        
            // With no subsite template chosen, subsites default to whatever template the dialog
            // selected for the top site.
            if (this.SelectedSubSiteTemplate == null)
            {
                oDialog.SelectedSubSiteTemplate = oDialog.SelectedTemplate;
            }
            else
            {
                oDialog.SelectedSubSiteTemplate = new SPTemplateCollection(oDialog.TargetTemplates)[SelectedSubSiteTemplate.Name];
            }
                        
            
            #region Operation Defaults

            //Set the default values for the current operation
            oDialog.CreateNewSubSite                = this.CreateNewSubSite;
            oDialog.MapTemplates                    = this.MapTemplates;

            oDialog.CopyChildren                    = this.CopyChildren;
            oDialog.CopyListContent                 = this.CopyListContent;
            oDialog.FilterExcludes                  = this.FilterExcludes;
            oDialog.SFilterExcludes                 = this.SFilterExcludes;


            oDialog.ListOptions                     = this.CopyListSettings;

            oDialog.TemplateMappings                = this.TemplateMappings;
            
            oDialog.CopyWebPartPage                 = this.CopyWebPartPage;
            oDialog.CopyWebPartPageOperation        = this.CopyWebPartPageOperation;

            oDialog.CopyPermissions                 = this.CopyPermissions;
            oDialog.DeleteExistingPermissions       = this.DeleteExistingPermissions;

            oDialog.ListNameMappings                = this.ListNameMappings;

            oDialog.ListFilters                     = this.ListFilters;
            oDialog.IgnoreListFilterCase            = this.IgnoreListFilterCase;

            oDialog.SiteFilters                     = this.SiteFilters;
            oDialog.IgnoreSiteFilterCase            = this.IgnoreSiteFilterCase;

            oDialog.ApplySiteTheme                  = this.ApplySiteTheme;
            oDialog.ApplyMasterPage                 = this.ApplyMasterPage;
            oDialog.RenameSite                      = this.RenameSite;
            // RenameValues is read here without a null check, so it must be set before Configure
            // runs.
            oDialog.NewSiteUrlName                  = this.RenameValues.NewSiteUrlName;
            oDialog.NewSiteTitle                    = this.RenameValues.NewSiteTitle;

            oDialog.SubSiteNameMappings             = this.SubSiteNameMappings;
			oDialog.ComprehensiveLinkCorrection     = this.ComprehensiveLinkCorrectionEnabled;
			
            oDialog.AllowRename                     = this.AllowRename;

            oDialog.CopyNavigation                  = this.CopyNavigationSettings;
            
            DialogResult dr = oDialog.ShowDialog();

            // Shows the dialog again while a rename is required and the dialog did not provide
            // one. The loop runs only if the user pressed OK and chose to create a new subsite. It
            // then keeps going when RenameSite is off, or when the new URL name equals the source
            // web's URL name ignoring case. For example, source URLName Projects with new name
            // projects loops. If SourceNode is null or not an SPWeb, only RenameSite being off
            // triggers the loop.
            while(RenameRequired && 
                dr == DialogResult.OK && 
                oDialog.CreateNewSubSite && 
                (!oDialog.RenameSite || 
                (SourceNode != null && SourceNode.Node is SPWeb && 
                oDialog.NewSiteUrlName.ToLower() == ((SPWeb)(SourceNode.Node)).URLName.ToLower())))
            {
                // Choosing Cancel in the warning box returns false before any setting has been
                // copied back.
                if (MessageBox.Show("This site must be renamed during the copy operation. The site's new URL name must be different from it's original URL name.", "Invalid Configuration", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                {
                    return false;
                }

                dr = oDialog.ShowDialog();
            }

            #endregion

            // A cancel on the first dialog, or on any re-shown one, ends here with no settings
            // changed.
            if (dr != DialogResult.OK) return false;

            // The assignments below run between BeginUpdate and EndUpdate. Several setters among
            // them (SelectedTemplate, SelectedSubSiteTemplate, CreateNewSubSite, CopyChildren,
            // CopyListContent) call FireChanged.
            this.BeginUpdate();

                //Now set the operation properties
                SelectedTemplate                = oDialog.SelectedTemplate;
                SelectedSubSiteTemplate         = oDialog.SelectedSubSiteTemplate;
                CreateNewSubSite                = oDialog.CreateNewSubSite;
                MapTemplates                    = oDialog.MapTemplates;

                CopyChildren                    = oDialog.CopyChildren;
                CopyListContent                 = oDialog.CopyListContent;
                this.CopyListSettings           = oDialog.ListOptions;                              
                this.TemplateMappings           = oDialog.TemplateMappings;
                CopyWebPartPage                 = oDialog.CopyWebPartPage;
                CopyWebPartPageOperation        = oDialog.CopyWebPartPageOperation;
                CopyPermissions                 = oDialog.CopyPermissions;
                DeleteExistingPermissions       = oDialog.DeleteExistingPermissions;

                FilterExcludes                  = oDialog.FilterExcludes;
                SFilterExcludes                 = oDialog.SFilterExcludes;

                ApplyMasterPage                 = oDialog.ApplyMasterPage;

                // ListNameMappings has no setter, so its dictionary is emptied and then refilled
                // entry by entry from the dialog's mappings.
                this.ListNameMappings.Clear();
                foreach (string key in oDialog.ListNameMappings.Keys)
                {
                    this.ListNameMappings.Add(key, oDialog.ListNameMappings[key]);
                }

                this.ListFilters                = oDialog.ListFilters;
                this.IgnoreListFilterCase       = oDialog.IgnoreListFilterCase;

                this.SiteFilters                = oDialog.SiteFilters;
                this.IgnoreSiteFilterCase       = oDialog.IgnoreSiteFilterCase;

                ApplySiteTheme                  = oDialog.ApplySiteTheme;
                RenameSite                      = oDialog.RenameSite;
                this.RenameValues.NewSiteUrlName = oDialog.NewSiteUrlName;
                this.RenameValues.NewSiteTitle  = oDialog.NewSiteTitle;

                // SubSiteNameMappings is getter-only, so the backing field itself is replaced with
                // the dialog's dictionary.
                this.m_subSiteNameMappings      = oDialog.SubSiteNameMappings;
                this.ComprehensiveLinkCorrectionEnabled = oDialog.ComprehensiveLinkCorrection;

				this.CopyNavigationSettings     = oDialog.CopyNavigation;

            this.EndUpdate();

            // The operation is marked configured before the defaults are saved, so a failure while
            // saving does not undo it.
            this.m_bConfigured = true;

            // Any exception from saving the defaults is swallowed, and the configuration still
            // counts as successful.
            try
            {
                OperationDefaults.SetDefaults(this);
            }
            catch
            {
            }

            return true;
        }        

        #endregion
        #region Interface Properties

        /// <summary>
        /// The setter raises FireChanged. So do the setters of CreateNewSubSite,
        /// SelectedSubSiteTemplate, CopyChildren and CopyListContent. The other simple properties
        /// in this region change their field silently.
        /// </summary>
        public SPTemplate SelectedTemplate
        {
            get { return m_selectedTemplate; }
            set 
            { 
                m_selectedTemplate = value;
                this.FireChanged();
            }
        }
        public bool CreateNewSubSite
        {
            get { return m_bCreateNewSubSite; }
            set
            {
                this.m_bCreateNewSubSite = value;
                this.FireChanged();
            }
        }

        public bool ComprehensiveLinkCorrectionEnabled
        {
            set 
            { 
                this.m_bComprehensiveLinkCorrectionEnabled = value; 
            }

            get 
            { 
                return this.m_bComprehensiveLinkCorrectionEnabled; 
            }
        }

        public SPTemplate SelectedSubSiteTemplate
        {
            get { return m_selectedSubSiteTemplate; }
            set 
            { 
                m_selectedSubSiteTemplate = value;
                this.FireChanged();
            }
        }
        /// <summary>
        /// Plain pass-through to a public field. A null value makes both writers omit the template
        /// mapping element.
        /// </summary>
        public SPTemplateMappingCollection TemplateMappings
        {
            get { return this.m_templateMappings; }
            set { this.m_templateMappings = value; }
        }
        public bool MapTemplates
        {
            get { return this.m_bMapTemplates; }
            set { this.m_bMapTemplates = value; }
        }

        public bool CopyChildren
        {
            get { return m_bCopyChildren; }
            set 
            { 
                m_bCopyChildren = value;
                this.FireChanged();
            }
        }
        public bool CopyListContent
        {
            get { return m_bCopyListContent; }
            set 
            { 
                m_bCopyListContent = value;
                this.FireChanged();
            }
        }
        public bool ApplySiteTheme
        {
            get { return this.m_bAppySiteTheme; }
            set { this.m_bAppySiteTheme = value; }
        }
        public bool ApplyMasterPage
        {
            get { return this.m_bApplyMasterPage; }
            set { this.m_bApplyMasterPage = value; }
        }

        public bool CopyWebPartPage
        {
            get { return this.m_bCopyWebPartPage; }
            set { this.m_bCopyWebPartPage = value; }
        }
        public SPCopyWebPartPageOperation CopyWebPartPageOperation
        {
            get { return this.m_CopyWebPartPageOperation; }
            set { this.m_CopyWebPartPageOperation = value; }
        }

        public bool DeleteExistingPermissions
        {
            get { return this.m_bDeleteExistingPermissions; }
            set { this.m_bDeleteExistingPermissions = value; }
        }
        public bool CopyPermissions
        {
            get { return this.m_bCopyPermissions; }
            set { this.m_bCopyPermissions = value; }
        }


        /// <summary>
        /// Virtual, getter-only and never null, because the first read creates an empty dictionary.
        /// The readers fill it with Dictionary.Add, which throws on a repeated source name.
        /// </summary>
        public virtual Dictionary<string, string> ListNameMappings
        {
            get 
            {
                if (this.m_dictListNameMappings == null)
                {
                    this.m_dictListNameMappings = new Dictionary<string, string>();
                }
                return this.m_dictListNameMappings;
            }
        }

        public bool RenameSite
        {
            get { return this.m_bRenameSite; }
            set { this.m_bRenameSite = value; }
        }

        /// <summary>
        /// Settable, unlike the subsite mappings. ToXmlSite skips a null value, but Configure reads
        /// through it without a check.
        /// </summary>
        public SiteRenameValues RenameValues
        {
            get { return this.m_renameValues; }
            set { this.m_renameValues = value; }
        }

        /// <summary>
        /// Getter-only. Configure swaps the underlying field directly, and the readers clear and
        /// refill the existing dictionary.
        /// </summary>
        public Dictionary<string, SiteRenameValues> SubSiteNameMappings
        {
            get { return this.m_subSiteNameMappings; }
        }

        public List<ListFilter> ListFilters
        {       
            get { return this.m_listFilters; }
            set { this.m_listFilters = value; }
        }
        public List<ListFilter> SiteFilters
        {
            get { return this.m_siteFilters; }
            set { this.m_siteFilters = value; }
        }
        public bool IgnoreListFilterCase
        {
            get { return this.m_bIgnoreListFilterCase; }
            set { this.m_bIgnoreListFilterCase = value; }
        }
        public bool IgnoreSiteFilterCase
        {
            get { return this.m_bIgnoreSiteFilterCase; }
            set { this.m_bIgnoreSiteFilterCase = value; }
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

        public bool CopyNavigationSettings
        {
            get
            {
                return m_bCopyNavigationSettings;
            }
            set
            {
                m_bCopyNavigationSettings = value;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns true on the first stored filter that matches, so the filters combine as OR, and
        /// an empty filter list gives false. Name tests compare the SPNode name with the filter
        /// value's text, both lowercased when IgnoreListFilterCase is set. For example, the list
        /// Shared Documents with filter List name starts with shared matches only when case is
        /// ignored. Filter types not named in the switch never match.
        /// </summary>
        public bool ListIsFiltered(SPList list)
        {
            string sListName = ((SPNode)list).Name;

            if (this.IgnoreListFilterCase)
            {
                sListName = sListName.ToLower();
            }

            foreach (ListFilter filter in this.m_listFilters)
            {
                // Every filter value is turned into text first, including DateTime values, whose
                // text the date test then does not use.
                string sValue = filter.FilterObject.ToString();
                if (this.IgnoreListFilterCase)
                {
                    sValue = sValue.ToLower();
                }

                // The case labels repeat the ListFilterType strings as literals because static
                // readonly fields cannot be case labels. A change to one of those strings must be
                // made here as well.
                switch (filter.FilterType)
                {
                    case "List name equals":
                        
                        if (sListName == sValue)
                        {
                            return true;
                        }
                        break;
                    
                    case "List name contains":

                        if (sListName.Contains(sValue))
                        {
                            return true;
                        }
                        break;
                    
                    case "List name starts with":

                        if (sListName.StartsWith(sValue))
                        {
                            return true;
                        }
                        break;
                    
                    case "List name ends with":

                        if (sListName.EndsWith(sValue))
                        {
                            return true;
                        }
                        break;

                    // Applies only when FilterObject holds a DateTime, which FromXml produces only
                    // for this type with parseable text. A string value under this type never
                    // matches. The comparison is strict, so a list modified exactly at the
                    // criterion does not match.
                    case "List last modified before":
                        
                        if (filter.FilterObject is DateTime)
                        {
                            DateTime criteria = (DateTime)filter.FilterObject;

                            if (list.Properties.DateModified.CompareTo(criteria) < 0)
                            {
                                return true;
                            }
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same first-match OR logic as ListIsFiltered, but over SiteFilters. Title
        /// filters test the node name and URL filters test URLName, and both sides are lowercased
        /// when IgnoreSiteFilterCase is set. Example: URLName HR-Archive with filter Site URL name
        /// ends with and value Archive, case ignored, compares hr-archive with archive and returns
        /// true. An empty list returns false.
        /// </summary>
        public bool SiteIsFiltered(SPWeb web)
        {
            string sSiteUrlName = web.URLName;
            string sSiteTitle   = ((SPNode)web).Name;

            if (this.IgnoreSiteFilterCase)
            {
                sSiteUrlName = sSiteUrlName.ToLower();
                sSiteTitle   = sSiteTitle.ToLower();
            }

            foreach (ListFilter filter in this.SiteFilters)
            {
                string sValue = filter.FilterObject.ToString();
                if (this.IgnoreSiteFilterCase)
                {
                    sValue = sValue.ToLower();
                }

                // SiteFilterType values are const, so they can serve directly as case labels,
                // unlike the list filter types.
                switch (filter.FilterType)
                {
                    case SiteFilter.SiteFilterType.TitleContains:
                        if (sSiteTitle.Contains(sValue))
                        {
                            return true;
                        }
                        break;

                    case SiteFilter.SiteFilterType.TitleEndsWith:
                        if (sSiteTitle.EndsWith(sValue))
                        {
                            return true;
                        }
                        break;

                    case SiteFilter.SiteFilterType.TitleEqual:
                        if (sSiteTitle.Equals(sValue))
                        {
                            return true;
                        }
                        break;

                    case SiteFilter.SiteFilterType.TitleStartsWith:
                        if (sSiteTitle.StartsWith(sValue))
                        {
                            return true;
                        }
                        break;

                    case SiteFilter.SiteFilterType.URLContains:
                        if (sSiteUrlName.Contains(sValue))
                        {
                            return true;
                        }
                        break;

                    case SiteFilter.SiteFilterType.URLEndsWith:
                        if (sSiteUrlName.EndsWith(sValue))
                        {
                            return true;
                        }
                        break;
                    
                    case SiteFilter.SiteFilterType.URLEqual:
                        if (sSiteUrlName.Equals(sValue))
                        {
                            return true;
                        }
                        break;
                    
                    case SiteFilter.SiteFilterType.URLStartsWith:
                        if (sSiteUrlName.StartsWith(sValue))
                        {
                            return true;
                        }
                        break;
                }
            }

            return false;
        }
       

        /// <summary>
        /// Writes a CopyOperation element of type CopySite holding the base list settings followed
        /// by the CopySiteSettings element. FromXml looks for that element directly under the node
        /// it is given.
        /// </summary>
        public override void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopySite");

            ToXmlList(xmlWriter);
            ToXmlSite(xmlWriter);
            
            xmlWriter.WriteEndElement();
        }
        /// <summary>
        /// Null rename values are written as empty attributes, so after a round trip they come back
        /// as empty strings rather than null.
        /// </summary>
        private void ToXmlSiteRenameValues(SiteRenameValues values, System.Xml.XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("SiteRenameValues");
            xmlWriter.WriteAttributeString("NewSiteUrlName", (values.NewSiteUrlName == null ? "" : values.NewSiteUrlName));
            xmlWriter.WriteAttributeString("NewSiteTitle", (values.NewSiteTitle == null ? "" : values.NewSiteTitle));
            xmlWriter.WriteEndElement();
        }
        /// <summary>
        /// Expects a SiteRenameValues element. A missing attribute leaves the matching field null.
        /// </summary>
        private SiteRenameValues FromXmlSiteRenameValues(XmlNode node)
        {
            SiteRenameValues values = new SiteRenameValues();

            if (node.Attributes["NewSiteUrlName"] != null)
            {
                values.NewSiteUrlName = node.Attributes["NewSiteUrlName"].Value;
            }
            if (node.Attributes["NewSiteTitle"] != null)
            {
                values.NewSiteTitle = node.Attributes["NewSiteTitle"].Value;
            }

            return values;
        }

        /// <summary>
        /// Full form of the site settings. It includes the template names, RenameSite and the
        /// site's own rename values, which WriteSiteSettings leaves out. Booleans are written with
        /// bool.ToString as True or False, which bool.Parse in the readers accepts.
        /// </summary>
        protected void ToXmlSite(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CopySiteSettings");
            if (this.SelectedTemplate != null)
            {
                xmlWriter.WriteAttributeString("SelectedTemplate", this.SelectedTemplate.Name);
            }

            if (this.SelectedSubSiteTemplate != null)
            {
                xmlWriter.WriteAttributeString("SelectedSubSiteTemplate", this.SelectedSubSiteTemplate.Name);
            }

            xmlWriter.WriteAttributeString("CopyChildren", this.CopyChildren.ToString());
            xmlWriter.WriteAttributeString("CopyListContent", this.CopyListContent.ToString());
            xmlWriter.WriteAttributeString("MapTemplates", this.MapTemplates.ToString());
            xmlWriter.WriteAttributeString("CreateNewSubSite", this.CreateNewSubSite.ToString());
            xmlWriter.WriteAttributeString("CopyWebPartPage", this.CopyWebPartPage.ToString());
            xmlWriter.WriteAttributeString("CopyPermissions", this.CopyPermissions.ToString());
            xmlWriter.WriteAttributeString("DeleteExistingPermissions", this.DeleteExistingPermissions.ToString());
            xmlWriter.WriteAttributeString("ApplySiteTheme", this.ApplySiteTheme.ToString());
            xmlWriter.WriteAttributeString("ApplyMasterPage", this.ApplyMasterPage.ToString());
            // Only the web part operation's ExistingWebPartsAction goes into this element. FromXml
            // hands that attribute back to the same nested operation.
            xmlWriter.WriteAttributeString("ExistingWebPartsAction", this.CopyWebPartPageOperation.ExistingWebPartsAction.ToString());
            xmlWriter.WriteAttributeString("RenameSite", this.RenameSite.ToString());
            // The link correction flag is stored as BucketCorrect, and both readers look for that
            // same attribute name.
            xmlWriter.WriteAttributeString("BucketCorrect", this.ComprehensiveLinkCorrectionEnabled.ToString());
            xmlWriter.WriteAttributeString("CopyNavigationSettings", this.CopyNavigationSettings.ToString());

            if (this.RenameValues != null)
            {
                this.ToXmlSiteRenameValues(this.RenameValues, xmlWriter);
            }

            if (this.SubSiteNameMappings != null)
            {
                xmlWriter.WriteStartElement("SubSiteNameMappings");
                // Each mapping becomes a SubSiteMapping element with the source name and a single
                // SiteRenameValues child. The readers take that child as the mapping's first child
                // node.
                foreach (KeyValuePair<string, SiteRenameValues> map in this.SubSiteNameMappings)
                {
                    xmlWriter.WriteStartElement("SubSiteMapping");
                    xmlWriter.WriteAttributeString("SourceName", map.Key);
                    this.ToXmlSiteRenameValues(map.Value, xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            if (this.TemplateMappings != null) this.TemplateMappings.ToXml(xmlWriter);

            // The list mappings and both filter collections are always written, even when empty.
            // Reading them back therefore clears any previous entries.
            xmlWriter.WriteStartElement("ListNameMappingCollection");
            foreach (string oldname in this.ListNameMappings.Keys)
            {
                xmlWriter.WriteStartElement("ListNameMapping");

                    xmlWriter.WriteAttributeString("SourceName", oldname);
                    xmlWriter.WriteAttributeString("TargetName", this.ListNameMappings[oldname]);
                
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("ListFilterCollection");
            xmlWriter.WriteAttributeString("IgnoreCase", this.IgnoreListFilterCase.ToString());
            foreach (ListFilter filter in this.m_listFilters) filter.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("SiteFilterCollection");
            xmlWriter.WriteAttributeString("IgnoreCase", this.IgnoreSiteFilterCase.ToString());
            // The foreach casts each entry to SiteFilter, so a plain ListFilter placed in
            // SiteFilters makes this line throw InvalidCastException.
            foreach (SiteFilter filter in this.m_siteFilters) filter.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the base settings first, then the optional CopySiteSettings child that ToXmlSite
        /// writes. A missing attribute or element leaves the current value untouched, so a partial
        /// element is layered on top of the existing settings. Boolean attributes use bool.Parse,
        /// which throws FormatException on any text other than true or false in some letter case.
        /// </summary>
        public override void FromXml(XmlNode node)
        {
            base.FromXml(node);

            XmlNode siteOptionsNode = node.SelectSingleNode("./CopySiteSettings");

            #region Load Sitelevel Copy Options

            if (siteOptionsNode != null)
            {
                XmlNode siteNode = null;

                #region Single Attributes

                siteNode = siteOptionsNode.Attributes["SelectedTemplate"];
                if (siteNode != null)
                {
                    // Only the name is kept here. Configure later looks up the target's matching
                    // template object by this name.
                    SelectedTemplate = new SPTemplate(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["SelectedSubSiteTemplate"];
                if (siteNode != null)
                {
                    SelectedSubSiteTemplate = new SPTemplate(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CopyChildren"];
                if (siteNode != null)
                {
                    CopyChildren = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CopyListContent"];
                if (siteNode != null)
                {
                    CopyListContent = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["MapTemplates"];
                if (siteNode != null)
                {
                    MapTemplates = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CreateNewSubSite"];
                if (siteNode != null)
                {
                    CreateNewSubSite = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CopyWebPartPage"];
                if (siteNode != null)
                {
                    CopyWebPartPage = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["ExistingWebPartsAction"];
                if (siteNode != null)
                {
                    // The attribute node itself is passed to the web part operation, which parses
                    // the value.
                    this.CopyWebPartPageOperation.FromXml2(siteNode);
                }
                siteNode = siteOptionsNode.Attributes["CopyPermissions"];
                if (siteNode != null)
                {
                    CopyPermissions = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["DeleteExistingPermissions"];
                if (siteNode != null)
                {
                    DeleteExistingPermissions = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["ApplySiteTheme"];
                if (siteNode != null)
                {
                    ApplySiteTheme = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["ApplyMasterPage"];
                if (siteNode != null)
                {
                    ApplyMasterPage = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["RenameSite"];
                if (siteNode != null)
                {
                    RenameSite = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["BucketCorrect"];
                if (siteNode != null)
                {
                    this.ComprehensiveLinkCorrectionEnabled = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CopyNavigationSettings"];
                if (siteNode != null)
                {
                    this.CopyNavigationSettings = bool.Parse(siteNode.Value);
                }
                #endregion
                // The site's own rename values are replaced as a new object only when the element
                // is present.
                siteNode = siteOptionsNode.SelectSingleNode("./SiteRenameValues");
                if (siteNode != null)
                {
                    this.RenameValues = this.FromXmlSiteRenameValues(siteNode);
                }

                XmlNodeList subsiteMapNodes = siteOptionsNode.SelectNodes("./SubSiteNameMappings/SubSiteMapping");
                // The subsite map is cleared only when at least one SubSiteMapping exists, so an
                // empty mappings element keeps the old entries. The list mappings below behave
                // differently. Mappings without SourceName or without a child are skipped, and a
                // repeated SourceName makes Add throw.
                if (subsiteMapNodes != null && subsiteMapNodes.Count > 0)
                {
                    this.SubSiteNameMappings.Clear();

                    foreach (XmlNode mapNode in subsiteMapNodes)
                    {
                        if (mapNode.Attributes["SourceName"] != null)
                        {
                            String oldName = mapNode.Attributes["SourceName"].Value;
                            if (mapNode.ChildNodes.Count > 0)
                            {
                                this.SubSiteNameMappings.Add(
                                    oldName, 
                                    this.FromXmlSiteRenameValues(mapNode.ChildNodes[0]));
                            }
                        }
                    }
                }
                
                siteNode = siteOptionsNode.SelectSingleNode("./TemplateMappingCollection");
                if (siteNode != null)
                {
                    // Built from the XML alone here, whereas ImportSettings first binds the
                    // collection to the source and destination sites.
                    TemplateMappings = new SPTemplateMappingCollection(siteNode);
                }

                siteNode = siteOptionsNode.SelectSingleNode("./ListNameMappingCollection");
                if (siteNode != null)
                {
                    this.ListNameMappings.Clear();

                    // Every ListNameMapping needs both SourceName and TargetName, or the Value
                    // access throws. A repeated source name makes Add throw.
                    foreach (XmlNode mapNode in siteNode.SelectNodes("./ListNameMapping"))
                    {
                        string oldName = mapNode.Attributes["SourceName"].Value;
                        string newName = mapNode.Attributes["TargetName"].Value;
                        this.ListNameMappings.Add(oldName, newName);
                    }
                }

                siteNode = siteOptionsNode.SelectSingleNode("./ListFilterCollection");
                if (siteNode != null)
                {
                    // IgnoreCase changes only when the attribute parses as a boolean. Otherwise
                    // the current setting stays.
                    bool ignoreCase = false;
                    if (siteNode.Attributes["IgnoreCase"] != null)
                    {
                        ignoreCase = false;
                        if (bool.TryParse(siteNode.Attributes["IgnoreCase"].Value, out ignoreCase))
                        {
                            this.IgnoreListFilterCase = ignoreCase;
                        }
                    }
                    // The old filters are dropped whenever the collection element exists, even if
                    // it has no children.
                    m_listFilters .Clear();
                    if (siteNode.ChildNodes != null)
                    {
                        // Each child with no FilterType attribute, or with one of the list filter
                        // types, becomes a ListFilter. Any other type, such as a site filter type,
                        // is dropped.
                        foreach (System.Xml.XmlNode filterNode in siteNode.ChildNodes)
                        {
                            System.Xml.XmlNode filterTypeNode = filterNode.Attributes["FilterType"];
                            if (filterTypeNode == null || ListFilter.ListFilterType.IsFilterType(filterTypeNode.InnerText))
                            {
                                ListFilter filter = new ListFilter();
                                filter.FromXml(filterNode);                                    
                                this.m_listFilters.Add(filter);
                            }
                       }
                    }
                }
                siteNode = siteOptionsNode.SelectSingleNode("./SiteFilterCollection");
                if (siteNode != null)
                {
                    bool ignoreCase = false;
                    if (siteNode.Attributes["IgnoreCase"] != null)
                    {
                        ignoreCase = false;
                        if (bool.TryParse(siteNode.Attributes["IgnoreCase"].Value, out ignoreCase))
                        {
                            this.IgnoreSiteFilterCase = ignoreCase;
                        }
                    }
                    m_siteFilters.Clear();
                    if (siteNode.ChildNodes != null)
                    {
                        // Mirrors the list filter loop, keeping only children that carry no
                        // FilterType or one of the site filter types.
                        foreach (System.Xml.XmlNode filterNode in siteNode.ChildNodes)
                        {
                            System.Xml.XmlNode filterTypeNode = filterNode.Attributes["FilterType"];
                            if (filterTypeNode == null || SiteFilter.SiteFilterType.IsFilterType(filterTypeNode.InnerText))
                            {
                                SiteFilter filter = new SiteFilter();
                                filter.FromXml(filterNode);
                                this.m_siteFilters.Add(filter);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Export form of CopySiteSettings, read by ImportSettings. It has the same flags as
        /// ToXmlSite but omits the template names, RenameSite and the site's own rename values.
        /// TemplateMappings is written before the subsite mappings.
        /// </summary>
        protected void WriteSiteSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CopySiteSettings");

            xmlWriter.WriteAttributeString("CopyChildren", this.CopyChildren.ToString());
            xmlWriter.WriteAttributeString("CopyListContent", this.CopyListContent.ToString());
            xmlWriter.WriteAttributeString("MapTemplates", this.MapTemplates.ToString());
            xmlWriter.WriteAttributeString("CreateNewSubSite", this.CreateNewSubSite.ToString());
            xmlWriter.WriteAttributeString("CopyWebPartPage", this.CopyWebPartPage.ToString());
            xmlWriter.WriteAttributeString("CopyPermissions", this.CopyPermissions.ToString());
            xmlWriter.WriteAttributeString("DeleteExistingPermissions", this.DeleteExistingPermissions.ToString());
            xmlWriter.WriteAttributeString("ApplySiteTheme", this.ApplySiteTheme.ToString());
            xmlWriter.WriteAttributeString("ApplyMasterPage", this.ApplyMasterPage.ToString());
            xmlWriter.WriteAttributeString("ExistingWebPartsAction", this.CopyWebPartPageOperation.ExistingWebPartsAction.ToString());
            xmlWriter.WriteAttributeString("BucketCorrect", this.ComprehensiveLinkCorrectionEnabled.ToString());
            xmlWriter.WriteAttributeString("CopyNavigationSettings", this.CopyNavigationSettings.ToString());

            if (this.TemplateMappings != null) this.TemplateMappings.ToXml(xmlWriter);
            
            if (this.SubSiteNameMappings != null)
            {
                xmlWriter.WriteStartElement("SubSiteNameMappings");
                foreach (KeyValuePair<string, SiteRenameValues> map in this.SubSiteNameMappings)
                {
                    xmlWriter.WriteStartElement("SubSiteMapping");
                    xmlWriter.WriteAttributeString("SourceName", map.Key);
                    this.ToXmlSiteRenameValues(map.Value, xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            
            xmlWriter.WriteStartElement("ListNameMappingCollection");
            foreach (string oldname in this.ListNameMappings.Keys)
            {
                xmlWriter.WriteStartElement("ListNameMapping");

                    xmlWriter.WriteAttributeString("SourceName", oldname);
                    xmlWriter.WriteAttributeString("TargetName", this.ListNameMappings[oldname]);
                
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("ListFilterCollection");
            xmlWriter.WriteAttributeString("IgnoreCase", this.IgnoreListFilterCase.ToString());
            foreach (ListFilter filter in this.m_listFilters) filter.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();
            
            xmlWriter.WriteStartElement("SiteFilterCollection");
            xmlWriter.WriteAttributeString("IgnoreCase", this.IgnoreSiteFilterCase.ToString());
            foreach (SiteFilter filter in this.m_siteFilters) filter.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a CopySite CopyOperation element holding the site settings, then the list options
        /// and web part page options inside it. CopyListSettings must be non-null.
        /// </summary>
        public override void ExportSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CopyOperation");
            xmlWriter.WriteAttributeString("Type", "CopySite");

            WriteSiteSettings(xmlWriter);
            this.CopyListSettings.ExportSettings(xmlWriter);

            if (this.CopyWebPartPageOperation != null) this.CopyWebPartPageOperation.ExportSettings(xmlWriter);
            
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Counterpart of ExportSettings: the base import runs first, then the same
        /// optional-attribute reading as FromXml. Unlike FromXml, it reads neither template names
        /// nor rename values. It keeps the nested web part operation's CopyWebPart flag in step
        /// with CopyWebPartPage and binds the template mappings to live sites.
        /// </summary>
        public override void ImportSettings(XmlNode node)
        {
            base.ImportSettings(node);
            XmlNode siteOptionsNode = node.SelectSingleNode("./CopySiteSettings");

            #region Load Sitelevel Copy Options

            if (siteOptionsNode != null)
            {
                XmlNode siteNode = null;

                #region Single Attributes

                siteNode = siteOptionsNode.Attributes["CopyChildren"];
                if (siteNode != null)
                {
                    CopyChildren = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CopyListContent"];
                if (siteNode != null)
                {
                    CopyListContent = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["MapTemplates"];
                if (siteNode != null)
                {
                    MapTemplates = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CreateNewSubSite"];
                if (siteNode != null)
                {
                    CreateNewSubSite = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["CopyWebPartPage"];
                if (siteNode != null)
                {
                    CopyWebPartPage = bool.Parse(siteNode.Value);
                    // Copies the flag into the nested web part operation as well, which FromXml
                    // does not do.
                    this.CopyWebPartPageOperation.CopyWebPart = CopyWebPartPage;
                }
                siteNode = siteOptionsNode.Attributes["ExistingWebPartsAction"];
                if (siteNode != null)
                {
                    this.CopyWebPartPageOperation.FromXml2(siteNode);
                }
                siteNode = siteOptionsNode.Attributes["CopyPermissions"];
                if (siteNode != null)
                {
                    CopyPermissions = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["DeleteExistingPermissions"];
                if (siteNode != null)
                {
                    DeleteExistingPermissions = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["ApplySiteTheme"];
                if (siteNode != null)
                {
                    ApplySiteTheme = bool.Parse(siteNode.Value);
                }
                siteNode = siteOptionsNode.Attributes["ApplyMasterPage"];
                if (siteNode != null)
                {
                    ApplyMasterPage = bool.Parse(siteNode.Value);
                }

                siteNode = siteOptionsNode.Attributes["BucketCorrect"];

                if (siteNode != null)
                {
                    this.ComprehensiveLinkCorrectionEnabled = bool.Parse(siteNode.Value);
                }

                siteNode = siteOptionsNode.Attributes["CopyNavigationSettings"];

                if (siteNode != null)
                {
                    this.CopyNavigationSettings = bool.Parse(siteNode.Value);
                }
                #endregion
            
                XmlNodeList subsiteMapNodes = siteOptionsNode.SelectNodes("./SubSiteNameMappings/SubSiteMapping");
                if (subsiteMapNodes != null && subsiteMapNodes.Count > 0)
                {
                    // As in FromXml, existing entries survive unless at least one SubSiteMapping
                    // is present, and a repeated SourceName makes Add throw.
                    this.SubSiteNameMappings.Clear();

                    foreach (XmlNode mapNode in subsiteMapNodes)
                    {
                        if (mapNode.Attributes["SourceName"] != null)
                        {
                            String oldName = mapNode.Attributes["SourceName"].Value;
                            if (mapNode.ChildNodes.Count > 0)
                            {
                                this.SubSiteNameMappings.Add(
                                    oldName, 
                                    this.FromXmlSiteRenameValues(mapNode.ChildNodes[0]));
                            }
                        }
                    }
                }
                
                siteNode = siteOptionsNode.SelectSingleNode("./TemplateMappingCollection");
                if (siteNode != null)
                {
                    // Requires SourceNode and DestinationContainer to be set. The collection is
                    // created from their parent sites, and MapFromXml then applies the stored
                    // pairs to it.
                    TemplateMappings = new SPTemplateMappingCollection(
                        this.SourceNode.Node.ParentSite, 
                        this.DestinationContainer.Node.ParentSite);
                    TemplateMappings.MapFromXml(siteNode);
                }

                siteNode = siteOptionsNode.SelectSingleNode("./ListNameMappingCollection");
                if (siteNode != null)
                {
                    this.ListNameMappings.Clear();

                    // Both attributes are required on every entry, and repeated source names
                    // throw, just as in FromXml.
                    foreach (XmlNode mapNode in siteNode.SelectNodes("./ListNameMapping"))
                    {
                        string oldName = mapNode.Attributes["SourceName"].Value;
                        string newName = mapNode.Attributes["TargetName"].Value;
                        this.ListNameMappings.Add(oldName, newName);
                    }
                }

                // Filter collections are read exactly as in FromXml: IgnoreCase only if it parses,
                // then clear, then keep children of a matching type or with no type.
                siteNode = siteOptionsNode.SelectSingleNode("./ListFilterCollection");
                if (siteNode != null)
                {
                    bool ignoreCase = false;
                    if (siteNode.Attributes["IgnoreCase"] != null)
                    {
                        ignoreCase = false;
                        if (bool.TryParse(siteNode.Attributes["IgnoreCase"].Value, out ignoreCase))
                        {
                            this.IgnoreListFilterCase = ignoreCase;
                        }
                    }
                    m_listFilters .Clear();
                    if (siteNode.ChildNodes != null)
                    {
                        foreach (System.Xml.XmlNode filterNode in siteNode.ChildNodes)
                        {
                            System.Xml.XmlNode filterTypeNode = filterNode.Attributes["FilterType"];
                            if (filterTypeNode == null || ListFilter.ListFilterType.IsFilterType(filterTypeNode.InnerText))
                            {
                                ListFilter filter = new ListFilter();
                                filter.FromXml(filterNode);                                    
                                this.m_listFilters.Add(filter);
                            }
                       }
                    }
                }
                siteNode = siteOptionsNode.SelectSingleNode("./SiteFilterCollection");
                if (siteNode != null)
                {
                    bool ignoreCase = false;
                    if (siteNode.Attributes["IgnoreCase"] != null)
                    {
                        ignoreCase = false;
                        if (bool.TryParse(siteNode.Attributes["IgnoreCase"].Value, out ignoreCase))
                        {
                            this.IgnoreSiteFilterCase = ignoreCase;
                        }
                    }
                    m_siteFilters.Clear();
                    if (siteNode.ChildNodes != null)
                    {
                        foreach (System.Xml.XmlNode filterNode in siteNode.ChildNodes)
                        {
                            System.Xml.XmlNode filterTypeNode = filterNode.Attributes["FilterType"];
                            if (filterTypeNode == null || SiteFilter.SiteFilterType.IsFilterType(filterTypeNode.InnerText))
                            {
                                SiteFilter filter = new SiteFilter();
                                filter.FromXml(filterNode);
                                this.m_siteFilters.Add(filter);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Fixed key string for this operation type. Configure passes the whole operation to
        /// OperationDefaults.SetDefaults after the dialog closes with OK.
        /// </summary>
        public override string DefaultsKey
        {
            get { return "CopySiteDefaults"; }
        }
        #endregion

        /// <summary>
        /// Plain holder for a new URL name and title. ToString returns the URL name, which may be
        /// null.
        /// </summary>
        public class SiteRenameValues
        {
            public string NewSiteUrlName;
            public string NewSiteTitle;

            public override string ToString()
            {
                return this.NewSiteUrlName;
            }
        }

        /// <summary>
        /// One list filter: FilterType names the test and FilterObject holds the value.
        /// FilterObject is usually a string and a DateTime only for the last-modified type. It is
        /// serialized as an element with FilterType and FilterObject attributes.
        /// </summary>
        public class ListFilter : IXmlable
        {
            #region FieldMap Type

            /// <summary>
            /// Known list filter type strings. They are the text stored in XML and shown by
            /// ToString, and ListIsFiltered repeats them as case labels.
            /// </summary>
            public static class ListFilterType
            {
                public static readonly string Equal      = "List name equals";
                public static readonly string Contains   = "List name contains";
                public static readonly string StartsWith = "List name starts with";
                public static readonly string EndsWith   = "List name ends with";
                public static readonly string OlderThan  = "List last modified before";

                /// <summary>
                /// Exact, case-sensitive match against the five list type strings. The readers use
                /// it to drop filter elements of other kinds.
                /// </summary>
                public static bool IsFilterType(string filter)
                {
                    if (filter == Equal ||
                        filter == Contains ||
                        filter == StartsWith ||
                        filter == EndsWith ||
                        filter == OlderThan)
                    {
                        return true;
                    }

                    return false;
                }
            }

            #endregion
            #region Member Variables

            /// <summary>
            /// Starts as the name-equals test. SiteFilter's constructor replaces this default.
            /// </summary>
            public string FilterType   = ListFilterType.Equal;
            public Object FilterObject = "";

            #endregion
            #region Constructor

            public ListFilter() : base()
            {
            }

            #endregion
            #region Methods

            /// <summary>
            /// FilterType is read before FilterObject because the date conversion depends on the
            /// newly read type. Text that parses as a date under the last-modified type becomes a
            /// DateTime. Everything else stays a string, including date-like text under a name
            /// test. Absent attributes keep their current values.
            /// </summary>
            public virtual void FromXml(XmlNode node)
            {
                XmlNode attrNode = node.Attributes["FilterType"];
                
                if (attrNode != null)
                {
                    this.FilterType = attrNode.InnerText;
                }
                attrNode = node.Attributes["FilterObject"];
                if (attrNode != null)
                {
                    // TryParse overwrites this initial value whether or not it succeeds.
                    DateTime override_datetime = DateTime.Today;

                    if (DateTime.TryParse(attrNode.InnerText, out override_datetime) && FilterType == ListFilterType.OlderThan)
                    {
                        this.FilterObject = override_datetime;
                    }
                    else
                    {
                        this.FilterObject = attrNode.InnerText;
                    }
                }
            }
            public void FromXml(string sXml)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With the resolver cleared, LoadXml does not fetch external entities or DTDs
                // while parsing.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(sXml);
                // Passes the root element, so the FilterType lookup is made on the filter element.
                this.FromXml(xmlDoc.DocumentElement);
            }
            public virtual void ToXml(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement("ListFilter");

                    xmlWriter.WriteAttributeString("FilterType", this.FilterType);
                    // The value is written with ToString, so a DateTime is written as text. It
                    // becomes a DateTime again on reading only if DateTime.TryParse accepts it and
                    // the type is the last-modified test.
                    xmlWriter.WriteAttributeString("FilterObject", this.FilterObject.ToString());

                xmlWriter.WriteEndElement();
            }
            /// <summary>
            /// Builds an indented XML string of this filter by writing through an XmlTextWriter
            /// into a StringBuilder, then returns the builder's text.
            /// </summary>
            public string ToXml()
            {
                StringBuilder sb = new StringBuilder(100);
                TextWriter writer = new StringWriter(sb);
                XmlTextWriter xmlWriter = new XmlTextWriter(writer);
                xmlWriter.Formatting = Formatting.Indented;

                    this.ToXml(xmlWriter);

                return sb.ToString();
            }
            /// <summary>
            /// Returns false for every argument.
            /// </summary>
            public bool IsEqual(IXmlable xmlAble)
            {
                return false;
            }
            /// <summary>
            /// Gives the type and value joined by a colon, for example List name contains: Archive.
            /// </summary>
            public override string ToString()
            {
                return (this.FilterType + ": " + this.FilterObject);
            }
            
            #endregion
        }

        /// <summary>
        /// Site variant of the filter, with the same fields and the inherited reader. It uses the
        /// eight site title and URL name types and writes its own element name. Its types never
        /// equal the last-modified type, so the inherited FromXml leaves its value a string.
        /// </summary>
        public class SiteFilter : ListFilter
        {
            #region FieldMap Type
            public static class SiteFilterType
            {
                public const string TitleEqual      = "Site title equals"; 
                public const string TitleContains   = "Site title contains";
                public const string TitleStartsWith = "Site title starts with";
                public const string TitleEndsWith   = "Site title ends with";

                public const string URLEqual      = "Site URL name equals";
                public const string URLContains   = "Site URL name contains";
                public const string URLStartsWith = "Site URL name starts with";
                public const string URLEndsWith   = "Site URL name ends with";

                /// <summary>
                /// Exact match against the eight site types. The readers keep only SiteFilter
                /// children that carry one of these types or no type at all.
                /// </summary>
                public static bool IsFilterType(string filter)
                {
                    if (
                        filter == TitleEqual ||
                        filter == TitleContains ||
                        filter == TitleStartsWith ||
                        filter == TitleEndsWith ||
                        filter == URLEqual ||
                        filter == URLContains ||
                        filter == URLStartsWith ||
                        filter == URLEndsWith)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            #endregion

            #region Constructor

            public SiteFilter() : base()
            {
                // Runs after the base constructor sets the list default, so a new site filter
                // starts as a title-equals test.
                FilterType = SiteFilterType.TitleEqual;
            }
            #endregion
            #region Methods

            /// <summary>
            /// Writes the same two attributes as the base class, under a SiteFilter element name.
            /// </summary>
            public override void ToXml(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement("SiteFilter");

                    xmlWriter.WriteAttributeString("FilterType", this.FilterType);
                    xmlWriter.WriteAttributeString("FilterObject", this.FilterObject.ToString());

                xmlWriter.WriteEndElement();
            }

            #endregion
        }
    }
}
