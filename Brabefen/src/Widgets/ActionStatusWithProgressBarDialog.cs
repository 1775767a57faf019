/*
 * Adds a progress bar to the status dialog when the action asks for one. The base constructor
 * subscribes to the action's events and builds the shared controls before this constructor's body
 * runs; only then, if UseProgressBar is set, does this class's InitializeComponent add the bar and
 * move the buttons, and the bar's range is set from the item count. The overridden status handler
 * moves the bar to the reported index and then lets the base class format the text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace Brabefen.Widgets
{
    public class ActionStatusWithProgressBarDialog : ActionStatusDialog
    {
        private System.Windows.Forms.ProgressBar w_ProgressBar;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// True only when the bar was created; without it w_ProgressBar stays null, so the status
        /// handler checks this flag first.
        /// </summary>
        private bool m_bUsingProgressBar = false;
        public ActionStatusWithProgressBarDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        public ActionStatusWithProgressBarDialog(Brabefen.Action action) : base(action)
        {
            if (action.UseProgressBar)
            {
                m_bUsingProgressBar = true;
                InitializeComponent();
                this.w_ProgressBar.Minimum = 0;
                // Range 0 to Items.Length: with 10 items, a reported progress of 10 fills the bar.
                this.w_ProgressBar.Maximum = action.Items.Length; 
                this.w_ProgressBar.Step = 1;
                this.w_ProgressBar.Visible = true;
                this.Height = 250;
            }

        }
        /// <summary>
        /// Updates the UI with the progress message during an action
        /// </summary>
        /// <param name="sender">The object that fired the event</param>
        /// <param name="iProgress">The index of the item currently being acted on,
        /// or an equivalent progress indicator</param>
        /// <param name="strMessage">The progress message</param>
        public override void On_ActionStatus(object sender, int iProgress, int iMax, string strMessage)
        {
            // Events can arrive before this constructor's body sets the flag, since subscription
            // happens in the base constructor; the flag is still false then, so the bar is left
            // alone.
            if (m_bUsingProgressBar)
            {
                // The bar takes iProgress as is; iMax is not used here.
                this.w_ProgressBar.Value = iProgress;
                this.w_ProgressBar.Show();
            }

            base.On_ActionStatus(sender, iProgress, iMax, strMessage);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.w_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Location = new System.Drawing.Point(349, 113);
            // 
            // w_btnPause
            // 
            this.w_btnPause.Location = new System.Drawing.Point(268, 113);
            // 
            // w_lblGlobal
            // 
            this.w_lblGlobal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_lblGlobal.Location = new System.Drawing.Point(12, 113);
            // 
            // w_ProgressBar
            // 
            this.w_ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_ProgressBar.BackColor = System.Drawing.SystemColors.Control;
            this.w_ProgressBar.Location = new System.Drawing.Point(11, 82);
            this.w_ProgressBar.Name = "w_ProgressBar";
            this.w_ProgressBar.Size = new System.Drawing.Size(413, 23);
            this.w_ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.w_ProgressBar.TabIndex = 5;
            // 
            // ActionStatusWithProgressBarDialog
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(432, 148);
            this.Controls.Add(this.w_ProgressBar);
            this.MaximumSize = new System.Drawing.Size(1040, 201);
            this.Name = "ActionStatusWithProgressBarDialog";
            this.Controls.SetChildIndex(this.w_btnCancel, 0);
            this.Controls.SetChildIndex(this.w_btnPause, 0);
            this.Controls.SetChildIndex(this.w_lblGlobal, 0);
            this.Controls.SetChildIndex(this.w_lblProgress, 0);
            this.Controls.SetChildIndex(this.w_ProgressBar, 0);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
