/*
 * Each property reads or writes its checkbox directly, so values set before ShowDialog preset the
 * boxes and values read afterwards are the user's choices. The three checkboxes are independent;
 * nothing here enables or disables one by another.
 */
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Modal options for copying the alerts of a site; OK and Cancel close it through their
    /// DialogResult values.
    /// </summary>
    public class SPCopyAlertsOptionsDialog : Form
    {
        #region Fields

        private System.Windows.Forms.Button w_bOkay;
        private System.Windows.Forms.Button w_bCancel;
        private System.Windows.Forms.CheckBox w_cbCopyAlerts;
        private System.Windows.Forms.CheckBox w_cbMatchViews;
        private System.Windows.Forms.CheckBox w_cbRecursive;

        #endregion Fields

        #region Constructors

        public SPCopyAlertsOptionsDialog()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public bool CopyAlerts
        {
            get { return w_cbCopyAlerts.Checked; }
            set { w_cbCopyAlerts.Checked = value; }
        }

        public bool MatchViews
        {
            get { return w_cbMatchViews.Checked; }
            set { w_cbMatchViews.Checked = value; }
        }

        public bool Recursive
        {
            get { return w_cbRecursive.Checked; }
            set { w_cbRecursive.Checked = value; }
        }

        #endregion Properties

        #region Designer generated code

        /// <summary>
        /// A fixed tool-window border keeps the dialog at its designed size.
        /// </summary>
        private void InitializeComponent()
        {
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_cbCopyAlerts = new System.Windows.Forms.CheckBox();
            this.w_cbMatchViews = new System.Windows.Forms.CheckBox();
            this.w_cbRecursive = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // w_cbCopyAlerts
            // 
            this.w_cbCopyAlerts.AutoSize = true;
            this.w_cbCopyAlerts.Location = new System.Drawing.Point(12, 12);
            this.w_cbCopyAlerts.Name = "w_cbCopyAlerts";
            this.w_cbCopyAlerts.TabIndex = 0;
            this.w_cbCopyAlerts.Text = "Copy alerts";
            // 
            // w_cbMatchViews
            // 
            this.w_cbMatchViews.AutoSize = true;
            this.w_cbMatchViews.Location = new System.Drawing.Point(12, 35);
            this.w_cbMatchViews.Name = "w_cbMatchViews";
            this.w_cbMatchViews.TabIndex = 1;
            this.w_cbMatchViews.Text = "Copy alerts on views to the matching target views";
            // 
            // w_cbRecursive
            // 
            this.w_cbRecursive.AutoSize = true;
            this.w_cbRecursive.Location = new System.Drawing.Point(12, 58);
            this.w_cbRecursive.Name = "w_cbRecursive";
            this.w_cbRecursive.TabIndex = 2;
            this.w_cbRecursive.Text = "Copy the alerts of sub sites too";
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_bOkay.Location = new System.Drawing.Point(116, 89);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 3;
            this.w_bOkay.Text = "OK";
            // 
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(197, 89);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 4;
            this.w_bCancel.Text = "Cancel";
            // 
            // SPCopyAlertsOptionsDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(284, 124);
            this.Controls.Add(this.w_cbCopyAlerts);
            this.Controls.Add(this.w_cbMatchViews);
            this.Controls.Add(this.w_cbRecursive);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SPCopyAlertsOptionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Alerts Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
