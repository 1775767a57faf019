using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace Brabefen.SharePoint.RPC
{
	internal static partial class FrontPageRPC
	{
		/// <summary>
		/// Calls a method of the web whose server-relative URL is sService and gives the answer as
		/// Parse makes it, an error packet included; a document is sent after the form, past a line feed.
		/// </summary>
		internal static XmlDocument Post( SiteContext context, string sMethod, string sService, string sParameters, byte[] document )
		{
			HttpWebRequest request = context.CreateRequest( context.Address + "/_vti_bin/_vti_aut/author.dll" );
			request.Method = "POST";
			request.ContentType = "application/x-vermeer-urlencoded";
			request.Headers.Add( "X-Vermeer-Content-Type", "application/x-vermeer-urlencoded" );
			string sBody = "method=" + HttpUtility.UrlEncode( sMethod + ":" + ServerExtensionsVersion )
				+ "&service_name=" + HttpUtility.UrlEncode( sService ) + ( String.IsNullOrEmpty( sParameters ) ? "" : "&" + sParameters ) + "\n";
			byte[] form = Encoding.UTF8.GetBytes( sBody );
			request.ContentLength = form.Length + ( document == null ? 0 : document.Length );
			using ( Stream stream = request.GetRequestStream() )
			{
				stream.Write( form, 0, form.Length );
				if ( document != null ) stream.Write( document, 0, document.Length );
			}
			using ( HttpWebResponse response = (HttpWebResponse)request.GetResponse() )
			using ( StreamReader reader = new StreamReader( response.GetResponseStream() ) )
			{
				context.ReadResponse( response );
				return Parse( reader.ReadToEnd() );
			}
		}

		/// <summary>The error of an answer packet, or null: its "msg=" text, else the status.</summary>
		internal static string Error( XmlDocument answer )
		{
			if ( answer.SelectSingleNode( "/html/p[starts-with(., 'status=')]" ) == null ) return null;
			XmlNode message = answer.SelectSingleNode( "/html/ul/li[starts-with(., 'msg=')]" );
			return message != null ? message.InnerText.Substring( 4 ) : answer.DocumentElement.InnerText.Trim();
		}

		/// <summary>A value of a FrontPage list ("[a;b]"): '\', ';', '[', ']' and '|' escaped with '\'.</summary>
		internal static string Escape( string sValue )
		{
			StringBuilder escaped = new StringBuilder();
			foreach ( char c in sValue ?? "" )
			{
				if ( c == '\\' || c == ';' || c == '[' || c == ']' || c == '|' ) escaped.Append( '\\' );
				escaped.Append( c );
			}
			return escaped.ToString();
		}
	}
}
