using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.RPC.WebServices.WebPartPages;

namespace Brabefen.SharePoint
{
	/// <summary>The kinds of web part page a library page can be made as.</summary>
	public enum SPWebPartPageType
	{
		/// <summary>A page of one full-page zone, like a web's home page (layout template 1).</summary>
		HomePage = 1
	}

	public partial class SPWeb
	{
		/// <summary>The web's home page (default.aspx).</summary>
		public SPWebPartPage WebPartPage
		{
			get { return new SPWebPartPage( this ); }
		}

		/// <summary>The URL of the home page, or null when the server has no web part page there.</summary>
		public string WebPartPageUrl
		{
			get
			{
				string sUrl = Address + "/default.aspx";
				try
				{
					new WebPartPagesService( SiteContext ).GetWebPartProperties( sUrl, Storage.Shared );
					return sUrl;
				}
				catch ( System.Web.Services.Protocols.SoapException )
				{
					return null;
				}
			}
		}
	}

	/// <summary>
	/// A web part page: its parts (WebPartPages.asmx, by the page's absolute URL), their zones, and for a
	/// page of a library its check-out and check-in. Non-fatal problems are WarningExceptions.
	/// </summary>
	public partial class SPWebPartPage
	{
		private const string PageLayoutPattern = @"smartpgs\\spstd(\d+)\.aspx";

		private SPWeb m_web;
		private SPList m_list;
		private string m_sUrl;
		private SPWebPartCollection m_parts;
		private string m_sPageString;

		/// <summary>The web's home page.</summary>
		public SPWebPartPage( SPWeb web ) : this( web, web.Address + "/default.aspx" )
		{
		}

		/// <summary>The page at that absolute URL of the web.</summary>
		public SPWebPartPage( SPWeb web, string sUrl )
		{
			m_web = web;
			m_sUrl = sUrl;
		}

		/// <summary>The page that an item of a library is.</summary>
		public SPWebPartPage( SPListItem item )
		{
			m_list = item.ParentList;
			m_web = m_list.ParentWeb;
			m_sUrl = m_web.SiteContext.HostName + "/" + SPListItem.Lookup( item.Raw( "FileRef" ) ).TrimStart( '/' );
		}

		public SPWebPartPage( SPList list, string sName, SPWebPartPageType type, bool bCreate ) : this( list, sName, (int)type, bCreate )
		{
		}

		/// <summary>The page sName of a library; with bCreate it is made (or made again) from the layout template.</summary>
		public SPWebPartPage( SPList list, string sName, int iTemplateId, bool bCreate )
		{
			m_list = list;
			m_web = list.ParentWeb;
			if ( !sName.EndsWith( ".aspx", StringComparison.OrdinalIgnoreCase ) ) sName += ".aspx";
			if ( bCreate )
			{
				string sPage = "<%@ Page Inherits=\"Microsoft.SharePoint.WebPartPages.WebPartPage,Microsoft.SharePoint\" %>\r\n<!-- STS\\doctemp\\smartpgs\\spstd"
					+ iTemplateId.ToString( CultureInfo.InvariantCulture ) + ".aspx -->\r\n";
				string sFolder = list.RelativeAddress;
				Documents.PutDocument( m_web.SiteContext, m_web.ID, null, sFolder, ref sName, "", null, "", Encoding.UTF8.GetBytes( sPage ), null, true, null );
			}
			m_sUrl = list.Address.TrimEnd( '/' ) + "/" + sName;
		}

		/// <summary>Absolute URL of the page.</summary>
		public string Url
		{
			get { return m_sUrl; }
		}

		public SPWeb ParentWeb
		{
			get { return m_web; }
		}

		private WebPartPagesService Service
		{
			get { return new WebPartPagesService( m_web.SiteContext ); }
		}

		/// <summary>The parts of the page, read once (again after a change).</summary>
		public SPWebPartCollection WebParts
		{
			get
			{
				if ( m_parts == null )
				{
					List<SPWebPart> parts = new List<SPWebPart>();
					foreach ( XmlNode part in Service.GetWebPartProperties( m_sUrl, Storage.Shared ).ChildNodes )
					{
						if ( part is XmlElement ) parts.Add( SPWebPart.CreateWebPart( part, this ) );
					}
					m_parts = new SPWebPartCollection( parts );
				}
				return m_parts;
			}
		}

		/// <summary>The zones the page's parts are in, or null when it has none.</summary>
		public List<string> Zones
		{
			get
			{
				List<string> zones = new List<string>();
				foreach ( SPWebPart part in WebParts )
				{
					if ( part.ZoneId != null && !zones.Contains( part.ZoneId ) ) zones.Add( part.ZoneId );
				}
				return zones.Count == 0 ? null : zones;
			}
		}

		/// <summary>Adds a copy of the part (its zone and order as it says); id receives the new part's id.</summary>
		public void AddWebPart( SPWebPart part, ref Guid id )
		{
			id = Service.AddWebPart( m_sUrl, part.ToXml().OuterXml, Storage.Shared );
			m_parts = null;
		}

		/// <summary>Writes a part's zone, order and properties to the part with that id.</summary>
		public void UpdateWebPart( string sGuid, SPWebPart part )
		{
			Service.SaveWebPart( m_sUrl, new Guid( sGuid ), part.ToXml().OuterXml, Storage.Shared );
			m_parts = null;
		}

		public void DeleteAllWebParts()
		{
			foreach ( SPWebPart part in WebParts ) Service.DeleteWebPart( m_sUrl, new Guid( part.Guid ), Storage.Shared );
			m_parts = null;
		}

		/// <summary>Whether the page is a document of a library that wants check-out before a change.</summary>
		public bool UsesChangeControl
		{
			get { return m_list != null && ( m_list.Properties.EnableModeration || m_list.Properties.EnableVersioning ); }
		}

		private string WebRelativeUrl
		{
			get { return m_sUrl.Substring( m_web.Address.Length ).TrimStart( '/' ); }
		}

		/// <summary>Checks the page out (FrontPage RPC "checkout document").</summary>
		public void CheckOut()
		{
			XmlDocument answer = FrontPageRPC.Post( m_web.SiteContext, "checkout document", Documents.WebPath( m_web.SiteContext ),
				"document_name=" + HttpUtility.UrlEncode( WebRelativeUrl ) + "&force=0&timeout=0", null );
			string sError = FrontPageRPC.Error( answer );
			if ( sError != null ) throw new System.ComponentModel.WarningException( "Could not check out " + m_sUrl + ": " + sError );
		}

		/// <summary>Checks the page in with a comment.</summary>
		public void CheckIn( string sComment )
		{
			RPCUtil.PublishDocument( m_web.SiteContext, m_list, m_sUrl, sComment, m_web.SiteContext.UserName );
		}

		/// <summary>Checks the page in as a published major version.</summary>
		public void Publish( string sComment )
		{
			RPCUtil.PublishDocument( m_web.SiteContext, m_list, m_sUrl, sComment, m_web.SiteContext.UserName );
		}

		/// <summary>The page's source ("" when the server gives none).</summary>
		public string PageString
		{
			get
			{
				if ( m_sPageString == null )
				{
					try
					{
						HttpWebRequest request = m_web.SiteContext.CreateRequest( m_sUrl );
						using ( WebResponse response = request.GetResponse() )
						using ( StreamReader reader = new StreamReader( response.GetResponseStream() ) )
						{
							m_sPageString = reader.ReadToEnd();
						}
					}
					catch ( WebException ex )
					{
						if ( ex.Response != null ) ex.Response.Close();
						m_sPageString = "";
					}
				}
				return m_sPageString;
			}
		}

		/// <summary>Whether the page has a source of its own rather than its layout template's.</summary>
		public bool IsUnghosted
		{
			get { return PageString != "" && GuessTemplateID() < 0; }
		}

		/// <summary>The page layout template the page was made from, or -1.</summary>
		public int GuessTemplateID()
		{
			Match match = Regex.Match( PageString, PageLayoutPattern, RegexOptions.IgnoreCase );
			return match.Success ? Int32.Parse( match.Groups[1].Value, CultureInfo.InvariantCulture ) : -1;
		}

		/// <summary>Whether the page at that absolute URL of the site is a web part page.</summary>
		public static bool IsWebPartPage( IBrabefenName site, string sUrl )
		{
			if ( !sUrl.EndsWith( ".aspx", StringComparison.OrdinalIgnoreCase ) ) return false;
			try
			{
				return new WebPartPagesService( ( (SPSite)site ).SiteContext ).GetWebPartProperties( sUrl, Storage.Shared ) != null;
			}
			catch ( System.Web.Services.Protocols.SoapException )
			{
				return false;
			}
		}

		public override string ToString()
		{
			return m_sUrl;
		}
	}

	/// <summary>
	/// A web part, over its definition XML: properties by name (Title, ZoneID, PartOrder, TypeName, …).
	/// SPWebPartV2 is a &lt;WebPart&gt; of the v2 schema (a child element per property), SPWebPartV3 a
	/// &lt;webParts&gt;&lt;webPart&gt; of v3 (metaData/type and data/properties/property[@name]).
	/// </summary>
	public abstract partial class SPWebPart
	{
		private XmlElement m_root;
		private SPWebPartPage m_page;

		protected SPWebPart( XmlElement root, object page )
		{
			m_root = (XmlElement)new XmlDocument().ImportNode( root, true );
			m_root.OwnerDocument.AppendChild( m_root );
			m_page = page as SPWebPartPage;
		}

		/// <summary>The element ToXml gives.</summary>
		protected XmlElement Root
		{
			get { return m_root; }
		}

		/// <summary>A part from its definition: v3 for a &lt;webParts&gt; or &lt;webPart&gt;, else v2.</summary>
		public static SPWebPart CreateWebPart( XmlNode xml, object page )
		{
			if ( xml.LocalName == "webParts" || xml.LocalName == "webPart" ) return new SPWebPartV3( (XmlElement)xml, page );
			return new SPWebPartV2( (XmlElement)xml, page );
		}

		protected abstract XmlElement PropertyElement( string sName );

		protected abstract XmlElement AddPropertyElement( string sName );

		/// <summary>The name a property of the v2 schema has in this schema.</summary>
		protected virtual string PropertyName( string sName )
		{
			return sName;
		}

		public string this[string sName]
		{
			get
			{
				XmlElement property = PropertyElement( PropertyName( sName ) );
				return property == null ? null : property.InnerText;
			}
			set
			{
				XmlElement property = PropertyElement( PropertyName( sName ) ) ?? AddPropertyElement( PropertyName( sName ) );
				property.InnerText = value ?? "";
			}
		}

		public bool HasProperty( string sName )
		{
			return PropertyElement( PropertyName( sName ) ) != null;
		}

		public void DeleteProperty( string sName )
		{
			XmlElement property = PropertyElement( PropertyName( sName ) );
			if ( property != null ) property.ParentNode.RemoveChild( property );
		}

		public SPWebPartPage ParentPage
		{
			get { return m_page; }
		}

		/// <summary>The part's id on its page (the server's storage key), or null for a part not on a page.</summary>
		public string Guid
		{
			get { return m_root.HasAttribute( "ID" ) ? m_root.GetAttribute( "ID" ) : null; }
		}

		/// <summary>Full type name, e.g. "Microsoft.SharePoint.WebPartPages.ListViewWebPart".</summary>
		public abstract string Type { get; }

		public string Title
		{
			get { return this["Title"]; }
		}

		public string ZoneId
		{
			get { return this["ZoneID"]; }
			set { this["ZoneID"] = value; }
		}

		public int PartOrder
		{
			get
			{
				int iOrder;
				return Int32.TryParse( this["PartOrder"], NumberStyles.Integer, CultureInfo.InvariantCulture, out iOrder ) ? iOrder : 0;
			}
			set { this["PartOrder"] = value.ToString( CultureInfo.InvariantCulture ); }
		}

		public bool IsIncluded
		{
			get { return !String.Equals( this["IsIncluded"], "false", StringComparison.OrdinalIgnoreCase ); }
			set { this["IsIncluded"] = value ? "true" : "false"; }
		}

		public string IsIncludedFilter
		{
			get { return this["IsIncludedFilter"]; }
			set { this["IsIncludedFilter"] = value; }
		}

		public string DetailLink
		{
			get { return this["DetailLink"]; }
			set { this["DetailLink"] = value; }
		}

		public string HelpLink
		{
			get { return this["HelpLink"]; }
			set { this["HelpLink"] = value; }
		}

		public string ImageLink
		{
			get { return this["ImageLink"]; }
			set { this["ImageLink"] = value; }
		}

		/// <summary>The list id ("{GUID}") of a list view part.</summary>
		public string ListName
		{
			get { return this["ListName"]; }
			set { this["ListName"] = value; }
		}

		/// <summary>Whether the part is the list view of a list's view page (which goes with the view, not the page).</summary>
		public bool IsViewWebPart
		{
			get { return Type == "Microsoft.SharePoint.WebPartPages.ListViewWebPart" && m_page != null && m_page.Url.IndexOf( "/Forms/", StringComparison.OrdinalIgnoreCase ) >= 0; }
		}

		/// <summary>The &lt;View&gt; of a list view part (its ListViewXml), or null.</summary>
		public XmlNode GetListViewXml()
		{
			string sXml = this["ListViewXml"];
			if ( String.IsNullOrEmpty( sXml ) ) return null;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( sXml );
			return doc.DocumentElement;
		}

		public XmlNode ToXml()
		{
			return m_root;
		}

		public override string ToString()
		{
			return Title;
		}
	}

	/// <summary>A web part of the v2 schema (&lt;WebPart xmlns="http://schemas.microsoft.com/WebPart/v2"&gt;).</summary>
	public partial class SPWebPartV2 : SPWebPart
	{
		public SPWebPartV2( XmlElement xml, object page ) : base( xml, page )
		{
		}

		protected override XmlElement PropertyElement( string sName )
		{
			foreach ( XmlNode child in Root.ChildNodes )
			{
				if ( child is XmlElement && child.LocalName == sName ) return (XmlElement)child;
			}
			return null;
		}

		protected override XmlElement AddPropertyElement( string sName )
		{
			return (XmlElement)Root.AppendChild( Root.OwnerDocument.CreateElement( sName, Root.NamespaceURI ) );
		}

		public override string Type
		{
			get { return this["TypeName"]; }
		}
	}

	/// <summary>A web part of the v3 schema (&lt;webParts&gt;&lt;webPart xmlns="http://schemas.microsoft.com/WebPart/v3"&gt;).</summary>
	public partial class SPWebPartV3 : SPWebPart
	{
		public SPWebPartV3( XmlElement xml, object page ) : base( xml, page )
		{
		}

		private XmlElement Part
		{
			get { return Root.LocalName == "webPart" ? Root : (XmlElement)Root.SelectSingleNode( "*[local-name()='webPart']" ); }
		}

		protected override string PropertyName( string sName )
		{
			switch ( sName )
			{
				case "DetailLink": return "TitleUrl";
				case "HelpLink": return "HelpUrl";
				case "IsIncludedFilter": return "AuthorizationFilter";
				default: return sName;
			}
		}

		protected override XmlElement PropertyElement( string sName )
		{
			foreach ( XmlNode property in Part.SelectNodes( "*[local-name()='data']/*[local-name()='properties']/*[local-name()='property']" ) )
			{
				if ( ( (XmlElement)property ).GetAttribute( "name" ) == sName ) return (XmlElement)property;
			}
			return null;
		}

		protected override XmlElement AddPropertyElement( string sName )
		{
			string ns = Part.NamespaceURI;
			XmlNode properties = Part.SelectSingleNode( "*[local-name()='data']/*[local-name()='properties']" );
			if ( properties == null )
			{
				XmlNode data = Part.SelectSingleNode( "*[local-name()='data']" ) ?? Part.AppendChild( Root.OwnerDocument.CreateElement( "data", ns ) );
				properties = data.AppendChild( Root.OwnerDocument.CreateElement( "properties", ns ) );
			}
			XmlElement property = Root.OwnerDocument.CreateElement( "property", ns );
			property.SetAttribute( "name", sName );
			property.SetAttribute( "type", "string" );
			return (XmlElement)properties.AppendChild( property );
		}

		public override string Type
		{
			get
			{
				XmlElement type = (XmlElement)Part.SelectSingleNode( "*[local-name()='metaData']/*[local-name()='type']" );
				return type == null ? null : type.GetAttribute( "name" ).Split( ',' )[0].Trim();
			}
		}
	}

	/// <summary>The parts of a page.</summary>
	public partial class SPWebPartCollection : IEnumerable
	{
		private List<SPWebPart> m_parts;

		internal SPWebPartCollection( List<SPWebPart> parts )
		{
			m_parts = parts;
		}

		public int Count
		{
			get { return m_parts.Count; }
		}

		/// <summary>Puts the parts in their order within their zones.</summary>
		public void PartOrderSort()
		{
			List<SPWebPart> sorted = new List<SPWebPart>( m_parts );
			m_parts.Clear();
			foreach ( SPWebPart part in sorted )
			{
				int i = m_parts.Count;
				while ( i > 0 && m_parts[i - 1].PartOrder > part.PartOrder ) i--;
				m_parts.Insert( i, part );
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_parts.GetEnumerator();
		}
	}

	/// <summary>Picks, for a part's zone on the source page, the zone of the target page it goes to.</summary>
	public partial class SPWebPartZoneMapping
	{
		public SPWebPartZoneMapping()
		{
			OrderingIndex = new Dictionary<string, int>( StringComparer.OrdinalIgnoreCase );
			string[] zones = { "Header", "TopZone", "TopLeftRow", "Left", "LeftColumn", "Middle", "MiddleColumn", "CenterColumn", "Right", "RightColumn", "TopRightRow",
				"CenterLeftColumn", "CenterRightColumn", "Bottom", "BottomZone", "Footer", "FullPage" };
			for ( int i = 0; i < zones.Length; i++ ) OrderingIndex[zones[i]] = i;
		}

		/// <summary>Known zones by their place on a page, top left first.</summary>
		public Dictionary<string, int> OrderingIndex { get; private set; }

		/// <summary>The target zone of the same name, else the one placed nearest to it, else the first.</summary>
		public string DetermineBestZone( string sSourceZone, List<string> targetZones )
		{
			string sFound = targetZones.Find( zone => String.Equals( zone, sSourceZone, StringComparison.OrdinalIgnoreCase ) );
			if ( sFound != null ) return sFound;
			int iSource;
			if ( sSourceZone == null || !OrderingIndex.TryGetValue( sSourceZone, out iSource ) ) return targetZones[0];
			string sBest = targetZones[0];
			int iBest = Int32.MaxValue;
			foreach ( string zone in targetZones )
			{
				int iTarget;
				if ( OrderingIndex.TryGetValue( zone, out iTarget ) && Math.Abs( iTarget - iSource ) < iBest )
				{
					iBest = Math.Abs( iTarget - iSource );
					sBest = zone;
				}
			}
			return sBest;
		}
	}
}
