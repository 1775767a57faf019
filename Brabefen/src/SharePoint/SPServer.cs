using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A connection to a server's root (its web application): the root site plus every site
	/// collection of the server and the languages installed on it.
	/// </summary>
	public partial class SPServer : SPSite
	{
		private SPSiteCollection m_sites;
		private SPLanguageCollection m_languages;
		private List<SPWebApplication> m_webApplications;

		public SPServer( SiteContext context ) : base( context )
		{
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPServer; }
		}

		/// <summary>
		/// The site collections of the server (SiteData.asmx GetContent: the web application's content
		/// databases, then the sites of each).
		/// </summary>
		public SPSiteCollection Sites
		{
			get
			{
				if ( m_sites == null )
				{
					SiteDataService service = new SiteDataService( SiteContext );
					List<SPSite> sites = new List<SPSite>();
					XmlNode server = service.GetContent( "VirtualServer", null, true );
					foreach ( XmlNode database in server.SelectNodes( "ContentDatabases/ContentDatabase" ) )
					{
						XmlNode content = service.GetContent( "ContentDatabase", database.Attributes["ID"].Value, true );
						foreach ( XmlNode site in content.SelectNodes( "Sites/Site" ) )
						{
							string sUrl = site.Attributes["URL"].Value;
							sites.Add( SameUrl( sUrl, Address ) ? this : new SPSite( this, sUrl ) );
						}
					}
					m_sites = new SPSiteCollection( sites );
				}
				return m_sites;
			}
		}

		/// <summary>The languages installed on the server (Admin.asmx GetLanguages).</summary>
		public SPLanguageCollection Languages
		{
			get
			{
				if ( m_languages == null ) m_languages = new SPLanguageCollection( SiteContext, new AdminService( SiteContext ).GetLanguages() );
				return m_languages;
			}
		}

		/// <summary>
		/// The web application the server serves (SiteData.asmx GetContent of the VirtualServer: its
		/// address, name and managed paths).
		/// </summary>
		public List<SPWebApplication> WebApplications
		{
			get
			{
				if ( m_webApplications == null )
				{
					XmlNode server = new SiteDataService( SiteContext ).GetContent( "VirtualServer", null, false );
					List<string> paths = new List<string>();
					foreach ( XmlNode path in server.SelectNodes( "Paths/Path" ) ) paths.Add( path.Attributes["Name"].Value );
					XmlNode metadata = server.SelectSingleNode( "Metadata" );
					m_webApplications = new List<SPWebApplication>();
					m_webApplications.Add( new SPWebApplication( metadata.Attributes["URL"].Value, metadata.Attributes["Name"].Value, paths ) );
				}
				return m_webApplications;
			}
		}

		/// <summary>Reads the site collections again; with bDeep also the root web's sub-webs and lists.</summary>
		public override void FetchChildren( bool bDeep )
		{
			m_sites = null;
			m_languages = null;
			m_webApplications = null;
			if ( bDeep ) base.FetchChildren( true );
			SPSiteCollection sites = Sites;
		}
	}

	/// <summary>The site collections of a server, by address.</summary>
	public partial class SPSiteCollection : IEnumerable
	{
		private List<SPSite> m_sites;

		public SPSiteCollection( List<SPSite> sites )
		{
			m_sites = sites;
		}

		public int Count
		{
			get { return m_sites.Count; }
		}

		/// <summary>The site collection at that absolute address, or null.</summary>
		public SPSite this[string sUrl]
		{
			get { return m_sites.Find( site => SPNode.SameUrl( site.Address, sUrl ) ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_sites.GetEnumerator();
		}
	}
}

namespace Brabefen.SharePoint
{
	/// <summary>A web application of a server: its address, name and managed paths ("sites").</summary>
	public partial class SPWebApplication
	{
		internal SPWebApplication( string sUrl, string sName, List<string> paths )
		{
			URL = sUrl;
			Name = sName;
			Paths = paths;
		}

		public string URL { get; private set; }

		public string Name { get; private set; }

		public List<string> Paths { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
