using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brabefen.SharePoint.RPC.WebServices.Areas;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// areaservice.asmx of a SharePoint Portal Server 2003 portal: its areas (by id, the id of the area's web)
	/// and the listings of each area.
	/// </summary>
	public partial class AreaService : WebServiceWrap
	{
		public const string AreaNamespace = "http://microsoft.com/webservices/SharePointPortalServer/WebQueryService";

		public AreaService( SiteContext context ) : base( context, "areaservice.asmx", AreaNamespace )
		{
		}

		public Guid[] GetAreaListings( Guid areaID )
		{
			List<Guid> listings = new List<Guid>();
			foreach ( XmlNode id in Invoke( "GetAreaListings", "areaID", areaID ).SelectNodes( "*/*[local-name()='guid']" ) ) listings.Add( new Guid( id.InnerText ) );
			return listings.ToArray();
		}

		public AreaListingData GetAreaListingData( Guid listingID )
		{
			return new AreaListingData( Child( Invoke( "GetAreaListingData", "listingID", listingID ), "GetAreaListingDataResult" ) );
		}

		public AreaData GetAreaData( Guid areaID )
		{
			return new AreaData( Child( Invoke( "GetAreaData", "areaID", areaID ), "GetAreaDataResult" ) );
		}

		/// <summary>Makes an area below another; sTemplate "" is the parent's template. Gives the new area's id.</summary>
		public Guid CreateArea( Guid parentID, string name, string template )
		{
			return new Guid( InvokeResult( "CreateArea", "parentID", parentID, "name", name, "template", template ).InnerText );
		}

		public Guid CreateAreaListing( Guid areaID, string title, string description, ListingType type, string url )
		{
			return new Guid( InvokeResult( "CreateAreaListing", "areaID", areaID, "title", title, "description", description, "type", type, "url", url ).InnerText );
		}

		/// <summary>Writes a listing's title, description, icon, address and type.</summary>
		public void SetAreaListingData( Guid listingID, AreaListingData listingData )
		{
			Invoke( "SetAreaListingData", "listingID", listingID, "listingData", listingData.ToXml() );
		}
	}
}

namespace Brabefen.SharePoint.RPC.WebServices.Areas
{
	/// <summary>What a listing of an area points at.</summary>
	public enum ListingType
	{
		Site,
		Document,
		Person,
		Area,
		Text
	}

	/// <summary>An area of a portal: its id, its parent's and its name.</summary>
	public partial class AreaData
	{
		internal AreaData( XmlNode xml )
		{
			AreaID = new Guid( Value( xml, "AreaID" ) );
			ParentID = new Guid( Value( xml, "ParentID" ) );
			AreaName = Value( xml, "AreaName" );
			WebUrl = Value( xml, "WebUrl" );
		}

		internal static string Value( XmlNode xml, string sName )
		{
			XmlNode value = xml.SelectSingleNode( "*[local-name()='" + sName + "']" );
			return value == null ? null : value.InnerText;
		}

		public Guid AreaID { get; set; }

		public Guid ParentID { get; set; }

		public string AreaName { get; set; }

		public string WebUrl { get; set; }
	}

	/// <summary>A listing of an area: a link (url) with its title, description, icon and type.</summary>
	public partial class AreaListingData
	{
		public AreaListingData()
		{
		}

		internal AreaListingData( XmlNode xml )
		{
			ListingID = new Guid( AreaData.Value( xml, "ListingID" ) );
			AreaID = new Guid( AreaData.Value( xml, "AreaID" ) );
			Title = AreaData.Value( xml, "Title" );
			Description = AreaData.Value( xml, "Description" );
			SmallIconUrl = AreaData.Value( xml, "SmallIconUrl" );
			url = AreaData.Value( xml, "Url" );
			Type = (ListingType)Enum.Parse( typeof( ListingType ), AreaData.Value( xml, "Type" ) );
		}

		public Guid ListingID { get; set; }

		public Guid AreaID { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public string SmallIconUrl { get; set; }

		public string url { get; set; }

		public ListingType Type { get; set; }

		internal XmlNode ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement data = doc.CreateElement( "AreaListingData" );
			string[][] values = { new[] { "Title", Title }, new[] { "Description", Description }, new[] { "SmallIconUrl", SmallIconUrl },
				new[] { "Url", url }, new[] { "Type", Type.ToString() } };
			foreach ( string[] value in values )
			{
				if ( value[1] != null ) data.AppendChild( doc.CreateElement( value[0] ) ).InnerText = value[1];
			}
			return data;
		}
	}
}

namespace Brabefen.SharePoint
{
	public partial class SPSite
	{
		/// <summary>Whether the site collection is a SharePoint Portal Server portal (made from a portal template, SPS…).</summary>
		public bool IsPortal
		{
			get { return SiteTemplate != null && SiteTemplate.Name.StartsWith( "SPS", StringComparison.OrdinalIgnoreCase ) && !SiteTemplate.Name.StartsWith( "SPSPERS", StringComparison.OrdinalIgnoreCase ); }
		}
	}

	/// <summary>A listing of a portal area, as a node below the area's web.</summary>
	public partial class SPPortalListing : SPNode
	{
		private AreaListingData m_data;

		internal SPPortalListing( SPWeb area, AreaListingData data ) : base( area.SiteContext, area )
		{
			m_data = data;
		}

		public override string Address
		{
			get { return m_data.url; }
		}

		public override string Name
		{
			get { return m_data.Title; }
		}

		public override SPNodeType Type
		{
			get { return SPNodeType.SPArea; }
		}

		public override void ReleaseChildren()
		{
		}
	}
}
