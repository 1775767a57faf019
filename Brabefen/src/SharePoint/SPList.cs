using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A list of a web, or (in the folder subclasses) one folder of it. What the list holds is read
	/// through Lists.asmx and Views.asmx of the parent web: the schema (GetList), the items and
	/// folders of this folder (GetListItems), the views and the content types.
	/// </summary>
	public partial class SPList : SPNode
	{
		/// <summary>Server templates of blogs, compared with ServerTemplate.</summary>
		public static partial class STemplate
		{
			public static readonly ServerTemplate BlogPosts = Brabefen.SharePoint.ServerTemplate.BlogPosts;
			public static readonly ServerTemplate BlogCategories = Brabefen.SharePoint.ServerTemplate.BlogCategories;
		}

		/// <summary>Large enough for every item of a list (an empty row limit would mean the default view's).</summary>
		internal const string AllRows = "2147483647";

		private XmlNode m_xmlList;
		private XmlNode m_xmlSchema;
		private string m_sFolderUrl;
		private XmlNode m_xmlFolderRow;
		private SPPropertyDescriptorCollection m_fields;
		private SPListItemCollection m_items;
		private SPFolderCollection m_folders;
		private SPViewCollection m_views;
		private SPContentTypeCollection m_contentTypes;

		/// <summary>A list of a web, from its &lt;List&gt; element of GetListCollection.</summary>
		internal SPList( SPWeb web, XmlNode xmlList ) : base( web.SiteContext, web )
		{
			m_xmlList = xmlList;
		}

		/// <summary>A folder of a list (or of a folder), from the folder's z:row.</summary>
		protected SPList( SPList parent, XmlNode row ) : base( parent.SiteContext, parent )
		{
			m_xmlList = parent.m_xmlList;
			m_xmlSchema = parent.m_xmlSchema;
			m_fields = parent.m_fields;
			m_xmlFolderRow = row;
			m_sFolderUrl = "/" + SPListItem.Lookup( row.Attributes["ows_FileRef"].Value );
		}

		/// <summary>A value of a folder's own item ("" when it has none).</summary>
		internal string FolderValue( string sName )
		{
			XmlAttribute attribute = m_xmlFolderRow == null ? null : m_xmlFolderRow.Attributes["ows_" + sName];
			return attribute == null ? "" : SPListItem.Lookup( attribute.Value );
		}

		internal static SPList Create( SPWeb web, XmlNode xmlList )
		{
			if ( xmlList.Attributes["BaseType"].Value != "1" ) return new SPList( web, xmlList );
			string sTemplate = xmlList.Attributes["ServerTemplate"] == null ? null : xmlList.Attributes["ServerTemplate"].Value;
			if ( sTemplate == ( (int)ServerTemplate.MasterPageCatalog ).ToString() ) return new SPPageLayoutList( web, xmlList );
			return sTemplate == PagesTemplate ? new SPPagesList( web, xmlList ) : new SPLibrary( web, xmlList );
		}

		internal string Attribute( string sName )
		{
			XmlAttribute attribute = m_xmlList.Attributes[sName];
			if ( attribute == null ) attribute = Schema.Attributes[sName];
			return attribute == null ? null : attribute.Value;
		}

		/// <summary>The &lt;List&gt; element of GetList, with its fields.</summary>
		internal XmlNode Schema
		{
			get
			{
				if ( m_xmlSchema == null ) m_xmlSchema = new ListService( SiteContext ).GetList( GUID );
				return m_xmlSchema;
			}
		}

		/// <summary>The list without its folders.</summary>
		internal SPList RootList
		{
			get { return this is IFolder ? ( (SPList)ParentNode ).RootList : this; }
		}

		/// <summary>Server-relative URL of this folder ("/sites/x/Docs/A").</summary>
		internal string FolderUrl
		{
			get { return m_sFolderUrl ?? Schema.Attributes["RootFolder"].Value; }
		}

		public override string Address
		{
			get { return SiteContext.HostName + FolderUrl; }
		}

		/// <summary>The title of a list, the name of a folder.</summary>
		public override string Name
		{
			get { return m_sFolderUrl == null ? DisplayName : LastSegment( m_sFolderUrl ); }
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPGenericList; }
		}

		public string DisplayName
		{
			get { return Attribute( "Title" ); }
		}

		public string ListTitle
		{
			get { return DisplayName; }
		}

		/// <summary>The list's id, without braces (callers add them: "{" + GUID + "}").</summary>
		public string GUID
		{
			get { return m_xmlList.Attributes["ID"].Value.Trim( '{', '}' ); }
		}

		public ListType BaseType
		{
			get { return (ListType)Int32.Parse( Attribute( "BaseType" ), CultureInfo.InvariantCulture ); }
		}

		public ServerTemplate ServerTemplate
		{
			get { return (ServerTemplate)Int32.Parse( Attribute( "ServerTemplate" ), CultureInfo.InvariantCulture ); }
		}

		/// <summary>The folder's path as FileDirRef holds it: server-relative, no leading slash.</summary>
		public string SiteRelativeAddress
		{
			get { return FolderUrl.TrimStart( '/' ); }
		}

		/// <summary>The folder's path relative to its web ("Lists/Tasks/A").</summary>
		public string RelativeAddress
		{
			get { return FolderUrl.Substring( ParentWeb.RelativePath.Length ).TrimStart( '/' ); }
		}

		/// <summary>A snapshot of the list's settings.</summary>
		public ListProperties Properties
		{
			get { return new ListProperties( this ); }
		}

		/// <summary>The fields of the list (its schema).</summary>
		public SPPropertyDescriptorCollection Fields
		{
			get
			{
				if ( m_fields == null ) m_fields = new SPPropertyDescriptorCollection( this, Schema.SelectNodes( "*[local-name()='Fields']/*[local-name()='Field']" ) );
				return m_fields;
			}
		}

		/// <summary>The items of this folder (not its sub-folders), all of them unless FetchData chose others.</summary>
		public SPListItemCollection ListItems
		{
			get
			{
				if ( m_items == null ) m_items = FetchItems( "", "" );
				return m_items;
			}
		}

		/// <summary>Reads ListItems again with a CAML Where/OrderBy and ViewFields (see FetchItems).</summary>
		public void FetchData( string sQuery, string sViewFields )
		{
			m_items = FetchItems( sQuery, sViewFields );
		}

		/// <summary>
		/// The items of this folder that a CAML query ("&lt;Where&gt;…&lt;/Where&gt;&lt;OrderBy&gt;…&lt;/OrderBy&gt;", "" for all)
		/// selects, with the fields of sViewFields ("&lt;FieldRef Name='…'/&gt;…", "" for all). A ViewFields
		/// text that begins with "&lt;Rec&gt;" asks for the items of the sub-folders too.
		/// </summary>
		public SPListItemCollection FetchItems( string sQuery, string sViewFields )
		{
			SPListItemCollection items = new SPListItemCollection( this );
			items.FetchData( sQuery, sViewFields );
			return items;
		}

		public SPListItemCollection GetItems( string sQuery )
		{
			return FetchItems( sQuery, "" );
		}

		/// <summary>The item with that ID anywhere in the list, or null.</summary>
		public SPListItem FetchItem( string sID )
		{
			SPListItemCollection items = FetchItems( "<Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + sID + "</Value></Eq></Where>", "<Rec>" );
			return items.Count == 0 ? null : items[0];
		}

		/// <summary>The highest item ID in the list (0 when empty).</summary>
		public int MaxID
		{
			get
			{
				XmlNode row = RootList.QueryRows( "<OrderBy><FieldRef Name=\"ID\" Ascending=\"FALSE\" /></OrderBy>", "<FieldRef Name=\"ID\" />", "RecursiveAll", "1" ).Item( 0 );
				return row == null ? 0 : Int32.Parse( row.Attributes["ows_ID"].Value, CultureInfo.InvariantCulture );
			}
		}

		/// <summary>The folders directly in this folder.</summary>
		public SPFolderCollection SubFolders
		{
			get
			{
				if ( m_folders == null )
				{
					List<IFolder> folders = new List<IFolder>();
					foreach ( XmlNode row in QueryRows( "<Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where>", "", null, AllRows ) )
					{
						folders.Add( NewFolder( row ) );
					}
					m_folders = new SPFolderCollection( folders );
				}
				return m_folders;
			}
		}

		/// <summary>A folder node of this list from the folder's z:row.</summary>
		protected virtual IFolder NewFolder( XmlNode row )
		{
			return new SPFolder( this, row );
		}

		/// <summary>The views of the list (Views.asmx GetViewCollection).</summary>
		public SPViewCollection Views
		{
			get
			{
				if ( m_views == null ) m_views = new SPViewCollection( RootList, new ViewsService( SiteContext ).GetViewCollection( GUID ) );
				return m_views;
			}
		}

		public SPView DefaultView
		{
			get { return Views.Default; }
		}

		/// <summary>Drops the views read, so that they are read again.</summary>
		public void InvalidateViews()
		{
			m_views = null;
		}

		/// <summary>The content types of the list (Lists.asmx GetListContentTypes).</summary>
		public SPContentTypeCollection ContentTypes
		{
			get
			{
				if ( m_contentTypes == null ) m_contentTypes = new SPContentTypeCollection( new ListService( SiteContext ).GetListContentTypes( GUID, "0x01" ) );
				return m_contentTypes;
			}
		}

		/// <summary>Reads the schema, the sub-folders and the items again.</summary>
		public override void FetchChildren( bool bDeep )
		{
			ReleaseChildren();
			SPFolderCollection folders = SubFolders;
			SPListItemCollection items = ListItems;
		}

		public override void ReleaseChildren()
		{
			m_xmlSchema = null;
			m_fields = null;
			m_items = null;
			m_folders = null;
			m_views = null;
			m_contentTypes = null;
		}

		/// <summary>
		/// The z:row elements of GetListItems in this folder. sScope is the ViewAttributes Scope
		/// (null: this folder only); an empty ViewFields asks for every field.
		/// </summary>
		internal XmlNodeList QueryRows( string sQuery, string sViewFields, string sScope, string sRowLimit )
		{
			XmlDocument doc = new XmlDocument();
			XmlElement query = doc.CreateElement( "Query" );
			query.InnerXml = sQuery ?? "";
			XmlElement viewFields = doc.CreateElement( "ViewFields" );
			viewFields.InnerXml = sViewFields ?? "";
			XmlElement options = doc.CreateElement( "QueryOptions" );
			if ( m_sFolderUrl != null ) options.AppendChild( doc.CreateElement( "Folder" ) ).InnerText = RelativeAddress;
			if ( sScope != null ) ( (XmlElement)options.AppendChild( doc.CreateElement( "ViewAttributes" ) ) ).SetAttribute( "Scope", sScope );
			XmlNode answer = new ListService( SiteContext ).GetListItems( GUID, "", query, viewFields, sRowLimit, options );
			XmlNamespaceManager ns = new XmlNamespaceManager( answer.OwnerDocument.NameTable );
			ns.AddNamespace( "z", "#RowsetSchema" );
			return answer.SelectNodes( ".//z:row", ns );
		}
	}

	/// <summary>The lists of a web, by title or id.</summary>
	public partial class SPListCollection : IEnumerable
	{
		private SPList[] m_lists;

		public SPListCollection( SPList[] lists )
		{
			m_lists = lists;
		}

		public int Length
		{
			get { return m_lists.Length; }
		}

		/// <summary>The list with that title, else with that id (with or without braces), or null.</summary>
		public SPList this[string sName]
		{
			get
			{
				foreach ( SPList list in m_lists )
				{
					if ( String.Equals( list.DisplayName, sName, StringComparison.OrdinalIgnoreCase ) ) return list;
				}
				return GetListByGuid( sName );
			}
		}

		public SPList GetListByGuid( string sGuid )
		{
			Guid id;
			if ( !Guid.TryParse( sGuid, out id ) ) return null;
			foreach ( SPList list in m_lists )
			{
				if ( new Guid( list.GUID ) == id ) return list;
			}
			return null;
		}

		public void CopyTo( SPNode[] array, int index )
		{
			m_lists.CopyTo( array, index );
		}

		public IEnumerator GetEnumerator()
		{
			return m_lists.GetEnumerator();
		}
	}
}
