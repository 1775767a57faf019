/*
 * A modal form edits a SPUpdateWorkflowSettings object that holds three switches (check in,
 * publish and approve), each with a comment. Assigning Settings copies its six values into the
 * controls through LoadUI. Clicking OK copies the controls back into that same object through
 * SaveUI before the form closes with OK, while Cancel leaves the object untouched. Each check box
 * enables or disables its comment text box whenever it changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    public class SPUpdateWorkflowDialog : System.Windows.Forms.Form
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // components of the dialog
        private System.Windows.Forms.Button w_btnOK;
        private System.Windows.Forms.CheckBox w_checkBoxCheckin;
        private System.Windows.Forms.TextBox w_txtCheckinComments;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.CheckBox w_checkBoxPublish;
        private System.Windows.Forms.TextBox w_txtPublishComments;
        private System.Windows.Forms.CheckBox w_checkBoxApprove;
        private System.Windows.Forms.TextBox w_txtApproveComments;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Stays null until Settings is assigned; LoadUI and SaveUI use it without a null check, so
        /// assigning null or clicking OK before any assignment throws a NullReferenceException.
        /// </summary>
        private SPUpdateWorkflowSettings m_settings;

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
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_checkBoxCheckin = new System.Windows.Forms.CheckBox();
            this.w_txtCheckinComments = new System.Windows.Forms.TextBox();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_checkBoxPublish = new System.Windows.Forms.CheckBox();
            this.w_txtPublishComments = new System.Windows.Forms.TextBox();
            this.w_checkBoxApprove = new System.Windows.Forms.CheckBox();
            this.w_txtApproveComments = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(220, 188);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 0;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.UseVisualStyleBackColor = true;
            this.w_btnOK.Click += new System.EventHandler(this.On_btnOK_clicked);
            // 
            // w_checkBoxCheckin
            // 
            this.w_checkBoxCheckin.AutoSize = true;
            this.w_checkBoxCheckin.Checked = true;
            this.w_checkBoxCheckin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.w_checkBoxCheckin.Location = new System.Drawing.Point(12, 11);
            this.w_checkBoxCheckin.Name = "w_checkBoxCheckin";
            this.w_checkBoxCheckin.Size = new System.Drawing.Size(194, 17);
            this.w_checkBoxCheckin.TabIndex = 1;
            this.w_checkBoxCheckin.Text = "Check in documents if checked out";
            this.w_checkBoxCheckin.UseVisualStyleBackColor = true;
            this.w_checkBoxCheckin.CheckedChanged += new System.EventHandler(this.On_checkBoxCheckin_CheckedChanged);
            // 
            // w_txtCheckinComments
            // 
            this.w_txtCheckinComments.Location = new System.Drawing.Point(103, 34);
            this.w_txtCheckinComments.Name = "w_txtCheckinComments";
            this.w_txtCheckinComments.Size = new System.Drawing.Size(251, 20);
            this.w_txtCheckinComments.TabIndex = 2;
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(301, 188);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 3;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.UseVisualStyleBackColor = true;
            // 
            // w_checkBoxPublish
            // 
            this.w_checkBoxPublish.AutoSize = true;
            this.w_checkBoxPublish.Checked = true;
            this.w_checkBoxPublish.CheckState = System.Windows.Forms.CheckState.Checked;
            this.w_checkBoxPublish.Location = new System.Drawing.Point(12, 63);
            this.w_checkBoxPublish.Name = "w_checkBoxPublish";
            this.w_checkBoxPublish.Size = new System.Drawing.Size(340, 17);
            this.w_checkBoxPublish.TabIndex = 4;
            this.w_checkBoxPublish.Text = "Publish documents (minor versions must be enabled on target lists) ";
            this.w_checkBoxPublish.UseVisualStyleBackColor = true;
            this.w_checkBoxPublish.CheckedChanged += new System.EventHandler(this.On_checkBoxPublish_CheckedChanged);
            // 
            // w_txtPublishComments
            // 
            this.w_txtPublishComments.Location = new System.Drawing.Point(103, 86);
            this.w_txtPublishComments.Name = "w_txtPublishComments";
            this.w_txtPublishComments.Size = new System.Drawing.Size(251, 20);
            this.w_txtPublishComments.TabIndex = 5;
            // 
            // w_checkBoxApprove
            // 
            this.w_checkBoxApprove.AutoSize = true;
            this.w_checkBoxApprove.Checked = true;
            this.w_checkBoxApprove.CheckState = System.Windows.Forms.CheckState.Checked;
            this.w_checkBoxApprove.Location = new System.Drawing.Point(12, 121);
            this.w_checkBoxApprove.Name = "w_checkBoxApprove";
            this.w_checkBoxApprove.Size = new System.Drawing.Size(328, 17);
            this.w_checkBoxApprove.TabIndex = 6;
            this.w_checkBoxApprove.Text = "Approve documents (moderation must be enabled on target lists)";
            this.w_checkBoxApprove.UseVisualStyleBackColor = true;
            this.w_checkBoxApprove.CheckedChanged += new System.EventHandler(this.On_checkBoxApprove_CheckedChanged);
            // 
            // w_txtApproveComments
            // 
            this.w_txtApproveComments.Location = new System.Drawing.Point(103, 144);
            this.w_txtApproveComments.Name = "w_txtApproveComments";
            this.w_txtApproveComments.Size = new System.Drawing.Size(251, 20);
            this.w_txtApproveComments.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(41, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Comments";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(41, 89);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Comments";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(41, 147);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Comments";
            // 
            // SPUpdateWorkflowDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(388, 223);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.w_txtApproveComments);
            this.Controls.Add(this.w_checkBoxApprove);
            this.Controls.Add(this.w_txtPublishComments);
            this.Controls.Add(this.w_checkBoxPublish);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_txtCheckinComments);
            this.Controls.Add(this.w_checkBoxCheckin);
            this.Controls.Add(this.w_btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SPUpdateWorkflowDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Publish SharePoint Documents";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public SPUpdateWorkflowDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }

        public SPUpdateWorkflowSettings Settings
        {
            get { return m_settings; }
            set
            {
                m_settings = value;
                // Assigning Settings overwrites whatever the controls hold, so values set earlier
                // through Checkin, Publish, Approve or the comment properties are lost.
                LoadUI();
            }
        }

        // public interface
        public bool Checkin
        {
            get { return w_checkBoxCheckin.Checked; }
            set { w_checkBoxCheckin.Checked = value; }
        }
        public string CheckinComment
        {
            get { return w_txtCheckinComments.Text; }
            set { w_txtCheckinComments.Text = value; }
        }
        public bool Approve
        {
            get { return w_checkBoxApprove.Checked; }
            set { w_checkBoxApprove.Checked = value; }
        }
        public string ApproveComment
        {
            get { return w_txtApproveComments.Text; }
            set { w_txtApproveComments.Text = value; }
        }
        public bool Publish
        {
            get { return w_checkBoxPublish.Checked; }
            set { w_checkBoxPublish.Checked = value; }
        }
        public string PublishComment
        {
            get { return w_txtPublishComments.Text; }
            set { w_txtPublishComments.Text = value; }
        }

        // implementation
        void LoadUI()
        {
            Checkin = Settings.CheckIn;
            CheckinComment = Settings.CheckInComment;
            Approve = Settings.Approve;
            ApproveComment = Settings.ApproveComment;
            Publish = Settings.Publish;
            PublishComment = Settings.PublishComment;
        }
        /// <summary>
        /// Comment text is written even when its box is unchecked, so a comment typed before
        /// unchecking still reaches the settings.
        /// </summary>
        void SaveUI()
        {
            Settings.CheckIn = Checkin;
            Settings.CheckInComment = CheckinComment;
            Settings.Approve = Approve;
            Settings.ApproveComment = ApproveComment;
            Settings.Publish = Publish;
            Settings.PublishComment = PublishComment;
        }
        /// <summary>
        /// The check boxes start checked and the text boxes start enabled, so enablement only needs
        /// to follow CheckedChanged; when LoadUI sets a box to false, the event fires and disables
        /// the matching text box.
        /// </summary>
        void On_checkBoxCheckin_CheckedChanged(object sender, EventArgs e)
        {
            w_txtCheckinComments.Enabled = w_checkBoxCheckin.Checked;
        }
        void On_checkBoxPublish_CheckedChanged(object sender, EventArgs e)
        {
            w_txtPublishComments.Enabled = w_checkBoxPublish.Checked;
        }
        void On_checkBoxApprove_CheckedChanged(object sender, EventArgs e)
        {
            w_txtApproveComments.Enabled = w_checkBoxApprove.Checked;
        }
        void On_btnOK_clicked(object sender, EventArgs e)
        {
            SaveUI();
            // The OK button already carries DialogResult.OK from the designer; SaveUI runs first
            // so the settings are updated before the form closes.
            this.DialogResult = DialogResult.OK;
        }
    }
}
