using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint.RPC
{
	/// <summary>
	/// Lists of a web written through Lists.asmx and Views.asmx: lists (from a template or from another
	/// list's schema), folders and views; and the files of a folder through FrontPage RPC.
	/// </summary>
	public static partial class Lists
	{
		/// <summary>Creates a list from a template; gives its &lt;List&gt; element, whose attribute ID is the new list's id.</summary>
		public static XmlNode AddList( SiteContext context, string sName, string sDescription, SPListTemplate template )
		{
			return new ListService( context ).AddList( sName, sDescription ?? "", (int)template.ServerTemplate );
		}

		public static void DeleteList( SiteContext context, SPList list )
		{
			new ListService( context ).DeleteList( list.RootList.GUID );
		}

		/// <summary>
		/// Creates a list named sName in the target web with the source list's template (or the one given),
		/// description, settings and fields, less the ignored columns and the fields the template brings
		/// itself. sWarning tells which columns could not be made (null when all were). Gives the new list's node.
		/// </summary>
		public static SPList PasteListSchema( SPList source, SPNode target, string sName, SPListTemplate template, string[] ignoreColumns, ref string sWarning )
		{
			SPWeb web = target as SPWeb ?? target.ParentWeb;
			SPList root = source.RootList;
			int templateId = template != null ? (int)template.ServerTemplate : (int)root.ServerTemplate;
			ListService service = new ListService( web.SiteContext );
			string sID = service.AddList( sName, root.Attribute( "Description" ) ?? "", templateId ).Attributes["ID"].Value;
			XmlNode created = service.GetList( sID );
			List<string> existing = new List<string>();
			foreach ( XmlNode field in created.SelectNodes( "*[local-name()='Fields']/*[local-name()='Field']" ) ) existing.Add( field.Attributes["Name"].Value );

			XmlDocument doc = new XmlDocument();
			XmlElement fields = doc.CreateElement( "Fields" );
			int id = 0;
			foreach ( SPPropertyDescriptor field in root.Fields )
			{
				if ( existing.Contains( field.Name ) || Array.Exists( ignoreColumns ?? new string[0], c => String.Equals( c, field.Name, StringComparison.OrdinalIgnoreCase ) ) ) continue;
				XmlElement method = (XmlElement)fields.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", ( ++id ).ToString( CultureInfo.InvariantCulture ) );
				method.AppendChild( doc.ImportNode( FieldXml( field ), true ) );
			}
			XmlElement properties = doc.CreateElement( "List" );
			foreach ( string sSetting in new[] { "EnableVersioning", "EnableMinorVersion", "EnableModeration", "OnQuickLaunch" } )
			{
				string sValue = root.Attribute( sSetting );
				if ( sValue != null ) properties.SetAttribute( sSetting, sValue.ToUpperInvariant() );
			}
			XmlNode answer = service.UpdateList( sID, properties, id == 0 ? null : fields, null, null, null );
			sWarning = FieldErrors( answer, fields );
			web.FetchChildren();
			return web.Lists.GetListByGuid( sID );
		}

		/// <summary>A field's &lt;Field …/&gt; as UpdateList takes it: its name that of the descriptor, without an id.</summary>
		internal static XmlElement FieldXml( SPPropertyDescriptor field )
		{
			StringBuilder text = new StringBuilder();
			using ( XmlWriter writer = XmlWriter.Create( text, new XmlWriterSettings { OmitXmlDeclaration = true } ) ) field.ToXml( writer );
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( text.ToString() );
			XmlElement xml = doc.DocumentElement;
			xml.RemoveAttribute( "ID" );
			xml.SetAttribute( "Name", field.Name );
			xml.SetAttribute( "StaticName", field.Name );
			return xml;
		}

		/// <summary>The errors UpdateList gave for the methods of fields, one line per field, or null.</summary>
		internal static string FieldErrors( XmlNode answer, XmlNode fields )
		{
			StringBuilder errors = new StringBuilder();
			foreach ( XmlNode result in answer.SelectNodes( ".//*[local-name()='Result']" ) )
			{
				XmlNode code = result.SelectSingleNode( "*[local-name()='ErrorCode']" );
				if ( code == null || code.InnerText == "0x00000000" ) continue;
				XmlNode field = fields.SelectSingleNode( "Method[@ID='" + result.Attributes["ID"].Value + "']/Field" );
				XmlNode text = result.SelectSingleNode( "*[local-name()='ErrorText']" );
				errors.AppendLine( "Column " + ( field == null ? "?" : field.Attributes["Name"].Value ) + " could not be created: " + ( text == null ? code.InnerText : text.InnerText ) );
			}
			return errors.Length == 0 ? null : errors.ToString().TrimEnd();
		}

		/// <summary>Creates a folder in a list or folder, with the author, editor and times of the edit info when given.</summary>
		public static void AddFolder( SPList list, string sName, Documents.DocumentEditInfo editInfo )
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["FSObjType"] = "1";
			values["BaseName"] = sName;
			if ( editInfo != null )
			{
				if ( !String.IsNullOrEmpty( editInfo.CreatedBy ) ) values["Author"] = editInfo.CreatedBy;
				if ( !String.IsNullOrEmpty( editInfo.ModifiedBy ) ) values["Editor"] = editInfo.ModifiedBy;
				if ( editInfo.CreatedOn != DateTime.MinValue ) values["Created"] = SPPropertyValue.Wire( editInfo.CreatedOn );
				if ( editInfo.ModifiedOn != DateTime.MinValue ) values["Modified"] = SPPropertyValue.Wire( editInfo.ModifiedOn );
			}
			UpdateItems( list, "New", values );
		}

		/// <summary>Deletes a folder and what it holds.</summary>
		public static void DeleteFolder( SiteContext context, IFolder folder )
		{
			SPList node = (SPList)folder.Node;
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["ID"] = node.FolderValue( "ID" );
			UpdateItems( node.RootList, "Delete", values );
		}

		/// <summary>One method of UpdateListItems in the folder of list; gives the item's z:row, or throws the server's error.</summary>
		internal static XmlNode UpdateItems( SPList list, string sCmd, Dictionary<string, string> values )
		{
			XmlDocument doc = new XmlDocument();
			XmlElement batch = doc.CreateElement( "Batch" );
			batch.SetAttribute( "OnError", "Continue" );
			batch.SetAttribute( "RootFolder", list.FolderUrl );
			XmlElement method = (XmlElement)batch.AppendChild( doc.CreateElement( "Method" ) );
			method.SetAttribute( "ID", "1" );
			method.SetAttribute( "Cmd", sCmd );
			foreach ( KeyValuePair<string, string> pair in values )
			{
				XmlElement field = (XmlElement)method.AppendChild( doc.CreateElement( "Field" ) );
				field.SetAttribute( "Name", pair.Key );
				field.InnerText = pair.Value ?? "";
			}
			XmlNode result = new ListService( list.SiteContext ).UpdateListItems( list.RootList.GUID, batch ).SelectSingleNode( "*[local-name()='Result']" );
			XmlNode code = result.SelectSingleNode( "*[local-name()='ErrorCode']" );
			if ( code.InnerText != "0x00000000" )
			{
				XmlNode text = result.SelectSingleNode( "*[local-name()='ErrorText']" );
				throw new InvalidOperationException( text == null ? "Error " + code.InnerText : text.InnerText );
			}
			return result.SelectSingleNode( "*[local-name()='row']" );
		}

		/// <summary>Creates a view from a view schema (&lt;View DisplayName …&gt; with Query, ViewFields, RowLimit).</summary>
		public static void AddView( SPList list, XmlNode viewXml )
		{
			XmlAttribute isDefault = viewXml.Attributes["DefaultView"];
			new ViewsService( list.SiteContext ).AddView( list.RootList.GUID, Name( viewXml ), Part( viewXml, "ViewFields" ), Part( viewXml, "Query" ),
				Part( viewXml, "RowLimit" ), "HTML", isDefault != null && String.Equals( isDefault.Value, "TRUE", StringComparison.OrdinalIgnoreCase ) );
			list.RootList.InvalidateViews();
		}

		/// <summary>Writes a view schema's name, query, fields and row limit over a view.</summary>
		public static void UpdateView( SPList list, XmlNode viewXml, SPView view )
		{
			new ViewsService( list.SiteContext ).UpdateView( list.RootList.GUID, view.ID, Properties( viewXml ), Part( viewXml, "Query" ), Part( viewXml, "ViewFields" ),
				Part( viewXml, "Aggregations" ), Part( viewXml, "Formats" ), Part( viewXml, "RowLimit" ) );
			list.RootList.InvalidateViews();
		}

		/// <summary>UpdateView with the schema's HTML parts (toolbar, header, body, footer …) as well.</summary>
		public static void UpdateViewHtml( SPList list, XmlNode viewXml, SPView view )
		{
			new ViewsService( list.SiteContext ).UpdateViewHtml( list.RootList.GUID, view.ID, Properties( viewXml ), Part( viewXml, "Toolbar" ), Part( viewXml, "ViewHeader" ),
				Part( viewXml, "ViewBody" ), Part( viewXml, "ViewFooter" ), Part( viewXml, "ViewEmpty" ), Part( viewXml, "RowLimitExceeded" ),
				Part( viewXml, "Query" ), Part( viewXml, "ViewFields" ), Part( viewXml, "Aggregations" ), Part( viewXml, "Formats" ), Part( viewXml, "RowLimit" ) );
			list.RootList.InvalidateViews();
		}

		public static void DeleteView( SPList list, SPView view )
		{
			new ViewsService( list.SiteContext ).DeleteView( list.RootList.GUID, view.ID );
			list.RootList.InvalidateViews();
		}

		private static string Name( XmlNode viewXml )
		{
			XmlAttribute name = viewXml.Attributes["DisplayName"] ?? viewXml.Attributes["Name"];
			return name == null ? "" : name.Value;
		}

		private static XmlNode Part( XmlNode viewXml, string sName )
		{
			return viewXml.SelectSingleNode( "*[local-name()='" + sName + "']" );
		}

		private static XmlNode Properties( XmlNode viewXml )
		{
			XmlElement properties = new XmlDocument().CreateElement( "View" );
			properties.SetAttribute( "DisplayName", Name( viewXml ) );
			return properties;
		}

		/// <summary>
		/// FrontPage RPC "list documents" of a folder (web-relative) of the web at sWebPath (server-relative):
		/// the answer packet, one nested list per document whose first line is "document_name=&lt;folder&gt;/&lt;name&gt;".
		/// </summary>
		public static XmlNode ListDocuments( SiteContext context, string sWebPath, string sFolder )
		{
			string sParameters = "listHiddenDocs=true&listExplorerDocs=true&listRecurse=false&listFiles=true&listFolders=true&listLinkInfo=false"
				+ "&listIncludeParent=false&listDerived=false&listBorders=false&listChildWebs=false&initialUrl=" + HttpUtility.UrlEncode( sFolder ?? "" );
			XmlDocument answer = FrontPageRPC.Post( context, "list documents", String.IsNullOrEmpty( sWebPath ) ? "/" : sWebPath, sParameters, null );
			string sError = FrontPageRPC.Error( answer );
			if ( sError != null ) throw new System.Net.WebException( "FrontPage RPC list documents failed: " + sError );
			return answer;
		}
	}
}
