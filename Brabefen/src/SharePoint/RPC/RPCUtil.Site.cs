using System;
using System.Collections;
using System.Web;
using System.Xml;

namespace Brabefen.SharePoint.RPC
{
	public static partial class RPCUtil
	{
		/// <summary>
		/// Makes the groups with those ";"-joined ids the web's associated groups (the groups its quick launch
		/// shows): the web property vti_associategroups, written through the extensions service.
		/// </summary>
		public static void GetGroupQuickLaunch( string sGroupIds, SPWeb target )
		{
			string sError;
			target.ExtensionsService.SetWebProperty( target.Address, target.ID, "vti_associategroups", sGroupIds, out sError );
			SPWeb.CheckServiceError( sError );
		}

		/// <summary>Gives the target web the current navigation settings of the source web.</summary>
		public static void CopyCurrentNavigation( SPWeb source, SPWeb target )
		{
			SPWeb.SPCurrentNavigationSettings from = source.CurrentNavigationSettings;
			SPWeb.SPCurrentNavigationSettings to = target.CurrentNavigationSettings;
			to.NavigationInheritance = from.NavigationInheritance;
			to.OrderingMethod = from.OrderingMethod;
			to.AutomaticSortingMethod = from.AutomaticSortingMethod;
			to.SortAscending = from.SortAscending;
			to.ShowSubSites = from.ShowSubSites;
			to.ShowPages = from.ShowPages;
			to.CommitChanges();
		}
	}

	/// <summary>FrontPage RPC meta-info of a web ("open service", "set service meta-info").</summary>
	public static partial class RPCUtil2
	{
		/// <summary>
		/// Writes meta-info ("key;SW|value;key;SW|value") to the web at sUrl; sServicePath names the site
		/// collection. oUnused: no part of the call (callers pass null).
		/// </summary>
		public static void SetMetaInfoRPC( SiteContext context, string sUrl, object oUnused, string sServicePath, string sMetaInfo )
		{
			SiteContext web = SPNode.SameUrl( context.Address, sUrl ) ? context : context.ForWeb( sUrl );
			FrontPageRPC.Call( web, "set service meta-info", "service_name=" + HttpUtility.UrlEncode( "/" + ( sServicePath ?? "" ).TrimStart( '/' ) )
				+ "&meta_info=" + HttpUtility.UrlEncode( "[" + sMetaInfo + "]" ) );
		}

		/// <summary>The web's meta-info: keys without "vti_" in lower case, values without their type prefix.</summary>
		internal static Hashtable GetMetaInfoRPC( SiteContext context, string sServicePath )
		{
			XmlDocument answer = FrontPageRPC.Call( context, "open service", "service_name=" + HttpUtility.UrlEncode( sServicePath == "" ? "/" : sServicePath ) );
			Hashtable properties = new Hashtable();
			XmlNodeList items = answer.SelectNodes( "/html/ul/ul/li" );
			for ( int i = 0; i + 1 < items.Count; i += 2 )
			{
				string sKey = items[i].InnerText.ToLowerInvariant();
				if ( sKey.StartsWith( "vti_" ) ) sKey = sKey.Substring( 4 );
				string sValue = items[i + 1].InnerText;
				properties[sKey] = sValue.IndexOf( '|' ) == 2 ? sValue.Substring( 3 ) : sValue;
			}
			return properties;
		}
	}
}
