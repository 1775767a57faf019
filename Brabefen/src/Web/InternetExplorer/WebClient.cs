using System;
using System.IO;
using System.Net;

namespace Brabefen.Web.InternetExplorer
{
	/// <summary>
	/// Plain HTTP downloads of SharePoint files (a file's own URL, an earlier version's URL, or
	/// &lt;web&gt;/_layouts/download.aspx?SourceUrl=…), with the site's credentials and forms cookie.
	/// </summary>
	public static partial class WebClient
	{
		/// <param name="formsAuthCookie">the forms sign-in cookie of the site, or null</param>
		public static byte[] DownloadURLToByteArray( ICredentials credentials, string url, Cookie formsAuthCookie )
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create( url );
			request.Credentials = credentials;
			request.PreAuthenticate = true;
			request.CookieContainer = new CookieContainer();
			if ( formsAuthCookie != null ) request.CookieContainer.Add( new Uri( url ), new Cookie( formsAuthCookie.Name, formsAuthCookie.Value, "/" ) );
			using ( HttpWebResponse response = (HttpWebResponse)request.GetResponse() )
			using ( Stream stream = response.GetResponseStream() )
			using ( MemoryStream content = new MemoryStream() )
			{
				stream.CopyTo( content );
				return content.ToArray();
			}
		}
	}
}
