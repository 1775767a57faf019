using System;
using System.Xml;

using Brabefen.Licensing;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	///	This class defines an operation that copies a portal listing
	///	from a source location to a destination container.
	/// </summary>
	public class SPCopyPortalListingsOperation : SPCopyListOperation
	{
		#region Methods

		/// <summary>
		///	This is the constuctor for the CopyPortalListingsOperation Class.
		/// </summary>
		public SPCopyPortalListingsOperation()
		{
			// Setting through the property copies a fresh options object into the one the base
			// constructor created, which resets every copied option to its default.
			CopyListSettings = new SPCopyListOptions();
        }        

		/// <summary>
		///	This method is used to write data from this object to an
		///	xml writer.
		/// </summary>
		public override void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyPortalListing");
			// Writes the same attributes and children as the base ToXmlList except RenameRequired
			// and AllowRename, so those two keep their current values when this XML is read back.
			xmlWriter.WriteAttributeString("Status", Status.ToString());
			xmlWriter.WriteAttributeString("StatusMessage", StatusMessage);
			xmlWriter.WriteAttributeString("TimeStarted", (TimeStarted == DateTime.MinValue)? "" : TimeStarted.ToString());
			xmlWriter.WriteAttributeString("TimeFinished", (TimeFinished == DateTime.MinValue)? "" : TimeFinished.ToString());
			xmlWriter.WriteAttributeString("LogFile", LogFile);

			if (this.SourceNode != null)
			{
				xmlWriter.WriteStartElement("SourceList");			
				this.SourceNode.ToXml(xmlWriter);
				xmlWriter.WriteEndElement(); //SourceList
			}

			if (this.DestinationContainer != null)
			{
				xmlWriter.WriteStartElement("DestinationContainer");
				this.DestinationContainer.ToXml(xmlWriter);
				xmlWriter.WriteEndElement(); //DestinationContainer
			}

			if (CopyListSettings != null)
				CopyListSettings.ToXml(xmlWriter);

			xmlWriter.WriteEndElement(); //CopyOperation
		}

		/// <summary>
		///	This method is used to get data to this object from an
		///	XML file.
		/// </summary>
		public override void FromXml(XmlNode node)
		{			
			base.FromXml (node);
		}
		
		/// <summary>
		///	This method should be overridden by modules to proivde configuration options
		///	for the operation. The method typically displays a dialog box with options,
		///	then checks if the OK button was pressed. If the operation is configured
		///	successfully the method should return true.
		/// </summary>
		public override bool Configure()
		{
            // Evaluation licences block portal listing copies entirely and return false before any
            // option is set.
            if (MLLicenseProvider.LicenseType == "Evaluation")
			{
				System.Windows.Forms.MessageBox.Show("Item level copying is not available in evaluation version", "Sorry", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return false;
			}
			else if (MLLicenseProvider.LicenseType == "Partner")
			{
				// Partner licences only get a notice, and configuration carries on.
				System.Windows.Forms.MessageBox.Show(@"This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Northwind Software at licensing@northwind.example.", "Partner License Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }

            // No dialog is shown here; configuring only marks the options as a portal listing copy
            // and then applies the saved defaults.
            CopyListSettings.CopyPortalListing = true;
            m_bConfigured = true;
            FireChanged();
            try
            {
                // Any failure while applying defaults is ignored so that configuration still
                // succeeds.
                OperationDefaults.SetDefaults(this);
            }
            catch { }
            return true;      
		}

		/// <summary>
		///	This method is used to export the settings of this object to an
		///	xml writer.
		/// </summary>
		public override void ExportSettings(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyPortalListing");
            CopyListSettings.ExportSettings(xmlWriter);
			xmlWriter.WriteEndElement(); //CopyOperation
		}
		
		/// <summary>
		///	This method is used to import settings to this object from an
		///	xml node.
		/// </summary>
		public override void ImportSettings(XmlNode node)
		{
            base.ImportSettings(node);
		}

        /// <summary>
        /// Get the default section
        /// </summary>
        public override string DefaultsKey
        {
            get
            {
                // Portal listings always use their own defaults section, whatever the source list
                // type.
                return "CopyPortalListingDefaults";
            }
        }
		#endregion

	}
}
