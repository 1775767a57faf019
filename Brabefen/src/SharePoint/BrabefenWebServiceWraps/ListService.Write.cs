using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>Lists.asmx: the operations that write lists, fields, items and attachments.</summary>
	public partial class ListService
	{
		/// <summary>&lt;List ID …&gt; of the new list.</summary>
		public XmlNode AddList( string listName, string description, int templateID )
		{
			return InvokeResult( "AddList", "listName", listName, "description", description, "templateID", templateID );
		}

		public void DeleteList( string listName )
		{
			Invoke( "DeleteList", "listName", listName );
		}

		/// <summary>
		/// listProperties: &lt;List …/&gt; with the settings to change; newFields, updateFields and deleteFields:
		/// &lt;Fields&gt;&lt;Method ID&gt;&lt;Field …/&gt;&lt;/Method&gt;…&lt;/Fields&gt; (null for none). Gives &lt;Results&gt; (one &lt;Result ID&gt;
		/// with ErrorCode, ErrorText per method) then the &lt;List&gt;, in &lt;UpdateListResult&gt;.
		/// </summary>
		public XmlNode UpdateList( string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion )
		{
			return InvokeResult( "UpdateList", "listName", listName, "listProperties", listProperties, "newFields", newFields,
				"updateFields", updateFields, "deleteFields", deleteFields, "listVersion", listVersion );
		}

		public void ApplyContentTypeToList( string webUrl, string contentTypeId, string listName )
		{
			Invoke( "ApplyContentTypeToList", "webUrl", webUrl, "contentTypeId", contentTypeId, "listName", listName );
		}

		/// <summary>
		/// updates: &lt;Batch RootFolder&gt; of &lt;Method ID Cmd="New|Update|Delete"&gt;&lt;Field Name&gt;value&lt;/Field&gt;….
		/// Gives &lt;Results&gt; with one &lt;Result ID="n,Cmd"&gt; each: ErrorCode (0x00000000 = done), ErrorText, and the item's z:row.
		/// </summary>
		public XmlNode UpdateListItems( string listName, XmlNode updates )
		{
			return InvokeResult( "UpdateListItems", "listName", listName, "updates", updates );
		}

		/// <summary>The attachment's URL.</summary>
		public string AddAttachment( string listName, string listItemID, string fileName, byte[] attachment )
		{
			return InvokeResult( "AddAttachment", "listName", listName, "listItemID", listItemID, "fileName", fileName,
				"attachment", System.Convert.ToBase64String( attachment ) ).InnerText;
		}

		/// <summary>&lt;Attachments&gt; with the URL of each attachment of the item.</summary>
		public XmlNode GetAttachmentCollection( string listName, string listItemID )
		{
			return InvokeResult( "GetAttachmentCollection", "listName", listName, "listItemID", listItemID );
		}

		/// <summary>&lt;Versions&gt; of an item, newest first: one &lt;Version&gt; each, with the field values as attributes.</summary>
		public XmlNode GetVersionCollection( string strlistID, string strlistItemID, string strFieldName )
		{
			return InvokeResult( "GetVersionCollection", "strlistID", strlistID, "strlistItemID", strlistItemID, "strFieldName", strFieldName );
		}
	}

	/// <summary>Views.asmx: the operations that write views.</summary>
	public partial class ViewsService
	{
		public XmlNode AddView( string listName, string viewName, XmlNode viewFields, XmlNode query, XmlNode rowLimit, string type, bool makeViewDefault )
		{
			return InvokeResult( "AddView", "listName", listName, "viewName", viewName, "viewFields", viewFields, "query", query,
				"rowLimit", rowLimit, "type", type, "makeViewDefault", makeViewDefault );
		}

		public XmlNode UpdateView( string listName, string viewName, XmlNode viewProperties, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit )
		{
			return InvokeResult( "UpdateView", "listName", listName, "viewName", viewName, "viewProperties", viewProperties, "query", query,
				"viewFields", viewFields, "aggregations", aggregations, "formats", formats, "rowLimit", rowLimit );
		}

		/// <summary>UpdateView with the view's HTML parts as well.</summary>
		public XmlNode UpdateViewHtml( string listName, string viewName, XmlNode viewProperties, XmlNode toolbar, XmlNode viewHeader, XmlNode viewBody, XmlNode viewFooter,
			XmlNode viewEmpty, XmlNode rowLimitExceeded, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit )
		{
			return InvokeResult( "UpdateViewHtml", "listName", listName, "viewName", viewName, "viewProperties", viewProperties, "toolbar", toolbar,
				"viewHeader", viewHeader, "viewBody", viewBody, "viewFooter", viewFooter, "viewEmpty", viewEmpty, "rowLimitExceeded", rowLimitExceeded,
				"query", query, "viewFields", viewFields, "aggregations", aggregations, "formats", formats, "rowLimit", rowLimit );
		}

		public void DeleteView( string listName, string viewName )
		{
			Invoke( "DeleteView", "listName", listName, "viewName", viewName );
		}
	}

	/// <summary>Versions.asmx of a web: a document's versions.</summary>
	public partial class VersionsService : WebServiceWrap
	{
		public VersionsService( SiteContext context ) : base( context, "Versions.asmx", SoapNamespace )
		{
		}

		/// <summary>&lt;results&gt; with one &lt;result version url created createdBy size comments/&gt; per version ('@' marks the current one).</summary>
		public XmlNode GetVersions( string fileName )
		{
			return InvokeResult( "GetVersions", "fileName", fileName );
		}
	}
}
