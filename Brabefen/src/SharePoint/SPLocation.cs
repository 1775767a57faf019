using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// Where a node is, as a batch file keeps it: the node's address and, for a list or folder, the
	/// list's path below its web. Node finds the live node again among the connected sites (a site
	/// not connected yet is connected with the current account).
	/// </summary>
	public partial class SPLocation
	{
		private static readonly List<SPSite> s_roots = new List<SPSite>();

		private string m_sUrl;
		private string m_sList;
		private SPNode m_node;

		/// <summary>Every site connected as the top of a tree: where Node looks first.</summary>
		internal static void AddRoot( SPSite site )
		{
			lock ( s_roots ) s_roots.Add( site );
		}

		public SPLocation()
		{
		}

		internal SPLocation( SPNode node )
		{
			m_node = node;
			m_sUrl = node.Address;
			if ( node is SPList ) m_sList = ( (SPList)node ).RootList.RelativeAddress;
		}

		/// <summary>Absolute URL of the node.</summary>
		public string URL
		{
			get { return m_sUrl; }
		}

		/// <summary>The list's path below its web ("Lists/Tasks"), null for a web.</summary>
		public string List
		{
			get { return m_sList; }
		}

		public SPNode Node
		{
			get
			{
				if ( m_node == null && m_sUrl != null ) m_node = Resolve();
				return m_node;
			}
		}

		/// <summary>The node's address.</summary>
		public override string ToString()
		{
			return m_sUrl;
		}

		public void FromXml( XmlNode node )
		{
			m_sUrl = node.Attributes["URL"].Value;
			m_sList = node.Attributes["List"] == null ? null : node.Attributes["List"].Value;
			m_node = null;
		}

		public void ToXml( XmlWriter writer )
		{
			writer.WriteStartElement( "SPLocation" );
			writer.WriteAttributeString( "URL", m_sUrl );
			if ( m_sList != null ) writer.WriteAttributeString( "List", m_sList );
			writer.WriteEndElement();
		}

		private SPNode Resolve()
		{
			string sWebUrl = m_sUrl;
			string sFolder = "";
			if ( m_sList != null )
			{
				int index = m_sUrl.IndexOf( "/" + m_sList, m_sUrl.IndexOf( "//" ) + 2, StringComparison.OrdinalIgnoreCase );
				sWebUrl = m_sUrl.Substring( 0, index );
				sFolder = m_sUrl.Substring( index + 1 + m_sList.Length ).Trim( '/' );
			}
			SPWeb web = FindWeb( sWebUrl );
			if ( web == null || m_sList == null ) return web;
			SPList list = null;
			foreach ( SPList candidate in web.Lists )
			{
				if ( String.Equals( candidate.RelativeAddress, m_sList, StringComparison.OrdinalIgnoreCase ) ) list = candidate;
			}
			foreach ( string sName in sFolder.Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				IFolder folder = list == null ? null : list.SubFolders[Uri.UnescapeDataString( sName )];
				list = folder == null ? null : (SPList)folder.Node;
			}
			return list;
		}

		private static SPWeb FindWeb( string sUrl )
		{
			SPSite[] roots;
			lock ( s_roots ) roots = s_roots.ToArray();
			foreach ( SPSite root in roots )
			{
				SPWeb web = FindBelow( root, sUrl );
				if ( web == null && root is SPServer && ( (SPServer)root ).SiteContext.IsValidConnection )
				{
					foreach ( SPSite site in ( (SPServer)root ).Sites )
					{
						if ( web == null && site != root ) web = FindBelow( site, sUrl );
					}
				}
				if ( web != null ) return web;
			}
			SPSite connected = new SPSite( new SiteContext( sUrl, CredentialCache.DefaultCredentials ) );
			return connected.SiteContext.CheckConnection() ? connected : null;
		}

		/// <summary>The web at that address in the tree of a web, or null.</summary>
		private static SPWeb FindBelow( SPWeb web, string sUrl )
		{
			if ( SPNode.SameUrl( web.Address, sUrl ) ) return web;
			if ( !sUrl.StartsWith( web.Address + "/", StringComparison.OrdinalIgnoreCase ) ) return null;
			foreach ( SPWeb child in web.SubWebs )
			{
				SPWeb found = FindBelow( child, sUrl );
				if ( found != null ) return found;
			}
			return null;
		}
	}
}
