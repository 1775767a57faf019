namespace Brabefen.ViewPoint.Actions
{
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;

	/// <summary>
	/// The dialog to do the editing of the list filters.  Comes in two modes, single and multi.  
	/// Single mode is when you are editing just one filter to the list.  Multi mode is when you 
	/// want to edit multiple filters.
	/// </summary>
	public class SPEditListFilterDialog : Form
	{

		#region Non-generated

		protected SPEditListFilterDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The constructor for the single filter mode.  The filter passed in will be the filter
		/// the user is going to edit.
		/// </summary>
		/// <param name="filter"></param>
		public SPEditListFilterDialog(SPCopySiteOperation.ListFilter filter)
			: this()
		{
			InitializeFromFilter(filter);
		}

		/// <summary>
		/// Initializes the dialog with a single filter's data.
		/// </summary>
		/// <param name="filter"></param>
		protected void InitializeFromFilter(SPCopySiteOperation.ListFilter filter)
		{
			//Set a flag so that whenever we set the stuff to the initial value, and cause
			//the event that would get rid of our text box, the event doesn't actually get
			//called.
			this.bInitializing = true;

			InitializeComboBox(w_cbFilterType);
			int itemIndex = w_cbFilterType.Items.IndexOf(filter.FilterType);
			if (itemIndex > 0)
				w_cbFilterType.SelectedIndex = itemIndex;

			m_comboBoxes.Add(w_cbFilterType);
			if (filter.FilterObject is DateTime)
			{
				DateTimePicker newPicker = new DateTimePicker();
				newPicker.Value = (System.DateTime)filter.FilterObject;
				newPicker.SetBounds(w_tbFilterText.Location.X, 
					w_tbFilterText.Location.Y, 
					w_tbFilterText.Size.Width, 
					w_tbFilterText.Size.Height);
				w_pEditPanel.Controls.Remove(w_tbFilterText);
				w_pEditPanel.Controls.Add(newPicker);
				m_dataEntryControls.Add(newPicker);
			}
			else
			{
				w_tbFilterText.Text = filter.FilterObject.ToString();
				m_dataEntryControls.Add(w_tbFilterText);
			}
			originalPanelHeight = w_pEditPanel.Height;
			originalTextBoxWidth = w_tbFilterText.Width;
			//Set up the UI for whatever they are going to be seeing when we pop up.
			UpdateUI();
			this.bInitializing = false;
		}

		/// <summary>
		/// The constructor for the multi filter mode.  The filters passed in will be the filters
		/// that the user is going to edit.
		/// </summary>
		/// <param name="filters"></param>
		public SPEditListFilterDialog(SPCopySiteOperation.ListFilter[] filters)
			: this()
		{
			InitializeMulti(filters);
		}


		protected void InitializeMulti(SPCopySiteOperation.ListFilter[] filters)
		{
			this.bInitializing = true;

			InitializeComboBox(w_cbFilterType);
			if (filters.Length == 0)
				return;
			int itemIndex = w_cbFilterType.Items.IndexOf(filters[0].FilterType);
			if (itemIndex > 0)
				w_cbFilterType.SelectedIndex = itemIndex;

			m_comboBoxes.Add(w_cbFilterType);
			if (filters[0].FilterObject is DateTime)
			{
				DateTimePicker newPicker = new DateTimePicker();
				newPicker.Value = (System.DateTime)filters[0].FilterObject;
				newPicker.SetBounds(w_tbFilterText.Location.X,
					w_tbFilterText.Location.Y,
					w_tbFilterText.Size.Width,
					w_tbFilterText.Size.Height);
				w_pEditPanel.Controls.Remove(w_tbFilterText);
				w_pEditPanel.Controls.Add(newPicker);
				m_dataEntryControls.Add(newPicker);
			}
			else
			{
				w_tbFilterText.Text = filters[0].FilterObject.ToString();
				m_dataEntryControls.Add(w_tbFilterText);
			}
			originalPanelHeight = w_pEditPanel.Height;
			originalTextBoxWidth = w_tbFilterText.Width;

			//Create a series of list boxes and text boxes to the panel.
			if (filters.Length > 1)
			{
				for (int i = 1; i < filters.Length; i++)
				{
					ComboBox newCombo = new ComboBox();
					InitializeComboBox(newCombo);
					newCombo.SetBounds(w_cbFilterType.Location.X, w_cbFilterType.Location.Y + (i * 24), w_cbFilterType.Width, w_cbFilterType.Height);
					itemIndex = newCombo.Items.IndexOf(filters[i].FilterType);
					if (itemIndex > 0)
						newCombo.SelectedIndex = itemIndex;

					Control newControl = null; //receptactle.
					if (filters[i].FilterObject is DateTime)
					{
						DateTimePicker newPicker = new DateTimePicker();
						newPicker.Value = (System.DateTime)filters[i].FilterObject;
						newPicker.SetBounds(w_tbFilterText.Location.X,
							w_tbFilterText.Location.Y,
							w_tbFilterText.Size.Width,
							w_tbFilterText.Size.Height);
						newControl = newPicker;
					}
					else
					{
						TextBox box = new TextBox();
						box.Text = filters[i].FilterObject.ToString();
						newControl = box;
					}
					newControl.SetBounds(w_tbFilterText.Location.X, w_tbFilterText.Location.Y + (i * 24), w_tbFilterText.Width, w_tbFilterText.Height);
					newControl.Anchor = w_tbFilterText.Anchor;
					w_pEditPanel.Controls.Add(newCombo);
					w_pEditPanel.Controls.Add(newControl);
					m_comboBoxes.Add(newCombo);
					m_dataEntryControls.Add(newControl);
					if (m_comboBoxes.Count <= 5)
						this.Height += 24;
				}
			}
			//Make sure we set stuff up right.
			UpdateUI();
			this.bInitializing = false;
		}


		protected virtual void InitializeComboBox(System.Windows.Forms.ComboBox box)
		{
			box.Items.Add(SPCopySiteOperation.ListFilter.ListFilterType.Equal);
			box.Items.Add(SPCopySiteOperation.ListFilter.ListFilterType.Contains);
			box.Items.Add(SPCopySiteOperation.ListFilter.ListFilterType.StartsWith);
			box.Items.Add(SPCopySiteOperation.ListFilter.ListFilterType.EndsWith);
			box.Items.Add(SPCopySiteOperation.ListFilter.ListFilterType.OlderThan);
			box.DropDownStyle = w_cbFilterType.DropDownStyle;
			box.Width = w_cbFilterType.Width;
			box.Height = w_cbFilterType.Height;
			box.Anchor = w_cbFilterType.Anchor;

			box.SelectedIndexChanged += this.On_FilterType_SelectedIndexChanged;
			box.SelectedIndex = 0;
		}

		/// <summary>
		/// The method that figures out if scroll bars need to show up.
		/// </summary>
		protected void UpdateUI()
		{
			//See if we actually need the scroll bar.  If the combo boxes are larger than the panel's
			//height, then we need to be able to scroll them.
			if (w_pEditPanel.Height - this.originalPanelHeight < (this.m_comboBoxes.Count - 1) * 24)
			{
				this.w_sbScrollBar.Visible = true;
				this.w_sbScrollBar.Maximum = (this.m_comboBoxes.Count - 1) * 24 - (w_pEditPanel.Height - this.originalPanelHeight) + this.w_sbScrollBar.LargeChange - 1;
				foreach (Control dataControl in this.m_dataEntryControls)
				{
					dataControl.Width = this.originalTextBoxWidth - this.w_sbScrollBar.Width;
				}
			}
			else
			{
				this.w_sbScrollBar.Visible = false;
				foreach (Control dataControl in this.m_dataEntryControls)
				{
					dataControl.Width = this.originalTextBoxWidth;
				}
			}
			if (this.m_comboBoxes.Count > 1)
				this.Text = "List Filter Conditions";
			else
				this.Text = "List Filter Condition";
		}

		/// <summary>
		/// Method that updates the data entry control when the combo box is set to "Older ThaN".
		/// </summary>
		/// <param name="box"></param>
		private void UpdateControl(ComboBox box)
		{
			int index = m_comboBoxes.IndexOf(box);
			if (index < 0)
				return;
			bool isDateTime = false;
			for (int i = 0; i < m_dateTimeFilterTypes.Length; i++)
			{
				if (m_dateTimeFilterTypes[i] == m_comboBoxes[index].Text)
				{
					isDateTime = true;
					break;
				}
			}
			if (isDateTime && !(m_dataEntryControls[index] is DateTimePicker))
			{
				string today = m_dataEntryControls[index].Text;
				DateTimePicker picker = new DateTimePicker();
				picker.SetBounds(m_dataEntryControls[index].Location.X,
					m_dataEntryControls[index].Location.Y,
					m_dataEntryControls[index].Size.Width,
					m_dataEntryControls[index].Size.Height);
				DateTime my_date;
				if (DateTime.TryParse(today, out my_date))
					picker.Value = my_date;
				else
					picker.Value = DateTime.Today;
				this.w_pEditPanel.Controls.Remove(m_dataEntryControls[index]);
				this.w_pEditPanel.Controls.Add(picker);
				m_dataEntryControls.RemoveAt(index);
				m_dataEntryControls.Insert(index, picker);
			}
			else if (!isDateTime && !(m_dataEntryControls[index] is TextBox))
			{
				string defaultValue = m_dataEntryControls[index].Text;
				TextBox textBox = new TextBox();
				textBox.Text = defaultValue;
				textBox.SetBounds(m_dataEntryControls[index].Location.X,
					m_dataEntryControls[index].Location.Y,
					m_dataEntryControls[index].Size.Width,
					m_dataEntryControls[index].Size.Height);
				this.w_pEditPanel.Controls.Remove(m_dataEntryControls[index]);
				this.w_pEditPanel.Controls.Add(textBox);
				m_dataEntryControls.RemoveAt(index);
				m_dataEntryControls.Insert(index, textBox);
			}
		}

		public virtual SPCopySiteOperation.ListFilter[] NewFilters
		{
			get
			{
				SPCopySiteOperation.ListFilter[] filters = new SPCopySiteOperation.ListFilter[m_comboBoxes.Count];

				for (int i = 0; i < m_comboBoxes.Count; i++)
				{
					SPCopySiteOperation.ListFilter filter = new SPCopySiteOperation.ListFilter();
					filter.FilterType = m_comboBoxes[i].Text;
					if (m_dataEntryControls[i] is DateTimePicker)
						filter.FilterObject = ((DateTimePicker)m_dataEntryControls[i]).Value;
					else
						filter.FilterObject = m_dataEntryControls[i].Text;
					filters[i] = filter;
				}
				return filters;
			}
		}
		/// <summary>
		/// Disposes the resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Represents the combo box that holds all of the filter types.
		/// </summary>
		protected System.Windows.Forms.ComboBox w_cbFilterType;
		/// <summary>
		/// Represents the text box that holds the filter text.
		/// </summary>
		private System.Windows.Forms.TextBox w_tbFilterText;
		/// <summary>
		/// Represents the button that allows for cancelling the edit and fails to implement the
		/// filters.
		/// </summary>
		private System.Windows.Forms.Button w_bCancel;
		/// <summary>
		/// Represents the button that allows for saving of the filters.
		/// </summary>
		private System.Windows.Forms.Button w_bOk;
		/// <summary>
		/// The panel upon which all of the filters are drawn.
		/// </summary>
		private System.Windows.Forms.Panel w_pEditPanel;
		/// <summary>
		/// The lists of all the combo boxes.
		/// </summary>
		protected List<System.Windows.Forms.ComboBox> m_comboBoxes = new List<ComboBox>();
		/// <summary>
		/// The lists of all customer data entry fields.
		/// </summary>
		protected List<Control> m_dataEntryControls = new List<Control>();

		/// <summary>
		/// The filter types whose value is entered as a date.
		/// </summary>
		private string[] m_dateTimeFilterTypes = 
		{
			SPCopySiteOperation.ListFilter.ListFilterType.OlderThan,
		};

		private System.Windows.Forms.VScrollBar w_sbScrollBar;

		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.w_cbFilterType = new System.Windows.Forms.ComboBox();
			this.w_tbFilterText = new System.Windows.Forms.TextBox();
			this.w_bCancel = new System.Windows.Forms.Button();
			this.w_bOk = new System.Windows.Forms.Button();
			this.w_pEditPanel = new System.Windows.Forms.Panel();
			this.w_sbScrollBar = new System.Windows.Forms.VScrollBar();
			this.w_pEditPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// w_cbFilterType
			// 
			this.w_cbFilterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.w_cbFilterType.FormattingEnabled = true;
			this.w_cbFilterType.Location = new System.Drawing.Point(12, 12);
			this.w_cbFilterType.Name = "w_cbFilterType";
			this.w_cbFilterType.Size = new System.Drawing.Size(139, 21);
			this.w_cbFilterType.TabIndex = 0;
			this.w_cbFilterType.SelectedIndexChanged += new System.EventHandler(this.On_FilterType_SelectedIndexChanged);
			// 
			// w_tbFilterText
			// 
			this.w_tbFilterText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.w_tbFilterText.Location = new System.Drawing.Point(157, 12);
			this.w_tbFilterText.Name = "w_tbFilterText";
			this.w_tbFilterText.Size = new System.Drawing.Size(217, 20);
			this.w_tbFilterText.TabIndex = 1;
			// 
			// w_bCancel
			// 
			this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_bCancel.Location = new System.Drawing.Point(299, 51);
			this.w_bCancel.Name = "w_bCancel";
			this.w_bCancel.Size = new System.Drawing.Size(75, 23);
			this.w_bCancel.TabIndex = 5;
			this.w_bCancel.Text = "Cancel";
			this.w_bCancel.UseVisualStyleBackColor = true;
			this.w_bCancel.Click += new System.EventHandler(this.w_bCancel_Click);
			// 
			// w_bOk
			// 
			this.w_bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_bOk.Location = new System.Drawing.Point(218, 51);
			this.w_bOk.Name = "w_bOk";
			this.w_bOk.Size = new System.Drawing.Size(75, 23);
			this.w_bOk.TabIndex = 6;
			this.w_bOk.Text = "OK";
			this.w_bOk.UseVisualStyleBackColor = true;
			this.w_bOk.Click += new System.EventHandler(this.w_bOk_Click);
			// 
			// w_pEditPanel
			// 
			this.w_pEditPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.w_pEditPanel.Controls.Add(this.w_sbScrollBar);
			this.w_pEditPanel.Controls.Add(this.w_cbFilterType);
			this.w_pEditPanel.Controls.Add(this.w_tbFilterText);
			this.w_pEditPanel.Location = new System.Drawing.Point(0, 0);
			this.w_pEditPanel.Name = "w_pEditPanel";
			this.w_pEditPanel.Size = new System.Drawing.Size(386, 48);
			this.w_pEditPanel.TabIndex = 7;
			// 
			// w_sbScrollBar
			// 
			this.w_sbScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.w_sbScrollBar.Location = new System.Drawing.Point(369, 0);
			this.w_sbScrollBar.Name = "w_sbScrollBar";
			this.w_sbScrollBar.Size = new System.Drawing.Size(17, 48);
			this.w_sbScrollBar.TabIndex = 2;
			this.w_sbScrollBar.Visible = false;
			this.w_sbScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.w_sbScrollBar_Scroll);
			// 
			// SPEditListFilterDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(386, 88);
			this.Controls.Add(this.w_pEditPanel);
			this.Controls.Add(this.w_bOk);
			this.Controls.Add(this.w_bCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MinimumSize = new System.Drawing.Size(311, 110);
			this.Name = "SPEditListFilterDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "List Filter Condition";
			this.VisibleChanged += new System.EventHandler(this.SPEditListFilterDialog_VisibleChanged);
			this.Load += new System.EventHandler(this.SPEditListFilterDialog_Load);
			this.w_pEditPanel.ResumeLayout(false);
			this.w_pEditPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private void SPEditListFilterDialog_Load(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// What gets called when the OK button in the dialog gets clicked.  The dialog is now closed,
		/// and the filters can be retrieved.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void w_bOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// What is called when the cancel button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void w_bCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// What is called when the vertical scroll bar is used.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void w_sbScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			//We're only looking for vertical scrolls through the UI, though we did not set
			//up the scroll bar to facilitate horizontal ones for the future.
			if(e.ScrollOrientation == ScrollOrientation.VerticalScroll)
			{
				//Mass set the location of all items to accomodate for the now scrolled
				//scrollbar.
				this.SuspendLayout();
				int amountScrolled = e.OldValue - e.NewValue;
				foreach (ComboBox box in this.m_comboBoxes)
				{
					box.Location = new System.Drawing.Point(box.Location.X, box.Location.Y + amountScrolled);
				}
				foreach (Control control in this.m_dataEntryControls)
				{
					control.Location = new System.Drawing.Point(control.Location.X, control.Location.Y + amountScrolled);
				}
				this.w_sbScrollBar.Value = e.NewValue;
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// Set the value automatically to have focus when a user might never be able to see it 
		/// otherwise due to renaming of controls.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SPEditListFilterDialog_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible)
				this.w_tbFilterText.Select();
		}

		/// <summary>
		/// The field denoting whether or not we are done initializing.  This is needed to prevent the
		/// text box used for opening a date edit control from being prematurely removed from the
		/// current panel.
		/// </summary>
		private bool bInitializing = false;
		/// <summary>
		/// The original height of the panel.
		/// </summary>
		private int originalPanelHeight;
		/// <summary>
		/// The original width of the text box.
		/// </summary>
		private int originalTextBoxWidth;

		/// <summary>
		/// Method that occurs when a combo box's index has been changed, altering its items.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void On_FilterType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(!this.bInitializing)
				this.UpdateControl((ComboBox)sender);
		}

		#endregion
	}
}
