/*
 * A Windows Forms dialog collects the settings for copying MySites: the host web application, its
 * managed path, a language, which MySites to copy or ignore, and whether list content is copied
 * with which list options. The caller fills the Languages and WebApplications properties, each of
 * which selects its first entry, and choosing a web application refills the path combo. Setting
 * AvailableMySites or MySitesToExclude rebuilds both list views from the two lists. The >> and <<
 * buttons edit m_mySitesToExclude directly, so MySitesToExclude holds the user's choice once the
 * dialog closes. Resizing splits the spare width between the left and right column controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brabefen;
using Brabefen.Explorer;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Dialog to copy MySites
    /// </summary>
    public class SPCopyMySitesDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fixed width subtracted from the form width before halving in On_Resize; at the minimum
        /// width of 456 this gives (456 - 76) / 2 = 190, the designer width of the combos and list
        /// views.
        /// </summary>
        private const int GROUND_WIDTH = 76;
        /// <summary>
        /// Full set of MySite URLs, from which both list views are rebuilt; the move buttons never
        /// change it.
        /// </summary>
        private List<string> m_mySites = new List<string>();
        /// <summary>
        /// URLs placed in the ignore list, changed both by the MySitesToExclude setter and by the
        /// move buttons.
        /// </summary>
        private List<string> m_mySitesToExclude = new List<string>();
        /// <summary>
        /// Created once and never replaced; the ListOptions setter copies fields into it, so a
        /// reference returned by the getter stays current.
        /// </summary>
        private SPCopyListOptions m_listOptions = new SPCopyListOptions();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label w_lblWebApp;
        private System.Windows.Forms.ComboBox w_cmbPath;
        private System.Windows.Forms.ComboBox w_cmbWebApp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label w_lblLang;
        private System.Windows.Forms.ComboBox w_cmbLang;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.Button w_btnOK;
        private System.Windows.Forms.Button w_btnListOptions;
        private System.Windows.Forms.CheckBox w_checkBoxCopyListContent;
        private System.Windows.Forms.ListView w_lvMySitesToIgnore;
        private System.Windows.Forms.ListView w_lvMySitesToCopy;
        private System.Windows.Forms.Button w_btnAddToCopy;
        private System.Windows.Forms.Button w_btnAddToIgnore;
        private System.Windows.Forms.Label w_lblToCopy;
        private System.Windows.Forms.Label w_lblToSkip;
        private SPCopyMySitesOperation m_parentOperation;
        private SPLanguageCollection m_languages;
        private List<SPWebApplication> m_webApps;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPCopyMySitesDialog));
            this.w_lblWebApp = new System.Windows.Forms.Label();
            this.w_cmbPath = new System.Windows.Forms.ComboBox();
            this.w_cmbWebApp = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.w_lblLang = new System.Windows.Forms.Label();
            this.w_cmbLang = new System.Windows.Forms.ComboBox();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_btnListOptions = new System.Windows.Forms.Button();
            this.w_checkBoxCopyListContent = new System.Windows.Forms.CheckBox();
            this.w_lvMySitesToIgnore = new System.Windows.Forms.ListView();
            this.w_lvMySitesToCopy = new System.Windows.Forms.ListView();
            this.w_btnAddToCopy = new System.Windows.Forms.Button();
            this.w_btnAddToIgnore = new System.Windows.Forms.Button();
            this.w_lblToCopy = new System.Windows.Forms.Label();
            this.w_lblToSkip = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // w_lblWebApp
            // 
            this.w_lblWebApp.Location = new System.Drawing.Point(12, 9);
            this.w_lblWebApp.Name = "w_lblWebApp";
            this.w_lblWebApp.Size = new System.Drawing.Size(190, 24);
            this.w_lblWebApp.TabIndex = 55;
            this.w_lblWebApp.Text = "MySite Host Web Application:";
            this.w_lblWebApp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // w_cmbPath
            // 
            this.w_cmbPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.w_cmbPath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cmbPath.FormattingEnabled = true;
            this.w_cmbPath.Location = new System.Drawing.Point(246, 35);
            this.w_cmbPath.Name = "w_cmbPath";
            this.w_cmbPath.Size = new System.Drawing.Size(190, 21);
            this.w_cmbPath.TabIndex = 57;
            // 
            // w_cmbWebApp
            // 
            this.w_cmbWebApp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.w_cmbWebApp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cmbWebApp.FormattingEnabled = true;
            this.w_cmbWebApp.Location = new System.Drawing.Point(246, 11);
            this.w_cmbWebApp.Name = "w_cmbWebApp";
            this.w_cmbWebApp.Size = new System.Drawing.Size(190, 21);
            this.w_cmbWebApp.TabIndex = 56;
            this.w_cmbWebApp.SelectedIndexChanged += new System.EventHandler(this.On_WebApp_Changed);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(190, 24);
            this.label1.TabIndex = 58;
            this.label1.Text = "MySite Managed Path:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // w_lblLang
            // 
            this.w_lblLang.Location = new System.Drawing.Point(12, 57);
            this.w_lblLang.Name = "w_lblLang";
            this.w_lblLang.Size = new System.Drawing.Size(190, 24);
            this.w_lblLang.TabIndex = 59;
            this.w_lblLang.Text = "Language:";
            this.w_lblLang.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // w_cmbLang
            // 
            this.w_cmbLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.w_cmbLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cmbLang.FormattingEnabled = true;
            this.w_cmbLang.Location = new System.Drawing.Point(246, 59);
            this.w_cmbLang.Name = "w_cmbLang";
            this.w_cmbLang.Size = new System.Drawing.Size(190, 21);
            this.w_cmbLang.TabIndex = 60;
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(361, 249);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 62;
            this.w_btnCancel.Text = "&Cancel";
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(273, 249);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 61;
            this.w_btnOK.Text = "&OK";
            // 
            // w_btnListOptions
            // 
            this.w_btnListOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnListOptions.Enabled = false;
            this.w_btnListOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnListOptions.Location = new System.Drawing.Point(173, 251);
            this.w_btnListOptions.Name = "w_btnListOptions";
            this.w_btnListOptions.Size = new System.Drawing.Size(29, 19);
            this.w_btnListOptions.TabIndex = 64;
            this.w_btnListOptions.Text = "...";
            this.w_btnListOptions.Click += new System.EventHandler(this.On_btnListOptions_Click);
            // 
            // w_checkBoxCopyListContent
            // 
            this.w_checkBoxCopyListContent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_checkBoxCopyListContent.Location = new System.Drawing.Point(12, 249);
            this.w_checkBoxCopyListContent.Name = "w_checkBoxCopyListContent";
            this.w_checkBoxCopyListContent.Size = new System.Drawing.Size(190, 23);
            this.w_checkBoxCopyListContent.TabIndex = 63;
            this.w_checkBoxCopyListContent.Text = "Copy list and library content";
            this.w_checkBoxCopyListContent.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyListContent.CheckedChanged += new System.EventHandler(this.On_checkBoxCopyListContent_CheckedChanged);
            // 
            // w_lvMySitesToIgnore
            // 
            this.w_lvMySitesToIgnore.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.w_lvMySitesToIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.w_lvMySitesToIgnore.HideSelection = false;
            this.w_lvMySitesToIgnore.Location = new System.Drawing.Point(12, 116);
            this.w_lvMySitesToIgnore.Name = "w_lvMySitesToIgnore";
            this.w_lvMySitesToIgnore.Size = new System.Drawing.Size(190, 117);
            this.w_lvMySitesToIgnore.TabIndex = 65;
            this.w_lvMySitesToIgnore.UseCompatibleStateImageBehavior = false;
            this.w_lvMySitesToIgnore.View = System.Windows.Forms.View.List;
            // 
            // w_lvMySitesToCopy
            // 
            this.w_lvMySitesToCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.w_lvMySitesToCopy.HideSelection = false;
            this.w_lvMySitesToCopy.Location = new System.Drawing.Point(246, 116);
            this.w_lvMySitesToCopy.Name = "w_lvMySitesToCopy";
            this.w_lvMySitesToCopy.Size = new System.Drawing.Size(190, 117);
            this.w_lvMySitesToCopy.TabIndex = 66;
            this.w_lvMySitesToCopy.UseCompatibleStateImageBehavior = false;
            this.w_lvMySitesToCopy.View = System.Windows.Forms.View.List;
            // 
            // w_btnAddToCopy
            // 
            this.w_btnAddToCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.w_btnAddToCopy.Location = new System.Drawing.Point(203, 141);
            this.w_btnAddToCopy.Name = "w_btnAddToCopy";
            this.w_btnAddToCopy.Size = new System.Drawing.Size(42, 21);
            this.w_btnAddToCopy.TabIndex = 67;
            this.w_btnAddToCopy.Text = ">>";
            this.w_btnAddToCopy.UseVisualStyleBackColor = true;
            this.w_btnAddToCopy.Click += new System.EventHandler(this.On_btnAddToCopy_Clicked);
            // 
            // w_btnAddToIgnore
            // 
            this.w_btnAddToIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.w_btnAddToIgnore.Location = new System.Drawing.Point(203, 187);
            this.w_btnAddToIgnore.Name = "w_btnAddToIgnore";
            this.w_btnAddToIgnore.Size = new System.Drawing.Size(42, 21);
            this.w_btnAddToIgnore.TabIndex = 68;
            this.w_btnAddToIgnore.Text = "<<";
            this.w_btnAddToIgnore.UseVisualStyleBackColor = true;
            this.w_btnAddToIgnore.Click += new System.EventHandler(this.On_btnAddToIgnore_Clicked);
            // 
            // w_lblToCopy
            // 
            this.w_lblToCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.w_lblToCopy.Location = new System.Drawing.Point(248, 92);
            this.w_lblToCopy.Name = "w_lblToCopy";
            this.w_lblToCopy.Size = new System.Drawing.Size(100, 23);
            this.w_lblToCopy.TabIndex = 69;
            this.w_lblToCopy.Text = "MySites to Copy";
            this.w_lblToCopy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // w_lblToSkip
            // 
            this.w_lblToSkip.Location = new System.Drawing.Point(12, 92);
            this.w_lblToSkip.Name = "w_lblToSkip";
            this.w_lblToSkip.Size = new System.Drawing.Size(100, 23);
            this.w_lblToSkip.TabIndex = 70;
            this.w_lblToSkip.Text = "MySites to Ignore";
            this.w_lblToSkip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SPCopyMySitesDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(448, 284);
            this.Controls.Add(this.w_lblToSkip);
            this.Controls.Add(this.w_lblToCopy);
            this.Controls.Add(this.w_btnAddToIgnore);
            this.Controls.Add(this.w_btnAddToCopy);
            this.Controls.Add(this.w_lvMySitesToCopy);
            this.Controls.Add(this.w_lvMySitesToIgnore);
            this.Controls.Add(this.w_btnListOptions);
            this.Controls.Add(this.w_checkBoxCopyListContent);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_lblLang);
            this.Controls.Add(this.w_cmbLang);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.w_lblWebApp);
            this.Controls.Add(this.w_cmbPath);
            this.Controls.Add(this.w_cmbWebApp);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(456, 311);
            this.Name = "SPCopyMySitesDialog";
            this.RightToLeftLayout = true;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy MySites";
            this.Resize += new System.EventHandler(this.On_Resize);
            this.ResumeLayout(false);

        }
        #region Dialog Properties

        /// <summary>
        /// Gets or sets the src lang
        /// </summary>
        public SPLanguage SelectedLanguage
        {
            get 
            { 
                return (SPLanguage)this.w_cmbLang.SelectedItem; 
            }
            set
            {
                // A null value is ignored and the current selection is kept.
                if (value == null) return;

                foreach (object item in this.w_cmbLang.Items)
                {
                    // Items are matched by LCID rather than by reference, so an SPLanguage from
                    // another collection selects the equal entry; the loop does not stop, so the
                    // last match wins.
                    if (value.LCID == ((SPLanguage)item).LCID)
                    {
                        this.w_cmbLang.SelectedItem = item;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the parent operation
        /// </summary>
        public SPCopyMySitesOperation ParentOperation
        {
            get { return this.m_parentOperation; }
        }

        /// <summary>
        /// Gets or sets the selected MySites webapp
        /// </summary>
        public SPWebApplication SelectedWebApplication
        {
            get { return (SPWebApplication)this.w_cmbWebApp.SelectedItem; }
            set
            {
                if (value != null)
                {
                    foreach (object item in this.w_cmbWebApp.Items)
                    {
                        if (value.URL == ((SPWebApplication)item).URL)
                        {
                            this.w_cmbWebApp.SelectedItem = item;
                            // Rebuilding the path list resets the path selection to the first
                            // entry, so SelectedPath must be set after SelectedWebApplication to
                            // stick.
                            UpdatePathList();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the selected path
        /// </summary>
        public string SelectedPath
        {
            // Needs a selected path; UpdatePathList selects index 0 after each refill.
            get { return w_cmbPath.SelectedItem.ToString(); }
            set
            {
                if (value != null)
                {
                    foreach (object item in this.w_cmbPath.Items)
                    {
                        // Compared by string value; if nothing matches, the selection is left
                        // unchanged.
                        if (value == item.ToString())
                        {
                            this.w_cmbPath.SelectedItem = item;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the available languages
        /// </summary>
        public SPLanguageCollection Languages
        {
            get { return this.m_languages; }
            set
            {
                if (value != null)
                {
                    // The collection is kept for the getter, and the combo is refilled from it.
                    m_languages = value;
                    this.w_cmbLang.Items.Clear();
                    
                    foreach (SPLanguage lang in value)
                        this.w_cmbLang.Items.Add(lang);

                    // Selects the first language, so value must hold at least one entry or
                    // Items[0] throws.
                    SelectedLanguage = (SPLanguage)this.w_cmbLang.Items[0];
                }
            }
        }

        /// <summary>
        /// Gets or sets the available MySites Web Applications
        /// </summary>
        public List<SPWebApplication> WebApplications
        {
            get { return this.m_webApps; }
            set
            {
                if (value != null)
                {
                    m_webApps = value;
                    this.w_cmbWebApp.Items.Clear();
                    
                    foreach (SPWebApplication webapp in value)
                        this.w_cmbWebApp.Items.Add(webapp);

                    // Goes through the SelectedWebApplication setter, which also fills the path
                    // combo for this first web application.
                    SelectedWebApplication = (SPWebApplication)this.w_cmbWebApp.Items[0];
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of available MySites
        /// </summary>
        public List<string> AvailableMySites
        {
            get { return m_mySites; }
            set {
                // Entries are copied into the existing list instead of keeping the caller's
                // reference, so later changes to the caller's list do not reach the dialog.
                m_mySites.Clear();
                foreach(string url in value)
                    m_mySites.Add(url);
                // Each setter rebuilds the views from both lists, so AvailableMySites and
                // MySitesToExclude may be set in either order.
                UpdateMySiteListings();

            }
        }

        /// <summary>
        /// Gets or sets the list of MySites to ignore when copying
        /// </summary>
        public List<string> MySitesToExclude
        {
            get { return m_mySitesToExclude; }
            set {
                m_mySitesToExclude.Clear();
                foreach (string url in value)
                    m_mySitesToExclude.Add(url);
                UpdateMySiteListings();
            }
        }

        /// <summary>
        /// Gets or sets if the list contents should also be copied
        /// </summary>
        public bool CopyListContent
        {
            get { return w_checkBoxCopyListContent.Checked; }
            set { w_checkBoxCopyListContent.Checked = value; }
        }

        /// <summary>
        /// Gets or sets the list options
        /// </summary>
        public SPCopyListOptions ListOptions
        {
            get { return m_listOptions; }
            set { 
                // Values are copied field by field into the existing m_listOptions instead of
                // replacing it, keeping the object identity the options dialog receives.
                m_listOptions.Append = value.Append;
                m_listOptions.CopyNewAndUpdated = value.CopyNewAndUpdated;
                m_listOptions.CopyVersions = value.CopyVersions;
                
                m_listOptions.ViewOptions.CopyViews = value.ViewOptions.CopyViews;
                m_listOptions.AlertOptions.CopyAlerts = value.AlertOptions.CopyAlerts;

                m_listOptions.HaltOnError = value.HaltOnError;
                m_listOptions.IncludeItems = value.IncludeItems;
                m_listOptions.OverWriteExisting = value.OverWriteExisting;
                m_listOptions.PreserveIDs = value.PreserveIDs;

                m_listOptions.ViewOptions.RemoveUnUsedViews = value.ViewOptions.RemoveUnUsedViews;

                m_listOptions.ShowUI = value.ShowUI;
                m_listOptions.ListTemplate = value.ListTemplate;
                m_listOptions.CopyPermissions = value.CopyPermissions;
                m_listOptions.CopyContentTypes = value.CopyContentTypes;
                m_listOptions.PropertyMapper = value.PropertyMapper;
                m_listOptions.RenameList = value.RenameList;
                m_listOptions.NewListName = value.NewListName;
            }
        }
        #endregion

        /// <summary>
        /// Constructs the copy dialog
        /// </summary>
        /// <param name="parent">The operation parent</param>
        public SPCopyMySitesDialog(SPCopyMySitesOperation parent)
        {
            InitializeComponent();
            // Kept for the list options button, which reads its DestinationContainer.
            m_parentOperation = parent;
        }

        private void UpdatePathList()
        {
            this.w_cmbPath.Items.Clear();
            // Requires a selected web application; the refill drops any earlier path choice.
            foreach(string siteurl in SelectedWebApplication.Paths)
                this.w_cmbPath.Items.Add(siteurl);
            this.w_cmbPath.SelectedIndex = 0;
        }

        private void UpdateMySiteListings()
        {

            this.w_lvMySitesToCopy.Items.Clear();
            this.w_lvMySitesToIgnore.Items.Clear();
            // With no exclusions every MySite goes to the copy list; for example, available {a, b,
            // c} and exclude {b} puts a and c in the copy list and b in the ignore list.
            // Exclusions absent from AvailableMySites are not shown.
            if (MySitesToExclude == null || MySitesToExclude.Count == 0)
            {
                foreach (string item in AvailableMySites)
                {
                    this.w_lvMySitesToCopy.Items.Add(item);
                }
            }
            else
            {
                foreach (string item in AvailableMySites)
                {
                    // List<string>.Contains uses ordinal, case-sensitive string equality, so URLs
                    // must match exactly.
                    if (MySitesToExclude.Contains(item))
                    {
                        this.w_lvMySitesToIgnore.Items.Add(item);
                        
                    }
                    else
                    {
                        this.w_lvMySitesToCopy.Items.Add(item);
                    }
                }
            }
        }

        private void On_btnListOptions_Click(object sender, EventArgs e)
        {
            // Requires ParentOperation and its DestinationContainer to be non-null; the dialog
            // result is not read, so any effect comes only through the Options object passed in.
            SPCopyListOptionsDialog options = new SPCopyListOptionsDialog(null, this.ParentOperation.DestinationContainer.Node, true);
            options.Options = this.ListOptions;
            options.ShowDialog();
        }

        private void On_checkBoxCopyListContent_CheckedChanged(object sender, EventArgs e)
        {
            // The button is usable only while list content is copied; the designer starts it
            // disabled to match the unchecked box.
            this.w_btnListOptions.Enabled = this.w_checkBoxCopyListContent.Checked;
        }

        private void On_WebApp_Changed(object sender, EventArgs e)
        {
            UpdatePathList();
        }

        private void On_btnAddToCopy_Clicked(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.w_lvMySitesToIgnore.SelectedItems)
            {
                // Removes the first matching URL from the exclusion list, then shows it as a new
                // item on the copy side.
                this.m_mySitesToExclude.Remove(item.Text);
                this.w_lvMySitesToCopy.Items.Add(item.Text);
                this.w_lvMySitesToIgnore.Items.Remove(item);
            }
        }

        private void On_btnAddToIgnore_Clicked(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.w_lvMySitesToCopy.SelectedItems)
            {
                // Appends the URL to the exclusion list and moves its text to the ignore view.
                this.m_mySitesToExclude.Add(item.Text);
                this.w_lvMySitesToIgnore.Items.Add(item.Text);
                this.w_lvMySitesToCopy.Items.Remove(item);
            }
        }

        private void On_Resize(object sender, EventArgs e)
        {
            // Both columns get half the width left after GROUND_WIDTH; for example a 600-pixel
            // form gives (600 - 76) / 2 = 262 pixels per control.
            int new_width = (this.Width - GROUND_WIDTH) / 2;

            this.w_cmbLang.Width = new_width;
            this.w_cmbPath.Width = new_width;
            this.w_cmbWebApp.Width = new_width;
            this.w_lvMySitesToCopy.Width = new_width;
            this.w_lvMySitesToIgnore.Width = new_width;
        }

    }
}
