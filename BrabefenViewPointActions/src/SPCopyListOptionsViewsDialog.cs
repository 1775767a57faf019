/*
 * Shows a modal options form for copying list views, where the caller sets values before
 * ShowDialog and reads them back after the user closes it. Two check boxes are exposed as bool
 * properties that read and write the controls directly. A "Map Columns" button opens a mapping
 * dialog on the form's property mapper. The mapper is reachable both through the public m_spMapper
 * field and the PropertyMapper property, which share the same storage. OK and Cancel close the
 * form only through their DialogResult settings, and the window has no control box.
 */
using System;
using System.Windows.Forms;

using Brabefen.Widgets;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Copy List Options for Views dialog
    /// </summary>
	public class SPCopyListOptionsViewsDialog : Form
	{
        private Button w_btnOK;
        private Button w_btnCancel;
        private CheckBox w_checkBoxDelete;
        private Button w_buttonMappingColumn;
        private CheckBox w_cbCopyExtraWebParts;

		private System.ComponentModel.Container components = null;
        //SP Column Mapping
        public Brabefen.Data.PropertyMapper m_spMapper = null;

        /// <summary>
        /// Basic, default constructor
        /// </summary>
        public SPCopyListOptionsViewsDialog()
		{
			// Must run before any property is used, because every getter and setter below reads or
			// writes a control created here.
			InitializeComponent();
		}

        /// <summary>
        /// Cleans up the specified disposing.
        /// </summary>
        /// <param name="disposing">Disposes of unneeded components if true - otherwise, frees just the memory pointed to </param>
        protected override void Dispose( bool disposing )
		{
			// True only when called through Dispose() rather than from the finalizer, so managed
			// components are released only on that path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
         Justification = "Designer code is excluded")]
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPCopyListOptionsViewsDialog));
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_checkBoxDelete = new System.Windows.Forms.CheckBox();
            this.w_buttonMappingColumn = new System.Windows.Forms.Button();
            this.w_cbCopyExtraWebParts = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.Cursor = System.Windows.Forms.Cursors.Default;
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(110, 84);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(72, 24);
            this.w_btnOK.TabIndex = 1;
            this.w_btnOK.Text = "OK";
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(188, 85);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(64, 23);
            this.w_btnCancel.TabIndex = 2;
            this.w_btnCancel.Text = "Cancel";
            // 
            // w_checkBoxDelete
            // 
            this.w_checkBoxDelete.Location = new System.Drawing.Point(12, 12);
            this.w_checkBoxDelete.Name = "w_checkBoxDelete";
            this.w_checkBoxDelete.Size = new System.Drawing.Size(248, 37);
            this.w_checkBoxDelete.TabIndex = 18;
            this.w_checkBoxDelete.Text = "Delete all auto generated Views that do not exist in the source";
            // 
            // w_buttonMappingColumn
            // 
            this.w_buttonMappingColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_buttonMappingColumn.Location = new System.Drawing.Point(12, 85);
            this.w_buttonMappingColumn.Name = "w_buttonMappingColumn";
            this.w_buttonMappingColumn.Size = new System.Drawing.Size(88, 23);
            this.w_buttonMappingColumn.TabIndex = 19;
            this.w_buttonMappingColumn.Text = "Map Columns";
            this.w_buttonMappingColumn.UseVisualStyleBackColor = true;
            this.w_buttonMappingColumn.Click += new System.EventHandler(this.w_buttonMappingColumn_Click);
            // 
            // w_cbCopyExtraWebParts
            // 
            this.w_cbCopyExtraWebParts.AutoSize = true;
            this.w_cbCopyExtraWebParts.Location = new System.Drawing.Point(12, 55);
            this.w_cbCopyExtraWebParts.Name = "w_cbCopyExtraWebParts";
            this.w_cbCopyExtraWebParts.Size = new System.Drawing.Size(230, 17);
            this.w_cbCopyExtraWebParts.TabIndex = 20;
            this.w_cbCopyExtraWebParts.Text = "Copy extra web parts added to view pages.";
            this.w_cbCopyExtraWebParts.UseVisualStyleBackColor = true;
            // 
            // SPCopyListOptionsViewsDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(264, 144);
            this.ControlBox = false;
            this.Controls.Add(this.w_cbCopyExtraWebParts);
            this.Controls.Add(this.w_buttonMappingColumn);
            this.Controls.Add(this.w_checkBoxDelete);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(272, 152);
            this.Name = "SPCopyListOptionsViewsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Views Options";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Gets or sets a value indicating whether [remove unused views].
        /// </summary>
        /// <value>
        /// <c>true</c> if [remove unused views]; otherwise, <c>false</c>.
        /// </value>
        public bool RemoveUnusedViews
        {
            // Keeps no separate copy, so the value always matches the check box as the user left
            // it. Setting it before ShowDialog presets the box.
            get { return w_checkBoxDelete.Checked; }
            set { w_checkBoxDelete.Checked = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [copy extra web parts].
        /// </summary>
        /// <value>
        /// <c>true</c> if [copy extra web parts]; otherwise, <c>false</c>.
        /// </value>
        public bool CopyExtraWebParts
        {
            // Like RemoveUnusedViews, this passes straight through to the check box.
            get { return w_cbCopyExtraWebParts.Checked; }
            set { w_cbCopyExtraWebParts.Checked = value; }
        }

        /// <summary>
        /// Sets if the property mappings button is enabled
        /// </summary>
        public bool AllowMappingColumns
        {
            // Write-only. Passing false disables the button, so w_buttonMappingColumn_Click cannot
            // be triggered by the user.
            set { w_buttonMappingColumn.Enabled = value; }
        }

        /// <summary>
        /// The Property Mapper used for mapping property values
        /// </summary>
        public Brabefen.Data.PropertyMapper PropertyMapper
        {
            // Backed by the public m_spMapper field, so a write through either one is seen by
            // both.
            get {return m_spMapper;}
            set { m_spMapper = value;}
        }

        /// <summary>
        /// Displays the property mapping dialog
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void w_buttonMappingColumn_Click(object sender, EventArgs e)
        {
            try
            {
                // Creates a PropertyMapperSP on first use, so the mapping dialog never receives
                // null. Note that this assignment stays in place even if the user later cancels: a
                // null mapper followed by Cancel leaves a new PropertyMapperSP here.
                if (PropertyMapper == null)
                    PropertyMapper = new PropertyMapperSP();

                PropertyMappingsDialog mappingsDialog = new PropertyMappingsDialog();
                mappingsDialog.PropertyMapper = PropertyMapper;

                DialogResult DResult = mappingsDialog.ShowDialog();
                // Any result other than OK returns early and keeps the mapper held before the
                // dialog was shown.
                if (DResult != DialogResult.OK)
                    return;
                PropertyMapper = mappingsDialog.PropertyMapper;
            }
            catch (Exception ex)
            {
                // Any exception from creating or showing the mapping dialog is reported in a
                // message box, and the options form stays open.
                MessageBox.Show("Error: mapping column " + ex.Message);
            }

        }
	}
}
