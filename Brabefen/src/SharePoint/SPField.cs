using System;
using System.Globalization;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// A field definition: the &lt;Field …/&gt; element of a list schema, read and changed through its
	/// attributes.
	/// </summary>
	public partial class SPField
	{
		private XmlElement m_xml;

		/// <summary>A new text field with that internal name.</summary>
		public SPField( string sName )
		{
			m_xml = new XmlDocument().CreateElement( "Field" );
			m_xml.SetAttribute( "Type", "Text" );
			Name = sName;
			DisplayName = sName;
		}

		internal SPField( XmlNode definition )
		{
			XmlDocument doc = new XmlDocument();
			m_xml = (XmlElement)doc.ImportNode( definition, true );
		}

		private string Get( string sName )
		{
			return m_xml.HasAttribute( sName ) ? m_xml.GetAttribute( sName ) : null;
		}

		private bool GetFlag( string sName )
		{
			return String.Equals( Get( sName ), "TRUE", StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>The internal name.</summary>
		public string Name
		{
			get { return Get( "Name" ); }
			set
			{
				m_xml.SetAttribute( "Name", value );
				m_xml.SetAttribute( "StaticName", value );
			}
		}

		public string DisplayName
		{
			get { return Get( "DisplayName" ) ?? Name; }
			set { m_xml.SetAttribute( "DisplayName", value ); }
		}

		public string Description
		{
			get { return Get( "Description" ) ?? ""; }
			set { m_xml.SetAttribute( "Description", value ); }
		}

		/// <summary>The field type ("Text", "Number", "DateTime", "Lookup", "User", "URL" …).</summary>
		public string SPType
		{
			get { return Get( "Type" ) ?? "Text"; }
			set { m_xml.SetAttribute( "Type", value ); }
		}

		public bool ReadOnly
		{
			get { return GetFlag( "ReadOnly" ); }
			set { m_xml.SetAttribute( "ReadOnly", value ? "TRUE" : "FALSE" ); }
		}

		public bool Hidden
		{
			get { return GetFlag( "Hidden" ); }
		}

		public string Group
		{
			get { return Get( "Group" ); }
		}

		public bool IsUserField
		{
			get { return SPType == "User" || SPType == "UserMulti"; }
		}

		/// <summary>The id of the list a lookup field looks into.</summary>
		public string List
		{
			get { return Get( "List" ); }
		}

		/// <summary>The field of that list a lookup shows.</summary>
		public string ShowField
		{
			get { return Get( "ShowField" ) ?? "Title"; }
		}

		/// <summary>The group a person field is limited to, 0 for none.</summary>
		public int UserSelectionScope
		{
			get { return Get( "UserSelectionScope" ) == null ? 0 : Int32.Parse( Get( "UserSelectionScope" ), CultureInfo.InvariantCulture ); }
		}

		/// <summary>Whether values come as "id;#text" (lookups, users, files).</summary>
		internal bool IsLookupValued
		{
			get
			{
				switch ( SPType )
				{
					case "Lookup": case "LookupMulti": case "User": case "UserMulti": case "File": return true;
					default: return false;
				}
			}
		}

		public SPField Clone()
		{
			return new SPField( m_xml );
		}

		public void ToXml( XmlWriter writer )
		{
			m_xml.WriteTo( writer );
		}
	}
}
