/*
 * Asks how existing audiences should be treated, mapping three radio buttons to the three
 * AudiencePreservationType values through the AudiencePreservation property. A caller can set the
 * property before ShowDialog and read it back after OK. The OK and Cancel buttons carry the
 * DialogResult that ShowDialog returns and also answer Enter and Escape. With nothing set, Update
 * starts selected.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    public class SPCopyAudiencesDialog : Form
    {
        #region Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button w_bOkay;
        private System.Windows.Forms.Button w_bCancel;
        private System.Windows.Forms.RadioButton w_rbPreserveExisting;
        private System.Windows.Forms.RadioButton w_rbUpdateExisting;
        private System.Windows.Forms.RadioButton w_rbOverwriteExisting;

        #endregion Fields

        #region Constructors

        public SPCopyAudiencesDialog()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public AudiencePreservationType AudiencePreservation
        {
            // Falls back to OverwriteExisting whenever neither of the first two buttons is
            // checked, so one of the three values is always returned.
            get
            {
                if(w_rbPreserveExisting.Checked)
                    return AudiencePreservationType.PreserveExisting;
                else if (w_rbUpdateExisting.Checked)
                    return AudiencePreservationType.UpdateExisting;
                else
                    return AudiencePreservationType.OverwriteExisting;
            }
            set
            {
                // Any value other than PreserveExisting or UpdateExisting selects Overwrite; each
                // branch also clears the other two buttons so exactly one stays checked.
                if (value == AudiencePreservationType.PreserveExisting)
                {
                    w_rbPreserveExisting.Checked = true;
                    w_rbOverwriteExisting.Checked = false;
                    w_rbUpdateExisting.Checked = false;
                }
                else if (value == AudiencePreservationType.UpdateExisting)
                {
                    w_rbUpdateExisting.Checked = true;
                    w_rbOverwriteExisting.Checked = false;
                    w_rbPreserveExisting.Checked = false;
                }
                else
                {
                    w_rbOverwriteExisting.Checked = true;
                    w_rbPreserveExisting.Checked = false;
                    w_rbUpdateExisting.Checked = false;
                }
            }
        }

        #endregion Properties

        #region Methods

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_rbPreserveExisting = new System.Windows.Forms.RadioButton();
            this.w_rbUpdateExisting = new System.Windows.Forms.RadioButton();
            this.w_rbOverwriteExisting = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_bOkay.Location = new System.Drawing.Point(16, 81);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 1;
            this.w_bOkay.Text = "OK";
            this.w_bOkay.UseVisualStyleBackColor = true;
            // 
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(97, 81);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 2;
            this.w_bCancel.Text = "Cancel";
            this.w_bCancel.UseVisualStyleBackColor = true;
            // 
            // w_rbPreserveExisting
            // 
            this.w_rbPreserveExisting.AutoSize = true;
            this.w_rbPreserveExisting.Location = new System.Drawing.Point(12, 12);
            this.w_rbPreserveExisting.Name = "w_rbPreserveExisting";
            this.w_rbPreserveExisting.Size = new System.Drawing.Size(157, 17);
            this.w_rbPreserveExisting.TabIndex = 3;
            this.w_rbPreserveExisting.TabStop = true;
            this.w_rbPreserveExisting.Text = "Preserve existing audiences";
            this.w_rbPreserveExisting.UseVisualStyleBackColor = true;
            // 
            // w_rbUpdateExisting
            // 
            this.w_rbUpdateExisting.AutoSize = true;
            this.w_rbUpdateExisting.Checked = true;
            this.w_rbUpdateExisting.Location = new System.Drawing.Point(12, 35);
            this.w_rbUpdateExisting.Name = "w_rbUpdateExisting";
            this.w_rbUpdateExisting.Size = new System.Drawing.Size(150, 17);
            this.w_rbUpdateExisting.TabIndex = 4;
            this.w_rbUpdateExisting.TabStop = true;
            this.w_rbUpdateExisting.Text = "Update existing audiences";
            this.w_rbUpdateExisting.UseVisualStyleBackColor = true;
            // 
            // w_rbOverwriteExisting
            // 
            this.w_rbOverwriteExisting.AutoSize = true;
            this.w_rbOverwriteExisting.Location = new System.Drawing.Point(12, 58);
            this.w_rbOverwriteExisting.Name = "w_rbOverwriteExisting";
            this.w_rbOverwriteExisting.Size = new System.Drawing.Size(160, 17);
            this.w_rbOverwriteExisting.TabIndex = 5;
            this.w_rbOverwriteExisting.TabStop = true;
            this.w_rbOverwriteExisting.Text = "Overwrite existing audiences";
            this.w_rbOverwriteExisting.UseVisualStyleBackColor = true;
            // 
            // SPCopyAudiencesDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(184, 116);
            this.Controls.Add(this.w_rbOverwriteExisting);
            this.Controls.Add(this.w_rbUpdateExisting);
            this.Controls.Add(this.w_rbPreserveExisting);
            this.Controls.Add(this.w_bCancel);
            this.Controls.Add(this.w_bOkay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SPCopyAudiencesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Audiences Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion Methods
    }
}
