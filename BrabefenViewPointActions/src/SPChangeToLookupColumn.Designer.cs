using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Xml;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	public class SPChangeToLookupColumn : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView w_changesList;
        private System.Windows.Forms.ListView w_lookupItem;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.Button w_btnOK;
        private System.Windows.Forms.Button w_btnRemove;
        private System.Windows.Forms.Button w_btnChange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListView w_listLookup;
        private System.Windows.Forms.ListView w_columnLookup;
        private System.Windows.Forms.ListView w_sourceItem;
        private System.Windows.Forms.ColumnHeader SourceItemColumn;
        private System.Windows.Forms.ColumnHeader LookupColumnItem;
        private System.Windows.Forms.ColumnHeader ListsColumn;
        private System.Windows.Forms.ColumnHeader LookupColumnColumn;
        private System.Windows.Forms.ColumnHeader otherSourceItem;
        private System.Windows.Forms.ColumnHeader itemToLookup;
        private System.Windows.Forms.ColumnHeader sourceID;
        private System.Windows.Forms.ColumnHeader lookupID;
        private System.Windows.Forms.Button w_bChangeAll;

        private SPList m_lookUpList;
        private Hashtable m_ItemToList = new Hashtable();
		public SPChangeToLookupColumn()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        new public DialogResult ShowDialog()
        {
            this.m_ItemToList.Clear();
            this.w_listLookup.Items.Clear();

            ListViewItem lvi;
            foreach (SPList list in this.Lists)
                if (list.BaseType == ListType.DocumentLibrary)
                {
                    lvi = w_listLookup.Items.Add(list.DisplayName);
                    this.m_ItemToList.Add(lvi, list);
                }

            this.PopulateSourceItems();

            return base.ShowDialog();
        }

        #region Properties

        private SPList m_sourceList;
        public SPList SourceList
        {
            get { return m_sourceList; }
            set { m_sourceList = value; }
        }

        SPListCollection Lists
        {
            get
            {
				if (this.SourceList.ParentWeb is SPSite)
					return ((SPSite)this.SourceList.ParentWeb).Lists;
				else
					return ((SPWeb)this.SourceList.ParentWeb).Lists;
            }
        }

        private SPFieldChangesCollection m_fieldChange;
        public SPFieldChangesCollection FieldChange
        {
            get { return m_fieldChange; }
            set { m_fieldChange = value; }
        }

        private PropertyDescriptorCollection m_lookupColumns;
        public PropertyDescriptorCollection LookupColumns
        {
            get { return m_lookupColumns; }
            set 
            { 
                m_lookupColumns = value;
                this.w_columnLookup.Items.Clear();
                foreach (PropertyDescriptor property in value)
                {
                    if (property is SPPropertyDescriptor)
                    {
                        if (((SPPropertyDescriptor)property).DisplayName + " (" + property.Name + ")" == this.ColumnToChange && this.SourceList.GUID == m_lookUpList.GUID)
                            continue;
                        else if (((SPPropertyDescriptor)property).IsReadOnly == true)
                            continue;
                        else
                            this.w_columnLookup.Items.Add(((SPPropertyDescriptor)property).DisplayName + " (" + property.Name + ")");
                    }
                    else
                        this.w_columnLookup.Items.Add(property.Name);
                }
            }
        }

        private string m_sTargetColumn;
        public string TargetColumn
        {
            get { return m_sTargetColumn; }
            set { m_sTargetColumn = value; }
        }

        private string m_sColumnToChange;
        public string ColumnToChange
        {
            get { return m_sColumnToChange; }
            set { m_sColumnToChange = value; }
        }
        #endregion

        private void w_listLookup_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.w_listLookup.SelectedItems.Count == 0)
                return;

            if (this.FieldChange != null && this.FieldChange.Count != 0)
            {
                DialogResult result = MessageBox.Show("Warning: This will discard all current field changes. Do you wish to continue?", 
                    "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (result == DialogResult.No)
                    return;

                while (this.FieldChange.Count > 0)
                {
                    SPFieldChanges change = this.FieldChange.RemoveAt(0);
                    string[] values = { change.MappingFrom, change.SourceID };

                    ListViewItem sitem = new ListViewItem(values);
                    this.w_sourceItem.Items.Add(sitem);
                }
                this.w_changesList.Items.Clear();
            }

            ListView.SelectedListViewItemCollection sList = this.w_listLookup.SelectedItems;

            if (sList.Count != 1)
            {
                MessageBox.Show("You may only select one list", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            SPList mapping = (SPList)m_ItemToList[sList[0]];
            if (mapping != null)
            {
                if (mapping.DisplayName != sList[0].Text)
                    sList[0].Text = mapping.DisplayName;

                this.w_changesList.Items.Clear();
                this.w_lookupItem.Items.Clear();

                this.m_lookUpList = mapping;
                this.LookupColumns = mapping.Fields;
            }
        }

        private void w_columnLookup_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.w_columnLookup.SelectedItems.Count == 0)
                return;

            if (this.FieldChange != null && this.FieldChange.Count != 0)
            {
                DialogResult result = MessageBox.Show("Warning: This will discard all current field changes. Do you wish to continue?", 
                    "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (result == DialogResult.No)
                    return;

                while (this.FieldChange.Count > 0)
                {						
                    SPFieldChanges change = this.FieldChange.RemoveAt(0);
                    string[] values = { change.MappingFrom, change.SourceID };

                    ListViewItem sitem = new ListViewItem(values);
                    this.w_sourceItem.Items.Add(sitem);
                }
                this.w_changesList.Items.Clear();
            }

            Brabefen.SharePoint.BrabefenWebServiceWraps.ListService ws = new Brabefen.SharePoint.BrabefenWebServiceWraps.ListService(((SPNode)this.SourceList).SiteContext);
            try
            {
                this.w_changesList.Items.Clear();
                this.w_lookupItem.Items.Clear();

                string field = w_columnLookup.SelectedItems[0].Text;

                int index = field.LastIndexOf("(");
				field = field.Substring(index + 1, field.Length - index - 2);

                XmlDocument doc = new XmlDocument();
                XmlNode query = doc.CreateNode(XmlNodeType.Element, "Query", "");
                XmlNode viewfield = doc.CreateNode(XmlNodeType.Element, "ViewFields","");
                XmlNode queryoption = doc.CreateNode(XmlNodeType.Element, "QueryOptions","");

                query.InnerXml = "<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>" + "<OrderBy><FieldRef Name=\"" + field + "\" Ascending=\"TRUE\" /></OrderBy>";

                viewfield.InnerXml = "<FieldRef Name=\"" + field + "\" /><FieldRef Name=\"ID\" />";

                queryoption.InnerXml = "<ViewAttributes Scope=\"Recursive\" />";

                XmlNode items = ws.GetListItems(this.m_lookUpList.GUID, "", query , null, null, queryoption);

                XmlNamespaceManager ns = new XmlNamespaceManager(items.OwnerDocument.NameTable);
                ns.AddNamespace("z", "#RowsetSchema");
                XmlNodeList nodelist = items.SelectNodes("//z:row", ns);

                if (this.FieldChange == null || this.FieldChange.Count == 0)
                    this.FieldChange = new SPFieldChangesCollection(this.m_lookUpList, "Lookup", m_sColumnToChange, this.SourceList);

                this.TargetColumn = w_columnLookup.SelectedItems[0].Text;
                this.FieldChange.TargetColumn = this.TargetColumn;

                string lookupValue = null;
                string id = null;

                foreach (XmlNode node in nodelist)
                {
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        string text = attr.Name;
                        text = text.StartsWith("ows_") ? text.Substring(4) : text;
						
                        if (field == text)
                            lookupValue = attr.Value;
                        else if (text == "ID")
                            id = attr.Value;
					
                    }

                    if (lookupValue != null && id != null)
                    {
                        string[] values = { lookupValue, id };
                        ListViewItem item = new ListViewItem(values);
                        this.w_lookupItem.Items.Add(item);

                        lookupValue =  null;
                        id =  null;
                    }
                }
            }
            catch (Exception ex)
            {
                if(ex is System.Web.Services.Protocols.SoapException)
                {
                    System.Web.Services.Protocols.SoapException se = (System.Web.Services.Protocols.SoapException)ex;
                    string messsage = se.Detail.InnerText;
                    throw new System.Exception(messsage);
                }
                else
                {
                    throw ex;
                }
            }

            this.AutoMap();
        }

        private void PopulateSourceItems()
        {
            Brabefen.SharePoint.BrabefenWebServiceWraps.ListService ws = new Brabefen.SharePoint.BrabefenWebServiceWraps.ListService(((SPNode)this.SourceList).SiteContext);

            try
            {
                string field = this.m_sColumnToChange;

                int index = field.LastIndexOf("(");
                field = field.Substring(index + 1, field.Length - index - 2);

                XmlDocument doc = new XmlDocument();
                XmlNode query = doc.CreateNode(XmlNodeType.Element, "Query", "");
                XmlNode viewfield = doc.CreateNode(XmlNodeType.Element, "ViewFields","");
                XmlNode queryoption = doc.CreateNode(XmlNodeType.Element, "QueryOptions","");
				
                query.InnerXml = "<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>" + "<OrderBy><FieldRef Name=\"" + field + "\" Ascending=\"TRUE\" /></OrderBy>";
				
                viewfield.InnerXml = "<FieldRef Name=\"" + field + "\" /><FieldRef Name=\"ID\" />";
				
                queryoption.InnerXml = "<ViewAttributes Scope=\"Recursive\" />";

                XmlNode items = ws.GetListItems(this.SourceList.GUID, "", query , null, null, queryoption);

                XmlNamespaceManager ns = new XmlNamespaceManager(items.OwnerDocument.NameTable);
                ns.AddNamespace("z", "#RowsetSchema");
                XmlNodeList nodelist = items.SelectNodes("//z:row", ns);

                string lookupValue = null;
                string id = null;

                foreach (XmlNode node in nodelist)
                {
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        string text = attr.Name;
                        text = text.StartsWith("ows_") ? text.Substring(4) : text;
						
                        if (field == text)
                            lookupValue = attr.Value;
                        else if (text == "ID")
                            id = attr.Value;
					
                    }

                    if (lookupValue != null && id != null)
                    {
                        string[] values = { lookupValue, id };
                        ListViewItem item = new ListViewItem(values);
                        this.w_sourceItem.Items.Add(item);

                        lookupValue =  null;
                        id =  null;
                    }

                    if (id != null)
                    {
                        string[] temp = { "{blank item}", id };
                        ListViewItem item = new ListViewItem(temp);
                        this.w_sourceItem.Items.Add(item);

                        id = null;
                    }
                }

            }
            catch (Exception ex)
            {
                if(ex is System.Web.Services.Protocols.SoapException)
                {
                    System.Web.Services.Protocols.SoapException se = (System.Web.Services.Protocols.SoapException)ex;
                    string message = se.Detail.InnerText;
                    throw new Exception(message);
                }
                else
                    throw ex;
            }
        }

        private void w_btnChange_Click(object sender, System.EventArgs e)
        {
            if (this.w_sourceItem.SelectedIndices.Count == 0 || this.w_lookupItem.SelectedIndices.Count == 0)
                return;

            if (this.w_lookupItem.SelectedIndices.Count != 1)
                return;

            ListView.SelectedListViewItemCollection source = this.w_sourceItem.SelectedItems;
            ListViewItem target = this.w_lookupItem.SelectedItems[0];

            List<SPFieldChanges> changesList = new List<SPFieldChanges>();
            foreach (ListViewItem item in source)
            {
                SPFieldChanges change = GetChangesFromItems(item, target);
                this.w_sourceItem.Items.Remove(item);
                changesList.Add(change);
            }

            AddMappingCollection(changesList.ToArray());
        }

        private void w_btnRemove_Click(object sender, System.EventArgs e)
        {
            if (this.w_changesList.SelectedItems.Count == 0)
                return;

            ListView.SelectedIndexCollection items = this.w_changesList.SelectedIndices;
            int shift = 0;
            foreach (int index in items)
            {
                SPFieldChanges fchange = this.FieldChange.RemoveAt(index - shift);
                string[] result = {fchange.MappingFrom, fchange.SourceID};
                ListViewItem source = new ListViewItem(result);
                this.w_sourceItem.Items.Add(source);
                shift++;
            }

            this.w_changesList.Items.Clear();
            foreach (SPFieldChanges change in this.FieldChange)
            {
                string[] result = {change.MappingFrom, change.MappingTo};
                ListViewItem target = new ListViewItem(result);
                this.w_changesList.Items.Add(target);
            }
        }

        SPFieldChanges GetChangesFromItems(ListViewItem sourceItem, ListViewItem targetItem)
        {
            SPFieldChanges change = new SPFieldChanges();

            ListViewItem.ListViewSubItemCollection source = sourceItem.SubItems;
            change.MappingFrom = source[0].Text;
            change.SourceID = source[1].Text;

            ListViewItem.ListViewSubItemCollection target = targetItem.SubItems;
            change.MappingTo = target[0].Text;
            change.TargetID = target[1].Text;

            return change;
        }

        void AddMapping(SPFieldChanges change)
        {
            if (this.FieldChange == null)
                this.FieldChange = new SPFieldChangesCollection(null, "People", this.m_sColumnToChange, this.SourceList);

            this.FieldChange.Add(change);
            this.UpdateChangesList();
        }

        void AddMappingCollection(SPFieldChanges[] changes)
        {
            if (this.FieldChange == null)
                this.FieldChange = new SPFieldChangesCollection(null, "People", this.m_sColumnToChange, this.SourceList);

            this.FieldChange.AddRange(changes);
            this.UpdateChangesList();

        }

        private void UpdateChangesList()
        {
            List<ListViewItem> newItems = new List<ListViewItem>();

            foreach (SPFieldChanges change in FieldChange)
            {
                string[] values = { change.MappingFrom, change.MappingTo };
                ListViewItem item = new ListViewItem(values);
                newItems.Add(item);
            }

            this.w_changesList.Items.Clear();
            this.w_changesList.Items.AddRange(newItems.ToArray());
        }

        private void AutoMap()
        {
            Hashtable map = new Hashtable();
            foreach (ListViewItem sourceItem in this.w_sourceItem.Items)
            {
                ListViewItem.ListViewSubItemCollection source = sourceItem.SubItems;
                // title of the item
                string sValue = source[0].Text;

                foreach (ListViewItem targetItem in this.w_lookupItem.Items)
                {
                    ListViewItem.ListViewSubItemCollection target = targetItem.SubItems;

                    // title of the item
                    string tValue = target[0].Text;
                    string tSubValue = target[1].Text;

                    if (sValue == tValue || (tSubValue != null && sValue == tSubValue + ";#" + tValue))
                    {
                        map.Add(sourceItem, targetItem);
                        break;
                    }

                }
            }
            List<SPFieldChanges> mappings = new List<SPFieldChanges>();
            foreach (object source in map.Keys)
            {
                mappings.Add(this.GetChangesFromItems((ListViewItem)source , (ListViewItem)map[source]));
                this.w_sourceItem.Items.Remove((ListViewItem)source);
            }

            this.AddMappingCollection(mappings.ToArray());
        }

        private void w_bChangeAll_Click(object sender, System.EventArgs e)
        {
            if (this.w_sourceItem.SelectedIndices.Count == 0 || this.w_lookupItem.SelectedIndices.Count == 0)
                return;

            if (this.w_lookupItem.SelectedIndices.Count != 1)
                return;

            ListView.SelectedListViewItemCollection source = this.w_sourceItem.SelectedItems;
            ListViewItem target = this.w_lookupItem.SelectedItems[0];

            List<SPFieldChanges> changesList = new List<SPFieldChanges>();
            List<string> selectedItems = new List<string>();

            foreach (ListViewItem item in source)
                if (!selectedItems.Contains(item.SubItems[0].Text))
                    selectedItems.Add(item.SubItems[0].Text);

            foreach (ListViewItem item in this.w_sourceItem.Items)
                if (selectedItems.Contains(item.SubItems[0].Text))
                {
                    SPFieldChanges change = GetChangesFromItems(item, target);
                    this.w_sourceItem.Items.Remove(item);
                    changesList.Add(change);
                }

            AddMappingCollection(changesList.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.w_changesList = new System.Windows.Forms.ListView();
            this.SourceItemColumn = new System.Windows.Forms.ColumnHeader();
            this.LookupColumnItem = new System.Windows.Forms.ColumnHeader();
            this.w_lookupItem = new System.Windows.Forms.ListView();
            this.itemToLookup = new System.Windows.Forms.ColumnHeader();
            this.lookupID = new System.Windows.Forms.ColumnHeader();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_btnRemove = new System.Windows.Forms.Button();
            this.w_btnChange = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.w_listLookup = new System.Windows.Forms.ListView();
            this.ListsColumn = new System.Windows.Forms.ColumnHeader();
            this.w_columnLookup = new System.Windows.Forms.ListView();
            this.LookupColumnColumn = new System.Windows.Forms.ColumnHeader();
            this.w_sourceItem = new System.Windows.Forms.ListView();
            this.otherSourceItem = new System.Windows.Forms.ColumnHeader();
            this.sourceID = new System.Windows.Forms.ColumnHeader();
            this.w_bChangeAll = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_changesList
            // 
            this.w_changesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_changesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.SourceItemColumn,
            this.LookupColumnItem});
            this.w_changesList.FullRowSelect = true;
            this.w_changesList.HideSelection = false;
            this.w_changesList.Location = new System.Drawing.Point(250, 194);
            this.w_changesList.Name = "w_changesList";
            this.w_changesList.Size = new System.Drawing.Size(380, 166);
            this.w_changesList.TabIndex = 2;
            this.w_changesList.UseCompatibleStateImageBehavior = false;
            this.w_changesList.View = System.Windows.Forms.View.Details;
            // 
            // SourceItemColumn
            // 
            this.SourceItemColumn.Text = "Source Item";
            this.SourceItemColumn.Width = 186;
            // 
            // LookupColumnItem
            // 
            this.LookupColumnItem.Text = "Target Item";
            this.LookupColumnItem.Width = 187;
            // 
            // w_lookupItem
            // 
            this.w_lookupItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lookupItem.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.itemToLookup,
            this.lookupID});
            this.w_lookupItem.FullRowSelect = true;
            this.w_lookupItem.HideSelection = false;
            this.w_lookupItem.Location = new System.Drawing.Point(441, 26);
            this.w_lookupItem.MultiSelect = false;
            this.w_lookupItem.Name = "w_lookupItem";
            this.w_lookupItem.Size = new System.Drawing.Size(188, 148);
            this.w_lookupItem.TabIndex = 4;
            this.w_lookupItem.UseCompatibleStateImageBehavior = false;
            this.w_lookupItem.View = System.Windows.Forms.View.Details;
            // 
            // itemToLookup
            // 
            this.itemToLookup.Text = "Item to Lookup";
            this.itemToLookup.Width = 150;
            // 
            // lookupID
            // 
            this.lookupID.Text = "ID";
            this.lookupID.Width = 33;
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(636, 366);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 5;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.UseVisualStyleBackColor = true;
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(555, 366);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 6;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.UseVisualStyleBackColor = true;
            // 
            // w_btnRemove
            // 
            this.w_btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnRemove.Location = new System.Drawing.Point(636, 194);
            this.w_btnRemove.Name = "w_btnRemove";
            this.w_btnRemove.Size = new System.Drawing.Size(75, 23);
            this.w_btnRemove.TabIndex = 7;
            this.w_btnRemove.Text = "Remove";
            this.w_btnRemove.UseVisualStyleBackColor = true;
            this.w_btnRemove.Click += new System.EventHandler(this.w_btnRemove_Click);
            // 
            // w_btnChange
            // 
            this.w_btnChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnChange.Location = new System.Drawing.Point(636, 26);
            this.w_btnChange.Name = "w_btnChange";
            this.w_btnChange.Size = new System.Drawing.Size(75, 23);
            this.w_btnChange.TabIndex = 8;
            this.w_btnChange.Text = "Change To";
            this.w_btnChange.UseVisualStyleBackColor = true;
            this.w_btnChange.Click += new System.EventHandler(this.w_btnChange_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(25, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "List to Lookup";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(25, 177);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Column to Lookup";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(273, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(69, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Source Items";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(461, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(71, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Lookup Items";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(273, 177);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(78, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Changed Items";
            // 
            // w_listLookup
            // 
            this.w_listLookup.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ListsColumn});
            this.w_listLookup.Location = new System.Drawing.Point(12, 26);
            this.w_listLookup.MultiSelect = false;
            this.w_listLookup.Name = "w_listLookup";
            this.w_listLookup.Size = new System.Drawing.Size(186, 148);
            this.w_listLookup.TabIndex = 15;
            this.w_listLookup.UseCompatibleStateImageBehavior = false;
            this.w_listLookup.View = System.Windows.Forms.View.Details;
            this.w_listLookup.SelectedIndexChanged += new System.EventHandler(this.w_listLookup_SelectedIndexChanged);
            // 
            // ListsColumn
            // 
            this.ListsColumn.Text = "Lists";
            this.ListsColumn.Width = 178;
            // 
            // w_columnLookup
            // 
            this.w_columnLookup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.w_columnLookup.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.LookupColumnColumn});
            this.w_columnLookup.Location = new System.Drawing.Point(12, 194);
            this.w_columnLookup.MultiSelect = false;
            this.w_columnLookup.Name = "w_columnLookup";
            this.w_columnLookup.Size = new System.Drawing.Size(186, 166);
            this.w_columnLookup.TabIndex = 16;
            this.w_columnLookup.UseCompatibleStateImageBehavior = false;
            this.w_columnLookup.View = System.Windows.Forms.View.Details;
            this.w_columnLookup.SelectedIndexChanged += new System.EventHandler(this.w_columnLookup_SelectedIndexChanged);
            // 
            // LookupColumnColumn
            // 
            this.LookupColumnColumn.Text = "Column";
            this.LookupColumnColumn.Width = 178;
            // 
            // w_sourceItem
            // 
            this.w_sourceItem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_sourceItem.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.otherSourceItem,
            this.sourceID});
            this.w_sourceItem.FullRowSelect = true;
            this.w_sourceItem.HideSelection = false;
            this.w_sourceItem.Location = new System.Drawing.Point(252, 26);
            this.w_sourceItem.Name = "w_sourceItem";
            this.w_sourceItem.Size = new System.Drawing.Size(185, 148);
            this.w_sourceItem.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.w_sourceItem.TabIndex = 17;
            this.w_sourceItem.UseCompatibleStateImageBehavior = false;
            this.w_sourceItem.View = System.Windows.Forms.View.Details;
            // 
            // otherSourceItem
            // 
            this.otherSourceItem.Text = "Item";
            this.otherSourceItem.Width = 145;
            // 
            // sourceID
            // 
            this.sourceID.Text = "ID";
            this.sourceID.Width = 34;
            // 
            // w_bChangeAll
            // 
            this.w_bChangeAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bChangeAll.Location = new System.Drawing.Point(636, 55);
            this.w_bChangeAll.Name = "w_bChangeAll";
            this.w_bChangeAll.Size = new System.Drawing.Size(75, 23);
            this.w_bChangeAll.TabIndex = 18;
            this.w_bChangeAll.Text = "Change All";
            this.w_bChangeAll.UseVisualStyleBackColor = true;
            this.w_bChangeAll.Click += new System.EventHandler(this.w_bChangeAll_Click);
            // 
            // SPChangeToLookupColumn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(723, 403);
            this.Controls.Add(this.w_bChangeAll);
            this.Controls.Add(this.w_sourceItem);
            this.Controls.Add(this.w_columnLookup);
            this.Controls.Add(this.w_listLookup);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.w_btnChange);
            this.Controls.Add(this.w_btnRemove);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_lookupItem);
            this.Controls.Add(this.w_changesList);
            this.Name = "SPChangeToLookupColumn";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Change to Lookup Field";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
	}

}
