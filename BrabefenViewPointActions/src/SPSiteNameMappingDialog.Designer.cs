namespace Brabefen.ViewPoint.Actions
{
    partial class SPSiteNameMappingDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPSiteNameMappingDialog));
            this.w_lvMapList = new System.Windows.Forms.ListView();
            this.w_hdrSource = new System.Windows.Forms.ColumnHeader();
            this.w_hdrTarget = new System.Windows.Forms.ColumnHeader();
            this.w_hdrTitle = new System.Windows.Forms.ColumnHeader();
            this.w_ctxMappings = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.w_ctxBtnAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.w_ctxBtnEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.w_ctxBtnRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_tsMenuBar = new System.Windows.Forms.ToolStrip();
            this.w_tsBtnAdd = new System.Windows.Forms.ToolStripButton();
            this.w_tsBtnEdit = new System.Windows.Forms.ToolStripButton();
            this.w_tsBtnRemove = new System.Windows.Forms.ToolStripButton();
            this.w_ctxMappings.SuspendLayout();
            this.w_tsMenuBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_lvMapList
            // 
            this.w_lvMapList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lvMapList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.w_hdrSource,
            this.w_hdrTarget,
            this.w_hdrTitle});
            this.w_lvMapList.ContextMenuStrip = this.w_ctxMappings;
            this.w_lvMapList.FullRowSelect = true;
            this.w_lvMapList.HideSelection = false;
            this.w_lvMapList.Location = new System.Drawing.Point(9, 30);
            this.w_lvMapList.MultiSelect = false;
            this.w_lvMapList.Name = "w_lvMapList";
            this.w_lvMapList.Size = new System.Drawing.Size(485, 172);
            this.w_lvMapList.TabIndex = 3;
            this.w_lvMapList.UseCompatibleStateImageBehavior = false;
            this.w_lvMapList.View = System.Windows.Forms.View.Details;
            // 
            // w_hdrSource
            // 
            this.w_hdrSource.Text = "Source Site URL Name";
            this.w_hdrSource.Width = 160;
            // 
            // w_hdrTarget
            // 
            this.w_hdrTarget.Text = "Target Site URL Name";
            this.w_hdrTarget.Width = 160;
            // 
            // w_hdrTitle
            // 
            this.w_hdrTitle.Text = "Target Site Title";
            this.w_hdrTitle.Width = 160;
            // 
            // w_ctxMappings
            // 
            this.w_ctxMappings.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_ctxBtnAdd,
            this.w_ctxBtnEdit,
            this.w_ctxBtnRemove});
            this.w_ctxMappings.Name = "w_ctxMappings";
            this.w_ctxMappings.Size = new System.Drawing.Size(118, 70);
            this.w_ctxMappings.Opening += new System.ComponentModel.CancelEventHandler(this.w_ctxMappings_Opening);
            // 
            // w_ctxBtnAdd
            // 
            this.w_ctxBtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("w_ctxBtnAdd.Image")));
            this.w_ctxBtnAdd.Name = "w_ctxBtnAdd";
            this.w_ctxBtnAdd.Size = new System.Drawing.Size(117, 22);
            this.w_ctxBtnAdd.Text = "Add";
            this.w_ctxBtnAdd.Click += new System.EventHandler(this.On_Add_Clicked);
            // 
            // w_ctxBtnEdit
            // 
            this.w_ctxBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("w_ctxBtnEdit.Image")));
            this.w_ctxBtnEdit.Name = "w_ctxBtnEdit";
            this.w_ctxBtnEdit.Size = new System.Drawing.Size(117, 22);
            this.w_ctxBtnEdit.Text = "Edit";
            this.w_ctxBtnEdit.Click += new System.EventHandler(this.On_Edit_Clicked);
            // 
            // w_ctxBtnRemove
            // 
            this.w_ctxBtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("w_ctxBtnRemove.Image")));
            this.w_ctxBtnRemove.Name = "w_ctxBtnRemove";
            this.w_ctxBtnRemove.Size = new System.Drawing.Size(117, 22);
            this.w_ctxBtnRemove.Text = "Remove";
            this.w_ctxBtnRemove.Click += new System.EventHandler(this.On_Remove_Click);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(419, 208);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 13;
            this.w_btnCancel.Text = "&Cancel";
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(338, 208);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 12;
            this.w_btnOK.Text = "&OK";
            this.w_btnOK.Click += new System.EventHandler(this.On_btnOkay_Click);
            // 
            // w_tsMenuBar
            // 
            this.w_tsMenuBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.w_tsMenuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.w_tsBtnAdd,
            this.w_tsBtnEdit,
            this.w_tsBtnRemove});
            this.w_tsMenuBar.Location = new System.Drawing.Point(0, 0);
            this.w_tsMenuBar.Name = "w_tsMenuBar";
            this.w_tsMenuBar.Size = new System.Drawing.Size(502, 25);
            this.w_tsMenuBar.TabIndex = 14;
            this.w_tsMenuBar.Text = "toolStrip1";
            // 
            // w_tsBtnAdd
            // 
            this.w_tsBtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("w_tsBtnAdd.Image")));
            this.w_tsBtnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsBtnAdd.Name = "w_tsBtnAdd";
            this.w_tsBtnAdd.Size = new System.Drawing.Size(49, 22);
            this.w_tsBtnAdd.Text = "Add";
            this.w_tsBtnAdd.Click += new System.EventHandler(this.On_Add_Clicked);
            // 
            // w_tsBtnEdit
            // 
            this.w_tsBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("w_tsBtnEdit.Image")));
            this.w_tsBtnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsBtnEdit.Name = "w_tsBtnEdit";
            this.w_tsBtnEdit.Size = new System.Drawing.Size(47, 22);
            this.w_tsBtnEdit.Text = "Edit";
            this.w_tsBtnEdit.Click += new System.EventHandler(this.On_Edit_Clicked);
            // 
            // w_tsBtnRemove
            // 
            this.w_tsBtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("w_tsBtnRemove.Image")));
            this.w_tsBtnRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.w_tsBtnRemove.Name = "w_tsBtnRemove";
            this.w_tsBtnRemove.Size = new System.Drawing.Size(70, 22);
            this.w_tsBtnRemove.Text = "Remove";
            this.w_tsBtnRemove.Click += new System.EventHandler(this.On_Remove_Click);
            // 
            // SPSiteNameMappingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 243);
            this.Controls.Add(this.w_tsMenuBar);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_lvMapList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SPSiteNameMappingDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Map Site Names";
            this.ResizeEnd += new System.EventHandler(this.SPSiteNameMappingDialog_ResizeEnd);
            this.w_ctxMappings.ResumeLayout(false);
            this.w_tsMenuBar.ResumeLayout(false);
            this.w_tsMenuBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView w_lvMapList;
        private System.Windows.Forms.ColumnHeader w_hdrSource;
        private System.Windows.Forms.ColumnHeader w_hdrTarget;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.Button w_btnOK;
        private System.Windows.Forms.ToolStrip w_tsMenuBar;
        private System.Windows.Forms.ToolStripButton w_tsBtnAdd;
        private System.Windows.Forms.ToolStripButton w_tsBtnEdit;
        private System.Windows.Forms.ToolStripButton w_tsBtnRemove;
        private System.Windows.Forms.ContextMenuStrip w_ctxMappings;
        private System.Windows.Forms.ToolStripMenuItem w_ctxBtnAdd;
        private System.Windows.Forms.ToolStripMenuItem w_ctxBtnEdit;
        private System.Windows.Forms.ToolStripMenuItem w_ctxBtnRemove;
        private System.Windows.Forms.ColumnHeader w_hdrTitle;
    }
}
