/*
 * A Windows Forms user control that edits, saves and runs a list of batch copy operations kept in
 * an SPCopyListOperationCollection. Assigning CopyOperations subscribes the control to the
 * collection's DirtyChanged and ListChanged events, and those events drive the UI. A list change
 * rebuilds the ListView rows, and a dirty change refreshes the file name caption and the toolbar.
 * Toolbar clicks go to New, Open, Save, SaveAs, Delete, move, select-all and Run, which change the
 * collection and let its events repaint the view. While a batch is running, m_currAction is
 * non-null and most commands are disabled until BatchFinished clears it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brabefen.Widgets;

namespace Brabefen.ViewPoint.Widgets
{
  public class BatchCopyControl : System.Windows.Forms.UserControl
	{
    /// <summary>
    /// Toolbar icons; the button ImageIndex values set in InitializeComponent index into this list.
    /// </summary>
    private System.Windows.Forms.ImageList w_imageList;
    private System.Windows.Forms.TextBox w_txtFile;
    private System.Windows.Forms.Panel w_panelLocation;
    private System.Windows.Forms.Label w_lblBatchCopy;
    /// <summary>
    /// Row icons for the ListView; OperationListItem casts the operation's Status to an index into
    /// this list.
    /// </summary>
    private System.Windows.Forms.ImageList w_imageListStatus;
    private System.Windows.Forms.GroupBox w_groupBoxDivider;
    private System.Windows.Forms.ToolBar w_toolBarTop;
    private System.Windows.Forms.ToolBarButton w_tbNew;
    private System.Windows.Forms.ToolBarButton w_tbOpen;
    private System.Windows.Forms.ToolBarButton w_tbSave;
    private System.Windows.Forms.ToolBarButton w_tbSep1;
    private System.Windows.Forms.ToolBarButton w_tbDelete;
    private System.Windows.Forms.ToolBarButton w_tbUp;
    private System.Windows.Forms.ToolBarButton w_tbDn;
    private System.Windows.Forms.ToolBarButton w_tbSep2;
    private System.Windows.Forms.ToolBarButton w_tbRun;
    private System.Windows.Forms.ListView w_listView;
    private System.Windows.Forms.ColumnHeader w_col1;
    private System.Windows.Forms.ColumnHeader w_col2;
    private System.Windows.Forms.ColumnHeader w_col3;
    private System.Windows.Forms.ColumnHeader w_col4;
    private System.Windows.Forms.ColumnHeader w_col5;
    private System.Windows.Forms.ToolBarButton w_tbSelectAll;
    private System.Windows.Forms.ContextMenu w_contextMenuList;
    private System.Windows.Forms.ToolBarButton w_tbSaveAs;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// The handler delegates are kept in fields so the CopyOperations setter can detach the same
    /// instances from the old collection before attaching to a new one.
    /// </summary>
    private System.ComponentModel.ListChangedEventHandler m_handlerListChanged;
    private System.EventHandler m_handlerDirtyChanged;

    private Actions.SPCopyListOperationCollection m_copyOperations;
    /// <summary>
    /// Non-null only while a batch started by Run is in progress. UpdateToolbar reads it to disable
    /// commands, and it is reset to null in On_currAction_BatchFinished.
    /// </summary>
    private Actions.SPCopyList m_currAction;

    public BatchCopyControl()
    {
      //Required for Windows Form Designer support

      InitializeComponent();
    }

    /// <summary>
    /// Disposes the designer container, which owns the two ImageLists, before the base control
    /// disposes its children.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if ( components != null )
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchCopyControl));
            this.w_imageList = new System.Windows.Forms.ImageList(this.components);
            this.w_txtFile = new System.Windows.Forms.TextBox();
            this.w_panelLocation = new System.Windows.Forms.Panel();
            this.w_groupBoxDivider = new System.Windows.Forms.GroupBox();
            this.w_lblBatchCopy = new System.Windows.Forms.Label();
            this.w_imageListStatus = new System.Windows.Forms.ImageList(this.components);
            this.w_toolBarTop = new System.Windows.Forms.ToolBar();
            this.w_tbNew = new System.Windows.Forms.ToolBarButton();
            this.w_tbOpen = new System.Windows.Forms.ToolBarButton();
            this.w_tbSave = new System.Windows.Forms.ToolBarButton();
            this.w_tbSep1 = new System.Windows.Forms.ToolBarButton();
            this.w_tbDelete = new System.Windows.Forms.ToolBarButton();
            this.w_tbUp = new System.Windows.Forms.ToolBarButton();
            this.w_tbDn = new System.Windows.Forms.ToolBarButton();
            this.w_tbSep2 = new System.Windows.Forms.ToolBarButton();
            this.w_tbSelectAll = new System.Windows.Forms.ToolBarButton();
            this.w_tbRun = new System.Windows.Forms.ToolBarButton();
            this.w_listView = new System.Windows.Forms.ListView();
            this.w_col1 = new System.Windows.Forms.ColumnHeader();
            this.w_col2 = new System.Windows.Forms.ColumnHeader();
            this.w_col3 = new System.Windows.Forms.ColumnHeader();
            this.w_col4 = new System.Windows.Forms.ColumnHeader();
            this.w_col5 = new System.Windows.Forms.ColumnHeader();
            this.w_contextMenuList = new System.Windows.Forms.ContextMenu();
            this.w_tbSaveAs = new System.Windows.Forms.ToolBarButton();
            this.w_panelLocation.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_imageList
            // 
            this.w_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("w_imageList.ImageStream")));
            this.w_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.w_imageList.Images.SetKeyName(0, "");
            this.w_imageList.Images.SetKeyName(1, "");
            this.w_imageList.Images.SetKeyName(2, "");
            this.w_imageList.Images.SetKeyName(3, "");
            this.w_imageList.Images.SetKeyName(4, "");
            this.w_imageList.Images.SetKeyName(5, "");
            this.w_imageList.Images.SetKeyName(6, "");
            this.w_imageList.Images.SetKeyName(7, "");
            this.w_imageList.Images.SetKeyName(8, "");
            // 
            // w_txtFile
            // 
            this.w_txtFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_txtFile.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.w_txtFile.Location = new System.Drawing.Point(88, 8);
            this.w_txtFile.Name = "w_txtFile";
            this.w_txtFile.ReadOnly = true;
            this.w_txtFile.Size = new System.Drawing.Size(792, 13);
            this.w_txtFile.TabIndex = 11;
            // 
            // w_panelLocation
            // 
            this.w_panelLocation.Controls.Add(this.w_groupBoxDivider);
            this.w_panelLocation.Controls.Add(this.w_lblBatchCopy);
            this.w_panelLocation.Controls.Add(this.w_txtFile);
            this.w_panelLocation.Dock = System.Windows.Forms.DockStyle.Top;
            this.w_panelLocation.Location = new System.Drawing.Point(0, 0);
            this.w_panelLocation.Name = "w_panelLocation";
            this.w_panelLocation.Size = new System.Drawing.Size(904, 28);
            this.w_panelLocation.TabIndex = 13;
            // 
            // w_groupBoxDivider
            // 
            this.w_groupBoxDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_groupBoxDivider.Location = new System.Drawing.Point(-1, 0);
            this.w_groupBoxDivider.Name = "w_groupBoxDivider";
            this.w_groupBoxDivider.Size = new System.Drawing.Size(992, 2);
            this.w_groupBoxDivider.TabIndex = 13;
            this.w_groupBoxDivider.TabStop = false;
            // 
            // w_lblBatchCopy
            // 
            this.w_lblBatchCopy.Location = new System.Drawing.Point(7, 8);
            this.w_lblBatchCopy.Name = "w_lblBatchCopy";
            this.w_lblBatchCopy.Size = new System.Drawing.Size(81, 23);
            this.w_lblBatchCopy.TabIndex = 12;
            this.w_lblBatchCopy.Text = "Batch copy file:";
            // 
            // w_imageListStatus
            // 
            this.w_imageListStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("w_imageListStatus.ImageStream")));
            this.w_imageListStatus.TransparentColor = System.Drawing.Color.Transparent;
            this.w_imageListStatus.Images.SetKeyName(0, "");
            this.w_imageListStatus.Images.SetKeyName(1, "");
            this.w_imageListStatus.Images.SetKeyName(2, "");
            this.w_imageListStatus.Images.SetKeyName(3, "");
            this.w_imageListStatus.Images.SetKeyName(4, "");
            // 
            // w_toolBarTop
            // 
            this.w_toolBarTop.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.w_toolBarTop.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.w_tbNew,
            this.w_tbOpen,
            this.w_tbSave,
            this.w_tbSaveAs,
            this.w_tbSep1,
            this.w_tbDelete,
            this.w_tbUp,
            this.w_tbDn,
            this.w_tbSep2,
            this.w_tbSelectAll,
            this.w_tbRun});
            this.w_toolBarTop.DropDownArrows = true;
            this.w_toolBarTop.ImageList = this.w_imageList;
            this.w_toolBarTop.Location = new System.Drawing.Point(0, 28);
            this.w_toolBarTop.Name = "w_toolBarTop";
            this.w_toolBarTop.ShowToolTips = true;
            this.w_toolBarTop.Size = new System.Drawing.Size(904, 28);
            this.w_toolBarTop.TabIndex = 15;
            this.w_toolBarTop.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.w_toolBarTop.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.On_toolBarTop_ButtonClick);
            // 
            // w_tbNew
            // 
            this.w_tbNew.ImageIndex = 0;
            this.w_tbNew.Name = "w_tbNew";
            this.w_tbNew.Text = "New";
            this.w_tbNew.ToolTipText = "Create new batch copy configuration file";
            // 
            // w_tbOpen
            // 
            this.w_tbOpen.ImageIndex = 1;
            this.w_tbOpen.Name = "w_tbOpen";
            this.w_tbOpen.Text = "Open";
            this.w_tbOpen.ToolTipText = "Open batch copy configuration file";
            // 
            // w_tbSave
            // 
            this.w_tbSave.ImageIndex = 6;
            this.w_tbSave.Name = "w_tbSave";
            this.w_tbSave.Text = "Save";
            this.w_tbSave.ToolTipText = "Save batch copy configuration file";
            // 
            // w_tbSep1
            // 
            this.w_tbSep1.Name = "w_tbSep1";
            this.w_tbSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // w_tbDelete
            // 
            this.w_tbDelete.ImageIndex = 2;
            this.w_tbDelete.Name = "w_tbDelete";
            this.w_tbDelete.ToolTipText = "Delete selected items";
            // 
            // w_tbUp
            // 
            this.w_tbUp.ImageIndex = 3;
            this.w_tbUp.Name = "w_tbUp";
            this.w_tbUp.ToolTipText = "Move selected items up";
            // 
            // w_tbDn
            // 
            this.w_tbDn.ImageIndex = 4;
            this.w_tbDn.Name = "w_tbDn";
            this.w_tbDn.ToolTipText = "Move selected items down";
            // 
            // w_tbSep2
            // 
            this.w_tbSep2.Name = "w_tbSep2";
            this.w_tbSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // w_tbSelectAll
            // 
            this.w_tbSelectAll.ImageIndex = 8;
            this.w_tbSelectAll.Name = "w_tbSelectAll";
            this.w_tbSelectAll.ToolTipText = "Select all items";
            // 
            // w_tbRun
            // 
            this.w_tbRun.ImageIndex = 5;
            this.w_tbRun.Name = "w_tbRun";
            this.w_tbRun.Text = "Run batch copy";
            this.w_tbRun.ToolTipText = "Run batch copy for selected items";
            // 
            // w_listView
            // 
            this.w_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.w_col1,
            this.w_col2,
            this.w_col3,
            this.w_col4,
            this.w_col5});
            this.w_listView.ContextMenu = this.w_contextMenuList;
            this.w_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_listView.FullRowSelect = true;
            this.w_listView.HideSelection = false;
            this.w_listView.Location = new System.Drawing.Point(0, 56);
            this.w_listView.Name = "w_listView";
            this.w_listView.Size = new System.Drawing.Size(904, 432);
            this.w_listView.SmallImageList = this.w_imageListStatus;
            this.w_listView.TabIndex = 16;
            this.w_listView.UseCompatibleStateImageBehavior = false;
            this.w_listView.View = System.Windows.Forms.View.Details;
            this.w_listView.SelectedIndexChanged += new System.EventHandler(this.On_listView_SelectedIndexChanged);
            // 
            // w_col1
            // 
            this.w_col1.Text = "Source Node";
            this.w_col1.Width = 153;
            // 
            // w_col2
            // 
            this.w_col2.Text = "Target Container";
            this.w_col2.Width = 140;
            // 
            // w_col3
            // 
            this.w_col3.Text = "Status";
            this.w_col3.Width = 200;
            // 
            // w_col4
            // 
            this.w_col4.Text = "Started";
            this.w_col4.Width = 170;
            // 
            // w_col5
            // 
            this.w_col5.Text = "Finished";
            this.w_col5.Width = 170;
            // 
            // w_contextMenuList
            // 
            this.w_contextMenuList.Popup += new System.EventHandler(this.On_contextMenuList_Popup);
            // 
            // w_tbSaveAs
            // 
            this.w_tbSaveAs.ImageIndex = 6;
            this.w_tbSaveAs.Name = "w_tbSaveAs";
            this.w_tbSaveAs.Text = "Save As";
            // 
            // BatchCopyControl
            // 
            this.Controls.Add(this.w_listView);
            this.Controls.Add(this.w_toolBarTop);
            this.Controls.Add(this.w_panelLocation);
            this.Name = "BatchCopyControl";
            this.Size = new System.Drawing.Size(904, 488);
            this.w_panelLocation.ResumeLayout(false);
            this.w_panelLocation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
    #endregion

    //----------------------------------------------------------

    public Actions.SPCopyListOperationCollection CopyOperations
    {
      // Swapping collections detaches the old collection's events first, so a discarded collection
      // can no longer repaint this control. A null value is allowed; Close uses it to leave the
      // control empty.
      set
      {
        if( m_copyOperations != null )
        {
          m_copyOperations.DirtyChanged -= m_handlerDirtyChanged;
          m_handlerDirtyChanged = null;

          m_copyOperations.ListChanged -= m_handlerListChanged;
          m_handlerListChanged = null;
        }

        m_copyOperations = value;

        if( m_copyOperations != null )
        {
          m_handlerDirtyChanged = new System.EventHandler(
            this.OnDirtyChanged );
          m_copyOperations.DirtyChanged += m_handlerDirtyChanged;

          m_handlerListChanged = new System.ComponentModel.ListChangedEventHandler(
            this.OnListChanged );
          m_copyOperations.ListChanged += m_handlerListChanged;
        }

        // Runs after the swap so the rows and caption reflect the new collection, or are cleared
        // when it is null.
        UpdateUI();
      }
      get
      {
        return m_copyOperations;
      }
    }

    //----------------------------------------------------------

    private void OnListChanged(
      object sender,
      System.ComponentModel.ListChangedEventArgs e )
    {
      // ItemChanged notifications do not rebuild the list, because each row repaints itself
      // through OperationListItem.ItemChanged. Adds, removes and resets clear and rebuild every
      // row.
      if( e.ListChangedType != System.ComponentModel.ListChangedType.ItemChanged )
      {
        this.UpdateUI();
      }
    }

    //----------------------------------------------------------

    private void OnDirtyChanged( object sender, System.EventArgs e )
    {
      this.UpdateToolbar();
    }

    //----------------------------------------------------------

    private void On_listView_SelectedIndexChanged( object sender, System.EventArgs e )
    {
      this.UpdateToolbar();
    }

    //----------------------------------------------------------

    private void UpdateUI()
    {
      this.UpdateList();
      this.UpdateToolbar();
    }

    //----------------------------------------------------------

    private delegate void UpdateListDelegate();

    /// <summary>
    /// Rebuilds every row from the collection in order, so row i always shows m_copyOperations[i].
    /// MoveSelectedItems, Delete and On_ChangeConfiguration depend on that index match.
    /// </summary>
    private void UpdateList()
    {
      // Collection events can arrive on a thread other than the control's, so the call is
      // re-posted synchronously through Invoke onto the UI thread.
      if( this.InvokeRequired )
      {
        UpdateListDelegate invoker = new UpdateListDelegate( this.UpdateList );

        this.Invoke( invoker );
        return;
      }

      w_listView.Items.Clear();

      if( CopyOperations != null )
      {
        for( int i = 0 ; i < m_copyOperations.Count ; i++ )
        {
          OperationListItem lvi = new OperationListItem( m_copyOperations[ i ] );
          w_listView.Items.Add( lvi );

          // Only the last row is scrolled into view, so a list that has just been appended to
          // shows its newest item.
          if( i == m_copyOperations.Count - 1 )
          {
            w_listView.Items[ m_copyOperations.Count - 1 ].EnsureVisible();
          }
        }
      }
    }

    //----------------------------------------------------------

    private delegate void UpdateToolbarDelegate();

    /// <summary>
    /// Recomputes the caption and the enabled state of each command from the current selection and
    /// m_currAction; it marshals to the UI thread the same way UpdateList does.
    /// </summary>
    private void UpdateToolbar()
    {
      if( this.InvokeRequired )
      {
        UpdateToolbarDelegate invoker = new UpdateToolbarDelegate( this.UpdateToolbar );

        this.Invoke( invoker );
        return;
      }

      w_txtFile.Text = "";

      if( CopyOperations != null )
      {
        // A collection that has no file name yet is shown as "[Untitled]", and a trailing " * "
        // marks unsaved changes.
        String filename = CopyOperations.FileName == null ? "[Untitled]" : CopyOperations.FileName;

        w_txtFile.Text = filename + ( m_copyOperations.Dirty ? " * " : "" );
      }

      w_tbNew.Enabled = m_currAction == null;
      w_tbOpen.Enabled = m_currAction == null;
      w_tbSave.Enabled = m_currAction == null;
      w_tbRun.Enabled =
        m_currAction == null &&
        w_listView.SelectedIndices.Count > 0;
      w_tbDelete.Enabled =
        m_currAction == null &&
        w_listView.SelectedIndices.Count > 0;
      // Example with 5 rows and rows {0,2} selected: Up is disabled because the first selected
      // index is 0. Down is enabled because 2 < 4, and Select all is enabled because 2 selected !=
      // 5 rows.
      w_tbUp.Enabled =
        m_currAction == null &&
        w_listView.SelectedIndices.Count > 0 && w_listView.SelectedIndices[ 0 ] > 0;
      w_tbDn.Enabled =
        m_currAction == null &&
        w_listView.SelectedIndices.Count > 0 && w_listView.SelectedIndices[ w_listView.SelectedIndices.Count - 1 ] < w_listView.Items.Count - 1;
      w_tbSelectAll.Enabled =
        m_currAction == null &&
        w_listView.Items.Count > 0 && w_listView.SelectedIndices.Count != w_listView.Items.Count;
    }

    //----------------------------------------------------------

    private void On_toolBarTop_ButtonClick(
      object sender,
      System.Windows.Forms.ToolBarButtonClickEventArgs e)
    {
      // This test is a plain if, not part of the else-if chain below. Each button still reaches
      // only one branch, because one button object can match only one comparison.
      if( e.Button == w_tbNew )
      {
        this.New();
      }
      if( e.Button == w_tbOpen )
      {
        this.Open();
      }
      else if( e.Button == w_tbSave )
      {
        this.Save();
      }
      else if ( e.Button == w_tbSaveAs )
      {
        this.SaveAs();
      }
      else if( e.Button == w_tbRun )
      {
        this.Run();
      }
      else if( e.Button == w_tbDelete )
      {
        this.Delete();
      }
      else if( e.Button == w_tbUp )
      {
        this.MoveSelectedItems( Direction.Up );
      }
      else if ( e.Button == w_tbSelectAll )
      {
        this.SelectAll();
      }
      else if( e.Button == w_tbDn )
      {
        this.MoveSelectedItems( Direction.Down );
      }
    }

    //----------------------------------------------------------

    private void SelectAll()
    {
      // BeginUpdate suspends repainting while each row's Selected flag is set; the catch also
      // calls EndUpdate so painting resumes after a failure.
      try
      {
        w_listView.BeginUpdate();
        foreach ( ListViewItem item in w_listView.Items )
        {
          item.Selected = true;
        }
        w_listView.EndUpdate();
      }
      catch ( Exception ex )
      {
        MessageBox.Show( "Error selecting items: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
        w_listView.EndUpdate();
      }
    }

    //----------------------------------------------------------

    private enum Direction
    {
      Up,
      Down
    }

    //----------------------------------------------------------

    private void MoveSelectedItems( Direction dir )
    {
      // Moves every selected operation as one block, one position up or down, in the collection
      // itself. When the selection has gaps, it is gathered into a contiguous block.
      try
      {
        // Up inserts at first selected - 1. Down uses last selected + 2 - count, which is the
        // insert index after the selected items are removed. Example: rows 0..5 with {2,3}
        // selected and moving Down gives 3 + 2 - 2 = 3.
        int index = dir == Direction.Up ?
          w_listView.SelectedIndices[ 0 ] - 1 :
          w_listView.SelectedIndices[ w_listView.SelectedIndices.Count - 1 ] + 2 - w_listView.SelectedIndices.Count;

        if( index < 0 || index >= w_listView.Items.Count )
        {
          return;
        }

        // BeginUpdate/EndUpdate bracket the removals and inserts, so the collection can report the
        // whole move as one change instead of one per step.
        this.CopyOperations.BeginUpdate();

        ArrayList items = new ArrayList();
        
        // SelectedIndices is ascending, so removing from the highest index down keeps the lower
        // indices valid. Items therefore holds the operations in reverse order, for example [op3,
        // op2].
        for( int j = w_listView.SelectedIndices.Count - 1 ; j >= 0 ; j-- )
        {
          int i = w_listView.SelectedIndices[ j ];
        
          Actions.SPCopyListOperation op = this.CopyOperations[ i ];
          this.CopyOperations.RemoveAt( i );
          items.Add( op );
        }

        foreach( Actions.SPCopyListOperation op in items )
        {
          // Inserting the reversed items one by one at the same index restores their original
          // order. Continuing the example, 0,1,4,5 becomes 0,1,4,op2,op3,5.
          this.CopyOperations.Insert( index, op );
        }
        
        this.CopyOperations.EndUpdate();

        // The moved block now occupies rows index to index + count - 1, and those rows are
        // selected so the user can keep moving it.
        for( int i = index ; i < index + items.Count ; i++ )
        {
          w_listView.Items[ i ].Selected = true;
        }
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error deleting actions: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
      }
    }

    //----------------------------------------------------------

    private void New()
    {
      // Close must succeed first; if the user cancels the save prompt or the save fails, the
      // current collection stays loaded.
      try
      {
        if( !this.Close() )
        {
          return;
        }

        this.CopyOperations = new Actions.SPCopyListOperationCollection();
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error creating new file: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
      }
    }

    //----------------------------------------------------------

    private bool Close()
    {
      // Returns true only when the collection was unloaded. Cancel, a failed Save or an exception
      // return false so that New and Open stop.
      try
      {
        if( CopyOperations != null && CopyOperations.Dirty )
        {
          DialogResult dialogResult = MessageBox.Show( "Do you wish to save this file?",
            "Save?",
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question );

          if( dialogResult == DialogResult.Cancel )
          {
            return false;
          }

          if( dialogResult == DialogResult.Yes )
          {
            if( !this.Save() )
            {
              return false;
            }
          }
        }

        // Setting the property to null detaches the collection's events and empties the list
        // through the setter.
        this.CopyOperations = null;

        return true;
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error closing file: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );

        return false;
      }
    }

    //----------------------------------------------------------

    private void Open()
    {
      // The file dialog is shown before Close, so cancelling the file choice leaves the current
      // file untouched. If op.Open then throws, the control is left with no collection, because
      // Close has already cleared it.
      try
      {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = "Batch copy files (*.bcp)|*.bcp";
        DialogResult dialogResult = openFileDialog.ShowDialog();

        if( dialogResult != DialogResult.OK )
        {
          return;
        }

        if( !this.Close() )
        {
          return;
        }

        Actions.SPCopyListOperationCollection op = new Actions.SPCopyListOperationCollection();
        
        op.Open( openFileDialog.FileName );

        this.CopyOperations = op;
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error opening file: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
      }
    }

    //----------------------------------------------------------

    public bool Save()
    {
      // Returns false when the dialog is cancelled or saving throws, and Close treats either
      // result as a reason not to unload.
      try
      {
        if( CopyOperations.FileName == null || !CopyOperations.Dirty )
        {
          SaveFileDialog saveFileDialog = new SaveFileDialog();
          saveFileDialog.Filter = "Batch copy files (*.bcp)|*.bcp";
          DialogResult dialogResult = saveFileDialog.ShowDialog();

          if( dialogResult != DialogResult.OK )
          {
            return false;
          }
          
          CopyOperations.SaveAs( saveFileDialog.FileName );
        }
        else
        {
          CopyOperations.Save();
        }

        return true;
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error saving file: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
        return false;
      }
    }

    //----------------------------------------------------------

    public bool SaveAs()
    {
      try
      {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = "Batch copy files (*.bcp)|*.bcp";
        DialogResult dialogResult = saveFileDialog.ShowDialog();

        if( dialogResult != DialogResult.OK )
        {
          return false;
        }

        CopyOperations.SaveAs( saveFileDialog.FileName );

        return true;
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error saving file: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
        return false;
      }
    }

    //----------------------------------------------------------

    private void Run()
    {
      // Only one batch may run at a time; the toolbar disables Run while m_currAction is set, and
      // this check covers any other caller.
      try
      {
        if( m_currAction != null )
        {
          MessageBox.Show( "Cannot run more than one batch at a time",
            "Error",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error );
          return;
        }

        m_currAction = new Actions.SPCopyList();

        // Only the selected rows are copied into the new SPCopyList, in their current selection
        // order.
        foreach ( OperationListItem item in w_listView.SelectedItems )
        {
          m_currAction.CopyOperations.Add( item.Operation );
        }

        m_currAction.ParentControl = this;

        ActionStatusDialog statusDialog = new ActionStatusDialog( m_currAction );
        statusDialog.Owner = this.ParentForm;
        statusDialog.Show();

        // The start and finish handlers are attached after the status dialog is shown and before
        // Run, so the toolbar state follows the batch.
        m_currAction.BatchStarted += new Action.BatchStartedHandler(
          this.On_currAction_BatchStarted );

        m_currAction.BatchFinished += new Action.BatchFinishedHandler(
          this.On_currAction_BatchFinished );

        m_currAction.Run();
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
        // Calling the finish handler here clears m_currAction, so a failure while starting does
        // not leave every command disabled.
        this.On_currAction_BatchFinished( this );
      }
    }

    //----------------------------------------------------------

    private void Delete()
    {
      try
      {
        DialogResult dialogResult = MessageBox.Show( "Do you wish to delete selected items",
          "Delete?",
          MessageBoxButtons.YesNo,
          MessageBoxIcon.Question );

        if( dialogResult != DialogResult.Yes )
        {
          return;
        }

        this.CopyOperations.BeginUpdate();

        // Walks SelectedIndices from the end, so each RemoveAt leaves the indices still to be
        // removed unchanged. BeginUpdate/EndUpdate bracket the removals as in MoveSelectedItems.
        for( int j = w_listView.SelectedIndices.Count - 1 ; j >= 0 ; j-- )
        {
          int i = w_listView.SelectedIndices[ j ];

          this.CopyOperations.RemoveAt( i );
        }

        this.CopyOperations.EndUpdate();
      }
      catch( Exception ex )
      {
        MessageBox.Show( "Error deleting actions: " + ex.Message,
          "Error",
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
      }
    }

    //----------------------------------------------------------

    private void On_currAction_BatchStarted( object sender )
    {
      this.UpdateToolbar();
    }

    //----------------------------------------------------------

    private void On_currAction_BatchFinished( object sender )
    {
      // Clearing the running batch before UpdateToolbar re-enables New, Open, Save and the
      // selection commands.
      m_currAction = null;
      this.UpdateToolbar();
    }

    //----------------------------------------------------------

    private void On_contextMenuList_Popup(object sender, System.EventArgs e)
    {
      // The menu is rebuilt on every popup from the current selection, so an empty selection shows
      // an empty menu.
      w_contextMenuList.MenuItems.Clear();

      if ( w_listView.SelectedItems.Count > 0 )
      {
        // "View Log" is offered only when every selected operation's LogFile exists on disk.
        bool canShowLogs = true;

        foreach ( ListViewItem item in w_listView.SelectedItems )
        {
          OperationListItem opWidgetItem = ( OperationListItem )item;
          if ( !System.IO.File.Exists( opWidgetItem.Operation.LogFile ) )
            canShowLogs = false;
        }

        if ( canShowLogs )
        {
          string logOptText = "View Log" + ( w_listView.SelectedItems.Count > 1 ? "s" : "" );
          w_contextMenuList.MenuItems.Add( logOptText, new EventHandler( this.On_ViewLogClicked ) );
        }

        // Configuration can be changed together only when every selected operation has the same
        // runtime type. An SPCopyRoleMembershipOperation qualifies only when it is the sole
        // selection; two such operations selected together give false.
        Type lastType = null;
        bool allSameType = true;
        foreach ( ListViewItem item in w_listView.SelectedItems )
        {
          OperationListItem opWidgetItem = ( OperationListItem )item;
          if ( opWidgetItem.Operation is Actions.SPCopyRoleMembershipOperation )
          {
            allSameType = ( ( w_listView.SelectedItems.Count == 1 ) ? true : false );
          }
          else
          {
            allSameType = ( allSameType && ( ( lastType != null ) ?
              ( lastType == opWidgetItem.Operation.GetType() )
              : true ) );
            lastType = opWidgetItem.Operation.GetType();
          }
        }

        if ( allSameType && w_listView.SelectedItems.Count > 0 )
        {
          string configOptText = "Change Configuration" + ( w_listView.SelectedItems.Count > 1 ? "s" : "" ) + "...";
          w_contextMenuList.MenuItems.Add( configOptText, new EventHandler( this.On_ChangeConfiguration ) );
        }
      }
    }

    //----------------------------------------------------------

    private void On_ChangeConfiguration(object sender, EventArgs e)
    {
      // The first selected operation is used for a single edit, and it is also the template whose
      // options are offered for a multi-selection.
      Brabefen.ViewPoint.Actions.SPCopyListOperation op =
        ( ( OperationListItem )w_listView.SelectedItems[ 0 ] ).Operation;

      switch ( w_listView.SelectedItems.Count )
      {
        case 1:
          op.Configure();
          break;

        default:
          // A null result leaves every operation unchanged. Otherwise the same options object is
          // assigned to each selected operation.
          Actions.SPCopyListOptions options = Actions.SPCopyListOptions.GetOptions( op );

          if ( options != null )
          {
            foreach ( OperationListItem item in w_listView.SelectedItems )
            {
              Actions.SPCopyListOperation selOP = item.Operation;
              selOP.CopyListSettings = options;
            }
          }

          break;
      }
    }

    //----------------------------------------------------------

    private void On_ViewLogClicked( object sender, EventArgs e )
    {
      try
      {
        // Log existence is checked again, because the files may have changed since the menu was
        // built; if any log is missing, nothing is opened.
        foreach ( ListViewItem item in w_listView.SelectedItems )
        {
          OperationListItem opItem = ( OperationListItem )item;
          if ( !System.IO.File.Exists( opItem.Operation.LogFile ) )
            return;
        }

        string logFilePath = null;

        if ( w_listView.SelectedItems.Count == 1 )
        {
          logFilePath = ( ( OperationListItem )w_listView.SelectedItems[ 0 ] ).Operation.LogFile;
        }
        else
        {
          // With several selected operations, their logs are concatenated into a new GUID-named
          // .txt file in a "logs" folder under the current directory. Each log is followed by a
          // line break.
          string tmpLogDirPath = System.IO.Directory.GetCurrentDirectory() + "\\logs";

          if ( !System.IO.Directory.Exists( tmpLogDirPath ) )
            System.IO.Directory.CreateDirectory( tmpLogDirPath );

          logFilePath = tmpLogDirPath + "\\" + Guid.NewGuid().ToString() + ".txt";
          System.IO.StreamWriter sw = new System.IO.StreamWriter( logFilePath );

          foreach ( ListViewItem item in w_listView.SelectedItems )
          {
            OperationListItem opItem = ( OperationListItem )item;
            System.IO.StreamReader sr = new System.IO.StreamReader( opItem.Operation.LogFile );
            sw.Write( sr.ReadToEnd() );
            sw.WriteLine();
            sr.Close();
          }
          sw.Close();
        }

        // UseShellExecute opens the file with whatever program the shell associates with its
        // extension.
        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.StartInfo.FileName = logFilePath;
        process.StartInfo.UseShellExecute = true;
        process.Start();
      }
      catch ( Exception ex )
      {
        MessageBox.Show( "Cannot view logfile: " + ex.Message, "",
          MessageBoxButtons.OK, MessageBoxIcon.Error );
      }
    }

    //----------------------------------------------------------

    private class OperationListItem : System.Windows.Forms.ListViewItem
    {
      /// <summary>
      /// The operation shown by this row. The row subscribes to its ObjectChanged event and never
      /// unsubscribes.
      /// </summary>
      private Actions.SPCopyListOperation m_op;

      //----------------------------------------------------------

      public OperationListItem( Actions.SPCopyListOperation op )
      {
        m_op = op;
        m_op.ObjectChanged += new Actions.SPCopyListOperation.ObjectChangedHandler( this.ItemChanged );

        Refresh();
      }

      //----------------------------------------------------------

      public Actions.SPCopyListOperation Operation
      {
        get { return m_op; }
      }

      //----------------------------------------------------------

      public void Refresh()
      {
        // Clears and refills the columns in header order: source URL as the item text, then target
        // URL, status message, start time and finish time.
        this.SubItems.Clear();
        this.ImageIndex = (int)m_op.Status;
        this.Text = m_op.SourceNode.URL;

        this.SubItems.Add( m_op.DestinationContainer.URL );
        this.SubItems.Add( m_op.StatusMessage );

        // DateTime.MinValue marks a time that has not been recorded, and it is shown as an empty
        // cell.
        this.SubItems.Add( m_op.TimeStarted == DateTime.MinValue ?
          "" : m_op.TimeStarted.ToString() );

        this.SubItems.Add( m_op.TimeFinished == DateTime.MinValue ?
          "" : m_op.TimeFinished.ToString() );
      }

      //----------------------------------------------------------

      private delegate void ItemChangedDelegate();

      private void ItemChanged()
      {
        // A row that UpdateList has already cleared has no ListView, so a late change event from
        // its operation is ignored.
        if( this.ListView == null )
        {
          return;
        }

        // Operation changes can be raised off the UI thread, so Refresh is re-run on the
        // ListView's thread through Invoke.
        if( this.ListView.InvokeRequired )
        {
          ItemChangedDelegate invoker = new ItemChangedDelegate( this.ItemChanged );

          this.ListView.Invoke( invoker );
          return;
        }

        this.Refresh();
      }
    }
  }
}
