/*
 * Configures a step that copies navigation between two SharePoint sites, and saves and loads its
 * settings; it is built on the site-copy operation it extends. Configure shows a warning once,
 * then opens a dialog filled from the three copy flags and the list-name mappings. When that
 * dialog closes with OK, Configure copies the choices back, marks the operation configured and
 * stores them as defaults. ToXml and FromXml save and load the flags for a saved operation.
 * ExportSettings and ImportSettings save and load the flags and the list-name mappings as child
 * elements. FromXml also sets bWarningShown, so a loaded operation is configured without the
 * warning.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyNavigationOperation : SPCopySiteOperation
	{
		#region Variables

		/// <summary>
		/// By default the top navigation bar and quick launch are copied and subsite navigation is
		/// not, until Configure, FromXml or ImportSettings changes these flags.
		/// </summary>
		private bool m_bCopyTopNavBar = true;
		private bool m_bCopyQuickLaunch = true;
		private bool m_bCopySubSiteNavigation = false;
		/// <summary>
		/// Set once the warning has been shown, whatever the answer, or once the operation has been
		/// loaded by FromXml; while it is true, Configure skips the warning.
		/// </summary>
		private bool bWarningShown = false;

		#endregion

		#region Public Properties

		/// <summary>
		/// Callers can only read the three flags; only Configure, FromXml and ImportSettings write
		/// the backing fields.
		/// </summary>
		public bool CopyTopNavBar
		{
			get{return m_bCopyTopNavBar;}
		}

		public bool CopyQuickLaunch
		{
			get{return m_bCopyQuickLaunch;}
		}

		public bool CopySubSiteNavigation
		{
			get{return m_bCopySubSiteNavigation;}
		}

		public override bool Configure()
		{
			// Cancelling the warning returns false before the dialog is built. Because the flag is
			// already set, a second Configure call goes straight to the dialog.
			if (!bWarningShown)
			{
                DialogResult configWarningDialogResult = MessageBox.Show("This operation copies navigation elements and settings between sites. If your source and target sites doen't have the same or similar lists, libraries, parent sites, and sub sites the operation can have unexpected results.", "WARNING", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
				bWarningShown = true;
				if (configWarningDialogResult != DialogResult.OK)
					return false;
			}

            SPCopyNavigationDialog cnd = new SPCopyNavigationDialog();
			cnd.CopyTopNavBar = CopyTopNavBar;
			cnd.CopyQuickLaunch=CopyQuickLaunch;
			cnd.CopySubSiteNavigation=CopySubSiteNavigation;
			cnd.ListNameMappings=ListNameMappings;

            // The dialog offers top navigation copying only when the source web's site and the
            // destination container's site both report a SharePoint version string starting with
            // "12.". The casts require both nodes to hold SPWeb objects.
            if ( ((SPWeb)this.SourceNode.Node).ParentSite.SharePointVersion.StartsWith("12.") &&
                ((SPWeb)this.DestinationContainer.Node).ParentSite.SharePointVersion.StartsWith("12."))
			{
				cnd.CanCopyTopNav = true;
			}
			else
				cnd.CanCopyTopNav = false;

			if (cnd.ShowDialog() == DialogResult.OK)
			{
				m_bCopyTopNavBar = cnd.CopyTopNavBar;
				m_bCopyQuickLaunch = cnd.CopyQuickLaunch;
				m_bCopySubSiteNavigation = cnd.CopySubSiteNavigation;

				// Rebuilds the operation's list-name mappings from the dialog's collection, adding
				// one source-to-target pair for each key.
				ListNameMappings.Clear();
				foreach(string sourceName in cnd.ListNameMappings.Keys)
				{
					ListNameMappings.Add(sourceName, cnd.ListNameMappings[sourceName]);
				}
					
				m_bConfigured = true;
				// Saving defaults is best effort: any exception is swallowed, and Configure still
				// returns true.
				try{OperationDefaults.SetDefaults(this);}catch{}
                return true;
			}

            return false;
		}

        public override void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyNavigation");

			// The flags are written here as attributes; FromXml reads them from either attributes
			// or child elements.
			xmlWriter.WriteAttributeString("CopyTopNavbar", CopyTopNavBar.ToString());
			xmlWriter.WriteAttributeString("CopyQuickLaunch", CopyQuickLaunch.ToString());
			xmlWriter.WriteAttributeString("CopySubSiteNavigation", CopySubSiteNavigation.ToString());

			// ToXmlList writes its content inside the same CopyOperation element, before the end
			// tag is written.
			ToXmlList(xmlWriter);	
				
			xmlWriter.WriteEndElement();
		}

		public override void FromXml(XmlNode node)
		{
			// Base state is loaded first. Each flag is then overwritten only when it is present,
			// so a missing flag keeps its current value. The union XPath matches either a child
			// element or an attribute of that name. Boolean.Parse throws on any text other than
			// true or false in any letter case.
			base.FromXml(node);

			XmlNode n;
			n = node.SelectSingleNode("./CopyTopNavbar | ./@CopyTopNavbar");
			if (n != null)
				m_bCopyTopNavBar = Boolean.Parse(n.InnerText);
			n = node.SelectSingleNode("./CopyQuickLaunch | ./@CopyQuickLaunch");
			if (n != null)
				m_bCopyQuickLaunch = Boolean.Parse(n.InnerText);
			n = node.SelectSingleNode("./CopySubSiteNavigation | ./@CopySubSiteNavigation");
			if (n != null)
				m_bCopySubSiteNavigation = Boolean.Parse(n.InnerText);

			// Marks the warning as already shown, so Configure on a loaded operation goes straight
			// to the dialog.
			bWarningShown = true;
		}

		/// <summary>
		/// Writes the flags as child elements and each list mapping as a ListNameMapping element
		/// with SourceName and TargetName attributes, which is the layout ImportSettings reads
		/// back.
		/// </summary>
		public override void ExportSettings(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("CopyOperation");
			xmlWriter.WriteAttributeString("Type", "CopyNavigation");

			xmlWriter.WriteElementString("CopyTopNavbar", CopyTopNavBar.ToString());
			xmlWriter.WriteElementString("CopyQuickLaunch", CopyQuickLaunch.ToString());
			xmlWriter.WriteElementString("CopySubSiteNavigation", CopySubSiteNavigation.ToString());

			xmlWriter.WriteStartElement("ListNameMappingCollection");
			foreach(string sourceName in ListNameMappings.Keys)
			{
				xmlWriter.WriteStartElement("ListNameMapping");
				xmlWriter.WriteAttributeString("SourceName", sourceName);
				xmlWriter.WriteAttributeString("TargetName", ListNameMappings[sourceName]);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
				
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Unlike FromXml, this reads only child elements, not attributes, and does not call the
		/// base class. The mappings are replaced only when a ListNameMappingCollection element
		/// exists, so an empty collection element clears them.
		/// </summary>
		public override void ImportSettings(XmlNode node)
		{
			XmlNode n;
			n = node.SelectSingleNode("./CopyTopNavbar");
			if (n != null)
				m_bCopyTopNavBar = Boolean.Parse(n.InnerText);
			n = node.SelectSingleNode("./CopyQuickLaunch");
			if (n != null)
				m_bCopyQuickLaunch = Boolean.Parse(n.InnerText);
			n = node.SelectSingleNode("./CopySubSiteNavigation");
			if (n != null)
				m_bCopySubSiteNavigation = Boolean.Parse(n.InnerText);

			n = node.SelectSingleNode("./ListNameMappingCollection");
			if (n != null)
			{
				ListNameMappings.Clear();
				foreach(XmlNode child in n.SelectNodes("./ListNameMapping"))
				{
					string sourceName = child.Attributes["SourceName"].Value;
					string targetName = child.Attributes["TargetName"].Value;

					ListNameMappings.Add(sourceName, targetName);
				}
			}
		}
#endregion
		#region IDefaultable members

        public override string DefaultsKey
        {
            get { return "CopyNavigationDefaults"; }
        }
        #endregion
    }
}
