/*
 * A dialog that puts a PropertyMappingsControl between an info label and OK and Cancel buttons.
 * The caller sets PropertyMapper, shows the form with ShowDialog and reads the DialogResult. Each
 * button closes the form through its DialogResult value, and AcceptButton and CancelButton tie
 * Enter and Esc to those same buttons.
 */
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    /// <summary>
    /// Form that allows the user to map properties of the source to properties of the
    /// destination, with a PropertyMappingsControl.
    /// </summary>
    public class PropertyMappingsDialog : Form
    {
        private PropertyMappingsControl w_propertyMappingsControl;
        private Label w_lblInfo;
        private Button w_btnCancel;
        private Button w_btnOK;
        private System.ComponentModel.IContainer components;

        public PropertyMappingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only an explicit dispose releases the designer's components container. The child
        /// controls in Controls are released by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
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
            this.w_lblInfo = new System.Windows.Forms.Label();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_propertyMappingsControl = new PropertyMappingsControl();
            this.SuspendLayout();
            // 
            // w_lblInfo
            // 
            this.w_lblInfo.AutoSize = true;
            this.w_lblInfo.Location = new System.Drawing.Point(13, 10);
            this.w_lblInfo.Name = "w_lblInfo";
            this.w_lblInfo.Size = new System.Drawing.Size(269, 13);
            this.w_lblInfo.TabIndex = 1;
            this.w_lblInfo.Text = "Define column mappings to be applied at migration time:";
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(540, 370);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.w_btnCancel.TabIndex = 2;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.UseVisualStyleBackColor = true;
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.w_btnOK.DialogResult = DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(459, 370);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(75, 23);
            this.w_btnOK.TabIndex = 3;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.UseVisualStyleBackColor = true;
            // 
            // w_propertyMappingsControl
            // 
            this.w_propertyMappingsControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.w_propertyMappingsControl.Location = new System.Drawing.Point(-2, 26);
            this.w_propertyMappingsControl.Name = "w_propertyMappingsControl";
            this.w_propertyMappingsControl.PropertyMapper = null;
            this.w_propertyMappingsControl.Size = new System.Drawing.Size(640, 326);
            this.w_propertyMappingsControl.TabIndex = 0;
            // 
            // PropertyMappingsDialog
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(638, 405);
            this.Controls.Add(this.w_btnOK);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_lblInfo);
            this.Controls.Add(this.w_propertyMappingsControl);
            this.Name = "PropertyMappingsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Define Column Mappings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// The mapper used to store and display the mappings. The control edits it in place, so
        /// the edits stay in it also when the dialog is cancelled.
        /// </summary>
        public Brabefen.Data.PropertyMapper PropertyMapper
        {
            get { return this.w_propertyMappingsControl.PropertyMapper; }
            // Get and set pass straight through to the embedded control, which holds the only
            // reference; the dialog keeps no copy of its own.
            set { this.w_propertyMappingsControl.PropertyMapper = value; }
        }
    }
}
