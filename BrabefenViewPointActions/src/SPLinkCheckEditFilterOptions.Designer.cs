namespace Brabefen.ViewPoint.Actions
{
    partial class SPLinkCheckEditFilterOptions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPLinkCheckEditFilterOptions));
            this.label1 = new System.Windows.Forms.Label();
            this.w_comboBoxOperator = new System.Windows.Forms.ComboBox();
            this.w_comboBoxCondition = new System.Windows.Forms.ComboBox();
            this.w_textBoxValue = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.w_buttonOK = new System.Windows.Forms.Button();
            this.w_buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Operator:";
            this.label1.Visible = false;
            // 
            // w_comboBoxOperator
            // 
            this.w_comboBoxOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboBoxOperator.FormattingEnabled = true;
            this.w_comboBoxOperator.Items.AddRange(new object[] {
            "OR"});
            this.w_comboBoxOperator.Location = new System.Drawing.Point(69, 33);
            this.w_comboBoxOperator.Name = "w_comboBoxOperator";
            this.w_comboBoxOperator.Size = new System.Drawing.Size(196, 21);
            this.w_comboBoxOperator.TabIndex = 2;
            this.w_comboBoxOperator.Visible = false;
            // 
            // w_comboBoxCondition
            // 
            this.w_comboBoxCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboBoxCondition.FormattingEnabled = true;
            this.w_comboBoxCondition.Items.AddRange(new object[] {
            "Contains",
            "Ends with",
            "Starts with"});
            this.w_comboBoxCondition.Location = new System.Drawing.Point(69, 6);
            this.w_comboBoxCondition.Name = "w_comboBoxCondition";
            this.w_comboBoxCondition.Size = new System.Drawing.Size(196, 21);
            this.w_comboBoxCondition.TabIndex = 1;
            this.w_comboBoxCondition.SelectedIndexChanged += new System.EventHandler(this.w_comboBoxCondition_SelectedIndexChanged);
            // 
            // w_textBoxValue
            // 
            this.w_textBoxValue.Location = new System.Drawing.Point(69, 33);
            this.w_textBoxValue.Name = "w_textBoxValue";
            this.w_textBoxValue.Size = new System.Drawing.Size(196, 20);
            this.w_textBoxValue.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(54, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Condition:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(26, 36);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(37, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Value:";
            // 
            // w_buttonOK
            // 
            this.w_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_buttonOK.Location = new System.Drawing.Point(110, 60);
            this.w_buttonOK.Name = "w_buttonOK";
            this.w_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.w_buttonOK.TabIndex = 6;
            this.w_buttonOK.Text = "OK";
            this.w_buttonOK.UseVisualStyleBackColor = true;
            this.w_buttonOK.Click += new System.EventHandler(this.w_buttonOK_Click);
            // 
            // w_buttonCancel
            // 
            this.w_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_buttonCancel.Location = new System.Drawing.Point(191, 60);
            this.w_buttonCancel.Name = "w_buttonCancel";
            this.w_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.w_buttonCancel.TabIndex = 7;
            this.w_buttonCancel.Text = "Cancel";
            this.w_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // SPLinkCheckEditFilterOptions
            // 
            this.AcceptButton = this.w_buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_buttonCancel;
            this.ClientSize = new System.Drawing.Size(278, 93);
            this.ControlBox = false;
            this.Controls.Add(this.w_buttonCancel);
            this.Controls.Add(this.w_buttonOK);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.w_textBoxValue);
            this.Controls.Add(this.w_comboBoxCondition);
            this.Controls.Add(this.w_comboBoxOperator);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SPLinkCheckEditFilterOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Link Check Edit Item Options";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox w_comboBoxOperator;
        private System.Windows.Forms.ComboBox w_comboBoxCondition;
        private System.Windows.Forms.TextBox w_textBoxValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button w_buttonOK;
        private System.Windows.Forms.Button w_buttonCancel;
    }
}
