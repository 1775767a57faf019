/*
 * Shows a PropertyMapper's source properties, destination properties and current mappings in three
 * list views, and lets the user edit its MappedProperties collection. Assigning the PropertyMapper
 * property refills every list through UpdateUI(); each button edits MappedProperties and then
 * refreshes the lists, and Map and Un Map also raise MappingsChanged. UpdateButtonState enables
 * each button from the current selections and runs again whenever a list's selection changes. A
 * display-name flag, shared by all rows, decides whether each property is shown by DisplayName or
 * by Name. The mappings list is sorted by a nested case-insensitive comparer whose column and
 * direction change on header clicks.
 */
using System ;
using System.Drawing ;
using System.Collections ;
using System.ComponentModel ;
using System.Windows.Forms ;

using Brabefen ;
using Brabefen.Data ;
using Brabefen.Explorer ;
using Brabefen.Utilities ;
using System.Collections.Generic;
using Brabefen.Explorer.Dialogs;

namespace Brabefen.Widgets
{
    /// <summary>
    /// Control for mapping source properties to destination properties.
    /// </summary>
    public class PropertyMappingsControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// One right-click menu instance, assigned by InitializeComponent to all three list views.
        /// </summary>
        private System.Windows.Forms.ContextMenu		w_contextMenuRightClick ;
        protected System.Windows.Forms.Button			w_btnMap;
        protected System.Windows.Forms.Panel			w_panelTop;
        protected System.Windows.Forms.Splitter			w_splitterHorriz;
        protected System.Windows.Forms.Panel			w_panelBottom;
        protected System.Windows.Forms.ListView			w_listViewMapings;
        protected System.Windows.Forms.Button			w_btnUnMap;
        protected System.Windows.Forms.ColumnHeader		w_colSourceName;
        protected System.Windows.Forms.Panel			w_panelTopInner;
        protected System.Windows.Forms.Panel			w_panelTopLeft;
        protected System.Windows.Forms.Splitter			w_splitterTopVert;
        protected System.Windows.Forms.Panel			w_panelTopRight;
        protected System.Windows.Forms.ListView			w_listViewSource;
        protected System.Windows.Forms.ColumnHeader		w_columnSourceName;
        protected System.Windows.Forms.ListView			w_listViewDest;
        protected System.Windows.Forms.ColumnHeader		w_columnDestName;
        protected System.Windows.Forms.Label			w_lblSource;
        protected System.Windows.Forms.Label			w_lblDest;
        protected System.Windows.Forms.Label			w_lblMapped;
        protected System.Windows.Forms.ColumnHeader		w_colDestName;
        protected System.Windows.Forms.Button           w_btnCreateColumn;
        protected System.Windows.Forms.Button           w_buttonToggleNames;
        protected System.Windows.Forms.Button           w_btnClearAll;

        /// <summary>
        /// Installed on the mappings list by the constructor; its column and direction are changed
        /// only by w_listViewMapings_ColumnClick.
        /// </summary>
        private PropertyMappingsControl.ListViewColumnSorter lvwColumnSorter;

        /// <summary>
        /// Row for one PropertyDescriptor in the source or destination list; the
        /// name-versus-display-name choice is fixed when the row is built, so toggling rebuilds
        /// rows rather than refreshing them.
        /// </summary>
        protected class ColumnListViewItem : ListViewItem
        {
            private PropertyDescriptor m_property;
            private bool m_bShowDisplayName;

            public ColumnListViewItem(PropertyDescriptor property, bool showdisplayname)
            {
                this.m_property = property;
                this.m_bShowDisplayName = showdisplayname;
                this.Refresh();
            }

            public PropertyDescriptor Property { get { return m_property; } }

            virtual public void Refresh()
            {
                // Clearing first means repeated calls leave only the item's own text, with no
                // leftover sub-items.
                this.SubItems.Clear();
                if (m_bShowDisplayName)
                {
                    this.Text = this.m_property.DisplayName;
								}
                else
                {
                    this.Text = this.m_property.Name;
							  }
            }
        }

        /// <summary>
        /// Row for one PropertyMapping: column 0 is the source, column 1 the destination. With
        /// display names on, the destination shows DestProperty.DisplayName when a DestProperty is
        /// set and DestString otherwise; with display names off it always shows DestString.
        /// </summary>
        protected class ColumnMappingListViewItem : ListViewItem
        {
            private PropertyMapping m_columnMapping;
            private bool m_bShowDisplayName;

            public ColumnMappingListViewItem(PropertyMapping mapping, bool showdisplayname)
            {
                this.m_columnMapping = mapping;
                this.m_bShowDisplayName = showdisplayname;
                this.Refresh();
            }

            public PropertyMapping PropertyMapping { get { return m_columnMapping; } }

            virtual public void Refresh()
            {
                // Without the clear, each Refresh would append another destination sub-item after
                // index 1, and the sorter reads the destination from index 1.
                this.SubItems.Clear();
                if (m_bShowDisplayName)
                {
                    this.Text = this.m_columnMapping.SourceProperty.DisplayName;
                    if (this.m_columnMapping.DestProperty != null)
                    {
                        this.SubItems.Add(this.m_columnMapping.DestProperty.DisplayName);
                    }
                    else
                    {
                        this.SubItems.Add(this.m_columnMapping.DestString);
                    }
                }
                else
                {
                    this.Text = this.m_columnMapping.SourceProperty.Name; ;
                    this.SubItems.Add(this.m_columnMapping.DestString);
                }
            }
        }





		/// <summary>
		/// Holds all mapping state; while it is null, UpdateUI leaves every list empty.
		/// </summary>
		protected Brabefen.Data.PropertyMapper m_propertyMapper;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Starts false, so Name is shown until the toggle button is pressed.
        /// </summary>
        private bool m_bShowDisplayName;

        public PropertyMappingsControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Must follow InitializeComponent, which creates w_listViewMapings.
            this.lvwColumnSorter = new PropertyMappingsControl.ListViewColumnSorter();
            this.w_listViewMapings.ListViewItemSorter = this.lvwColumnSorter;        
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer's container is disposed here; the child controls are handled by
            // base.Dispose.
            if( disposing )
            {
                if (components != null)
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
            this.w_contextMenuRightClick = new System.Windows.Forms.ContextMenu();
            this.w_btnMap = new System.Windows.Forms.Button();
            this.w_panelTop = new System.Windows.Forms.Panel();
            this.w_buttonToggleNames = new System.Windows.Forms.Button();
            this.w_btnCreateColumn = new System.Windows.Forms.Button();
            this.w_panelTopInner = new System.Windows.Forms.Panel();
            this.w_panelTopRight = new System.Windows.Forms.Panel();
            this.w_lblDest = new System.Windows.Forms.Label();
            this.w_listViewDest = new System.Windows.Forms.ListView();
            this.w_columnDestName = new System.Windows.Forms.ColumnHeader();
            this.w_splitterTopVert = new System.Windows.Forms.Splitter();
            this.w_panelTopLeft = new System.Windows.Forms.Panel();
            this.w_lblSource = new System.Windows.Forms.Label();
            this.w_listViewSource = new System.Windows.Forms.ListView();
            this.w_columnSourceName = new System.Windows.Forms.ColumnHeader();
            this.w_splitterHorriz = new System.Windows.Forms.Splitter();
            this.w_panelBottom = new System.Windows.Forms.Panel();
            this.w_btnClearAll = new System.Windows.Forms.Button();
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
            this.w_btnMap.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.w_btnMap.Location = new System.Drawing.Point(504, 24);
            this.w_btnMap.Name = "w_btnMap";
            this.w_btnMap.Size = new System.Drawing.Size(104, 23);
            this.w_btnMap.TabIndex = 22;
            this.w_btnMap.Text = "Map";
            this.w_btnMap.Click += new System.EventHandler(this.On_btnMap_Click);
            // 
            // w_panelTop
            // 
            this.w_panelTop.Controls.Add(this.w_buttonToggleNames);
            this.w_panelTop.Controls.Add(this.w_btnCreateColumn);
            this.w_panelTop.Controls.Add(this.w_panelTopInner);
            this.w_panelTop.Controls.Add(this.w_btnMap);
            this.w_panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.w_panelTop.Location = new System.Drawing.Point(0, 0);
            this.w_panelTop.Name = "w_panelTop";
            this.w_panelTop.Size = new System.Drawing.Size(616, 152);
            this.w_panelTop.TabIndex = 28;
            // 
            // w_buttonToggleNames
            // 
            this.w_buttonToggleNames.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.w_buttonToggleNames.Location = new System.Drawing.Point(504, 129);
            this.w_buttonToggleNames.Name = "w_buttonToggleNames";
            this.w_buttonToggleNames.Size = new System.Drawing.Size(104, 23);
            this.w_buttonToggleNames.TabIndex = 28;
            this.w_buttonToggleNames.Text = "Toggle Names";
            this.w_buttonToggleNames.UseVisualStyleBackColor = true;
            this.w_buttonToggleNames.Click += new System.EventHandler(this.w_buttonToggleNames_Click);
            // 
            // w_btnCreateColumn
            // 
            this.w_btnCreateColumn.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.w_btnCreateColumn.Location = new System.Drawing.Point(504, 53);
            this.w_btnCreateColumn.Name = "w_btnCreate";
            this.w_btnCreateColumn.Size = new System.Drawing.Size(104, 23);
            this.w_btnCreateColumn.TabIndex = 27;
            this.w_btnCreateColumn.Text = "New Column";
            this.w_btnCreateColumn.Click += new System.EventHandler(this.On_btnCreateColumn_Click);
            // 
            // w_panelTopInner
            // 
            this.w_panelTopInner.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_panelTopInner.Controls.Add(this.w_panelTopRight);
            this.w_panelTopInner.Controls.Add(this.w_splitterTopVert);
            this.w_panelTopInner.Controls.Add(this.w_panelTopLeft);
            this.w_panelTopInner.Location = new System.Drawing.Point(0, 0);
            this.w_panelTopInner.Name = "w_panelTopInner";
            this.w_panelTopInner.Size = new System.Drawing.Size(496, 152);
            this.w_panelTopInner.TabIndex = 26;
            // 
            // w_panelTopRight
            // 
            this.w_panelTopRight.Controls.Add(this.w_lblDest);
            this.w_panelTopRight.Controls.Add(this.w_listViewDest);
            this.w_panelTopRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_panelTopRight.Location = new System.Drawing.Point(251, 0);
            this.w_panelTopRight.Name = "w_panelTopRight";
            this.w_panelTopRight.Size = new System.Drawing.Size(245, 152);
            this.w_panelTopRight.TabIndex = 3;
            // 
            // w_lblDest
            // 
            this.w_lblDest.Location = new System.Drawing.Point(8, 8);
            this.w_lblDest.Name = "w_lblDest";
            this.w_lblDest.Size = new System.Drawing.Size(192, 16);
            this.w_lblDest.TabIndex = 27;
            this.w_lblDest.Text = "Destination";
            // 
            // w_listViewDest
            // 
            this.w_listViewDest.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_listViewDest.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.w_columnDestName});
            this.w_listViewDest.ContextMenu = this.w_contextMenuRightClick;
            this.w_listViewDest.HideSelection = false;
            this.w_listViewDest.Location = new System.Drawing.Point(1, 24);
            this.w_listViewDest.MultiSelect = false;
            this.w_listViewDest.Name = "w_listViewDest";
            this.w_listViewDest.Size = new System.Drawing.Size(239, 128);
            this.w_listViewDest.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.w_listViewDest.TabIndex = 26;
            this.w_listViewDest.UseCompatibleStateImageBehavior = false;
            this.w_listViewDest.View = System.Windows.Forms.View.Details;
            this.w_listViewDest.SelectedIndexChanged += new System.EventHandler(this.On_listViewDest_SelectedIndexChanged);
            // 
            // w_columnDestName
            // 
            this.w_columnDestName.Text = "Property";
            this.w_columnDestName.Width = 214;
            // 
            // w_splitterTopVert
            // 
            this.w_splitterTopVert.Location = new System.Drawing.Point(248, 0);
            this.w_splitterTopVert.Name = "w_splitterTopVert";
            this.w_splitterTopVert.Size = new System.Drawing.Size(3, 152);
            this.w_splitterTopVert.TabIndex = 2;
            this.w_splitterTopVert.TabStop = false;
            // 
            // w_panelTopLeft
            // 
            this.w_panelTopLeft.Controls.Add(this.w_lblSource);
            this.w_panelTopLeft.Controls.Add(this.w_listViewSource);
            this.w_panelTopLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.w_panelTopLeft.Location = new System.Drawing.Point(0, 0);
            this.w_panelTopLeft.Name = "w_panelTopLeft";
            this.w_panelTopLeft.Size = new System.Drawing.Size(248, 152);
            this.w_panelTopLeft.TabIndex = 0;
            // 
            // w_lblSource
            // 
            this.w_lblSource.Location = new System.Drawing.Point(16, 8);
            this.w_lblSource.Name = "w_lblSource";
            this.w_lblSource.Size = new System.Drawing.Size(280, 16);
            this.w_lblSource.TabIndex = 8;
            this.w_lblSource.Text = "Source";
            // 
            // w_listViewSource
            // 
            this.w_listViewSource.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_listViewSource.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.w_columnSourceName});
            this.w_listViewSource.ContextMenu = this.w_contextMenuRightClick;
            this.w_listViewSource.HideSelection = false;
            this.w_listViewSource.Location = new System.Drawing.Point(8, 24);
            this.w_listViewSource.MultiSelect = false;
            this.w_listViewSource.Name = "w_listViewSource";
            this.w_listViewSource.Size = new System.Drawing.Size(240, 128);
            this.w_listViewSource.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.w_listViewSource.TabIndex = 7;
            this.w_listViewSource.UseCompatibleStateImageBehavior = false;
            this.w_listViewSource.View = System.Windows.Forms.View.Details;
            this.w_listViewSource.SelectedIndexChanged += new System.EventHandler(this.On_listViewSource_SelectedIndexChanged);
            // 
            // w_columnSourceName
            // 
            this.w_columnSourceName.Text = "Property";
            this.w_columnSourceName.Width = 214;
            // 
            // w_splitterHorriz
            // 
            this.w_splitterHorriz.Dock = System.Windows.Forms.DockStyle.Top;
            this.w_splitterHorriz.Location = new System.Drawing.Point(0, 152);
            this.w_splitterHorriz.Name = "w_splitterHorriz";
            this.w_splitterHorriz.Size = new System.Drawing.Size(616, 3);
            this.w_splitterHorriz.TabIndex = 30;
            this.w_splitterHorriz.TabStop = false;
            // 
            // w_panelBottom
            // 
            this.w_panelBottom.Controls.Add(this.w_btnClearAll);
            this.w_panelBottom.Controls.Add(this.w_lblMapped);
            this.w_panelBottom.Controls.Add(this.w_listViewMapings);
            this.w_panelBottom.Controls.Add(this.w_btnUnMap);
            this.w_panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_panelBottom.Location = new System.Drawing.Point(0, 155);
            this.w_panelBottom.Name = "w_panelBottom";
            this.w_panelBottom.Size = new System.Drawing.Size(616, 189);
            this.w_panelBottom.TabIndex = 31;
            // 
            // w_btnClearAll
            // 
            this.w_btnClearAll.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.w_btnClearAll.Location = new System.Drawing.Point(504, 53);
            this.w_btnClearAll.Name = "w_btnClearAll";
            this.w_btnClearAll.Size = new System.Drawing.Size(104, 23);
            this.w_btnClearAll.TabIndex = 29;
            this.w_btnClearAll.Text = "Clear All Mappings";
            this.w_btnClearAll.Click += new System.EventHandler(this.w_btnClearAll_Click);
            // 
            // w_lblMapped
            // 
            this.w_lblMapped.Location = new System.Drawing.Point(16, 8);
            this.w_lblMapped.Name = "w_lblMapped";
            this.w_lblMapped.Size = new System.Drawing.Size(192, 16);
            this.w_lblMapped.TabIndex = 28;
            this.w_lblMapped.Text = "Current Mappings";
            // 
            // w_listViewMapings
            // 
            this.w_listViewMapings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_listViewMapings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.w_colSourceName,
            this.w_colDestName});
            this.w_listViewMapings.ContextMenu = this.w_contextMenuRightClick;
            this.w_listViewMapings.FullRowSelect = true;
            this.w_listViewMapings.HideSelection = false;
            this.w_listViewMapings.Location = new System.Drawing.Point(8, 24);
            this.w_listViewMapings.Name = "w_listViewMapings";
            this.w_listViewMapings.Size = new System.Drawing.Size(488, 160);
            this.w_listViewMapings.TabIndex = 27;
            this.w_listViewMapings.UseCompatibleStateImageBehavior = false;
            this.w_listViewMapings.View = System.Windows.Forms.View.Details;
            this.w_listViewMapings.SelectedIndexChanged += new System.EventHandler(this.On_listViewMapings_SelectedIndexChanged);
            this.w_listViewMapings.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.w_listViewMapings_ColumnClick);
            // 
            // w_colSourceName
            // 
            this.w_colSourceName.Text = "Source";
            this.w_colSourceName.Width = 240;
            // 
            // w_colDestName
            // 
            this.w_colDestName.Text = "Destination";
            this.w_colDestName.Width = 244;
            // 
            // w_btnUnMap
            // 
            this.w_btnUnMap.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.w_btnUnMap.Location = new System.Drawing.Point(504, 24);
            this.w_btnUnMap.Name = "w_btnUnMap";
            this.w_btnUnMap.Size = new System.Drawing.Size(104, 23);
            this.w_btnUnMap.TabIndex = 23;
            this.w_btnUnMap.Text = "Un Map";
            this.w_btnUnMap.Click += new System.EventHandler(this.On_btnUnMap_Click);
            // 
            // PropertyMappingsControl
            // 
            this.Controls.Add(this.w_panelBottom);
            this.Controls.Add(this.w_splitterHorriz);
            this.Controls.Add(this.w_panelTop);
            this.Name = "PropertyMappingsControl";
            this.Size = new System.Drawing.Size(616, 344);
            this.w_panelTop.ResumeLayout(false);
            this.w_panelTopInner.ResumeLayout(false);
            this.w_panelTopRight.ResumeLayout(false);
            this.w_panelTopLeft.ResumeLayout(false);
            this.w_panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The PropertyMapper object that contains the state of this control
        /// </summary>
		public Brabefen.Data.PropertyMapper PropertyMapper
		{
			get { return m_propertyMapper; }
			set
			{
				// Replacing the mapper rebuilds all three lists; assigning null empties them.
				m_propertyMapper = value;
				this.UpdateUI();
			}
		}

		/// <summary>
		/// Gets whether the interface is currently showing the display name of the column as
		/// oppOsed to the name.
		/// </summary>
		public bool ShowDisplayName
		{
			get { return m_bShowDisplayName; }
		}

		/// <summary>
		/// Sets whether the interface currently has the ability to create new column mappings.
		/// </summary>
		public bool ShowCreateNewButton
		{
			// Hiding or showing the button also triggers a full rebuild, which clears the list
			// selections.
			set { this.w_btnCreateColumn.Visible = value; this.UpdateUI(); }
		}

		/// <summary>
		/// Updates the UI in response to a change in the mappings
		/// </summary>
		public virtual void UpdateUI(int index)
		{
			// Partial refresh used after Map: the source list is kept, and the destination row at
			// index is removed before the null check, so a just-mapped destination disappears at
			// once. Passing -1 removes nothing. For example, mapping to the third destination row
			// passes 2, and that row is dropped.
			this.w_listViewMapings.Items.Clear();

			if(index != -1)
				this.w_listViewDest.Items.RemoveAt(index);
			
			if(this.m_propertyMapper == null) 
				return;

			// Deselecting here leaves Map disabled after a mapping, since UpdateButtonState needs
			// one selection in each list.
			foreach(ListViewItem lvi in this.w_listViewDest.Items)
			{
				if (lvi.Selected)
					lvi.Selected = false;
			}

			foreach(ListViewItem lvi in this.w_listViewSource.Items)
			{
				if (lvi.Selected)
					lvi.Selected = false;
			}

			if(this.m_propertyMapper.MappedProperties != null)
			{
				foreach(Brabefen.Data.PropertyMapping cm in this.m_propertyMapper.MappedProperties)
				{
					ListViewItem lvi = this.w_listViewMapings.Items.Add(
						new ColumnMappingListViewItem(cm, this.ShowDisplayName));
					// Mappings whose Valid is false are drawn in red; the rest keep the default
					// colour.
					if(!cm.Valid)
						lvi.ForeColor = Color.Red;
				}
			}

			this.w_listViewMapings.Sorting = SortOrder.Ascending;

			this.UpdateButtonState();
		}

		/// <summary>
		/// Updates the UI in response to a change in the PropertyMapper
		/// </summary>
		public virtual void UpdateUI()
		{
			// Full rebuild: all three lists are refilled from the mapper, so destinations that are
			// already mapped are listed again, unlike after UpdateUI(int). A null collection
			// leaves its list empty.
			this.w_listViewSource.Items.Clear();
			this.w_listViewDest.Items.Clear();
			this.w_listViewMapings.Items.Clear();
			
			if(this.m_propertyMapper == null) 
				return;
			
			if(this.m_propertyMapper.SourceProperties != null)
			{
				foreach(PropertyDescriptor pd in this.m_propertyMapper.SourceProperties)
				{
					this.w_listViewSource.Items.Add(
						new ColumnListViewItem(pd, this.ShowDisplayName));
				}
			}

			if(this.m_propertyMapper.DestinationProperties != null)
			{
				foreach(PropertyDescriptor pd in this.m_propertyMapper.DestinationProperties)
				{
					this.w_listViewDest.Items.Add(
						new ColumnListViewItem(pd, this.ShowDisplayName));
				}
			}

			if(this.m_propertyMapper.MappedProperties != null)
			{
				foreach(Brabefen.Data.PropertyMapping cm in this.m_propertyMapper.MappedProperties)
				{
					ListViewItem lvi = this.w_listViewMapings.Items.Add(
						new ColumnMappingListViewItem(cm, this.ShowDisplayName));
					if(!cm.Valid)
						lvi.ForeColor = Color.Red;
				}
			}

			this.w_listViewMapings.Sorting = SortOrder.Ascending;
			
			this.UpdateButtonState();
		}

		/// <summary>
		/// Updates the enabled state of the buttons on the form
		/// </summary>
		virtual protected void UpdateButtonState()
		{
			// Map needs exactly one source and one destination selected; both lists have
			// MultiSelect off, so each count is 0 or 1. New Column also needs a non-null
			// PropertyMapper.Destination. Un Map accepts any number of selected mappings.
			this.w_btnMap.Enabled = 
				this.w_listViewSource.SelectedIndices.Count == 1 &&
				this.w_listViewDest.SelectedIndices.Count == 1;
			this.w_btnCreateColumn.Enabled = 
				this.w_listViewSource.SelectedIndices.Count > 0 && 
				this.PropertyMapper.Destination != null;
			this.w_btnUnMap.Enabled = 
				this.w_listViewMapings.SelectedIndices.Count > 0;
		}

		/// <summary>
		/// Click event handler for the Map button
		/// </summary>
		virtual protected void On_btnMap_Click(object sender, System.EventArgs e)
		{
			// Indexing [0] relies on the Map button being enabled only when each list has exactly
			// one selected row.
			ColumnListViewItem srcItem = (ColumnListViewItem)this.w_listViewSource.SelectedItems[0];
			ColumnListViewItem destItem = (ColumnListViewItem)this.w_listViewDest.SelectedItems[0];

			foreach(PropertyMapping cm in this.PropertyMapper.MappedProperties)
			{
				// Mappings that create a new destination are skipped in this check. Any other
				// mapping clashes when its destination Name equals the selected one; for example,
				// an existing X to Total mapping blocks mapping Y to Total.
				if(!cm.CreateDestination && cm.DestProperty.Name == destItem.Property.Name)
				{
					MessageBox.Show("There is already a column mapping for the selected destination "+
						"column.", "Column Already Mapped", MessageBoxButtons.OK, 
						MessageBoxIcon.Asterisk);
					return;
				}
			}

			Type t1 = srcItem.Property.PropertyType;
			Type t2 = destItem.Property.PropertyType;

			bool b1 = true;
			// Only a string source into a decimal destination counts as a mismatch; every other
			// pair, such as int to string, is accepted without a prompt.
			if (t1 == typeof(string) && t2 == typeof(decimal))
				b1 = false;

			if(!b1)
			{
				DialogResult r = MessageBox.Show("Warning: The types of the source and destination "+
					"columns do not match. ("+t1.ToString()+" -> "+t2.ToString()+") Mapping between "+
					"these columns may cause problems.", "Different Column Types", 
					MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

				// Any answer other than OK leaves MappedProperties unchanged.
				if(r != DialogResult.OK) 
					return; // the user clicked on cancel
			}

			// Create the mapping
			PropertyMapping m = new PropertyMapping();
			m.SourceProperty = srcItem.Property;
			m.DestProperty = destItem.Property;
			
			this.PropertyMapper.MappedProperties.Add(m);

			// The Add event carries the whole mapper, not the new mapping, and is raised before
			// the lists are refreshed.
			this.FireMappingsChanged(CollectionChangeAction.Add);
			
			// Removes only the mapped destination row and rebuilds the mappings list; the source
			// list and its rows stay in place.
			this.UpdateUI(destItem.Index);
		}

		/// <summary>
		/// Click event handler for the UnMap button
		/// </summary>
		virtual protected void On_btnUnMap_Click(object sender, System.EventArgs e)
		{
			// Each selected row is removed by its PropertyMapping object, so several mappings can
			// go in one click.
			foreach(ColumnMappingListViewItem item in this.w_listViewMapings.SelectedItems)
			{
				this.PropertyMapper.MappedProperties.Remove(item.PropertyMapping);
			}

			// A single Remove event is raised however many mappings were removed. The full rebuild
			// then lists the freed destinations again.
			this.FireMappingsChanged(CollectionChangeAction.Remove);
			this.UpdateUI();
		}

		/// <summary>
		/// Click event handler for the New Column button
		/// </summary>
		virtual protected void On_btnCreateColumn_Click(object sender, System.EventArgs e)
		{
			// A second guard: the button can be enabled with a source selected even when Map is
			// not.
			if(this.w_listViewSource.SelectedItems.Count != 1)
			{
				MessageBox.Show("There must be one source column selected.", 
					"Select Source Column", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			ColumnListViewItem item = (ColumnListViewItem)this.w_listViewSource.SelectedItems[0];

			// The names already taken are the display names of every listed or mapped destination
			// plus the names of pending new columns. The dialog is given this list along with the
			// source's display name.
			List<string> existing = new List<string>();
			foreach(ColumnListViewItem item2 in this.w_listViewDest.Items)
			{
				existing.Add(item2.Property.DisplayName);
			}
			// Example: destination rows Amount and Date plus a pending new column Notes give
			// Amount, Date, Notes. A mapped destination whose display name is already in the list
			// is not added twice, but NewDestName values are added without that check.
			foreach(PropertyMapping cm in m_propertyMapper.MappedProperties)
			{
				if(cm.CreateDestination)
				{
					existing.Add(cm.NewDestName);
				}
				else if(cm.DestProperty != null && !existing.Contains(cm.DestProperty.DisplayName))
				{
					existing.Add(cm.DestProperty.DisplayName);
				}
			}

			CreateListColumnDialog ccd = new CreateListColumnDialog(
				item.Property.DisplayName,  existing );
			// Only an OK result goes on. The dialog's ColumnName becomes the new destination name.
			ccd.ShowDialog();
			if(ccd.DialogResult != DialogResult.OK) 
				return;

			// This mapping has no DestProperty, so in display-name mode its row falls back to
			// DestString, and Map's duplicate check skips it.
			PropertyMapping cm2 = new PropertyMapping();
			cm2.SourceProperty = item.Property;
			cm2.CreateDestination = true;
			cm2.NewDestName = ccd.ColumnName;
			this.m_propertyMapper.MappedProperties.Add(cm2);
			// The mapping is added and the lists rebuilt without a call to FireMappingsChanged.
			this.UpdateUI();
		}

		private void On_listViewSource_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Each of the three list views calls UpdateButtonState when its selection changes.
			this.UpdateButtonState();
		}

		private void On_listViewDest_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.UpdateButtonState();
		}

		private void On_listViewMapings_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.UpdateButtonState();
		}

		private void On_listViewSource_ItemCheck(object sender, ItemCheckEventArgs e)
		{

		}

		public event CollectionChangeEventHandler MappingsChanged;
		/// <summary>
		/// The event argument's element is the PropertyMapper itself, and nothing is raised when
		/// there are no subscribers.
		/// </summary>
		protected void FireMappingsChanged(CollectionChangeAction changeAction)
		{
			if(this.MappingsChanged != null)
			{
				this.MappingsChanged(this, new CollectionChangeEventArgs(
					changeAction, this.PropertyMapper));
			}
		}

        private void w_buttonToggleNames_Click(object sender, EventArgs e)
        {
            // Rows capture the flag when they are built, so a full rebuild is needed for the
            // change to show; it also clears selections.
            this.m_bShowDisplayName = !this.m_bShowDisplayName;
            this.UpdateUI();
        }

        private void w_btnClearAll_Click(object sender, EventArgs e)
        {
            // Empties every mapping, including pending new columns. The rebuild then lists all
            // destinations again; no MappingsChanged event is raised.
            this.PropertyMapper.MappedProperties.Clear();
            this.UpdateUI();
        }

        /// <summary>
        /// Class that is used to track and manage the 
        /// sorting of a ListView control
        /// </summary>
        public class ListViewColumnSorter : IComparer
        {

            /// <summary>
            /// Index into each row's SubItems; the mapping rows have two, so 0 is the source and 1
            /// the destination.
            /// </summary>
            private int ColumnToSort; // Specifies the column to be sorted
            // Specifies the order in which to sort (i.e. 'Ascending').
            private SortOrder OrderOfSort;

            // Case insensitive comparer object
            private CaseInsensitiveComparer ObjectCompare;

            /// <summary>
            /// Class constructor to initalize the ColumnToSort to zero
            /// or use when clicking the column header control.
            /// </summary>
            public ListViewColumnSorter()
            {
                // Initialize the column to '0'
                this.ColumnToSort = 0;

                // Initialize the sort order to 'none'
                this.OrderOfSort = SortOrder.None;

                // Initialize the CaseInsensitiveComparer object
                this.ObjectCompare = new CaseInsensitiveComparer();
            }

            /// <summary>
            /// This method is inherited from the IComparer interface.
            /// uses the compare method of the String
            /// to test the specified column and return the result based on the setting
            /// of this.OrderOfSort.
            /// </summary>
            /// <param name="x">x</param>
            /// <param name="y">y</param>
            /// <returns>result of comparison</returns>
            public int Compare(object x, object y)
            {
                // Compares the text of sub-item ColumnToSort ignoring case. For example, amount vs
                // Balance compares negative, so amount sorts first when ascending and last when
                // descending. With Order None every pair compares equal, so the order is left as
                // is.
                int compareResult;
                ListViewItem listviewX, listviewY;

                // Cast the objects to be compared to ListViewItem objects
                listviewX = (ListViewItem)x;
                listviewY = (ListViewItem)y;

                // Compare the two items
                compareResult = ObjectCompare.Compare(
                    listviewX.SubItems[ColumnToSort].Text,
                    listviewY.SubItems[ColumnToSort].Text);

                // Calculate correct return value based on object comparison
                if (OrderOfSort == SortOrder.Ascending)
                {
                    return compareResult;
                }
                else if (OrderOfSort == SortOrder.Descending)
                {
                    return (-compareResult);
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Gets or sets the number of the column to be sorted.
            /// </summary>
            public int SortColumn
            {
                set
                {

                    ColumnToSort = value;
                }
                get
                {

                    return ColumnToSort;
                }
            }

            /// <summary>
            /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
            /// </summary>
            public SortOrder Order
            {
                set
                {

                    OrderOfSort = value;
                }
                get
                {

                    return OrderOfSort;
                }
            }
        }

        private void w_listViewMapings_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == this.lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (this.lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    // A repeat click on the current column flips the direction. The initial Order
                    // is None, so the first click on column 0 goes to the else branch and sorts
                    // ascending rather than descending.
                    this.lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    this.lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                this.lvwColumnSorter.SortColumn = e.Column;
                this.lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            this.w_listViewMapings.Sort();
        }
	}
}
