/*
 * Shows a modal dialog for mapping the values of one list column to site users, and collects the
 * result in an SPFieldChangesCollection. ShowDialog fills the source view with each item's value
 * and ID from a list web service query, and fills the user view from the parent web's users. It
 * then auto-maps any value that matches a user, before the form is shown. Each mapping moves a
 * source row out of the source view and into FieldChange, and the changed view is redrawn from
 * FieldChange; Remove moves rows back. SourceList and ColumnToChange must be set before
 * ShowDialog, and FieldChange is read afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Web.Services.Protocols;

using Brabefen.Actions;
using Brabefen.SharePoint;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.ViewPoint.Actions
{
	public class SPChangeToPeopleColumn : Form
	{
		private System.ComponentModel.IContainer components;

		private ListView w_sourceItems;
		private ColumnHeader otherSourceItem;
		private Label label5;
		private Label label4;
		private Label label3;
		private Button w_btnChange;
		private Button w_btnRemove;
		private Button w_btnOK;
		private Button w_btnCancel;
		private ListView w_lookupItems;
		private ColumnHeader otherLookupItem;
		private ListView w_changedItems;
		private ColumnHeader SourceItemColumn;
		private ColumnHeader LookupColumnItem;
		private ColumnHeader sourceID;
		private ColumnHeader ID;
		private Button w_bChangeAll;
        
        /// <summary>
        /// Created on the first mapping with the type "People". The changed view lists its entries
        /// in the same order, so Remove can use a view index as a collection index.
        /// </summary>
        private SPFieldChangesCollection m_fieldChange;
		private SPUserCollection m_userCollection;
		private SPList m_sourceList;

	    /// <summary>
	    /// Holds a display string whose column name is taken as the text after the last "(" minus
	    /// the final character. For example, "Owner (Own)" has "(" at index 6 and length 11, so
	    /// Substring(7, 3) gives "Own".
	    /// </summary>
	    private string m_sColumnToChange;

		public SPChangeToPeopleColumn()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Declared without override, so the population only runs when called through this type.
		/// AutoMap reads both views, so it must run after the two populate calls. The views are
		/// never cleared, so a second call appends rows again.
		/// </summary>
		public DialogResult ShowDialog()
		{			
			this.PopulateSourceItems();
			this.PopulatePeople();
			this.AutoMap();
			return base.ShowDialog();
		}

		public SPFieldChangesCollection FieldChange
		{ get { return m_fieldChange; } set { m_fieldChange = value; } }

		public SPUserCollection UserCollection
		{ get { return m_userCollection; } set { m_userCollection = value; } }

		public SPList SourceList
		{ get { return m_sourceList; } set { m_sourceList = value; } }

		public string ColumnToChange
		{ get { return m_sColumnToChange; } set { m_sColumnToChange = value; } }

		private void PopulateSourceItems()
		{
			ListService oService = new ListService(this.SourceList.SiteContext);

			try
			{
                string sColumn = this.m_sColumnToChange;
                int nStartBracketIndex = sColumn.LastIndexOf("(");
                sColumn = sColumn.Substring(nStartBracketIndex+1, sColumn.Length-nStartBracketIndex-2);
                // The escaped name goes into XML attribute values below. The unescaped sColumn is
                // kept for comparing with returned attribute names.
                string sColumnXml = System.Security.SecurityElement.Escape(sColumn);

				XmlDocument xmlDoc = new XmlDocument();

                XmlNode Query = xmlDoc.CreateNode(XmlNodeType.Element, "Query", "");
                XmlNode ViewFields = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", "");
                XmlNode QueryOptions = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", "");


                // ID greater than 0 matches every item, and the rows come back sorted by the
                // column's value.
                Query.InnerXml =
                    "<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>" +
                    "<OrderBy><FieldRef Name=\"" + sColumnXml + "\" Ascending=\"TRUE\" /></OrderBy>";

                ViewFields.InnerXml =
                    "<FieldRef Name=\"" + sColumnXml + "\" />" +
                    "<FieldRef Name=\"ID\" />";

                // Recursive scope also returns items inside folders.
                QueryOptions.InnerXml = "<ViewAttributes Scope=\"Recursive\" />";

                XmlNode oNode = oService.GetListItems(this.SourceList.GUID, "", Query, (XmlNode)null, (string)null, QueryOptions);

				XmlNamespaceManager oManager = new XmlNamespaceManager(oNode.OwnerDocument.NameTable);
				oManager.AddNamespace("z", "#RowsetSchema");

                // Result rows are z:row elements in the RowsetSchema namespace bound just above.
                XmlNodeList oItems = oNode.SelectNodes("//z:row", oManager);

				string sItemFound = null, sItemID=null;

				foreach (XmlNode oItem in oItems)
				{
					foreach (XmlAttribute oAttribute in oItem.Attributes)
					{
                        string sAttributeName = oAttribute.Name;
						// Returned attributes carry an "ows_" prefix, which is stripped so they
						// compare with the plain field name and "ID".
						sAttributeName = sAttributeName.StartsWith("ows_") ? sAttributeName.Substring(4) : sAttributeName;

						if (sColumn == sAttributeName)
						{
							sItemFound = oAttribute.Value;
						}
						else if (sAttributeName == "ID")
						{
							sItemID = oAttribute.Value;
						}
					}

					// Once both the value and the ID are found, the row is added and both are
					// reset for the next item.
					if (sItemFound != null && sItemID != null)
					{
						string[] oOtherItems = { sItemFound, sItemID };
						ListViewItem oLVItem = new ListViewItem(oOtherItems);
						this.w_sourceItems.Items.Add(oLVItem);
						sItemFound = null;
						sItemID = null;
					}

					// Reached with an ID still set only when the item had no value attribute, so
					// that item is shown as "{blank item}".
					if (sItemID != null)
					{
						string[] oOtherItems = { "{blank item}", sItemID };
						ListViewItem oLVItem = new ListViewItem(oOtherItems);
						this.w_sourceItems.Items.Add(oLVItem);
						sItemID = null;
					}

				}
			}
			catch (System.Exception oException)
			{
				// A SOAP fault's detail text becomes the message of a plain Exception; other
				// exceptions are rethrown.
				if (oException is SoapException)
				{
					SoapException oSoapException = (SoapException)oException;
					string sMessage = oSoapException.Detail.InnerText;
					throw new Exception(sMessage);
				}
				throw oException;
			}
		}

		private void PopulatePeople()
		{
			// Replaces any UserCollection already set with the parent web's users. Each row holds
			// the login name and the user ID.
			this.UserCollection = ((SPWeb)this.SourceList.ParentSite).Users;

			foreach (SPUser oUser in this.UserCollection)
			{
				string[] oOtherItems = { oUser.LoginName, oUser.ID };
				ListViewItem oLVItem = new ListViewItem(oOtherItems);
				this.w_lookupItems.Items.Add(oLVItem);
			}
		}

		private void AutoMap()
		{
			bool bHasMoreData = false;

            string sColumn = this.m_sColumnToChange;
            int nEndBracketIndex = sColumn.LastIndexOf("(");
            sColumn = sColumn.Substring(nEndBracketIndex + 1, sColumn.Length - nEndBracketIndex - 2);

			// If the column is already a user field, its values are read as "ID;#name" pairs,
			// which allows matching on the ID part.
			if (this.SourceList.Fields[sColumn] != null && ((SPPropertyDescriptor)this.SourceList.Fields[sColumn]).SPField.IsUserField)
			{
				bHasMoreData = true;
			}

			Hashtable oTranslations = new Hashtable();

            foreach (ListViewItem oSourceItem in this.w_sourceItems.Items)
            {
                ListViewItem.ListViewSubItemCollection oSubItems = oSourceItem.SubItems;

                string sSourceItemLC = oSubItems[0].Text.ToLower();
                string sSourceUserNameLC = null;

                if (bHasMoreData)
                {
                    // For example, "12;#domain\bob" splits into "12" and "domain\bob", so "12" is
                    // later compared with each user's ID.
                    string[] sSplitSourceItem = sSourceItemLC.Split(new string[] {";#"}, StringSplitOptions.RemoveEmptyEntries);

                    if (sSplitSourceItem.Length == 2)
                    {
                        sSourceUserNameLC = sSplitSourceItem[0];
                    }
                }

                foreach (ListViewItem oTargetItem in this.w_lookupItems.Items)
                {
                    ListViewItem.ListViewSubItemCollection oTargetItemSubItems = oTargetItem.SubItems;

                    string sTargetUserNameLC = oTargetItemSubItems[0].Text.ToLower();
                    string sTargetUserNameSP = oTargetItemSubItems[1].Text;

                    // A value matches when it equals the login name ignoring case, equals
                    // "ID;#login", or, for user fields, has a leading ID equal to the user's ID.
                    // The first matching user wins because of the break.
                    if (sSourceItemLC == sTargetUserNameLC || sSourceItemLC == sTargetUserNameSP + ";#" + sTargetUserNameLC || (bHasMoreData && sSourceUserNameLC == sTargetUserNameSP))
                    {
                        oTranslations.Add(oSourceItem, oTargetItem);
                        break;
                    }
                }

            }

			SPFieldChanges[] aFieldChanges;

			// The matched rows are gathered from the Hashtable keys, so the mappings are added in
			// hash order, not in the order of the source view.
			ArrayList oSourceListItems = new ArrayList();

			foreach (object oItem in oTranslations.Keys)
			{
				oSourceListItems.Add((ListViewItem)oItem);
			}

			aFieldChanges = new SPFieldChanges[oSourceListItems.Count];

			Int32 i = 0;
			foreach (ListViewItem oItem in oSourceListItems)
			{
				aFieldChanges.SetValue(this.GetChangesFromItems(oItem, (ListViewItem)oTranslations[oItem]), i);
				// Matched rows leave the source view, so only unmatched values remain for manual
				// mapping.
				w_sourceItems.Items.Remove(oItem);
				i++;
			}

			this.AddMappingCollection(aFieldChanges);
		}
		
		/// <summary>
		/// Needs at least one selected source row and exactly one selected user; otherwise it does
		/// nothing. Every selected source row is mapped to that one user.
		/// </summary>
		private void w_btnChange_Click(object sender, EventArgs e)
		{
			if (this.w_sourceItems.SelectedIndices.Count == 0)
				return;

			if (this.w_lookupItems.SelectedIndices.Count == 0)
				return;

			if (this.w_lookupItems.SelectedIndices.Count > 1)
				return;

			ListView.SelectedListViewItemCollection oLVItems = this.w_sourceItems.SelectedItems;

			ListViewItem oLVLookupItem = this.w_lookupItems.SelectedItems[0];

			List<SPFieldChanges> lChanges=new List<SPFieldChanges>();
			SPFieldChanges oChange;

			foreach (ListViewItem oLVItem in oLVItems)
			{
				oChange = this.GetChangesFromItems(oLVItem, oLVLookupItem);
				this.w_sourceItems.Items.Remove(oLVItem);
				lChanges.Add(oChange);
			}
			this.AddMappingCollection(lChanges.ToArray());
		}

		/// <summary>
		/// Builds one change from a source row and a user row. MappingFrom and SourceID come from
		/// the source row's value and item ID; MappingTo and TargetID come from the user row's
		/// login and user ID.
		/// </summary>
		private SPFieldChanges GetChangesFromItems(ListViewItem sourceItem, ListViewItem targetItem)
		{
			SPFieldChanges oFC = new SPFieldChanges();

			ListViewItem.ListViewSubItemCollection otherItems = sourceItem.SubItems;
			oFC.MappingFrom = otherItems[0].Text;
			oFC.SourceID = otherItems[1].Text;

			otherItems = targetItem.SubItems;
			oFC.MappingTo = otherItems[0].Text;
			oFC.TargetID = otherItems[1].Text;

			return oFC;
		}

		private void AddMapping(SPFieldChanges change)
		{
			if (this.FieldChange == null)
			{
				// The collection is built with null, the "People" type, the full column display
				// string and the source list.
				this.FieldChange = new SPFieldChangesCollection(null, "People", this.m_sColumnToChange, this.SourceList);
			}
			this.FieldChange.Add(change);
			this.UpdateChangesList();
		}

		private void AddMappingCollection(SPFieldChanges[] changes)
		{
			if (this.FieldChange == null)
			{
				this.FieldChange = new SPFieldChangesCollection(null, "People", this.m_sColumnToChange, this.SourceList);
			}
			this.FieldChange.AddRange(changes);
			this.UpdateChangesList();
		}

		/// <summary>
		/// Rebuilds the whole changed view from FieldChange, so row i always shows entry i.
		/// </summary>
		private void UpdateChangesList()
		{
			List<ListViewItem> oList = new List<ListViewItem>();

			foreach (SPFieldChanges oFC in this.FieldChange)
			{
				string[] otherItems = { oFC.MappingFrom, oFC.MappingTo };
				ListViewItem oLVItem = new ListViewItem(otherItems);
				oList.Add(oLVItem);
			}

			this.w_changedItems.Items.Clear();
			this.w_changedItems.Items.AddRange(oList.ToArray());
		}

		private void w_btnRemove_Click(object sender, EventArgs e)
		{
			if (this.w_changedItems.SelectedItems.Count == 0)
				return;

			ListView.SelectedIndexCollection oLVIndices = this.w_changedItems.SelectedIndices;

			int nRemovedItemsCount = 0;
			SPFieldChanges oRemovedFC;

			string[] otherItemsSource;
			ListViewItem oSourceItem;
			string[] otherItems;
			ListViewItem oLVItem;

			foreach (int nSelectedIndex in oLVIndices)
			{
				// Each earlier removal shifts later entries down by one, so the count removed so
				// far is subtracted. With rows 1 and 3 selected, index 1 is removed, then index 3
				// - 1 = 2.
				oRemovedFC = this.FieldChange.RemoveAt(nSelectedIndex - nRemovedItemsCount);

				otherItemsSource = new string[] { oRemovedFC.MappingFrom, oRemovedFC.SourceID };
				oSourceItem = new ListViewItem(otherItemsSource);
				// The removed mapping's value and item ID go back into the source view, so the
				// item can be mapped again.
				this.w_sourceItems.Items.Add(oSourceItem);

				nRemovedItemsCount++;
			}

			this.w_changedItems.Items.Clear();

			foreach (SPFieldChanges fieldChange in this.FieldChange)
			{
				otherItems = new string[] { fieldChange.MappingFrom, fieldChange.MappingTo };
				oLVItem = new ListViewItem(otherItems);
				this.w_changedItems.Items.Add(oLVItem);
			}

		}
		
		/// <summary>
		/// Collects the text of the selected source rows, then maps every source row with the same
		/// text to the chosen user. This includes unselected rows, such as other items that hold
		/// the same value.
		/// </summary>
		private void w_bChangeAll_Click(object sender, EventArgs e)
		{
			if (this.w_sourceItems.SelectedIndices.Count == 0)
				return;

			if (this.w_lookupItems.SelectedIndices.Count == 0)
				return;

			if (this.w_lookupItems.SelectedIndices.Count > 1)
				return;

			ListView.SelectedListViewItemCollection oLVItems = this.w_sourceItems.SelectedItems;

			ListViewItem oLVLookupItem = this.w_lookupItems.SelectedItems[0];
			List<SPFieldChanges> lChanges = new List<SPFieldChanges>();
			List<string> sItemNames = new List<string>();
			
			foreach (ListViewItem oItem in oLVItems)
			{
				// The name list is deduplicated, so repeated values selected together are looked
				// up only once.
				if(!sItemNames.Contains(oItem.SubItems[0].Text))
				{
					sItemNames.Add(oItem.SubItems[0].Text);
				}
			}

			foreach (ListViewItem oLVSourceItem in this.w_sourceItems.Items)
			{
				if (sItemNames.Contains(oLVSourceItem.SubItems[0].Text))
				{
					SPFieldChanges oChange = this.GetChangesFromItems(oLVSourceItem, oLVLookupItem);
					this.w_sourceItems.Items.Remove(oLVSourceItem);
					lChanges.Add(oChange);
				}
			}
			this.AddMappingCollection(lChanges.ToArray());
		}

		/// <summary>
		/// Disposes the designer component container along with the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The source view allows multi-select but the user view does not. OK and Cancel set
		/// DialogResult, so either button closes the dialog with that result.
		/// </summary>
		private void InitializeComponent()
		{
			this.w_sourceItems = new System.Windows.Forms.ListView();
			this.otherSourceItem = new System.Windows.Forms.ColumnHeader();
			this.sourceID = new System.Windows.Forms.ColumnHeader();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.w_btnChange = new System.Windows.Forms.Button();
			this.w_btnRemove = new System.Windows.Forms.Button();
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.w_lookupItems = new System.Windows.Forms.ListView();
			this.otherLookupItem = new System.Windows.Forms.ColumnHeader();
			this.ID = new System.Windows.Forms.ColumnHeader();
			this.w_changedItems = new System.Windows.Forms.ListView();
			this.SourceItemColumn = new System.Windows.Forms.ColumnHeader();
			this.LookupColumnItem = new System.Windows.Forms.ColumnHeader();
			this.w_bChangeAll = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_sourceItems
			// 
			this.w_sourceItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.w_sourceItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.otherSourceItem,
						this.sourceID});
			this.w_sourceItems.FullRowSelect = true;
			this.w_sourceItems.HideSelection = false;
			this.w_sourceItems.Location = new System.Drawing.Point(14, 28);
			this.w_sourceItems.Name = "w_sourceItems";
			this.w_sourceItems.Size = new System.Drawing.Size(188, 148);
			this.w_sourceItems.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.w_sourceItems.TabIndex = 27;
			this.w_sourceItems.UseCompatibleStateImageBehavior = false;
			this.w_sourceItems.View = System.Windows.Forms.View.Details;
			// 
			// otherSourceItem
			// 
			this.otherSourceItem.Text = "Item";
			this.otherSourceItem.Width = 147;
			// 
			// sourceID
			// 
			this.sourceID.Text = "ID";
			this.sourceID.Width = 37;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(35, 179);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(78, 13);
			this.label5.TabIndex = 26;
			this.label5.Text = "Changed Items";
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(226, 11);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(34, 13);
			this.label4.TabIndex = 25;
			this.label4.Text = "Users";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(35, 11);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(69, 13);
			this.label3.TabIndex = 24;
			this.label3.Text = "Source Items";
			// 
			// w_btnChange
			// 
			this.w_btnChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnChange.Location = new System.Drawing.Point(401, 28);
			this.w_btnChange.Name = "w_btnChange";
			this.w_btnChange.Size = new System.Drawing.Size(75, 23);
			this.w_btnChange.TabIndex = 23;
			this.w_btnChange.Text = "Change To";
			this.w_btnChange.UseVisualStyleBackColor = true;
			this.w_btnChange.Click += new System.EventHandler(this.w_btnChange_Click);
			// 
			// w_btnRemove
			// 
			this.w_btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnRemove.Location = new System.Drawing.Point(401, 196);
			this.w_btnRemove.Name = "w_btnRemove";
			this.w_btnRemove.Size = new System.Drawing.Size(75, 23);
			this.w_btnRemove.TabIndex = 22;
			this.w_btnRemove.Text = "Remove";
			this.w_btnRemove.UseVisualStyleBackColor = true;
			this.w_btnRemove.Click += new System.EventHandler(this.w_btnRemove_Click);
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(320, 369);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(75, 23);
			this.w_btnOK.TabIndex = 21;
			this.w_btnOK.Text = "OK";
			this.w_btnOK.UseVisualStyleBackColor = true;
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(401, 369);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.w_btnCancel.TabIndex = 20;
			this.w_btnCancel.Text = "Cancel";
			this.w_btnCancel.UseVisualStyleBackColor = true;
			// 
			// w_lookupItems
			// 
			this.w_lookupItems.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.w_lookupItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.otherLookupItem,
						this.ID});
			this.w_lookupItems.FullRowSelect = true;
			this.w_lookupItems.HideSelection = false;
			this.w_lookupItems.Location = new System.Drawing.Point(205, 28);
			this.w_lookupItems.MultiSelect = false;
			this.w_lookupItems.Name = "w_lookupItems";
			this.w_lookupItems.Size = new System.Drawing.Size(188, 148);
			this.w_lookupItems.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.w_lookupItems.TabIndex = 19;
			this.w_lookupItems.UseCompatibleStateImageBehavior = false;
			this.w_lookupItems.View = System.Windows.Forms.View.Details;
			// 
			// otherLookupItem
			// 
			this.otherLookupItem.Text = "Person";
			this.otherLookupItem.Width = 146;
			// 
			// ID
			// 
			this.ID.Text = "ID";
			this.ID.Width = 38;
			// 
			// w_changedItems
			// 
			this.w_changedItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.w_changedItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
						this.SourceItemColumn,
						this.LookupColumnItem});
			this.w_changedItems.FullRowSelect = true;
			this.w_changedItems.HideSelection = false;
			this.w_changedItems.Location = new System.Drawing.Point(12, 196);
			this.w_changedItems.Name = "w_changedItems";
			this.w_changedItems.Size = new System.Drawing.Size(384, 164);
			this.w_changedItems.TabIndex = 18;
			this.w_changedItems.UseCompatibleStateImageBehavior = false;
			this.w_changedItems.View = System.Windows.Forms.View.Details;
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
			// w_bChangeAll
			// 
			this.w_bChangeAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.w_bChangeAll.Location = new System.Drawing.Point(401, 57);
			this.w_bChangeAll.Name = "w_bChangeAll";
			this.w_bChangeAll.Size = new System.Drawing.Size(75, 23);
			this.w_bChangeAll.TabIndex = 28;
			this.w_bChangeAll.Text = "Change All";
			this.w_bChangeAll.UseVisualStyleBackColor = true;
			this.w_bChangeAll.Click += new System.EventHandler(this.w_bChangeAll_Click);
			// 
			// SPChangeToPeopleColumn
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(488, 404);
			this.Controls.Add(this.w_bChangeAll);
			this.Controls.Add(this.w_sourceItems);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.w_btnChange);
			this.Controls.Add(this.w_btnRemove);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_btnCancel);
			this.Controls.Add(this.w_lookupItems);
			this.Controls.Add(this.w_changedItems);
			this.Name = "SPChangeToPeopleColumn";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change to People Picker Field";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
