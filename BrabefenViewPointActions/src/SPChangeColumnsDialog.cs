/*
 * The caller sets SourceList and Columns, shows the dialog, and afterwards reads FieldChanges.
 * Each conversion button passes the selected column's display string and SourceList to a
 * sub-dialog. The sub-dialog's FieldChange is kept only when it closes with OK and is not null.
 * Each kept change goes both into FieldChanges and into the list of conversions shown to the user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Modal list of the columns of a list from which the user picks columns to convert to lookup
    /// or people columns; each conversion set up in SPChangeToLookupColumn or
    /// SPChangeToPeopleColumn is added to FieldChanges. OK and Cancel close it through their
    /// DialogResult values.
    /// </summary>
    public class SPChangeColumnsDialog : Form
    {
        #region Fields

        private SPList m_sourceList;
        /// <summary>
        /// Changes in the order the user set them up; the list is not cleared on Cancel, so the
        /// caller decides by DialogResult whether to use it.
        /// </summary>
        private List<SPFieldChangesCollection> m_fieldChanges = new List<SPFieldChangesCollection>();

        private System.Windows.Forms.Button w_bOkay;
        private System.Windows.Forms.Button w_bCancel;
        private System.Windows.Forms.Label w_lblColumns;
        private System.Windows.Forms.ListBox w_lbColumns;
        private System.Windows.Forms.Button w_bToLookup;
        private System.Windows.Forms.Button w_bToPeople;
        private System.Windows.Forms.Label w_lblChanges;
        private System.Windows.Forms.ListBox w_lbChanges;

        #endregion Fields

        #region Constructors

        public SPChangeColumnsDialog()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The columns offered, as "DisplayName (Name)"; read-only columns are left out.
        /// </summary>
        public PropertyDescriptorCollection Columns
        {
            set
            {
                // Setting Columns again replaces the offered columns; the sorted list box orders
                // them by their display text.
                w_lbColumns.Items.Clear();
                foreach (PropertyDescriptor property in value)
                {
                    // Only SPPropertyDescriptor entries qualify; other descriptors are skipped
                    // whether read-only or not.
                    if (property is SPPropertyDescriptor && !property.IsReadOnly)
                        w_lbColumns.Items.Add(property.DisplayName + " (" + property.Name + ")");
                }
            }
        }

        public SPList SourceList
        {
            get { return m_sourceList; }
            set { m_sourceList = value; }
        }

        public List<SPFieldChangesCollection> FieldChanges
        {
            get { return m_fieldChanges; }
        }

        #endregion Properties

        #region Methods

        private void On_ToLookupClick(object sender, EventArgs e)
        {
            // Without a selected column the button does nothing.
            if (w_lbColumns.SelectedItem == null)
                return;

            SPChangeToLookupColumn dialog = new SPChangeToLookupColumn();
            dialog.SourceList = SourceList;
            // The sub-dialog receives the whole "DisplayName (Name)" text as shown, not the bare
            // internal name.
            dialog.ColumnToChange = (string)w_lbColumns.SelectedItem;
            if (dialog.ShowDialog() == DialogResult.OK)
                AddFieldChange(dialog.FieldChange);
        }

        private void On_ToPeopleClick(object sender, EventArgs e)
        {
            if (w_lbColumns.SelectedItem == null)
                return;

            SPChangeToPeopleColumn dialog = new SPChangeToPeopleColumn();
            dialog.SourceList = SourceList;
            dialog.ColumnToChange = (string)w_lbColumns.SelectedItem;
            if (dialog.ShowDialog() == DialogResult.OK)
                AddFieldChange(dialog.FieldChange);
        }

        private void AddFieldChange(SPFieldChangesCollection fieldChange)
        {
            // A null change is ignored, so neither list grows.
            if (fieldChange == null)
                return;

            m_fieldChanges.Add(fieldChange);
            // The comparison is exact and case-sensitive; any MappingType other than "Lookup" is
            // described as a people column.
            if (fieldChange.MappingType == "Lookup")
                w_lbChanges.Items.Add(fieldChange.SourceColumn + " to a lookup of " + fieldChange.TargetLookupList.DisplayName + ": " + fieldChange.TargetColumn);
            else
                w_lbChanges.Items.Add(fieldChange.SourceColumn + " to a people column");
        }

        #region Designer generated code

        private void InitializeComponent()
        {
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_lblColumns = new System.Windows.Forms.Label();
            this.w_lbColumns = new System.Windows.Forms.ListBox();
            this.w_bToLookup = new System.Windows.Forms.Button();
            this.w_bToPeople = new System.Windows.Forms.Button();
            this.w_lblChanges = new System.Windows.Forms.Label();
            this.w_lbChanges = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // w_lblColumns
            // 
            this.w_lblColumns.AutoSize = true;
            this.w_lblColumns.Location = new System.Drawing.Point(12, 9);
            this.w_lblColumns.Name = "w_lblColumns";
            this.w_lblColumns.Text = "Columns:";
            // 
            // w_lbColumns
            // 
            this.w_lbColumns.IntegralHeight = false;
            this.w_lbColumns.Location = new System.Drawing.Point(12, 27);
            this.w_lbColumns.Name = "w_lbColumns";
            this.w_lbColumns.Size = new System.Drawing.Size(300, 180);
            this.w_lbColumns.Sorted = true;
            this.w_lbColumns.TabIndex = 0;
            // 
            // w_bToLookup
            // 
            this.w_bToLookup.Location = new System.Drawing.Point(322, 27);
            this.w_bToLookup.Name = "w_bToLookup";
            this.w_bToLookup.Size = new System.Drawing.Size(130, 23);
            this.w_bToLookup.TabIndex = 1;
            this.w_bToLookup.Text = "Convert to Lookup...";
            this.w_bToLookup.Click += new System.EventHandler(this.On_ToLookupClick);
            // 
            // w_bToPeople
            // 
            this.w_bToPeople.Location = new System.Drawing.Point(322, 56);
            this.w_bToPeople.Name = "w_bToPeople";
            this.w_bToPeople.Size = new System.Drawing.Size(130, 23);
            this.w_bToPeople.TabIndex = 2;
            this.w_bToPeople.Text = "Convert to People...";
            this.w_bToPeople.Click += new System.EventHandler(this.On_ToPeopleClick);
            // 
            // w_lblChanges
            // 
            this.w_lblChanges.AutoSize = true;
            this.w_lblChanges.Location = new System.Drawing.Point(12, 215);
            this.w_lblChanges.Name = "w_lblChanges";
            this.w_lblChanges.Text = "Conversions to run:";
            // 
            // w_lbChanges
            // 
            this.w_lbChanges.IntegralHeight = false;
            this.w_lbChanges.Location = new System.Drawing.Point(12, 233);
            this.w_lbChanges.Name = "w_lbChanges";
            this.w_lbChanges.Size = new System.Drawing.Size(440, 90);
            this.w_lbChanges.TabIndex = 3;
            // 
            // w_bOkay
            // 
            this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_bOkay.Location = new System.Drawing.Point(296, 333);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 4;
            this.w_bOkay.Text = "OK";
            // 
            // w_bCancel
            // 
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(377, 333);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 5;
            this.w_bCancel.Text = "Cancel";
            // 
            // SPChangeColumnsDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(464, 368);
            this.Controls.Add(this.w_lblColumns);
            this.Controls.Add(this.w_lbColumns);
            this.Controls.Add(this.w_bToLookup);
            this.Controls.Add(this.w_bToPeople);
            this.Controls.Add(this.w_lblChanges);
            this.Controls.Add(this.w_lbChanges);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SPChangeColumnsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Change Column Data";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion Methods
    }
}
