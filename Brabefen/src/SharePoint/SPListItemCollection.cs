using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Brabefen.Data;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// The items of a list or folder that one query selected: the data source of the items grid, whose
	/// columns are the list's fields. The grid's filters narrow the items read; the query is the base filter.
	/// </summary>
	public partial class SPListItemCollection : IList, ITypedList, IFilterableList
	{
		private const string RecursiveMark = "<Rec>";

		private SPList m_list;
		private List<SPListItem> m_fetched = new List<SPListItem>();
		private List<SPListItem> m_items = new List<SPListItem>();
		private List<FilterExpression> m_filters = new List<FilterExpression>();
		private string m_sQuery = "";
		private string m_sViewFields = "";

		internal SPListItemCollection( SPList list )
		{
			m_list = list;
		}

		/// <summary>Runs the last query again.</summary>
		public void FetchData()
		{
			FetchData( m_sQuery, m_sViewFields );
		}

		/// <summary>
		/// Reads the items a CAML Where/OrderBy selects (see SPList.FetchItems); folders are not items.
		/// </summary>
		public void FetchData( string sQuery, string sViewFields )
		{
			m_sQuery = sQuery ?? "";
			m_sViewFields = sViewFields ?? "";
			bool bRecursive = m_sViewFields.StartsWith( RecursiveMark );
			string sFields = bRecursive ? m_sViewFields.Substring( RecursiveMark.Length ) : m_sViewFields;
			List<SPListItem> items = new List<SPListItem>();
			foreach ( XmlNode row in m_list.QueryRows( m_sQuery, sFields, bRecursive ? "Recursive" : null, SPList.AllRows ) )
			{
				XmlAttribute type = row.Attributes["ows_FSObjType"];
				if ( type == null || SPListItem.Lookup( type.Value ) != "1" ) items.Add( new SPListItem( m_list, row ) );
			}
			m_fetched = items;
			ApplyFilters();
		}

		private void ApplyFilters()
		{
			m_items = m_fetched.FindAll( item => m_filters.TrueForAll( filter => filter.Evaluate( item ) ) );
			SortAndReset();
		}

		public bool IsFiltered
		{
			get { return m_filters.Count > 0; }
		}

		public void AddFilter( FilterExpression filter )
		{
			m_filters.Add( filter );
			ApplyFilters();
		}

		/// <summary>Puts the filter in place of those on the same field.</summary>
		public void UpdateFilters( FilterExpression filter )
		{
			m_filters.RemoveAll( other => other.Property.Name == filter.Property.Name );
			AddFilter( filter );
		}

		/// <summary>Drops the filters; with removeBaseFilters also the query, reading every item again.</summary>
		public void ClearFilters( bool removeBaseFilters )
		{
			m_filters.Clear();
			if ( removeBaseFilters ) FetchData( "", m_sViewFields );
			else ApplyFilters();
		}

		public void ClearFilterSort()
		{
			m_sortProperty = null;
			ClearFilters( false );
		}

		/// <summary>Index of the first item from startRow on that the filter matches (on any field when searchAllProperties), -1 if none.</summary>
		public int Find( FilterExpression filter, int startRow, bool searchAllProperties )
		{
			for ( int i = Math.Max( startRow, 0 ); i < m_items.Count; i++ )
			{
				if ( searchAllProperties )
				{
					foreach ( PropertyDescriptor property in Properties )
					{
						if ( filter.Evaluate( m_items[i], property ) ) return i;
					}
				}
				else if ( filter.Evaluate( m_items[i] ) ) return i;
			}
			return -1;
		}

		public SPListItem this[int index]
		{
			get { return m_items[index]; }
		}

		object IList.this[int index]
		{
			get { return m_items[index]; }
			set { throw new NotSupportedException(); }
		}

		public int Count
		{
			get { return m_items.Count; }
		}

		/// <summary>The fields of the list, as the items' columns.</summary>
		public PropertyDescriptorCollection Properties
		{
			get { return m_list.Fields; }
		}

		/// <summary>Index of the first item whose value of the field equals the key (case ignored), -1 if none.</summary>
		public int Find( PropertyDescriptor property, object key )
		{
			return Find( property, Convert.ToString( key ), false );
		}

		public int Find( PropertyDescriptor property, string key, bool bCaseSensitive )
		{
			for ( int i = 0; i < m_items.Count; i++ )
			{
				if ( String.Equals( Convert.ToString( property.GetValue( m_items[i] ) ), key,
					bCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase ) ) return i;
			}
			return -1;
		}

		public PropertyDescriptorCollection GetItemProperties( PropertyDescriptor[] listAccessors )
		{
			return Properties;
		}

		public string GetListName( PropertyDescriptor[] listAccessors )
		{
			return m_list.Name;
		}

		public bool Contains( object value )
		{
			return m_items.Contains( value as SPListItem );
		}

		public int IndexOf( object value )
		{
			return m_items.IndexOf( value as SPListItem );
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		/// <summary>A new item (see AddNew); the value given is not used.</summary>
		int IList.Add( object value )
		{
			AddNew();
			return m_items.Count - 1;
		}

		void IList.Insert( int index, object value )
		{
			throw new NotSupportedException();
		}

		void IList.Remove( object value )
		{
			int index = IndexOf( value );
			if ( index >= 0 ) RemoveAt( index );
		}

		void IList.RemoveAt( int index )
		{
			RemoveAt( index );
		}

		void IList.Clear()
		{
			throw new NotSupportedException();
		}

		public void CopyTo( Array array, int index )
		{
			( (ICollection)m_items ).CopyTo( array, index );
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}
	}
}
