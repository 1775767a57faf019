/*
 * A modal Windows Forms dialog that gathers a find text, a replace text, a field, a match operand
 * and a case flag into an SPReplaceExpression. The caller sets Properties to fill the field list,
 * may set Expression to prefill the controls, then reads Expression after OK. Reading Expression
 * rebuilds it from the controls through SaveUI, and the OK handler validates that snapshot before
 * closing. Find and replace texts accepted by OK go into one static autocomplete list shared by
 * every instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brabefen.Data;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
	public class SearchAndReplaceDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button w_btnCancel;
		private System.Windows.Forms.Button w_btnOk;
		private System.Windows.Forms.CheckBox w_checkBoxMatchCase;
		private System.Windows.Forms.ComboBox w_comboOperand;
		private System.Windows.Forms.ComboBox w_comboField;
		private System.Windows.Forms.Label w_lblReplace;
		private System.Windows.Forms.Label w_lblMatch;
		private System.Windows.Forms.Label w_lblLookin;
		private System.Windows.Forms.Label w_lblFind;
		private System.Windows.Forms.TextBox w_txtFindValue;
		private System.Windows.Forms.TextBox w_txtReplaceValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SearchAndReplaceDialog()
		{
			InitializeComponent();

			// Both boxes share one static collection, so a text entered in either box is suggested
			// in both, in later dialogs too.
			w_txtReplaceValue.AutoCompleteCustomSource = s_scAutoComplete;
			w_txtFindValue.AutoCompleteCustomSource = s_scAutoComplete;

			//Add the default items to the operand combo box
			w_comboOperand.Items.Add( FilterOperand.Contains );
			w_comboOperand.Items.Add( FilterOperand.Equals );
			w_comboOperand.Items.Add( FilterOperand.NotEquals );
			w_comboOperand.Items.Add( FilterOperand.StartsWith );
			// Contains is the default operand, and UpdateUI restores it when Expression is set to
			// null.
			w_comboOperand.SelectedItem = FilterOperand.Contains;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.w_btnOk = new System.Windows.Forms.Button();
			this.w_lblReplace = new System.Windows.Forms.Label();
			this.w_checkBoxMatchCase = new System.Windows.Forms.CheckBox();
			this.w_lblMatch = new System.Windows.Forms.Label();
			this.w_comboOperand = new System.Windows.Forms.ComboBox();
			this.w_lblLookin = new System.Windows.Forms.Label();
			this.w_comboField = new System.Windows.Forms.ComboBox();
			this.w_lblFind = new System.Windows.Forms.Label();
			this.w_txtFindValue = new System.Windows.Forms.TextBox();
			this.w_txtReplaceValue = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(290, 157);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(56, 24);
			this.w_btnCancel.TabIndex = 7;
			this.w_btnCancel.Text = "&Cancel";
			// 
			// w_btnOk
			// 
			this.w_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnOk.Location = new System.Drawing.Point(226, 157);
			this.w_btnOk.Name = "w_btnOk";
			this.w_btnOk.Size = new System.Drawing.Size(56, 24);
			this.w_btnOk.TabIndex = 6;
			this.w_btnOk.Text = "&OK";
			this.w_btnOk.Click += new System.EventHandler(this.On_OKClick);
			// 
			// w_lblReplace
			// 
			this.w_lblReplace.Location = new System.Drawing.Point(24, 51);
			this.w_lblReplace.Name = "w_lblReplace";
			this.w_lblReplace.Size = new System.Drawing.Size(80, 24);
			this.w_lblReplace.TabIndex = 6;
			this.w_lblReplace.Text = "Replace Text";
			// 
			// w_checkBoxMatchCase
			// 
			this.w_checkBoxMatchCase.Location = new System.Drawing.Point(272, 112);
			this.w_checkBoxMatchCase.Name = "w_checkBoxMatchCase";
			this.w_checkBoxMatchCase.Size = new System.Drawing.Size(88, 24);
			this.w_checkBoxMatchCase.TabIndex = 5;
			this.w_checkBoxMatchCase.Text = "Match Case";
			// 
			// w_lblMatch
			// 
			this.w_lblMatch.Location = new System.Drawing.Point(24, 114);
			this.w_lblMatch.Name = "w_lblMatch";
			this.w_lblMatch.Size = new System.Drawing.Size(64, 16);
			this.w_lblMatch.TabIndex = 15;
			this.w_lblMatch.Text = "Match";
			// 
			// w_comboOperand
			// 
			this.w_comboOperand.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.w_comboOperand.Location = new System.Drawing.Point(104, 112);
			this.w_comboOperand.Name = "w_comboOperand";
			this.w_comboOperand.Size = new System.Drawing.Size(160, 21);
			this.w_comboOperand.TabIndex = 4;
			// 
			// w_lblLookin
			// 
			this.w_lblLookin.Location = new System.Drawing.Point(24, 83);
			this.w_lblLookin.Name = "w_lblLookin";
			this.w_lblLookin.Size = new System.Drawing.Size(72, 16);
			this.w_lblLookin.TabIndex = 14;
			this.w_lblLookin.Text = "Look in field";
			// 
			// w_comboField
			// 
			this.w_comboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.w_comboField.Location = new System.Drawing.Point(104, 80);
			this.w_comboField.Name = "w_comboField";
			this.w_comboField.Size = new System.Drawing.Size(160, 21);
			this.w_comboField.TabIndex = 3;
			// 
			// w_lblFind
			// 
			this.w_lblFind.Location = new System.Drawing.Point(24, 19);
			this.w_lblFind.Name = "w_lblFind";
			this.w_lblFind.Size = new System.Drawing.Size(80, 16);
			this.w_lblFind.TabIndex = 10;
			this.w_lblFind.Text = "Text to find";
			// 
			// w_txtFindValue
			// 
			this.w_txtFindValue.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.w_txtFindValue.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.w_txtFindValue.Location = new System.Drawing.Point(104, 16);
			this.w_txtFindValue.Name = "w_txtFindValue";
			this.w_txtFindValue.Size = new System.Drawing.Size(240, 20);
			this.w_txtFindValue.TabIndex = 1;
			// 
			// w_txtReplaceValue
			// 
			this.w_txtReplaceValue.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.w_txtReplaceValue.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.w_txtReplaceValue.Location = new System.Drawing.Point(104, 48);
			this.w_txtReplaceValue.Name = "w_txtReplaceValue";
			this.w_txtReplaceValue.Size = new System.Drawing.Size(240, 20);
			this.w_txtReplaceValue.TabIndex = 2;
			// 
			// SearchAndReplaceDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(378, 194);
			this.Controls.Add(this.w_txtReplaceValue);
			this.Controls.Add(this.w_txtFindValue);
			this.Controls.Add(this.w_checkBoxMatchCase);
			this.Controls.Add(this.w_lblMatch);
			this.Controls.Add(this.w_comboOperand);
			this.Controls.Add(this.w_lblLookin);
			this.Controls.Add(this.w_comboField);
			this.Controls.Add(this.w_lblFind);
			this.Controls.Add(this.w_lblReplace);
			this.Controls.Add(this.w_btnCancel);
			this.Controls.Add(this.w_btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "SearchAndReplaceDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search And Replace";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void On_OKClick(object sender, System.EventArgs e)
		{
			// Reading Expression runs SaveUI, so the checks below see a new snapshot of the
			// current controls.
			SPReplaceExpression expression = this.Expression;

			if( expression == null || expression.Value.Length == 0 )
			{
				MessageBox.Show( "Invalid search string", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
				w_txtFindValue.Focus();
				return;
			}
			// Property stays null when no field is chosen or the parsed name is not in Properties.
			if( expression.Property == null )
			{
				MessageBox.Show( "Please select a field to be searched", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
				w_comboField.Focus();
				return;
			}
			
			// Texts are remembered only after both checks pass.
			s_scAutoComplete.Add(w_txtFindValue.Text);
			s_scAutoComplete.Add(w_txtReplaceValue.Text);
			// Setting DialogResult ends ShowDialog with OK, while Cancel closes through the
			// DialogResult set on its button.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private PropertyDescriptorCollection m_properties = null;
		/// <summary>
		/// The collection of properties that will be found in the search and replace dialog.
		/// </summary>
		public PropertyDescriptorCollection Properties
		{
			get
			{
				return this.m_properties;
			}
			set
			{
				this.m_properties = value;
				this.w_comboField.Items.Clear();
				// Read-only SharePoint fields are skipped. SharePoint fields are listed as
				// "DisplayName (Name)" so SaveUI can parse Name back out, and other descriptors
				// are listed by Name alone.
				foreach( PropertyDescriptor pd in value ) 
				{
					if(pd is SPPropertyDescriptor)
					{
						if(!((SPPropertyDescriptor)pd).IsReadOnly)
						{
							this.w_comboField.Items.Add(((SPPropertyDescriptor)pd).DisplayName + " (" + pd.Name + ")");
						}
					}
					else
					{
						this.w_comboField.Items.Add(pd.Name);
					}
				}	
			}
		}

		/// <summary>
		/// Gets the search and replace expression for the current set of values in
		/// the search and replace dialog.
		/// </summary>
		public SPReplaceExpression Expression
		{
			get
			{
				// Each read replaces m_expr with a new object built from the controls, so an
				// object given to the setter is not returned.
				this.SaveUI();
				return this.m_expr;
			}
			set
			{
				this.m_expr = value;
				this.UpdateUI();
			}
		}

		private void SaveUI()
		{
			this.m_expr = new SPReplaceExpression();

			this.m_expr.Value = this.w_txtFindValue.Text;
			this.m_expr.ReplaceValue = this.w_txtReplaceValue.Text;
			this.m_expr.IsCaseSensitive = this.w_checkBoxMatchCase.Checked;

			string selectedPropertyDescriptor = this.w_comboField.Text;
			if( selectedPropertyDescriptor.Length > 0 )
			{
				// For "Title (Title0)", '(' is at 6 so iPos is 7, and ')' is at 13 so iLen is 6,
				// giving "Title0". For plain "Title", iPos is 0 and the whole text is used.
				int iPos = selectedPropertyDescriptor.LastIndexOf( '(' ) + 1;
				int iLen = selectedPropertyDescriptor.LastIndexOf( ')' ) - iPos;
				string propertyName = ( iPos > 0 && iLen >= 0 ) ? selectedPropertyDescriptor.Substring( iPos, iLen ) : selectedPropertyDescriptor;
				
				// Properties must already be set here, and the name is matched ignoring case.
				this.m_expr.Property = this.m_properties.Find( propertyName, true );
			}
			
			// The constructor selects Contains, so an operand is chosen unless UpdateUI set one
			// that is not listed.
			this.m_expr.Operand = (FilterOperand) this.w_comboOperand.SelectedItem;
		}

		private void UpdateUI()
		{
			if( this.m_expr == null )
			{
				this.w_txtFindValue.Text = string.Empty;
				this.w_txtReplaceValue.Text = string.Empty;
				// With no expression, Match Case starts checked.
				this.w_checkBoxMatchCase.Checked = true;
				this.w_comboField.SelectedIndex = -1;
				this.w_comboOperand.SelectedItem = FilterOperand.Contains;
			}
			else
			{
				this.w_txtFindValue.Text = this.m_expr.Value;
				this.w_txtReplaceValue.Text = this.m_expr.ReplaceValue;
				this.w_checkBoxMatchCase.Checked = this.m_expr.IsCaseSensitive;
				// A SharePoint field is listed as "DisplayName (Name)", which SelectProperty finds.
				if( this.m_expr.Property == null || !SelectProperty( this.m_expr.Property ) )
					this.w_comboField.SelectedItem = ( this.m_expr.Property != null ) ? this.m_expr.Property.Name : null;
				this.w_comboOperand.SelectedItem = this.m_expr.Operand;
			}
		}

		/// <summary>
		/// Select the appropriate property in the search and expression dialog based on the given property descriptor.
		/// </summary>
		/// <returns>True, if the appropriate property descriptor is selected.</returns>
		public bool SelectProperty( PropertyDescriptor pd )
		{
			// This rebuilds the same "DisplayName (Name)" text the Properties setter lists and
			// compares exact strings, so an entry listed by Name alone never matches and UpdateUI
			// falls back to selecting by Name.
			string displayName = pd.DisplayName + " (" + pd.Name + ")";	
			foreach( object o in w_comboField.Items )
			{
				if( o.ToString() == displayName ) 
				{
					w_comboField.SelectedItem = o;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Static, so suggestions last for the lifetime of the process.
		/// </summary>
		private static AutoCompleteStringCollection s_scAutoComplete = new AutoCompleteStringCollection();

		private SPReplaceExpression m_expr = null;
	}
}
