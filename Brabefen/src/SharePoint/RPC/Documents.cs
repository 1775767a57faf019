using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using Brabefen.SharePoint.Service;
using WebClient = Brabefen.Web.InternetExplorer.WebClient;

namespace Brabefen.SharePoint.RPC
{
	/// <summary>What an upload did: the file's final name, its size, and why the extensions service
	/// could not take it (null when it did, or when the server has no such service).</summary>
	public struct UploadedData
	{
		public string FileName;
		public int FileSize;
		public Exception ExtensionException;
	}

	/// <summary>
	/// Documents of a web: upload (the extensions service first, else FrontPage RPC "put document"),
	/// copy or move, and meta-info.
	/// </summary>
	public static partial class Documents
	{
		/// <summary>Who made and last changed a document or folder, and when, to keep on the target.</summary>
		public partial class DocumentEditInfo
		{
			private SiteContext m_context;

			public DocumentEditInfo( SiteContext context )
			{
				m_context = context;
				VerionDateCreated = DateTime.MinValue;
			}

			public SiteContext SiteContext
			{
				get { return m_context; }
			}

			/// <summary>The author: a login, or a user value "ID;#login".</summary>
			public string CreatedBy { get; set; }

			public string ModifiedBy { get; set; }

			public DateTime CreatedOn { get; set; }

			public DateTime ModifiedOn { get; set; }

			/// <summary>When the version being uploaded was made (DateTime.MinValue: not a version copy).</summary>
			public DateTime VerionDateCreated { get; set; }

			/// <summary>Who made the version being uploaded, or null.</summary>
			public string VersionCreatedBy { get; set; }

			/// <summary>The edit info as FrontPage meta-info: vti_author, vti_modifiedby, vti_timecreated, vti_timelastmodified
			/// (a version's maker and time stand for the last change).</summary>
			internal string ToMetaInfo()
			{
				StringBuilder meta = new StringBuilder();
				string sModifiedBy = VersionCreatedBy ?? ModifiedBy;
				DateTime modifiedOn = VerionDateCreated != DateTime.MinValue ? VerionDateCreated : ModifiedOn;
				if ( !String.IsNullOrEmpty( CreatedBy ) ) meta.Append( ";vti_author;SW|" + HttpUtility.UrlEncode( CreatedBy ) );
				if ( !String.IsNullOrEmpty( sModifiedBy ) ) meta.Append( ";vti_modifiedby;SR|" + HttpUtility.UrlEncode( sModifiedBy ) );
				if ( CreatedOn != DateTime.MinValue ) meta.Append( ";vti_timecreated;TR|" + HttpUtility.UrlEncode( MetaTime( CreatedOn ) ) );
				if ( modifiedOn != DateTime.MinValue ) meta.Append( ";vti_timelastmodified;TR|" + HttpUtility.UrlEncode( MetaTime( modifiedOn ) ) );
				return meta.ToString();
			}
		}

		internal static string MetaTime( DateTime time )
		{
			return time.ToString( "dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture ) + " -0000";
		}

		/// <summary>The login of a user value "ID;#login" (a login as it is).</summary>
		internal static string Login( string sUser )
		{
			if ( sUser == null ) return null;
			int index = sUser.IndexOf( ";#", StringComparison.Ordinal );
			return index < 0 ? sUser : sUser.Substring( index + 2 );
		}

		public static UploadedData PutDocument( SiteContext context, string sWebID, string sSourceUrl, string sFolder, ref string sFileName, string sMetaInfo,
			ICredentials sourceCredentials, string sComment, byte[] content, DocumentEditInfo editInfo, bool bOverwrite, string sItemXml )
		{
			return PutDocument( context, sWebID, sSourceUrl, sFolder, ref sFileName, sMetaInfo, sourceCredentials, null, sComment, content, editInfo, bOverwrite, sItemXml );
		}

		/// <summary>
		/// Uploads a document into sFolder (web-relative) of the context's web: content, or (when null) the
		/// file at sSourceUrl fetched with the source's credentials and forms cookie. The name is sFileName,
		/// else the source's; it comes back as the name the server gave. The extensions service of the
		/// server's machine takes it when it runs (with the item XML, users and times); else, or when it
		/// fails (ExtensionException), FrontPage RPC "put document" with the meta-info and edit info.
		/// </summary>
		public static UploadedData PutDocument( SiteContext context, string sWebID, string sSourceUrl, string sFolder, ref string sFileName, string sMetaInfo,
			ICredentials sourceCredentials, SiteContext sourceContext, string sComment, byte[] content, DocumentEditInfo editInfo, bool bOverwrite, string sItemXml )
		{
			if ( content == null )
			{
				if ( sourceContext != null && sourceContext.UsingFormsAuthentication ) sourceContext.UpdateFormsAuthCookie();
				content = WebClient.DownloadURLToByteArray( sourceCredentials ?? ( sourceContext == null ? null : sourceContext.Credentials ), sSourceUrl,
					sourceContext == null ? null : sourceContext.FormsAuthCookie );
			}
			if ( String.IsNullOrEmpty( sFileName ) ) sFileName = SourceFileName( sSourceUrl );
			string sFolderPath = ( sFolder ?? "" ).Trim( '/' );
			UploadedData data = new UploadedData();
			data.FileSize = content.Length;
			data.FileName = sFileName;

			IMLSharePointService service = null;
			try
			{
				service = MLSharePointServiceProxy.GetService( context.Machine );
				if ( service.GetServiceVersion() == "Unknown" ) service = null;
			}
			catch ( Exception )
			{
				service = null;
			}
			if ( service != null )
			{
				try
				{
					DocumentEditInfo info = editInfo ?? new DocumentEditInfo( context );
					CultureInfo us = new CultureInfo( 1033 );
					service.UploadDocument( context.Address, sWebID, sFileName, sFolderPath, content, "&comment=" + HttpUtility.UrlEncode( sComment ?? "" ) + "&",
						info.CreatedOn.ToString( us ), info.ModifiedOn.ToString( us ), Login( info.CreatedBy ), Login( info.ModifiedBy ), context.UserName,
						info.VerionDateCreated.ToString( us ), Login( info.VersionCreatedBy ), sItemXml );
					return data;
				}
				catch ( Exception ex )
				{
					data.ExtensionException = ex;
				}
			}

			string sDocumentName = ( sFolderPath.Length == 0 ? "" : sFolderPath + "/" ) + sFileName;
			string sMeta = ( sMetaInfo ?? "" ).Trim( ';' ) + ( editInfo == null ? "" : editInfo.ToMetaInfo() );
			string sParameters = "document=" + HttpUtility.UrlEncode( "[document_name=" + FrontPageRPC.Escape( sDocumentName ) + ";meta_info=[" + sMeta.TrimStart( ';' ) + "]]" )
				+ "&put_option=" + HttpUtility.UrlEncode( ( bOverwrite ? "overwrite," : "" ) + "createdir,migrationsemantics" )
				+ "&comment=" + HttpUtility.UrlEncode( sComment ?? "" ) + "&keep_checked_out=false";
			XmlDocument answer = FrontPageRPC.Post( context, "put document", WebPath( context ), sParameters, content );
			string sError = FrontPageRPC.Error( answer );
			if ( sError != null ) throw new WebException( "FrontPage RPC put document failed: " + sError );
			XmlNode name = answer.SelectSingleNode( "/html/ul/li[starts-with(., 'document_name=')]" );
			if ( name != null ) data.FileName = SPNode.LastSegment( name.InnerText.Substring( "document_name=".Length ) );
			sFileName = data.FileName;
			return data;
		}

		/// <summary>The file name of a source URL (that of its SourceUrl for _layouts/download.aspx).</summary>
		internal static string SourceFileName( string sSourceUrl )
		{
			Uri uri = new Uri( sSourceUrl );
			string sSource = HttpUtility.ParseQueryString( uri.Query )["SourceUrl"];
			return SPNode.LastSegment( Uri.UnescapeDataString( sSource ?? uri.AbsolutePath ) );
		}

		/// <summary>The server-relative URL of the context's web.</summary>
		internal static string WebPath( SiteContext context )
		{
			string sPath = new Uri( context.Address ).AbsolutePath.TrimEnd( '/' );
			return sPath.Length == 0 ? "/" : Uri.UnescapeDataString( sPath );
		}

		/// <summary>
		/// FrontPage RPC "move document": sOldUrl to sNewUrl (both web-relative), copied when bCopy; an existing
		/// target is replaced only with bOverwrite. The answer packet is given as it is: a failure is its
		/// first list, whose first line is the status ("status=589826": the target exists).
		/// </summary>
		public static XmlNode MoveDocument( SiteContext context, string sOldUrl, string sNewUrl, bool bCopy, bool bOverwrite )
		{
			string sParameters = "old_url=" + HttpUtility.UrlEncode( sOldUrl ) + "&new_url=" + HttpUtility.UrlEncode( sNewUrl )
				+ "&url_list=%5B%5D&rename_option=findbacklinks&put_option=" + ( bOverwrite ? "overwrite" : "edit" ) + "&docopy=" + ( bCopy ? "true" : "false" );
			return FrontPageRPC.Post( context, "move document", WebPath( context ), sParameters, null );
		}

		/// <summary>FrontPage RPC "setDocsMetaInfo": sets meta-info ("name;SW|value;…") on a document of the web.</summary>
		public static void SetDocsMetaInfo( SiteContext context, string sUrl, string sMetaInfo )
		{
			string sDocument = sUrl;
			string sWeb = WebPath( context );
			if ( sDocument.StartsWith( "/" ) && sDocument.StartsWith( sWeb.TrimEnd( '/' ) + "/", StringComparison.OrdinalIgnoreCase ) ) sDocument = sDocument.Substring( sWeb.TrimEnd( '/' ).Length + 1 );
			string sParameters = "url_list=" + HttpUtility.UrlEncode( "[" + FrontPageRPC.Escape( sDocument ) + "]" )
				+ "&metaInfoList=" + HttpUtility.UrlEncode( "[[" + ( sMetaInfo ?? "" ).Trim( ';' ) + "]]" );
			XmlDocument answer = FrontPageRPC.Post( context, "setDocsMetaInfo", sWeb, sParameters, null );
			string sError = FrontPageRPC.Error( answer );
			if ( sError != null ) throw new WebException( "FrontPage RPC setDocsMetaInfo failed: " + sError );
		}
	}
}
