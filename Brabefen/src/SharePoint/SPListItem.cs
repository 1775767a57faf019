using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// An item of a list, from its z:row of GetListItems: one value per field, by internal name.
	/// </summary>
	public partial class SPListItem
	{
		/// <summary>The forms an item's XML can take.</summary>
		public enum XmlFormat
		{
			SPListItemSourceFormat,
			RPC,
			Versions
		}

		private SPList m_list;
		private Dictionary<string, string> m_values = new Dictionary<string, string>();

		internal SPListItem( SPList list, XmlNode row )
		{
			m_list = list;
			foreach ( XmlAttribute attribute in row.Attributes )
			{
				if ( attribute.Name.StartsWith( "ows_" ) ) m_values[attribute.Name.Substring( 4 )] = attribute.Value;
			}
		}

		/// <summary>The list (or folder) the item was read from.</summary>
		public SPList ParentList
		{
			get { return m_list; }
		}

		public string ID
		{
			get { return Raw( "ID" ); }
		}

		public int IntegerID
		{
			get { return Int32.Parse( ID, CultureInfo.InvariantCulture ); }
		}

		/// <summary>The value of a field by internal name, typed as SPValueType.Native gives it; null when the item has none.</summary>
		public object this[string sName]
		{
			get
			{
				SPPropertyDescriptor field = m_list.Fields.ByName( sName );
				return new SPPropertyValue( sName, field == null ? null : field.SPField, Raw( sName ) ).Value;
			}
		}

		/// <summary>The item's values, one per field of the list (and per other value the server sent).</summary>
		public SPPropertyValueCollection Properties
		{
			get
			{
				List<SPPropertyValue> values = new List<SPPropertyValue>();
				foreach ( SPPropertyDescriptor field in m_list.Fields )
				{
					values.Add( new SPPropertyValue( this, field.Name, field.SPField, Raw( field.Name ) ) );
				}
				foreach ( KeyValuePair<string, string> pair in m_values )
				{
					if ( m_list.Fields.ByName( pair.Key ) == null ) values.Add( new SPPropertyValue( this, pair.Key, null, pair.Value ) );
				}
				return new SPPropertyValueCollection( values );
			}
		}

		/// <summary>The value as the server sent it, or null.</summary>
		internal string Raw( string sName )
		{
			string sValue;
			return m_values.TryGetValue( sName, out sValue ) ? sValue : null;
		}

		/// <summary>The text of a "id;#text" value (a value without an id as it is).</summary>
		internal static string Lookup( string sValue )
		{
			int index = sValue.IndexOf( ";#", StringComparison.Ordinal );
			return index < 0 ? sValue : sValue.Substring( index + 2 );
		}

		public override string ToString()
		{
			return Raw( "Title" ) ?? ( Raw( "FileLeafRef" ) == null ? ID : Lookup( Raw( "FileLeafRef" ) ) );
		}
	}
}
