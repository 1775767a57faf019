using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// Sites.asmx, Admin.asmx and SiteData.asmx: the site templates of a language, the languages of
	/// the server and its site collections.
	/// </summary>
	public partial class SitesService : WebServiceWrap
	{
		public SitesService( SiteContext context ) : base( context, "Sites.asmx", SoapNamespace )
		{
		}

		/// <summary>The out parameter TemplateList: one &lt;Template ID Title Name IsHidden …/&gt; each.</summary>
		public XmlNode GetSiteTemplates( int LCID )
		{
			return Child( Invoke( "GetSiteTemplates", "LCID", LCID ), "TemplateList" );
		}
	}

	public partial class AdminService : WebServiceWrap
	{
		public const string AdminNamespace = "http://schemas.microsoft.com/sharepoint/soap/admin/";

		public AdminService( SiteContext context ) : base( context, "Admin.asmx", AdminNamespace )
		{
		}

		/// <summary>&lt;Languages&gt;&lt;LCID&gt;1033&lt;/LCID&gt;…&lt;/Languages&gt;</summary>
		public XmlNode GetLanguages()
		{
			return InvokeResult( "GetLanguages" );
		}
	}

	public partial class SiteDataService : WebServiceWrap
	{
		public SiteDataService( SiteContext context ) : base( context, "SiteData.asmx", SoapNamespace )
		{
		}

		/// <summary>
		/// GetContent for an object type (VirtualServer, ContentDatabase …): the answer is XML sent as
		/// text, returned parsed.
		/// </summary>
		public XmlNode GetContent( string objectType, string objectId, bool retrieveChildItems )
		{
			XmlNode result = Child( Invoke( "GetContent", "objectType", objectType, "objectId", objectId,
				"retrieveChildItems", retrieveChildItems, "securityOnly", false ), "GetContentResult" );
			return result == null ? null : Xml( result.InnerText );
		}
	}
}
