using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.SharePoint.RPC;
using Brabefen.Web.InternetExplorer;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// An item's changes (values set, attachments added) are kept until CommitChanges sends them with
	/// Lists.asmx UpdateListItems and AddAttachment; a new item gets its ID then. Its versions, attachments
	/// and its forms as XML and FrontPage meta-info.
	/// </summary>
	public partial class SPListItem : System.ComponentModel.IEditableObject
	{
		private bool m_bNew;
		private List<string> m_changed = new List<string>();
		private SPAttachmentCollection m_attachments;
		private XmlNodeList m_versions;

		/// <summary>A new item of a list or folder, not yet on the server.</summary>
		internal SPListItem( SPList list )
		{
			m_list = list;
			m_bNew = true;
		}

		internal bool IsNew
		{
			get { return m_bNew; }
		}

		internal bool HasChanges
		{
			get { return m_bNew || m_changed.Count > 0 || ( m_attachments != null && m_attachments.Pending.Count > 0 ); }
		}

		/// <summary>Sets a value in its wire form; it goes to the server on CommitChanges.</summary>
		internal void SetRaw( string sName, string sValue )
		{
			m_values[sName] = sValue;
			if ( !m_changed.Contains( sName ) ) m_changed.Add( sName );
		}

		/// <summary>Sends the new or changed values (a new item is created, with the Created, Modified, Author and
		/// Editor it was given), then the attachments added; the item is read back from the answer.</summary>
		public void CommitChanges()
		{
			if ( m_bNew || m_changed.Count > 0 )
			{
				Dictionary<string, string> values = new Dictionary<string, string>();
				if ( !m_bNew ) values["ID"] = ID;
				foreach ( string sName in m_changed ) values[sName] = m_values[sName];
				XmlNode row = Lists.UpdateItems( m_list, m_bNew ? "New" : "Update", values );
				m_values.Clear();
				foreach ( XmlAttribute attribute in row.Attributes )
				{
					if ( attribute.Name.StartsWith( "ows_" ) ) m_values[attribute.Name.Substring( 4 )] = attribute.Value;
				}
				m_bNew = false;
				m_changed.Clear();
				m_versions = null;
			}
			if ( m_attachments != null ) m_attachments.Upload();
		}

		/// <summary>The items grid ends the edit of a row when another row is chosen: what was typed into it
		/// is sent then. Copies set values and call CommitChanges themselves.</summary>
		void System.ComponentModel.IEditableObject.EndEdit()
		{
			if ( HasChanges ) CommitChanges();
		}

		void System.ComponentModel.IEditableObject.BeginEdit()
		{
		}

		void System.ComponentModel.IEditableObject.CancelEdit()
		{
		}

		/// <summary>The item's attachments: those on the server, then those added since.</summary>
		public SPAttachmentCollection Attachments
		{
			get
			{
				if ( m_attachments == null ) m_attachments = new SPAttachmentCollection( this );
				return m_attachments;
			}
		}

		public bool HasAttachments
		{
			get
			{
				string sValue = Raw( "Attachments" );
				return sValue != null ? sValue == "1" || String.Equals( sValue, "TRUE", StringComparison.OrdinalIgnoreCase ) : Attachments.Count > 0;
			}
		}

		/// <summary>Adds a local file as an attachment (sent on CommitChanges).</summary>
		public void UploadAttachment( FileInfo file )
		{
			Attachments.AddAttachment( new SPAttachment( file.Name, File.ReadAllBytes( file.FullName ) ) );
		}

		/// <summary>The item's versions (Lists.asmx GetVersionCollection), newest first.</summary>
		private XmlNodeList Versions
		{
			get
			{
				if ( m_versions == null )
				{
					m_versions = new ListService( m_list.SiteContext ).GetVersionCollection( m_list.RootList.GUID, ID, "" ).SelectNodes( "*[local-name()='Version']" );
				}
				return m_versions;
			}
		}

		/// <summary>The labels of the item's versions, oldest first; null when the list keeps no versions.</summary>
		public string[] VersionIndices
		{
			get
			{
				if ( m_bNew || !m_list.RootList.Properties.EnableVersioning ) return null;
				List<string> labels = new List<string>();
				foreach ( XmlNode version in Versions ) labels.Insert( 0, version.Attributes["_UIVersionString"].Value );
				return labels.ToArray();
			}
		}

		/// <summary>A version as an element with one attribute per field (times as "yyyy-MM-dd HH:mm:ss"), or null.</summary>
		public XmlNode GetVersionXmlByLabel( string sLabel )
		{
			foreach ( XmlNode version in Versions )
			{
				if ( version.Attributes["_UIVersionString"].Value == sLabel ) return version;
			}
			return null;
		}

		/// <summary>The item's values as FrontPage meta-info ("name;SW|value;…", values url-encoded), links to
		/// the item's site rewritten to the target's when one is given.</summary>
		public string ToMetaString( SPSite target )
		{
			return MetaString( m_values, target );
		}

		/// <summary>ToMetaString of one version.</summary>
		public string VersionToMetaString( string sLabel, SPSite target )
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			XmlNode version = GetVersionXmlByLabel( sLabel );
			if ( version != null )
			{
				foreach ( XmlAttribute attribute in version.Attributes ) values[attribute.Name] = attribute.Value;
			}
			return MetaString( values, target );
		}

		private string MetaString( Dictionary<string, string> values, SPSite target )
		{
			StringBuilder meta = new StringBuilder();
			foreach ( SPPropertyDescriptor field in m_list.Fields )
			{
				string sValue;
				if ( field.IsReadOnly || field.SPType == "File" || field.SPType == "Attachments" || !values.TryGetValue( field.Name, out sValue ) ) continue;
				if ( meta.Length > 0 ) meta.Append( ';' );
				meta.Append( RPCUtil.GetFPKeyValuePair( field.Name, Relink( sValue, target ) ) );
			}
			return meta.ToString();
		}

		/// <summary>A value with the addresses of the item's site replaced by those of the target site.</summary>
		private string Relink( string sValue, IBrabefenName target )
		{
			SPSite site = target as SPSite;
			SPSite source = m_list.ParentSite;
			if ( site == null || source == null || sValue == null ) return sValue;
			return sValue.Replace( source.Address, site.Address ).Replace( source.RelativePath + "/", site.RelativePath + "/" );
		}

		/// <summary>
		/// The item as an owssvr-style method for the target site: &lt;Method ID Cmd&gt; with &lt;SetVar Name="FileRef"&gt;
		/// and one &lt;Field Name&gt; per value (links rewritten to the target's). The RPC and Versions forms update
		/// the item of that file ("Save"); the source form makes a new one ("New").
		/// </summary>
		public string ToXml( XmlFormat format, IBrabefenName target )
		{
			XmlDocument doc = new XmlDocument();
			XmlElement method = doc.CreateElement( "Method" );
			method.SetAttribute( "ID", "1" );
			method.SetAttribute( "Cmd", format == XmlFormat.SPListItemSourceFormat ? "New" : "Save" );
			XmlElement fileRef = (XmlElement)method.AppendChild( doc.CreateElement( "SetVar" ) );
			fileRef.SetAttribute( "Name", "FileRef" );
			fileRef.InnerText = Relink( Raw( "FileRef" ) == null ? "" : "/" + Lookup( Raw( "FileRef" ) ), target );
			foreach ( SPPropertyDescriptor field in m_list.Fields )
			{
				string sValue = Raw( field.Name );
				if ( sValue == null || field.Name == "FileRef" || field.SPType == "Attachments" ) continue;
				XmlElement element = (XmlElement)method.AppendChild( doc.CreateElement( "Field" ) );
				element.SetAttribute( "Name", field.Name );
				element.InnerText = Relink( sValue, target );
			}
			return method.OuterXml;
		}
	}

	public partial class SPListItemCollection
	{
		private List<SPListItem> m_deleted = new List<SPListItem>();
		private bool m_bEditing;

		/// <summary>A new item of this list or folder, added to the collection; it is created on CommitChanges.</summary>
		public object AddNew()
		{
			SPListItem item = new SPListItem( m_list );
			m_fetched.Add( item );
			m_items.Add( item );
			return item;
		}

		/// <summary>Opens a batch of edits (they are kept until CommitChanges in any case).</summary>
		public void BeginEdit()
		{
			m_bEditing = true;
		}

		public void EndEdit()
		{
			m_bEditing = false;
		}

		public bool IsEditing
		{
			get { return m_bEditing; }
		}

		/// <summary>Takes the item out and marks it for deletion on CommitChanges.</summary>
		public void RemoveAt( int index )
		{
			SPListItem item = m_items[index];
			m_items.RemoveAt( index );
			m_fetched.Remove( item );
			if ( !item.IsNew ) m_deleted.Add( item );
		}

		/// <summary>Deletes the marked items, then creates and changes the others.</summary>
		public void CommitChanges()
		{
			DeleteListItems( m_deleted.ToArray() );
			m_deleted.Clear();
			foreach ( SPListItem item in m_fetched.ToArray() )
			{
				if ( item.HasChanges ) item.CommitChanges();
			}
		}

		/// <summary>Deletes the items on the server and from the collection.</summary>
		public void DeleteListItems( SPListItem[] items )
		{
			if ( items.Length == 0 ) return;
			XmlDocument doc = new XmlDocument();
			XmlElement batch = doc.CreateElement( "Batch" );
			foreach ( SPListItem item in items )
			{
				XmlElement method = (XmlElement)batch.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", item.ID );
				method.SetAttribute( "Cmd", "Delete" );
				XmlElement id = (XmlElement)method.AppendChild( doc.CreateElement( "Field" ) );
				id.SetAttribute( "Name", "ID" );
				id.InnerText = item.ID;
				m_items.Remove( item );
				m_fetched.Remove( item );
			}
			new ListService( m_list.SiteContext ).UpdateListItems( m_list.RootList.GUID, batch );
		}
	}

	public partial class SPPropertyValue
	{
		private SPListItem m_item;

		internal SPPropertyValue( SPListItem item, string sName, SPField field, string sRaw ) : this( sName, field, sRaw )
		{
			m_item = item;
		}

		public void SetValue( object value )
		{
			SetValue( value, false );
		}

		/// <summary>
		/// Sets the item's value (sent on the item's CommitChanges): a DateTime, number or bool in the wire
		/// form, a text as it is; bRaw says the text is already in the wire form ("3;#Name" for users and lookups).
		/// </summary>
		public void SetValue( object value, bool bRaw )
		{
			m_sRaw = value == null ? null : Wire( value );
			m_item.SetRaw( m_sName, m_sRaw ?? "" );
		}

		/// <summary>A value in the form the lists web service sends and takes.</summary>
		internal static string Wire( object value )
		{
			if ( value is DateTime ) return ( (DateTime)value ).ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
			if ( value is bool ) return (bool)value ? "1" : "0";
			return Convert.ToString( value, CultureInfo.InvariantCulture );
		}
	}

	public partial class SPPropertyDescriptor
	{
		/// <summary>A value of the field as its native value (a user's or lookup's text).</summary>
		public static object ParseValue( SPField field, object value )
		{
			return ParseValue( field, value, SPValueType.Native );
		}

		/// <summary>A value (native or wire form) of the field in the form asked for; null for none or "".</summary>
		public static object ParseValue( SPField field, object value, SPValueType type )
		{
			if ( value == null || value as string == "" ) return null;
			return new SPPropertyValue( field.Name, field, value as string ?? SPPropertyValue.Wire( value ) ).GetValue( type );
		}
	}

	/// <summary>An attachment of an item: its name, and its content (downloaded on first use).</summary>
	public partial class SPAttachment
	{
		private string m_sUrl;
		private SiteContext m_context;
		private byte[] m_content;

		internal SPAttachment( string sFileName, byte[] content )
		{
			FileName = sFileName;
			m_content = content;
		}

		internal SPAttachment( SiteContext context, string sUrl )
		{
			m_context = context;
			m_sUrl = sUrl;
			FileName = Uri.UnescapeDataString( SPNode.LastSegment( sUrl ) );
		}

		public string FileName { get; private set; }

		public byte[] FileContents
		{
			get
			{
				if ( m_content == null )
				{
					if ( m_context.UsingFormsAuthentication ) m_context.UpdateFormsAuthCookie();
					m_content = WebClient.DownloadURLToByteArray( m_context.Credentials, m_sUrl, m_context.FormsAuthCookie );
				}
				return m_content;
			}
		}
	}

	/// <summary>The attachments of an item (Lists.asmx GetAttachmentCollection) and those added to it.</summary>
	public partial class SPAttachmentCollection
	{
		private SPListItem m_item;
		private List<SPAttachment> m_attachments;
		internal List<SPAttachment> Pending = new List<SPAttachment>();

		internal SPAttachmentCollection( SPListItem item )
		{
			m_item = item;
		}

		private List<SPAttachment> Stored
		{
			get
			{
				if ( m_attachments == null )
				{
					m_attachments = new List<SPAttachment>();
					if ( !m_item.IsNew )
					{
						SPList list = m_item.ParentList;
						foreach ( XmlNode url in new ListService( list.SiteContext ).GetAttachmentCollection( list.RootList.GUID, m_item.ID ).ChildNodes )
						{
							if ( url is XmlElement ) m_attachments.Add( new SPAttachment( list.SiteContext, url.InnerText ) );
						}
					}
				}
				return m_attachments;
			}
		}

		public int Count
		{
			get { return Stored.Count + Pending.Count; }
		}

		public SPAttachment this[int index]
		{
			get { return index < Stored.Count ? Stored[index] : Pending[index - Stored.Count]; }
		}

		/// <summary>Adds a copy of an attachment (of this or another item); it is sent on the item's CommitChanges.</summary>
		public void AddAttachment( SPAttachment attachment )
		{
			Pending.Add( new SPAttachment( attachment.FileName, attachment.FileContents ) );
		}

		/// <summary>Sends the attachments added.</summary>
		internal void Upload()
		{
			SPList list = m_item.ParentList;
			ListService service = new ListService( list.SiteContext );
			while ( Pending.Count > 0 )
			{
				service.AddAttachment( list.RootList.GUID, m_item.ID, Pending[0].FileName, Pending[0].FileContents );
				Pending.RemoveAt( 0 );
			}
			m_attachments = null;
		}
	}
}
