using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.SharePoint.Service;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// The site-level settings of a web: its template, sub-webs made by name, the settings written through the
	/// extensions service (tree view, quick launch, navigation inheritance, theme), its FrontPage meta-info
	/// and its master pages.
	/// </summary>
	public partial class SPWeb
	{
		private SPTemplate m_siteTemplate;
		private Hashtable m_rpcProperties;

		/// <summary>The template the web was made from (SiteData.asmx GetWeb), null when the server gives none.</summary>
		public SPTemplate SiteTemplate
		{
			get
			{
				if ( m_siteTemplate == null )
				{
					XmlNode metadata = new SiteDataService( SiteContext ).GetWeb();
					XmlAttribute template = metadata == null ? null : metadata.Attributes["WebTemplate"];
					if ( template == null ) return null;
					XmlAttribute configuration = metadata.Attributes["Configuration"];
					m_siteTemplate = new SPTemplate( template.Value + "#" + ( configuration == null ? "0" : configuration.Value ) );
				}
				return m_siteTemplate;
			}
		}

		/// <summary>The extensions service of the web's machine.</summary>
		internal IMLSharePointService ExtensionsService
		{
			get { return MLSharePointServiceProxy.GetService( SiteContext.Machine ); }
		}

		/// <summary>Throws the error text an extensions service call gave back.</summary>
		internal static void CheckServiceError( string sError )
		{
			if ( sError != null ) throw new Exception( sError );
		}

		public bool TreeViewEnabled
		{
			get
			{
				string sError;
				bool bValue = ExtensionsService.GetWebTreeViewEnabled( Address, ID, out sError );
				CheckServiceError( sError );
				return bValue;
			}
			set
			{
				string sError;
				ExtensionsService.SetWebTreeViewEnabled( Address, ID, value, out sError );
				CheckServiceError( sError );
			}
		}

		public bool QuickLaunchEnabled
		{
			get
			{
				string sError;
				bool bValue = ExtensionsService.GetWebQuickLaunchEnabled( Address, ID, out sError );
				CheckServiceError( sError );
				return bValue;
			}
			set
			{
				string sError;
				ExtensionsService.SetWebQuickLaunchEnabled( Address, ID, value, out sError );
				CheckServiceError( sError );
			}
		}

		/// <summary>Whether the web shows its parent's top navigation bar.</summary>
		public bool InheritsNavigation
		{
			get
			{
				string sError;
				bool bValue = ExtensionsService.GetWebInheritsNavigation( Address, ID, out sError );
				CheckServiceError( sError );
				return bValue;
			}
			set
			{
				string sError;
				ExtensionsService.SetWebInheritsNavigation( Address, ID, value, out sError );
				CheckServiceError( sError );
			}
		}

		/// <summary>Applies a theme ("" the default one) through the extensions service.</summary>
		private void ApplyTheme( string sTheme )
		{
			string sError;
			ExtensionsService.SetSiteTheme( Address, ID, sTheme, out sError );
			CheckServiceError( sError );
			m_xmlWeb = null;
		}

		/// <summary>
		/// The web's FrontPage meta-info (RPC "open service"), keys without their "vti_" prefix in lower case,
		/// values without their type prefix ("SW|").
		/// </summary>
		public Hashtable RPCProperties
		{
			get
			{
				if ( m_rpcProperties == null ) m_rpcProperties = RPC.RPCUtil2.GetMetaInfoRPC( SiteContext, RelativePath );
				return m_rpcProperties;
			}
		}

		private string RPCProperty( string sKey )
		{
			return RPCProperties.ContainsKey( sKey ) ? (string)RPCProperties[sKey] : null;
		}

		/// <summary>Server-relative URL of the master page of the web's own pages.</summary>
		public string DefaultMasterPageName
		{
			get { return RPCProperty( "masterurl" ) ?? ParentSite.RelativePath + "/_catalogs/masterpage/default.master"; }
		}

		/// <summary>Server-relative URL of the master page of publishing pages.</summary>
		public string CustomMasterPageName
		{
			get { return RPCProperty( "custommasterurl" ) ?? DefaultMasterPageName; }
		}

		/// <summary>The master pages as FrontPage meta-info, with absolute URLs.</summary>
		public string GetMasterPageMetaString()
		{
			return "vti_masterurl;SW|" + SiteContext.HostName + DefaultMasterPageName + ";vti_custommasterurl;SW|" + SiteContext.HostName + CustomMasterPageName;
		}

		/// <summary>
		/// The sub-web with that URL name; when there is none and bCreate, a new one made from the template
		/// (Sites.asmx CreateWeb) in the web's language; else null.
		/// </summary>
		public SPWeb GetSubWebByName( string sUrlName, string sTitle, string sDescription, bool bCreate, SPTemplate template )
		{
			SPWeb web = SubWebs[sUrlName];
			if ( web != null && String.Equals( web.URLName, sUrlName, StringComparison.OrdinalIgnoreCase ) ) return web;
			if ( !bCreate ) return null;
			new SitesService( SiteContext ).CreateWeb( Address + "/" + sUrlName, sTitle, sDescription, template.Name, RegionalCulture );
			m_subWebs = null;
			return SubWebs[sUrlName];
		}
	}
}
