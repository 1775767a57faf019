using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// Lists.asmx of a web: lists, their schema, items and content types.
	/// </summary>
	public partial class ListService : WebServiceWrap
	{
		public ListService( SiteContext context ) : base( context, "Lists.asmx", SoapNamespace )
		{
		}

		/// <summary>&lt;Lists&gt; with one &lt;List&gt; per list of the web.</summary>
		public XmlNode GetListCollection()
		{
			return InvokeResult( "GetListCollection" );
		}

		/// <summary>&lt;List&gt; with its &lt;Fields&gt;.</summary>
		public XmlNode GetList( string listName )
		{
			return InvokeResult( "GetList", "listName", listName );
		}

		/// <summary>
		/// &lt;listitems&gt; holding rs:data with one z:row (namespace #RowsetSchema) per item, each value
		/// in an attribute ows_&lt;internal name&gt;.
		/// </summary>
		public XmlNode GetListItems( string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions )
		{
			return InvokeResult( "GetListItems", "listName", listName, "viewName", viewName, "query", query,
				"viewFields", viewFields, "rowLimit", rowLimit, "queryOptions", queryOptions );
		}

		/// <summary>&lt;ContentTypes&gt; of the list.</summary>
		public XmlNode GetListContentTypes( string listName, string contentTypeId )
		{
			return InvokeResult( "GetListContentTypes", "listName", listName, "contentTypeId", contentTypeId );
		}
	}
}
