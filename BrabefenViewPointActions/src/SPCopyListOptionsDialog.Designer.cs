using Brabefen.Licensing;
using Brabefen.SharePoint;
using Brabefen.Widgets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Summary description for SPCopyListOptionsDialog.
    /// </summary>
    public class SPCopyListOptionsDialog : Form
    {
        #region Member Variables
        private bool m_bRequireRename;
        private bool m_bCopyViewWebParts = true;
        private bool m_bRemoveUnUsedViews;
        private bool m_bDeleteExistingPermissions = true;
        private SPCopyWebPartPageOperation m_CopyWebPartPageOperation = new SPCopyWebPartPageOperation();
        private bool m_bFilterExcludes;
        private bool m_bFilterIngoresCase;
        private List<SPCopyListOptions.ItemFilter> m_filters = new List<SPCopyListOptions.ItemFilter>();
        private string[] m_ignoreColumns = new string[] { };
        private SPCopyListOptions m_options;
        private bool m_bAllowRename = true;
        private Button w_btnOK;
        private Button w_btnCancel;
        private Button w_btnAdvanced;
        private CheckBox w_cbHaltOnError;
        private CheckBox w_cbPreserveIDs;
        private CheckBox w_cbCopyViews;
        private CheckBox w_cbVersions;
        private Button w_btnViewOptions;
        private RadioButton w_radioButtonOverwrite;
        private RadioButton w_radioButtonPreserve;
        private CheckBox w_checkBoxCopyNewAndUpdated;
        private CheckBox w_checkBoxAppend;
        private Button w_btnPublishOptions;
        private CheckBox w_cbPublish;
        private CheckBox w_cbPermissions;
        private CheckBox w_cbRenameList;
        private SPList m_sourceList;
        private SPNode m_destinationContainer;
        private string m_sListOrFolder;
        private string m_newName;
        private readonly string DocLibIDPreserveWarning = "Document ID preservation is extremely slow and can have a negative impact on preformance.\n\nThis option is only necessary if a list with a look up field is pointing to the document library to be copied. Also note that this feature might not work correctly if the document library contains folders.";
        private CheckBox w_cbPreserveDocLibIDs;
        private CheckBox w_cbCopyItems;
        private bool m_bInitializing;
        private Button w_bEditItemFilter;
        private Button w_btnColumnFilter;
        private CheckBox w_cbCheckColumns;
        private CheckBox w_cbCopyWebParts;
        private Button w_btnWebpartOptions;
        private Button w_btnPermissionsOptions;
        private GroupBox w_gbItemCopyOptions;
        private GroupBox w_gbListCopyOptions;
        private GroupBox w_gbOtherOptions;
        private int m_iStartingHeight;
        private Container components;
        #endregion

        #region public bool RequireRename

        /// <summary>
        /// Gets or sets the require rename setting.
        /// </summary>
        /// <value>The current setting for require rename.</value>
        public bool RequireRename
        {
            get { return m_bRequireRename; }
            set { m_bRequireRename = value; }
        }

        #endregion

        #region public SPCopyListOptionsDialog(SPList sourceList, SPNode destContainer)
        /// <summary>
        /// Initializes a new instance of the <see cref="SPCopyListOptionsDialog"/> class.
        /// </summary>
        /// <param name="sourceList">The source list.</param>
        /// <param name="destContainer">The destination container.</param>
        /// <exception cref="Exception">Source list does not exist.</exception>
        /// <exception cref="Exception">Destination list does not exist.</exception>
        public SPCopyListOptionsDialog(SPList sourceList, SPNode destContainer)
        {

            if (sourceList == null)
                throw new Exception("Source list does not exist");
            if (destContainer == null)
                throw new Exception("Destination list does not exist");
            m_sourceList = sourceList;
            m_destinationContainer = destContainer;
            InitalizeComponents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPCopyListOptionsDialog"/> class.
        /// </summary>
        /// <param name="sourceList">The source list.</param>
        /// <param name="destContainer">The destination container.</param>
        /// <param name="bIgnoreSafeties">if set to <c>true</c> [b ignore safeties].</param>
        /// <exception cref="Exception">Source list does not exist.</exception>
        /// <exception cref="Exception">Destination list does not exist.</exception>
        public SPCopyListOptionsDialog(SPList sourceList, SPNode destContainer, bool bIgnoreSafeties)
        {
            if (!bIgnoreSafeties)
            {
                if (sourceList == null)
                    throw new Exception("Source list does not exist");
                if (destContainer == null)
                    throw new Exception("Destination list does not exist");
            }
            m_sourceList = sourceList;
            m_destinationContainer = destContainer;
            InitializeComponent();
            m_iStartingHeight = Height;
        }


        private void InitalizeComponents()
        {
            InitializeComponent();

            m_iStartingHeight = Height;
            if (m_sourceList is IFolder)
            {
                m_sListOrFolder = "folder";
                foreach (Control control in Controls)
                {
                    if (control is CheckBox)
                        ((CheckBox)control).Text = ((CheckBox)control).Text.Replace("list", "folder");
                    else if (control is RadioButton)
                        ((RadioButton)control).Text = ((RadioButton)control).Text.Replace("list", "folder");
                }
            }
            else
                m_sListOrFolder = "list";
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (SPCopyListOptionsDialog));
            this.w_btnOK = new Button();
            this.w_btnCancel = new Button();
            this.w_btnAdvanced = new Button();
            this.w_cbHaltOnError = new CheckBox();
            this.w_cbPreserveIDs = new CheckBox();
            this.w_cbCopyViews = new CheckBox();
            this.w_cbVersions = new CheckBox();
            this.w_btnViewOptions = new Button();
            this.w_radioButtonOverwrite = new RadioButton();
            this.w_radioButtonPreserve = new RadioButton();
            this.w_checkBoxCopyNewAndUpdated = new CheckBox();
            this.w_checkBoxAppend = new CheckBox();
            this.w_btnPublishOptions = new Button();
            this.w_cbPublish = new CheckBox();
            this.w_cbPermissions = new CheckBox();
            this.w_cbRenameList = new CheckBox();
            this.w_cbPreserveDocLibIDs = new CheckBox();
            this.w_cbCopyItems = new CheckBox();
            this.w_bEditItemFilter = new Button();
            this.w_btnColumnFilter = new Button();
            this.w_cbCheckColumns = new CheckBox();
            this.w_cbCopyWebParts = new CheckBox();
            this.w_btnWebpartOptions = new Button();
            this.w_btnPermissionsOptions = new Button();
            this.w_gbItemCopyOptions = new GroupBox();
            this.w_gbListCopyOptions = new GroupBox();
            this.w_gbOtherOptions = new GroupBox();
            this.w_gbItemCopyOptions.SuspendLayout();
            this.w_gbListCopyOptions.SuspendLayout();
            this.w_gbOtherOptions.SuspendLayout();
            this.SuspendLayout();
            //
            // w_btnOK
            //
            this.w_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.w_btnOK.Location = new Point(104, 470);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new Size(72, 23);
            this.w_btnOK.TabIndex = 1;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.Click += new EventHandler(this.On_OK);
            //
            // w_btnCancel
            //
            this.w_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.w_btnCancel.DialogResult = DialogResult.Cancel;
            this.w_btnCancel.Location = new Point(182, 470);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new Size(72, 23);
            this.w_btnCancel.TabIndex = 2;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.Click += new EventHandler(this.On_Cancel);
            //
            // w_btnAdvanced
            //
            this.w_btnAdvanced.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.w_btnAdvanced.Location = new Point(8, 497);
            this.w_btnAdvanced.Name = "w_btnAdvanced";
            this.w_btnAdvanced.Size = new Size(88, 23);
            this.w_btnAdvanced.TabIndex = 3;
            this.w_btnAdvanced.Text = "Advanced...";
            this.w_btnAdvanced.Visible = false;
            this.w_btnAdvanced.Click += new EventHandler(this.On_AdvancedClick);
            //
            // w_cbHaltOnError
            //
            this.w_cbHaltOnError.Location = new Point(6, 19);
            this.w_cbHaltOnError.Name = "w_cbHaltOnError";
            this.w_cbHaltOnError.Size = new Size(104, 20);
            this.w_cbHaltOnError.TabIndex = 17;
            this.w_cbHaltOnError.Text = "Halt on Error";
            //
            // w_cbPreserveIDs
            //
            this.w_cbPreserveIDs.Location = new Point(6, 88);
            this.w_cbPreserveIDs.Name = "w_cbPreserveIDs";
            this.w_cbPreserveIDs.Size = new Size(143, 24);
            this.w_cbPreserveIDs.TabIndex = 16;
            this.w_cbPreserveIDs.Text = "Preserve Item IDs";
            this.w_cbPreserveIDs.CheckedChanged += new EventHandler(this.w_cbPreserveIDs_CheckedChanged);
            //
            // w_cbCopyViews
            //
            this.w_cbCopyViews.Checked = true;
            this.w_cbCopyViews.CheckState = CheckState.Checked;
            this.w_cbCopyViews.Location = new Point(6, 19);
            this.w_cbCopyViews.Name = "w_cbCopyViews";
            this.w_cbCopyViews.Size = new Size(88, 24);
            this.w_cbCopyViews.TabIndex = 15;
            this.w_cbCopyViews.Text = "Copy Views";
            this.w_cbCopyViews.CheckedChanged += new EventHandler(this.w_cbCopyViews_CheckedChanged);
            //
            // w_cbVersions
            //
            this.w_cbVersions.Location = new Point(6, 42);
            this.w_cbVersions.Name = "w_cbVersions";
            this.w_cbVersions.Size = new Size(112, 24);
            this.w_cbVersions.TabIndex = 14;
            this.w_cbVersions.Text = "Copy Versions";
            //
            // w_btnViewOptions
            //
            this.w_btnViewOptions.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.w_btnViewOptions.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte) (0)));
            this.w_btnViewOptions.Location = new Point(212, 22);
            this.w_btnViewOptions.Name = "w_btnViewOptions";
            this.w_btnViewOptions.Size = new Size(24, 16);
            this.w_btnViewOptions.TabIndex = 19;
            this.w_btnViewOptions.Text = "...";
            this.w_btnViewOptions.Click += new EventHandler(this.On_btnViewOptions_Click);
            //
            // w_radioButtonOverwrite
            //
            this.w_radioButtonOverwrite.AutoSize = true;
            this.w_radioButtonOverwrite.Location = new Point(6, 88);
            this.w_radioButtonOverwrite.Name = "w_radioButtonOverwrite";
            this.w_radioButtonOverwrite.Size = new Size(128, 17);
            this.w_radioButtonOverwrite.TabIndex = 20;
            this.w_radioButtonOverwrite.TabStop = true;
            this.w_radioButtonOverwrite.Text = "Overwrite existing lists";
            this.w_radioButtonOverwrite.UseVisualStyleBackColor = true;
            //
            // w_radioButtonPreserve
            //
            this.w_radioButtonPreserve.AutoSize = true;
            this.w_radioButtonPreserve.Location = new Point(6, 111);
            this.w_radioButtonPreserve.Name = "w_radioButtonPreserve";
            this.w_radioButtonPreserve.Size = new Size(125, 17);
            this.w_radioButtonPreserve.TabIndex = 21;
            this.w_radioButtonPreserve.TabStop = true;
            this.w_radioButtonPreserve.Text = "Preserve existing lists";
            this.w_radioButtonPreserve.UseVisualStyleBackColor = true;
            this.w_radioButtonPreserve.CheckedChanged += new EventHandler(this.w_radioButtonPreserve_CheckedChanged);
            //
            // w_checkBoxCopyNewAndUpdated
            //
            this.w_checkBoxCopyNewAndUpdated.AutoSize = true;
            this.w_checkBoxCopyNewAndUpdated.Location = new Point(33, 134);
            this.w_checkBoxCopyNewAndUpdated.Name = "w_checkBoxCopyNewAndUpdated";
            this.w_checkBoxCopyNewAndUpdated.Size = new Size(185, 17);
            this.w_checkBoxCopyNewAndUpdated.TabIndex = 22;
            this.w_checkBoxCopyNewAndUpdated.Text = "Copy only new and updated items";
            this.w_checkBoxCopyNewAndUpdated.UseVisualStyleBackColor = true;
            //
            // w_checkBoxAppend
            //
            this.w_checkBoxAppend.AutoSize = true;
            this.w_checkBoxAppend.Location = new Point(33, 157);
            this.w_checkBoxAppend.Name = "w_checkBoxAppend";
            this.w_checkBoxAppend.Size = new Size(130, 17);
            this.w_checkBoxAppend.TabIndex = 23;
            this.w_checkBoxAppend.Text = "Append all items to list";
            this.w_checkBoxAppend.UseVisualStyleBackColor = true;
            //
            // w_btnPublishOptions
            //
            this.w_btnPublishOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.w_btnPublishOptions.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte) (0)));
            this.w_btnPublishOptions.Location = new Point(18, 466);
            this.w_btnPublishOptions.Name = "w_btnPublishOptions";
            this.w_btnPublishOptions.Size = new Size(24, 16);
            this.w_btnPublishOptions.TabIndex = 25;
            this.w_btnPublishOptions.Text = "...";
            this.w_btnPublishOptions.Click += new EventHandler(this.w_btnPublishOptions_Click);
            //
            // w_cbPublish
            //
            this.w_cbPublish.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.w_cbPublish.Checked = true;
            this.w_cbPublish.CheckState = CheckState.Checked;
            this.w_cbPublish.Location = new Point(102, 494);
            this.w_cbPublish.Name = "w_cbPublish";
            this.w_cbPublish.Size = new Size(59, 24);
            this.w_cbPublish.TabIndex = 24;
            this.w_cbPublish.Text = "Publish";
            this.w_cbPublish.CheckedChanged += new EventHandler(this.w_cbPublish_CheckedChanged);
            //
            // w_cbPermissions
            //
            this.w_cbPermissions.Location = new Point(6, 42);
            this.w_cbPermissions.Name = "w_cbPermissions";
            this.w_cbPermissions.Size = new Size(143, 24);
            this.w_cbPermissions.TabIndex = 26;
            this.w_cbPermissions.Text = "Copy List Permissions";
            this.w_cbPermissions.UseVisualStyleBackColor = true;
            this.w_cbPermissions.CheckedChanged += new EventHandler(this.On_Permissions_Checked);
            //
            // w_cbRenameList
            //
            this.w_cbRenameList.AutoEllipsis = true;
            this.w_cbRenameList.Location = new Point(6, 65);
            this.w_cbRenameList.Name = "w_cbRenameList";
            this.w_cbRenameList.Size = new Size(205, 24);
            this.w_cbRenameList.TabIndex = 27;
            this.w_cbRenameList.Text = "Rename list during copy";
            this.w_cbRenameList.UseVisualStyleBackColor = true;
            this.w_cbRenameList.CheckedChanged += new EventHandler(this.w_cbRenameList_CheckedChanged);
            //
            // w_cbPreserveDocLibIDs
            //
            this.w_cbPreserveDocLibIDs.Location = new Point(6, 111);
            this.w_cbPreserveDocLibIDs.Name = "w_cbPreserveDocLibIDs";
            this.w_cbPreserveDocLibIDs.Size = new Size(143, 24);
            this.w_cbPreserveDocLibIDs.TabIndex = 28;
            this.w_cbPreserveDocLibIDs.Text = "Preserve Document IDs";
            this.w_cbPreserveDocLibIDs.UseVisualStyleBackColor = true;
            this.w_cbPreserveDocLibIDs.CheckedChanged += new EventHandler(this.w_cbPreserveDocLibIDs_CheckedChanged);
            //
            // w_cbCopyItems
            //
            this.w_cbCopyItems.Location = new Point(6, 19);
            this.w_cbCopyItems.Name = "w_cbCopyItems";
            this.w_cbCopyItems.Size = new Size(112, 24);
            this.w_cbCopyItems.TabIndex = 29;
            this.w_cbCopyItems.Text = "Copy Items";
            this.w_cbCopyItems.CheckedChanged += new EventHandler(this.On_CopyItems_Checked);
            //
            // w_bEditItemFilter
            //
            this.w_bEditItemFilter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.w_bEditItemFilter.Location = new Point(6, 134);
            this.w_bEditItemFilter.Name = "w_bEditItemFilter";
            this.w_bEditItemFilter.Size = new Size(112, 23);
            this.w_bEditItemFilter.TabIndex = 30;
            this.w_bEditItemFilter.Text = "Edit item filter...";
            this.w_bEditItemFilter.UseVisualStyleBackColor = true;
            this.w_bEditItemFilter.Click += new EventHandler(this.w_bEditItemFilter_Click);
            //
            // w_btnColumnFilter
            //
            this.w_btnColumnFilter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.w_btnColumnFilter.Location = new Point(6, 203);
            this.w_btnColumnFilter.Name = "w_btnColumnFilter";
            this.w_btnColumnFilter.Size = new Size(112, 23);
            this.w_btnColumnFilter.TabIndex = 31;
            this.w_btnColumnFilter.Text = "Edit column filter...";
            this.w_btnColumnFilter.UseVisualStyleBackColor = true;
            this.w_btnColumnFilter.Click += new EventHandler(this.On_ColumnFilter_Clicked);
            //
            // w_cbCheckColumns
            //
            this.w_cbCheckColumns.AutoSize = true;
            this.w_cbCheckColumns.Location = new Point(33, 180);
            this.w_cbCheckColumns.Name = "w_cbCheckColumns";
            this.w_cbCheckColumns.Size = new Size(139, 17);
            this.w_cbCheckColumns.TabIndex = 32;
            this.w_cbCheckColumns.Text = "Log Column Differences";
            this.w_cbCheckColumns.UseVisualStyleBackColor = true;
            //
            // w_cbCopyWebParts
            //
            this.w_cbCopyWebParts.Location = new Point(6, 65);
            this.w_cbCopyWebParts.Name = "w_cbCopyWebParts";
            this.w_cbCopyWebParts.Size = new Size(126, 22);
            this.w_cbCopyWebParts.TabIndex = 33;
            this.w_cbCopyWebParts.Text = "Copy Item Webparts";
            this.w_cbCopyWebParts.CheckedChanged += new EventHandler(this.w_cbCopyWebParts_CheckedChanged);
            //
            // w_btnWebpartOptions
            //
            this.w_btnWebpartOptions.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.w_btnWebpartOptions.Enabled = false;
            this.w_btnWebpartOptions.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte) (0)));
            this.w_btnWebpartOptions.Location = new Point(212, 67);
            this.w_btnWebpartOptions.Name = "w_btnWebpartOptions";
            this.w_btnWebpartOptions.Size = new Size(24, 16);
            this.w_btnWebpartOptions.TabIndex = 34;
            this.w_btnWebpartOptions.Text = "...";
            this.w_btnWebpartOptions.Click += new EventHandler(this.w_btnWebpartOptions_Click);
            //
            // w_btnPermissionsOptions
            //
            this.w_btnPermissionsOptions.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.w_btnPermissionsOptions.Enabled = false;
            this.w_btnPermissionsOptions.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte) (0)));
            this.w_btnPermissionsOptions.Location = new Point(212, 45);
            this.w_btnPermissionsOptions.Name = "w_btnPermissionsOptions";
            this.w_btnPermissionsOptions.Size = new Size(24, 16);
            this.w_btnPermissionsOptions.TabIndex = 48;
            this.w_btnPermissionsOptions.Text = "...";
            this.w_btnPermissionsOptions.Click += new EventHandler(this.On_PermissionsOptions_Clicked);
            //
            // w_gbItemCopyOptions
            //
            this.w_gbItemCopyOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.w_gbItemCopyOptions.Controls.Add(this.w_cbCopyItems);
            this.w_gbItemCopyOptions.Controls.Add(this.w_cbVersions);
            this.w_gbItemCopyOptions.Controls.Add(this.w_btnWebpartOptions);
            this.w_gbItemCopyOptions.Controls.Add(this.w_cbCopyWebParts);
            this.w_gbItemCopyOptions.Controls.Add(this.w_bEditItemFilter);
            this.w_gbItemCopyOptions.Controls.Add(this.w_cbPreserveIDs);
            this.w_gbItemCopyOptions.Controls.Add(this.w_cbPreserveDocLibIDs);
            this.w_gbItemCopyOptions.Location = new Point(12, 250);
            this.w_gbItemCopyOptions.Name = "w_gbItemCopyOptions";
            this.w_gbItemCopyOptions.Size = new Size(242, 163);
            this.w_gbItemCopyOptions.TabIndex = 49;
            this.w_gbItemCopyOptions.TabStop = false;
            this.w_gbItemCopyOptions.Text = "Item Options";
            //
            // w_gbListCopyOptions
            //
            this.w_gbListCopyOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.w_gbListCopyOptions.Controls.Add(this.w_cbCopyViews);
            this.w_gbListCopyOptions.Controls.Add(this.w_btnViewOptions);
            this.w_gbListCopyOptions.Controls.Add(this.w_btnColumnFilter);
            this.w_gbListCopyOptions.Controls.Add(this.w_cbCheckColumns);
            this.w_gbListCopyOptions.Controls.Add(this.w_btnPermissionsOptions);
            this.w_gbListCopyOptions.Controls.Add(this.w_cbRenameList);
            this.w_gbListCopyOptions.Controls.Add(this.w_cbPermissions);
            this.w_gbListCopyOptions.Controls.Add(this.w_radioButtonOverwrite);
            this.w_gbListCopyOptions.Controls.Add(this.w_radioButtonPreserve);
            this.w_gbListCopyOptions.Controls.Add(this.w_checkBoxAppend);
            this.w_gbListCopyOptions.Controls.Add(this.w_checkBoxCopyNewAndUpdated);
            this.w_gbListCopyOptions.Location = new Point(12, 12);
            this.w_gbListCopyOptions.Name = "w_gbListCopyOptions";
            this.w_gbListCopyOptions.Size = new Size(242, 232);
            this.w_gbListCopyOptions.TabIndex = 50;
            this.w_gbListCopyOptions.TabStop = false;
            this.w_gbListCopyOptions.Text = "List Options";
            //
            // w_gbOtherOptions
            //
            this.w_gbOtherOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.w_gbOtherOptions.Controls.Add(this.w_cbHaltOnError);
            this.w_gbOtherOptions.Location = new Point(12, 419);
            this.w_gbOtherOptions.Name = "w_gbOtherOptions";
            this.w_gbOtherOptions.Size = new Size(242, 45);
            this.w_gbOtherOptions.TabIndex = 51;
            this.w_gbOtherOptions.TabStop = false;
            this.w_gbOtherOptions.Text = "Other Options";
            //
            // SPCopyListOptionsDialog
            //
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(266, 505);
            this.Controls.Add(this.w_gbOtherOptions);
            this.Controls.Add(this.w_gbListCopyOptions);
            this.Controls.Add(this.w_gbItemCopyOptions);
            this.Controls.Add(this.w_btnPublishOptions);
            this.Controls.Add(this.w_cbPublish);
            this.Controls.Add(this.w_btnAdvanced);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Icon = ((Icon) (resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(272, 152);
            this.Name = "SPCopyListOptionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Copy Options";
            this.w_gbItemCopyOptions.ResumeLayout(false);
            this.w_gbListCopyOptions.ResumeLayout(false);
            this.w_gbListCopyOptions.PerformLayout();
            this.w_gbOtherOptions.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public SPCopyListOptions Options
        {
            get { return m_options; }
            set
            {
                m_options = value;
                m_bDeleteExistingPermissions = m_options.DeleteExistingPermissions;
                CopyWebPartPageOperation = m_options.CopyWebPartPageOperation;
                Filters = m_options.Filters;
                m_bFilterExcludes = m_options.FilterExcludes;
                m_bFilterIngoresCase = m_options.FilterIgnoresCase;
                UpdateUI();
            }
        }

        /// <summary>
        /// Gets the source list node.
        /// </summary>
        /// <value>The source list node.</value>
        public SPList SourceList
        {
            get { return m_sourceList; }
        }

        /// <summary>
        /// Gets the destination container node.
        /// </summary>
        /// <value>The destination container node.</value>
        public SPNode DestinationContainer
        {
            get { return m_destinationContainer; }
        }

        /// <summary>
        /// Get/Sets/the setting of the webpart copy operation
        /// </summary>
        public SPCopyWebPartPageOperation CopyWebPartPageOperation
        {
            get { return m_CopyWebPartPageOperation; }
            set { m_CopyWebPartPageOperation = value; }
        }

        public bool CopyWebPartPage
        {
            get { return w_cbCopyWebParts.Checked; }
            set { w_cbCopyWebParts.Checked = value; }
        }

        private List<SPCopyListOptions.ItemFilter> Filters
        {
            get { return m_filters; }
            set
            {
                m_filters.Clear();
                if (value != null)
                {
                    foreach (SPCopyListOptions.ItemFilter filter in value)
                    {
                        SPCopyListOptions.ItemFilter newFilter = new SPCopyListOptions.ItemFilter();
                        newFilter.FilterValue = filter.FilterValue;
                        newFilter.FilterCondition = filter.FilterCondition;
                        newFilter.FilterColumn = filter.FilterColumn;

                        m_filters.Add(newFilter);
                    }
                }
            }
        }

        private string[] IgnoreColumns { get { return m_ignoreColumns; } set { m_ignoreColumns = new string[value.Length]; value.CopyTo(m_ignoreColumns, 0); } }

        #endregion

        #region public bool AllowRename

        /// <summary>
        /// Gets or sets the value indicating whether or not renaming is allows.
        /// </summary>
        /// <value>True to rename.</value>
        public bool AllowRename
        {
            get { return m_bAllowRename; }
            set
            {
                m_bAllowRename = value;
                UpdateUI();
            }
        }
		
		#endregion
        #region Methods

        #region private void UpdateUI()
        private void UpdateUI()
        {
            // Set this flag so the call to PreserveDocIDs checkbox to not raise a warning

            m_bInitializing = true;
            if (m_options.OverWriteExisting)
                w_radioButtonOverwrite.Checked = true;
            else
                w_radioButtonPreserve.Checked = true;
            w_cbCopyItems.Checked = m_options.IncludeItems;

            if ((m_sourceList != null) && (m_destinationContainer != null))
            {
                ListProperties sourceProperties = m_sourceList.Properties;
                w_cbCopyViews.Enabled = !(m_sourceList is IFolder);
                w_cbPreserveIDs.Enabled = (m_sourceList.BaseType == ListType.GenericList || (m_sourceList.BaseType == ListType.DocumentLibrary && m_destinationContainer.ParentSite.SPExtensionsServiceRunning) || (m_sourceList.BaseType == ListType.Calendar && m_sourceList.ServerTemplate != ServerTemplate.Events));
                w_cbVersions.Enabled = (sourceProperties.EnableVersioning && (m_sourceList.BaseType != ListType.FolderList || ((SPNode)m_sourceList).ParentSite.SharePointVersion.StartsWith("12")) && (((SPNode)m_sourceList).ParentSite.SPExtensionsServiceRunning || m_sourceList.BaseType == ListType.DocumentLibrary));
                w_checkBoxCopyNewAndUpdated.Enabled = w_radioButtonPreserve.Checked && m_sourceList.ServerTemplate != ServerTemplate.Events;
                w_checkBoxCopyNewAndUpdated.Checked = m_options.CopyNewAndUpdated && m_sourceList.ServerTemplate != ServerTemplate.Events;
                w_checkBoxAppend.Enabled = w_radioButtonPreserve.Checked && m_sourceList.BaseType != ListType.FolderList;
                w_cbPreserveIDs.Checked = ((m_options.PreserveIDs && w_cbCopyItems.Checked && m_sourceList.BaseType != ListType.FolderList && m_sourceList.ServerTemplate != ServerTemplate.Events) || ((m_destinationContainer.ParentSite.SharePointVersion.StartsWith("12")) && m_sourceList.BaseType == ListType.FolderList && w_cbCopyItems.Checked) && m_sourceList.SubFolders.Count == 0);
                w_cbPermissions.Enabled = m_destinationContainer.ParentSite.SharePointVersion.StartsWith("12") && m_sListOrFolder == "list";
                w_bEditItemFilter.Enabled = !(m_sourceList.BaseType == ListType.Survey);
                w_cbPreserveDocLibIDs.Enabled = false;
                w_cbPreserveDocLibIDs.Visible = false;
                w_cbCopyWebParts.Enabled = m_sourceList.BaseType == ListType.DocumentLibrary;
                w_cbVersions.Checked = ((m_options.CopyVersions && w_cbCopyItems.Checked) || (m_sourceList.BaseType == ListType.FolderList && ((SPNode)m_sourceList).ParentSite.SharePointVersion.StartsWith("6") && m_destinationContainer.ParentSite.SharePointVersion.StartsWith("12") && w_cbCopyItems.Checked));
                Height = m_iStartingHeight - 23;
            }
            else
            {
                w_cbCopyViews.Enabled = true;
                w_cbPreserveIDs.Enabled = true;
                w_cbVersions.Enabled = true;
                w_cbPublish.Enabled = true;
                w_cbRenameList.Enabled = true;
                w_cbPermissions.Enabled = m_destinationContainer != null && m_destinationContainer.ParentSite != null && m_destinationContainer.ParentSite.SharePointVersion.StartsWith("12");
                w_cbPreserveDocLibIDs.Enabled = (m_destinationContainer != null && m_destinationContainer.ParentSite != null) ? m_destinationContainer.ParentSite.SPExtensionsServiceRunning : false;
                w_cbPreserveDocLibIDs.Visible = true;
                w_cbCopyWebParts.Enabled = true;
                w_checkBoxCopyNewAndUpdated.Enabled = w_radioButtonPreserve.Checked;
                w_checkBoxAppend.Enabled = w_radioButtonPreserve.Checked;
                w_cbPreserveIDs.Checked = m_options.PreserveIDs;
                w_checkBoxCopyNewAndUpdated.Checked = m_options.CopyNewAndUpdated;
                w_cbVersions.Checked = m_options.CopyVersions;
                Height = m_iStartingHeight;
            }
            w_btnPublishOptions.Enabled = w_cbPublish.Checked && w_cbPublish.Enabled;
            w_cbPublish.Checked = m_options.Publish;
            w_cbHaltOnError.Checked = m_options.HaltOnError;
            w_checkBoxAppend.Checked = m_options.Append;
            m_bRemoveUnUsedViews = m_options.ViewOptions.RemoveUnUsedViews;
            m_bCopyViewWebParts = m_options.ViewOptions.CopyViewWebParts;
            w_cbCopyViews.Checked = m_options.ViewOptions.CopyViews && !(m_sourceList is IFolder);
            w_btnViewOptions.Enabled = w_cbCopyViews.Checked;
            w_cbPermissions.Checked = w_cbPermissions.Enabled && m_options.CopyPermissions && (m_sListOrFolder == "list" || m_sourceList == null || m_destinationContainer == null);
            w_cbRenameList.Enabled = (m_sourceList != null && AllowRename);
            w_cbRenameList.Checked = m_options.RenameList && AllowRename;
            w_cbPreserveDocLibIDs.Checked = m_options.PreserveDocLibIDs && w_cbPreserveDocLibIDs.Enabled;
            m_newName = (!w_cbRenameList.Checked && m_sourceList != null) ? m_sourceList.Name : m_options.NewListName;
            w_cbRenameList.Text = w_cbRenameList.Checked && m_sourceList != null && m_newName != m_sourceList.Name ? "Rename To: " + m_newName : "Rename " + m_sListOrFolder + " during copy";
            w_cbPreserveIDs.Text = "Preserve " + (!w_cbPreserveDocLibIDs.Enabled && m_sourceList != null && m_destinationContainer != null && m_sourceList.BaseType == ListType.DocumentLibrary ? "Document" : "Item") + " IDs";
            IgnoreColumns = m_options.IgnoreColumnNames;
            w_cbCheckColumns.Enabled = w_radioButtonPreserve.Checked;
            w_cbCheckColumns.Checked = m_options.CompareColumns && w_cbCheckColumns.Enabled;
            w_cbCopyWebParts.Checked = m_options.CopyWebParts && w_cbCopyWebParts.Enabled;

            //Remove options that are not supported yet
            w_cbPublish.Hide();
            w_btnPublishOptions.Hide();
            w_cbPublish.Enabled = false;

            UpdateUIText();
            m_bInitializing = false;
        }
        #endregion
        #region private bool SaveUI()
        private bool SaveUI()
        {
            m_options.IncludeItems = w_cbCopyItems.Checked;
            m_options.HaltOnError = w_cbHaltOnError.Checked;
            m_options.CopyVersions = (w_cbVersions.Checked && w_cbVersions.Enabled);
            m_options.ViewOptions.CopyViews = w_cbCopyViews.Checked && w_cbCopyViews.Enabled;
            m_options.PreserveIDs = w_cbPreserveIDs.Checked && w_cbPreserveIDs.Enabled;
            m_options.OverWriteExisting = w_radioButtonOverwrite.Checked;
            m_options.CopyNewAndUpdated = w_radioButtonPreserve.Checked && w_checkBoxCopyNewAndUpdated.Checked;
            m_options.Append = w_radioButtonPreserve.Checked && w_checkBoxAppend.Checked;
            m_options.ViewOptions.RemoveUnUsedViews = m_bRemoveUnUsedViews;
            m_options.ViewOptions.CopyViewWebParts = m_bCopyViewWebParts;
            m_options.Publish = w_cbPublish.Checked;
            m_options.CopyPermissions = w_cbPermissions.Checked;
            m_options.DeleteExistingPermissions = m_bDeleteExistingPermissions;
            m_options.RenameList = w_cbRenameList.Checked && AllowRename;
            m_options.NewListName = m_newName;
            m_options.Filters = Filters;
            m_options.FilterIgnoresCase = m_bFilterIngoresCase;
            m_options.FilterExcludes = m_bFilterExcludes;
            m_options.IgnoreColumnNames = IgnoreColumns;
            m_options.CompareColumns = w_cbCheckColumns.Checked && w_cbCheckColumns.Enabled;
            m_options.CopyWebParts = w_cbCopyWebParts.Checked;
            m_options.CopyWebPartPageOperation = CopyWebPartPageOperation;
            if (m_destinationContainer != null && m_sourceList != null)
                m_options.PreserveDocLibIDs = m_options.PreserveIDs;
            else
                m_options.PreserveDocLibIDs = w_cbPreserveDocLibIDs.Checked && w_cbPreserveDocLibIDs.Enabled;
            return true;
        }
        #endregion
        #region private void UpdateUIText()
        private void UpdateUIText()
        {
            if (IgnoreColumns.Length > 0)
            {
                Font newFont = new Font(w_btnColumnFilter.Font, FontStyle.Bold);
                w_btnColumnFilter.Font = newFont;
            }
            else
            {
                Font newFont = new Font(w_btnColumnFilter.Font, FontStyle.Regular);
                w_btnColumnFilter.Font = newFont;
            }
            if (Filters.Count > 0)
            {
                Font newFont = new Font(w_bEditItemFilter.Font, FontStyle.Bold);
                w_bEditItemFilter.Font = newFont;
            }
            else
            {
                Font newFont = new Font(w_bEditItemFilter.Font, FontStyle.Regular);
                w_bEditItemFilter.Font = newFont;
            }
        }
        #endregion

        #endregion

        #region Event Handlers

        #region private void On_Cancel(object sender, EventArgs e)
        private void On_Cancel(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion
        #region private void On_OK(object sender, EventArgs e)
        private void On_OK(object sender, EventArgs e)
        {
            // If I have to rename, and they didn't provide a new name, tell them they have to provide one
            if (RequireRename && (!w_cbRenameList.Checked || (SourceList != null && m_newName == SourceList.Name)))
                if (MessageBox.Show("The list must be renamed during the copy operation. The list's new name must be different from it's original name.", "Invalid Configuration", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)
                    == DialogResult.OK)
                {
                    // They will be forced to enter in a new name.
                    return;
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                    return;
                }

            if (!SaveUI())
                return;

            DialogResult = DialogResult.OK;
            Close();
            return;
        }
        #endregion
        #region private void On_AdvancedClick(object sender, EventArgs e)
        private void On_AdvancedClick(object sender, EventArgs e)
        {
            Brabefen.Widgets.PropertyMappingsDialog dlg =
                new Brabefen.Widgets.PropertyMappingsDialog();
            dlg.PropertyMapper = m_options.PropertyMapper;
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.Cancel)
                return;
            m_options.PropertyMapper = (PropertyMapperSP)dlg.PropertyMapper;
        }
        #endregion
        #region private void On_btnViewOptions_Click(object sender, EventArgs e)
        private void On_btnViewOptions_Click(object sender, EventArgs e)
        {
            SPCopyListOptionsViewsDialog dlg = new SPCopyListOptionsViewsDialog();
            dlg.RemoveUnusedViews = m_bRemoveUnUsedViews;
            dlg.AllowMappingColumns = false;
            dlg.CopyExtraWebParts = m_bCopyViewWebParts;
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_bRemoveUnUsedViews = dlg.RemoveUnusedViews;
                m_bCopyViewWebParts = dlg.CopyExtraWebParts;
            }
        }
        #endregion
        #region private void w_cbCopyViews_CheckedChanged(object sender, EventArgs e)
        private void w_cbCopyViews_CheckedChanged(object sender, EventArgs e)
        {
            w_btnViewOptions.Enabled = w_cbCopyViews.Checked;
        }
        #endregion
        #region private void w_radioButtonPreserve_CheckedChanged(object sender, EventArgs e)
        private void w_radioButtonPreserve_CheckedChanged(object sender, EventArgs e)
        {
            w_checkBoxCopyNewAndUpdated.Enabled = (w_cbCopyItems.Checked && w_radioButtonPreserve.Checked && (m_sourceList != null ? m_sourceList.ServerTemplate != ServerTemplate.Events : true));
            w_checkBoxAppend.Enabled = (w_cbCopyItems.Checked && w_radioButtonPreserve.Checked && (m_sourceList != null ? m_sourceList.BaseType != ListType.FolderList : true));
            if (m_sourceList != null)
                w_checkBoxAppend.Checked = w_radioButtonPreserve.Checked && m_sourceList.BaseType == ListType.FolderList;
            w_cbCheckColumns.Enabled = w_radioButtonPreserve.Checked;
        }
        #endregion
        #region private void w_cbPublish_CheckedChanged(object sender, EventArgs e)
        private void w_cbPublish_CheckedChanged(object sender, EventArgs e)
        {
            w_btnPublishOptions.Enabled = w_cbPublish.Checked && w_cbPublish.Enabled;
        }
        #endregion
        #region private void w_btnPublishOptions_Click(object sender, EventArgs e)
        private void w_btnPublishOptions_Click(object sender, EventArgs e)
        {
            SPUpdateWorkflowDialog dlg = new SPUpdateWorkflowDialog();
            dlg.Settings = m_options.WorkflowSettings;
            dlg.ShowDialog();
        }
        #endregion
        #region private void w_cbRenameList_CheckedChanged(object sender, EventArgs e)
        private void w_cbRenameList_CheckedChanged(object sender, EventArgs e)
        {
            if (!w_cbRenameList.Checked || !Visible)
                return;
            EditBoxDialog dlg = new EditBoxDialog();
            dlg.DialogTitle = "New Name";
            dlg.TextBoxValue = m_newName;
            dlg.LabelCaption = "Enter new " + m_sListOrFolder + " name:";
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_newName = dlg.TextBoxValue;
                if (m_newName == m_sourceList.Name)
                {
                    MessageBox.Show(this, "The new name is the same as the old name", "",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    w_cbRenameList.Text = "Rename " + m_sListOrFolder + " during copy";
                    w_cbRenameList.Checked = false;
                    return;
                }
                w_cbRenameList.Text = "Rename To: " + m_newName;
                return;
            }
            w_cbRenameList.Checked = false;
        }
        #endregion
        #region private void On_CopyItems_Checked(object sender, EventArgs e)
        private void On_CopyItems_Checked(object sender, EventArgs e)
        {
            m_bInitializing = true; // Flag to avoid a warning, still need to check all the checkbox states

            w_cbVersions.Enabled = (w_cbCopyItems.Checked && (m_sourceList == null || m_destinationContainer == null || (m_sourceList.Properties.EnableVersioning && (m_sourceList.BaseType != ListType.FolderList || ((SPNode)m_sourceList).ParentSite.SharePointVersion.StartsWith("12")))));
            if (m_destinationContainer == null || m_sourceList == null)
                w_cbVersions.Checked = (w_cbVersions.Checked && w_cbVersions.Enabled);
            else
                w_cbVersions.Checked = ((w_cbVersions.Checked && w_cbVersions.Enabled) || (((SPNode)m_sourceList).ParentSite.SharePointVersion.StartsWith("6") && m_sourceList.BaseType == ListType.FolderList && m_destinationContainer.ParentSite.SharePointVersion.StartsWith("12") && w_cbCopyItems.Checked));
            w_cbPreserveDocLibIDs.Enabled = (w_cbCopyItems.Checked && (m_sourceList != null || m_destinationContainer != null));
            w_cbPreserveDocLibIDs.Checked = (w_cbPreserveDocLibIDs.Checked && w_cbPreserveDocLibIDs.Enabled);

            w_cbPreserveIDs.Enabled = ((w_cbCopyItems.Checked && (m_sourceList != null && m_destinationContainer != null ? (m_sourceList.BaseType == ListType.GenericList || (m_sourceList.BaseType == ListType.DocumentLibrary && m_destinationContainer.ParentSite.SPExtensionsServiceRunning) || (m_sourceList.BaseType == ListType.Calendar && m_sourceList.ServerTemplate != ServerTemplate.Events && m_sourceList.SubFolders.Count == 0)) : true)));
            if (m_destinationContainer == null || m_sourceList == null)
                w_cbPreserveIDs.Checked = (w_cbPreserveIDs.Checked && w_cbPreserveIDs.Enabled);
            else
                w_cbPreserveIDs.Checked = ((w_cbPreserveIDs.Checked && w_cbPreserveIDs.Enabled) || (m_sourceList.BaseType == ListType.FolderList && m_destinationContainer.ParentSite.SharePointVersion.StartsWith("12") && w_cbCopyItems.Checked));

            w_checkBoxCopyNewAndUpdated.Enabled = (w_cbCopyItems.Checked && w_radioButtonPreserve.Checked && (m_sourceList != null ? m_sourceList.ServerTemplate != ServerTemplate.Events : true));
            w_checkBoxCopyNewAndUpdated.Checked = (w_checkBoxCopyNewAndUpdated.Checked && w_checkBoxCopyNewAndUpdated.Enabled);

            w_checkBoxAppend.Enabled = (w_cbCopyItems.Checked && w_radioButtonPreserve.Checked && (m_sourceList != null ? m_sourceList.BaseType != ListType.FolderList : true));
            w_checkBoxAppend.Checked = (w_checkBoxAppend.Checked && w_checkBoxAppend.Enabled);

            m_bInitializing = false; // deactivate the flag
        }
        #endregion
        #region private void w_cbPreserveIDs_CheckedChanged(object sender, EventArgs e)
        private void w_cbPreserveIDs_CheckedChanged(object sender, EventArgs e)
        {
            if (!w_cbPreserveDocLibIDs.Visible
                && m_sourceList != null
                && m_sourceList.BaseType == ListType.DocumentLibrary
                && w_cbPreserveIDs.Checked
                && !m_bInitializing)
            {
                DialogResult res = MessageBox.Show(DocLibIDPreserveWarning
                                                   , "CAUTION"
                                                   , MessageBoxButtons.OKCancel
                                                   , MessageBoxIcon.Warning);
                if (res != DialogResult.OK)
                    w_cbPreserveIDs.Checked = false;
            }
        }
        #endregion
        #region private void w_cbPreserveDocLibIDs_CheckedChanged(object sender, EventArgs e)
        private void w_cbPreserveDocLibIDs_CheckedChanged(object sender, EventArgs e)
        {
            if (w_cbPreserveDocLibIDs.Checked && !m_bInitializing)
            {
                DialogResult res = MessageBox.Show(DocLibIDPreserveWarning
                                                   , "CAUTION"
                                                   , MessageBoxButtons.OKCancel
                                                   , MessageBoxIcon.Warning);
                if (res != DialogResult.OK)
                    w_cbPreserveDocLibIDs.Checked = false;
            }
        }
        #endregion
        #region private void w_bEditItemFilter_Click(object sender, EventArgs e)

        private void w_bEditItemFilter_Click(object sender, EventArgs e)
        {
            SPItemFiltersDialog dlg = new SPItemFiltersDialog(SourceList);
            dlg.Filters = Filters;
            dlg.FilterIgnoresCase = m_bFilterIngoresCase;
            dlg.FilterExcludes = m_bFilterExcludes;
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                Filters = dlg.Filters;
                m_bFilterExcludes = dlg.FilterExcludes;
                m_bFilterIngoresCase = dlg.FilterIgnoresCase;
                UpdateUIText();
            }
        }

        #endregion

        #region private void On_ColumnFilter_Clicked(object sender, EventArgs e)
        private void On_ColumnFilter_Clicked(object sender, EventArgs e)
        {
            if (SourceList != null && DestinationContainer != null)
            {
                SPIgnoreColumnsSelectionDialog dlg = new SPIgnoreColumnsSelectionDialog(SourceList, IgnoreColumns);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    IgnoreColumns = dlg.ColumnsToIgnore;
                    UpdateUIText();
                }
            }
            else
            {
                SPIgnoreColumnsDialog dlg = new SPIgnoreColumnsDialog();
                dlg.ColumnNamesToIgnore = IgnoreColumns;
                DialogResult res = dlg.ShowDialog();
                if (res == DialogResult.OK)
                {
                    this.IgnoreColumns = dlg.ColumnNamesToIgnore;
                    UpdateUIText();
                }
            }
        }
        #endregion
        #region private void w_cbCopyWebParts_CheckedChanged(object sender, EventArgs e)
        private void w_cbCopyWebParts_CheckedChanged(object sender, EventArgs e)
        {
            w_btnWebpartOptions.Enabled = w_cbCopyWebParts.Checked;
            CopyWebPartPageOperation.CopyWebPart = w_cbCopyWebParts.Checked;
        }
        #endregion
        #region private void w_btnWebpartOptions_Click(object sender, EventArgs e)
        private void w_btnWebpartOptions_Click(object sender, EventArgs e)
        {
            SPCopyWebPartPageOptionsDialog dlg = new SPCopyWebPartPageOptionsDialog();
            dlg.ExistingWebPartsAction = CopyWebPartPageOperation.ExistingWebPartsAction;
            DialogResult res = dlg.ShowDialog();
            if (res == DialogResult.OK)
            {
                string settings = CopyWebPartPageOperation.ExportSettings();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(settings);
                XmlNode root = doc.DocumentElement;
                XmlNode node = root.SelectSingleNode(@"./SPCopyListOptions");
                XmlNode oldExistingWPNode = root.SelectSingleNode(@".//ExistingWebPartsAction");
                if (oldExistingWPNode != null) oldExistingWPNode.InnerText = dlg.ExistingWebPartsAction.ToString();
                CopyWebPartPageOperation.ImportSettings(node);
            }
        }
        #endregion
        #region private void On_Permissions_Checked(object sender, EventArgs e)
        private void On_Permissions_Checked(object sender, EventArgs e)
        {
            w_btnPermissionsOptions.Enabled = w_cbPermissions.Checked;
        }
        #endregion
        #region private void On_PermissionsOptions_Clicked(object sender, EventArgs e)
        private void On_PermissionsOptions_Clicked(object sender, EventArgs e)
        {
            SPCopyPermissionsSubactionDialog dlg = new SPCopyPermissionsSubactionDialog();
            dlg.DeleteExistingPermissions = m_bDeleteExistingPermissions;
            DialogResult res = dlg.ShowDialog();
            if (res == DialogResult.OK)
            {
                m_bDeleteExistingPermissions = dlg.DeleteExistingPermissions;
            }
        }
        #endregion


        #endregion
    }
}
