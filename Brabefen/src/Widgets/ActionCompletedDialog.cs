/*
 * Shows a finished action's name in the title and its message, plus its results link only when
 * that link is non-empty. Clicking the link passes its text to Process.Start and shows any
 * exception in a warning box. OK is both the accept and the cancel button, so Enter and Esc both
 * close the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    /// <summary>
    /// Shown when an action has finished: its result text and, when it has one, a link to its results.
    /// </summary>
    public class ActionCompletedDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label w_lblMessage;
        private System.Windows.Forms.LinkLabel w_linkResults;
        private System.Windows.Forms.Button w_btnOK;

        public ActionCompletedDialog(Brabefen.Action action)
        {
            InitializeComponent();
            this.Text = action.Name + " finished";
            w_lblMessage.Text = action.Message;
            w_linkResults.Text = action.ResultsLink;
            w_linkResults.Visible = !String.IsNullOrEmpty(action.ResultsLink);
        }

        private void On_linkResults_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(w_linkResults.Text);
            }
            catch (Exception ex)
            {
                // The failure is reported in a message box and the dialog stays open.
                MessageBox.Show("Error: \n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void InitializeComponent()
        {
            this.w_lblMessage = new System.Windows.Forms.Label();
            this.w_linkResults = new System.Windows.Forms.LinkLabel();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_lblMessage
            // 
            this.w_lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_lblMessage.Location = new System.Drawing.Point(12, 12);
            this.w_lblMessage.Name = "w_lblMessage";
            this.w_lblMessage.Size = new System.Drawing.Size(368, 90);
            this.w_lblMessage.TabIndex = 0;
            // 
            // w_linkResults
            // 
            this.w_linkResults.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_linkResults.AutoEllipsis = true;
            this.w_linkResults.Location = new System.Drawing.Point(12, 107);
            this.w_linkResults.Name = "w_linkResults";
            this.w_linkResults.Size = new System.Drawing.Size(368, 17);
            this.w_linkResults.TabIndex = 1;
            this.w_linkResults.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.On_linkResults_LinkClicked);
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(305, 131);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 2;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.UseVisualStyleBackColor = true;
            // 
            // ActionCompletedDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnOK;
            this.ClientSize = new System.Drawing.Size(392, 166);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_linkResults);
            this.Controls.Add(this.w_lblMessage);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActionCompletedDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
