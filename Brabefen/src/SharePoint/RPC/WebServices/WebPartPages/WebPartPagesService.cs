using System;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint.RPC.WebServices.WebPartPages
{
	/// <summary>Where a web part's properties are kept: for everyone (Shared) or per user.</summary>
	public enum Storage
	{
		None,
		Personal,
		Shared
	}

	/// <summary>
	/// WebPartPages.asmx of a web: the web parts of a page, each as its definition XML (v2 &lt;WebPart&gt; or
	/// v3 &lt;webParts&gt;), by the page's URL and the part's storage key.
	/// </summary>
	public partial class WebPartPagesService : WebServiceWrap
	{
		public const string WebPartPagesNamespace = "http://microsoft.com/sharepoint/webpartpages";

		public WebPartPagesService( SiteContext context ) : base( context, "WebPartPages.asmx", WebPartPagesNamespace )
		{
		}

		/// <summary>&lt;WebParts&gt; with the definition of each part of the page (with its ID).</summary>
		public XmlNode GetWebPartProperties( string pageUrl, Storage storage )
		{
			return InvokeResult( "GetWebPartProperties", "pageUrl", pageUrl, "storage", storage );
		}

		/// <summary>The definition XML of one part, as text.</summary>
		public string GetWebPart( string pageurl, Guid storageKey, Storage storage )
		{
			return InvokeResult( "GetWebPart", "pageurl", pageurl, "storageKey", storageKey.ToString( "B" ), "storage", storage ).InnerText;
		}

		/// <summary>Adds a part from its definition (zone and order taken from it); gives its storage key.</summary>
		public Guid AddWebPart( string pageUrl, string webPartXml, Storage storage )
		{
			return new Guid( InvokeResult( "AddWebPart", "pageUrl", pageUrl, "webPartXml", webPartXml, "storage", storage ).InnerText );
		}

		/// <summary>Replaces a part's definition (and so its zone, order and properties).</summary>
		public void SaveWebPart( string pageUrl, Guid storageKey, string webPartXml, Storage storage )
		{
			Invoke( "SaveWebPart", "pageUrl", pageUrl, "storageKey", storageKey.ToString( "B" ), "webPartXml", webPartXml, "storage", storage );
		}

		public void DeleteWebPart( string pageUrl, Guid storageKey, Storage storage )
		{
			Invoke( "DeleteWebPart", "pageUrl", pageUrl, "storageKey", storageKey.ToString( "B" ), "storage", storage );
		}
	}
}
