/*
 * Fills the about box's labels from the running application's product name and version and from
 * the licence provider's licence type.
 */
using System;
using System.Windows.Forms;
using Brabefen.Licensing;

namespace Brabefen.ViewPoint.Widgets
{
    /// <summary>
    /// About box: the product's name and version and the type of its licence.
    /// </summary>
    public class ViewPointAboutDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label w_lblProduct;
        private System.Windows.Forms.Label w_lblVersion;
        private System.Windows.Forms.Label w_lblLicense;
        private System.Windows.Forms.Button w_btnOK;

        public ViewPointAboutDialog()
        {
            InitializeComponent();
            w_lblProduct.Text = Application.ProductName;
            w_lblVersion.Text = "Version " + Application.ProductVersion;
            // Whatever MLLicenseProvider.LicenseType returns is shown as text after the prefix.
            w_lblLicense.Text = "License: " + MLLicenseProvider.LicenseType;
        }

        private void InitializeComponent()
        {
            this.w_lblProduct = new System.Windows.Forms.Label();
            this.w_lblVersion = new System.Windows.Forms.Label();
            this.w_lblLicense = new System.Windows.Forms.Label();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_lblProduct
            // 
            this.w_lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.w_lblProduct.Location = new System.Drawing.Point(12, 12);
            this.w_lblProduct.Name = "w_lblProduct";
            this.w_lblProduct.Size = new System.Drawing.Size(296, 20);
            this.w_lblProduct.TabIndex = 0;
            // 
            // w_lblVersion
            // 
            this.w_lblVersion.Location = new System.Drawing.Point(12, 38);
            this.w_lblVersion.Name = "w_lblVersion";
            this.w_lblVersion.Size = new System.Drawing.Size(296, 17);
            this.w_lblVersion.TabIndex = 1;
            // 
            // w_lblLicense
            // 
            this.w_lblLicense.Location = new System.Drawing.Point(12, 60);
            this.w_lblLicense.Name = "w_lblLicense";
            this.w_lblLicense.Size = new System.Drawing.Size(296, 17);
            this.w_lblLicense.TabIndex = 2;
            // 
            // w_btnOK
            // 
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(233, 89);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 3;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.UseVisualStyleBackColor = true;
            // 
            // ViewPointAboutDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnOK;
            this.ClientSize = new System.Drawing.Size(320, 124);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_lblLicense);
            this.Controls.Add(this.w_lblVersion);
            this.Controls.Add(this.w_lblProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewPointAboutDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
        }
    }
}
