using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Brabefen.SharePoint.RPC;

namespace Brabefen.SharePoint
{
	public partial class SPSite
	{
		/// <summary>The site collection's master page gallery (_catalogs/masterpage), or null when it has none.</summary>
		public SPPageLayoutList PageLayouts
		{
			get
			{
				foreach ( SPList list in Lists )
				{
					if ( list is SPPageLayoutList ) return (SPPageLayoutList)list;
				}
				return null;
			}
		}
	}

	public partial class SPList
	{
		/// <summary>The server template of a publishing site's Pages library.</summary>
		internal const string PagesTemplate = "850";
	}

	public partial class SPListItem
	{
		/// <summary>The same item under a more special class.</summary>
		protected SPListItem( SPListItem item )
		{
			m_list = item.m_list;
			m_values = item.m_values;
		}

		/// <summary>The file name of an item of a library.</summary>
		internal string FileName
		{
			get { return Raw( "FileLeafRef" ) == null ? null : Lookup( Raw( "FileLeafRef" ) ); }
		}

		/// <summary>The file of an item of a library, downloaded.</summary>
		internal byte[] Download()
		{
			SiteContext context = ParentList.SiteContext;
			if ( context.UsingFormsAuthentication ) context.UpdateFormsAuthCookie();
			return Brabefen.Web.InternetExplorer.WebClient.DownloadURLToByteArray( context.Credentials,
				context.HostName + "/" + Lookup( Raw( "FileRef" ) ).TrimStart( '/' ), context.FormsAuthCookie );
		}
	}

	/// <summary>A master page (.master) of the master page gallery.</summary>
	public partial class SPMasterPage : SPListItem
	{
		internal SPMasterPage( SPListItem item ) : base( item )
		{
		}

		public string FileRefName
		{
			get { return FileName; }
		}

		/// <summary>The file's content.</summary>
		public byte[] PageData
		{
			get { return Download(); }
		}

		/// <summary>The file's meta-info for an upload.</summary>
		public string ToMetaString()
		{
			return ToMetaString( null );
		}
	}

	/// <summary>A page layout (.aspx) of the master page gallery.</summary>
	public partial class SPPageLayout : SPListItem
	{
		internal SPPageLayout( SPListItem item ) : base( item )
		{
		}

		public string FileRefName
		{
			get { return FileName; }
		}

		public byte[] PageData
		{
			get { return Download(); }
		}

		public string ToMetaString()
		{
			return ToMetaString( null );
		}
	}

	/// <summary>The master pages of a gallery folder, by file name.</summary>
	public partial class SPMasterPageCollection : IEnumerable
	{
		private List<SPMasterPage> m_pages = new List<SPMasterPage>();

		internal SPMasterPageCollection( SPList folder )
		{
			foreach ( SPListItem item in folder.ListItems )
			{
				if ( item.FileName != null && item.FileName.EndsWith( ".master", StringComparison.OrdinalIgnoreCase ) ) m_pages.Add( new SPMasterPage( item ) );
			}
		}

		/// <summary>The master page with that file name, or null.</summary>
		public SPMasterPage this[string sName]
		{
			get { return m_pages.Find( page => String.Equals( page.FileRefName, sName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_pages.GetEnumerator();
		}
	}

	/// <summary>The page layouts of a gallery folder.</summary>
	public partial class SPPageLayoutCollection : IEnumerable
	{
		private List<SPPageLayout> m_layouts = new List<SPPageLayout>();

		internal SPPageLayoutCollection( SPList folder )
		{
			foreach ( SPListItem item in folder.ListItems )
			{
				if ( item.FileName != null && item.FileName.EndsWith( ".aspx", StringComparison.OrdinalIgnoreCase ) ) m_layouts.Add( new SPPageLayout( item ) );
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_layouts.GetEnumerator();
		}
	}

	/// <summary>The master page gallery of a site collection (server template 116).</summary>
	public partial class SPPageLayoutList : SPLibrary
	{
		internal SPPageLayoutList( SPWeb web, XmlNode xmlList ) : base( web, xmlList )
		{
		}

		public SPMasterPageCollection MasterPages
		{
			get { return new SPMasterPageCollection( this ); }
		}

		public SPPageLayoutCollection PageLayouts
		{
			get { return new SPPageLayoutCollection( this ); }
		}

		protected override IFolder NewFolder( XmlNode row )
		{
			return new SPPageLayoutFolder( this, row );
		}
	}

	/// <summary>A folder of the master page gallery.</summary>
	public partial class SPPageLayoutFolder : SPLibraryFolder
	{
		internal SPPageLayoutFolder( SPList parent, XmlNode row ) : base( parent, row )
		{
		}

		public SPMasterPageCollection MasterPages
		{
			get { return new SPMasterPageCollection( this ); }
		}

		public SPPageLayoutCollection PageLayouts
		{
			get { return new SPPageLayoutCollection( this ); }
		}

		protected override IFolder NewFolder( XmlNode row )
		{
			return new SPPageLayoutFolder( this, row );
		}
	}

	/// <summary>
	/// What pages are made in (a publishing Pages library or a folder of it): a page from its layout, a page
	/// with a source of its own, or a wiki page. Each uploads the page with its meta-info and item XML and
	/// gives back the page's file name; document receives its server-relative URL.
	/// </summary>
	public partial interface ISPPagesTarget
	{
		string BuildWebPage( string sFileName, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType );

		string BuildWikiPage( string sFileName, Documents.DocumentEditInfo editInfo, SPList source, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType );

		string CreateCustomizedWebPage( string sFileName, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, object pageString, out string sDocument, string sCheckInType );
	}

	/// <summary>The page sources ISPPagesTarget makes, and the upload they share.</summary>
	internal static class SPPagesTarget
	{
		/// <summary>A publishing page: it shows the layout its item names (PublishingPageLayout).</summary>
		internal const string PublishingPage = "<%@ Page Inherits=\"Microsoft.SharePoint.Publishing.TemplateRedirectionPage,Microsoft.SharePoint.Publishing\" %>";

		/// <summary>A wiki page: its text is the item's WikiField.</summary>
		internal const string WikiPage = "<%@ Page Inherits=\"Microsoft.SharePoint.WebPartPages.WikiEditPage,Microsoft.SharePoint\" %>";

		/// <summary>Uploads the page into the folder and, for a "major" check-in, publishes it.</summary>
		internal static string Upload( SPList folder, string sFileName, string sPage, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType )
		{
			SPWeb web = folder.ParentWeb;
			Documents.PutDocument( folder.SiteContext, web.ID, null, folder.RelativeAddress, ref sFileName, sMetaInfo, null, "", Encoding.UTF8.GetBytes( sPage ), editInfo, true, sItemXml );
			sDocument = "/" + folder.SiteRelativeAddress.Trim( '/' ) + "/" + sFileName;
			if ( sCheckInType == "major" ) RPCUtil.PublishDocument( folder.SiteContext, folder, web.SiteContext.HostName + sDocument, "", folder.SiteContext.UserName );
			return sFileName;
		}
	}

	/// <summary>The Pages library of a publishing site (server template 850).</summary>
	public partial class SPPagesList : SPLibrary, ISPPagesTarget
	{
		internal SPPagesList( SPWeb web, XmlNode xmlList ) : base( web, xmlList )
		{
		}

		protected override IFolder NewFolder( XmlNode row )
		{
			return new SPPagesFolder( this, row );
		}

		public string BuildWebPage( string sFileName, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType )
		{
			return SPPagesTarget.Upload( this, sFileName, SPPagesTarget.PublishingPage, editInfo, sMetaInfo, sItemXml, out sDocument, sCheckInType );
		}

		public string BuildWikiPage( string sFileName, Documents.DocumentEditInfo editInfo, SPList source, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType )
		{
			return SPPagesTarget.Upload( this, sFileName, SPPagesTarget.WikiPage, editInfo, sMetaInfo, sItemXml, out sDocument, sCheckInType );
		}

		public string CreateCustomizedWebPage( string sFileName, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, object pageString, out string sDocument, string sCheckInType )
		{
			return SPPagesTarget.Upload( this, sFileName, Convert.ToString( pageString ), editInfo, sMetaInfo, sItemXml, out sDocument, sCheckInType );
		}
	}

	/// <summary>A folder of a Pages library.</summary>
	public partial class SPPagesFolder : SPLibraryFolder, ISPPagesTarget
	{
		internal SPPagesFolder( SPList parent, XmlNode row ) : base( parent, row )
		{
		}

		protected override IFolder NewFolder( XmlNode row )
		{
			return new SPPagesFolder( this, row );
		}

		public string BuildWebPage( string sFileName, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType )
		{
			return SPPagesTarget.Upload( this, sFileName, SPPagesTarget.PublishingPage, editInfo, sMetaInfo, sItemXml, out sDocument, sCheckInType );
		}

		public string BuildWikiPage( string sFileName, Documents.DocumentEditInfo editInfo, SPList source, string sMetaInfo, string sItemXml, out string sDocument, string sCheckInType )
		{
			return SPPagesTarget.Upload( this, sFileName, SPPagesTarget.WikiPage, editInfo, sMetaInfo, sItemXml, out sDocument, sCheckInType );
		}

		public string CreateCustomizedWebPage( string sFileName, Documents.DocumentEditInfo editInfo, string sMetaInfo, string sItemXml, object pageString, out string sDocument, string sCheckInType )
		{
			return SPPagesTarget.Upload( this, sFileName, Convert.ToString( pageString ), editInfo, sMetaInfo, sItemXml, out sDocument, sCheckInType );
		}
	}
}
