using System;
using Brabefen.Explorer;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A node of the tree read from a SharePoint server: a web, a list or a folder. Children are read
	/// from the server on first use and again after FetchChildren().
	/// </summary>
	public abstract partial class SPNode : ILogRecord
	{
		private SiteContext m_context;
		private SPNode m_parent;

		protected SPNode( SiteContext context, SPNode parent )
		{
			m_context = context;
			m_parent = parent;
		}

		public SiteContext SiteContext
		{
			get { return m_context; }
		}

		public SPNode ParentNode
		{
			get { return m_parent; }
		}

		/// <summary>Absolute URL of the node (web, list root folder or folder).</summary>
		public abstract string Address { get; }

		public abstract string Name { get; }

		public abstract SPNodeType Type { get; }

		/// <summary>The nearest web above this node.</summary>
		public SPWeb ParentWeb
		{
			get
			{
				for ( SPNode node = m_parent; node != null; node = node.m_parent )
				{
					if ( node is SPWeb ) return (SPWeb)node;
				}
				return null;
			}
		}

		/// <summary>The site collection root (SPSite) this node belongs to: itself when it is one.</summary>
		public SPSite ParentSite
		{
			get
			{
				for ( SPNode node = this; node != null; node = node.m_parent )
				{
					if ( node is SPSite ) return (SPSite)node;
				}
				return null;
			}
		}

		/// <summary>The top site of the connection.</summary>
		public SPSite RootSite
		{
			get
			{
				SPSite root = null;
				for ( SPNode node = this; node != null; node = node.m_parent )
				{
					if ( node is SPSite ) root = (SPSite)node;
				}
				return root;
			}
		}

		public SPLocation Location
		{
			get { return new SPLocation( this ); }
		}

		public bool IsChildOf( SPNode node )
		{
			for ( SPNode parent = m_parent; parent != null; parent = parent.m_parent )
			{
				if ( parent == node ) return true;
			}
			return false;
		}

		/// <summary>Reads the node's children from the server again.</summary>
		public void FetchChildren()
		{
			FetchChildren( true );
		}

		/// <param name="bDeep">also what the children themselves hold (a server's sites or a list's items);
		/// false reloads only the children</param>
		public virtual void FetchChildren( bool bDeep )
		{
			ReleaseChildren();
		}

		/// <summary>Drops what was read, so that the next use reads it again.</summary>
		public abstract void ReleaseChildren();

		public override string ToString()
		{
			return Name;
		}

		/// <summary>The last segment of a URL.</summary>
		internal static string LastSegment( string sUrl )
		{
			string trimmed = sUrl.TrimEnd( '/' );
			return trimmed.Substring( trimmed.LastIndexOf( '/' ) + 1 );
		}

		internal static bool SameUrl( string a, string b )
		{
			return a != null && b != null && String.Equals( a.TrimEnd( '/' ), b.TrimEnd( '/' ), StringComparison.OrdinalIgnoreCase );
		}
	}
}
