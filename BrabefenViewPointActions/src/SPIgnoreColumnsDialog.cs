/*
 * Collects column names typed one per line into a multi-line box and returns them as an array
 * through ColumnNamesToIgnore, which a caller can also set beforehand to pre-fill the box. No
 * AcceptButton is set, so Enter adds a new line, while Escape closes the form with Cancel.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Form that takes the names of the columns not to copy, one a line, when the source list is
	/// not known to offer its columns.
	/// </summary>
	public class SPIgnoreColumnsDialog : Form
	{
		private Label w_lblInfo;
		private TextBox w_tbColumnNames;
		private Button w_btnOK;
		private Button w_btnCancel;
		private System.ComponentModel.IContainer components;

		public SPIgnoreColumnsDialog()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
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
			this.w_tbColumnNames = new System.Windows.Forms.TextBox();
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_lblInfo
			// 
			this.w_lblInfo.AutoSize = true;
			this.w_lblInfo.Location = new System.Drawing.Point(12, 9);
			this.w_lblInfo.Name = "w_lblInfo";
			this.w_lblInfo.Size = new System.Drawing.Size(250, 13);
			this.w_lblInfo.TabIndex = 0;
			this.w_lblInfo.Text = "Names of the columns to ignore (one per line):";
			// 
			// w_tbColumnNames
			// 
			this.w_tbColumnNames.AcceptsReturn = true;
			this.w_tbColumnNames.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.w_tbColumnNames.Location = new System.Drawing.Point(12, 28);
			this.w_tbColumnNames.Multiline = true;
			this.w_tbColumnNames.Name = "w_tbColumnNames";
			this.w_tbColumnNames.ScrollBars = ScrollBars.Vertical;
			this.w_tbColumnNames.Size = new System.Drawing.Size(296, 200);
			this.w_tbColumnNames.TabIndex = 1;
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnOK.DialogResult = DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(152, 240);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(75, 23);
			this.w_btnOK.TabIndex = 2;
			this.w_btnOK.Text = "OK";
			this.w_btnOK.UseVisualStyleBackColor = true;
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(233, 240);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.w_btnCancel.TabIndex = 3;
			this.w_btnCancel.Text = "Cancel";
			this.w_btnCancel.UseVisualStyleBackColor = true;
			// 
			// SPIgnoreColumnsDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 275);
			this.Controls.Add(this.w_lblInfo);
			this.Controls.Add(this.w_tbColumnNames);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_btnCancel);
			this.MinimumSize = new System.Drawing.Size(260, 200);
			this.Name = "SPIgnoreColumnsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Ignore Columns";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The column names, trimmed, without empty lines
		/// </summary>
		public string[] ColumnNamesToIgnore
		{
			get
			{
				List<string> names = new List<string>();
				foreach (string line in this.w_tbColumnNames.Lines)
				{
					// Lines "  Title ", "" and "Modified" give {"Title", "Modified"}; duplicates
					// are kept.
					if (line.Trim() != "")
						names.Add(line.Trim());
				}
				return names.ToArray();
			}
			// The array is written as given, so padded or blank entries come back trimmed or
			// dropped on the next read.
			set { this.w_tbColumnNames.Lines = value; }
		}
	}
}
