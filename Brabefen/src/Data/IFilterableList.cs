/*
 * Lists filtered by FilterExpression values: add or update filters, clear them, and search rows
 * from a start row.
 */
namespace Brabefen.Data
{
	public interface IFilterableList
	{		
		//Properties and Methods
		bool IsFiltered { get; }
		void AddFilter( FilterExpression filter );
		void UpdateFilters( FilterExpression filter );
        void ClearFilters( bool removeBaseFilters );
        void ClearFilterSort();
        int Find( FilterExpression filter, int startRow, bool searchAllProperties );
	}
}
