/*
 * Reads and writes two kinds of web navigation. Current-navigation settings are fetched key by key
 * from the web's property bag through the extensions service. They are cached in a dictionary that
 * setters also write into, and CommitChanges pushes them back. The top navigation bar is fetched
 * once by a FrontPage RPC call, parsed into a tree of SPWebStructureNode under a made-up root, and
 * sent back whole by Commit. Nodes added to a collection are deep-copied and meta-info tables are
 * cloned, so a tree keeps no references to what it was built from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Xml;

namespace Brabefen.SharePoint
{
	public partial class SPWeb
	{
		/// <summary>
		/// Both are created on first access and kept for the life of this SPWeb object, so unsaved
		/// edits stay with it.
		/// </summary>
		private SPNavigation m_navigation;
		private SPCurrentNavigationSettings m_currentNavigation;

		/// <summary>The web's top navigation bar, read once; Commit() writes it back.</summary>
		public SPNavigation Navigation
		{
			get
			{
				if ( m_navigation == null ) m_navigation = new SPNavigation( this );
				return m_navigation;
			}
		}

		public SPCurrentNavigationSettings CurrentNavigationSettings
		{
			get
			{
				if ( m_currentNavigation == null ) m_currentNavigation = new SPCurrentNavigationSettings( this );
				return m_currentNavigation;
			}
		}

		/// <summary>
		/// The publishing "current navigation" settings of a web, kept in its property bag and read and
		/// written through the extensions service; CommitChanges() writes what was set.
		/// </summary>
		public partial class SPCurrentNavigationSettings
		{
			private const string InheritKey = "__inheritcurrentnavigation";
			private const string SiblingsKey = "__navigationshowsiblings";
			private const string IncludeTypesKey = "__currentnavigationincludetypes";
			private const string OrderingKey = "__navigationorderingmethod";
			private const string SortingKey = "__navigationautomaticsortingmethod";
			private const string AscendingKey = "__navigationsortascending";

			public enum CurrentNavigationTypes { InheritParent, ShowSiblings, StructuralOnly }

			public static class NavigationOrderingMethods
			{
				public const int NULL = -1;
				public const int Automatic = 0;
				public const int ManualWithAutomaticPageSorting = 1;
				public const int Manual = 2;
			}

			public static class AutomaticSortingTypes
			{
				public const int NULL = -1;
				public const int Title = 0;
				public const int CreatedDate = 1;
				public const int LastModifiedDate = 2;
			}

			private SPWeb m_web;
			/// <summary>
			/// Cache of property-bag values by key, shared by reads and writes: a read fills it
			/// (with null when the server has none), a set overwrites it, and CommitChanges sends
			/// every non-null entry.
			/// </summary>
			private Dictionary<string, string> m_values = new Dictionary<string, string>();

			internal SPCurrentNavigationSettings( SPWeb web )
			{
				m_web = web;
			}

			private string Get( string sKey )
			{
				string sValue;
				if ( !m_values.TryGetValue( sKey, out sValue ) )
				{
					string sError;
					// Only keys not yet cached reach the server, so a value set before its first
					// read is never replaced by the stored one.
					sValue = m_web.ExtensionsService.GetWebProperty( m_web.Address, m_web.ID, sKey, out sError );
					CheckServiceError( sError );
					m_values[sKey] = sValue;
				}
				return sValue;
			}

			private bool GetFlag( string sKey, bool bDefault )
			{
				bool bValue;
				// Missing (null) or unparseable text gives the default; setters store
				// bool.ToString, "True" or "False", which TryParse reads back.
				return Boolean.TryParse( Get( sKey ), out bValue ) ? bValue : bDefault;
			}

			private int GetNumber( string sKey )
			{
				int iValue;
				// Missing or unparseable text gives -1, matching the NULL constants of the
				// ordering and sorting classes.
				return Int32.TryParse( Get( sKey ), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue ) ? iValue : -1;
			}

			public CurrentNavigationTypes NavigationInheritance
			{
				get
				{
					// A missing inherit flag counts as inheriting; the siblings flag only matters
					// once inheritance is off.
					if ( GetFlag( InheritKey, true ) ) return CurrentNavigationTypes.InheritParent;
					return GetFlag( SiblingsKey, false ) ? CurrentNavigationTypes.ShowSiblings : CurrentNavigationTypes.StructuralOnly;
				}
				set
				{
					// Both keys are written so the getter sees a consistent pair: ShowSiblings
					// stores inherit "False" and siblings "True", while StructuralOnly stores
					// "False" for both.
					m_values[InheritKey] = ( value == CurrentNavigationTypes.InheritParent ).ToString();
					m_values[SiblingsKey] = ( value == CurrentNavigationTypes.ShowSiblings ).ToString();
				}
			}

			public int OrderingMethod
			{
				get { return GetNumber( OrderingKey ); }
				set { m_values[OrderingKey] = value.ToString( CultureInfo.InvariantCulture ); }
			}

			public int AutomaticSortingMethod
			{
				get { return GetNumber( SortingKey ); }
				set { m_values[SortingKey] = value.ToString( CultureInfo.InvariantCulture ); }
			}

			public bool SortAscending
			{
				get { return GetFlag( AscendingKey, true ); }
				set { m_values[AscendingKey] = value.ToString(); }
			}

			/// <summary>Include types: 1 sub-sites, 2 pages.</summary>
			private int IncludeTypes
			{
				// A missing or negative value counts as 3, with both bits on.
				get { int iTypes = GetNumber( IncludeTypesKey ); return iTypes < 0 ? 3 : iTypes; }
			}

			public bool ShowSubSites
			{
				get { return ( IncludeTypes & 1 ) != 0; }
				// Reads the current mask (from the server if not cached) and replaces only bit 1:
				// stored "2" with value true gives (2 & ~1) | 1 = 3.
				set { m_values[IncludeTypesKey] = ( ( IncludeTypes & ~1 ) | ( value ? 1 : 0 ) ).ToString( CultureInfo.InvariantCulture ); }
			}

			public bool ShowPages
			{
				get { return ( IncludeTypes & 2 ) != 0; }
				// Same for bit 2: from 3 with value false, (3 & ~2) | 0 = 1, so sub-sites stay
				// shown.
				set { m_values[IncludeTypesKey] = ( ( IncludeTypes & ~2 ) | ( value ? 2 : 0 ) ).ToString( CultureInfo.InvariantCulture ); }
			}

			/// <summary>Writes the settings (those read or set) to the web's property bag.</summary>
			public void CommitChanges()
			{
				// Values that were only read are written back unchanged too; the cache is kept
				// afterwards, so a later call writes them all again.
				foreach ( KeyValuePair<string, string> value in m_values )
				{
					// A null comes from a read that found no value on the server and was not set
					// since.
					if ( value.Value == null ) continue;
					string sError;
					m_web.ExtensionsService.SetWebProperty( m_web.Address, m_web.ID, value.Key, value.Value, out sError );
					CheckServiceError( sError );
				}
			}
		}
	}

	/// <summary>
	/// The top navigation bar of a web, read with the FrontPage RPC "get web structure" and written back
	/// whole with "set web structure" (its nodes as &lt;Node Name Url Type&gt; with &lt;Meta Key Value/&gt;).
	/// </summary>
	public partial class SPNavigation
	{
		private SPWeb m_web;
		private SPWebStructureNode m_topNavigationBar;

		internal SPNavigation( SPWeb web )
		{
			m_web = web;
		}

		public SPWebStructureNode TopNavigationBarNode
		{
			get
			{
				if ( m_topNavigationBar == null )
				{
					// Read only once per object, so later changes on the server are not seen here.
					XmlDocument answer = RPC.FrontPageRPC.Call( m_web.SiteContext, "get web structure", null );
					// The answer is an HTML document; its p element starting with "structure="
					// carries the XML after that prefix.
					XmlNode packet = answer.SelectSingleNode( "/html/p[starts-with(., 'structure=')]" );
					XmlDocument structure = new XmlDocument();
					structure.LoadXml( packet.InnerText.Substring( "structure=".Length ) );
					// A made-up root with no URL that holds the top-level nodes; Commit writes
					// back only its children, not the root itself.
					m_topNavigationBar = new SPWebStructureNode( "Top Navigation Bar", "", "bar", new SPWebStructureNode[0], new Hashtable() );
					foreach ( XmlNode node in structure.DocumentElement.SelectNodes( "Node" ) ) m_topNavigationBar.ChildNodes.Add( SPWebStructureNode.FromXml( node ) );
				}
				return m_topNavigationBar;
			}
		}

		/// <summary>Writes the navigation bar to the server.</summary>
		public void Commit()
		{
			XmlDocument structure = new XmlDocument();
			structure.AppendChild( structure.CreateElement( "Structure" ) );
			// Going through the getter means that committing before any read first fetches the
			// server's bar and sends it back unchanged.
			foreach ( SPWebStructureNode node in TopNavigationBarNode.ChildNodes ) node.ToXml( structure.DocumentElement );
			// The XML is URL-encoded as the value of the structure parameter, mirroring the prefix
			// stripped when reading.
			RPC.FrontPageRPC.Call( m_web.SiteContext, "set web structure", "structure=" + HttpUtility.UrlEncode( structure.OuterXml ) );
		}
	}

	/// <summary>A node of a web's navigation: a page or link ("page", "link") with its meta-info and children.</summary>
	public partial class SPWebStructureNode
	{
		public SPWebStructureNode( string sName, string sUrl, string sType, SPWebStructureNode[] children, Hashtable metaInfo )
		{
			Name = sName;
			Url = sUrl;
			Type = sType;
			ChildNodes = new SPWebStructureNodeCollection();
			// Add stores a copy, and Copy builds a new node through this constructor, so children
			// are copied all the way down and the nodes passed in never become part of the tree.
			foreach ( SPWebStructureNode child in children ) ChildNodes.Add( child );
			MetaInfo = new SPMetaInfo( metaInfo );
		}

		public string Name { get; private set; }

		public string Url { get; private set; }

		public string Type { get; private set; }

		public SPWebStructureNodeCollection ChildNodes { get; private set; }

		public SPMetaInfo MetaInfo { get; private set; }

		internal SPWebStructureNode Copy()
		{
			// ChildNodes.ToArray hands the current children to the constructor, which copies each
			// again, giving a deep copy; the meta-info table is cloned as well.
			return new SPWebStructureNode( Name, Url, Type, ChildNodes.ToArray(), MetaInfo.ToHashTable() );
		}

		internal static SPWebStructureNode FromXml( XmlNode node )
		{
			Hashtable meta = new Hashtable();
			// A key repeated across Meta elements keeps its last value.
			foreach ( XmlNode entry in node.SelectNodes( "Meta" ) ) meta[entry.Attributes["Key"].Value] = entry.Attributes["Value"].Value;
			List<SPWebStructureNode> children = new List<SPWebStructureNode>();
			foreach ( XmlNode child in node.SelectNodes( "Node" ) ) children.Add( FromXml( child ) );
			// Children are built first, and the constructor then copies them once more.
			return new SPWebStructureNode( node.Attributes["Name"].Value, node.Attributes["Url"].Value, node.Attributes["Type"].Value, children.ToArray(), meta );
		}

		internal void ToXml( XmlElement parent )
		{
			XmlElement node = parent.OwnerDocument.CreateElement( "Node" );
			node.SetAttribute( "Name", Name );
			node.SetAttribute( "Url", Url );
			node.SetAttribute( "Type", Type );
			// Meta elements are written before the child nodes; their order follows the
			// Hashtable's enumeration.
			foreach ( DictionaryEntry entry in MetaInfo.ToHashTable() )
			{
				XmlElement meta = parent.OwnerDocument.CreateElement( "Meta" );
				meta.SetAttribute( "Key", (string)entry.Key );
				meta.SetAttribute( "Value", (string)entry.Value );
				node.AppendChild( meta );
			}
			foreach ( SPWebStructureNode child in ChildNodes ) child.ToXml( node );
			parent.AppendChild( node );
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The child nodes of a navigation node, in order.</summary>
	public partial class SPWebStructureNodeCollection : IEnumerable
	{
		private List<SPWebStructureNode> m_nodes = new List<SPWebStructureNode>();

		public int Count
		{
			get { return m_nodes.Count; }
		}

		/// <summary>Adds a copy of the node (with its children) at the end and returns the copy.</summary>
		public SPWebStructureNode Add( SPWebStructureNode node )
		{
			// Later changes to the node passed in do not reach the tree, so edit the returned copy
			// instead.
			SPWebStructureNode copy = node.Copy();
			m_nodes.Add( copy );
			return copy;
		}

		public SPWebStructureNode[] ToArray()
		{
			return m_nodes.ToArray();
		}

		public IEnumerator GetEnumerator()
		{
			return m_nodes.GetEnumerator();
		}
	}

	/// <summary>FrontPage meta-info of a navigation node: typed values such as "SW|text" by key; null when absent.</summary>
	public partial class SPMetaInfo
	{
		private Hashtable m_values;

		internal SPMetaInfo( Hashtable values )
		{
			// Cloned, so later edits of the caller's table don't show here; a null table gives an
			// empty one.
			m_values = values == null ? new Hashtable() : (Hashtable)values.Clone();
		}

		public string this[string sKey]
		{
			get { return (string)m_values[sKey]; }
			set { m_values[sKey] = value; }
		}

		public Hashtable ToHashTable()
		{
			// Editing the returned clone does not change this meta-info; values are changed
			// through the indexer.
			return (Hashtable)m_values.Clone();
		}
	}
}
