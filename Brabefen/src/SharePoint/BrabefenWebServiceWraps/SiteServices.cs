using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	public partial class SiteDataService
	{
		/// <summary>The web's metadata (out parameter sWebMetadata): WebTemplate and Configuration among others.</summary>
		public XmlNode GetWeb()
		{
			return InvokeResult( "GetWeb" );
		}
	}

	public partial class SitesService
	{
		/// <summary>Makes a sub-web at an absolute URL from a site template.</summary>
		public void CreateWeb( string url, string title, string description, string templateName, int language )
		{
			Invoke( "CreateWeb", "url", url, "title", title, "description", description, "templateName", templateName, "language", language );
		}
	}
}
