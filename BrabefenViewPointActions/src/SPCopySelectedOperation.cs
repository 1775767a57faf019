/*
 * Copies a chosen set of list items by adding an array of item IDs to the list-copy operation.
 * ToXml writes a CopyOperation element with Type "CopySelected", the base list data and an
 * optional IDList. FromXml reads the base data back and then rebuilds the IDs from that element's
 * direct IDList/ID children. Configure checks the license type, shows an options dialog for the
 * list settings, and marks the operation configured only when the user clicks OK.
 */
using Brabefen;
using Brabefen.Data;
using Brabefen.Licensing;
using Brabefen.Permissions;
using Brabefen.ViewPoint;
using Brabefen.ViewPoint.Actions;
using System;
using System.Windows.Forms;
using System.Xml;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopySelectedOperation : SPCopyListOperation
	{
		private int[] m_aiSelected;
		public int[] SelectedItemIDs
		{
			get
			{
				return this.m_aiSelected;
			}
			set
			{
				// An empty array is stored as null, so ToXml then writes no IDList element.
				this.m_aiSelected = ((value.Length > 0) ? value : null);
			}
		}
		public override void ToXml(System.Xml.XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopySelected");
			base.ToXmlList(xmlWriter);
			// With no selection the IDList is left out entirely rather than written empty.
			if (this.m_aiSelected != null)
			{
				xmlWriter.WriteStartElement("IDList");
				int[] aiSelected = this.m_aiSelected;
				for (int i = 0; i < aiSelected.Length; i++)
				{
					xmlWriter.WriteElementString("ID", aiSelected[i].ToString());
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}
		public override void FromXml(System.Xml.XmlNode node)
		{
			base.FromXml(node);
			// The path is relative and one level deep, so node must be the CopyOperation element
			// itself. When no ID elements match, the count is zero and the field becomes an empty
			// array, not null.
			System.Xml.XmlNodeList xmlNodeList = node.SelectNodes("./IDList/ID");
			if (xmlNodeList != null)
			{
				this.m_aiSelected = new int[xmlNodeList.Count];
				for (int i = 0; i < xmlNodeList.Count; i++)
				{
					// Non-numeric ID text makes Convert.ToInt32 throw, leaving the array only
					// partly filled.
					this.m_aiSelected[i] = System.Convert.ToInt32(xmlNodeList[i].InnerText);
				}
			}
		}
		public override bool Configure()
		{
			// An evaluation license stops configuration here. A partner license only shows a
			// notice and then carries on.
			if (MLLicenseProvider.LicenseType == "Evaluation")
			{
				System.Windows.Forms.MessageBox.Show("Item level copying is not available in evaluation version", "Sorry", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return false;
			}
			if (MLLicenseProvider.LicenseType == "Partner")
			{
				System.Windows.Forms.MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Northwind Labs at licensing@northwind.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			SPCopyItemsOptionsDialog sPCopyItemsOptionsDialog = new SPCopyItemsOptionsDialog((Brabefen.SharePoint.SPList)(object)this.SourceNode.Node, this.DestinationContainer.Node);
			sPCopyItemsOptionsDialog.Options = this.CopyListSettings;
			System.Windows.Forms.DialogResult dialogResult = sPCopyItemsOptionsDialog.ShowDialog();
			// Cancel or close returns false and leaves m_bConfigured and the listeners untouched.
			if (dialogResult != System.Windows.Forms.DialogResult.OK)
			{
				return false;
			}
			this.m_bConfigured = true;
			base.FireChanged();
			// Any failure while saving defaults is swallowed, so a completed dialog still counts
			// as configured.
			try
			{
				OperationDefaults.SetDefaults((IDefaultable)this);
			}
			catch
			{
			}
			return true;
		}
		public override void ExportSettings(System.Xml.XmlWriter xmlWriter)
		{
			// Only the list settings are exported; the selected item IDs are not included.
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopySelected");
			this.CopyListSettings.ExportSettings(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		public override void ImportSettings(System.Xml.XmlNode node)
		{
			base.ImportSettings(node);
		}
		public override string DefaultsKey
		{
			get
			{
				return "CopySelectedDefaults";
			}
		}
	}
}
