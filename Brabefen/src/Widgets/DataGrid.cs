using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
	/// <summary>
	/// The grid of DataGridControl: a Windows Forms DataGrid that reports the keys, clicks, column
	/// resizes and row changes that the control acts on, and the cell editor in use.
	/// </summary>
	public class DataGrid : System.Windows.Forms.DataGrid
	{
		public delegate void RightClickHandler( Point p );
		public delegate void ColumnResizedHander( int iColumn, int iNewWidth );
		public delegate void ColumnHeaderRightClickHandler( int iColumn, Point p );

		public event EventHandler DeleteKeyPressed;
		public event EventHandler ActiveControlChanged;
		public event EventHandler CtrlFPressed;
		public event EventHandler CurrentRowChanged;
		public event EventHandler SelectedRowsChanged;
		public event RightClickHandler RightClick;
		public event ColumnResizedHander ColumnResized;
		public event ColumnHeaderRightClickHandler ColumnHeaderRightClicked;

		private DataGridTextBoxColumn m_activeControl;
		private int m_iUpdatingRow = -1;
		private int m_iCurrentRow = -1;
		private int m_iResizingColumn = -1;
		private ArrayList m_selectedColumns = new ArrayList();

		/// <summary>
		/// The column whose cell editor is in use, or null.
		/// </summary>
		public DataGridTextBoxColumn ActiveControl
		{
			get { return m_activeControl; }
			set
			{
				if ( m_activeControl == value ) return;
				m_activeControl = value;
				if ( ActiveControlChanged != null ) ActiveControlChanged( this, EventArgs.Empty );
			}
		}

		public bool IsEditable
		{
			get { return !ReadOnly; }
			set { ReadOnly = !value; }
		}

		/// <summary>
		/// The row being repainted after a change of the list, -1 when none.
		/// </summary>
		public int UpdatingRow
		{
			get { return m_iUpdatingRow; }
			set { m_iUpdatingRow = value; }
		}

		/// <summary>
		/// The indices of the columns selected by a click on their header.
		/// </summary>
		public ArrayList SelectedColumns
		{
			get { return m_selectedColumns; }
		}

		/// <summary>
		/// Makes the last row of the owner's list current and selects it alone.
		/// </summary>
		public void ScrollToEnd( DataGridControl owner )
		{
			IList list = owner.DataSource;
			if ( list == null || list.Count == 0 ) return;
			owner.CurrentRow = list.Count - 1;
			owner.SelectedIndices = new int[] { list.Count - 1 };
		}

		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			if ( keyData == ( Keys.Control | Keys.F ) )
			{
				if ( CtrlFPressed != null ) CtrlFPressed( this, EventArgs.Empty );
				return true;
			}
			if ( keyData == Keys.Delete && m_activeControl == null )
			{
				if ( DeleteKeyPressed != null ) DeleteKeyPressed( this, EventArgs.Empty );
				return true;
			}
			return base.ProcessCmdKey( ref msg, keyData );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			HitTestInfo hit = HitTest( e.X, e.Y );
			m_iResizingColumn = hit.Type == HitTestType.ColumnResize ? hit.Column : -1;
			if ( e.Button == MouseButtons.Left && hit.Type != HitTestType.ColumnResize )
			{
				m_selectedColumns.Clear();
				if ( hit.Type == HitTestType.ColumnHeader ) m_selectedColumns.Add( hit.Column );
			}
			base.OnMouseDown( e );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );
			if ( m_iResizingColumn >= 0 && TableStyles.Count > 0 && m_iResizingColumn < TableStyles[0].GridColumnStyles.Count )
			{
				int iColumn = m_iResizingColumn;
				m_iResizingColumn = -1;
				if ( ColumnResized != null ) ColumnResized( iColumn, TableStyles[0].GridColumnStyles[iColumn].Width );
				return;
			}
			if ( e.Button == MouseButtons.Right )
			{
				HitTestInfo hit = HitTest( e.X, e.Y );
				if ( hit.Type == HitTestType.ColumnHeader )
				{
					if ( ColumnHeaderRightClicked != null ) ColumnHeaderRightClicked( hit.Column, new Point( e.X, e.Y ) );
				}
				else if ( RightClick != null )
				{
					RightClick( new Point( e.X, e.Y ) );
				}
				return;
			}
			FireSelectedRowsChanged();
		}

		protected override void OnKeyUp( KeyEventArgs e )
		{
			base.OnKeyUp( e );
			FireSelectedRowsChanged();
		}

		protected override void OnCurrentCellChanged( EventArgs e )
		{
			base.OnCurrentCellChanged( e );
			if ( CurrentRowIndex == m_iCurrentRow ) return;
			m_iCurrentRow = CurrentRowIndex;
			if ( CurrentRowChanged != null ) CurrentRowChanged( this, EventArgs.Empty );
		}

		private void FireSelectedRowsChanged()
		{
			if ( SelectedRowsChanged != null ) SelectedRowsChanged( this, EventArgs.Empty );
		}
	}

	/// <summary>
	/// A text column of Brabefen.Widgets.DataGrid that tells its grid when its editor is in use and
	/// whether the text was changed.
	/// </summary>
	public class DataGridTextBoxColumn : System.Windows.Forms.DataGridTextBoxColumn
	{
		private int m_iColumn;
		private DataGrid m_grid;
		private CurrencyManager m_source;
		private int m_iRow;
		private bool m_bHasChanged;

		public DataGridTextBoxColumn( int iColumn, DataGrid grid )
		{
			m_iColumn = iColumn;
			m_grid = grid;
			TextBox.TextChanged += new EventHandler( On_TextBox_TextChanged );
		}

		/// <summary>
		/// True when the text in the editor differs from the value it was given.
		/// </summary>
		public bool HasChanged
		{
			get { return m_bHasChanged; }
		}

		/// <summary>
		/// Writes the editor's text back to the row being edited.
		/// </summary>
		public bool Commit()
		{
			if ( m_source == null ) return false;
			return Commit( m_source, m_iRow );
		}

		protected override void Edit( CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible )
		{
			m_source = source;
			m_iRow = rowNum;
			base.Edit( source, rowNum, bounds, readOnly, instantText, cellIsVisible );
			m_bHasChanged = false;
			m_grid.ActiveControl = this;
		}

		protected override bool Commit( CurrencyManager dataSource, int rowNum )
		{
			bool bCommitted = base.Commit( dataSource, rowNum );
			if ( bCommitted ) m_bHasChanged = false;
			return bCommitted;
		}

		protected override void ConcedeFocus()
		{
			base.ConcedeFocus();
			if ( m_grid.ActiveControl == this ) m_grid.ActiveControl = null;
		}

		private void On_TextBox_TextChanged( object sender, EventArgs e )
		{
			m_bHasChanged = true;
		}
	}

	/// <summary>
	/// A property as an item of a combo box: shown by its display name, equal to the property it
	/// wraps.
	/// </summary>
	public class DisplayPropertyDescriptor : Brabefen.Data.PropertyDescriptorWrapper
	{
		public DisplayPropertyDescriptor( PropertyDescriptor pd ) : base( pd, null )
		{
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
