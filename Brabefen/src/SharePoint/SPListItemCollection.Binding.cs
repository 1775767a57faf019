using System;
using System.Collections;
using System.ComponentModel;
using Brabefen.Data;

namespace Brabefen.SharePoint
{
	/// <summary>
	/// The items as the items grid binds them: sorted on a field (the filters keep the order), every
	/// change of the rows told by a Reset, and the selected items deleted on the server at once.
	/// </summary>
	public partial class SPListItemCollection : IBindingList, IDataboundList
	{
		private PropertyDescriptor m_sortProperty;
		private ListSortDirection m_sortDirection;

		public event ListChangedEventHandler ListChanged;

		public bool AllowEdit { get { return true; } }
		public bool AllowNew { get { return true; } }
		public bool AllowRemove { get { return true; } }
		public bool SupportsChangeNotification { get { return true; } }
		public bool SupportsSearching { get { return true; } }
		public bool SupportsSorting { get { return true; } }
		public bool IsSorted { get { return m_sortProperty != null; } }
		public PropertyDescriptor SortProperty { get { return m_sortProperty; } }
		public ListSortDirection SortDirection { get { return m_sortDirection; } }

		public void ApplySort( PropertyDescriptor property, ListSortDirection direction )
		{
			m_sortProperty = property;
			m_sortDirection = direction;
			ApplyFilters();
		}

		public void RemoveSort()
		{
			m_sortProperty = null;
			ApplyFilters();
		}

		void IBindingList.AddIndex( PropertyDescriptor property )
		{
		}

		void IBindingList.RemoveIndex( PropertyDescriptor property )
		{
		}

		public void BatchDelete( object[] arrObjects )
		{
			DeleteListItems( Array.ConvertAll( arrObjects, item => (SPListItem)item ) );
			SortAndReset();
		}

		public void BatchUpdate( object[] arrObjects, PropertyDescriptor property, object oValue )
		{
			foreach ( object item in arrObjects ) property.SetValue( item, oValue );
			CommitChanges();
		}

		/// <summary>Orders the shown items by the sort field (empty values first), then tells the grid.</summary>
		private void SortAndReset()
		{
			int iSign = m_sortDirection == ListSortDirection.Descending ? -1 : 1;
			if ( m_sortProperty != null ) m_items.Sort( ( a, b ) => iSign * Comparer.Default.Compare( m_sortProperty.GetValue( a ), m_sortProperty.GetValue( b ) ) );
			if ( ListChanged != null ) ListChanged( this, new ListChangedEventArgs( ListChangedType.Reset, -1 ) );
		}
	}
}
