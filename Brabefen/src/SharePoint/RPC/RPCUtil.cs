using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Brabefen.SharePoint.RPC
{
	/// <summary>Helpers shared by the server-access calls (RPCUtil.Site.cs holds those for a web's groups and navigation).</summary>
	public static partial class RPCUtil
	{
		/// <summary>
		/// The target site's user for a source user value ("ID;#login", an ID, or a login): "ID;#login" of the
		/// user with the same login on the target. When there is none, sFailedUser tells so and the answer is null.
		/// </summary>
		public static string MapUser( string sUser, SPSite source, SPSite target, ref string sFailedUser )
		{
			if ( String.IsNullOrEmpty( sUser ) ) return null;
			int index = sUser.IndexOf( ";#", StringComparison.Ordinal );
			string sLogin = index < 0 ? sUser : sUser.Substring( index + 2 );
			string sID = index < 0 ? sUser : sUser.Substring( 0, index );
			if ( index < 0 && Regex.IsMatch( sUser, @"^\d+$" ) || index >= 0 && source.Users[sLogin] == null )
			{
				SPUser byId = null;
				foreach ( SPUser user in source.Users )
				{
					if ( user.ID == sID ) byId = user;
				}
				if ( byId != null ) sLogin = byId.LoginName;
			}
			SPUser mapped = target.Users[sLogin];
			if ( mapped == null )
			{
				sFailedUser = "User " + sLogin + " is not a user of " + target.Address + "; the connected account stands in for it";
				return null;
			}
			return mapped.ID + ";#" + mapped.LoginName;
		}

		/// <summary>Checks in a document of a library with a comment as a major (published) version: FrontPage RPC
		/// "checkin document". The version keeps the document's editor (sEditor names it for the log).</summary>
		public static void PublishDocument( SiteContext context, SPList list, string sUrl, string sComment, string sEditor )
		{
			string sDocument = Uri.UnescapeDataString( Uri.IsWellFormedUriString( sUrl, UriKind.Absolute ) ? new Uri( sUrl ).AbsolutePath : sUrl );
			string sWeb = Documents.WebPath( context );
			if ( sDocument.StartsWith( "/" ) ) sDocument = sDocument.Substring( sWeb.TrimEnd( '/' ).Length ).TrimStart( '/' );
			XmlDocument answer = FrontPageRPC.Post( context, "checkin document", sWeb, "document_name=" + HttpUtility.UrlEncode( sDocument )
				+ "&comment=" + HttpUtility.UrlEncode( sComment ?? "" ) + "&keep_checked_out=false", null );
			string sError = FrontPageRPC.Error( answer );
			if ( sError != null ) throw new System.Net.WebException( "FrontPage RPC checkin document failed for " + sEditor + "'s " + sDocument + ": " + sError );
		}

		/// <summary>The error text of a SOAP fault's detail (its errorstring, else all its text).</summary>
		public static string GetSoapError( XmlNode detail )
		{
			if ( detail == null ) return "";
			XmlNode error = detail.SelectSingleNode( ".//*[local-name()='errorstring']" );
			return ( error ?? detail ).InnerText.Trim();
		}

		/// <summary>A FrontPage meta-info entry "key;SW|value", key and value url-encoded.</summary>
		public static string GetFPKeyValuePair( string sKey, string sValue )
		{
			return HttpUtility.UrlEncode( sKey ?? "" ) + ";SW|" + HttpUtility.UrlEncode( sValue ?? "" );
		}

		/// <summary>Whether a web's URL name is allowed: not empty, not ".", "..", "_"-first, and none of
		/// the characters that a SharePoint URL can not hold ( \ / : * ? " &lt; &gt; | # { } % &amp; ~ tab, and no "..").</summary>
		public static bool ValidSiteName( string sName )
		{
			if ( String.IsNullOrEmpty( sName ) || sName.Trim() != sName || sName.StartsWith( "_" ) || sName.StartsWith( "." ) || sName.EndsWith( "." ) || sName.Contains( ".." ) ) return false;
			return !Regex.IsMatch( sName, "[\\\\/:*?\"<>|#{}%&~\t]" );
		}

		/// <summary>A page name a library can hold: the forbidden characters dropped, dots not leading,
		/// trailing or doubled, at most 123 characters; "Page" when nothing is left.</summary>
		public static string ValidSPSDocName( string sName )
		{
			string sValid = Regex.Replace( sName ?? "", "[\\\\/:*?\"<>|#{}%&~\t]", "" );
			sValid = Regex.Replace( sValid, @"\.{2,}", "." ).Trim().Trim( '.' ).TrimStart( '_' );
			if ( sValid.Length > 123 ) sValid = sValid.Substring( 0, 123 ).TrimEnd( '.' );
			return sValid.Length == 0 ? "Page" : sValid;
		}
	}
}
