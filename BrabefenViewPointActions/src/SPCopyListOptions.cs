/*
 * Holds the settings for copying a SharePoint list or selected list items, and moves them into and
 * out of XML in two shapes. GetOptions builds a default instance and optionally loads saved
 * settings into it through ImportSettings. It then shows license notices and an options dialog,
 * and returns null when the user cancels or the license blocks item-level copying. ToXml and
 * FromXml carry the full state, including filters and rename settings, and Clone round-trips
 * through them; ExportSettings and ImportSettings carry a smaller set without those fields.
 * FilterItem applies the nested ItemFilter rules to one list item, and lazily created web part and
 * workflow sub-objects are written into by several setters and readers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

using Brabefen.Actions;
using Brabefen.Data;
using Brabefen.Permissions;
using Brabefen.SharePoint;

using Brabefen.Licensing;


namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Defaults come from the field initializers. Most copy switches start true, and fields
    /// declared in the Fields region start false or null. Settings that no serializer writes, such
    /// as CopyPortalListing and ShowUI, are never restored from XML.
    /// </summary>
    public class SPCopyListOptions : IXmlable, IDefaultable
   {
        /// <summary>
        /// Passes no saved settings, so the dialog is handed an instance holding only the
        /// field-initializer defaults.
        /// </summary>
        public static SPCopyListOptions GetOptions(SPCopyListOperation operation)
        {
            return GetOptions(operation, null);
        }

        /// <summary>
        /// Returns the configured options, or null when the license blocks the operation or the
        /// dialog ends with anything but OK, so callers must test for null. The settings string,
        /// when given, must be XML whose root element directly contains the option elements,
        /// because ImportSettings reads only the root's direct children for most fields.
        /// </summary>
        public static SPCopyListOptions GetOptions(SPCopyListOperation operation, string settings)
        {
            SPCopyListOptions opts = new SPCopyListOptions();

            // Settings are loaded before the instance is handed to a dialog, so the dialog
            // receives the saved values rather than the bare defaults.
            if (settings != null)
                opts.ImportSettings(settings);

            // Selected-item copies and whole-list copies get different license handling and
            // different dialogs. Only the evaluation license on this item-level path stops the
            // call outright.
            if (operation is SPCopySelectedOperation)
            {
                if (MLLicenseProvider.LicenseType == "Evaluation")
                {
                    System.Windows.Forms.MessageBox.Show(
                        @"Item level copying is not available in evaluation version", "Sorry",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    // The caller gets the same null it would get from a cancelled dialog, and no
                    // dialog is shown.
                    return null;
                }
                else if (MLLicenseProvider.LicenseType == "Partner")
                {
                    // The partner notice is informational only; execution falls through to the
                    // dialog below.
                    System.Windows.Forms.MessageBox.Show(
                        @"This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@vendor.example.", "Partner License Info",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }

                // The item dialog is given no destination node, unlike the list dialog in the
                // other branch.
                SPCopyItemsOptionsDialog optsDlg = new SPCopyItemsOptionsDialog(null, null, true);
                optsDlg.Options = opts;
                System.Windows.Forms.DialogResult res = optsDlg.ShowDialog();
                // Any result other than OK, such as Cancel or closing the window, discards the
                // options object entirely.
                if (res != System.Windows.Forms.DialogResult.OK)
                    opts = null;
            }
            else
            {
                // Here the evaluation license only triggers a warning, and the code still
                // continues to the dialog.
                if (MLLicenseProvider.LicenseType == "Evaluation")
                {
                    System.Windows.Forms.MessageBox.Show(
                        @"You are using an evaluation license. Only 50% of list items may be copied at one time using an evaluation license.", "", 
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
                else if (MLLicenseProvider.LicenseType == "Partner")
                {
                    System.Windows.Forms.MessageBox.Show(
                        @"This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@vendor.example.", "Partner License Info",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
                // Reads operation.DestinationContainer.Node, so operation must be non-null and
                // have a destination container. A null operation also lands in this branch,
                // because the `is` test above is false for null.
                SPCopyListOptionsDialog umcsd = new SPCopyListOptionsDialog(null, operation.DestinationContainer.Node, true);
                umcsd.Options = opts;
                System.Windows.Forms.DialogResult result = umcsd.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                    opts = null;
            }

            return opts;
        }		

        #region Member Variables

        /// <summary>
        /// These switches default to true. FilterExcludes and FilterIgnoresCase below also default
        /// to true, so a fresh filter list removes matching items and ignores case.
        /// </summary>
        bool m_bPreserveIDs = true;
        bool m_bOverWriteExisting = true;
        /// <summary>
        /// Protected, so subclasses can read or set the content-type switch directly without going
        /// through the property.
        /// </summary>
        protected bool m_bCopyContentTypes = true;
        bool m_bIncludeItems = true;
        bool m_bShowUI = true;
        bool m_bCopyWebParts = true;
        private bool m_bDeleteExistingPermissions = true;
        /// <summary>
        /// Never reassigned. The Filters setter refills this same list, so Filters never returns
        /// null and ToXml always writes a FilterCollection element.
        /// </summary>
        private List<ItemFilter> m_filters = new List<ItemFilter>();
        /// <summary>
        /// Starts empty and is only ever replaced with a new array, never with null. ToXml and
        /// ExportSettings therefore always write an IgnoreColumnsCollection element.
        /// </summary>
        private string[] m_ignoreColumns = new string[] { };
        /// <summary>
        /// When true, a matching filter removes the item. When false, an item is kept only if it
        /// matches every filter; see FilterItem.
        /// </summary>
        private bool m_bFilterExcludes = true;
        private bool m_bFilterIgnoresCase = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Both sub-option objects exist from construction, so FromXml and ImportSettings can load
        /// into them directly. If either property is later set to null, those loads fail whenever
        /// the XML has the matching element, and the serializers skip that element.
        /// </summary>
        public SPCopyListOptions()
       {
           m_viewOptions = new SPCopyViewOptions();
           m_bAlertOptions = new SPCopyAlertOptions();
       }

        #endregion

        #region Properties

        /// <summary>
        /// Null until set or loaded. When FromXml or ImportSettings finds a PropertyMapper element,
        /// it replaces any existing mapper with a new one.
        /// </summary>
        public PropertyMapperSP PropertyMapper
        {
            get { return m_propertyMapper; }
            set { m_propertyMapper = value; }
        }
        public bool CopyPortalListing
        {
            get { return m_bCopyPortalListing; }
            set { m_bCopyPortalListing = value; }
        }

        public bool HaltOnError
        {
            get { return m_bHaltOnError; }
            set { m_bHaltOnError = value; }
        }

        public bool OverWriteExisting
        {
            get { return m_bOverWriteExisting; }
            set { m_bOverWriteExisting = value; }
        }
               
        public bool CopyNewAndUpdated
        {
            get { return m_bCopyNewAndUpdated; }
            set { m_bCopyNewAndUpdated = value; }
        }

        public bool CopyContentTypes
        {
            get { return m_bCopyContentTypes; }
            set { m_bCopyContentTypes = value; }
        }

        public bool Append
        {
            get { return m_bAppend; }
            set { m_bAppend = value; }
        }

        public bool CopyVersions
        {
            get { return m_bCopyVersions; }
            set { m_bCopyVersions = value; }
        }

        public SPCopyViewOptions ViewOptions
        {
            get { return m_viewOptions; }
            set { m_viewOptions = value; }
        }

        public SPCopyAlertOptions AlertOptions
        {
            get { return m_bAlertOptions; }
            set { m_bAlertOptions = value; }
        }

        public bool PreserveIDs
        {
            get { return m_bPreserveIDs; }
            set { m_bPreserveIDs = value; }
        }

        public bool PreserveDocLibIDs
        {
            get { return m_bPreserveDocLibIDs; }
            set { m_bPreserveDocLibIDs = value; }
        }

        public bool IncludeItems
        {
            get { return m_bIncludeItems; }
            set { m_bIncludeItems = value; }
        }

        public bool CompareColumns
        {
            get { return m_bCompareColumns; }
            set { m_bCompareColumns = value; }
        }

        /// <summary>
        /// Null until set or loaded. Loading always builds a new SPListTemplate from the XML node
        /// and drops the previous one.
        /// </summary>
        public SPListTemplate ListTemplate
        {
            get { return m_template; }
            set { m_template = value; }
        }

        public bool ShowUI
        {
            get { return m_bShowUI; }
            set { m_bShowUI = value; }
        }

        public bool Publish
        {
            get { return m_bPublish; }
            set { m_bPublish = value; }
        }

        /// <summary>
        /// The flag lives in two places: this field and CopyWebPart on the web part page operation.
        /// The setter updates both, creating the operation if needed. Writing m_bCopyWebParts
        /// directly would leave the two out of step.
        /// </summary>
        public bool CopyWebParts
        {
            get { return m_bCopyWebParts; }
            set
            {
                m_bCopyWebParts = value;
                CopyWebPartPageOperation.CopyWebPart = value;
            }
        }

        /// <summary>
        /// Created on first read, so callers and serializers never see null. Assigning null only
        /// means the next read creates a fresh default operation.
        /// </summary>
        public SPCopyWebPartPageOperation CopyWebPartPageOperation
        {
            get
            {
                if (m_CopyWebPartPageOperation == null)
                    m_CopyWebPartPageOperation = new SPCopyWebPartPageOperation();

                return m_CopyWebPartPageOperation;
            }
            set { m_CopyWebPartPageOperation = value; }
        }

        /// <summary>
        /// Uses the same lazy creation, so this getter never returns null. As a result, the
        /// WorkflowSettings element is always written by ToXml and ExportSettings.
        /// </summary>
        public SPUpdateWorkflowSettings WorkflowSettings
        {
            get
            {
                if (m_workflowSettings == null)
                    m_workflowSettings = new SPUpdateWorkflowSettings();

                return m_workflowSettings;
            }
            set
            {
                m_workflowSettings = value;
            }
        }
        

        public bool CopyPermissions {get{return m_bCopyPermissions;}set{m_bCopyPermissions = value;}}

        public bool DeleteExistingPermissions { get { return m_bDeleteExistingPermissions; } set { m_bDeleteExistingPermissions = value; } }

        public bool RenameList
        {
            get { return m_bRenameList; }
            set { m_bRenameList = value; }
        }

        public string NewListName
        {
            get { return m_sNewListName; }
            set { m_sNewListName = value; }
        }
        
        /// <summary>
        /// The getter returns the live list, so adding to it changes this instance. The setter
        /// copies each filter's three fields into new ItemFilter objects, so the caller's filters
        /// stay separate. A null value leaves the list empty.
        /// </summary>
        public List<ItemFilter> Filters
        {
            get
            {
                return m_filters;
            }
            set 
            {
                m_filters.Clear();
                if (value != null)
                {
                    foreach (ItemFilter filter in value)
                    {
                        ItemFilter clone = new ItemFilter();
                        clone.FilterValue = filter.FilterValue;
                        clone.FilterCondition = filter.FilterCondition;
                        clone.FilterColumn = filter.FilterColumn;
                        
                        m_filters.Add(clone);
                    }
                }
            }
        }

        /// <summary>
        /// The getter hands out the stored array itself. The setter copies into a new array, so
        /// value must be non-null, since its Length is read, and later edits to the caller's array
        /// do not reach this instance.
        /// </summary>
        public string[] IgnoreColumnNames
        {
            get { return m_ignoreColumns; }
            set
            {
                m_ignoreColumns = new string[value.Length];
                value.CopyTo(m_ignoreColumns, 0);
            }
        }

        public bool FilterExcludes
        {
            get
            {
                return m_bFilterExcludes;
            }
            set
            {
                m_bFilterExcludes = value;
            }
        }

        public bool FilterIgnoresCase
        {
            get
            {
                return m_bFilterIgnoresCase;
            }
            set
            {
                m_bFilterIgnoresCase = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true when the item should be kept. Each filter compares the item's column text
        /// to FilterValue using FilterCondition, after optional lower-casing. With no filters at
        /// all, every item is kept.
        /// </summary>
        public bool FilterItem(SPListItem item)
        {
            foreach (ItemFilter filter in Filters)
            {
                object value = null;
                try
                {
                    // A filter naming a column the item's list lacks is skipped. So is one whose
                    // lookup or value read throws. A skipped filter never decides the result.
                    if (item.ParentList.Fields[filter.FilterColumn] == null)
                        continue; //do not filter on a nonexistent field
                    value = item[filter.FilterColumn];
                    // A null field value is compared as an empty string. For example, the filter
                    // Status equals "" matches an item whose Status is empty.
                    if (value == null)
                        value = "";
                }
                catch 
                {
                    //if we can't access the column, skip it
                    continue;
                }

                string itemValue = value.ToString();
                string filterValue = filter.FilterValue;
                // Both sides are folded with ToLower, which uses the current culture. For example,
                // "Draft" and "DRAFT" compare equal under every condition.
                if (FilterIgnoresCase)
                {
                    itemValue = itemValue.ToLower();
                    filterValue = filterValue.ToLower();
                }
                bool passes_filter = false;
                // Conditions are matched by string value against the FilterConditions constants.
                // Any other string throws here, outside the try block, so the exception leaves
                // FilterItem. The property setter does not check the value; only
                // ItemFilter.FromXml does.
                if (filter.FilterCondition == ItemFilter.FilterConditions.Equal)
                {
                    passes_filter = itemValue == filterValue;
                }
                else if (filter.FilterCondition == ItemFilter.FilterConditions.Contains)
                {
                    passes_filter = itemValue.Contains(filterValue);
                }
                else if (filter.FilterCondition == ItemFilter.FilterConditions.StartsWith)
                {
                    passes_filter = itemValue.StartsWith(filterValue);
                }
                else if (filter.FilterCondition == ItemFilter.FilterConditions.EndsWith)
                {
                    passes_filter = itemValue.EndsWith(filterValue);
                }
                else
                {
                    throw new Exception("List Item Filter Failed: Invalid filter operation");
                }

                // The item is rejected when passes_filter equals FilterExcludes. Example with
                // FilterExcludes true and the filter Title contains "draft": the title "Q3 Draft"
                // folds to "q3 draft", which contains "draft", so the method returns false. With
                // FilterExcludes false, the first filter the item fails returns false.
                if ((passes_filter && FilterExcludes) || (!passes_filter && !FilterExcludes))
                    return false;
            }
            // Reached only when no filter rejected the item. In exclude mode, no filter matched;
            // in include mode, every filter matched or was skipped.
            return true;
        }
        /// <summary>
        /// Makes a deep copy by writing this instance with ToXml and reading it back with FromXml.
        /// Fields that ToXml does not write, such as CopyPortalListing and ShowUI, keep the new
        /// instance's defaults instead of this instance's values.
        /// </summary>
        public SPCopyListOptions Clone()
        {
            SPCopyListOptions clone = new SPCopyListOptions();
            clone.FromXml(this.ToXml());
            return clone;
        }
        #endregion

        #region IXmlable Members

        /// <summary>
        /// Returns false for every argument, including this same instance.
        /// </summary>
        public bool IsEqual(IXmlable xmlable)
        {
            return false;
        }

        /// <summary>
        /// Every lookup is a descendant search, so the first matching element anywhere below node
        /// is taken, in document order, and node may be a whole document or an element. A missing
        /// element leaves the current value. A present flag must hold text Boolean.Parse accepts,
        /// such as "True" or "false"; otherwise a FormatException stops the load with earlier
        /// fields already applied.
        /// </summary>
        public void FromXml(XmlNode node)
        {
            XmlNode subNode = node.SelectSingleNode(".//CopyVersions");
            if (subNode != null)
                this.CopyVersions = Boolean.Parse(subNode.InnerText);
           
            // Loads into the existing ViewOptions object instead of creating a new one, and
            // likewise for AlertOptions below.
            subNode = node.SelectSingleNode(".//ViewOptions");
            if (subNode != null)
                this.ViewOptions.FromXml(subNode);

            subNode = node.SelectSingleNode(".//AlertOptions");
            if (subNode != null)
                this.AlertOptions.FromXml(subNode); 
           
            subNode = node.SelectSingleNode(".//HaltOnError");
            if (subNode != null)
                this.HaltOnError = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//PreserveIDs");
            if (subNode != null)
                this.PreserveIDs = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//PreserveDocLibIDs");
            if (subNode != null)
                this.PreserveDocLibIDs = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//OverWriteExisting");
            if (subNode != null)
                this.OverWriteExisting = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//CopyNewAndUpdated");
            if (subNode != null)
                this.CopyNewAndUpdated = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//Append");
            if (subNode != null)
                this.Append = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//IncludeItems");
            if (subNode != null)
                this.IncludeItems = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//CopyContentTypes");
            if (subNode != null)
                this.CopyContentTypes = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//Publish");
            if (subNode != null)
                this.Publish = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//CopyPermissions");
            if (subNode != null)
                this.CopyPermissions = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//DeleteExistingPermissions");
            if (subNode != null)
                this.DeleteExistingPermissions = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode(".//RenameList");
            if (subNode != null)
                this.RenameList = Boolean.Parse(subNode.InnerText);

            // The text is taken as is, so an empty element sets the name to an empty string.
            subNode = node.SelectSingleNode(".//NewListName");
            if (subNode != null)
                this.NewListName = subNode.InnerText;

            subNode = node.SelectSingleNode(".//CompareColumns");
            if (subNode != null)
                this.CompareColumns = Boolean.Parse(subNode.InnerText);
            
            subNode = node.SelectSingleNode(".//WorkflowSettings");
            if (subNode != null)
                this.WorkflowSettings.FromXml(subNode);

            subNode = node.SelectSingleNode(".//ListTemplate");
            if (subNode != null)
            {
                SPListTemplate template = new SPListTemplate(subNode);
                this.ListTemplate = template;
            }

            subNode = node.SelectSingleNode(".//PropertyMapper");
            if (subNode != null)
            {
                this.PropertyMapper = new PropertyMapperSP();
                PropertyMapper.FromXml(subNode);
            }

            // Existing filters are cleared first, then each child node is parsed. A child that
            // throws, such as one with an unrecognized FilterOperation, is dropped, and the
            // remaining filters still load.
            subNode = node.SelectSingleNode(".//FilterCollection");
            if (subNode != null)
            {
                this.Filters.Clear();
                foreach (XmlNode filterNode in subNode.ChildNodes)
                {
                    ItemFilter filter = new ItemFilter();
                    try
                    {
                        filter.FromXml(filterNode);
                        this.Filters.Add(filter);
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }

            subNode = node.SelectSingleNode(".//FilterExcludes");
            if (subNode != null)
            {
                FilterExcludes = Boolean.Parse(subNode.InnerText);
            }
            // The element name here must stay identical to the one ToXml writes for
            // FilterIgnoresCase. Changing only one side would silently stop this flag from
            // round-tripping.
            subNode = node.SelectSingleNode(".//FilterIngoresCase");
            if (subNode != null)
            {
                FilterIgnoresCase = Boolean.Parse(subNode.InnerText);
            }

            subNode = node.SelectSingleNode(".//CopyWebParts");
            if (subNode != null)
            {
                // Goes through the CopyWebParts setter, which also updates the web part page
                // operation. ExistingWebPartsAction is then read into that same operation object.
                CopyWebParts = Boolean.Parse(subNode.InnerText);
            }

            subNode = node.SelectSingleNode(".//ExistingWebPartsAction");
            if (subNode != null)
            {
                this.CopyWebPartPageOperation.FromXml2(subNode);
            }

            // Replaces the whole array with one entry per IgnoreColumn element found below the
            // collection. Each such element must carry a Name attribute. When the collection is
            // absent, the current array is kept.
            XmlNode ignoreColumnsNode = node.SelectSingleNode(".//IgnoreColumnsCollection");
            if (ignoreColumnsNode != null)
            {
                XmlNodeList ignoreColumnNodes = ignoreColumnsNode.SelectNodes(".//IgnoreColumn");
                this.m_ignoreColumns = new string[ignoreColumnNodes.Count];
                int i = 0;
                foreach (XmlNode ignoreColumnNode in ignoreColumnNodes)
                {
                    this.m_ignoreColumns[i] = ignoreColumnNode.Attributes["Name"].Value;
                    i++;
                }
            }
        }

        /// <summary>
        /// Setting XmlResolver to null stops external resources named in the text, such as DTDs,
        /// from being fetched. The whole document can be passed because FromXml searches
        /// descendants.
        /// </summary>
        public void FromXml(string sXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(sXml);
            this.FromXml(doc);
        }
        
        /// <summary>
        /// Writes one SPCopyListOptions element with the full state. Each flag is written as
        /// bool.ToString, "True" or "False", which Boolean.Parse reads back.
        /// </summary>
        public void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("SPCopyListOptions");
       
            xmlWriter.WriteElementString("CopyVersions", this.CopyVersions.ToString());

            if (this.ViewOptions != null)
            {
                xmlWriter.WriteStartElement("ViewOptions");
                this.ViewOptions.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            if (this.AlertOptions != null)
            {
                xmlWriter.WriteStartElement("AlertOptions");
                this.AlertOptions.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            
            xmlWriter.WriteElementString("HaltOnError", this.HaltOnError.ToString());
            xmlWriter.WriteElementString("PreserveIDs", this.PreserveIDs.ToString());
            xmlWriter.WriteElementString("PreserveDocLibIDs", this.PreserveDocLibIDs.ToString());
            xmlWriter.WriteElementString("OverWriteExisting", this.OverWriteExisting.ToString());
            xmlWriter.WriteElementString("CopyNewAndUpdated", this.CopyNewAndUpdated.ToString());
            xmlWriter.WriteElementString("Append", this.Append.ToString());
            xmlWriter.WriteElementString("IncludeItems", this.IncludeItems.ToString());
            xmlWriter.WriteElementString("CopyContentTypes", this.CopyContentTypes.ToString());
            xmlWriter.WriteElementString("Publish", this.Publish.ToString());
            xmlWriter.WriteElementString("CopyPermissions", this.CopyPermissions.ToString());
            xmlWriter.WriteElementString("DeleteExistingPermissions", this.DeleteExistingPermissions.ToString());
            xmlWriter.WriteElementString("RenameList", this.RenameList.ToString());
            xmlWriter.WriteElementString("NewListName", this.NewListName);
            xmlWriter.WriteElementString("FilterExcludes", this.FilterExcludes.ToString());
            xmlWriter.WriteElementString("FilterIngoresCase", this.FilterIgnoresCase.ToString());
            xmlWriter.WriteElementString("CompareColumns", this.CompareColumns.ToString());
            xmlWriter.WriteElementString("CopyWebParts", this.CopyWebParts.ToString());
            // The web part action is written through its ToString and read back by FromXml2 on the
            // same operation type.
            xmlWriter.WriteElementString("ExistingWebPartsAction", this.CopyWebPartPageOperation.ExistingWebPartsAction.ToString());

            if (this.WorkflowSettings != null)
            {
                xmlWriter.WriteStartElement("WorkflowSettings");
                this.WorkflowSettings.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (this.ListTemplate != null)
            {
                xmlWriter.WriteStartElement("ListTemplate");
                this.ListTemplate.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (this.PropertyMapper != null)
            {
                xmlWriter.WriteStartElement("PropertyMapper");
                PropertyMapper.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            // Filters is never null, so this always writes the collection, possibly empty.
            if (this.Filters != null)
            {
                xmlWriter.WriteStartElement("FilterCollection");
                foreach (ItemFilter filter in Filters)
                {
                    filter.ToXml(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }

            if (IgnoreColumnNames != null)
            {
                xmlWriter.WriteStartElement("IgnoreColumnsCollection");
                foreach (string columnName in IgnoreColumnNames)
                {
                    xmlWriter.WriteStartElement("IgnoreColumn");
                    xmlWriter.WriteAttributeString("Name", columnName);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Produces indented text. Clone feeds this output straight into FromXml.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder(100);
            StringWriter sw = new StringWriter(sb);

            XmlTextWriter xmlWriter = new XmlTextWriter(sw);
            xmlWriter.Formatting = Formatting.Indented;
            this.ToXml(xmlWriter);

            return sb.ToString();
        }

        /// <summary>
        /// Most lookups use "./", so node must be the SPCopyListOptions element itself, not the
        /// document or a parent. IgnoreColumnsCollection and PropertyMapper use descendant search
        /// and are also found deeper. Filters, FilterExcludes, FilterIgnoresCase, RenameList and
        /// NewListName are not read and keep their current values, matching what ExportSettings
        /// writes.
        /// </summary>
        public void ImportSettings(XmlNode node)
        {
            XmlNode subNode = node.SelectSingleNode("./CopyVersions");
            if (subNode != null)
                this.CopyVersions = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./ViewOptions");
            if (subNode != null)
                this.ViewOptions.FromXml(subNode);

            subNode = node.SelectSingleNode("./AlertOptions");
            if (subNode != null)
                this.AlertOptions.FromXml(subNode);

            subNode = node.SelectSingleNode("./HaltOnError");
            if (subNode != null)
                this.HaltOnError = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./PreserveIDs");
            if (subNode != null)
                this.PreserveIDs = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./PreserveDocLibIDs");
            if (subNode != null)
                this.PreserveDocLibIDs = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./OverWriteExisting");
            if (subNode != null)
                this.OverWriteExisting = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./CopyNewAndUpdated");
            if (subNode != null)
                this.CopyNewAndUpdated = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./Append");
            if (subNode != null)
                this.Append = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./IncludeItems");
            if (subNode != null)
                this.IncludeItems = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./CopyContentTypes");
            if (subNode != null)
                this.CopyContentTypes = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./Publish");
            if (subNode != null)
                this.Publish = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./CopyPermissions");
            if (subNode != null)
                this.CopyPermissions = Boolean.Parse(subNode.InnerText);

            subNode = node.SelectSingleNode("./DeleteExistingPermissions");
            if (subNode != null)
                this.DeleteExistingPermissions = Boolean.Parse(subNode.InnerText);

            // Assigns the flag both here and on the web part page operation before
            // ExistingWebPartsAction is read into that operation.
            subNode = node.SelectSingleNode("./CopyWebParts");
            if (subNode != null)
            {
                CopyWebParts = Boolean.Parse(subNode.InnerText);
                CopyWebPartPageOperation.CopyWebPart = CopyWebParts;
            }

            subNode = node.SelectSingleNode("./ExistingWebPartsAction");
            if (subNode != null)
            {
                CopyWebPartPageOperation.FromXml2(subNode);
            }

            subNode = node.SelectSingleNode("./CompareColumns");
            if (subNode != null)
                this.CompareColumns = Boolean.Parse(subNode.InnerText);
          
            subNode = node.SelectSingleNode("./WorkflowSettings");
            if (subNode != null)
                this.WorkflowSettings.FromXml(subNode); 

            subNode = node.SelectSingleNode("./ListTemplate");
            if (subNode != null)
            {
                SPListTemplate template = new SPListTemplate(subNode);
                this.ListTemplate = template;
            }

            XmlNode ignoreColumnsNode = node.SelectSingleNode(".//IgnoreColumnsCollection");
            if (ignoreColumnsNode != null)
            {
                XmlNodeList ignoreColumnNodes = ignoreColumnsNode.SelectNodes(".//IgnoreColumn");
                this.m_ignoreColumns = new string[ignoreColumnNodes.Count];
                int i = 0;
                foreach (XmlNode ignoreColumnNode in ignoreColumnNodes)
                {
                    this.m_ignoreColumns[i] = ignoreColumnNode.Attributes["Name"].Value;
                    i++;
                }
            }

            subNode = node.SelectSingleNode(".//PropertyMapper");
            if (subNode != null)
            {
                this.PropertyMapper = new PropertyMapperSP();
                PropertyMapper.FromXml(subNode);
            }
        }

        /// <summary>
        /// Passes DocumentElement because ImportSettings looks only at direct children. Given the
        /// document node, none of the "./" lookups would match.
        /// </summary>
        public void ImportSettings(string sXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(sXml);
            this.ImportSettings(doc.DocumentElement);
        }

        /// <summary>
        /// Writes a subset of ToXml's content, without filters or rename settings. PropertyMapper
        /// comes before ListTemplate here; the readers locate elements by name, so order does not
        /// matter.
        /// </summary>
        public void ExportSettings(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("SPCopyListOptions");

            xmlWriter.WriteElementString("CopyVersions", this.CopyVersions.ToString());

            if (this.ViewOptions != null)
            {
                xmlWriter.WriteStartElement("ViewOptions");
                this.ViewOptions.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            if (this.AlertOptions != null)
            {
                xmlWriter.WriteStartElement("AlertOptions");
                this.AlertOptions.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteElementString("HaltOnError", this.HaltOnError.ToString());
            xmlWriter.WriteElementString("PreserveIDs", this.PreserveIDs.ToString());
            xmlWriter.WriteElementString("PreserveDocLibIDs", this.PreserveDocLibIDs.ToString());
            xmlWriter.WriteElementString("OverWriteExisting", this.OverWriteExisting.ToString());
            xmlWriter.WriteElementString("CopyNewAndUpdated", this.CopyNewAndUpdated.ToString());
            xmlWriter.WriteElementString("Append", this.Append.ToString());
            xmlWriter.WriteElementString("IncludeItems", this.IncludeItems.ToString());
            xmlWriter.WriteElementString("CopyContentTypes", this.CopyContentTypes.ToString());
            xmlWriter.WriteElementString("Publish", this.Publish.ToString());
            xmlWriter.WriteElementString("CopyPermissions", this.CopyPermissions.ToString());
            xmlWriter.WriteElementString("DeleteExistingPermissions", this.DeleteExistingPermissions.ToString());
            xmlWriter.WriteElementString("CompareColumns", this.CompareColumns.ToString());
            xmlWriter.WriteElementString("CopyWebParts", this.CopyWebParts.ToString());
            xmlWriter.WriteElementString("ExistingWebPartsAction", this.CopyWebPartPageOperation.ExistingWebPartsAction.ToString());

            if (this.WorkflowSettings != null)
            {
                xmlWriter.WriteStartElement("WorkflowSettings");
                this.WorkflowSettings.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (this.PropertyMapper != null)
            {
                xmlWriter.WriteStartElement("PropertyMapper");
                PropertyMapper.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (this.ListTemplate != null)
            {
                xmlWriter.WriteStartElement("ListTemplate");
                this.ListTemplate.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (IgnoreColumnNames != null)
            {
                xmlWriter.WriteStartElement("IgnoreColumnsCollection");
                foreach (string columnName in IgnoreColumnNames)
                {
                    xmlWriter.WriteStartElement("IgnoreColumn");
                    xmlWriter.WriteAttributeString("Name", columnName);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// No Formatting is set, so the text is unindented. This is the form ImportSettings(string)
        /// and the settings argument of GetOptions read.
        /// </summary>
        public string ExportSettings()
        {
            StringBuilder sb = new StringBuilder(100);
            StringWriter sw = new StringWriter(sb);

            XmlTextWriter xmlWriter = new XmlTextWriter(sw);
            this.ExportSettings(xmlWriter);

            return sb.ToString();

        }

        #endregion
		
        #region IDefaultable Members

        /// <summary>
        /// Returns a constant key. Because the property is virtual, a subclass can supply its own
        /// key.
        /// </summary>
        public virtual string DefaultsKey
        {
            get
            {
                return "CopyListOptionsDefaults";
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// These fields take language defaults. CopyVersions, HaltOnError, Append, Publish,
        /// CopyPermissions, RenameList and the rest start false, and the object references start
        /// null until set, loaded or lazily created.
        /// </summary>
        private PropertyMapperSP m_propertyMapper;
        bool m_bCopyVersions;
        SPCopyViewOptions m_viewOptions;
        bool m_bPreserveDocLibIDs;
       
        SPCopyAlertOptions m_bAlertOptions;
        bool m_bCopyPortalListing;
        bool m_bHaltOnError;
        bool m_bCopyNewAndUpdated;
        bool m_bAppend;
        bool m_bCompareColumns;
        SPListTemplate m_template;
        bool m_bPublish;
        SPCopyWebPartPageOperation m_CopyWebPartPageOperation;
        SPUpdateWorkflowSettings m_workflowSettings;
        bool m_bCopyPermissions;
        bool m_bRenameList;
        string m_sNewListName;

        #endregion


        /// <summary>
        /// One rule: a column name, a condition string and a value. It defaults to "equals" with an
        /// empty column and an empty value. It is serialized as an ItemFilter element with three
        /// attributes, where the FilterOperation attribute holds FilterCondition.
        /// </summary>
        public class ItemFilter
       {
            #region Constructors

            public ItemFilter() { }

            #endregion

            #region Properties

            public string FilterCondition
            {
                get
                {
                    return m_filterCondition;
                }
                set
                {
                    m_filterCondition = value;
                }
            }

            public string FilterColumn
            {
                get
                {
                    return m_filterColumn;
                }
                set
                {
                    m_filterColumn = value;
                }
            }

            public string FilterValue
            {
                get
                {
                    return m_filterValue;
                }
                set
                {
                    m_filterValue = value;
                }
            }
            
            #endregion

            #region Public methods

            /// <summary>
            /// Joins the three parts with spaces, for example "Title contains draft".
            /// </summary>
            public override string ToString()
            {
                return this.FilterColumn + " " + this.FilterCondition + " " + this.FilterValue;
            }
            
            #endregion

            #region IXmlable members

            public string ToXml()
            {
                StringBuilder sb = new StringBuilder();
                XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
                this.ToXml(writer);
                // Flushes so the writer's output has reached the StringBuilder before it is read.
                writer.Flush();
                return sb.ToString();
            }

            public void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("ItemFilter");
                writer.WriteAttributeString("FilterOperation", this.FilterCondition);
                writer.WriteAttributeString("FilterColumn", this.FilterColumn);
                writer.WriteAttributeString("FilterValue", this.FilterValue);
                writer.WriteEndElement();
            }

            public void FromXml(string sXml)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sXml);
                this.FromXml(doc.DocumentElement);
            }

            /// <summary>
            /// Each attribute is optional; a missing one keeps the current value. FilterOperation
            /// must exactly equal one of the four condition strings, with case checked. Otherwise
            /// this throws before the column and value are read, and SPCopyListOptions.FromXml then
            /// drops the filter.
            /// </summary>
            public void FromXml(XmlNode node)
            {
                XmlAttribute attr = node.Attributes["FilterOperation"];
                if (attr != null)
                {
                    if (attr.Value == ItemFilter.FilterConditions.Equal || attr.Value == ItemFilter.FilterConditions.Contains || attr.Value == ItemFilter.FilterConditions.StartsWith || attr.Value == ItemFilter.FilterConditions.EndsWith)
                        this.FilterCondition = attr.Value;
                    else
                        throw new Exception("Failed to import filter: Filter operation not recognized");
                }

                attr = node.Attributes["FilterColumn"];
                if (attr != null)
                    this.FilterColumn = attr.Value;

                attr = node.Attributes["FilterValue"];
                if (attr != null)
                    this.FilterValue = attr.Value;
            }
            #endregion

            /// <summary>
            /// Default condition is Equal, and column and value default to empty strings rather
            /// than null, so FilterItem can lower-case and compare them without a null check.
            /// </summary>
            private string m_filterCondition = FilterConditions.Equal;
            private string m_filterColumn = "";
            private string m_filterValue = "";

            /// <summary>
            /// The four accepted condition strings. FilterItem and ItemFilter.FromXml compare
            /// against them with exact, case-sensitive string equality.
            /// </summary>
            public class FilterConditions
            {
                public static readonly string Equal = "equals";
                public static readonly string Contains = "contains";
                public static readonly string StartsWith = "starts with";
                public static readonly string EndsWith = "ends with";
                
                /// <summary>
                /// Lists the four conditions in the order Equal, Contains, StartsWith, EndsWith.
                /// </summary>
                public static readonly string[] AllOperations = new string[] { Equal, Contains, StartsWith, EndsWith };
            }
        }
    }
}
