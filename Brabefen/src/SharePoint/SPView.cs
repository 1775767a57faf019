using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A view of a list, from its &lt;View&gt; element of GetViewCollection; its schema comes from GetView.
	/// </summary>
	public partial class SPView
	{
		private SPList m_list;
		private XmlNode m_xml;

		internal SPView( SPList list, XmlNode xml )
		{
			m_list = list;
			m_xml = xml;
		}

		private string Attribute( string sName )
		{
			XmlAttribute attribute = m_xml.Attributes[sName];
			return attribute == null ? null : attribute.Value;
		}

		/// <summary>The view's id, "{GUID}".</summary>
		public string ID
		{
			get { return Attribute( "Name" ); }
		}

		/// <summary>The view's display name.</summary>
		public string Name
		{
			get { return Attribute( "DisplayName" ) ?? ""; }
		}

		/// <summary>Server-relative URL of the view's page.</summary>
		public string Url
		{
			get { return Attribute( "Url" ); }
		}

		public string Address
		{
			get { return m_list.SiteContext.HostName + Url; }
		}

		public bool IsDefault
		{
			get { return String.Equals( Attribute( "DefaultView" ), "TRUE", StringComparison.OrdinalIgnoreCase ); }
		}

		/// <summary>A view that belongs to a web part rather than to the list's pages: it has no name.</summary>
		public bool IsWebPartView
		{
			get { return Name == ""; }
		}

		public SPList ParentList
		{
			get { return m_list; }
		}

		/// <summary>The view's schema: &lt;View&gt; with Query, ViewFields and RowLimit.</summary>
		public XmlNode GetXml()
		{
			return new ViewsService( m_list.SiteContext ).GetView( m_list.GUID, ID );
		}
	}

	/// <summary>The views of a list, by name.</summary>
	public partial class SPViewCollection : IEnumerable
	{
		private List<SPView> m_views = new List<SPView>();

		internal SPViewCollection( SPList list, XmlNode views )
		{
			foreach ( XmlNode view in views.ChildNodes )
			{
				if ( view is XmlElement ) m_views.Add( new SPView( list, view ) );
			}
		}

		public int Length
		{
			get { return m_views.Count; }
		}

		/// <summary>The view with that name (else that id), or null.</summary>
		public SPView this[string sName]
		{
			get
			{
				return m_views.Find( view => String.Equals( view.Name, sName, StringComparison.OrdinalIgnoreCase ) )
					?? m_views.Find( view => String.Equals( view.ID, sName, StringComparison.OrdinalIgnoreCase ) );
			}
		}

		internal SPView Default
		{
			get { return m_views.Find( view => view.IsDefault ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_views.GetEnumerator();
		}
	}

	/// <summary>A content type of a list or web.</summary>
	public partial class SPContentType
	{
		internal SPContentType( XmlNode xml )
		{
			Name = xml.Attributes["Name"].Value;
			ID = xml.Attributes["ID"].Value;
		}

		public string Name { get; private set; }

		public string ID { get; private set; }
	}

	/// <summary>The content types of a list or web, by name.</summary>
	public partial class SPContentTypeCollection : IEnumerable
	{
		private List<SPContentType> m_types = new List<SPContentType>();

		internal SPContentTypeCollection( XmlNode types )
		{
			foreach ( XmlNode type in types.ChildNodes )
			{
				if ( type is XmlElement ) m_types.Add( new SPContentType( type ) );
			}
		}

		public SPContentType this[string sName]
		{
			get { return m_types.Find( type => String.Equals( type.Name, sName, StringComparison.OrdinalIgnoreCase ) ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_types.GetEnumerator();
		}
	}
}
