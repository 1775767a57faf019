/*
 * A modal options dialog that edits an SPCopyListOptions object for copying items from a source
 * SPList into a destination node. The caller builds it with the source and destination, assigns
 * Options, which pushes the stored values into the controls through UpdateUI, then shows the form.
 * On OK, SaveUI writes the control states back into that same options object. The Map Columns,
 * Edit Column Filter and web part "..." buttons open child dialogs that change m_options or the
 * web part operation directly, and UpdateUIText bolds a button while its setting is non-empty.
 * Options must be assigned before the form is shown, since UpdateUI, SaveUI, UpdateUIText and the
 * button handlers use m_options without a null check.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Brabefen;
using Brabefen.Data;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyItemsOptionsDialog : System.Windows.Forms.Form
	{
		private SPCopyListOptions m_options;
		private Brabefen.SharePoint.SPList m_sourceList;
		private Brabefen.SharePoint.SPNode m_destinationContainer;
        /// <summary>
        /// Each dialog starts with its own operation object. The web part checkbox handler sets its
        /// CopyWebPart flag, and SaveUI hands the object to the options.
        /// </summary>
        private SPCopyWebPartPageOperation m_CopyWebPartPageOperation = new SPCopyWebPartPageOperation();
		private System.Windows.Forms.Button w_btnOK;
		private System.Windows.Forms.Button w_btnCancel;
		private System.Windows.Forms.Button w_btnAdvanced;
		private System.Windows.Forms.CheckBox w_cbHaltOnError;
		private System.Windows.Forms.CheckBox w_cbVersions;
		private System.Windows.Forms.RadioButton w_rbAppend;
		private System.Windows.Forms.RadioButton w_rbMap;
		private System.Windows.Forms.CheckBox w_cbCopyNewAndUpdated;
        private System.Windows.Forms.CheckBox w_cbCompareColumns;
        private System.Windows.Forms.CheckBox w_cbCopyWebParts;
        private Button w_btnWebpartOptions;
        private System.ComponentModel.Container components;
        private Button w_bEditColumnFilter;

		/// <summary>
		/// Throws a plain Exception if either argument is null, so UpdateUI always takes its normal
		/// branch.
		/// </summary>
		public SPCopyItemsOptionsDialog(Brabefen.SharePoint.SPList sourceList, Brabefen.SharePoint.SPNode destContainer) 
		{
			if(sourceList == null)
			{
                throw new Exception("Source list does not exist");
			}
			if(destContainer == null)
			{
                throw new Exception("Destination list does not exist");
			}
			m_sourceList = sourceList;
			m_destinationContainer = destContainer;
			InitializeComponent();
		}

        /// <summary>
        /// When bIgnoreSafeties is true, nulls are accepted. UpdateUI then takes its fallback
        /// branch, which clears the version, halt and compare boxes.
        /// </summary>
        public SPCopyItemsOptionsDialog(Brabefen.SharePoint.SPList sourceList, Brabefen.SharePoint.SPNode destContainer, bool bIgnoreSafeties)
        {
            if (!bIgnoreSafeties)
            {
                if (sourceList == null)
                {
                    throw new Exception("Source list does not exist");
                }
                if (destContainer == null)
                {
                    throw new Exception("Destination list does not exist");
                }
            }
            m_sourceList = sourceList;
            m_destinationContainer = destContainer;
            InitializeComponent();
        }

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

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPCopyItemsOptionsDialog));
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnAdvanced = new System.Windows.Forms.Button();
            this.w_cbHaltOnError = new System.Windows.Forms.CheckBox();
            this.w_cbVersions = new System.Windows.Forms.CheckBox();
            this.w_rbAppend = new System.Windows.Forms.RadioButton();
            this.w_rbMap = new System.Windows.Forms.RadioButton();
            this.w_cbCopyNewAndUpdated = new System.Windows.Forms.CheckBox();
            this.w_cbCompareColumns = new System.Windows.Forms.CheckBox();
            this.w_cbCopyWebParts = new System.Windows.Forms.CheckBox();
            this.w_btnWebpartOptions = new System.Windows.Forms.Button();
            this.w_bEditColumnFilter = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(240, 110);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(72, 24);
            this.w_btnOK.TabIndex = 1;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.Click += new System.EventHandler(this.On_OK);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(320, 110);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(64, 23);
            this.w_btnCancel.TabIndex = 2;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.Click += new System.EventHandler(this.On_Cancel);
            // 
            // w_btnAdvanced
            // 
            this.w_btnAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnAdvanced.Location = new System.Drawing.Point(19, 110);
            this.w_btnAdvanced.Name = "w_btnAdvanced";
            this.w_btnAdvanced.Size = new System.Drawing.Size(88, 23);
            this.w_btnAdvanced.TabIndex = 3;
            this.w_btnAdvanced.Text = "Map Columns";
            this.w_btnAdvanced.Click += new System.EventHandler(this.On_AdvancedClick);
            // 
            // w_cbHaltOnError
            // 
            this.w_cbHaltOnError.Location = new System.Drawing.Point(19, 38);
            this.w_cbHaltOnError.Name = "w_cbHaltOnError";
            this.w_cbHaltOnError.Size = new System.Drawing.Size(104, 24);
            this.w_cbHaltOnError.TabIndex = 17;
            this.w_cbHaltOnError.Text = "Halt on Error";
            // 
            // w_cbVersions
            // 
            this.w_cbVersions.Location = new System.Drawing.Point(19, 17);
            this.w_cbVersions.Name = "w_cbVersions";
            this.w_cbVersions.Size = new System.Drawing.Size(112, 24);
            this.w_cbVersions.TabIndex = 14;
            this.w_cbVersions.Text = "Copy Versions";
            // 
            // w_rbAppend
            // 
            this.w_rbAppend.Location = new System.Drawing.Point(179, 17);
            this.w_rbAppend.Name = "w_rbAppend";
            this.w_rbAppend.Size = new System.Drawing.Size(177, 24);
            this.w_rbAppend.TabIndex = 18;
            this.w_rbAppend.TabStop = true;
            this.w_rbAppend.Text = "Append All Items to End of List";
            this.w_rbAppend.UseVisualStyleBackColor = true;
            // 
            // w_rbMap
            // 
            this.w_rbMap.Location = new System.Drawing.Point(179, 41);
            this.w_rbMap.Name = "w_rbMap";
            this.w_rbMap.Size = new System.Drawing.Size(177, 24);
            this.w_rbMap.TabIndex = 19;
            this.w_rbMap.TabStop = true;
            this.w_rbMap.Text = "Map Documents by File Name";
            this.w_rbMap.UseVisualStyleBackColor = true;
            this.w_rbMap.CheckedChanged += new System.EventHandler(this.On_Map_Checked);
            // 
            // w_cbCopyNewAndUpdated
            // 
            this.w_cbCopyNewAndUpdated.Location = new System.Drawing.Point(197, 65);
            this.w_cbCopyNewAndUpdated.Name = "w_cbCopyNewAndUpdated";
            this.w_cbCopyNewAndUpdated.Size = new System.Drawing.Size(198, 24);
            this.w_cbCopyNewAndUpdated.TabIndex = 20;
            this.w_cbCopyNewAndUpdated.Text = "Copy only new and updated items";
            // 
            // w_cbCompareColumns
            // 
            this.w_cbCompareColumns.Location = new System.Drawing.Point(19, 58);
            this.w_cbCompareColumns.Name = "w_cbCompareColumns";
            this.w_cbCompareColumns.Size = new System.Drawing.Size(154, 24);
            this.w_cbCompareColumns.TabIndex = 21;
            this.w_cbCompareColumns.Text = "Log Column Differences";
            this.w_cbCompareColumns.UseVisualStyleBackColor = true;
            // 
            // w_cbCopyWebParts
            // 
            this.w_cbCopyWebParts.Location = new System.Drawing.Point(19, 79);
            this.w_cbCopyWebParts.Name = "w_cbCopyWebParts";
            this.w_cbCopyWebParts.Size = new System.Drawing.Size(128, 24);
            this.w_cbCopyWebParts.TabIndex = 22;
            this.w_cbCopyWebParts.Text = "Copy Item Webparts";
            this.w_cbCopyWebParts.CheckedChanged += new System.EventHandler(this.w_cbCopyWebParts_CheckedChanged);
            // 
            // w_btnWebpartOptions
            // 
            this.w_btnWebpartOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnWebpartOptions.Enabled = false;
            this.w_btnWebpartOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnWebpartOptions.Location = new System.Drawing.Point(153, 82);
            this.w_btnWebpartOptions.Name = "w_btnWebpartOptions";
            this.w_btnWebpartOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnWebpartOptions.TabIndex = 35;
            this.w_btnWebpartOptions.Text = "...";
            this.w_btnWebpartOptions.Click += new System.EventHandler(this.w_btnWebpartOptions_Click);
            // 
            // w_bEditColumnFilter
            // 
            this.w_bEditColumnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_bEditColumnFilter.Location = new System.Drawing.Point(113, 110);
            this.w_bEditColumnFilter.Name = "w_bEditColumnFilter";
            this.w_bEditColumnFilter.Size = new System.Drawing.Size(111, 23);
            this.w_bEditColumnFilter.TabIndex = 36;
            this.w_bEditColumnFilter.Text = "Edit Column Filter";
            this.w_bEditColumnFilter.UseVisualStyleBackColor = true;
            this.w_bEditColumnFilter.Click += new System.EventHandler(this.w_bEditColumnFilter_Click);
            // 
            // SPCopyItemsOptionsDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(396, 146);
            this.ControlBox = false;
            this.Controls.Add(this.w_bEditColumnFilter);
            this.Controls.Add(this.w_btnWebpartOptions);
            this.Controls.Add(this.w_cbCopyWebParts);
            this.Controls.Add(this.w_cbCompareColumns);
            this.Controls.Add(this.w_cbCopyNewAndUpdated);
            this.Controls.Add(this.w_rbMap);
            this.Controls.Add(this.w_rbAppend);
            this.Controls.Add(this.w_cbHaltOnError);
            this.Controls.Add(this.w_cbVersions);
            this.Controls.Add(this.w_btnAdvanced);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(272, 130);
            this.Name = "SPCopyItemsOptionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Options";
            this.ResumeLayout(false);

		}

		#region Options

		/// <summary>
		/// The setter refreshes every control. SaveUI later writes into whatever object is held
		/// here, so the caller reads its results back from it.
		/// </summary>
		public SPCopyListOptions Options
		{
			get
			{
				return m_options;
			}
			set
			{
				m_options = value;
				UpdateUI();
			}
		}
        public SPCopyWebPartPageOperation CopyWebPartPageOperation
        {
            get { return m_CopyWebPartPageOperation; }
            set { m_CopyWebPartPageOperation = value; }
        }
        /// <summary>
        /// Setting a different value raises CheckedChanged, which also enables the options button
        /// and updates CopyWebPart.
        /// </summary>
        public bool CopyWebPartPage
        {
            get { return w_cbCopyWebParts.Checked; }
            set { w_cbCopyWebParts.Checked = value; }
        }

		public SPList SourceList
		{
			get 
			{
				return m_sourceList;
			}
		}

		public SPNode DestinationContainer
		{
			get
			{
				return m_destinationContainer;
			}
		}

		#endregion

		/// <summary>
		/// Copies option values into the controls, then enables only the choices that the source
		/// and destination list types allow.
		/// </summary>
		private void UpdateUI()
		{
			if(m_sourceList != null && m_destinationContainer != null)
			{
				w_cbVersions.Checked = m_options.CopyVersions;
				w_cbHaltOnError.Checked = m_options.HaltOnError;
                w_cbCompareColumns.Checked = m_options.CompareColumns;
                ListProperties listProperties = m_sourceList.Properties;
                // Copy Versions stays enabled only when all three conditions hold. Versioning must
                // be on. The list must not be DataSources, or the site version string must start
                // with "12". The extensions service must be running, or the list must be a
                // document library. For example, a versioned custom list on a site without the
                // service is disabled.
                w_cbVersions.Enabled = ((listProperties.EnableVersioning && ((m_sourceList.BaseType != ListType.DataSources) || (m_sourceList.ParentSite.SharePointVersion.StartsWith("12")))) && (m_sourceList.ParentSite.SPExtensionsServiceRunning || (m_sourceList.BaseType == ListType.DocumentLibrary)));
                w_cbCompareColumns.Enabled = true;

				// The cast assumes the destination node is an SPList.
				if(m_sourceList.BaseType == ListType.DocumentLibrary  &&
					((SPList)m_destinationContainer).BaseType == ListType.DocumentLibrary)
				{
					w_rbAppend.Enabled = true;
					w_rbMap.Enabled = true;
					// This box is disabled first. If the next lines change Map to checked,
					// On_Map_Checked runs and enables it again.
					w_cbCopyNewAndUpdated.Enabled = false;

					w_rbAppend.Checked = m_options.Append;
					w_rbMap.Checked = !m_options.Append;
					w_cbCopyNewAndUpdated.Checked = w_rbMap.Checked && m_options.CopyNewAndUpdated;
					
                    // In the library-to-library case, Copy Item Webparts is always switched on,
                    // whatever the stored CopyWebParts value is.
                    w_cbCopyWebParts.Enabled = true;
                    w_cbCopyWebParts.Checked = true;
				}
				else
				{
					// Any other pair of list types can only append, so the mapping choices are
					// forced off.
					w_rbAppend.Checked = true;
					w_rbAppend.Enabled = false;
					w_rbMap.Enabled = false;
					w_cbCopyNewAndUpdated.Enabled = false;
					w_cbCopyNewAndUpdated.Checked = false;
				}
			}
			else
			{
				// This branch is reached only through the constructor that skips the null checks.
				w_cbVersions.Enabled = true;
				w_cbHaltOnError.Enabled = true;
                w_cbCompareColumns.Enabled = false;

				w_cbVersions.Checked = false;
				w_cbHaltOnError.Checked = false;
                w_cbCompareColumns.Checked = false;
			}

			UpdateUIText();
		}

		/// <summary>
		/// Disabled boxes count as unchecked. PreserveIDs, OverWriteExisting, view copying and
		/// alert copying are always reset to false. The method always returns true, so On_OK always
		/// closes the form.
		/// </summary>
		private bool SaveUI()
		{
			m_options.HaltOnError = w_cbHaltOnError.Checked;
			m_options.CopyVersions = w_cbVersions.Checked && w_cbVersions.Enabled;

			m_options.PreserveIDs = false;
			m_options.OverWriteExisting = false;
			m_options.Append = w_rbAppend.Checked;
			// New-and-updated filtering is kept only when mapping by file name is chosen.
			m_options.CopyNewAndUpdated = w_cbCopyNewAndUpdated.Checked && w_rbMap.Checked;

			m_options.ViewOptions.CopyViews = false;
			m_options.ViewOptions.RemoveUnUsedViews = false;

			m_options.AlertOptions.CopyAlerts = false;

            m_options.CompareColumns = w_cbCompareColumns.Checked && w_cbCompareColumns.Enabled;
            m_options.CopyWebParts = w_cbCopyWebParts.Checked;
            m_options.CopyWebPartPageOperation = CopyWebPartPageOperation;

			return true;
		}

		/// <summary>
		/// Bolds each button whose setting holds at least one entry, so the user can see that a
		/// mapping or filter is active.
		/// </summary>
		private void UpdateUIText()
		{
			if(m_options.PropertyMapper != null && 
				m_options.PropertyMapper.MappedProperties != null &&
				m_options.PropertyMapper.MappedProperties.Count > 0)
			{
				Font newFont = new Font(w_btnAdvanced.Font , FontStyle.Bold);
				w_btnAdvanced.Font = newFont;
			}
			else
			{
				Font newFont = new Font(w_btnAdvanced.Font , FontStyle.Regular);
				w_btnAdvanced.Font = newFont;
			}

            if (m_options.IgnoreColumnNames != null && m_options.IgnoreColumnNames.Length > 0)
            {
                Font newFont = new Font(w_bEditColumnFilter.Font, FontStyle.Bold);
                w_bEditColumnFilter.Font = newFont;
            }
            else
            {
                Font newFont = new Font(w_bEditColumnFilter.Font, FontStyle.Regular);
                w_bEditColumnFilter.Font = newFont;
            }
		}

		private void On_Cancel(object sender, EventArgs e) 
		{
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		private void On_OK(object sender, EventArgs e) 
		{
			if(!SaveUI())
				return;
			this.DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Takes a snapshot of the mappings, then splits them by whether the source field still
		/// exists. For mappings that remain valid, it reconciles the destination side with the
		/// destination list's current fields before showing the mapping editor.
		/// </summary>
		private void On_AdvancedClick(object sender, EventArgs e)
		{
			PropertyMappingList currentMap = new PropertyMappingList();
			PropertyMappingList validMap = new PropertyMappingList();
			PropertyMappingList invalidMap = new PropertyMappingList();
			if(m_options.PropertyMapper != null)
			{
				foreach(PropertyMapping mapping in m_options.PropertyMapper.MappedProperties)
				{
					currentMap.Add(mapping);
				}
			}
			if(m_options.PropertyMapper != null)
			{
				foreach(PropertyMapping mapping in m_options.PropertyMapper.MappedProperties)
				{
					// When the source field is missing, the mapping is set aside. It is not shown
					// in the editor, but it is added back after OK.
					if(this.m_sourceList.Fields[mapping.SourceProperty.Name] == null)
					{
						invalidMap.Add(mapping);
						if(mapping.DestProperty == null)
						{
							mapping.CreateDestination = false;
						}
					}
					else
					{
						SPList destList = (SPList)this.m_destinationContainer;
						if(mapping.DestProperty == null)
						{
							// The last character of DestString is dropped before the lookup. For
							// example, a 6-character DestString is looked up by its first 5
							// characters.
							if(destList.Fields[mapping.DestString.Substring(0,mapping.DestString.Length - 1)] != null)
							{
								mapping.DestProperty = destList.Fields[mapping.DestString.Substring(0,mapping.DestString.Length - 1)];
								mapping.CreateDestination = false;
							}
							else
							{
								mapping.CreateDestination = true;
							}
						}
						else if(destList.Fields[mapping.DestProperty.Name] == null && !mapping.CreateDestination)
						{
							mapping.CreateDestination = true;
							mapping.NewDestName = mapping.DestProperty.Name;
							mapping.DestProperty = null;
						}
						else if(destList.Fields[mapping.DestProperty.Name] != null)
						{
							// Replaces the stored field with the destination list's current field
							// object and clears any pending new name.
							mapping.DestProperty = destList.Fields[mapping.DestProperty.Name];
							mapping.NewDestName = null;
							if(mapping.CreateDestination)
							{
								mapping.CreateDestination = false;
							}
						}
						validMap.Add(mapping);
					}
				}
			}

			SPPropertyMappingsDialog dlg = new SPPropertyMappingsDialog();
			if(m_options.PropertyMapper == null)
			{
				m_options.PropertyMapper = new PropertyMapperSP();
			}
			if(m_options.PropertyMapper.Source == null)
			{
				m_options.PropertyMapper.SetSource(m_sourceList);
			}
			if(m_options.PropertyMapper.Destination == null)
			{
				m_options.PropertyMapper.SetDestination( DestinationContainer);
			}
            // The editor sees only the valid mappings.
            m_options.PropertyMapper.MappedProperties.Clear();
            foreach(PropertyMapping mapping in validMap)
            {
                m_options.PropertyMapper.MappedProperties.Add(mapping);
            }
            dlg.PropertyMapper = m_options.PropertyMapper;

			DialogResult result = dlg.ShowDialog();
			// On cancel, the mapping list is restored from the snapshot. The snapshot holds the
			// same mapping objects, so the in-place reconciliation above remains.
			if(result != DialogResult.OK)
			{
				m_options.PropertyMapper.MappedProperties.Clear();
				foreach(PropertyMapping mapping in currentMap)
				{
					m_options.PropertyMapper.MappedProperties.Add(mapping);
				}	
				return;
			}
			// Adds the invalid mappings back so they are not lost when the editor's result
			// replaces the mapper.
			foreach(PropertyMapping mapping in invalidMap)
			{
				dlg.PropertyMapper.MappedProperties.Add(mapping);
			}
			m_options.PropertyMapper = dlg.PropertyMapper;
			UpdateUIText();
		}

		/// <summary>
		/// Copy only new and updated items is usable only while Map is both checked and enabled. It
		/// is cleared whenever it becomes disabled.
		/// </summary>
		private void On_Map_Checked(object sender, EventArgs e)
		{
			w_cbCopyNewAndUpdated.Enabled = w_rbMap.Checked && w_rbMap.Enabled;
			w_cbCopyNewAndUpdated.Checked = w_cbCopyNewAndUpdated.Checked && w_cbCopyNewAndUpdated.Enabled; 
		}

        /// <summary>
        /// Keeps the "..." button and the operation's CopyWebPart flag in step with the checkbox.
        /// </summary>
        private void w_cbCopyWebParts_CheckedChanged(object sender, EventArgs e)
        {
            w_btnWebpartOptions.Enabled = w_cbCopyWebParts.Checked;
            CopyWebPartPageOperation.CopyWebPart = w_cbCopyWebParts.Checked;
        }

        /// <summary>
        /// Only ExistingWebPartsAction is edited here. The settings round-trip through exported
        /// XML. If the ExistingWebPartsAction element is absent, the settings are imported
        /// unchanged.
        /// </summary>
        private void w_btnWebpartOptions_Click(object sender, EventArgs e)
        {
            SPCopyWebPartPageOptionsDialog oDlg = new SPCopyWebPartPageOptionsDialog();
            oDlg.ExistingWebPartsAction = CopyWebPartPageOperation.ExistingWebPartsAction;
            if (oDlg.ShowDialog() == DialogResult.OK)
            {
                string strSettings = CopyWebPartPageOperation.ExportSettings();
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(strSettings);
                XmlNode xNode = xDoc.DocumentElement;
                XmlNode xOption = xNode.SelectSingleNode("./ExistingWebPartsAction");
                if (xOption != null)
                    xOption.InnerText = oDlg.ExistingWebPartsAction.ToString();
                CopyWebPartPageOperation.ImportSettings(xNode);

            }
        }

        /// <summary>
        /// Replaces the ignored columns only on OK, then refreshes the button's bold state.
        /// </summary>
        private void w_bEditColumnFilter_Click(object sender, EventArgs e)
        {
            SPIgnoreColumnsSelectionDialog columnSelection = new SPIgnoreColumnsSelectionDialog(m_sourceList, m_options.IgnoreColumnNames);
            if (columnSelection.ShowDialog() == DialogResult.OK)
            {
                m_options.IgnoreColumnNames = columnSelection.ColumnsToIgnore;
                UpdateUIText();
            }
        }
    }
}
