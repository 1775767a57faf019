using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.SharePoint.RPC;

namespace Brabefen.SharePoint
{
	/// <summary>A list's settings and fields written back through Lists.asmx UpdateList.</summary>
	public partial class SPList
	{
		/// <summary>Writes the settings of a (changed) snapshot: versioning and moderation.</summary>
		public void SetListProperties( ListProperties properties )
		{
			UpdateSettings( "EnableVersioning", properties.EnableVersioning ? "TRUE" : "FALSE", "EnableModeration", properties.EnableModeration ? "TRUE" : "FALSE" );
		}

		/// <summary>Whether the list shows on the web's quick launch.</summary>
		public bool IsOnQuickLaunch
		{
			get { return String.Equals( RootList.Attribute( "OnQuickLaunch" ), "True", StringComparison.OrdinalIgnoreCase ); }
			set { UpdateSettings( "OnQuickLaunch", value ? "TRUE" : "FALSE" ); }
		}

		/// <summary>The page a library opens with (its web-relative URL), "" when none.</summary>
		public string WelcomePage
		{
			get { return RootList.Attribute( "WelcomePage" ) ?? ""; }
			set { UpdateSettings( "WelcomePage", value ?? "" ); }
		}

		/// <summary>Adds a content type of the web, by name, to the list (Lists.asmx ApplyContentTypeToList).</summary>
		public void ApplyContentType( string sName )
		{
			new ListService( SiteContext ).ApplyContentTypeToList( ParentWeb.Address, ParentWeb.ContentTypes[sName].ID, GUID );
			m_contentTypes = null;
		}

		/// <summary>Sets list settings (name, value pairs of &lt;List&gt; attributes) and reads the schema again.</summary>
		private void UpdateSettings( params string[] nameValuePairs )
		{
			XmlElement properties = new XmlDocument().CreateElement( "List" );
			for ( int i = 0; i + 1 < nameValuePairs.Length; i += 2 ) properties.SetAttribute( nameValuePairs[i], nameValuePairs[i + 1] );
			new ListService( SiteContext ).UpdateList( GUID, properties, null, null, null, null );
			RootList.m_xmlSchema = null;
			m_xmlSchema = null;
		}

		/// <summary>Drops the schema read, so that it is read again (the fields read stay).</summary>
		internal void ReleaseSchema()
		{
			m_xmlSchema = null;
		}

		/// <summary>Uses up n item IDs (adds and deletes n items), so that the next new item gets ID MaxID + n + 1.</summary>
		public void IncrementIDs( int n )
		{
			XmlDocument doc = new XmlDocument();
			XmlElement batch = doc.CreateElement( "Batch" );
			for ( int i = 1; i <= n; i++ )
			{
				XmlElement method = (XmlElement)batch.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", i.ToString( CultureInfo.InvariantCulture ) );
				method.SetAttribute( "Cmd", "New" );
			}
			ListService service = new ListService( SiteContext );
			XmlNode results = service.UpdateListItems( RootList.GUID, batch );
			XmlElement deletes = doc.CreateElement( "Batch" );
			foreach ( XmlNode row in results.SelectNodes( ".//*[local-name()='row']" ) )
			{
				XmlElement method = (XmlElement)deletes.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", row.Attributes["ows_ID"].Value );
				method.SetAttribute( "Cmd", "Delete" );
				XmlElement id = (XmlElement)method.AppendChild( doc.CreateElement( "Field" ) );
				id.SetAttribute( "Name", "ID" );
				id.InnerText = row.Attributes["ows_ID"].Value;
			}
			service.UpdateListItems( RootList.GUID, deletes );
		}

		/// <summary>Who made and last changed the folder, and when (a list's own: null).</summary>
		public Documents.DocumentEditInfo EditInfo
		{
			get
			{
				if ( m_xmlFolderRow == null ) return null;
				Documents.DocumentEditInfo info = new Documents.DocumentEditInfo( SiteContext );
				info.CreatedBy = FolderValue( "Author" );
				info.ModifiedBy = FolderValue( "Editor" );
				info.CreatedOn = DateTime.ParseExact( FolderValue( "Created" ), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
				info.ModifiedOn = DateTime.ParseExact( FolderValue( "Modified" ), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
				return info;
			}
		}
	}

	public partial class SPPropertyDescriptorCollection
	{
		/// <summary>Creates on the server the fields added to the collection and deletes those removed from it
		/// (compared with the list's schema), then reads the schema again.</summary>
		public void CommitChanges()
		{
			List<string> stored = new List<string>();
			foreach ( XmlNode field in m_list.RootList.Schema.SelectNodes( "*[local-name()='Fields']/*[local-name()='Field']" ) ) stored.Add( field.Attributes["Name"].Value );
			XmlDocument doc = new XmlDocument();
			XmlElement newFields = doc.CreateElement( "Fields" );
			XmlElement deleteFields = doc.CreateElement( "Fields" );
			int id = 0;
			List<string> names = new List<string>();
			foreach ( SPPropertyDescriptor field in this )
			{
				names.Add( field.Name );
				if ( stored.Contains( field.Name ) ) continue;
				XmlElement method = (XmlElement)newFields.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", ( ++id ).ToString( CultureInfo.InvariantCulture ) );
				method.AppendChild( doc.ImportNode( Lists.FieldXml( field ), true ) );
			}
			foreach ( string sName in stored )
			{
				if ( names.Contains( sName ) ) continue;
				XmlElement method = (XmlElement)deleteFields.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", ( ++id ).ToString( CultureInfo.InvariantCulture ) );
				( (XmlElement)method.AppendChild( doc.CreateElement( "Field" ) ) ).SetAttribute( "Name", sName );
			}
			if ( id == 0 ) return;
			XmlNode answer = new ListService( m_list.SiteContext ).UpdateList( m_list.RootList.GUID, null, newFields.HasChildNodes ? newFields : null, null,
				deleteFields.HasChildNodes ? deleteFields : null, null );
			m_list.RootList.ReleaseSchema();
			string sErrors = Lists.FieldErrors( answer, newFields );
			if ( sErrors != null ) throw new InvalidOperationException( sErrors );
		}
	}

	public partial class SPView
	{
		/// <summary>A hidden view: one the list keeps for its forms and web parts (with all its columns), not one a user made.</summary>
		public bool IsAllColumns
		{
			get { return String.Equals( Attribute( "Hidden" ), "TRUE", StringComparison.OrdinalIgnoreCase ); }
		}
	}

	/// <summary>Documents of a library: uploads, thicket folders and the forms of a form library.</summary>
	public partial class SPLibrary
	{
		/// <summary>Uploads a local file into this folder (over a file of the same name).</summary>
		public UploadedData UploadDocument( FileInfo file )
		{
			string sName = file.Name;
			return Documents.PutDocument( SiteContext, ParentWeb.ID, null, RelativeAddress, ref sName, "", null, "", File.ReadAllBytes( file.FullName ), null, true, null );
		}

		/// <summary>
		/// Uploads the file at a source URL (fetched with the source's credentials) into this folder, with
		/// meta-info, comment, edit info and item XML; with bAppend a file of the same name is kept and the new
		/// one gets a free name ("a (2).doc"). sMessage carries a non-fatal problem (the extensions service's).
		/// </summary>
		public UploadedData UploadDocument( Uri source, string sMetaInfo, ICredentials credentials, SiteContext sourceContext, string sComment,
			Documents.DocumentEditInfo editInfo, bool bOverwrite, string sItemXml, out string sMessage, bool bAppend )
		{
			string sName = Documents.SourceFileName( source.ToString() );
			if ( bAppend ) sName = FreeName( sName );
			return UploadDocument( source.ToString(), sName, sMetaInfo, credentials, sourceContext, sComment, editInfo, bOverwrite && !bAppend, sItemXml, out sMessage );
		}

		public UploadedData UploadDocument( string sSourceUrl, string sFileName, string sMetaInfo, ICredentials credentials, SiteContext sourceContext, string sComment,
			Documents.DocumentEditInfo editInfo, bool bOverwrite, string sItemXml, out string sMessage )
		{
			string sName = sFileName;
			UploadedData data = Documents.PutDocument( SiteContext, ParentWeb.ID, sSourceUrl, RelativeAddress, ref sName, sMetaInfo, credentials, sourceContext, sComment, null,
				editInfo, bOverwrite, sItemXml );
			sMessage = data.ExtensionException == null ? null : "The extensions service could not upload " + sName + ": " + data.ExtensionException.Message + " (Frontpage RPC was used instead)";
			return data;
		}

		/// <summary>The name, or "name (n).ext" with the first n from 2 on that no file of this folder has.</summary>
		private string FreeName( string sName )
		{
			SPFileCollection files = FolderFiles( RelativeAddress );
			string sFree = sName;
			for ( int n = 2; files[sFree] != null; n++ ) sFree = Path.GetFileNameWithoutExtension( sName ) + " (" + n + ")" + Path.GetExtension( sName );
			return sFree;
		}

		/// <summary>The files of a web-relative folder of this library's web.</summary>
		internal SPFileCollection FolderFiles( string sFolder )
		{
			return new SPFileCollection( ParentWeb, sFolder );
		}

		/// <summary>The companion folders ("x_files") of the .htm documents in this folder.</summary>
		public SPThicketDirectoryCollection ThicketDirectories
		{
			get { return new SPThicketDirectoryCollection( this ); }
		}

		/// <summary>The forms (.xsn, .xml) in the library's Forms folder.</summary>
		public SPForm[] Forms
		{
			get
			{
				List<SPForm> forms = new List<SPForm>();
				foreach ( SPFile file in FolderFiles( RootList.RelativeAddress + "/Forms" ) ) forms.Add( new SPForm( file ) );
				return forms.ToArray();
			}
		}
	}

	public partial class SPWeb
	{
		/// <summary>The files in the root folder of the web.</summary>
		public SPFileCollection Files
		{
			get { return new SPFileCollection( this, "" ); }
		}
	}

	/// <summary>A file of a web's folder, from FrontPage RPC "list documents".</summary>
	public partial class SPFile
	{
		private SPWeb m_web;
		private Dictionary<string, string> m_meta = new Dictionary<string, string>();

		internal SPFile( SPWeb web, XmlNode document )
		{
			m_web = web;
			Url = document.SelectSingleNode( "li[1]" ).InnerText.Substring( "document_name=".Length );
			XmlNodeList meta = document.SelectNodes( "ul/li" );
			for ( int i = 0; i + 1 < meta.Count; i += 2 ) m_meta[meta[i].InnerText] = meta[i + 1].InnerText.Substring( meta[i + 1].InnerText.IndexOf( '|' ) + 1 );
		}

		/// <summary>The web-relative URL.</summary>
		public string Url { get; private set; }

		public string Name
		{
			get { return SPNode.LastSegment( Url ); }
		}

		public SPWeb Web
		{
			get { return m_web; }
		}

		private string Meta( string sName )
		{
			string sValue;
			return m_meta.TryGetValue( sName, out sValue ) ? sValue : null;
		}

		public int FileSize
		{
			get { return Meta( "vti_filesize" ) == null ? 0 : Int32.Parse( Meta( "vti_filesize" ), CultureInfo.InvariantCulture ); }
		}

		/// <summary>Absolute URL to download the file from.</summary>
		public string SourceURL
		{
			get { return m_web.Address + "/" + Url; }
		}

		public bool IsWebPartPage
		{
			get { return Url.EndsWith( ".aspx", StringComparison.OrdinalIgnoreCase ); }
		}

		/// <summary>Author, editor and times of the file.</summary>
		public Documents.DocumentEditInfo GetEditInfo()
		{
			Documents.DocumentEditInfo info = new Documents.DocumentEditInfo( m_web.SiteContext );
			info.CreatedBy = Meta( "vti_author" );
			info.ModifiedBy = Meta( "vti_modifiedby" );
			info.CreatedOn = Time( Meta( "vti_timecreated" ) );
			info.ModifiedOn = Time( Meta( "vti_timelastmodified" ) );
			return info;
		}

		private static DateTime Time( string sValue )
		{
			return String.IsNullOrEmpty( sValue ) ? DateTime.MinValue : DateTime.ParseExact( sValue.Replace( " -0000", "" ), "dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture );
		}
	}

	/// <summary>The files of a folder of a web.</summary>
	public partial class SPFileCollection : IEnumerable
	{
		private SPWeb m_web;
		private string m_sFolder;
		private List<SPFile> m_files;

		/// <param name="sFolder">web-relative, "" for the web's root</param>
		internal SPFileCollection( SPWeb web, string sFolder )
		{
			m_web = web;
			m_sFolder = sFolder.Trim( '/' );
		}

		private List<SPFile> Files
		{
			get
			{
				if ( m_files == null )
				{
					m_files = new List<SPFile>();
					XmlNode answer = Lists.ListDocuments( m_web.SiteContext, m_web.RelativePath, m_sFolder );
					foreach ( XmlNode document in answer.SelectNodes( "/html/ul/ul[li[starts-with(., 'document_name=')]]" ) ) m_files.Add( new SPFile( m_web, document ) );
				}
				return m_files;
			}
		}

		public int Count
		{
			get { return Files.Count; }
		}

		public SPFile this[int index]
		{
			get { return Files[index]; }
		}

		/// <summary>The file with that name, or null.</summary>
		public SPFile this[string sName]
		{
			get { return Files.Find( file => String.Equals( file.Name, sName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		public void Refresh()
		{
			m_files = null;
		}

		/// <summary>Copies a file (of any site) into this folder, with its author, editor and times.</summary>
		public void AddFile( SPFile file )
		{
			string sName = file.Name;
			SiteContext source = file.Web.SiteContext;
			Documents.PutDocument( m_web.SiteContext, m_web.ID, file.SourceURL, m_sFolder, ref sName, "", source.Credentials, source, "", null, file.GetEditInfo(), true, null );
			m_files = null;
		}

		public IEnumerator GetEnumerator()
		{
			return Files.GetEnumerator();
		}
	}

	/// <summary>The companion folder ("x_files") of an .htm document.</summary>
	public partial class SPThicketDirectory
	{
		private SPLibrary m_library;

		internal SPThicketDirectory( SPLibrary library, string sName )
		{
			m_library = library;
			Name = sName;
		}

		public string Name { get; private set; }

		public SPFileCollection Files
		{
			get { return m_library.FolderFiles( m_library.RelativeAddress + "/" + Name ); }
		}
	}

	/// <summary>The thicket folders of a library folder, by name.</summary>
	public partial class SPThicketDirectoryCollection
	{
		private SPLibrary m_library;

		internal SPThicketDirectoryCollection( SPLibrary library )
		{
			m_library = library;
		}

		/// <summary>The folder with that name, or null.</summary>
		public SPThicketDirectory this[string sName]
		{
			get { return m_library.SubFolders[sName] == null ? null : new SPThicketDirectory( m_library, m_library.SubFolders[sName].Name ); }
		}

		/// <summary>Creates the folder on the server.</summary>
		public SPThicketDirectory CreateDirectory( string sName )
		{
			Lists.AddFolder( m_library, sName, null );
			m_library.ReleaseChildren();
			return new SPThicketDirectory( m_library, sName );
		}
	}

	/// <summary>A form of a form library.</summary>
	public partial class SPForm
	{
		internal SPForm( SPFile file )
		{
			FileRef = file.Web.RelativePath + "/" + file.Url;
			FullFileRef = file.SourceURL;
		}

		/// <summary>Server-relative URL.</summary>
		public string FileRef { get; private set; }

		/// <summary>Absolute URL.</summary>
		public string FullFileRef { get; private set; }
	}
}
