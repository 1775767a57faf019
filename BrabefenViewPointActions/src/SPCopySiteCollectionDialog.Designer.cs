namespace Brabefen.ViewPoint.Actions
{
    using System;
    using System.Windows.Forms;

    partial class SPCopySiteCollectionDialog
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPCopySiteCollectionDialog));
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_cbPermissions = new System.Windows.Forms.CheckBox();
            this.w_btnWebPartPageOptions = new System.Windows.Forms.Button();
            this.w_checkBoxCopyWebPartPage = new System.Windows.Forms.CheckBox();
            this.w_btnMapTemplates = new System.Windows.Forms.Button();
            this.w_radioButtonMapTemplates = new System.Windows.Forms.RadioButton();
            this.w_radioButtonUsingTemplate = new System.Windows.Forms.RadioButton();
            this.w_btnListOptions = new System.Windows.Forms.Button();
            this.w_comboChildTemplate = new System.Windows.Forms.ComboBox();
            this.w_checkBoxCopyListContent = new System.Windows.Forms.CheckBox();
            this.w_checkBoxCopyChild = new System.Windows.Forms.CheckBox();
            this.w_gbSiteCopyOptions = new System.Windows.Forms.GroupBox();
            this.w_btnEditSiteFilters = new System.Windows.Forms.Button();
            this.w_cbComprehensiveLinkCorrection = new System.Windows.Forms.CheckBox();
            this.w_btnPermissionsOptions = new System.Windows.Forms.Button();
            this.w_btnMasterPageGalleryOptions = new System.Windows.Forms.Button();
            this.w_cbMasterPage = new System.Windows.Forms.CheckBox();
            this.w_cbCopyMasterPages = new System.Windows.Forms.CheckBox();
            this.w_cbApplySiteTheme = new System.Windows.Forms.CheckBox();
            this.w_btnEditIgnoreList = new System.Windows.Forms.Button();
            this.w_btnMapListNames = new System.Windows.Forms.Button();
            this.w_createSiteControl = new Brabefen.SharePoint.Widgets.SPCreateSiteCollectionControl();
            this.w_gbSiteCopyOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(464, 613);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 13;
            this.w_btnCancel.Text = "&Cancel";
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(376, 613);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 12;
            this.w_btnOK.Text = "&OK";
            this.w_btnOK.Click += new System.EventHandler(this.w_btnOK_Click);
            // 
            // w_cbPermissions
            // 
            this.w_cbPermissions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbPermissions.Location = new System.Drawing.Point(9, 244);
            this.w_cbPermissions.Name = "w_cbPermissions";
            this.w_cbPermissions.Size = new System.Drawing.Size(165, 24);
            this.w_cbPermissions.TabIndex = 40;
            this.w_cbPermissions.Text = "Copy site permissions";
            this.w_cbPermissions.UseVisualStyleBackColor = true;
            this.w_cbPermissions.CheckedChanged += new System.EventHandler(this.On_Permissions_Checked);
            // 
            // w_btnWebPartPageOptions
            // 
            this.w_btnWebPartPageOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnWebPartPageOptions.Enabled = false;
            this.w_btnWebPartPageOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnWebPartPageOptions.Location = new System.Drawing.Point(178, 225);
            this.w_btnWebPartPageOptions.Name = "w_btnWebPartPageOptions";
            this.w_btnWebPartPageOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnWebPartPageOptions.TabIndex = 39;
            this.w_btnWebPartPageOptions.Text = "...";
            this.w_btnWebPartPageOptions.Click += new System.EventHandler(this.On_btnWebPartPageOptions_Click);
            // 
            // w_checkBoxCopyWebPartPage
            // 
            this.w_checkBoxCopyWebPartPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_checkBoxCopyWebPartPage.Location = new System.Drawing.Point(9, 222);
            this.w_checkBoxCopyWebPartPage.Name = "w_checkBoxCopyWebPartPage";
            this.w_checkBoxCopyWebPartPage.Size = new System.Drawing.Size(165, 24);
            this.w_checkBoxCopyWebPartPage.TabIndex = 38;
            this.w_checkBoxCopyWebPartPage.Text = "Copy web parts";
            this.w_checkBoxCopyWebPartPage.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyWebPartPage.Click += new System.EventHandler(this.On_checkBoxCopyWebPartPage_CheckChanged);
            // 
            // w_btnMapTemplates
            // 
            this.w_btnMapTemplates.Enabled = false;
            this.w_btnMapTemplates.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnMapTemplates.Location = new System.Drawing.Point(178, 85);
            this.w_btnMapTemplates.Name = "w_btnMapTemplates";
            this.w_btnMapTemplates.Size = new System.Drawing.Size(24, 16);
            this.w_btnMapTemplates.TabIndex = 37;
            this.w_btnMapTemplates.Text = "...";
            this.w_btnMapTemplates.Click += new System.EventHandler(this.w_btnMapTemplates_Click);
            // 
            // w_radioButtonMapTemplates
            // 
            this.w_radioButtonMapTemplates.Location = new System.Drawing.Point(44, 81);
            this.w_radioButtonMapTemplates.Name = "w_radioButtonMapTemplates";
            this.w_radioButtonMapTemplates.Size = new System.Drawing.Size(106, 24);
            this.w_radioButtonMapTemplates.TabIndex = 36;
            this.w_radioButtonMapTemplates.TabStop = true;
            this.w_radioButtonMapTemplates.Text = "Map templates";
            this.w_radioButtonMapTemplates.UseVisualStyleBackColor = true;
            // 
            // w_radioButtonUsingTemplate
            // 
            this.w_radioButtonUsingTemplate.Location = new System.Drawing.Point(44, 57);
            this.w_radioButtonUsingTemplate.Name = "w_radioButtonUsingTemplate";
            this.w_radioButtonUsingTemplate.Size = new System.Drawing.Size(106, 24);
            this.w_radioButtonUsingTemplate.TabIndex = 35;
            this.w_radioButtonUsingTemplate.TabStop = true;
            this.w_radioButtonUsingTemplate.Text = "Using template";
            this.w_radioButtonUsingTemplate.UseVisualStyleBackColor = true;
            this.w_radioButtonUsingTemplate.CheckedChanged += new System.EventHandler(this.w_radioButtonUsingTemplate_CheckedChanged);
            // 
            // w_btnListOptions
            // 
            this.w_btnListOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnListOptions.Enabled = false;
            this.w_btnListOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnListOptions.Location = new System.Drawing.Point(178, 150);
            this.w_btnListOptions.Name = "w_btnListOptions";
            this.w_btnListOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnListOptions.TabIndex = 34;
            this.w_btnListOptions.Text = "...";
            this.w_btnListOptions.Click += new System.EventHandler(this.On_btnListOptions_Click);
            // 
            // w_comboChildTemplate
            // 
            this.w_comboChildTemplate.DisplayMember = "DisplayName";
            this.w_comboChildTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboChildTemplate.FormattingEnabled = true;
            this.w_comboChildTemplate.Location = new System.Drawing.Point(156, 59);
            this.w_comboChildTemplate.Name = "w_comboChildTemplate";
            this.w_comboChildTemplate.Size = new System.Drawing.Size(198, 21);
            this.w_comboChildTemplate.Sorted = true;
            this.w_comboChildTemplate.TabIndex = 33;
            // 
            // w_checkBoxCopyListContent
            // 
            this.w_checkBoxCopyListContent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_checkBoxCopyListContent.Location = new System.Drawing.Point(9, 146);
            this.w_checkBoxCopyListContent.Name = "w_checkBoxCopyListContent";
            this.w_checkBoxCopyListContent.Size = new System.Drawing.Size(165, 24);
            this.w_checkBoxCopyListContent.TabIndex = 32;
            this.w_checkBoxCopyListContent.Text = "Copy list and library content";
            this.w_checkBoxCopyListContent.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyListContent.Click += new System.EventHandler(this.On_checkBoxCopyListContent_CheckedChanged);
            // 
            // w_checkBoxCopyChild
            // 
            this.w_checkBoxCopyChild.Location = new System.Drawing.Point(9, 33);
            this.w_checkBoxCopyChild.Name = "w_checkBoxCopyChild";
            this.w_checkBoxCopyChild.Size = new System.Drawing.Size(110, 24);
            this.w_checkBoxCopyChild.TabIndex = 31;
            this.w_checkBoxCopyChild.Text = "Copy child sites";
            this.w_checkBoxCopyChild.UseVisualStyleBackColor = true;
            this.w_checkBoxCopyChild.Click += new System.EventHandler(this.w_checkBoxCopyChild_CheckedChanged);
            // 
            // w_gbSiteCopyOptions
            // 
            this.w_gbSiteCopyOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnEditSiteFilters);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_cbComprehensiveLinkCorrection);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnPermissionsOptions);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnMasterPageGalleryOptions);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_cbMasterPage);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_cbCopyMasterPages);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_cbApplySiteTheme);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnEditIgnoreList);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnMapListNames);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_radioButtonUsingTemplate);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_cbPermissions);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_checkBoxCopyChild);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnWebPartPageOptions);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_checkBoxCopyListContent);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_checkBoxCopyWebPartPage);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_comboChildTemplate);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnMapTemplates);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_btnListOptions);
            this.w_gbSiteCopyOptions.Controls.Add(this.w_radioButtonMapTemplates);
            this.w_gbSiteCopyOptions.Location = new System.Drawing.Point(5, 263);
            this.w_gbSiteCopyOptions.Name = "w_gbSiteCopyOptions";
            this.w_gbSiteCopyOptions.Size = new System.Drawing.Size(534, 344);
            this.w_gbSiteCopyOptions.TabIndex = 41;
            this.w_gbSiteCopyOptions.TabStop = false;
            // 
            // w_btnEditSiteFilters
            // 
            this.w_btnEditSiteFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnEditSiteFilters.Location = new System.Drawing.Point(51, 107);
            this.w_btnEditSiteFilters.Name = "w_btnEditSiteFilters";
            this.w_btnEditSiteFilters.Size = new System.Drawing.Size(151, 21);
            this.w_btnEditSiteFilters.TabIndex = 50;
            this.w_btnEditSiteFilters.Text = "Edit Site Filters...";
            this.w_btnEditSiteFilters.UseVisualStyleBackColor = true;
            this.w_btnEditSiteFilters.Click += new System.EventHandler(this.w_btnEditSiteFilters_Click);
            // 
            // w_cbComprehensiveLinkCorrection
            // 
            this.w_cbComprehensiveLinkCorrection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbComprehensiveLinkCorrection.Location = new System.Drawing.Point(9, 268);
            this.w_cbComprehensiveLinkCorrection.Name = "w_cbBucketCorrect";
            this.w_cbComprehensiveLinkCorrection.Size = new System.Drawing.Size(345, 24);
            this.w_cbComprehensiveLinkCorrection.TabIndex = 48;
            this.w_cbComprehensiveLinkCorrection.Text = "Enable comprehensive link correction";
            this.w_cbComprehensiveLinkCorrection.UseVisualStyleBackColor = true;
            // 
            // w_btnPermissionsOptions
            // 
            this.w_btnPermissionsOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnPermissionsOptions.Enabled = false;
            this.w_btnPermissionsOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnPermissionsOptions.Location = new System.Drawing.Point(178, 247);
            this.w_btnPermissionsOptions.Name = "w_btnPermissionsOptions";
            this.w_btnPermissionsOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnPermissionsOptions.TabIndex = 47;
            this.w_btnPermissionsOptions.Text = "...";
            this.w_btnPermissionsOptions.Click += new System.EventHandler(this.On_PermissionsOptions_Clicked);
            // 
            // w_btnMasterPageGalleryOptions
            // 
            this.w_btnMasterPageGalleryOptions.Enabled = false;
            this.w_btnMasterPageGalleryOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_btnMasterPageGalleryOptions.Location = new System.Drawing.Point(178, 13);
            this.w_btnMasterPageGalleryOptions.Name = "w_btnMasterPageGalleryOptions";
            this.w_btnMasterPageGalleryOptions.Size = new System.Drawing.Size(24, 16);
            this.w_btnMasterPageGalleryOptions.TabIndex = 46;
            this.w_btnMasterPageGalleryOptions.Text = "...";
            this.w_btnMasterPageGalleryOptions.Click += new System.EventHandler(this.On_btnPageGallery_Click);
            // 
            // w_cbMasterPage
            // 
            this.w_cbMasterPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbMasterPage.Location = new System.Drawing.Point(9, 314);
            this.w_cbMasterPage.Name = "w_cbMasterPage";
            this.w_cbMasterPage.Size = new System.Drawing.Size(345, 24);
            this.w_cbMasterPage.TabIndex = 45;
            this.w_cbMasterPage.Text = "Apply master page";
            this.w_cbMasterPage.UseVisualStyleBackColor = true;
            // 
            // w_cbCopyMasterPages
            // 
            this.w_cbCopyMasterPages.Location = new System.Drawing.Point(9, 9);
            this.w_cbCopyMasterPages.Name = "w_cbCopyMasterPages";
            this.w_cbCopyMasterPages.Size = new System.Drawing.Size(165, 24);
            this.w_cbCopyMasterPages.TabIndex = 44;
            this.w_cbCopyMasterPages.Text = "Copy master page gallery";
            this.w_cbCopyMasterPages.UseVisualStyleBackColor = true;
            this.w_cbCopyMasterPages.CheckedChanged += new System.EventHandler(this.On_cbCopyMasterPages_Checked);
            this.w_cbCopyMasterPages.EnabledChanged += new System.EventHandler(this.On_cbCopyMasterPageGallery_Enabled);
            // 
            // w_cbApplySiteTheme
            // 
            this.w_cbApplySiteTheme.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbApplySiteTheme.Location = new System.Drawing.Point(9, 290);
            this.w_cbApplySiteTheme.Name = "w_cbApplySiteTheme";
            this.w_cbApplySiteTheme.Size = new System.Drawing.Size(345, 24);
            this.w_cbApplySiteTheme.TabIndex = 43;
            this.w_cbApplySiteTheme.Text = "Apply site theme";
            this.w_cbApplySiteTheme.UseVisualStyleBackColor = true;
            // 
            // w_btnEditIgnoreList
            // 
            this.w_btnEditIgnoreList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnEditIgnoreList.Location = new System.Drawing.Point(51, 172);
            this.w_btnEditIgnoreList.Name = "w_btnEditIgnoreList";
            this.w_btnEditIgnoreList.Size = new System.Drawing.Size(151, 21);
            this.w_btnEditIgnoreList.TabIndex = 42;
            this.w_btnEditIgnoreList.Text = "Edit List Filters...";
            this.w_btnEditIgnoreList.UseVisualStyleBackColor = true;
            this.w_btnEditIgnoreList.Click += new System.EventHandler(this.w_btnEditIgnoreList_Click);
            // 
            // w_btnMapListNames
            // 
            this.w_btnMapListNames.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_btnMapListNames.Location = new System.Drawing.Point(51, 199);
            this.w_btnMapListNames.Name = "w_btnMapListNames";
            this.w_btnMapListNames.Size = new System.Drawing.Size(151, 21);
            this.w_btnMapListNames.TabIndex = 41;
            this.w_btnMapListNames.Text = "Map List Names...";
            this.w_btnMapListNames.UseVisualStyleBackColor = true;
            this.w_btnMapListNames.Click += new System.EventHandler(this.On_MapListNames_Clicked);
            // 
            // w_createSiteControl
            // 
            this.w_createSiteControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.w_createSiteControl.Location = new System.Drawing.Point(1, -2);
            this.w_createSiteControl.Name = "w_createSiteControl";
            this.w_createSiteControl.Settings = null;
            this.w_createSiteControl.Size = new System.Drawing.Size(544, 268);
            this.w_createSiteControl.TabIndex = 0;
            this.w_createSiteControl.Target = null;
            // 
            // SPCopySiteCollectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(546, 648);
            this.Controls.Add(this.w_gbSiteCopyOptions);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_createSiteControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SPCopySiteCollectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Site Collection";
            this.Load += new System.EventHandler(this.SPCopySiteCollectionDialog_Load);
            this.w_gbSiteCopyOptions.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
