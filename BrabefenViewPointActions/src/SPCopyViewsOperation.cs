/*
 * Defines a copy operation for list views, built on the list copy operation and its options
 * object. Configure checks the license type, then sets up a property mapper on first use. It shows
 * a dialog seeded from the current view options and writes the user's choices back. After that it
 * marks the operation configured, raises a change notification and tries to store defaults. ToXml
 * and ExportSettings write a CopyOperation element tagged "CopyViews", while loading is left to
 * the base class.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;

using Brabefen.Actions;
using Brabefen.Licensing;
using Brabefen.Security.Permissions;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Adapters;
using Brabefen.SharePoint.Tools.Migration;
using Brabefen.Explorer;

namespace Brabefen.ViewPoint.Actions
{	
	public class SPCopyViewsOperation : SPCopyListOperation
	{
		#region Constructors and Destructors

		public SPCopyViewsOperation() : base()
		{
			// Options start non-null, so Configure can read CopyListSettings without a null check.
			CopyListSettings = new SPCopyListOptions();
		}
	
		#endregion

		#region Operation implementation

		public override void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyViews");
			xmlWriter.WriteAttributeString("Status", Status.ToString());
			xmlWriter.WriteAttributeString("StatusMessage", StatusMessage);
            // DateTime.MinValue means the time was never set and is written as an empty attribute
            // rather than a date.
            xmlWriter.WriteAttributeString("TimeStarted", TimeStarted == DateTime.MinValue ? "" : TimeStarted.ToString());
			xmlWriter.WriteAttributeString("TimeFinished", TimeFinished == DateTime.MinValue ? "" : TimeFinished.ToString());
			xmlWriter.WriteAttributeString("LogFile", LogFile);

			if (this.SourceNode != null)
			{
				xmlWriter.WriteStartElement("SourceList");
				SourceNode.ToXml(xmlWriter);
				xmlWriter.WriteEndElement();
			}
			
			if (this.DestinationContainer != null)
			{
				xmlWriter.WriteStartElement("DestinationContainer");
				DestinationContainer.ToXml(xmlWriter);
				xmlWriter.WriteEndElement();
			}

			// The options write their own XML inside the still-open CopyOperation element, so they
			// become its children.
			if (CopyListSettings != null)
			{
				CopyListSettings.ToXml(xmlWriter);
			}
			
			xmlWriter.WriteEndElement();
		}

		public override void FromXml(XmlNode node)
		{
			base.FromXml(node);
		}

		public override bool Configure()
		{
			// An evaluation license ends configuration before any setting changes, and the caller
			// gets false.
			if (MLLicenseProvider.LicenseType == "Evaluation")
			{
				MessageBox.Show("Item level copying is not available in evaluation version", "Sorry", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			
			// A partner license only shows a notice, and configuration carries on.
			if (MLLicenseProvider.LicenseType == "Partner")
			{
				MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@vendor.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			// The mapper is built only once; a later Configure reuses the one kept from the
			// previous dialog. The `as` casts give null when a node is not an SPList.
			if (CopyListSettings.PropertyMapper == null)
			{
				CopyListSettings.PropertyMapper = new PropertyMapperSP();
				CopyListSettings.PropertyMapper.IncludeReadOnly =true;
				CopyListSettings.PropertyMapper.SetSource(SourceNode.Node as SPList);
				CopyListSettings.PropertyMapper.SetDestination(DestinationContainer.Node as SPList);

			}
			SPCopyListOptionsViewsDialog dlg = new SPCopyListOptionsViewsDialog();
			
			dlg.RemoveUnusedViews = CopyListSettings.ViewOptions.RemoveUnUsedViews;
			dlg.CopyExtraWebParts = CopyListSettings.ViewOptions.CopyViewWebParts;
			dlg.PropertyMapper = CopyListSettings.PropertyMapper;
			
			DialogResult result = dlg.ShowDialog();
			// Cancelling leaves every option as it was.
			if (result != DialogResult.OK)
				return false;
			// CopyViews is set true whatever the dialog returns.
			CopyListSettings.ViewOptions.CopyViews = true;
			CopyListSettings.ViewOptions.RemoveUnUsedViews = dlg.RemoveUnusedViews;
			CopyListSettings.ViewOptions.CopyViewWebParts = dlg.CopyExtraWebParts;
			// If the dialog hands back a mapper of another type, this stores null, and the next
			// Configure builds a fresh one.
			CopyListSettings.PropertyMapper = dlg.PropertyMapper as PropertyMapperSP;
			m_bConfigured = true;

			FireChanged();
				
			// Any exception from storing defaults is swallowed, so configuration still reports
			// success.
			try
			{
                OperationDefaults.SetDefaults(this);
			}
			catch { }

			return true;
		}

		/// <summary>
		/// Only the type and options are exported, without status, times or nodes, unlike ToXml.
		/// </summary>
		public override void ExportSettings(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyViews");
			CopyListSettings.ExportSettings(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public override void ImportSettings(XmlNode node)
		{
			base.ImportSettings(node);
		}

		#endregion

        #region IDefaultable Members

        public override string DefaultsKey
        {
            get { return "CopyViewsDefaults"; }
        }

        #endregion

	}
}
