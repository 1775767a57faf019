/*
 * Adds three on/off options (master pages, page layouts, resources) on top of the base list copy,
 * which stores its own settings in CopyListSettings. The constructor turns all three options on
 * and turns off overwrite, new-and-updated and append copying. Configure fills a dialog with the
 * current options and copies the choices back only on OK. ToXml and FromXml handle the base list
 * data followed by a CopyPagesGalleryOptions element. ExportSettings and ImportSettings handle
 * only that options element.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Brabefen.ViewPoint;
using Brabefen.Data;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyPagesGalleryOperation : SPCopyListOperation
	{
		#region Variables
		private bool m_bCopyMasterPages;
		private bool m_bCopyPageLayouts;
		private bool m_bCopyResources;
		#endregion

		#region Constructors
		public SPCopyPagesGalleryOperation()
		{
			this.CopyMasterPages = true;
			this.CopyPageLayouts = true;
			this.CopyResources = true;

			// These flags are set after CopyResources, whose setter has already set IncludeItems
			// to true.
			this.CopyListSettings.OverWriteExisting = false;
			this.CopyListSettings.CopyNewAndUpdated = false;
			this.CopyListSettings.Append = false;
		}
		#endregion

		#region Public Properties
		public bool CopyMasterPages
		{
			get { return this.m_bCopyMasterPages; }
			set { m_bCopyMasterPages = value; }
		}

		public bool CopyPageLayouts
		{
			get { return m_bCopyPageLayouts; }
			set { m_bCopyPageLayouts = value; }
		}

		public bool CopyResources
		{
			get { return m_bCopyResources; }
			set 
			{ 
				// Every assignment, including those from the dialog and from XML, also sets
				// IncludeItems, so IncludeItems always ends up equal to this flag.
				m_bCopyResources = value;
				//set copy list flag
				CopyListSettings.IncludeItems = value;
			}
		}

		#endregion

		#region SPCopyListOperation Overrides

		/// <summary>
		/// Returns false on Cancel and leaves all options unchanged. On OK the options are copied
		/// back and the operation is marked configured. When bSaveDefaults is true, it stores the
		/// options as defaults and ignores any exception from that step, so OK still returns true.
		/// </summary>
		public bool Configure(bool bSaveDefaults)
		{
            SPCopyPagesGalleryDialog galleryDialog = new SPCopyPagesGalleryDialog();
			galleryDialog.CopyMasterPages = this.CopyMasterPages;
			galleryDialog.CopyPageLayouts = this.CopyPageLayouts;
			galleryDialog.CopyResources = this.CopyResources;

			if (galleryDialog.ShowDialog() == DialogResult.OK)
			{
				this.CopyMasterPages = galleryDialog.CopyMasterPages;
				this.CopyPageLayouts = galleryDialog.CopyPageLayouts;
				this.CopyResources = galleryDialog.CopyResources;
				m_bConfigured = true;

                if (bSaveDefaults)
                {
                    try
                    {
                        OperationDefaults.SetDefaults(this);
                    }
                    catch { }
                }

				return true;
			}
			return false;
		}

		public override bool Configure()
        {
            // The parameterless form always saves the choices as defaults.
            return Configure(true);
		}

		public override void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyPagesGallery");
			
			//write out standard
			ToXmlList(xmlWriter);

			//write out specific settings
			ToXmlPagesGallery(xmlWriter);

			xmlWriter.WriteEndElement();
		}

		public void ToXmlPagesGallery(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyPagesGalleryOptions");
			// bool.ToString writes "True" or "False", which Boolean.Parse in FromXmlPagesGallery
			// reads back.
			xmlWriter.WriteAttributeString("CopyMasterPages", this.CopyMasterPages.ToString());
			xmlWriter.WriteAttributeString("CopyPageLayouts", this.CopyPageLayouts.ToString());
			xmlWriter.WriteAttributeString("CopyResources", this.CopyResources.ToString());
			xmlWriter.WriteEndElement();
		}

		public override void FromXml(XmlNode node)
		{
			base.FromXml(node);

			//pull our unique settings
			FromXmlPagesGallery(node);
		}

		/// <summary>
		/// Reads the CopyPagesGalleryOptions child of node. If an attribute is missing, the current
		/// value stays, so a constructed object keeps its default of true. Boolean.Parse throws on
		/// any text other than true or false.
		/// </summary>
		public void FromXmlPagesGallery(XmlNode node)
		{
			XmlNode op = node.SelectSingleNode("./CopyPagesGalleryOptions");
			XmlNode attr = op.Attributes["CopyMasterPages"];
			if (attr != null)
				this.CopyMasterPages = Boolean.Parse(attr.Value);
			attr = op.Attributes["CopyPageLayouts"];
			if (attr != null)
				this.CopyPageLayouts = Boolean.Parse(attr.Value);
			attr = op.Attributes["CopyResources"];
			if (attr != null)
				this.CopyResources = Boolean.Parse(attr.Value);
		}

		public override string DefaultsKey
		{
			get { return "CopyPagesOperation";}
		}

		public override void ExportSettings(XmlWriter xmlWriter)
		{
			// Writes the same element and Type as ToXml but leaves out the base list data, so only
			// these three options are exported.
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyPagesGallery");

			//write out specific settings
			ToXmlPagesGallery(xmlWriter);

			xmlWriter.WriteEndElement();
		}
		
		public override void ImportSettings(XmlNode node)
		{
			FromXmlPagesGallery(node);
		}

		#endregion
	}
}
