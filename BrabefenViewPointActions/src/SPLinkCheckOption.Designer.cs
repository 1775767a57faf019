namespace Brabefen.ViewPoint.Actions
{
    public class SPLinkCheckOption : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private int m_iTimeout = -1;
        private System.Collections.Generic.List<string> m_listStartsConditions = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> m_listContainsConditions = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> m_listEndsConditions = new System.Collections.Generic.List<string>();

        private System.Windows.Forms.Button w_btnOK;
        private System.Windows.Forms.Button w_btnCancel;
        private System.Windows.Forms.CheckBox w_checkboxRecursive;
        private System.Windows.Forms.CheckBox w_checkboxText;
        private System.Windows.Forms.Label w_labelTimeout;
        private System.Windows.Forms.TextBox w_textboxTimeout;
        private System.Windows.Forms.CheckBox w_checkboxShowSuccesses;
        private System.Windows.Forms.CheckBox w_checkBoxWebParts;
        private System.Windows.Forms.CheckBox w_checkBoxFilters;
        private System.Windows.Forms.Button w_buttonFilterOptions;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPLinkCheckOption));
            this.w_btnOK = new System.Windows.Forms.Button();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_checkboxRecursive = new System.Windows.Forms.CheckBox();
            this.w_checkboxText = new System.Windows.Forms.CheckBox();
            this.w_labelTimeout = new System.Windows.Forms.Label();
            this.w_textboxTimeout = new System.Windows.Forms.TextBox();
            this.w_checkboxShowSuccesses = new System.Windows.Forms.CheckBox();
            this.w_checkBoxWebParts = new System.Windows.Forms.CheckBox();
            this.w_checkBoxFilters = new System.Windows.Forms.CheckBox();
            this.w_buttonFilterOptions = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_btnOK
            // 
            this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnOK.Cursor = System.Windows.Forms.Cursors.Default;
            this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.w_btnOK.Location = new System.Drawing.Point(155, 159);
            this.w_btnOK.Name = "w_btnOK";
            this.w_btnOK.Size = new System.Drawing.Size(72, 24);
            this.w_btnOK.TabIndex = 8;
            this.w_btnOK.Text = "OK";
            this.w_btnOK.Click += new System.EventHandler(this.w_btnOK_Click);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(233, 159);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.Size = new System.Drawing.Size(64, 23);
            this.w_btnCancel.TabIndex = 9;
            this.w_btnCancel.Text = "Cancel";
            // 
            // w_checkboxRecursive
            // 
            this.w_checkboxRecursive.AutoSize = true;
            this.w_checkboxRecursive.Location = new System.Drawing.Point(12, 12);
            this.w_checkboxRecursive.Name = "w_checkboxRecursive";
            this.w_checkboxRecursive.Size = new System.Drawing.Size(111, 17);
            this.w_checkboxRecursive.TabIndex = 1;
            this.w_checkboxRecursive.Text = "Check all subsites";
            // 
            // w_checkboxText
            // 
            this.w_checkboxText.AutoSize = true;
            this.w_checkboxText.Location = new System.Drawing.Point(12, 58);
            this.w_checkboxText.Name = "w_checkboxText";
            this.w_checkboxText.Size = new System.Drawing.Size(211, 17);
            this.w_checkboxText.TabIndex = 3;
            this.w_checkboxText.Text = "Check all text fields (not recommended)";
            this.w_checkboxText.UseVisualStyleBackColor = true;
            // 
            // w_labelTimeout
            // 
            this.w_labelTimeout.AutoSize = true;
            this.w_labelTimeout.Location = new System.Drawing.Point(99, 130);
            this.w_labelTimeout.Name = "w_labelTimeout";
            this.w_labelTimeout.Size = new System.Drawing.Size(137, 13);
            this.w_labelTimeout.TabIndex = 20;
            this.w_labelTimeout.Text = "Page response timeout (ms)";
            // 
            // w_textboxTimeout
            // 
            this.w_textboxTimeout.Location = new System.Drawing.Point(12, 127);
            this.w_textboxTimeout.Name = "w_textboxTimeout";
            this.w_textboxTimeout.Size = new System.Drawing.Size(81, 20);
            this.w_textboxTimeout.TabIndex = 7;
            // 
            // w_checkboxShowSuccesses
            // 
            this.w_checkboxShowSuccesses.AutoSize = true;
            this.w_checkboxShowSuccesses.Location = new System.Drawing.Point(12, 104);
            this.w_checkboxShowSuccesses.Name = "w_checkboxShowSuccesses";
            this.w_checkboxShowSuccesses.Size = new System.Drawing.Size(106, 17);
            this.w_checkboxShowSuccesses.TabIndex = 6;
            this.w_checkboxShowSuccesses.Text = "Show successes";
            this.w_checkboxShowSuccesses.UseVisualStyleBackColor = true;
            // 
            // w_checkBoxWebParts
            // 
            this.w_checkBoxWebParts.AutoSize = true;
            this.w_checkBoxWebParts.Location = new System.Drawing.Point(12, 35);
            this.w_checkBoxWebParts.Name = "w_checkBoxWebParts";
            this.w_checkBoxWebParts.Size = new System.Drawing.Size(106, 17);
            this.w_checkBoxWebParts.TabIndex = 2;
            this.w_checkBoxWebParts.Text = "Check web parts";
            this.w_checkBoxWebParts.UseVisualStyleBackColor = true;
            // 
            // w_checkBoxFilters
            // 
            this.w_checkBoxFilters.AutoSize = true;
            this.w_checkBoxFilters.Location = new System.Drawing.Point(12, 81);
            this.w_checkBoxFilters.Name = "w_checkBoxFilters";
            this.w_checkBoxFilters.Size = new System.Drawing.Size(99, 17);
            this.w_checkBoxFilters.TabIndex = 4;
            this.w_checkBoxFilters.Text = "Enable flagging";
            this.w_checkBoxFilters.UseVisualStyleBackColor = true;
            this.w_checkBoxFilters.CheckedChanged += new System.EventHandler(this.w_checkBoxFilters_CheckedChanged);
            // 
            // w_buttonFilterOptions
            // 
            this.w_buttonFilterOptions.Enabled = false;
            this.w_buttonFilterOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.w_buttonFilterOptions.Location = new System.Drawing.Point(117, 81);
            this.w_buttonFilterOptions.Name = "w_buttonFilterOptions";
            this.w_buttonFilterOptions.Size = new System.Drawing.Size(21, 17);
            this.w_buttonFilterOptions.TabIndex = 5;
            this.w_buttonFilterOptions.Text = "...";
            this.w_buttonFilterOptions.UseVisualStyleBackColor = true;
            this.w_buttonFilterOptions.Click += new System.EventHandler(this.button1_Click);
            // 
            // SPLinkCheckOption
            // 
            this.AcceptButton = this.w_btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(317, 194);
            this.ControlBox = false;
            this.Controls.Add(this.w_buttonFilterOptions);
            this.Controls.Add(this.w_checkBoxFilters);
            this.Controls.Add(this.w_checkBoxWebParts);
            this.Controls.Add(this.w_checkboxShowSuccesses);
            this.Controls.Add(this.w_textboxTimeout);
            this.Controls.Add(this.w_labelTimeout);
            this.Controls.Add(this.w_checkboxText);
            this.Controls.Add(this.w_checkboxRecursive);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(272, 152);
            this.Name = "SPLinkCheckOption";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Link Check Options";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        public SPLinkCheckOption()
        {
            InitializeComponent();
        }

        public bool IsRecursive
        {
            get { return w_checkboxRecursive.Checked; }
            set
            {
                w_checkboxRecursive.Enabled = value;
                w_checkboxRecursive.Checked = value;
            }
        }
        public bool IncludeText { get { return w_checkboxText.Checked; } set { w_checkboxText.Checked = value; } }        
        public bool ShowSuccesses { get { return w_checkboxShowSuccesses.Checked; } set { w_checkboxShowSuccesses.Checked = value; } }
        public bool IsFiltered { get { return w_checkBoxFilters.Checked; } set { w_checkBoxFilters.Checked = value; } }
        public bool IncludeWebParts { get { return w_checkBoxWebParts.Checked; } set { w_checkBoxWebParts.Checked = value; } }

        public int Timeout
        {
            get
            {
                return m_iTimeout;
            }
            set
            {
                m_iTimeout = value;
                w_textboxTimeout.Text = m_iTimeout.ToString();
            }
        }

        public System.Collections.Generic.List<string> StartsWithConditions { get { return m_listStartsConditions; } set { m_listStartsConditions = value; } }
        public System.Collections.Generic.List<string> ContainsConditions { get { return m_listContainsConditions; } set { m_listContainsConditions = value; } }
        public System.Collections.Generic.List<string> EndsWithConditions { get { return m_listEndsConditions; } set { m_listEndsConditions = value; } }
                

        private void w_btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                Timeout = System.Convert.ToInt32(w_textboxTimeout.Text);
            }
            catch (System.Exception e1)
            {
                System.Windows.Forms.MessageBox.Show("Invalid timeout value " + e1.Message, "Invalid value",
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Error);
                this.DialogResult = System.Windows.Forms.DialogResult.None;
            }
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            SPLinkCheckFilterOptions dialog = new SPLinkCheckFilterOptions();
            dialog.ContainsConditions = ContainsConditions;
            dialog.StartsWithConditions = StartsWithConditions;
            dialog.EndsWithConditions = EndsWithConditions;

            System.Windows.Forms.DialogResult dialogResult = dialog.ShowDialog();

            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                ContainsConditions = dialog.ContainsConditions;
                StartsWithConditions = dialog.StartsWithConditions;
                EndsWithConditions = dialog.EndsWithConditions;
            }
        }

        private void w_checkBoxFilters_CheckedChanged(object sender, System.EventArgs e)
        {
            w_buttonFilterOptions.Enabled = w_checkBoxFilters.Checked;
        }
    }
}
