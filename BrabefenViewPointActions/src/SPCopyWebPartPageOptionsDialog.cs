/*
 * A modal options form offers one check box that decides whether web parts on the target page that
 * are absent from the source are deleted or kept, and it exposes that choice as an
 * ExistingWebPartActions value. The caller sets ExistingWebPartsAction, shows the form and reads
 * the property back after it closes with OK. The box starts checked in InitializeComponent, so
 * Delete is the default.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    public class SPCopyWebPartPageOptionsDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button w_btnOk;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.CheckBox w_checkBoxDeleteExistingWebParts;

        public SPCopyWebPartPageOptionsDialog()
        {
            this.InitializeComponent();
        }

        public ExistingWebPartActions ExistingWebPartsAction
        {
            get
            {
                if (this.w_checkBoxDeleteExistingWebParts.Checked) return ExistingWebPartActions.Delete;

                return ExistingWebPartActions.Preserve;
            }
            set
            {
                switch (value)
                {
                    case ExistingWebPartActions.Preserve:
                        this.w_checkBoxDeleteExistingWebParts.CheckState = CheckState.Unchecked;
                        break;
                    case ExistingWebPartActions.Delete:
                        this.w_checkBoxDeleteExistingWebParts.CheckState = CheckState.Checked;
                        break;
                    // Any value other than Preserve or Delete falls through to a checked box, so
                    // reading the property back afterwards yields Delete.
                    default:
                        this.w_checkBoxDeleteExistingWebParts.CheckState = CheckState.Checked;
                        break;
                }
            }
        }

        /// <summary>
        /// The control box is hidden, so these two buttons, or Enter and Esc through AcceptButton
        /// and CancelButton, are the ways to close the form.
        /// </summary>
        private void On_btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;

            this.Close();
        }

        private void On_btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;

            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.w_btnOk = new System.Windows.Forms.Button();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_checkBoxDeleteExistingWebParts = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // w_btnOk
            // 
            this.w_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOk.Location = new System.Drawing.Point(206, 39);
            this.w_btnOk.Name = "w_btnOk";
            this.w_btnOk.Size = new System.Drawing.Size(71, 28);
            this.w_btnOk.TabIndex = 1;
            this.w_btnOk.Text = "&OK";
            this.w_btnOk.UseVisualStyleBackColor = true;
            this.w_btnOk.Click += new System.EventHandler(this.On_btnOk_Click);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(283, 39);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(71, 28);
            this.w_btnCancel.TabIndex = 2;
            this.w_btnCancel.Text = "&Cancel";
            this.w_btnCancel.UseVisualStyleBackColor = true;
            this.w_btnCancel.Click += new System.EventHandler(this.On_btnCancel_Click);
            // 
            // w_checkBoxDeleteExistingWebParts
            // 
            this.w_checkBoxDeleteExistingWebParts.AutoSize = true;
            this.w_checkBoxDeleteExistingWebParts.Checked = true;
            this.w_checkBoxDeleteExistingWebParts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.w_checkBoxDeleteExistingWebParts.Location = new System.Drawing.Point(12, 12);
            this.w_checkBoxDeleteExistingWebParts.Name = "w_checkBoxDeleteExistingWebParts";
            this.w_checkBoxDeleteExistingWebParts.Size = new System.Drawing.Size(328, 17);
            this.w_checkBoxDeleteExistingWebParts.TabIndex = 6;
            this.w_checkBoxDeleteExistingWebParts.Text = "Delete all web parts on the target that do not exist on the source";
            this.w_checkBoxDeleteExistingWebParts.UseVisualStyleBackColor = true;
            // 
            // SPCopyWebPartPageOptionsDialog
            // 
            this.AcceptButton = this.w_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(366, 79);
            this.ControlBox = false;
            this.Controls.Add(this.w_checkBoxDeleteExistingWebParts);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SPCopyWebPartPageOptionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Web Part Options";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
