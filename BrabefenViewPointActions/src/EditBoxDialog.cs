namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Form that asks for one line of text: a short text entry of one row.
	/// </summary>
	public class EditBoxDialog : MLShortTextEntryDialog
	{
		public EditBoxDialog() : base("", "", "")
		{
		}

		/// <summary>
		/// The title of the dialog
		/// </summary>
		public string DialogTitle
		{
			set { this.Text = value; }
		}

		/// <summary>
		/// The text beside the box
		/// </summary>
		public string LabelCaption
		{
			set { this.Labels[0].Text = value; }
		}

		/// <summary>
		/// The text in the box
		/// </summary>
		public string TextBoxValue
		{
			get { return this.TextBoxes[0].Text; }
			set { this.TextBoxes[0].Text = value; }
		}
	}
}
