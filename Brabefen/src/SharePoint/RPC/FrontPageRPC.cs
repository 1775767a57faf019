using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Brabefen.SharePoint.RPC
{
	/// <summary>
	/// FrontPage Server Extensions RPC: a form post of "method=…&amp;…" to
	/// &lt;web&gt;/_vti_bin/_vti_aut/author.dll. The answer is an HTML packet of &lt;p&gt;name=value lines and
	/// nested &lt;ul&gt;&lt;li&gt; lists; it is given back as XML (html with p, ul and li elements) so that callers
	/// can select e.g. /html/ul/li.
	/// </summary>
	internal static partial class FrontPageRPC
	{
		internal const string ServerExtensionsVersion = "12.0.0.000";

		/// <summary>Calls a method; sParameters are further url-encoded "name=value" pairs joined by '&amp;'.</summary>
		internal static XmlDocument Call( SiteContext context, string sMethod, string sParameters )
		{
			HttpWebRequest request = context.CreateRequest( context.Address + "/_vti_bin/_vti_aut/author.dll" );
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Headers.Add( "X-Vermeer-Content-Type", "application/x-www-form-urlencoded" );
			string sBody = "method=" + HttpUtility.UrlEncode( sMethod + ":" + ServerExtensionsVersion )
				+ ( String.IsNullOrEmpty( sParameters ) ? "" : "&" + sParameters );
			byte[] content = Encoding.UTF8.GetBytes( sBody );
			request.ContentLength = content.Length;
			using ( Stream stream = request.GetRequestStream() ) stream.Write( content, 0, content.Length );
			string sAnswer;
			using ( HttpWebResponse response = (HttpWebResponse)request.GetResponse() )
			using ( StreamReader reader = new StreamReader( response.GetResponseStream() ) )
			{
				context.ReadResponse( response );
				sAnswer = reader.ReadToEnd();
			}
			XmlDocument doc = Parse( sAnswer );
			XmlNode error = doc.SelectSingleNode( "/html/p[starts-with(., 'status=')]" );
			if ( error != null ) throw new WebException( "FrontPage RPC " + sMethod + " failed: " + doc.DocumentElement.InnerText.Trim() );
			return doc;
		}

		/// <summary>
		/// The packet as XML: every &lt;p&gt; and &lt;li&gt; becomes an element holding the text up to the
		/// next tag (HTML entities decoded); &lt;ul&gt; … &lt;/ul&gt; nest; everything else is left out.
		/// </summary>
		internal static XmlDocument Parse( string sAnswer )
		{
			XmlDocument doc = new XmlDocument();
			XmlElement current = doc.CreateElement( "html" );
			doc.AppendChild( current );
			foreach ( Match match in Regex.Matches( sAnswer, @"<(/?)(\w+)[^>]*>([^<]*)", RegexOptions.IgnoreCase ) )
			{
				string sTag = match.Groups[2].Value.ToLowerInvariant();
				string sText = HttpUtility.HtmlDecode( match.Groups[3].Value.TrimEnd( '\r', '\n' ) );
				if ( sTag == "ul" && match.Groups[1].Value == "" )
				{
					current = (XmlElement)current.AppendChild( doc.CreateElement( "ul" ) );
				}
				else if ( sTag == "ul" )
				{
					if ( current.ParentNode is XmlElement ) current = (XmlElement)current.ParentNode;
				}
				else if ( ( sTag == "p" || sTag == "li" ) && match.Groups[1].Value == "" )
				{
					current.AppendChild( doc.CreateElement( sTag ) ).InnerText = sText;
				}
			}
			return doc;
		}

		/// <summary>The server's version ("12.0.0.4518") from the "server version" method.</summary>
		internal static string ServerVersion( SiteContext context )
		{
			XmlDocument answer = Call( context, "server version", null );
			string[] parts = new string[4];
			string[] keys = { "major ver=", "minor ver=", "phase ver=", "ver incr=" };
			foreach ( XmlNode item in answer.SelectNodes( "/html/ul/li" ) )
			{
				for ( int i = 0; i < keys.Length; i++ )
				{
					if ( item.InnerText.StartsWith( keys[i] ) ) parts[i] = item.InnerText.Substring( keys[i].Length );
				}
			}
			return parts[0] == null ? null : String.Join( ".", parts );
		}
	}
}
