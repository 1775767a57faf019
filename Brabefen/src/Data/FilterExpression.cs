using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Brabefen.Data
{
	/// <summary>
	/// A condition on one property of the items of a list: the property's text compared with a
	/// value by an operand.
	/// </summary>
	public class FilterExpression
	{
		private PropertyDescriptor m_property;
		private string m_value = "";
		private FilterOperand m_operand = FilterOperand.Contains;
		private string m_nullText = "";
		private bool m_bCaseSensitive;
		private string m_format = "";

		public FilterExpression()
		{
		}

		public FilterExpression( PropertyDescriptor prop, string value )
		{
			m_property = prop;
			m_value = value;
		}

		public FilterExpression( PropertyDescriptor prop, string value, FilterOperand operand, string nullText, bool isCaseSensitive )
		{
			m_property = prop;
			m_value = value;
			m_operand = operand;
			m_nullText = nullText;
			m_bCaseSensitive = isCaseSensitive;
		}

		public PropertyDescriptor Property
		{
			get { return m_property; }
			set { m_property = value; }
		}

		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public FilterOperand Operand
		{
			get { return m_operand; }
			set { m_operand = value; }
		}

		public bool IsCaseSensitive
		{
			get { return m_bCaseSensitive; }
			set { m_bCaseSensitive = value; }
		}

		/// <summary>
		/// The format that turns a formattable value into the text that is compared.
		/// </summary>
		public string Format
		{
			get { return m_format; }
			set { m_format = value; }
		}

		/// <summary>
		/// Whether the expression's property of the item matches.
		/// </summary>
		public virtual bool Evaluate( object item )
		{
			return Evaluate( item, m_property );
		}

		/// <summary>
		/// Whether the given property of the item matches the expression's value and operand.
		/// </summary>
		public bool Evaluate( object item, PropertyDescriptor property )
		{
			return Matches( GetText( property.GetValue( item ) ) );
		}

		/// <summary>
		/// The text of a value as it is shown: null reads as the null text.
		/// </summary>
		protected string GetText( object value )
		{
			if ( value == null || value is DBNull ) return m_nullText == null ? "" : m_nullText;
			IFormattable formattable = value as IFormattable;
			if ( formattable != null && !string.IsNullOrEmpty( m_format ) ) return formattable.ToString( m_format, null );
			return value.ToString();
		}

		protected bool Matches( string text )
		{
			string value = m_value == null ? "" : m_value;
			if ( m_operand == FilterOperand.RegularExpression )
			{
				return Regex.IsMatch( text, value, m_bCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase );
			}
			StringComparison comparison = m_bCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			switch ( m_operand )
			{
				case FilterOperand.Equals:
					return string.Equals( text, value, comparison );
				case FilterOperand.NotEquals:
					return !string.Equals( text, value, comparison );
				case FilterOperand.StartsWith:
					return text.StartsWith( value, comparison );
				case FilterOperand.EndsWith:
					return text.EndsWith( value, comparison );
				case FilterOperand.NotContains:
					return text.IndexOf( value, comparison ) < 0;
				case FilterOperand.ContainedBy:
					return value.IndexOf( text, comparison ) >= 0;
				default:
					return text.IndexOf( value, comparison ) >= 0;
			}
		}
	}

	public class FilterExpressionList : CollectionBase
	{
		public int Add( FilterExpression expression )
		{
			return List.Add( expression );
		}

		public int IndexOf( FilterExpression expression )
		{
			return List.IndexOf( expression );
		}

		public FilterExpression this[int index]
		{
			get { return ( FilterExpression ) List[index]; }
		}
	}
}
