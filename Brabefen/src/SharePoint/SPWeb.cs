using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A SharePoint web: its properties (Webs.asmx GetWeb), sub-webs, lists, templates, content types,
	/// users and groups, each read on first use.
	/// </summary>
	public partial class SPWeb : SPNode
	{
		private XmlNode m_xmlWeb;
		private SPWebCollection m_subWebs;
		private SPListCollection m_lists;
		private SPListTemplate[] m_listTemplates;
		private SPTemplate[] m_templates;
		private SPContentTypeCollection m_contentTypes;
		private SPUserCollection m_users;
		private SPGroupCollection m_groups;

		/// <summary>The web at the context's address, at the top of a tree.</summary>
		protected SPWeb( SiteContext context ) : base( context, null )
		{
		}

		/// <summary>A web below another node; it gets its own context for its address.</summary>
		protected internal SPWeb( SPNode parent, string sUrl ) : base( parent.SiteContext.ForWeb( sUrl ), parent )
		{
		}

		/// <summary>The &lt;Web&gt; element of GetWeb, read once.</summary>
		protected XmlNode WebXml
		{
			get
			{
				if ( m_xmlWeb == null ) m_xmlWeb = new WebsService( SiteContext ).GetWeb( SiteContext.Address );
				return m_xmlWeb;
			}
		}

		private string WebAttribute( string sName )
		{
			XmlAttribute attribute = WebXml.Attributes[sName];
			return attribute == null ? null : attribute.Value;
		}

		public override string Address
		{
			get { return SiteContext.Address; }
		}

		public override string Name
		{
			get { return DisplayName; }
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPWeb; }
		}

		/// <summary>The title.</summary>
		public string DisplayName
		{
			get { return WebAttribute( "Title" ); }
		}

		/// <summary>The last segment of the web's URL.</summary>
		public string URLName
		{
			get { return LastSegment( Address ); }
		}

		/// <summary>The web's id as "{guid}".</summary>
		public string ID
		{
			get { return "{" + GUID + "}"; }
		}

		public string GUID
		{
			get { return new Guid( WebAttribute( "Id" ) ).ToString(); }
		}

		/// <summary>Server-relative URL of the web.</summary>
		public string RelativePath
		{
			get { return new Uri( Address ).AbsolutePath.TrimEnd( '/' ); }
		}

		public string SiteCollectionURL
		{
			get { return ParentSite.Address; }
		}

		public bool IsRootWeb
		{
			get { return this is SPSite; }
		}

		/// <summary>The web's locale id.</summary>
		public int RegionalCulture
		{
			get { return Int32.Parse( WebAttribute( "Language" ), CultureInfo.InvariantCulture ); }
		}

		/// <summary>The theme, "" for the default one.</summary>
		public string Theme
		{
			get { return WebAttribute( "Theme" ) ?? ""; }
			set { ApplyTheme( value ); }
		}

		public SPWebMetaData MetaData
		{
			get { return new SPWebMetaData( WebAttribute( "Description" ) ); }
		}

		/// <summary>The direct sub-webs (Webs.asmx GetWebCollection).</summary>
		public SPWebCollection SubWebs
		{
			get
			{
				if ( m_subWebs == null )
				{
					List<SPWeb> webs = new List<SPWeb>();
					foreach ( XmlNode web in new WebsService( SiteContext ).GetWebCollection().ChildNodes )
					{
						if ( web is XmlElement ) webs.Add( new SPWeb( this, web.Attributes["Url"].Value ) );
					}
					m_subWebs = new SPWebCollection( webs );
				}
				return m_subWebs;
			}
		}

		/// <summary>The lists (Lists.asmx GetListCollection) but the hidden ones (the user information list); document libraries are SPLibrary.</summary>
		public SPListCollection Lists
		{
			get
			{
				if ( m_lists == null )
				{
					List<SPList> lists = new List<SPList>();
					foreach ( XmlNode list in new ListService( SiteContext ).GetListCollection().ChildNodes )
					{
						if ( list is XmlElement && !String.Equals( list.Attributes["Hidden"].Value, "True", StringComparison.OrdinalIgnoreCase ) ) lists.Add( SPList.Create( this, list ) );
					}
					m_lists = new SPListCollection( lists.ToArray() );
				}
				return m_lists;
			}
		}

		/// <summary>The list templates of the web (Webs.asmx GetListTemplates).</summary>
		public SPListTemplate[] ListTemplates
		{
			get
			{
				if ( m_listTemplates == null )
				{
					List<SPListTemplate> templates = new List<SPListTemplate>();
					foreach ( XmlNode template in new WebsService( SiteContext ).GetListTemplates().ChildNodes )
					{
						if ( template is XmlElement ) templates.Add( new SPListTemplate( template ) );
					}
					m_listTemplates = templates.ToArray();
				}
				return m_listTemplates;
			}
		}

		/// <summary>The site templates offered for new webs, in the web's language (Sites.asmx GetSiteTemplates).</summary>
		public SPTemplate[] Templates
		{
			get
			{
				if ( m_templates == null ) m_templates = SPTemplate.Read( SiteContext, RegionalCulture );
				return m_templates;
			}
		}

		/// <summary>The content types of the web (Webs.asmx GetContentTypes).</summary>
		public SPContentTypeCollection ContentTypes
		{
			get
			{
				if ( m_contentTypes == null ) m_contentTypes = new SPContentTypeCollection( new WebsService( SiteContext ).GetContentTypes() );
				return m_contentTypes;
			}
		}

		/// <summary>The users of the web (UserGroup.asmx GetUserCollectionFromWeb).</summary>
		public SPUserCollection Users
		{
			get
			{
				if ( m_users == null ) m_users = new SPUserCollection( new UserGroupService( SiteContext ).GetUserCollectionFromWeb().FirstChild ).Of( this );
				return m_users;
			}
		}

		/// <summary>The groups of the web (UserGroup.asmx GetGroupCollectionFromWeb).</summary>
		public SPGroupCollection Groups
		{
			get
			{
				if ( m_groups == null ) m_groups = new SPGroupCollection( new UserGroupService( SiteContext ).GetGroupCollectionFromWeb().FirstChild );
				return m_groups;
			}
		}

		/// <summary>Reads the web, its sub-webs and its lists again.</summary>
		public override void FetchChildren( bool bDeep )
		{
			ReleaseChildren();
			m_xmlWeb = null;
			SPWebCollection webs = SubWebs;
			SPListCollection lists = Lists;
		}

		public override void ReleaseChildren()
		{
			m_subWebs = null;
			m_lists = null;
			m_listTemplates = null;
			m_templates = null;
			m_contentTypes = null;
			ResetUsers();
		}

		/// <summary>Drops the users and groups read, so that they are read again.</summary>
		public void ResetUsers()
		{
			m_users = null;
			m_groups = null;
		}
	}

	/// <summary>The sub-webs of a web, by URL name, title or address.</summary>
	public partial class SPWebCollection : IEnumerable
	{
		private List<SPWeb> m_webs;

		internal SPWebCollection( List<SPWeb> webs )
		{
			m_webs = webs;
		}

		public int Length
		{
			get { return m_webs.Count; }
		}

		public SPWeb this[string sName]
		{
			get
			{
				foreach ( SPWeb web in m_webs )
				{
					if ( String.Equals( web.URLName, sName, StringComparison.OrdinalIgnoreCase ) || SPNode.SameUrl( web.Address, sName ) ) return web;
				}
				foreach ( SPWeb web in m_webs )
				{
					if ( String.Equals( web.DisplayName, sName, StringComparison.OrdinalIgnoreCase ) ) return web;
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_webs.GetEnumerator();
		}
	}

	/// <summary>Descriptive data of a web.</summary>
	public partial class SPWebMetaData
	{
		internal SPWebMetaData( string sDescription )
		{
			Description = sDescription ?? "";
		}

		public string Description { get; private set; }
	}
}
