/*
 * Lets the user choose, for each user or group, which target role each of its source roles
 * becomes, and whether existing target permissions are deleted. DataSource fills the list with one
 * row per role mapping, each row tagged with its party mapping. It fills the drop-down with the
 * target's roles followed by DoNotMigrate. Selecting rows enables the drop-down, which then shows
 * the first selected row's target. Committing a choice rewrites the mapping of every selected row
 * in the collection itself, so the caller reads the result from the object it passed in.
 */
using System;
using System.Windows.Forms;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Modal editor of the target role that each source role of each user or group becomes; a
    /// change is made in the DataSource at once. OK and Cancel close it through their
    /// DialogResult values.
    /// </summary>
    public class SPCopyRoleMembershipDialog : Form
    {
        #region Fields

        private System.Windows.Forms.Button w_bOkay;
        private System.Windows.Forms.Button w_bCancel;
        private System.Windows.Forms.ListView w_lvMappings;
        private System.Windows.Forms.ColumnHeader w_chParty;
        private System.Windows.Forms.ColumnHeader w_chSourceRole;
        private System.Windows.Forms.ColumnHeader w_chTargetRole;
        private System.Windows.Forms.Label w_lblTargetRole;
        private System.Windows.Forms.ComboBox w_cmbTargetRole;
        private System.Windows.Forms.CheckBox w_cbDeleteExisting;

        #endregion Fields

        #region Constructors

        public SPCopyRoleMembershipDialog()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Lists each role mapping of each party; the target roles offered are those of the
        /// collection's target and DoNotMigrate.
        /// </summary>
        public SPPartyMappingCollection DataSource
        {
            set
            {
                // Both controls are cleared first, so a second assignment replaces the rows and
                // choices instead of appending to them.
                w_lvMappings.Items.Clear();
                foreach (SPPartyMapping partyMapping in value)
                {
                    foreach (SPRoleMapping roleMapping in partyMapping.RoleMappingCollection)
                    {
                        ListViewItem item = new ListViewItem(new string[] { partyMapping.Party.Name, roleMapping.Source.Name, roleMapping.Target.Name });
                        // The tag lets the change handler reach the party's mapping collection
                        // from a row.
                        item.Tag = partyMapping;
                        w_lvMappings.Items.Add(item);
                    }
                }

                w_cmbTargetRole.Items.Clear();
                foreach (SPRole role in value.Target.Roles)
                    w_cmbTargetRole.Items.Add(role.Name);
                w_cmbTargetRole.Items.Add(SPPartyMappingCollection.DoNotMigrate);
            }
        }

        public bool DeleteExisting
        {
            get { return w_cbDeleteExisting.Checked; }
            set { w_cbDeleteExisting.Checked = value; }
        }

        #endregion Properties

        #region Methods

        private void On_MappingsSelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected the drop-down is disabled, so a commit always has rows to
            // change.
            w_cmbTargetRole.Enabled = w_lvMappings.SelectedItems.Count > 0;
            if (w_lvMappings.SelectedItems.Count > 0)
                w_cmbTargetRole.SelectedItem = w_lvMappings.SelectedItems[0].SubItems[2].Text;
        }

        /// <summary>
        /// Maps the source role of each selected row to the chosen target role, in place of its
        /// mapping.
        /// </summary>
        private void On_TargetRoleSelectionChangeCommitted(object sender, EventArgs e)
        {
            foreach (ListViewItem item in w_lvMappings.SelectedItems)
            {
                SPRoleMappingCollection roleMappings = ((SPPartyMapping)item.Tag).RoleMappingCollection;
                // The row's source role name (column 1) selects the mapping; Find returns the
                // first mapping with that name.
                SPRoleMapping roleMapping = roleMappings.Find(mapping => mapping.Source.Name == item.SubItems[1].Text);
                roleMappings.Remove(roleMapping);
                // Removing and then adding puts the new mapping at the end of the collection,
                // which is why the row's text is read from the last element.
                roleMappings.Add(roleMapping.Source.Name, (string)w_cmbTargetRole.SelectedItem);
                item.SubItems[2].Text = roleMappings[roleMappings.Count - 1].Target.Name;
            }
        }

        #region Designer generated code

        private void InitializeComponent()
        {
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_lvMappings = new System.Windows.Forms.ListView();
            this.w_chParty = new System.Windows.Forms.ColumnHeader();
            this.w_chSourceRole = new System.Windows.Forms.ColumnHeader();
            this.w_chTargetRole = new System.Windows.Forms.ColumnHeader();
            this.w_lblTargetRole = new System.Windows.Forms.Label();
            this.w_cmbTargetRole = new System.Windows.Forms.ComboBox();
            this.w_cbDeleteExisting = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // w_lvMappings
            // 
            this.w_lvMappings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lvMappings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.w_chParty, this.w_chSourceRole, this.w_chTargetRole });
            this.w_lvMappings.FullRowSelect = true;
            this.w_lvMappings.HideSelection = false;
            this.w_lvMappings.Location = new System.Drawing.Point(12, 12);
            this.w_lvMappings.Name = "w_lvMappings";
            this.w_lvMappings.Size = new System.Drawing.Size(440, 220);
            this.w_lvMappings.TabIndex = 0;
            this.w_lvMappings.View = System.Windows.Forms.View.Details;
            this.w_lvMappings.SelectedIndexChanged += new System.EventHandler(this.On_MappingsSelectedIndexChanged);
            // 
            // w_chParty
            // 
            this.w_chParty.Text = "User or group";
            this.w_chParty.Width = 180;
            // 
            // w_chSourceRole
            // 
            this.w_chSourceRole.Text = "Source role";
            this.w_chSourceRole.Width = 120;
            // 
            // w_chTargetRole
            // 
            this.w_chTargetRole.Text = "Target role";
            this.w_chTargetRole.Width = 120;
            // 
            // w_lblTargetRole
            // 
            this.w_lblTargetRole.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_lblTargetRole.AutoSize = true;
            this.w_lblTargetRole.Location = new System.Drawing.Point(12, 243);
            this.w_lblTargetRole.Name = "w_lblTargetRole";
            this.w_lblTargetRole.Text = "Target role of the selected:";
            // 
            // w_cmbTargetRole
            // 
            this.w_cmbTargetRole.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cmbTargetRole.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cmbTargetRole.Enabled = false;
            this.w_cmbTargetRole.Location = new System.Drawing.Point(160, 240);
            this.w_cmbTargetRole.Name = "w_cmbTargetRole";
            this.w_cmbTargetRole.Size = new System.Drawing.Size(180, 21);
            this.w_cmbTargetRole.TabIndex = 1;
            this.w_cmbTargetRole.SelectionChangeCommitted += new System.EventHandler(this.On_TargetRoleSelectionChangeCommitted);
            // 
            // w_cbDeleteExisting
            // 
            this.w_cbDeleteExisting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbDeleteExisting.AutoSize = true;
            this.w_cbDeleteExisting.Location = new System.Drawing.Point(12, 271);
            this.w_cbDeleteExisting.Name = "w_cbDeleteExisting";
            this.w_cbDeleteExisting.TabIndex = 2;
            this.w_cbDeleteExisting.Text = "Delete the existing permissions on the target";
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_bOkay.Location = new System.Drawing.Point(296, 299);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 3;
            this.w_bOkay.Text = "OK";
            // 
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(377, 299);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 4;
            this.w_bCancel.Text = "Cancel";
            // 
            // SPCopyRoleMembershipDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(464, 334);
            this.Controls.Add(this.w_lvMappings);
            this.Controls.Add(this.w_lblTargetRole);
            this.Controls.Add(this.w_cmbTargetRole);
            this.Controls.Add(this.w_cbDeleteExisting);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.MinimizeBox = false;
            this.Name = "SPCopyRoleMembershipDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Role Membership";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion Methods
    }
}
