using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	public partial class SPUser
	{
		private SPWeb m_web;
		private XmlNode m_profile;

		/// <summary>
		/// The user's profile (extensions service GetUserProfile): a &lt;UserProfile&gt; element with one child per
		/// property holding its &lt;Value&gt;s; read once, again after InvalidateProfile().
		/// </summary>
		public XmlNode Profile
		{
			get
			{
				if ( m_profile == null )
				{
					string sError;
					string sXml = m_web.ExtensionsService.GetUserProfile( m_web.Address, m_web.ID, LoginName, out sError );
					SPWeb.CheckServiceError( sError );
					XmlDocument doc = new XmlDocument();
					doc.LoadXml( sXml );
					m_profile = doc.DocumentElement;
				}
				return m_profile;
			}
		}

		/// <summary>Drops the profile read, so that the next use reads it again.</summary>
		public void InvalidateProfile()
		{
			m_profile = null;
		}

		/// <summary>The groups of the site the user is a member of (UserGroup.asmx GetGroupCollectionFromUser).</summary>
		public SPGroupCollection Groups
		{
			get { return new SPGroupCollection( new UserGroupService( m_web.SiteContext ).GetGroupCollectionFromUser( LoginName ).FirstChild ); }
		}

		internal SPWeb Web
		{
			set { m_web = value; }
		}
	}

	public partial class SPUserCollection
	{
		/// <summary>The collection, its users knowing the web they were read from.</summary>
		internal SPUserCollection Of( SPWeb web )
		{
			foreach ( SPUser user in m_users ) user.Web = web;
			return this;
		}
	}

	public partial class SPServer
	{
		/// <summary>Looks a login up in the server's user directory (extensions service ValidateUserInfo): its display name, or null.</summary>
		public string ValidateUser( string sLogin )
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( ExtensionsService.ValidateUserInfo( sLogin, false ) );
			XmlElement validation = doc.DocumentElement;
			return String.Equals( validation.GetAttribute( "IsValid" ), "True", StringComparison.OrdinalIgnoreCase ) ? validation.GetAttribute( "FullName" ) : null;
		}
	}

	public partial class SiteContext
	{
		private static readonly CredentialCache s_browserCredentials = new CredentialCache();
		private bool m_bAddedToBrowserCache;

		/// <summary>The credentials of the sites added for the program's browser, by host and scheme.</summary>
		public static CredentialCache BrowserCredentialCache
		{
			get { return s_browserCredentials; }
		}

		public bool SiteAddedToIECredentialCache
		{
			get { return m_bAddedToBrowserCache; }
		}

		/// <summary>Adds the site's account to the browser's credential cache, so that its pages open signed in.</summary>
		public void AddSiteToIECredentialCache()
		{
			NetworkCredential credential = Credential;
			Uri host = new Uri( HostName );
			lock ( s_browserCredentials )
			{
				foreach ( string sScheme in new[] { "Basic", "NTLM", "Negotiate" } )
				{
					if ( s_browserCredentials.GetCredential( host, sScheme ) != null ) s_browserCredentials.Remove( host, sScheme );
					if ( credential != null ) s_browserCredentials.Add( host, sScheme, credential );
				}
			}
			m_bAddedToBrowserCache = true;
		}
	}

	public partial class SPList
	{
		/// <summary>The internal name of the audience targeting field.</summary>
		internal const string AudienceFieldName = "Audience";

		/// <summary>The audience targeting field ("Target Audiences"), or null when the list has none.</summary>
		public SPField AudienceField
		{
			get
			{
				SPPropertyDescriptor field = Fields.ByName( AudienceFieldName );
				return field == null ? null : field.SPField;
			}
		}

		/// <summary>Whether the list's items can be targeted to audiences; setting it adds or removes the
		/// audience field (Lists.asmx UpdateList).</summary>
		public bool AudienceTargetingEnabled
		{
			get { return AudienceField != null; }
			set
			{
				if ( value == AudienceTargetingEnabled ) return;
				XmlDocument doc = new XmlDocument();
				XmlElement fields = doc.CreateElement( "Fields" );
				XmlElement method = (XmlElement)fields.AppendChild( doc.CreateElement( "Method" ) );
				method.SetAttribute( "ID", "1" );
				XmlElement field = (XmlElement)method.AppendChild( doc.CreateElement( "Field" ) );
				field.SetAttribute( "Name", AudienceFieldName );
				field.SetAttribute( "StaticName", AudienceFieldName );
				if ( value )
				{
					field.SetAttribute( "Type", "TargetTo" );
					field.SetAttribute( "DisplayName", "Target Audiences" );
				}
				new ListService( SiteContext ).UpdateList( GUID, null, value ? fields : null, null, value ? null : fields, null );
				ReleaseChildren();
			}
		}
	}

	public partial class SPWeb
	{
		/// <summary>
		/// On a SharePoint Portal Server 2003 portal: the audiences of each listing of this area (listing URL →
		/// "'a','b'"), from the extensions service; null elsewhere or when the service cannot give them.
		/// </summary>
		public Dictionary<string, string> ListingToAudienceDictionary
		{
			get
			{
				if ( !ParentSite.IsPortal ) return null;
				string sError;
				string sXml = ExtensionsService.GetAreaListingAudienceSettings( Address, ID, out sError );
				if ( sError != null || String.IsNullOrEmpty( sXml ) ) return null;
				XmlDocument doc = new XmlDocument();
				doc.LoadXml( sXml );
				Dictionary<string, string> audiences = new Dictionary<string, string>();
				foreach ( XmlElement listing in doc.SelectNodes( "/PortalListingCollection/Listing" ) ) audiences[listing.GetAttribute( "URL" )] = listing.GetAttribute( "AudienceString" );
				return audiences;
			}
		}
	}
}
