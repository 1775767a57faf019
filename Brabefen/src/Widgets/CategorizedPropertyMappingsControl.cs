/*
 * Lets a user edit the mappings held by a PropertyMapper. Assigning PropertyMapper runs UpdateUI,
 * which rebuilds a source tree and a destination tree. Each tree groups PropertyDescriptor leaves
 * under one header node per Category, and UpdateUI then refills the mappings list and the button
 * states. Selecting in either tree or the list re-runs UpdateButtonState, so Map, Create New and
 * Un Map are enabled only for selections their handlers can use. Map adds a mapping with both
 * sides, Create New adds one with only a source, and Un Map removes the selected ones; each then
 * refills the list, and Map and Un Map also raise MappingsChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Brabefen.Data;

namespace Brabefen.Widgets
{
	/// <summary>
	/// A control that maps source properties to destination properties, grouped by category.
	/// </summary>
	public class CategorizedPropertyMappingsControl : System.Windows.Forms.UserControl
	{
		//widgets
		private ContextMenu w_contextMenuRightClick;
		private System.Windows.Forms.Button w_btnMap;
		private System.Windows.Forms.Panel w_panelTop;
		private System.Windows.Forms.Splitter w_splitterHorriz;
		private System.Windows.Forms.Panel w_panelBottom;
		/// <summary>
		/// Shows one ColumnMappingListViewItem per entry in MappedProperties, with the source name
		/// and the mapping's DestString as its two columns.
		/// </summary>
		private System.Windows.Forms.ListView w_listViewMapings;
		private System.Windows.Forms.Button w_btnUnMap;
		private System.Windows.Forms.ColumnHeader w_colSourceName;
		private System.Windows.Forms.Panel w_panelTopInner;
		private System.Windows.Forms.Panel w_panelTopLeft;
		private System.Windows.Forms.Splitter w_splitterTopVert;
		private System.Windows.Forms.Panel w_panelTopRight;
		private System.Windows.Forms.Label w_lblSource;
		private System.Windows.Forms.Label w_lblDest;
		private System.Windows.Forms.Label w_lblMapped;
        private ColumnHeader w_colDestName;
        private Button w_btnCreate;
        /// <summary>
        /// Source tree: top-level nodes are category headers, and their children are
        /// CategorizedTreeNode leaves carrying the PropertyDescriptor.
        /// </summary>
        private TreeView w_treeViewSource;
		private System.Windows.Forms.TreeView w_treeViewDestination;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        		
		//private members
		private PropertyMapper m_propertyMapper;
        
		#region cstors, dstors
        /// <summary>
        /// Constructor.
        /// </summary>
		public CategorizedPropertyMappingsControl()
		{
			// Only builds the widgets; the trees stay empty until PropertyMapper is assigned or
			// UpdateUI is called.
			InitializeComponent();			
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion		

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.w_contextMenuRightClick = new System.Windows.Forms.ContextMenu();
			this.w_btnMap = new System.Windows.Forms.Button();
			this.w_panelTop = new System.Windows.Forms.Panel();
			this.w_btnCreate = new System.Windows.Forms.Button();
			this.w_panelTopInner = new System.Windows.Forms.Panel();
			this.w_panelTopRight = new System.Windows.Forms.Panel();
			this.w_treeViewDestination = new System.Windows.Forms.TreeView();
			this.w_lblDest = new System.Windows.Forms.Label();
			this.w_splitterTopVert = new System.Windows.Forms.Splitter();
			this.w_panelTopLeft = new System.Windows.Forms.Panel();
			this.w_treeViewSource = new System.Windows.Forms.TreeView();
			this.w_lblSource = new System.Windows.Forms.Label();
			this.w_splitterHorriz = new System.Windows.Forms.Splitter();
			this.w_panelBottom = new System.Windows.Forms.Panel();
			this.w_lblMapped = new System.Windows.Forms.Label();
			this.w_listViewMapings = new System.Windows.Forms.ListView();
			this.w_colSourceName = new System.Windows.Forms.ColumnHeader();
			this.w_colDestName = new System.Windows.Forms.ColumnHeader();
			this.w_btnUnMap = new System.Windows.Forms.Button();
			this.w_panelTop.SuspendLayout();
			this.w_panelTopInner.SuspendLayout();
			this.w_panelTopRight.SuspendLayout();
			this.w_panelTopLeft.SuspendLayout();
			this.w_panelBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// w_btnMap
			// 
			this.w_btnMap.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_btnMap.Location = new System.Drawing.Point( 504, 32 );
			this.w_btnMap.Name = "w_btnMap";
			this.w_btnMap.Size = new System.Drawing.Size( 104, 23 );
			this.w_btnMap.TabIndex = 22;
			this.w_btnMap.Text = "Map";
			this.w_btnMap.Click += new System.EventHandler( this.On_btnMap_Click );
			// 
			// w_panelTop
			// 
			this.w_panelTop.Controls.Add( this.w_btnCreate );
			this.w_panelTop.Controls.Add( this.w_panelTopInner );
			this.w_panelTop.Controls.Add( this.w_btnMap );
			this.w_panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.w_panelTop.Location = new System.Drawing.Point( 0, 0 );
			this.w_panelTop.Name = "w_panelTop";
			this.w_panelTop.Size = new System.Drawing.Size( 616, 152 );
			this.w_panelTop.TabIndex = 28;
			// 
			// w_btnCreate
			// 
			this.w_btnCreate.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_btnCreate.Location = new System.Drawing.Point( 504, 64 );
			this.w_btnCreate.Name = "w_btnCreate";
			this.w_btnCreate.Size = new System.Drawing.Size( 104, 23 );
			this.w_btnCreate.TabIndex = 27;
			this.w_btnCreate.Text = "Create New";
			this.w_btnCreate.Click += new System.EventHandler( this.On_btnCreate_Click );
			// 
			// w_panelTopInner
			// 
			this.w_panelTopInner.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_panelTopInner.Controls.Add( this.w_panelTopRight );
			this.w_panelTopInner.Controls.Add( this.w_splitterTopVert );
			this.w_panelTopInner.Controls.Add( this.w_panelTopLeft );
			this.w_panelTopInner.Location = new System.Drawing.Point( 0, 0 );
			this.w_panelTopInner.Name = "w_panelTopInner";
			this.w_panelTopInner.Size = new System.Drawing.Size( 496, 152 );
			this.w_panelTopInner.TabIndex = 26;
			// 
			// w_panelTopRight
			// 
			this.w_panelTopRight.Controls.Add( this.w_treeViewDestination );
			this.w_panelTopRight.Controls.Add( this.w_lblDest );
			this.w_panelTopRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.w_panelTopRight.Location = new System.Drawing.Point( 251, 0 );
			this.w_panelTopRight.Name = "w_panelTopRight";
			this.w_panelTopRight.Size = new System.Drawing.Size( 245, 152 );
			this.w_panelTopRight.TabIndex = 3;
			// 
			// w_treeViewDestination
			// 
			this.w_treeViewDestination.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_treeViewDestination.FullRowSelect = true;
			this.w_treeViewDestination.HideSelection = false;
			this.w_treeViewDestination.Indent = 15;
			this.w_treeViewDestination.Location = new System.Drawing.Point( 1, 24 );
			this.w_treeViewDestination.Name = "w_treeViewDestination";
			this.w_treeViewDestination.ShowPlusMinus = false;
			this.w_treeViewDestination.ShowRootLines = false;
			this.w_treeViewDestination.Size = new System.Drawing.Size( 239, 128 );
			this.w_treeViewDestination.TabIndex = 28;
			this.w_treeViewDestination.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.On_treeViewDestination_AfterSelect );
			// 
			// w_lblDest
			// 
			this.w_lblDest.Location = new System.Drawing.Point( 8, 8 );
			this.w_lblDest.Name = "w_lblDest";
			this.w_lblDest.Size = new System.Drawing.Size( 192, 16 );
			this.w_lblDest.TabIndex = 27;
			this.w_lblDest.Text = "Destination Columns";
			// 
			// w_splitterTopVert
			// 
			this.w_splitterTopVert.Location = new System.Drawing.Point( 248, 0 );
			this.w_splitterTopVert.Name = "w_splitterTopVert";
			this.w_splitterTopVert.Size = new System.Drawing.Size( 3, 152 );
			this.w_splitterTopVert.TabIndex = 2;
			this.w_splitterTopVert.TabStop = false;
			// 
			// w_panelTopLeft
			// 
			this.w_panelTopLeft.Controls.Add( this.w_treeViewSource );
			this.w_panelTopLeft.Controls.Add( this.w_lblSource );
			this.w_panelTopLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.w_panelTopLeft.Location = new System.Drawing.Point( 0, 0 );
			this.w_panelTopLeft.Name = "w_panelTopLeft";
			this.w_panelTopLeft.Size = new System.Drawing.Size( 248, 152 );
			this.w_panelTopLeft.TabIndex = 0;
			// 
			// w_treeViewSource
			// 
			this.w_treeViewSource.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_treeViewSource.FullRowSelect = true;
			this.w_treeViewSource.HideSelection = false;
			this.w_treeViewSource.Indent = 15;
			this.w_treeViewSource.Location = new System.Drawing.Point( 8, 24 );
			this.w_treeViewSource.Name = "w_treeViewSource";
			this.w_treeViewSource.ShowPlusMinus = false;
			this.w_treeViewSource.ShowRootLines = false;
			this.w_treeViewSource.Size = new System.Drawing.Size( 240, 128 );
			this.w_treeViewSource.TabIndex = 9;
			this.w_treeViewSource.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.On_TreeViewSource_AfterSelect );
			// 
			// w_lblSource
			// 
			this.w_lblSource.Location = new System.Drawing.Point( 16, 8 );
			this.w_lblSource.Name = "w_lblSource";
			this.w_lblSource.Size = new System.Drawing.Size( 280, 16 );
			this.w_lblSource.TabIndex = 8;
			this.w_lblSource.Text = "Source Columns";
			// 
			// w_splitterHorriz
			// 
			this.w_splitterHorriz.Dock = System.Windows.Forms.DockStyle.Top;
			this.w_splitterHorriz.Location = new System.Drawing.Point( 0, 152 );
			this.w_splitterHorriz.Name = "w_splitterHorriz";
			this.w_splitterHorriz.Size = new System.Drawing.Size( 616, 3 );
			this.w_splitterHorriz.TabIndex = 30;
			this.w_splitterHorriz.TabStop = false;
			// 
			// w_panelBottom
			// 
			this.w_panelBottom.Controls.Add( this.w_lblMapped );
			this.w_panelBottom.Controls.Add( this.w_listViewMapings );
			this.w_panelBottom.Controls.Add( this.w_btnUnMap );
			this.w_panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.w_panelBottom.Location = new System.Drawing.Point( 0, 155 );
			this.w_panelBottom.Name = "w_panelBottom";
			this.w_panelBottom.Size = new System.Drawing.Size( 616, 189 );
			this.w_panelBottom.TabIndex = 31;
			// 
			// w_lblMapped
			// 
			this.w_lblMapped.Location = new System.Drawing.Point( 16, 8 );
			this.w_lblMapped.Name = "w_lblMapped";
			this.w_lblMapped.Size = new System.Drawing.Size( 192, 16 );
			this.w_lblMapped.TabIndex = 28;
			this.w_lblMapped.Text = "Mapped Columns";
			// 
			// w_listViewMapings
			// 
			this.w_listViewMapings.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_listViewMapings.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
						this.w_colSourceName,
						this.w_colDestName} );
			this.w_listViewMapings.ContextMenu = this.w_contextMenuRightClick;
			this.w_listViewMapings.FullRowSelect = true;
			this.w_listViewMapings.HideSelection = false;
			this.w_listViewMapings.Location = new System.Drawing.Point( 8, 24 );
			this.w_listViewMapings.Name = "w_listViewMapings";
			this.w_listViewMapings.Size = new System.Drawing.Size( 488, 160 );
			this.w_listViewMapings.TabIndex = 27;
			this.w_listViewMapings.UseCompatibleStateImageBehavior = false;
			this.w_listViewMapings.View = System.Windows.Forms.View.Details;
			this.w_listViewMapings.SelectedIndexChanged += new System.EventHandler( this.On_ListViewMappings_Clicked );
			// 
			// w_colSourceName
			// 
			this.w_colSourceName.Text = "Source Column";
			this.w_colSourceName.Width = 214;
			// 
			// w_colDestName
			// 
			this.w_colDestName.Text = "Destination Column";
			this.w_colDestName.Width = 173;
			// 
			// w_btnUnMap
			// 
			this.w_btnUnMap.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.w_btnUnMap.Location = new System.Drawing.Point( 504, 24 );
			this.w_btnUnMap.Name = "w_btnUnMap";
			this.w_btnUnMap.Size = new System.Drawing.Size( 104, 23 );
			this.w_btnUnMap.TabIndex = 23;
			this.w_btnUnMap.Text = "Un Map";
			this.w_btnUnMap.Click += new System.EventHandler( this.On_btnUnMap_Click );
			// 
			// CategorizedPropertyMappingsControl
			// 
			this.Controls.Add( this.w_panelBottom );
			this.Controls.Add( this.w_splitterHorriz );
			this.Controls.Add( this.w_panelTop );
			this.Name = "CategorizedPropertyMappingsControl";
			this.Size = new System.Drawing.Size( 616, 344 );
			this.w_panelTop.ResumeLayout( false );
			this.w_panelTopInner.ResumeLayout( false );
			this.w_panelTopRight.ResumeLayout( false );
			this.w_panelTopLeft.ResumeLayout( false );
			this.w_panelBottom.ResumeLayout( false );
			this.ResumeLayout( false );

		}
		#endregion
					
		#region	public members
		/// <summary>
		/// Gets or sets the PropertyMapper which this control maps.
		/// </summary>
        /// <value>The PropertyMapper which this control maps.</value>
		public PropertyMapper PropertyMapper
		{
			get{ return m_propertyMapper; }
			set
			{               
				m_propertyMapper = value;               

				// Assigning any value, including the same instance or null, rebuilds all three
				// views, so earlier tree and list selections are lost.
				UpdateUI();					
			}
		}
		#endregion //public members

		#region Utility Functions
		/// <summary>
		/// This function will resynch the selected mappings in the PropertyMapperWidget.
		/// </summary>
        public void UpdateUI()
        {
            // Clearing first means a null mapper leaves empty trees and an empty list; in that
            // case the early return skips UpdateButtonState, so the buttons keep their previous
            // Enabled values.
            w_treeViewSource.Nodes.Clear();
            w_treeViewDestination.Nodes.Clear();
            w_listViewMapings.Items.Clear();

            if( m_propertyMapper == null ) return;
            if( m_propertyMapper.SourceProperties != null )
            {
                w_treeViewSource.SuspendLayout();

                foreach( PropertyDescriptor pd in m_propertyMapper.SourceProperties )
                {
                    string category = pd.Category;
                    // Find with false searches only top-level nodes by Name, which Nodes.Add(key,
                    // text) below sets to the category. For example, two properties in category
                    // "General" share one header, created for the first and found for the second.
                    TreeNode[] existingCategory = w_treeViewSource.Nodes.Find( category, false );
                    if ( existingCategory.Length == 0 )
                    {
                        w_treeViewSource.Nodes.Add( category, category );
                        existingCategory = w_treeViewSource.Nodes.Find( category, false );
                        // The Menu background sets header nodes apart from property leaves.
                        existingCategory[0].BackColor = System.Drawing.SystemColors.Menu;
                    }
                    CategorizedTreeNode node = new CategorizedTreeNode( pd );
                    node.Text = pd.DisplayName;
                    node.ToolTipText = pd.Description;
                    existingCategory[0].Nodes.Add( node );
                }
                // Sort orders headers, and leaves within each header, by Text. ExpandAll is needed
                // because ShowPlusMinus and ShowRootLines are off, so there are no glyphs to open
                // a header.
                w_treeViewSource.Sort();
                w_treeViewSource.ExpandAll();
                w_treeViewSource.ResumeLayout();                
            }

            // Same grouping as the source tree, built from DestinationProperties.
            if( m_propertyMapper.DestinationProperties != null )
            {
                w_treeViewDestination.SuspendLayout();
                
                foreach( PropertyDescriptor pd in m_propertyMapper.DestinationProperties )
                {
                    string category = pd.Category;
                    TreeNode[] existingCategory = w_treeViewDestination.Nodes.Find( category, false );
                    if ( existingCategory.Length == 0 )
                    {
                        w_treeViewDestination.Nodes.Add( category, category );
                        existingCategory = w_treeViewDestination.Nodes.Find( category, false );
                        existingCategory[0].BackColor = System.Drawing.SystemColors.Menu;
                    }
                    CategorizedTreeNode node = new CategorizedTreeNode( pd );
                    node.Text = pd.DisplayName;
                    node.ToolTipText = pd.Description;
                    existingCategory[0].Nodes.Add( node );
                }
                w_treeViewDestination.Sort();
                w_treeViewDestination.ExpandAll();
                w_treeViewDestination.ResumeLayout();
            }
            
            UpdateMappings();
            UpdateButtonState();
        }

		/// <summary>
		/// This function will update the state of the buttons (Map/Create New/Un Map)
		/// </summary>
		private void UpdateButtonState()
		{
            // Category headers are plain TreeNode objects, so the is-checks keep Map disabled
            // unless a property leaf is selected in both trees; this is what lets On_btnMap_Click
            // cast without checking.
            w_btnMap.Enabled = w_treeViewSource.SelectedNode != null && w_treeViewDestination.SelectedNode != null
                                 && w_treeViewSource.SelectedNode is CategorizedTreeNode 
                                 && w_treeViewDestination.SelectedNode is CategorizedTreeNode;

            // Create New needs only a source leaf, plus a non-null PropertyMapper.Destination.
            w_btnCreate.Enabled = w_treeViewSource.SelectedNode != null && w_treeViewSource.SelectedNode is CategorizedTreeNode
                                 && PropertyMapper.Destination != null; ;

			// Un Map is enabled while at least one mapping row is selected.
			w_btnUnMap.Enabled = w_listViewMapings.SelectedIndices.Count > 0;
			return;

		}

		/// <summary>
		/// This function will update the mappings listview.
		/// </summary>
		private void UpdateMappings()
		{
			// Rebuilds the rows from MappedProperties on each call. m_propertyMapper must be
			// non-null here, which UpdateUI checks and the button handlers assume.
			w_listViewMapings.Items.Clear();
			if( m_propertyMapper.MappedProperties != null )
			{
				foreach( PropertyMapping mapping in m_propertyMapper.MappedProperties )
				{
					// Each row keeps its PropertyMapping so Un Map can remove that exact object.
					w_listViewMapings.Items.Add( 
						new ColumnMappingListViewItem( mapping ) );
				}
			}
		}	
		#endregion //End utility functions

		#region Event handlers

		/// <summary>
		/// This function will fire when the user presses the Map button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void On_btnMap_Click(object sender, System.EventArgs e)
		{
			// Returns early on a click with an empty selection; the casts below also rely on
			// UpdateButtonState enabling Map only for leaf nodes.
			if( w_treeViewSource.SelectedNode == null || w_treeViewDestination.SelectedNode == null ) return;

            CategorizedTreeNode srcProperty = (CategorizedTreeNode)w_treeViewSource.SelectedNode;
            CategorizedTreeNode destProperty = ( CategorizedTreeNode ) w_treeViewDestination.SelectedNode;

            // There is no duplicate check, so mapping the same pair twice adds two entries.
            PropertyMapping newMapping = new PropertyMapping();
            newMapping.SourceProperty = srcProperty.Property;
            newMapping.DestProperty = destProperty.Property;

            PropertyMapper.MappedProperties.Add( newMapping );

            // Raised before the list is refilled, with the whole PropertyMapper as the changed
            // element.
            FireMappingsChanged( CollectionChangeAction.Add );
            UpdateMappings();
			return;


		}

		
		/// <summary>
		/// This function wil fire when the user presses the Unmap button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void On_btnUnMap_Click(object sender, System.EventArgs e)
		{
			// Removing from MappedProperties does not change SelectedItems, so the loop runs to
			// the end; the rows disappear only when UpdateMappings clears the list.
			foreach( ColumnMappingListViewItem item in w_listViewMapings.SelectedItems )
			{
                PropertyMapper.MappedProperties.Remove( item.PropertyMapping );
			}

			// One Remove notification is raised for the whole batch, even when several rows were
			// removed.
			FireMappingsChanged( CollectionChangeAction.Remove );
			UpdateMappings();
			return;		
		}

        private void On_btnCreate_Click( object sender, System.EventArgs e )
        {
            // The cast relies on Create New being enabled only for a source leaf.
            CategorizedTreeNode srcProperty = ( CategorizedTreeNode ) w_treeViewSource.SelectedNode;

            // DestProperty stays unset, so this mapping has only a source side; no MappingsChanged
            // event is raised here.
            PropertyMapping newMapping = new PropertyMapping();
            newMapping.SourceProperty = srcProperty.Property;

            PropertyMapper.MappedProperties.Add( newMapping );
                        
            UpdateMappings();
            return;
        }

       
		#endregion //End event handlers

        #region MappingsChanged event
        /// <summary>
        /// Shared by Map and Un Map; the args carry the change kind and the PropertyMapper, not the
        /// individual mapping.
        /// </summary>
        private void FireMappingsChanged( CollectionChangeAction changeAction )
        {
			// Fire 'mappingsChanged' event
			if( MappingsChanged != null )
                MappingsChanged( this, new CollectionChangeEventArgs( changeAction, PropertyMapper ) );
        }
        #endregion //MappingsChanged event        

		/// <summary>
		/// Selection changes in the list or either tree only recompute which buttons are enabled.
		/// </summary>
		private void On_ListViewMappings_Clicked( object sender, System.EventArgs e )
		{
			UpdateButtonState();
		}

        private void On_treeViewDestination_AfterSelect( object sender, TreeViewEventArgs e )
        {
            UpdateButtonState();
        }

        private void On_TreeViewSource_AfterSelect( object sender, TreeViewEventArgs e )
        {
            UpdateButtonState();
        }

        /// <summary>
        /// Raised after Map (Add) and Un Map (Remove) change MappedProperties; the sender is this
        /// control.
        /// </summary>
        public event CollectionChangeEventHandler MappingsChanged;

        #region Private Subclasses

        /// <summary>
        /// Leaf node for one property; UpdateUI sets Text and ToolTipText again after construction.
        /// </summary>
        private class CategorizedTreeNode : TreeNode
        {
            private PropertyDescriptor m_property;

            public CategorizedTreeNode( PropertyDescriptor property )
            {
                m_property = property;
                Refresh();
            }

            public PropertyDescriptor Property
            { get { return m_property; } }


            #region Utility Methods

            /// <summary>
            /// This function will update the UI from the enclosed property.
            /// </summary>
            public void Refresh()
            {
                // Drops any child nodes so a leaf stays childless, then shows the property's
                // DisplayName.
                this.Nodes.Clear();

                this.Text = m_property.DisplayName;
            }
            #endregion
        }

		/// <summary>
		/// This class wraps a sub item in a list with a property mapping.
		/// </summary>
		private class ColumnMappingListViewItem : ListViewItem
		{
			private PropertyMapping m_columnMapping;
			
            /// <summary>
            /// Constructor.  Initialized this list view item with a mapping.
            /// </summary>
            /// <param name="mapping">the mapping to wrap in this list view item.</param>
			public ColumnMappingListViewItem( PropertyMapping mapping )
			{
				m_columnMapping = mapping;				
				Refresh();
			}

			/// <summary>
			/// Gets the embedded data mapping.
			/// </summary>
			public PropertyMapping PropertyMapping
			{ get{ return m_columnMapping; } }
			
			#region Utility Methods

			/// <summary>
			/// This function will update the UI from the enclosed ColumnMapping.
			/// </summary>
			public void Refresh()
			{
				// Rebuilds the columns: Text fills Source Column with the property's Name (not its
				// DisplayName), and the added subitem fills Destination Column.
				SubItems.Clear();				
				Text = m_columnMapping.SourceProperty.Name;				
				SubItems.Add( m_columnMapping.DestString );
			}
			#endregion
        }
        #endregion //Private Subclasses
    }
}
