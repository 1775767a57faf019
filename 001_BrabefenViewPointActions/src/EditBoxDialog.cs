using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Form that asks for one line of text.
	/// </summary>
	public class EditBoxDialog : Form
	{
		private Label w_lblCaption;
		private TextBox w_tbValue;
		private Button w_btnOK;
		private Button w_btnCancel;
		private System.ComponentModel.IContainer components;

		public EditBoxDialog()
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
			this.w_lblCaption = new System.Windows.Forms.Label();
			this.w_tbValue = new System.Windows.Forms.TextBox();
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_lblCaption
			// 
			this.w_lblCaption.AutoSize = true;
			this.w_lblCaption.Location = new System.Drawing.Point(12, 12);
			this.w_lblCaption.Name = "w_lblCaption";
			this.w_lblCaption.Size = new System.Drawing.Size(0, 13);
			this.w_lblCaption.TabIndex = 0;
			// 
			// w_tbValue
			// 
			this.w_tbValue.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.w_tbValue.Location = new System.Drawing.Point(12, 32);
			this.w_tbValue.Name = "w_tbValue";
			this.w_tbValue.Size = new System.Drawing.Size(296, 20);
			this.w_tbValue.TabIndex = 1;
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnOK.DialogResult = DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(152, 64);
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
			this.w_btnCancel.Location = new System.Drawing.Point(233, 64);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.w_btnCancel.TabIndex = 3;
			this.w_btnCancel.Text = "Cancel";
			this.w_btnCancel.UseVisualStyleBackColor = true;
			// 
			// EditBoxDialog
			// 
			this.AcceptButton = this.w_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 99);
			this.Controls.Add(this.w_lblCaption);
			this.Controls.Add(this.w_tbValue);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditBoxDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The title of the dialog
		/// </summary>
		public string DialogTitle
		{
			set { this.Text = value; }
		}

		/// <summary>
		/// The text above the box
		/// </summary>
		public string LabelCaption
		{
			set { this.w_lblCaption.Text = value; }
		}

		/// <summary>
		/// The text in the box
		/// </summary>
		public string TextBoxValue
		{
			get { return this.w_tbValue.Text; }
			set { this.w_tbValue.Text = value; }
		}
	}
}
