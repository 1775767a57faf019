using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// Authentication.asmx: forms-based login. The server answers with &lt;LoginResult&gt; (CookieName,
	/// ErrorCode) and sets the cookie on the response.
	/// </summary>
	public partial class AuthenticationService : WebServiceWrap
	{
		public AuthenticationService( SiteContext context ) : base( context, "Authentication.asmx", SoapNamespace )
		{
		}

		public XmlNode Login( string username, string password )
		{
			return Child( Invoke( "Login", "username", username, "password", password ), "LoginResult" );
		}
	}
}
