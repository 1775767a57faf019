/*
 * Shows the progress of one Brabefen.Action in a small window. The constructor subscribes to the
 * action's batch, item, status, global-status and pause/resume events, and the handlers write into
 * the labels, refresh the title and Pause button through UpdateUI, or close the window when the
 * batch ends. Cancelling, from the Cancel button or by closing the window, goes through
 * CancelAction, which pauses the action, asks the user, then aborts or resumes it. m_bCancelled
 * records that stopping is settled so On_Closing does not ask again, and m_bPaused tracks pauses
 * made with this window's own Pause button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    /// <summary>
    /// Status window for one Brabefen.Action. It follows the action's events, and closing it while
    /// the action runs asks the user to confirm stopping it.
    /// </summary>
    public class ActionStatusDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label w_lblMessage;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        protected System.Windows.Forms.Button w_btnCancel;
        protected System.Windows.Forms.Label w_lblProgress;
        /// <summary>
        /// Action being followed; stays null when the dialog is built with the parameterless
        /// constructor, and then no events are subscribed.
        /// </summary>
        private Brabefen.Action m_action;
        protected System.Windows.Forms.Button w_btnPause;
        protected System.Windows.Forms.Label w_lblGlobal;
        /// <summary>
        /// Delegates used with Invoke to re-enter a handler on the thread that owns the form.
        /// </summary>
        private delegate void PauseResumeRequestDelegate();
        private delegate void UpdateGlobalStatusDelegate(string message);

        /// <summary>
        /// Set once the action has been aborted or its batch has finished; On_Closing then lets the
        /// window close without asking.
        /// </summary>
        private bool m_bCancelled = false;
        /// <summary>
        /// Set and cleared only by the Pause button, so pauses requested elsewhere do not change
        /// it.
        /// </summary>
        private bool m_bPaused = false;

        /// <summary>
        /// this() runs first, so every control exists before any subscribed handler can write to
        /// it.
        /// </summary>
        public ActionStatusDialog(Brabefen.Action action)
            : this()
        {
            m_action = action;

            // A null action leaves the dialog unsubscribed and skips UpdateUI, which reads the
            // action's name and status.
            if (m_action == null)
                return;

            m_action.BatchStarted += new Brabefen.Action.BatchStartedHandler(On_action_BatchStarted);
            m_action.ActionStarted += new Brabefen.Action.ActionStartedHandler(this.On_ActionStarted);
            m_action.ActionStatus += new Brabefen.Action.ActionStatusHandler(this.On_ActionStatus);
            m_action.ActionFinished += new Brabefen.Action.ActionFinishedHandler(this.On_ActionFinished);
            m_action.BatchFinished += new Brabefen.Action.BatchFinishedHandler(On_action_BatchFinished);
            m_action.UpdateGlobalStatus += new Brabefen.Action.UpdateGlobalStatusHandler(On_UpdateGlobalStatus);
            // Pause and resume requests share one handler, which only refreshes the title and
            // button from the action's current Status.
            m_action.ActionPauseRequest += new Action.ActionPauseRequestHandler(On_action_PauseResumeRequest);
            m_action.ActionResumeRequest += new Action.ActionResumeRequestHandler(On_action_PauseResumeRequest);

            // Sets the title and button text before any event arrives.
            UpdateUI();
        }

        public ActionStatusDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionStatusDialog));
            this.w_lblMessage = new System.Windows.Forms.Label();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_lblProgress = new System.Windows.Forms.Label();
            this.w_btnPause = new System.Windows.Forms.Button();
            this.w_lblGlobal = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // w_lblMessage
            // 
            this.w_lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.w_lblMessage.Location = new System.Drawing.Point(8, 8);
            this.w_lblMessage.Name = "w_lblMessage";
            this.w_lblMessage.Size = new System.Drawing.Size(416, 40);
            this.w_lblMessage.TabIndex = 0;
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.Location = new System.Drawing.Point(344, 110);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 1;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.Click += new System.EventHandler(this.On_btnCancel_Click);
            // 
            // w_lblProgress
            // 
            this.w_lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lblProgress.BackColor = System.Drawing.SystemColors.Control;
            this.w_lblProgress.Location = new System.Drawing.Point(8, 59);
            this.w_lblProgress.Name = "w_lblProgress";
            this.w_lblProgress.Size = new System.Drawing.Size(416, 45);
            this.w_lblProgress.TabIndex = 2;
            // 
            // w_btnPause
            // 
            this.w_btnPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnPause.Location = new System.Drawing.Point(264, 110);
            this.w_btnPause.Name = "w_btnPause";
            this.w_btnPause.Size = new System.Drawing.Size(75, 23);
            this.w_btnPause.TabIndex = 3;
            this.w_btnPause.Text = "Pause";
            this.w_btnPause.Click += new System.EventHandler(this.On_btnPause_Click);
            // 
            // w_lblGlobal
            // 
            this.w_lblGlobal.Location = new System.Drawing.Point(8, 110);
            this.w_lblGlobal.Name = "w_lblGlobal";
            this.w_lblGlobal.Size = new System.Drawing.Size(250, 23);
            this.w_lblGlobal.TabIndex = 4;
            // 
            // ActionStatusDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(432, 148);
            this.Controls.Add(this.w_lblGlobal);
            this.Controls.Add(this.w_btnPause);
            this.Controls.Add(this.w_lblProgress);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_lblMessage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1040, 175);
            this.MinimumSize = new System.Drawing.Size(440, 175);
            this.Name = "ActionStatusDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Status";
            this.Load += new System.EventHandler(this.On_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.On_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        private void On_action_BatchStarted(object sender)
        {
            UpdateUI();
        }

        protected void On_ActionStarted(object sender, object currentItem, string strMessage, int iCurrent, int iTotal)
        {
            w_lblMessage.Text = strMessage;
        }


        /// <summary>
        /// Updates the UI with the progress message during an action
        /// </summary>
        /// <param name="sender">The object that fired the event</param>
        /// <param name="iProgress">The index of the item currently being acted on,
        /// or an equivalent progress indicator</param>
        /// <param name="strMessage">The progress message</param>
        public virtual void On_ActionStatus(
            object sender, int iProgress, int iMax, string strMessage)
        {
            string MessageContents = "";

            //for resource uploading, split parts
            if (strMessage.Contains("Uploading resource:"))
            {
                // The part up to the first colon, a line break, then everything after the last
                // slash; "Uploading resource: lib/docs/a.txt" becomes "Uploading resource:" over
                // "a.txt". With no slash, LastIndexOf gives -1 and the whole message follows.
                MessageContents = strMessage.Substring(0, strMessage.IndexOf(':') + 1) + "\n"
                                  + strMessage.Substring(strMessage.LastIndexOf('/') + 1);
            }
            //for source selection and migration, split parts
            else if ((strMessage.Contains("Migrating:")) && (strMessage.Contains(" to ")))
                MessageContents = "Accessing target: \n" + strMessage.Substring(strMessage.IndexOf(" to ") + 4);
            else
                MessageContents = strMessage;

            w_lblProgress.Text = MessageContents;
        }

        private void On_ActionFinished(object sender,
                                       object currentItem, string strMessage, int iCurrent, int iTotal)
        {
            // Clears the progress text after each item unless this window's Pause button paused
            // the action.
            w_lblProgress.Text = m_bPaused ? "(Action paused)" : "";
        }

        private void On_btnCancel_Click(object sender, System.EventArgs e)
        {
            // CancelAction returns true only when the user confirms and Abort does not throw.
            m_bCancelled = CancelAction();

            if (m_bCancelled)
                Close();
        }

        private void On_action_BatchFinished(object sender)
        {
            //The batch has quit running, add a done marker for it
            m_bCancelled = true;
            // m_bCancelled is already true here, so On_Closing returns at once instead of
            // prompting about a batch that has ended.
            Close();
        }

        private void On_Load(object sender, System.EventArgs e)
        {
            // Without an owner the form keeps its CenterParent start position.
            if (this.Owner == null)
                return;

            //center within parent
            int iX, iY;
            System.Drawing.Point owner = this.Owner.Location;
            // Owner at (100, 50) sized 800x600 and dialog 440x175 gives X = 100 + 400 - 220 = 280
            // and Y = 50 + 300 - 87 = 263, integer division dropping the half pixel.
            iX = owner.X + (this.Owner.Width / 2) - (this.Width / 2);
            iY = this.Owner.Location.Y + (this.Owner.Height / 2) - (this.Height / 2);
            this.Location = new System.Drawing.Point(iX, iY);

        }

        private void On_Closing(object sender, CancelEventArgs e)
        {
            // No action to stop, or stopping already settled: close without asking.
            if (m_action == null || m_bCancelled)
                return;

            m_bCancelled = CancelAction();
            // Declining, or an exception inside CancelAction, vetoes the close and the window
            // stays open.
            if (!m_bCancelled)
                e.Cancel = true;
        }

        private void UpdateUI()
        {
            this.Text = m_action.Name + " Status (" + m_action.Status.ToString() + ")";
            // The button label follows the action's Status, not m_bPaused.
            w_btnPause.Text = m_action.Status == Brabefen.Action.ActionStatusType.Paused ? "Continue" : "Pause";
            w_lblProgress.Text = m_bPaused ? "(Action paused)" : w_lblProgress.Text;
        }

        private bool CancelAction()
        {
            try
            {
                // The action is paused while the question is open, and UpdateUI shows the paused
                // status in the title.
                m_action.FireActionPauseRequest();
                UpdateUI();

                DialogResult dlgResult = MessageBox.Show(
                    "Stop " + m_action.Name + "?", "Cancel Action", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dlgResult == DialogResult.Yes)
                {
                    // Only this branch returns true; callers treat it as permission to close.
                    m_action.Abort();
                    return true;
                }
                else
                {
                    m_action.FireActionResumeRequest();
                    UpdateUI();
                }

                return false;
            }
            catch (Exception ex)
            {
                // An exception from pausing, aborting or resuming is shown to the user and
                // reported as not cancelled.
                MessageBox.Show("Error cancelling action: " + ex.Message,
                    "Action Status", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        private void On_btnPause_Click(object sender, EventArgs e)
        {
            // In any status other than Paused or Running, only UpdateUI runs.
            if (m_action.Status == Brabefen.Action.ActionStatusType.Paused)
            {
                m_bPaused = false;
                m_action.FireActionResumeRequest();
            }
            else if (m_action.Status == Brabefen.Action.ActionStatusType.Running)
            {
                m_action.FireActionPauseRequest();
                m_bPaused = true;
                w_lblProgress.Text = "(Action paused)";
            }
            UpdateUI();
        }

        private void On_UpdateGlobalStatus(string message)
        {
            // When the event is raised on another thread, Invoke re-enters this method on the
            // form's thread and blocks the caller until the label is set.
            if (this.InvokeRequired)
            {
                Delegate delegateUpdate = new UpdateGlobalStatusDelegate(On_UpdateGlobalStatus);
                this.Invoke(delegateUpdate, new object[] { message });
                return;
            }

            w_lblGlobal.Text = message;
        }

        private void On_action_PauseResumeRequest()
        {
            if (this.InvokeRequired)
            {
                Delegate delegateReq = new PauseResumeRequestDelegate(On_action_PauseResumeRequest);
                this.Invoke(delegateReq);
                return;
            }

            UpdateUI();
        }
    }
}
