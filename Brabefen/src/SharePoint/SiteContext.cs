using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// The connection to one SharePoint web: its address, the credentials every request carries and
	/// what the last connection check found. Each web node has one; the webs below a connected site
	/// get one of their own with the same credentials (see ForWeb).
	/// </summary>
	public partial class SiteContext
	{
		private const string ConnectFailureText = "Unable to connect to the remote server";

		private string m_sAddress;
		private ICredentials m_credentials;
		private bool m_bUsingFormsAuthentication;
		private Cookie m_formsAuthCookie;
		private bool m_bConnectionChecked;
		private bool m_bValidConnection;
		private string m_sUserName;
		private string m_sFullUserName;

		public SiteContext( string sUrl, ICredentials credentials ) : this( sUrl, credentials, false )
		{
		}

		/// <param name="bUsingFormsAuthentication">the site signs in through Authentication.asmx with the
		/// user name and password of the credentials, and then wants its cookie on every request</param>
		public SiteContext( string sUrl, ICredentials credentials, bool bUsingFormsAuthentication )
		{
			m_sAddress = sUrl.TrimEnd( '/' );
			m_credentials = credentials;
			m_bUsingFormsAuthentication = bUsingFormsAuthentication;
		}

		/// <summary>
		/// The context of another web of the same server: same account, same sign-in and check state.
		/// </summary>
		internal SiteContext ForWeb( string sUrl )
		{
			SiteContext context = new SiteContext( sUrl, m_credentials, m_bUsingFormsAuthentication );
			context.m_formsAuthCookie = m_formsAuthCookie;
			context.m_bConnectionChecked = m_bConnectionChecked;
			context.m_bValidConnection = m_bValidConnection;
			context.m_sUserName = m_sUserName;
			context.m_sFullUserName = m_sFullUserName;
			return context;
		}

		/// <summary>Absolute URL of the web, without a trailing slash.</summary>
		public string Address
		{
			get { return m_sAddress; }
		}

		/// <summary>scheme://host[:port], without a trailing slash.</summary>
		public string HostName
		{
			get
			{
				Uri uri = new Uri( m_sAddress );
				return uri.Scheme + "://" + uri.Authority;
			}
		}

		/// <summary>The server's machine name, where its extensions service is found.</summary>
		public string Machine
		{
			get { return new Uri( m_sAddress ).Host; }
		}

		public ICredentials Credentials
		{
			get { return m_credentials; }
		}

		/// <summary>Login of the connected account: the server's answer once checked, else the credentials'.</summary>
		public string UserName
		{
			get
			{
				if ( m_sUserName != null ) return m_sUserName;
				NetworkCredential credential = Credential;
				if ( credential == null || String.IsNullOrEmpty( credential.UserName ) ) return null;
				return String.IsNullOrEmpty( credential.Domain ) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
			}
		}

		/// <summary>Display name of the connected account (its login when the server gave none).</summary>
		public string FullUserName
		{
			get { return m_sFullUserName ?? UserName; }
		}

		public bool ConnectionChecked
		{
			get { return m_bConnectionChecked; }
		}

		public bool IsValidConnection
		{
			get { return m_bValidConnection; }
		}

		public bool UsingFormsAuthentication
		{
			get { return m_bUsingFormsAuthentication; }
		}

		public Cookie FormsAuthCookie
		{
			get { return m_formsAuthCookie; }
		}

		private NetworkCredential Credential
		{
			get { return m_credentials == null ? null : m_credentials.GetCredential( new Uri( m_sAddress ), "Basic" ); }
		}

		/// <summary>
		/// Signs in again through Authentication.asmx and keeps the cookie the server sets.
		/// </summary>
		public void UpdateFormsAuthCookie()
		{
			if ( !m_bUsingFormsAuthentication ) return;
			NetworkCredential credential = Credential;
			m_formsAuthCookie = null;
			AuthenticationService service = new AuthenticationService( this );
			XmlNode result = service.Login( credential == null ? "" : credential.UserName, credential == null ? "" : credential.Password );
			XmlNode error = result == null ? null : result.SelectSingleNode( "*[local-name()='ErrorCode']" );
			if ( error == null || error.InnerText != "NoError" )
			{
				throw new WebException( "Forms sign-in to " + m_sAddress + " failed: " + ( error == null ? "no answer" : error.InnerText ) );
			}
			string sCookieName = result.SelectSingleNode( "*[local-name()='CookieName']" ).InnerText;
			m_formsAuthCookie = m_lastCookies == null ? null : m_lastCookies[sCookieName];
		}

		private CookieCollection m_lastCookies;

		public bool CheckConnection()
		{
			return CheckConnection( false );
		}

		/// <summary>
		/// Asks the server for this web (Webs.asmx GetWeb) and for the connected account
		/// (UserGroup.asmx GetCurrentUserInfo). The connection is valid when the web answers under
		/// this very address. With bThrowOnError a failure is thrown; a server that cannot be reached
		/// then gives a WebException with the text "Unable to connect to the remote server".
		/// </summary>
		public bool CheckConnection( bool bThrowOnError )
		{
			m_bConnectionChecked = true;
			m_bValidConnection = false;
			try
			{
				if ( m_bUsingFormsAuthentication ) UpdateFormsAuthCookie();
				XmlNode web = new WebsService( this ).GetWeb( m_sAddress );
				string sUrl = web == null || web.Attributes["Url"] == null ? null : web.Attributes["Url"].Value;
				if ( sUrl == null || !String.Equals( sUrl.TrimEnd( '/' ), m_sAddress, StringComparison.OrdinalIgnoreCase ) )
				{
					throw new WebException( "There is no SharePoint site at " + m_sAddress, WebExceptionStatus.ProtocolError );
				}
				try
				{
					XmlNode user = new UserGroupService( this ).GetCurrentUserInfo().SelectSingleNode( "*[local-name()='User']" );
					m_sUserName = user.Attributes["LoginName"].Value;
					m_sFullUserName = user.Attributes["Name"].Value;
				}
				catch ( SoapException )
				{
					// The account is not a user of the site: the login stays the credentials' own.
				}
				m_bValidConnection = true;
			}
			catch ( WebException ex )
			{
				if ( !bThrowOnError ) return false;
				if ( ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.NameResolutionFailure )
				{
					throw new WebException( ConnectFailureText, ex, ex.Status, null );
				}
				throw;
			}
			catch ( Exception )
			{
				if ( bThrowOnError ) throw;
			}
			return m_bValidConnection;
		}

		/// <summary>
		/// A request to the server with this context's credentials and forms cookie.
		/// </summary>
		internal HttpWebRequest CreateRequest( string sUrl )
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create( sUrl );
			request.Credentials = m_credentials;
			request.PreAuthenticate = true;
			request.CookieContainer = new CookieContainer();
			if ( m_formsAuthCookie != null ) request.CookieContainer.Add( new Uri( sUrl ), m_formsAuthCookie );
			return request;
		}

		/// <summary>
		/// Keeps the cookies of the last answer (the forms sign-in reads its cookie from them).
		/// </summary>
		internal void ReadResponse( HttpWebResponse response )
		{
			m_lastCookies = response.Cookies;
		}
	}
}
