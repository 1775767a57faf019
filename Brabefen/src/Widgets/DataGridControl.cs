/*
 * Puts a grid on top of any IList and keeps the grid's current row and selected rows in step with
 * the list. When the list also implements the project's selectable-list interface, the grid pushes
 * its selection into the list and the list pushes its own selection back. Two flags stop each side
 * from echoing a change back to the side that started it. The DataSource setter attaches handlers
 * to the list and detaches them again when the list is replaced. Context menus, Ctrl+F and the
 * Delete key lead to sorting, filtering, find and delete, which run only when the list supports
 * the interface each one needs.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    /// <summary>
    /// DataGrid  control that combines IList interface with a data grid list view
    /// 
    /// The control internally handles IList operations like Remove
    /// and syncronises between the grid and the underlying IList.
    /// </summary>
    public class DataGridControl: System.Windows.Forms.UserControl
    {
        //Binding info
        private ListChangedEventHandler m_handlerListChangedEvent;
        /// <summary>
        /// The handler delegates are kept in fields so the same instances can be detached from the
        /// old list when DataSource is replaced.
        /// </summary>
        private EventHandler m_handlerSelectedIndicesChanged;
        private EventHandler m_handlerCurrentIndexChanged;
        /// <summary>
        /// True while a selection or current-row change that started in the grid is being written
        /// into the list, so the list's change handlers do not write it back into the grid.
        /// </summary>
        private bool m_bGridIsSelecting;
        /// <summary>
        /// True while a change that started in the list is being applied to the grid, so the grid's
        /// change handlers do not write it back into the list.
        /// </summary>
        private bool m_bListIsSelecting;

        /// <summary>
        /// Receives the current row index and the item at that row, not the row under the mouse.
        /// </summary>
        public delegate void DoubleClickHandler(int iRowNumber, object itemClicked);
        private DoubleClickHandler m_doubleClickHandler;

        /// <summary>
        /// Raised with a null sender and null arguments whenever the grid's editing column changes.
        /// </summary>
        private EventHandler m_activeTextBoxChanged;

        //Ui Components
        protected DataGrid w_dataGrid;
        /// <summary>
        /// Created the first time Find runs, and created again if the user closed and disposed it.
        /// </summary>
        private DataGridFindDialog w_findDialog;
        protected ContextMenuStrip w_contextMenuTexbox;
        
        //Texbox Context Menu components
        protected ToolStripMenuItem w_menuItemFilterBySelection;
        protected ToolStripMenuItem w_menuItemRemoveFilterSort;
        protected ToolStripMenuItem w_menuItemFilterExcludingSelection;

        //Column Header Context Menu components
        protected ColumnHeaderContextMenu w_contextMenuColumnHeader;
        protected ToolStripMenuItem w_menuItemSortAsc;
        protected ToolStripMenuItem w_menuItemSortDesc;
        /// <summary>
        /// Shares its click handler with the text box menu's remove item, so both menus clear
        /// filter and sort the same way.
        /// </summary>
        protected ToolStripMenuItem w_menuItemRemoveFilter;

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        //clean up any resources being used
        protected override void Dispose( bool disposing )
        {
            // Only the managed container is disposed here; the grid and menus added to it or to
            // Controls are released through it or through the base class.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Owns the text box context menu, which is created with this container in
        /// InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components; 

        /// <summary>
        /// Constructor for the DataGridControl
        /// </summary>
        public DataGridControl()
        {         
            // All menus, the grid and every grid event subscription are built here, so the
            // handlers are live as soon as the constructor returns.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public IList DataSource
        {
            // Casts whatever the grid holds back to IList; the setter only ever stores IList
            // values.
            get{
                return (IList) w_dataGrid.DataSource;
            }
            set {
                // Handlers are detached from the old list first; otherwise the old list would keep
                // raising events into this control after it has been replaced.
                if ( w_dataGrid.DataSource != null )
                {
                    if ( DataSource is Brabefen.Data.ISelectableList )
                    {
                        ((Brabefen.Data.ISelectableList)DataSource).CurrentIndexChanged -= m_handlerCurrentIndexChanged;
                        m_handlerCurrentIndexChanged = null;
                        ((Brabefen.Data.ISelectableList)DataSource).SelectedIndicesChanged -= m_handlerSelectedIndicesChanged;
                        m_handlerSelectedIndicesChanged = null;
                    }
                    if ( DataSource is IBindingList )
                    {
                        ((IBindingList)DataSource).ListChanged -=  m_handlerListChangedEvent;
                        m_handlerListChangedEvent = null;
                    }
                }

                // The table style is rebuilt after the assignment because UpdateTableStyle reads
                // the new DataSource.
                w_dataGrid.DataSource = value;                
                UpdateTableStyle();
                
                if ( w_dataGrid.DataSource != null )
                {
                    if ( DataSource is Brabefen.Data.ISelectableList )
                    {
                        m_handlerCurrentIndexChanged = new EventHandler( On_selectableList_CurrentIndexChanged );
                        ((Brabefen.Data.ISelectableList)DataSource).CurrentIndexChanged += m_handlerCurrentIndexChanged;
                        m_handlerSelectedIndicesChanged = new EventHandler( On_selectableList_SelectedIndicesChanged );
                        ((Brabefen.Data.ISelectableList)DataSource).SelectedIndicesChanged += m_handlerSelectedIndicesChanged;
                    }

                    if ( DataSource is IBindingList )
                    {
                        m_handlerListChangedEvent = new ListChangedEventHandler( On_DataGridControl_ListChanged );
                        ((IBindingList)DataSource).ListChanged +=   m_handlerListChangedEvent;
                    }

                    // A non-empty list starts with row 0 current; through the CurrentRow setter
                    // this also clears any earlier row selection.
                    if ( DataSource.Count > 0)
                        CurrentRow = 0;
                }
            }
        }

        /// <summary>
        /// Gets or fsets the current row.
        /// </summary>
        /// <value>The current row.</value>
        public int CurrentRow
        {
            get{ 
                return w_dataGrid.CurrentRowIndex;
            }
            // Indexes outside the list are ignored without error: with 5 items, a value of -1 or 5
            // leaves the grid unchanged. The selection is cleared first, so afterwards only the
            // new current row is selected.
            set {
                IList datasource = DataSource;
                if ( datasource == null )
                    return;
                if ( value < 0 || value>= datasource.Count )
                    return;
                SelectedIndices = null;
                w_dataGrid.CurrentRowIndex = value;
                w_dataGrid.Select( value );
            }
        }

        /// <summary>
        /// Gets the active text box.
        /// </summary>
        /// <value>The active text box.</value>
        public System.Windows.Forms.DataGridTextBoxColumn ActiveTextBox
        {
            // Returns the column whose cell is being edited, or null when no cell is in edit mode.
            get{
                return w_dataGrid.ActiveControl;
            }
        }

        /// <summary>
        /// Gets the current item.
        /// </summary>
        /// <value>The current item.</value>
        public object CurrentItem
        {
            // Returns null instead of throwing when there is no list or the current row index is
            // out of range, for example -1 on an empty grid.
            get {
                if ( DataSource == null)
                    return null;
                if ( CurrentRow < 0 || CurrentRow >= DataSource.Count )
                    return null;   
                return DataSource[CurrentRow];
            }
        }

        /// <summary>
        /// Gets or sets the selected indices.
        /// </summary>
        /// <value>The selected indices.</value>
        public int[] SelectedIndices
        {
            // Asks the grid about every row from 0 to Count-1, so the result is always in
            // ascending order: with rows 3 and 1 selected in a 5-row list it returns {1, 3}. Any
            // exception during the scan yields an empty array.
            get{
                try
                {
                    IList datasource = DataSource;
                    if ( datasource == null )
                        return new int[0];

                    ArrayList array = new ArrayList();
                    for ( int i = 0; i < datasource.Count; i++ )
                    {
                        if ( w_dataGrid.IsSelected( i ) )
                            array.Add( i );
                    }
    		        				
                    int [] retArr = new int[array.Count];
                    array.CopyTo ( retArr );
                    return retArr;
                }
                catch
                {
                    return new int[0];
                }
            }
            // Unselects every row first, so the given array replaces the selection rather than
            // adding to it. Null just clears. Entries out of range are skipped: {2, 7} on a 5-row
            // list selects only row 2.
            set {
                
                IList datasource = DataSource;
                if ( datasource == null )
                    return;
                
                for ( int i = 0; i < datasource.Count; i++ )
                {
                    if ( w_dataGrid.IsSelected( i ) )
                        w_dataGrid.UnSelect( i );    
                }

                if ( value == null )
                    return;

                for ( int i = 0; i< value.Length; i++ )
                {
                    if ( value[i] < datasource.Count && value[i] >=0 )
                        w_dataGrid.Select( value[i] );
                }
            }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public object[] SelectedItems
        {
            // Maps the ascending indices from SelectedIndices to their items, so the items come
            // back in list order.
            get {
                IList datasource = DataSource;
                if ( datasource == null )
                    return new object[0];

                int[] iSelected = SelectedIndices;
                object[] arr = new object[ iSelected.Length ];
                for ( int i = 0; i < iSelected.Length; i++)
                    arr[i] = datasource[ iSelected[i]];

                return arr;
            }
        }

        /// <summary>
        /// Updates the table style.
        /// </summary>
        protected virtual void UpdateTableStyle()
        {
            // Styles are always cleared, so a list that is not an ITypedList is shown with the
            // grid's default columns and no custom menu on its text boxes.
            w_dataGrid.TableStyles.Clear();

            if ( DataSource == null || !(DataSource is ITypedList) )
                return;

            DataGridTableStyle gts = new DataGridTableStyle();
            ITypedList typedlist = (ITypedList)DataSource;
            PropertyDescriptorCollection propertyCollection = typedlist.GetItemProperties( null );
            // The style's MappingName is the list's own name, which is what the grid uses to match
            // this style to the bound list.
            gts.MappingName = typedlist.GetListName( null );
            gts.RowHeadersVisible = true;
            gts.RowHeaderWidth = 20;
            gts.SelectionBackColor = Color.Silver;
            gts.SelectionForeColor = Color.Black;

            // Counts only browsable properties, so a column's index can differ from its property's
            // position: if the second of three properties is hidden, the third becomes column 1.
            int index = 0;
            foreach ( PropertyDescriptor prop in propertyCollection )
            {
                if ( prop.IsBrowsable )
                {
                    DataGridTextBoxColumn tb = new DataGridTextBoxColumn( index, w_dataGrid );
                    tb.MappingName = prop.Name;
                    tb.HeaderText = prop.DisplayName;
                    tb.Width = 100;
                    // The editing text box takes the selection colour, so a cell looks the same
                    // while it is being edited.
                    tb.TextBox.BackColor = gts.SelectionBackColor;
                    tb.NullText = "";
                    tb.ReadOnly = prop.IsReadOnly;
                    // Each column's editing text box gets the filter context menu, which is how
                    // the filter commands become reachable while a cell is being edited.
                    tb.TextBox.ContextMenuStrip = w_contextMenuTexbox;
                    // The descriptor stored on the column is what Sort, Find and FilterBySelection
                    // later read to build their operations.
                    tb.PropertyDescriptor = prop;
                    gts.GridColumnStyles.Add( tb );
                    index++;
                }
            }
            w_dataGrid.TableStyles.Add( gts );
        }



        
        /// <summary>
        /// Called when the delete key is pressed
        /// </summary>
        private void On_dataGrid_DeleteKeyPressed(object sender, EventArgs e)
        {
            // The Delete key goes through the same checks and confirmation as a programmatic
            // delete.
            DeleteSelectedRows();
        }

        private void On_dataGrid_ActiveControlChanged(object sender, EventArgs e)
        {
            // Subscribers are told first; then the list learns which property is being edited.
            if( m_activeTextBoxChanged != null )
                m_activeTextBoxChanged( null, null);
            // The list's SelectedProperty follows the edited column and is set to null when
            // editing ends.
            if ( DataSource is Brabefen.Data.ISelectableList )
            {
                if ( w_dataGrid.ActiveControl != null )
                    ((Brabefen.Data.ISelectableList)DataSource).SelectedProperty = w_dataGrid.ActiveControl.PropertyDescriptor;
                else
                    ((Brabefen.Data.ISelectableList)DataSource).SelectedProperty = null;
            }
        }

        private void On_dataGrid_DoubleClick(object sender, EventArgs e)
        {
            // Hit-tests at the current cursor position, converted to grid coordinates.
            // Double-clicks on headers or empty space give Row < 0 and are ignored.
            DataGrid.HitTestInfo hit = w_dataGrid.HitTest(w_dataGrid.PointToClient(Cursor.Position));
            if( hit.Row < 0 )
                return;
            if ( m_doubleClickHandler != null)
                m_doubleClickHandler( CurrentRow, CurrentItem );
        }

        private void On_dataGrid_CtrlFPressed(object sender, EventArgs e)
        {
            // Ctrl+F opens the same dialog as a call to Find.
            Find();
        }

        /// <summary>
        /// Handles the SelectedRowsChanged event of the w_dataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void On_dataGrid_SelectedRowsChanged(object sender, EventArgs e)
        {
            // The flag is raised before the list is updated, so the list's SelectedIndicesChanged
            // handler does not copy the selection back into the grid. Exceptions are swallowed, so
            // the flag is always reset.
            m_bGridIsSelecting = true;
            try
            {
                if ( !m_bListIsSelecting && DataSource is Brabefen.Data.ISelectableList)
                {
                    ((Brabefen.Data.ISelectableList)DataSource).SelectedIndices = this.SelectedIndices;
                }
            }
            catch( Exception )
            {
            }

            m_bGridIsSelecting = false;
        }


        /// <summary>
        /// On_dataGrids the current row changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void On_dataGrid_CurrentRowChanged(object sender, EventArgs e)
        {
            // Mirrors the grid's current row into the list's CurrentIndex, unless the change came
            // from the list itself.
            m_bGridIsSelecting = true;
            if ( !m_bListIsSelecting && DataSource is Brabefen.Data.ISelectableList)
                ((Brabefen.Data.ISelectableList)DataSource).CurrentIndex = CurrentRow;
		
            m_bGridIsSelecting = false;
        }

        /// <summary>
        /// On_dataGrids the column header right clicked.
        /// </summary>
        /// <param name="iColumn">The column.</param>
        /// <param name="p">The p.</param>
        protected virtual void On_dataGrid_ColumnHeaderRightClicked( int iColumn, System.Drawing.Point p)
        {
            // The column is stored in the menu before it opens, so the sort items read it later
            // through Column.
            w_contextMenuColumnHeader.Show( this, p, iColumn );
        }

        /// <summary>
        /// On_dataGrids the right click.
        /// </summary>
        /// <param name="p">The p.</param>
        protected virtual void On_dataGrid_RightClick(System.Drawing.Point p)
        {
            
        }

        /// <summary>
        /// Empty hook for subclasses that need to react to column width changes.
        /// </summary>
        protected virtual void On_dataGrid_ColumnResized( int iColumn, int iNewWidth)
        {

        }

        /// <summary>
        /// Handles the List Changed event of the DataGridControl 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.ListChangedEventArgs"/> instance containing the event data.</param>
        private void On_DataGridControl_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Exceptions from either step are swallowed, so a failure while refreshing never
            // reaches the list that raised the event.
            try{
                //update the grid when it is grow or shrink
                if( e.ListChangedType == ListChangedType.Reset || e.ListChangedType == ListChangedType.ItemAdded )
                    On_selectableList_SelectedIndicesChanged( null, null );
            
                // UpdatingRow is set to the changed row only for the duration of Update, and then
                // set back to -1, the value it starts with in InitializeComponent.
                if( e.ListChangedType == ListChangedType.ItemChanged || e.ListChangedType == ListChangedType.ItemAdded)
                {
                    w_dataGrid.UpdatingRow = e.NewIndex;
                    w_dataGrid.Update();
                    w_dataGrid.UpdatingRow = -1;
                }
            }
            catch( Exception )
            { }
        }

        /// <summary>
        /// Called with null arguments from the ListChanged handler as well. While it runs, any
        /// SelectedRowsChanged the grid raises sees m_bListIsSelecting and does not write back to
        /// the list.
        /// </summary>
        private void On_selectableList_SelectedIndicesChanged(object sender, EventArgs e)
        {
            m_bListIsSelecting = true;
            if ( !m_bGridIsSelecting && DataSource is Brabefen.Data.ISelectableList )
            {
                this.SelectedIndices = ((Brabefen.Data.ISelectableList)DataSource).SelectedIndices;
            }
            m_bListIsSelecting = false;
        }
        /// <summary>
        /// Moving the grid to the list's current index also clears the grid's row selection,
        /// through the CurrentRow setter.
        /// </summary>
        private void On_selectableList_CurrentIndexChanged(object sender, EventArgs e)
        {
            m_bListIsSelecting = true;
            if ( !m_bGridIsSelecting && DataSource is Brabefen.Data.ISelectableList)
                CurrentRow = ((Brabefen.Data.ISelectableList)DataSource).CurrentIndex;
             
            m_bListIsSelecting = false;
        }

        /// <summary>
        /// False keeps only rows that contain the selected text; the exclude menu item passes true.
        /// </summary>
        private void On_menuItemFilterBySelection_Click(object sender, EventArgs e)
        {
            FilterBySelection( false );
        }

        private void On_menuItemFilterExcludingSelection_Click(object sender, EventArgs e)
        {
            FilterBySelection( true );
        }

        private void On_menuItemRemoveFilterSort_Click(object sender, EventArgs e)
        {
            RemoveFilterSort();
        }
    
        private void On_menuItemSortAsc_Click(object sender, EventArgs e)
        {
            // Sorts by the column that was remembered when the header menu opened.
            Sort( w_contextMenuColumnHeader.Column, ListSortDirection.Ascending );
        }

        private void On_menuItemSortDesc_Click(object sender, EventArgs e)
        {
             Sort( w_contextMenuColumnHeader.Column, ListSortDirection.Descending );
        }

        /// <summary>
        /// Empty hook that subclasses can use to change or cancel the text box menu before it
        /// opens.
        /// </summary>
        protected virtual void On_ContextMenuTexBox_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        // <summary>
        // Scrolls to the bottom of the control and selects the last item.
        // </summary>
        public void ScrollToEnd()
        {
            // Delegates entirely to the grid's own scroll-to-end method.
            w_dataGrid.ScrollToEnd(this);
        }

        /// <summary>
        /// Gets the selected column.
        /// </summary>
        /// <returns></returns>
        private System.Windows.Forms.DataGridTextBoxColumn GetSelectedColumn()
        {
            // While a cell is being edited, returns the current cell's column from the first table
            // style; otherwise it falls back to SelectedColumn, which may be null.
            if ( w_dataGrid.ActiveControl != null )
                return (System.Windows.Forms.DataGridTextBoxColumn)w_dataGrid.TableStyles[0].GridColumnStyles[ w_dataGrid.CurrentCell.ColumnNumber ];
            else
                return SelectedColumn;
        }

        /// <summary>
        /// Gets the selected column.
        /// </summary>
        /// <value>The selected column.</value>
        public System.Windows.Forms.DataGridTextBoxColumn SelectedColumn
        {
            get{
                // Only the first selected column counts; it is looked up in the first table style.
                if ( w_dataGrid.SelectedColumns.Count > 0 )
                    return (System.Windows.Forms.DataGridTextBoxColumn) w_dataGrid.TableStyles[0].GridColumnStyles[ (int)w_dataGrid.SelectedColumns[0] ];
                else
                    return null;
            }
        }

        /// <summary>
        /// Triggers find dialog thats lets data grid to search.
        /// </summary>
        public void Find()
        {
            try{
                // Only filterable lists can be searched. The ITypedList cast further down throws
                // if the list is not typed, and that exception is caught and shown in a message
                // box.
                if ( !(DataSource is Brabefen.Data.IFilterableList) )
                    return;

                if ( w_dataGrid.ActiveControl != null )
                {
                    string str = w_dataGrid.ActiveControl.TextBox.SelectedText;
                }

                // Find and Find Next both go to FindClicked; the bool the dialog passes tells them
                // apart.
                if ( w_findDialog == null || w_findDialog.IsDisposed )
                {
                    w_findDialog = new DataGridFindDialog();
                    w_findDialog.FindPressed += new DataGridFindDialog.FindHandler(FindClicked);
                    w_findDialog.FindNextPressed += new DataGridFindDialog.FindHandler(FindClicked);
                }

                // An open dialog is left as it is, so its expressions are not rebuilt while the
                // user is using it.
                if ( w_findDialog.Visible )
                    return;

                ITypedList typelist = (ITypedList)DataSource;
                System.Windows.Forms.DataGridTextBoxColumn column = this.GetSelectedColumn();
                PropertyDescriptor selectedProperty = (column != null ? column.PropertyDescriptor : null);

                Brabefen.Data.FilterExpression selectedFilterExp = null;
                Brabefen.Data.FilterExpressionList filterExps = new Brabefen.Data.FilterExpressionList();
                PropertyDescriptorCollection properties = typelist.GetItemProperties( null );
                // One expression is built per property, hidden ones included. Each takes the
                // value, case sensitivity and operand of the dialog's previous expression, so the
                // last search carries over to whichever property is chosen next. Every expression
                // uses the format of the selected column.
                foreach( PropertyDescriptor prop in properties )
                {
                    Brabefen.Data.FilterExpression exp = new Brabefen.Data.FilterExpression( prop, "" );
                    exp.Format = ( column != null ? column.Format : "" );
                    if ( w_findDialog.SelectedFilterExpression != null )
                    {
                        exp.Value = w_findDialog.SelectedFilterExpression.Value;
                        exp.IsCaseSensitive = w_findDialog.SelectedFilterExpression.IsCaseSensitive;	
						exp.Operand = w_findDialog.SelectedFilterExpression.Operand;
                    }
                    filterExps.Add( exp );

                    // The expression for the selected column's property is preselected; with no
                    // selected column the dialog keeps its own choice.
                    if ( prop.Equals( selectedProperty ) )
                        selectedFilterExp = exp;
                }
                
                w_findDialog.FilterExpressions = filterExps;

                if ( selectedFilterExp != null )
                    w_findDialog.SelectedFilterExpression = selectedFilterExp;
		
                w_findDialog.Show();
            }
            catch( Exception e ) {
                MessageBox.Show( e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// A first search starts at row 0; Find Next starts one row past the current row, so with
        /// row 4 current it begins at row 5.
        /// </summary>
        private void FindClicked(object sender, bool bFindAgain )
        {
            try{
                int iStartRow = 0;
                if ( bFindAgain )
                    iStartRow = this.CurrentRow + 1;

                bool bSearchAllProperties = w_findDialog.SearchAllProperties;
                Brabefen.Data.FilterExpression filter = w_findDialog.SelectedFilterExpression;
                Brabefen.Data.IFilterableList filterList = (Brabefen.Data.IFilterableList)DataSource;

                Cursor.Current = Cursors.WaitCursor;
                int iFound = filterList.Find( filter, iStartRow, bSearchAllProperties );
                Cursor.Current = Cursors.Default;

                // -1 means no match; the message depends on whether this was a first search or a
                // Find Next.
                if ( iFound == -1)
                {
                    if ( bFindAgain )
                        MessageBox.Show( "Reached the bottom of the list.", "No items found", MessageBoxButtons.OK, MessageBoxIcon.Information );
                    else
                        MessageBox.Show( "No items found.", "No items found", MessageBoxButtons.OK, MessageBoxIcon.Information );

                    return;
                }
                // A match becomes the current row, which through the setter also makes it the only
                // selected row.
                this.CurrentRow = iFound;
            }
            catch( Exception e ) {
                // The wait cursor is reset here too, because the exception may come from inside
                // the search.
                Cursor.Current = Cursors.Default;
                MessageBox.Show( e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Sorts the content of the datasource based on the selected column.
        /// </summary>
        public void Sort( int iColumn, ListSortDirection direction )
        {
            try
            {
                if ( DataSource == null )
                    return;
                if ( !(DataSource is IBindingList) )
                    return;

                // The column is looked up in the first table style, so sorting needs a style built
                // by UpdateTableStyle; an index with no style throws and ends in the error box.
                DataGridColumnStyle column = w_dataGrid.TableStyles[0].GridColumnStyles[iColumn];
                IBindingList bindingList = (IBindingList) DataSource;
                
                //rebind to avoid bug where the focus goes away when the selcted cell is updated
                //(occurs if the NeedsValidation property is set to true)
                w_dataGrid.Refresh();

                // Sets this control's Cursor property, while the other long operations here use
                // Cursor.Current.
                Cursor = Cursors.WaitCursor;
                bindingList.ApplySort( column.PropertyDescriptor, direction );
                Cursor = Cursors.Default;
            }
            catch( Exception e )
            {
                Cursor = Cursors.Default;
                MessageBox.Show( "Error sorting the list: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Removes the filter and sort.
        /// </summary>
        public void RemoveFilterSort()
        {
            try{
                // Does nothing for lists that are not filterable.
                if ( DataSource is Brabefen.Data.IFilterableList )
                {
                    Brabefen.Data.IFilterableList filterlist = (Brabefen.Data.IFilterableList)DataSource;

                    //rebind to avoid bug where the focus goes away when the selcted cell is updated
                    //(occurs if the NeedsValidation property is set to true)
                    w_dataGrid.Refresh();

                    Cursor.Current = Cursors.WaitCursor;
                    filterlist.ClearFilterSort();
                    Cursor.Current = Cursors.Default;
                }
            }
            catch( Exception e ){
                Cursor.Current = Cursors.Default;
                MessageBox.Show( "Error removing filert / sort: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }
        /// <summary>
        /// Filters the by selection.
        /// </summary>
        /// <param name="bExcluding">if set to <c>true</c> [excluding].</param>
        public void FilterBySelection( bool bExcluding )
        {
            try{
                //validate
                if ( w_dataGrid.ActiveControl == null ) return;
                if ( DataSource == null ) return;
                if ( !(DataSource is Brabefen.Data.IFilterableList) ) return;

                TextBox textBox = w_dataGrid.ActiveControl.TextBox;
                string strText = textBox.SelectedText;
                // An editing text box at X or Y of 0 is treated as not placed over a cell, and the
                // call returns.
                if (textBox.Location.X ==0 || textBox.Location.Y == 0) return;

                Brabefen.Data.IFilterableList filterList = (Brabefen.Data.IFilterableList)DataSource;

                if ( strText == "")
                    return;

                // The column is found by hit-testing the text box's own position, and the filter
                // uses that column's null text and format.
                DataGrid.HitTestInfo hitTestInfo = w_dataGrid.HitTest( textBox.Location );
                DataGridColumnStyle column = w_dataGrid.TableStyles[0].GridColumnStyles[ hitTestInfo.Column ];
                System.Windows.Forms.DataGridTextBoxColumn gridTextBoxColumn = (System.Windows.Forms.DataGridTextBoxColumn) column;
                Brabefen.Data.FilterOperand operand = ( bExcluding ? Brabefen.Data.FilterOperand.NotContains : Brabefen.Data.FilterOperand.Contains );
                Brabefen.Data.FilterExpression filterExp = new Brabefen.Data.FilterExpression( column.PropertyDescriptor, strText, operand, column.NullText, false );
                filterExp.Format = gridTextBoxColumn.Format;

                // A pending edit is committed before filtering, so the list filters on the value
                // the user sees.
                if ( w_dataGrid.ActiveControl.HasChanged )
                    w_dataGrid.ActiveControl.Commit();
                                
                // The current item is remembered before filtering so the grid can return to it
                // once the list has been rebuilt.
                object item = this.CurrentItem;

                //rebind to avoid bug where the focus goes away when the selcted cell is updated
                //(occurs if the NeedsValidation property is set to true)
                w_dataGrid.Refresh();

                Cursor.Current = Cursors.WaitCursor;
                filterList.AddFilter( filterExp );
                Cursor.Current = Cursors.Default;

                // With Contains, the item that supplied the text still matches, so its new
                // position becomes current. With NotContains it has been filtered out, so nothing
                // is restored. An IndexOf result of -1 is ignored by the CurrentRow setter.
                if ( operand != Brabefen.Data.FilterOperand.NotContains )
                {
                    int iRow = this.DataSource.IndexOf( item );
                    CurrentRow = iRow;
                }
            }
            catch( Exception e )
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show( "Error filtering: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }


        /// <summary>
        /// Removes the selected rows from the datasource.
        /// </summary>
        public void DeleteSelectedRows()
        {
            try
            {
                DateTime before = DateTime.Now;
                // Returns without asking when the grid is read-only, when a binding list forbids
                // removal, or when nothing is selected; lists that are not IBindingList skip the
                // removal check.
                if ( !w_dataGrid.IsEditable )
                    return;
                if ( DataSource is IBindingList && !((IBindingList)DataSource).AllowRemove )
                    return;
                int [] iIndices = this.SelectedIndices;
                if ( iIndices.Length == 0 )
                    return;
                // Cancel is the default button, so pressing Enter does not delete.
                DialogResult res = MessageBox.Show( "Do you wish to permanently delete selected items?", "Confirm delete", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,  MessageBoxDefaultButton.Button2);
                if ( res != DialogResult.OK )
                    return;

                if ( iIndices.Length == 0 )
                    return;

                Cursor.Current = Cursors.WaitCursor;                
                // Notify the database to not process any updates
                // unless we explicitly tell it to.
                if ( DataSource is Brabefen.Data.IDataboundList )
                    ((Brabefen.Data.IDataboundList)DataSource).BeginEdit();

                try
                {

                // Databound lists get all selected items in one batch call. Other lists remove by
                // index from the highest down, because removing a lower row first would shift the
                // later ones: for {1, 3}, row 3 is removed before row 1. This relies on
                // SelectedIndices returning ascending order.
                if ( DataSource is Brabefen.Data.IDataboundList )
                {
                    ((Brabefen.Data.IDataboundList)DataSource).BatchDelete(SelectedItems);
                }
                else
                {
                    for ( int i = 0; i < iIndices.Length; i++ )
                        DataSource.RemoveAt( iIndices[iIndices.Length - i - 1]);
                }
                

                // The subclass hook runs after removal but before the list's selection is cleared.
                this.PostDeleteOperation();

                // Clears the selection
                // BeginEdit and EndEdit would otherwise cause
                // previous selection to remain selected
                if ( DataSource is Brabefen.Data.ISelectableList )
                    ((Brabefen.Data.ISelectableList)DataSource).SelectedIndices = new int[0];    
                
                }
                finally
                {
                if ( DataSource is Brabefen.Data.IDataboundList )
                    ((Brabefen.Data.IDataboundList)DataSource).EndEdit();
                }

                // After EndEdit, the list's selection is set to the current row when that row
                // still exists.
                if ( DataSource is Brabefen.Data.ISelectableList && CurrentRow < DataSource.Count && CurrentRow >= 0 )
                    ((Brabefen.Data.ISelectableList)DataSource).SelectedIndices = new int[]{ this.CurrentRow };

                Cursor.Current = Cursors.Default;
                TimeSpan tot = DateTime.Now - before;
            }
            catch( Exception e )
            {
                Cursor.Current = Cursors.Default;
                // An exception whose message is exactly this text is treated as a cancelled delete
                // and is not shown.
                if ( e.Message != "SSMM Item Delete: Operation Canceled" )
                    MessageBox.Show( "Error deleting items: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }


        /// <summary>
        /// Empty hook that subclasses override to act after rows are removed.
        /// </summary>
        protected virtual void PostDeleteOperation()
        {
        }
        
        /// <summary>
        /// Deletes the current index.
        /// </summary>
        public void DeleteCurrentIndex()
        {
            // Selects only the current row and then runs the normal delete, confirmation included.
            // With CurrentRow at -1 the setter skips it, the selection stays empty and nothing is
            // deleted.
            this.SelectedIndices = new int[] {CurrentRow};
            this.DeleteSelectedRows();
        }


        /// <summary>
        /// Contextual Menu for the column headers of the DataGrid
        /// </summary>
        public class ColumnHeaderContextMenu : ContextMenuStrip
        {
            /// <summary>
            /// Stays at -1 until the menu is first shown through the overload below.
            /// </summary>
            private int m_iColumn = -1;
            public int Column
            {
                get{ return m_iColumn; }
                set{ m_iColumn = value; }
            }

            /// <summary>
            /// Records the column before showing the menu, so the click handlers read the right
            /// column.
            /// </summary>
            public void Show( Control ctrl, System.Drawing.Point pt, int column )
            {
                m_iColumn = column;
                base.Show( ctrl, pt );
            }
        }

        /// <summary>
        /// Custom accessors keep the handlers in a private field that On_dataGrid_DoubleClick
        /// invokes; adding and removing lock on this instance.
        /// </summary>
        public event DataGridControl.DoubleClickHandler DoubleClickEvent
        {
            add
            {
				lock (this)
				{
					m_doubleClickHandler += value;
				}
            }
            remove
            {
                lock (this)
                {
                    m_doubleClickHandler -= value;
                }
            }
        }
        
        /// <summary>
        /// Combine and Remove in these accessors do the same job as the += and -= used for the
        /// double-click event.
        /// </summary>
        public event System.EventHandler ActiveTextBoxChanged
        {
            add
            {
                lock (this)
                {
                    m_activeTextBoxChanged = (System.EventHandler) System.Delegate.Combine(m_activeTextBoxChanged, value);
                }
            }
            remove
            {
                lock (this)
                {
                    m_activeTextBoxChanged = (System.EventHandler) System.Delegate.Remove(m_activeTextBoxChanged, value);
                }
            }
        }

        /// <summary>
        /// Builds both menus and the grid, and subscribes every grid and menu event handler used
        /// above. Both remove-filter items share one click handler, and the grid starts editable
        /// with UpdatingRow at -1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.w_contextMenuTexbox = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.w_menuItemFilterBySelection = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemFilterExcludingSelection = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemRemoveFilterSort = new System.Windows.Forms.ToolStripMenuItem();
            this.w_dataGrid = new Brabefen.Widgets.DataGrid();
            this.w_contextMenuColumnHeader = new Brabefen.Widgets.DataGridControl.ColumnHeaderContextMenu();
            this.w_menuItemSortAsc = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemSortDesc = new System.Windows.Forms.ToolStripMenuItem();
            this.w_menuItemRemoveFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.w_contextMenuTexbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.w_dataGrid)).BeginInit();
            this.w_contextMenuColumnHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_contextMenuTexbox
            // 
            this.w_contextMenuTexbox.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_menuItemFilterBySelection,
            this.w_menuItemFilterExcludingSelection,
            this.w_menuItemRemoveFilterSort});
            this.w_contextMenuTexbox.Name = "w_contextMenuTexbox";
            this.w_contextMenuTexbox.Size = new System.Drawing.Size(199, 92);
            this.w_contextMenuTexbox.Opening += new System.ComponentModel.CancelEventHandler(this.On_ContextMenuTexBox_Opening);
            // 
            // w_menuItemFilterBySelection
            // 
            this.w_menuItemFilterBySelection.Name = "w_menuItemFilterBySelection";
            this.w_menuItemFilterBySelection.Size = new System.Drawing.Size(198, 22);
            this.w_menuItemFilterBySelection.Text = "Filter by &Selection";
            this.w_menuItemFilterBySelection.Click += new System.EventHandler(this.On_menuItemFilterBySelection_Click);
            // 
            // w_menuItemFilterExcludingSelection
            // 
            this.w_menuItemFilterExcludingSelection.Name = "w_menuItemFilterExcludingSelection";
            this.w_menuItemFilterExcludingSelection.Size = new System.Drawing.Size(198, 22);
            this.w_menuItemFilterExcludingSelection.Text = "Filter E&xluding Selection";
            this.w_menuItemFilterExcludingSelection.Click += new System.EventHandler(this.On_menuItemFilterExcludingSelection_Click);
            // 
            // w_menuItemRemoveFilterSort
            // 
            this.w_menuItemRemoveFilterSort.Name = "w_menuItemRemoveFilterSort";
            this.w_menuItemRemoveFilterSort.Size = new System.Drawing.Size(198, 22);
            this.w_menuItemRemoveFilterSort.Text = "Remove &Filter / Sort";
            this.w_menuItemRemoveFilterSort.Click += new System.EventHandler(this.On_menuItemRemoveFilterSort_Click);
            // 
            // w_dataGrid
            // 
            this.w_dataGrid.ActiveControl = null;
            this.w_dataGrid.AllowNavigation = false;
            this.w_dataGrid.CaptionVisible = false;
            this.w_dataGrid.DataMember = "";
            this.w_dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.w_dataGrid.IsEditable = true;
            this.w_dataGrid.Location = new System.Drawing.Point(0, 0);
            this.w_dataGrid.Name = "w_dataGrid";
            this.w_dataGrid.RowHeaderWidth = 20;
            this.w_dataGrid.Size = new System.Drawing.Size(280, 168);
            this.w_dataGrid.TabIndex = 0;
            this.w_dataGrid.UpdatingRow = -1;
            this.w_dataGrid.DeleteKeyPressed += new System.EventHandler(this.On_dataGrid_DeleteKeyPressed);
            this.w_dataGrid.RightClick += new Brabefen.Widgets.DataGrid.RightClickHandler(this.On_dataGrid_RightClick);
            this.w_dataGrid.ActiveControlChanged += new System.EventHandler(this.On_dataGrid_ActiveControlChanged);
            this.w_dataGrid.CtrlFPressed += new System.EventHandler(this.On_dataGrid_CtrlFPressed);
            this.w_dataGrid.ColumnResized += new Brabefen.Widgets.DataGrid.ColumnResizedHander(this.On_dataGrid_ColumnResized);
            this.w_dataGrid.DoubleClick += new System.EventHandler(this.On_dataGrid_DoubleClick);
            this.w_dataGrid.CurrentRowChanged += new System.EventHandler(this.On_dataGrid_CurrentRowChanged);
            this.w_dataGrid.SelectedRowsChanged += new System.EventHandler(this.On_dataGrid_SelectedRowsChanged);
            this.w_dataGrid.ColumnHeaderRightClicked += new Brabefen.Widgets.DataGrid.ColumnHeaderRightClickHandler(this.On_dataGrid_ColumnHeaderRightClicked);
            // 
            // w_contextMenuColumnHeader
            // 
            this.w_contextMenuColumnHeader.Column = -1;
            this.w_contextMenuColumnHeader.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_menuItemSortAsc,
            this.w_menuItemSortDesc,
            this.w_menuItemRemoveFilter});
            this.w_contextMenuColumnHeader.Name = "w_contextMenuColumnHeader";
            this.w_contextMenuColumnHeader.Size = new System.Drawing.Size(182, 70);
            // 
            // w_menuItemSortAsc
            // 
            this.w_menuItemSortAsc.Name = "w_menuItemSortAsc";
            this.w_menuItemSortAsc.Size = new System.Drawing.Size(181, 22);
            this.w_menuItemSortAsc.Text = "Sort Ascending";
            this.w_menuItemSortAsc.Click += new System.EventHandler(this.On_menuItemSortAsc_Click);
            // 
            // w_menuItemSortDesc
            // 
            this.w_menuItemSortDesc.Name = "w_menuItemSortDesc";
            this.w_menuItemSortDesc.Size = new System.Drawing.Size(181, 22);
            this.w_menuItemSortDesc.Text = "Sort Descending";
            this.w_menuItemSortDesc.Click += new System.EventHandler(this.On_menuItemSortDesc_Click);
            // 
            // w_menuItemRemoveFilter
            // 
            this.w_menuItemRemoveFilter.Name = "w_menuItemRemoveFilter";
            this.w_menuItemRemoveFilter.Size = new System.Drawing.Size(181, 22);
            this.w_menuItemRemoveFilter.Text = "Remove Filter / Sort";
            this.w_menuItemRemoveFilter.Click += new System.EventHandler(this.On_menuItemRemoveFilterSort_Click);
            // 
            // DataGridControl
            // 
            this.Controls.Add(this.w_dataGrid);
            this.Name = "DataGridControl";
            this.Size = new System.Drawing.Size(280, 168);
            this.w_contextMenuTexbox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.w_dataGrid)).EndInit();
            this.w_contextMenuColumnHeader.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }
}
