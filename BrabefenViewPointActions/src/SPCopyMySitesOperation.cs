/*
 * Specializes the site collection copy for personal sites. The user picks which personal sites to
 * leave out from a list built from the source server's sites that use template "SPSPERS#0". Those
 * user names are written and read as MySitesToExclude/MySite elements after the base settings. The
 * list-name mapping table is static, so every instance shares it. FromXml and ImportSettings set
 * it to null, which makes the next read rebuild the four default pairs.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;

using Brabefen.Actions;
using Brabefen.DataStructures.Generic;
using Brabefen.Licensing;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyMySitesOperation : SPCopySiteCollectionOperation
	{
		/// <summary>
		/// User names (the last URL segment of each personal site) to leave out; the setter copies
		/// into this same list instead of replacing it.
		/// </summary>
		private List<string> m_listMySites = new List<string>();

		/// <summary>
		/// Shared by all instances; a Clear or Add made through any instance is seen by every other
		/// one until it is reset to null.
		/// </summary>
		private static Dictionary<string, string> s_ListNameMappings;

		public override Dictionary<string, string> ListNameMappings
		{
			get {
				// Built lazily on first read and rebuilt after a reset to null; each pair maps a
				// source list name to a target name, e.g. "My Pictures" to "Shared Pictures".
				if (s_ListNameMappings == null)
				{
					s_ListNameMappings = new Dictionary<string, string>(4);
					s_ListNameMappings.Clear();
					s_ListNameMappings.Add("My Pages", "My Pages");
					s_ListNameMappings.Add("My Pictures", "Shared Pictures");
					s_ListNameMappings.Add("Private Documents", "Personal Documents");
					s_ListNameMappings.Add("Shared Documents", "Shared Documents");
				}
				return s_ListNameMappings;
			}
		}

		public List<string> MySitesToExclude
		{
			get { return m_listMySites; }
			// Copies each item, so holders of the old list reference see the new contents; a null
			// value throws in the foreach.
			set
			{
				m_listMySites.Clear();
				foreach (string s in value)
					m_listMySites.Add(s);
			}
		}

		/// <summary>
		/// Does not call the base Configure, so its destination checks and nag are not run here;
		/// the destination cast throws if the node is not an SPServer.
		/// </summary>
		public override bool Configure()
		{
			// Set again, as SPCopySiteCollectionOperation.Configure does: imported defaults carry no server.
			this.SiteCollectionCreationSettings.TargetServer = (SPServer)this.DestinationContainer.Node;
			SPCopyMySitesDialog dialog = new SPCopyMySitesDialog(this);

			dialog.Languages = this.TargetServer.Languages;
			dialog.WebApplications = this.TargetServer.WebApplications;
			dialog.SelectedLanguage = this.Language;
			dialog.SelectedWebApplication = this.WebApplication;
			dialog.SelectedPath = this.Path;
			dialog.CopyListContent = this.CopyListContent;
			dialog.ListOptions = this.CopyListSettings;
			// Connects to every site on the source server while the dialog is being filled, so
			// this step grows with the number of sites.
			dialog.AvailableMySites = GetAvailableMySites((SPServer)this.SourceNode.Node);
			dialog.MySitesToExclude = this.MySitesToExclude;

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				this.Language = dialog.SelectedLanguage;
				this.WebApplication = dialog.SelectedWebApplication;
				this.Path = dialog.SelectedPath;
				// The template is always the "SPSPERS#0" template of the chosen language, not one
				// picked in the dialog.
				this.Template = this.Language.Templates["SPSPERS#0"];
				this.CopyListContent = dialog.CopyListContent;
				this.CopyListSettings = dialog.ListOptions;
				this.MySitesToExclude = dialog.MySitesToExclude;
				m_bConfigured = true;
				// A failure to store defaults is swallowed, so configuration still counts as
				// successful.
				try { OperationDefaults.SetDefaults(this); }
				catch { }
				return true;
			}

			// Cancelling clears the configured flag, whereas the base Configure leaves it
			// unchanged on cancel.
			m_bConfigured = false;
			return false;
		}

		/// <summary>
		/// Writes the Type "CopyMySites" with no CopySiteCollectionProperties element, so pages
		/// gallery options are not saved by this override.
		/// </summary>
		public override void ToXml(System.Xml.XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyMySites");
			this.ToXmlList(xmlWriter);
			this.ToXmlSite(xmlWriter);
			this.SiteCollectionCreationSettings.ToXml(xmlWriter);
			this.ToXmlMySiteFilter(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public override void FromXml(System.Xml.XmlNode node)
		{
			base.FromXml(node);
			this.FromXmlMySiteFilter(node);
			// Nulling the shared table drops any edited mappings for all instances; the next read
			// returns the four defaults again.
			s_ListNameMappings = null;
		}

		/// <summary>
		/// An empty exclusion list still writes an empty MySitesToExclude element, which reads back
		/// as a cleared list.
		/// </summary>
		public void ToXmlMySiteFilter(System.Xml.XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("MySitesToExclude");
			foreach (string s in this.MySitesToExclude)
			{
				xmlWriter.WriteStartElement("MySite");
				xmlWriter.WriteAttributeString("User", s);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}

		public void FromXmlMySiteFilter(System.Xml.XmlNode node)
		{
			XmlNode mySiteFilterNode = node.SelectSingleNode(".//MySitesToExclude");
			// If the element is missing, the current list stays as it is; if it is present with no
			// MySite children, the list is cleared.
			if (mySiteFilterNode != null)
			{
				m_listMySites.Clear();
				foreach (XmlNode n in mySiteFilterNode.SelectNodes("./MySite"))
				{
					// A MySite element without a User attribute throws a NullReferenceException
					// here.
					m_listMySites.Add(n.Attributes["User"].Value);
				}
			}
		}		

		public override void ExportSettings(System.Xml.XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyMySites");
			this.CopyListSettings.ExportSettings(xmlWriter);
			this.WriteSiteSettings(xmlWriter);
			this.SiteCollectionCreationSettings.ToXml(xmlWriter);
			this.ToXmlMySiteFilter(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public override void ImportSettings(XmlNode node)
		{
			base.ImportSettings(node);
			this.FromXmlMySiteFilter(node);
			s_ListNameMappings = null;
		}

		#region Overriden Props
		public override string DefaultsKey
		{
			get { return "CopyMySitesDefaults"; }
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Returns the text after the last '/' of each matching site URL, e.g. ".../personal/user1"
		/// gives "user1"; a URL ending in '/' gives an empty string.
		/// </summary>
		public static List<string> GetAvailableMySites(SPServer sourceServer)
		{
			List<string> availableMySites = new List<string>();
			foreach (SPSite site in sourceServer.Sites)
			{
				site.SiteContext.CheckConnection();
				if (site.SiteTemplate != null && site.SiteTemplate.Name == "SPSPERS#0")
				{
					string userName = site.Location.URL.Substring(site.Location.URL.LastIndexOf('/') + 1);
					availableMySites.Add(userName);
				}
			}
			return availableMySites;
		}
		#endregion
	}
}
