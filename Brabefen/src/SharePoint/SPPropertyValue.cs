using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// One value of an item: the text the server sent for a field, given in the forms of SPValueType.
	/// </summary>
	public partial class SPPropertyValue
	{
		private string m_sName;
		private SPField m_field;
		private string m_sRaw;

		internal SPPropertyValue( string sName, SPField field, string sRaw )
		{
			m_sName = sName;
			m_field = field;
			m_sRaw = sRaw;
		}

		/// <summary>The field's internal name.</summary>
		public string Name
		{
			get { return m_sName; }
		}

		/// <summary>The field's type, "Text" when the list has no such field.</summary>
		public string SPType
		{
			get { return m_field == null ? "Text" : m_field.SPType; }
		}

		/// <summary>The native value (see GetValue).</summary>
		public object Value
		{
			get { return GetValue( SPValueType.Native ); }
		}

		/// <summary>
		/// The value in the form asked for (see SPValueType); null when the item has none. Native gives
		/// DateTime, double, int or bool for those field types and the text of a lookup, user or file
		/// value ("3;#Name" gives "Name"); String and Text give the text of every value of a lookup
		/// ("1;#A;#2;#B" gives "A; B"); Url the address of a URL value.
		/// </summary>
		public object GetValue( SPValueType type )
		{
			if ( m_sRaw == null ) return null;
			switch ( type )
			{
				case SPValueType.Native:
					return Native();
				case SPValueType.String:
				case SPValueType.Text:
					if ( IsLookupValued ) return String.Join( "; ", Texts() );
					return Convert.ToString( Native(), CultureInfo.InvariantCulture );
				case SPValueType.Url:
					int comma = m_sRaw.IndexOf( ", ", StringComparison.Ordinal );
					return comma < 0 ? m_sRaw : m_sRaw.Substring( 0, comma );
				default:
					return m_sRaw;
			}
		}

		private object Native()
		{
			switch ( SPType )
			{
				case "DateTime":
					return DateTime.ParseExact( m_sRaw, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
				case "Number":
				case "Currency":
					return Double.Parse( m_sRaw, CultureInfo.InvariantCulture );
				case "Counter":
				case "Integer":
					return Int32.Parse( m_sRaw, CultureInfo.InvariantCulture );
				case "Boolean":
					return m_sRaw == "1" || String.Equals( m_sRaw, "TRUE", StringComparison.OrdinalIgnoreCase );
				case "Lookup":
					if ( m_field.ShowField.StartsWith( "Time" ) ) return DateTime.ParseExact( SPListItem.Lookup( m_sRaw ), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
					return SPListItem.Lookup( m_sRaw );
				case "LookupMulti":
				case "UserMulti":
					return String.Join( "; ", Texts() );
				default:
					return IsLookupValued ? SPListItem.Lookup( m_sRaw ) : m_sRaw;
			}
		}

		/// <summary>Whether the value is "id;#text": by the field's type, or by its form when the list has no such field
		/// (the server's own values such as FileDirRef).</summary>
		private bool IsLookupValued
		{
			get { return m_field != null ? m_field.IsLookupValued : Regex.IsMatch( m_sRaw, @"^\d+;#" ); }
		}

		/// <summary>The texts of an "id;#text;#id;#text" value.</summary>
		private string[] Texts()
		{
			string[] parts = Regex.Split( m_sRaw, ";#" );
			List<string> texts = new List<string>();
			for ( int i = 1; i < parts.Length; i += 2 ) texts.Add( parts[i] );
			return parts.Length == 1 ? parts : texts.ToArray();
		}

		public override string ToString()
		{
			return Convert.ToString( Value, CultureInfo.InvariantCulture );
		}
	}

	/// <summary>The values of an item, by internal field name.</summary>
	public partial class SPPropertyValueCollection : IEnumerable
	{
		private List<SPPropertyValue> m_values;

		internal SPPropertyValueCollection( List<SPPropertyValue> values )
		{
			m_values = values;
		}

		/// <summary>The value of the field with that internal name, or null when there is no such field.</summary>
		public SPPropertyValue this[string sName]
		{
			get { return m_values.Find( value => value.Name == sName ); }
		}

		public IEnumerator GetEnumerator()
		{
			return m_values.GetEnumerator();
		}
	}
}
