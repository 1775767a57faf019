/*
 * Asks for a new list column name and refuses names already in the caller's list. The constructor
 * fills the text box with a suggested name and keeps the list of existing names; typing re-runs
 * UpdateUI, which enables OK only for non-empty text. OK compares the text against every existing
 * name and either warns and stays open or sets DialogResult.OK and closes, after which the caller
 * reads ColumnName.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    public class CreateListColumnDialog : Form
    {
        private Label w_lColumnName;
        protected TextBox w_tbColumnName;
        protected Button w_bCancel;
        protected Button w_bOk;

        // Must be 'protected' so can be used in derived widgets
        protected List<string> m_existingColumns;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public CreateListColumnDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Keeps a reference to the caller's list; OK iterates it, so it must be non-null by then.
        /// </summary>
        public CreateListColumnDialog(string sourceColumnName, List<string> existingColumnNames)
        {
            InitializeComponent();

            w_tbColumnName.Text = sourceColumnName;
            m_existingColumns = existingColumnNames;

            // Sets the OK button's state for the initial text, including an empty suggestion.
            UpdateUI();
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
            this.w_lColumnName = new System.Windows.Forms.Label();
            this.w_tbColumnName = new System.Windows.Forms.TextBox();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_bOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_lColumnName
            // 
            this.w_lColumnName.AutoSize = true;
            this.w_lColumnName.Location = new System.Drawing.Point(12, 15);
            this.w_lColumnName.Name = "w_lColumnName";
            this.w_lColumnName.Size = new System.Drawing.Size(73, 13);
            this.w_lColumnName.TabIndex = 0;
            this.w_lColumnName.Text = "Column Name";
            // 
            // w_tbColumnName
            // 
            this.w_tbColumnName.Location = new System.Drawing.Point(91, 12);
            this.w_tbColumnName.Name = "w_tbColumnName";
            this.w_tbColumnName.Size = new System.Drawing.Size(189, 20);
            this.w_tbColumnName.TabIndex = 1;
            this.w_tbColumnName.TextChanged += new System.EventHandler(this.w_tbColumnName_TextChanged);
            // 
            // w_bCancel
            // 
            this.w_bCancel.Location = new System.Drawing.Point(205, 38);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 2;
            this.w_bCancel.Text = "Cancel";
            this.w_bCancel.UseVisualStyleBackColor = true;
            // 
            // w_bOk
            // 
            this.w_bOk.Location = new System.Drawing.Point(124, 38);
            this.w_bOk.Name = "w_bOk";
            this.w_bOk.Size = new System.Drawing.Size(75, 23);
            this.w_bOk.TabIndex = 3;
            this.w_bOk.Text = "OK";
            this.w_bOk.UseVisualStyleBackColor = true;
            this.w_bOk.Click += new System.EventHandler(this.w_bOk_Click);
            // 
            // CreateListColumnDialog
            // 
            this.AcceptButton = this.w_bOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(292, 73);
            this.Controls.Add(this.w_bOk);
            this.Controls.Add(this.w_bCancel);
            this.Controls.Add(this.w_tbColumnName);
            this.Controls.Add(this.w_lColumnName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateListColumnDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CreateListColumnDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        protected virtual void w_bOk_Click(object sender, System.EventArgs e)
        {
            foreach (string existingDestinationColumn in m_existingColumns)
            {
                // Exact, case-sensitive match: with "Title" existing, "title" is accepted.
                if (existingDestinationColumn == w_tbColumnName.Text)
                {
                    MessageBox.Show("A column with that name already exists in the destination list. Please use another name or map directly to the existing column.", "Column Already Exists", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Reached only when no existing name matched, so a ShowDialog caller sees OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        public string ColumnName
        {
            get { return w_tbColumnName.Text; }
        }

        protected virtual void UpdateUI()
        {
            // Only the empty string disables OK; a name of just spaces still enables it.
            w_bOk.Enabled = w_tbColumnName.Text != "";
        }

        private void w_tbColumnName_TextChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }
    }

}
