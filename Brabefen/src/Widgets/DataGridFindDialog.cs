/*
 * A data grid's find dialog collects a search text, a field scope, a match operand and a case
 * flag, and raises FindPressed (flag false) or FindNextPressed (flag true) without searching
 * itself. Subscribers read SelectedFilterExpression and SearchAllProperties to run the search.
 * Assigning FilterExpressions rebuilds the field combo with "All Fields" at index 0 followed by
 * one entry per expression, so a combo index is always the list index plus one. Cancel calls Hide,
 * so the same instance and its inputs can be shown again.
 */
namespace Brabefen.Widgets
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using System.Collections.Generic;

	public class DataGridFindDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox w_txtFindValue;
		private System.Windows.Forms.Button w_btnFind;
		private System.Windows.Forms.Button w_btnFindNext;
		private System.Windows.Forms.Button w_btnCancel;
		private System.Windows.Forms.ComboBox w_comboField;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox w_comboOperand;
		private System.Windows.Forms.CheckBox w_checkBoxMatchCase;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public delegate void FindHandler(
			object sender, bool bFindAgain
			);

		/// <summary>
		/// Backing delegate for FindPressed; add and remove lock on the form so that concurrent
		/// subscription changes do not overwrite each other.
		/// </summary>
		private FindHandler m_FindHandler;
		public event FindHandler FindPressed
		{
			add
			{
				lock(this)
				{
					m_FindHandler += value;  
				}  
			}
			remove
			{
				lock(this)
				{
					m_FindHandler -= value;
				}  
			}		
		}

		private FindHandler m_FindNextHandler;
		public event FindHandler FindNextPressed
		{
			add
			{
				lock(this)
				{
					m_FindNextHandler += value;  
				}  
			}
			remove
			{
				lock(this)
				{
					m_FindNextHandler -= value;
				}  
			}		
		}

		private PropertyDescriptor m_property = null;
		/// <summary>
		/// Starts as an empty list, so the getter returns non-null until a caller assigns null.
		/// </summary>
		private Brabefen.Data.FilterExpressionList m_filterExpressions = new Brabefen.Data.FilterExpressionList();

		public DataGridFindDialog()
		{
			InitializeComponent( );
			
			// On a DropDownList combo, setting Text selects the item with matching text, here the
			// designer's first entry.
			w_comboField.Text = "Current Field";
			w_comboOperand.Text = GetOperandText(Brabefen.Data.FilterOperand.Contains);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.w_txtFindValue = new System.Windows.Forms.TextBox();
            this.w_btnFind = new System.Windows.Forms.Button();
            this.w_btnFindNext = new System.Windows.Forms.Button();
            this.w_btnCancel = new System.Windows.Forms.Button();
            this.w_comboField = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.w_comboOperand = new System.Windows.Forms.ComboBox();
            this.w_checkBoxMatchCase = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Text to find";
            // 
            // w_txtFindValue
            // 
            this.w_txtFindValue.Location = new System.Drawing.Point(88, 16);
            this.w_txtFindValue.Name = "w_txtFindValue";
            this.w_txtFindValue.Size = new System.Drawing.Size(240, 20);
            this.w_txtFindValue.TabIndex = 1;
            this.w_txtFindValue.Text = "";
            this.w_txtFindValue.TextChanged += new System.EventHandler(this.On_txtFindValue_TextChanged);
            // 
            // w_btnFind
            // 
            this.w_btnFind.Location = new System.Drawing.Point(368, 16);
            this.w_btnFind.Name = "w_btnFind";
            this.w_btnFind.TabIndex = 4;
            this.w_btnFind.Text = "&Find First";
            this.w_btnFind.Click += new System.EventHandler(this.On_btnFind_Click);
            // 
            // w_btnFindNext
            // 
            this.w_btnFindNext.Location = new System.Drawing.Point(368, 48);
            this.w_btnFindNext.Name = "w_btnFindNext";
            this.w_btnFindNext.TabIndex = 5;
            this.w_btnFindNext.Text = "Find &Next";
            this.w_btnFindNext.Click += new System.EventHandler(this.On_btnFindNext_Click);
            // 
            // w_btnCancel
            // 
            this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_btnCancel.Location = new System.Drawing.Point(368, 80);
            this.w_btnCancel.Name = "w_btnCancel";
            this.w_btnCancel.TabIndex = 6;
            this.w_btnCancel.Text = "Cancel";
            this.w_btnCancel.Click += new System.EventHandler(this.w_btnCancel_Click);
            // 
            // w_comboField
            // 
            this.w_comboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboField.Items.AddRange(new object[] {
            "Current Field",
            "All Fields"});
            this.w_comboField.Location = new System.Drawing.Point(88, 48);
            this.w_comboField.Name = "w_comboField";
            this.w_comboField.Size = new System.Drawing.Size(160, 21);
            this.w_comboField.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "Look in field";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 83);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 16);
            this.label3.TabIndex = 8;
            this.label3.Text = "Match";
            // 
            // w_comboOperand
            // 
            this.w_comboOperand.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_comboOperand.Items.AddRange(new object[] {
            "Any part of Field",
            "Whole Field",
            "Start of Field",
            "End of Field"});
            this.w_comboOperand.Location = new System.Drawing.Point(88, 80);
            this.w_comboOperand.Name = "w_comboOperand";
            this.w_comboOperand.Size = new System.Drawing.Size(160, 21);
            this.w_comboOperand.TabIndex = 3;
            // 
            // w_checkBoxMatchCase
            // 
            this.w_checkBoxMatchCase.Location = new System.Drawing.Point(260, 80);
            this.w_checkBoxMatchCase.Name = "w_checkBoxMatchCase";
            this.w_checkBoxMatchCase.Size = new System.Drawing.Size(88, 24);
            this.w_checkBoxMatchCase.TabIndex = 9;
            this.w_checkBoxMatchCase.Text = "Match Case";
            // 
            // DataGridFindDialog
            // 
            this.AcceptButton = this.w_btnFind;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.w_btnCancel;
            this.ClientSize = new System.Drawing.Size(458, 119);
            this.Controls.Add(this.w_checkBoxMatchCase);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.w_comboOperand);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.w_comboField);
            this.Controls.Add(this.w_btnCancel);
            this.Controls.Add(this.w_btnFindNext);
            this.Controls.Add(this.w_btnFind);
            this.Controls.Add(this.w_txtFindValue);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataGridFindDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = " Find Item";
            this.TopMost = true;
            this.Activated += new System.EventHandler(this.On_DataGridFindDialog_Activated);
            this.Deactivate += new System.EventHandler(this.On_DataGridFindDialog_Deactivate);
            this.ResumeLayout(false);

		}
		#endregion

		public bool SearchAllProperties 
		{
			get
			{				
				// Compares the displayed text, so it is true whenever the "All Fields" string
				// entry is selected.
				return w_comboField.Text == "All Fields";
			}
		}				

		public Brabefen.Data.FilterExpressionList FilterExpressions 
		{
			get
			{
				return m_filterExpressions;
			}
			set
			{
				m_filterExpressions = value;

                // Captured before Items.Clear, because the getter reads the current selection,
                // which clearing would lose.
                Brabefen.Data.FilterExpression selectedExpression = SelectedFilterExpression;

				w_comboField.Items.Clear();

				if (m_filterExpressions != null)
				{
					w_comboField.Items.Add("All Fields");

					foreach(Brabefen.Data.FilterExpression filterExpression in m_filterExpressions) 
					{
						w_comboField.Items.Add(new DisplayPropertyDescriptor(filterExpression.Property));
					}

					// Reselects the previously chosen field if there was one; otherwise index 0,
					// the "All Fields" entry.
					w_comboField.SelectedIndex = selectedExpression.Property != null ? w_comboField.Items.IndexOf(selectedExpression.Property) : 0;
				}
				else
				{
					// With a null list, only "All Fields" is offered and the combo is disabled, so
					// the scope cannot be changed.
					w_comboField.Items.Add("All Fields");

					w_comboField.SelectedIndex = 0;
					w_comboField.Enabled = false;
				}
			}
		}

		public Brabefen.Data.FilterExpression SelectedFilterExpression
		{
			get
			{
				// An index of -1 means nothing is selected and yields a null property.
				object obj = ( w_comboField.SelectedIndex < 0 ) ?
					null : w_comboField.Items[ w_comboField.SelectedIndex ];

				// The string entries ("All Fields", "Current Field") carry no property, so they
				// map to null and the cast below receives null.
				if ( obj is string ) obj = null;

				// A new object is built on each read, giving callers a snapshot of the dialog's
				// current inputs.
				Brabefen.Data.FilterExpression returnExpression = new Brabefen.Data.FilterExpression();

				returnExpression.Property = ( PropertyDescriptor ) obj;
				returnExpression.Value = w_txtFindValue.Text; 
				returnExpression.Operand = GetOperandType(w_comboOperand.Text);
				returnExpression.IsCaseSensitive = w_checkBoxMatchCase.Checked;

				return returnExpression;				
			}
			set
			{
				if (value == null || FilterExpressions == null)
				{
					w_comboField.SelectedIndex = 0;
				}
				else 
				{
					// Adds one to skip "All Fields"; an expression missing from the list gives -1
					// + 1 = 0, which selects "All Fields". For example, list index 2 selects combo
					// item 3.
					int expressionIndex = FilterExpressions.IndexOf(value) + 1;

					w_comboField.SelectedIndex = (expressionIndex < 0 ? 0 : expressionIndex);
				}
			}
		}

		/// <summary>
		/// Inverse of GetOperandText; any unrecognized text falls back to Contains.
		/// </summary>
		private Brabefen.Data.FilterOperand GetOperandType(string strOperand)
		{
			Brabefen.Data.FilterOperand retOperand;
			
			switch(strOperand) 
			{
				case "Any part of Field":
					retOperand = Brabefen.Data.FilterOperand.Contains;
					break;
				case "Start of Field":
					retOperand = Brabefen.Data.FilterOperand.StartsWith;
					break;
				case "Whole Field":
					retOperand = Brabefen.Data.FilterOperand.Equals;
					break;
				case "End of Field":
					retOperand = Brabefen.Data.FilterOperand.EndsWith;
					break;
				default:
					retOperand = Brabefen.Data.FilterOperand.Contains;
					break;
			}

			return retOperand;
		}

		private string GetOperandText(Brabefen.Data.FilterOperand operand)
		{
			switch(operand) 
			{
				case Brabefen.Data.FilterOperand.Contains:
					return "Any part of Field";
				case Brabefen.Data.FilterOperand.StartsWith:
					return "Start of Field";
				case Brabefen.Data.FilterOperand.Equals:
					return "Whole Field";
				case Brabefen.Data.FilterOperand.EndsWith:
					return "End of Field";
			}

			return "Any part of Field";
		}

		private void On_btnFindNext_Click(object sender, System.EventArgs e)
		{
            // Empty text raises no event, matching the disabled state set by UpdateButtons.
            if (w_txtFindValue.Text == null || w_txtFindValue.Text == "") 
			{
				return;
			}

			// Passes true so that subscribers can tell Find Next apart from Find First, which
			// passes false.
			if (m_FindNextHandler != null) m_FindNextHandler.Invoke(this, true);
            w_txtFindValue.Focus();
		}


		private void On_btnFind_Click(object sender, System.EventArgs e)
		{
            if (w_txtFindValue.Text == null || w_txtFindValue.Text == "") 
            {
                return;
            }

			if (m_FindHandler != null) m_FindHandler.Invoke(this, false);
			// Find is the AcceptButton; keeping the result at None stops a modally shown dialog
			// from closing after a search.
			this.DialogResult = DialogResult.None;
            w_txtFindValue.Focus();
		}

		private void w_btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Hide( );
		}

		private void On_DataGridFindDialog_Activated(object sender, System.EventArgs e)
		{
			// Each activation selects the whole text, so typing replaces the previous search.
			w_txtFindValue.Focus();
			w_txtFindValue.SelectAll();
            
		}
                
		private void On_DataGridFindDialog_Deactivate(object sender, System.EventArgs e)
		{

		}

		private void On_txtFindValue_TextChanged(object sender, System.EventArgs e)
		{
			UpdateButtons();
		}

		private void UpdateButtons() 
		{
            // Trim means whitespace-only text disables both buttons.
            w_btnFind.Enabled = (w_txtFindValue.Text != null && w_txtFindValue.Text.Trim() != "");
            w_btnFindNext.Enabled = (w_txtFindValue.Text != null && w_txtFindValue.Text.Trim() != "");
        }
	}
}
