using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// Views.asmx of a web: the views of a list and their schema.
	/// </summary>
	public partial class ViewsService : WebServiceWrap
	{
		public ViewsService( SiteContext context ) : base( context, "Views.asmx", SoapNamespace )
		{
		}

		/// <summary>&lt;Views&gt; with one &lt;View Name DisplayName Url DefaultView …/&gt; per view.</summary>
		public XmlNode GetViewCollection( string listName )
		{
			return InvokeResult( "GetViewCollection", "listName", listName );
		}

		/// <summary>&lt;View&gt; with its Query, ViewFields and RowLimit.</summary>
		public XmlNode GetView( string listName, string viewName )
		{
			return InvokeResult( "GetView", "listName", listName, "viewName", viewName );
		}
	}
}
