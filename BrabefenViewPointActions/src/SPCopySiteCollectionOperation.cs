/*
 * Extends the site copy so that it creates a new site collection on a target server. Creation data
 * (template, language, web application, title, path, URL, owners) lives in one settings object,
 * and most properties forward to it. Configure checks that the destination is a server with web
 * applications and languages and picks the language that matches the source culture. It then fills
 * a dialog and, on OK, copies the results back between BeginUpdate and EndUpdate and stores
 * defaults. ToXml/FromXml and ExportSettings/ImportSettings write and read a "CopySiteCollection"
 * CopyOperation element with the creation settings and a CopySiteCollectionProperties element.
 * ImportSettings keeps any non-empty title, URL or template the operation already had.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using SystemIO = System.IO;

using Brabefen;
using Brabefen.Actions;
using Brabefen.Data;
using Brabefen.Licensing;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Adapters;
using Brabefen.SharePoint.Common;
using Brabefen.SharePoint.EnterpriseFarmTypes;
using Brabefen.Utilities;
using Brabefen.UI.WinForms;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopySiteCollectionOperation : SPCopySiteOperation
	{
		/// <summary>
		/// Every forwarding property reads through this object, and it is replaced as a whole on
		/// dialog OK, FromXml and ImportSettings, so references taken earlier go stale.
		/// </summary>
		private SPCreateSiteCollectionSettings m_createSiteSettings;
		/// <summary>
		/// Gallery copying is on unless turned off by the dialog or by a CopyMasterPageGallery
		/// attribute.
		/// </summary>
		private bool m_bCopyPagesGallery = true;
		/// <summary>
		/// Created once and never replaced; the PagesGallerySettings setter only copies flags into
		/// it.
		/// </summary>
		SPCopyPagesGalleryOperation m_CopyPagesGallerySettings = new SPCopyPagesGalleryOperation();
		public SPCreateSiteCollectionSettings SiteCollectionCreationSettings
		{
			get { return m_createSiteSettings; }
			set { m_createSiteSettings = value; }
		}
		/// <summary>
		/// Has no setter; Configure sets the server on the settings object.
		/// </summary>
		public SPServer TargetServer
		{
			get { return m_createSiteSettings.TargetServer; }
		}
		public SPTemplate Template
		{
			get { return m_createSiteSettings.Template; }
			set { m_createSiteSettings.Template = value; }
		}
		public SPLanguage Language
		{
			get { return m_createSiteSettings.Language; }
			set { m_createSiteSettings.Language = value; }
		}
		public SPWebApplication WebApplication
		{
			get { return m_createSiteSettings.WebApplication; }
			set { m_createSiteSettings.WebApplication = value; }
		}
		public string Title
		{
			get { return m_createSiteSettings.Title; }
			set { m_createSiteSettings.Title = value; }
		}
		public string Description
		{
			get { return m_createSiteSettings.Description; }
			set { m_createSiteSettings.Description = value; }
		}
		public string Path
		{
			get { return m_createSiteSettings.Path; }
			set { m_createSiteSettings.Path = value; }
		}
		public string URL
		{
			get { return m_createSiteSettings.URL; }
			set { m_createSiteSettings.URL = value; }
		}
		public string OwnerLogin
		{
			get { return m_createSiteSettings.OwnerLogin; }
			set { m_createSiteSettings.OwnerLogin = value; }
		}
		public string SecondaryOwnerLogin
		{
			get { return m_createSiteSettings.SecondaryOwnerLogin; }
			set { m_createSiteSettings.SecondaryOwnerLogin = value; }
		}
		public string OwnersXml
		{
			get { return m_createSiteSettings.OwnersXml; }
		}
		/// <summary>
		/// Sets whether or not to copy the site collection master pages gallery.
		/// </summary>
		public bool CopyPagesGallery
		{
			get { return m_bCopyPagesGallery; }
			set { m_bCopyPagesGallery = value; }
		}
		/// <summary>
		/// Gets or sets the SPCopyPagesGalleryOperation containg the MasterPage Gallery settings
		/// </summary>
        public SPCopyPagesGalleryOperation PagesGallerySettings
		{
			get { return m_CopyPagesGallerySettings; }
			// Copies only the three flags into the existing object, so other fields of value are
			// ignored; a null value throws.
			set 
			{
				m_CopyPagesGallerySettings.CopyMasterPages = value.CopyMasterPages;
				m_CopyPagesGallerySettings.CopyPageLayouts = value.CopyPageLayouts;
				m_CopyPagesGallerySettings.CopyResources = value.CopyResources;
			}
		}
		#region Constructors

		/// <summary>
		/// Builds fresh list options and creation settings so the forwarding properties work before
		/// Configure or FromXml runs.
		/// </summary>
		public SPCopySiteCollectionOperation()
		{
			this.CopyListSettings = new SPCopyListOptions();
			this.m_createSiteSettings = new SPCreateSiteCollectionSettings();
			this.CreateNewSubSite = false;
		}

		#endregion

		#region Overridden Methods

		public override bool Configure()
		{
			// Shown before any check, so it appears even when Configure then returns false.
			this.ShowNag();
			if (this.DestinationContainer == null)
				return false;
			SPNode destinationNode = this.DestinationContainer.Node;
			if (!(destinationNode is SPServer))
				return false;

			// Both problems are collected before throwing, so a server with neither web
			// applications nor languages reports two lines in one exception.
			string errorMessage = "";
			if (((SPServer)destinationNode).WebApplications.Count == 0)
				errorMessage += "Could not enumerate target web applications \n";
			if (((SPServer)destinationNode).Languages.Count == 0)
				errorMessage += "Could not enumerate target language packs \n";

			if (errorMessage.Length > 0)
				throw new System.Exception("Unable to fetch necessary server information for this operation. This may be because SharePoint Shared Services are not configured correctly in SharePoint Central Administration. \n\n" + errorMessage);

			System.Windows.Forms.DialogResult copySiteResult;
			SPServer destinationServer = (SPServer)destinationNode;
			this.m_createSiteSettings.TargetServer = destinationServer;
			SPCopySiteCollectionDialog copySiteDialog = new SPCopySiteCollectionDialog(this);
			SPLanguage selectedLanguage;

			// The source culture number is used as a string key, e.g. 1033 looks up "1033"; when
			// that is absent, the first language is used, and the check above guarantees there is
			// one.
			int sourceCulture = ((SPWeb)this.SourceNode.Node.ParentSite).RegionalCulture;
            selectedLanguage = destinationServer.Languages[sourceCulture.ToString()];
			if (selectedLanguage == null)
			{
				selectedLanguage = destinationServer.Languages[0];
			}
			// The mappings take the chosen language's LCID before the dialog shows the templates
			// of that same language.
			this.TemplateMappings.LCID = selectedLanguage.LCID.ToString();

			copySiteDialog.TargetTemplates = selectedLanguage.TemplateArray;
			// Re-selects the sub-site template by name among the target templates, so
			// SelectedSubSiteTemplate must already be set.
			copySiteDialog.SelectedSubSiteTemplate = new SPTemplateCollection(copySiteDialog.TargetTemplates)[this.SelectedSubSiteTemplate.Name];
			copySiteDialog.MapTemplates = this.MapTemplates;
			copySiteDialog.CopyChildren = this.CopyChildren;
			copySiteDialog.CopyListContent = this.CopyListContent;
			copySiteDialog.ListOptions = this.CopyListSettings;
			copySiteDialog.TemplateMappings = this.TemplateMappings;
			copySiteDialog.CopyWebPartPage = this.CopyWebPartPage;
			copySiteDialog.CopyWebPartPageOperation = this.CopyWebPartPageOperation;
			copySiteDialog.CopyPermissions = this.CopyPermissions;
			copySiteDialog.DeleteExistingPermissions = this.DeleteExistingPermissions;
			copySiteDialog.ListNameMappings = this.ListNameMappings;
			copySiteDialog.ListFilters = this.ListFilters;
			copySiteDialog.IgnoreListFilterCase = this.IgnoreListFilterCase;
			copySiteDialog.SiteFilters = this.SiteFilters;
			copySiteDialog.IgnoreSiteFilterCase = this.IgnoreSiteFilterCase;
			copySiteDialog.ApplySiteTheme = this.ApplySiteTheme;
			copySiteDialog.ApplyMasterPage = this.ApplyMasterPage;
			copySiteDialog.CopyMasterPageGallery = this.CopyPagesGallery;
			copySiteDialog.PagesGallerySettings = this.PagesGallerySettings;
			copySiteDialog.ComprehensiveLinkCorrection = this.ComprehensiveLinkCorrectionEnabled;

			// The current template is looked up again by name in the chosen language; if Template
			// is null, reading Name throws.
			this.SiteCollectionCreationSettings.Template = selectedLanguage.Templates[this.SiteCollectionCreationSettings.Template.Name];
			copySiteDialog.SiteCollectionSettings = this.SiteCollectionCreationSettings;
			copySiteResult = copySiteDialog.ShowDialog();

			if (copySiteResult == DialogResult.OK)
			{
				this.BeginUpdate();
				// Replaces the whole settings object with the dialog's, so values set earlier
				// through the forwarding properties are taken from the dialog.
				this.SiteCollectionCreationSettings = copySiteDialog.SiteCollectionSettings;
				this.SelectedSubSiteTemplate = copySiteDialog.SelectedSubSiteTemplate;
				this.MapTemplates = copySiteDialog.MapTemplates;
				this.CopyChildren = copySiteDialog.CopyChildren;
				this.CopyListContent = copySiteDialog.CopyListContent;
				this.CopyListSettings = copySiteDialog.ListOptions;
				this.TemplateMappings = copySiteDialog.TemplateMappings;
				this.CopyWebPartPage = copySiteDialog.CopyWebPartPage;
				this.CopyWebPartPageOperation = copySiteDialog.CopyWebPartPageOperation;
				this.CopyPermissions = copySiteDialog.CopyPermissions;
				this.DeleteExistingPermissions = copySiteDialog.DeleteExistingPermissions;
				// The mapping table is emptied in place and then refilled from the dialog's keys;
				// in the personal-site subclass this edits the shared static table.
				this.ListNameMappings.Clear();
				this.ListFilters = copySiteDialog.ListFilters;
				this.IgnoreListFilterCase = copySiteDialog.IgnoreListFilterCase;
				this.SiteFilters = copySiteDialog.SiteFilters;
				this.IgnoreSiteFilterCase = copySiteDialog.IgnoreSiteFilterCase;
				this.ApplySiteTheme = copySiteDialog.ApplySiteTheme;
				this.ApplyMasterPage = copySiteDialog.ApplyMasterPage;
				this.CopyPagesGallery = copySiteDialog.CopyMasterPageGallery;
				this.PagesGallerySettings = copySiteDialog.PagesGallerySettings;
                this.ComprehensiveLinkCorrectionEnabled = copySiteDialog.ComprehensiveLinkCorrection;

				foreach (string key in copySiteDialog.ListNameMappings.Keys)
				{
					this.ListNameMappings.Add(key, copySiteDialog.ListNameMappings[key]);
				}

				// A failure to store defaults is swallowed so that EndUpdate still runs and the
				// operation is still marked configured.
				try { OperationDefaults.SetDefaults(this); }
				catch { }

				this.EndUpdate();
				// Set only on OK; cancelling leaves the flag as it was.
				m_bConfigured = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		public override void ToXml(System.Xml.XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopySiteCollection");
			this.ToXmlList(xmlWriter);
			this.ToXmlSite(xmlWriter);
			this.SiteCollectionCreationSettings.ToXml(xmlWriter);
			//object for properties on Copy of Site Collection dialog to the wizard
			xmlWriter.WriteStartElement("CopySiteCollectionProperties");
			// Boolean.ToString writes "True" or "False", which Boolean.Parse in FromXml and
			// ImportSettings reads back.
			xmlWriter.WriteAttributeString("CopyMasterPageGallery", this.CopyPagesGallery.ToString());
			this.PagesGallerySettings.ToXmlPagesGallery(xmlWriter);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		public override void FromXml(System.Xml.XmlNode node)
		{
			base.FromXml(node);
			// Parsed from the same node after the base read, discarding the creation settings the
			// operation had before.
			this.SiteCollectionCreationSettings = new SPCreateSiteCollectionSettings(node);
			// The ".//" path matches the first such element at any depth under node.
			XmlNode settings = node.SelectSingleNode(".//CopySiteCollectionProperties");
			
			if (settings != null)
			{
				XmlNode attrib = settings.Attributes["CopyMasterPageGallery"];
	
				// When the attribute is missing, the flag keeps its current value (true by
				// default); a value that is not a boolean makes Boolean.Parse throw a
				// FormatException.
				if (attrib != null)
				{
					this.CopyPagesGallery = Boolean.Parse(attrib.Value);
				}
				// Gallery flags are read even when the CopyMasterPageGallery attribute is missing.
				this.PagesGallerySettings.FromXmlPagesGallery(settings);
			
			}
		}

		/// <summary>
		/// Differs from ToXml only in using the list options' ExportSettings and WriteSiteSettings
		/// for the list and site parts.
		/// </summary>
		public override void ExportSettings(System.Xml.XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopySiteCollection");
			this.CopyListSettings.ExportSettings(xmlWriter);
			this.WriteSiteSettings(xmlWriter);
			this.SiteCollectionCreationSettings.ToXml(xmlWriter);
			xmlWriter.WriteStartElement("CopySiteCollectionProperties");
			xmlWriter.WriteAttributeString("CopyMasterPageGallery", this.CopyPagesGallery.ToString());
			this.PagesGallerySettings.ToXmlPagesGallery(xmlWriter);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		public override void ImportSettings(XmlNode node)
		{
			// Title, URL and template are saved first because the base import and the new settings
			// object overwrite them. Non-empty values are then put back; e.g. Title "Team" stays
			// "Team" after importing "Sales", while an empty Title takes "Sales".
			string title = this.Title;
			string url = this.URL;
			SPTemplate template = this.Template;
			base.ImportSettings(node);
			this.SiteCollectionCreationSettings = new SPCreateSiteCollectionSettings(node);

			if (title != null && title.Length > 0)
			{
				this.Title = title;
			}
			if (url != null && url.Length > 0)
			{
				this.URL = url;
			}
			if (template != null)
			{
				this.Template = template;
			}
			XmlNode settings = node.SelectSingleNode(".//CopySiteCollectionProperties");

			if (settings != null)
			{
				XmlNode attrib = settings.Attributes["CopyMasterPageGallery"];

				if (attrib != null)
				{
					this.CopyPagesGallery = Boolean.Parse(attrib.Value);
				}
				this.PagesGallerySettings.FromXmlPagesGallery(settings);

			}
		}
		#endregion

		/// <summary>
		/// Differs from the personal-site subclass key, so the two operations keep separate stored
		/// defaults.
		/// </summary>
		public override string DefaultsKey
		{
			get { return "CopySiteCollectionDefaults"; }
		}
	}
}
