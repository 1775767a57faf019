using System.Collections.Generic;
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Form that asks for a few short texts, one row of label and text box each.
	/// </summary>
	public class MLShortTextEntryDialog : Form
	{
		private const int ROW_HEIGHT = 26;

		private List<Label> m_labels = new List<Label>();
		private List<TextBox> m_textBoxes = new List<TextBox>();

		private Button w_btnOK;
		private Button w_btnCancel;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds the dialog with its first row
		/// </summary>
		public MLShortTextEntryDialog(string title, string label, string defaultValue)
		{
			InitializeComponent();
			this.Text = title;
			Add(label, defaultValue);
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
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnOK.DialogResult = DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(232, 18);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(75, 23);
			this.w_btnOK.TabIndex = 1000;
			this.w_btnOK.Text = "OK";
			this.w_btnOK.UseVisualStyleBackColor = true;
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(313, 18);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.w_btnCancel.TabIndex = 1001;
			this.w_btnCancel.Text = "Cancel";
			this.w_btnCancel.UseVisualStyleBackColor = true;
			// 
			// MLShortTextEntryDialog
			// 
			this.AcceptButton = this.w_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 53);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MLShortTextEntryDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Adds a row below the others; the form grows by one row, the buttons stay at the bottom.
		/// </summary>
		public void Add(string label, string defaultValue)
		{
			int y = 12 + m_labels.Count * ROW_HEIGHT;
			Label lbl = new Label();
			lbl.Location = new System.Drawing.Point(12, y);
			lbl.Size = new System.Drawing.Size(150, 20);
			lbl.Text = label;
			lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			TextBox tb = new TextBox();
			tb.Location = new System.Drawing.Point(168, y);
			tb.Size = new System.Drawing.Size(220, 20);
			tb.TabIndex = m_textBoxes.Count;
			tb.Text = defaultValue;
			m_labels.Add(lbl);
			m_textBoxes.Add(tb);
			this.Controls.Add(lbl);
			this.Controls.Add(tb);
			this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.ClientSize.Height + ROW_HEIGHT);
		}

		/// <summary>
		/// The rows' labels and text boxes, in order
		/// </summary>
		protected List<Label> Labels
		{
			get { return m_labels; }
		}

		protected List<TextBox> TextBoxes
		{
			get { return m_textBoxes; }
		}

		/// <summary>
		/// The texts entered, by the label of their row
		/// </summary>
		public Dictionary<string, object> ReturnDictionary
		{
			get
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				for (int i = 0; i < m_labels.Count; i++)
					values[m_labels[i].Text] = m_textBoxes[i].Text;
				return values;
			}
		}

		/// <summary>
		/// Asks for one text per label; null when cancelled
		/// </summary>
		public static Dictionary<string, object> ShowDialog(string title, string[] labels)
		{
			return ShowDialog(title, labels, new string[labels.Length]);
		}

		/// <summary>
		/// Asks for one text per label, starting from the defaults; null when cancelled
		/// </summary>
		public static Dictionary<string, object> ShowDialog(string title, string[] labels, string[] defaults)
		{
			using (MLShortTextEntryDialog dlg = new MLShortTextEntryDialog(title, labels[0], defaults[0]))
			{
				for (int i = 1; i < labels.Length; i++)
					dlg.Add(labels[i], defaults[i]);
				if (dlg.ShowDialog() != DialogResult.OK)
					return null;
				return dlg.ReturnDictionary;
			}
		}
	}
}
