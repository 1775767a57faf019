/*
 * Lets the user pick which of the source site's users to copy, by login name, and set the
 * overwrite and database-write options, all pre-filled from an operation's current values. The
 * constructor reads the operation once. After the dialog closes, the caller reads the results back
 * through getSelectedLoginNames, OverwriteExisting and AllowSql. A static flag shared by all
 * instances decides whether the database-write check box can be changed.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Modal picker of the users of the source site to copy, checked as the operation lists them,
    /// with the operation's options; OK and Cancel close it through their DialogResult values.
    /// </summary>
    public class SPCopyUsersDialog : Form
    {
        #region Fields

        /// <summary>
        /// Read only in the constructor, so changing it after a dialog is built leaves that
        /// dialog's check box as it was.
        /// </summary>
        private static bool s_bWritingToSharePointDatabaseAccessible = false;

        private System.Windows.Forms.Button w_bOkay;
        private System.Windows.Forms.Button w_bCancel;
        private System.Windows.Forms.Label w_lblUsers;
        private System.Windows.Forms.CheckedListBox w_clbUsers;
        private System.Windows.Forms.CheckBox w_cbOverwriteExisting;
        private System.Windows.Forms.CheckBox w_cbAllowSql;

        #endregion Fields

        #region Constructors

        public SPCopyUsersDialog(SPCopyUsersOperation operation)
        {
            InitializeComponent();

            // The source node's Node must be an SPWeb, or the cast throws InvalidCastException.
            // Each user is checked when the operation's UserLoginNames already holds its login
            // name, and the Sorted list box shows the users alphabetically, not in Users order.
            foreach (SPUser user in ((SPWeb)operation.SourceNode.Node).Users)
                w_clbUsers.Items.Add(user.LoginName, operation.UserLoginNames.Contains(user.LoginName));
            w_cbOverwriteExisting.Checked = operation.OverwriteExisting;
            w_cbAllowSql.Checked = operation.AllowSql;
            // A disabled box keeps the operation's AllowSql value, so AllowSql can still return
            // true when the user could not change it.
            w_cbAllowSql.Enabled = WritingToSharePointDatabaseAccessible;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Whether the option to write to the SharePoint database is offered (set by the
        /// -accessuserdbwrite switch).
        /// </summary>
        public static bool WritingToSharePointDatabaseAccessible
        {
            get { return s_bWritingToSharePointDatabaseAccessible; }
            set { s_bWritingToSharePointDatabaseAccessible = value; }
        }

        public bool AllowSql
        {
            get { return w_cbAllowSql.Checked; }
        }

        public bool OverwriteExisting
        {
            get { return w_cbOverwriteExisting.Checked; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns a new list in the list box's sorted order, empty if nothing is checked; the
        /// string cast holds because the constructor adds only login-name strings.
        /// </summary>
        public List<string> getSelectedLoginNames()
        {
            List<string> loginNames = new List<string>();
            foreach (string sLoginName in w_clbUsers.CheckedItems)
                loginNames.Add(sLoginName);
            return loginNames;
        }

        #region Designer generated code

        private void InitializeComponent()
        {
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_lblUsers = new System.Windows.Forms.Label();
            this.w_clbUsers = new System.Windows.Forms.CheckedListBox();
            this.w_cbOverwriteExisting = new System.Windows.Forms.CheckBox();
            this.w_cbAllowSql = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // w_lblUsers
            // 
            this.w_lblUsers.AutoSize = true;
            this.w_lblUsers.Location = new System.Drawing.Point(12, 9);
            this.w_lblUsers.Name = "w_lblUsers";
            this.w_lblUsers.Text = "Users to copy:";
            // 
            // w_clbUsers
            // 
            this.w_clbUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_clbUsers.CheckOnClick = true;
            this.w_clbUsers.IntegralHeight = false;
            this.w_clbUsers.Location = new System.Drawing.Point(12, 27);
            this.w_clbUsers.Name = "w_clbUsers";
            this.w_clbUsers.Size = new System.Drawing.Size(320, 200);
            this.w_clbUsers.Sorted = true;
            this.w_clbUsers.TabIndex = 0;
            // 
            // w_cbOverwriteExisting
            // 
            this.w_cbOverwriteExisting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbOverwriteExisting.AutoSize = true;
            this.w_cbOverwriteExisting.Location = new System.Drawing.Point(12, 235);
            this.w_cbOverwriteExisting.Name = "w_cbOverwriteExisting";
            this.w_cbOverwriteExisting.TabIndex = 1;
            this.w_cbOverwriteExisting.Text = "Overwrite existing users";
            // 
            // w_cbAllowSql
            // 
            this.w_cbAllowSql.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_cbAllowSql.AutoSize = true;
            this.w_cbAllowSql.Location = new System.Drawing.Point(12, 258);
            this.w_cbAllowSql.Name = "w_cbAllowSql";
            this.w_cbAllowSql.TabIndex = 2;
            this.w_cbAllowSql.Text = "Write directly to the SharePoint database";
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_bOkay.Location = new System.Drawing.Point(176, 289);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 3;
            this.w_bOkay.Text = "OK";
            // 
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(257, 289);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 4;
            this.w_bCancel.Text = "Cancel";
            // 
            // SPCopyUsersDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(344, 324);
            this.Controls.Add(this.w_lblUsers);
            this.Controls.Add(this.w_clbUsers);
            this.Controls.Add(this.w_cbOverwriteExisting);
            this.Controls.Add(this.w_cbAllowSql);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.MinimizeBox = false;
            this.Name = "SPCopyUsersDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Users";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion Methods
    }
}
