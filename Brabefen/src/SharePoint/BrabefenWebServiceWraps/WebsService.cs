using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// Webs.asmx of a web: the web itself, its sub-webs, list templates and content types.
	/// </summary>
	public partial class WebsService : WebServiceWrap
	{
		public WebsService( SiteContext context ) : base( context, "Webs.asmx", SoapNamespace )
		{
		}

		/// <summary>&lt;Web Title Url Description Language Theme …/&gt;</summary>
		public XmlNode GetWeb( string webUrl )
		{
			return InvokeResult( "GetWeb", "webUrl", webUrl );
		}

		/// <summary>&lt;Webs&gt; with the direct sub-webs (Title, Url).</summary>
		public XmlNode GetWebCollection()
		{
			return InvokeResult( "GetWebCollection" );
		}

		/// <summary>&lt;ListTemplates&gt; with one &lt;ListTemplate&gt; per template.</summary>
		public XmlNode GetListTemplates()
		{
			return InvokeResult( "GetListTemplates" );
		}

		/// <summary>&lt;ContentTypes&gt; of the web.</summary>
		public XmlNode GetContentTypes()
		{
			return InvokeResult( "GetContentTypes" );
		}
	}
}
