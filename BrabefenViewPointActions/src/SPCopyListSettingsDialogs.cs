/*
 * Two modal dialogs edit list-copy settings. SPEditItemFilterDialog lets the user choose a field,
 * a condition from the ItemFilter operation list and a value, and returns them as a new ItemFilter
 * through Filter; when no list is given, a free-text box replaces the field drop-down.
 * SPIgnoreColumnsSelectionDialog splits a list's writable columns, plus four named read-only ones,
 * into ignored and included sets from the names passed in. It lets the user move columns between
 * the sets and toggle internal or display names, then returns the ignored internal names through
 * ColumnsToIgnore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Brabefen;
using Brabefen.Actions;
using Brabefen.Explorer;
using Brabefen.SharePoint;
using Brabefen.Licensing.Office365;
using Brabefen.Licensing.LowLevel;
using Brabefen.Security;
using Brabefen.Interfaces;
using Brabefen.Utilities;
using Brabefen.Permissions;
using Brabefen.Permissions.SharePoint;
using Brabefen.Widgets;
using Brabefen.ViewPoint.Widgets;

namespace Brabefen.ViewPoint.Actions
{
	public class SPEditItemFilterDialog : System.Windows.Forms.Form
	{ 
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label w_lbField;
		private System.Windows.Forms.Label w_lbType;
		private System.Windows.Forms.Label w_lbValue;
		private System.Windows.Forms.ComboBox w_cbField;
		private System.Windows.Forms.ComboBox w_cbCondition;
		private System.Windows.Forms.TextBox w_tbValue;
		private System.Windows.Forms.Button w_bCancel;
		private System.Windows.Forms.Button w_bOkay;
		/// <summary>
		/// Holds whichever control carries the field name: w_cbField normally, or a replacement
		/// TextBox when no list is supplied, and Filter and the OK check read it through the
		/// Control base type.
		/// </summary>
		private Control m_field;
	
		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		
		#region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.w_lbField = new System.Windows.Forms.Label();
            this.w_lbType = new System.Windows.Forms.Label();
            this.w_lbValue = new System.Windows.Forms.Label();
            this.w_cbField = new System.Windows.Forms.ComboBox();
            this.w_cbCondition = new System.Windows.Forms.ComboBox();
            this.w_tbValue = new System.Windows.Forms.TextBox();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_bOkay = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_lbField
            // 
            this.w_lbField.AutoSize = true;
            this.w_lbField.Location = new System.Drawing.Point(34, 15);
            this.w_lbField.Name = "w_lbField";
            this.w_lbField.Size = new System.Drawing.Size(32, 13);
            this.w_lbField.TabIndex = 0;
            this.w_lbField.Text = "Field:";
            //
            // w_lbType
            //
            this.w_lbType.AutoSize = true;
            this.w_lbType.Location = new System.Drawing.Point(12, 42);
            this.w_lbType.Name = "w_lbType";
            this.w_lbType.Size = new System.Drawing.Size(54, 13);
            this.w_lbType.TabIndex = 1;
            this.w_lbType.Text = "Condition:";
            //
            // w_lbValue
            //
            this.w_lbValue.AutoSize = true;
            this.w_lbValue.Location = new System.Drawing.Point(29, 69);
            this.w_lbValue.Name = "w_lbValue";
            this.w_lbValue.Size = new System.Drawing.Size(37, 13);
            this.w_lbValue.TabIndex = 2;
            this.w_lbValue.Text = "Value:";
            //
            // w_cbField
            //
            this.w_cbField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_cbField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cbField.FormattingEnabled = true;
            this.w_cbField.Location = new System.Drawing.Point(72, 12);
            this.w_cbField.Name = "w_cbField";
            this.w_cbField.Size = new System.Drawing.Size(200, 21);
            this.w_cbField.TabIndex = 3;
            //
            // w_cbCondition
            //
            this.w_cbCondition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_cbCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.w_cbCondition.FormattingEnabled = true;
            this.w_cbCondition.Location = new System.Drawing.Point(72, 39);
            this.w_cbCondition.Name = "w_cbCondition";
            this.w_cbCondition.Size = new System.Drawing.Size(200, 21);
            this.w_cbCondition.TabIndex = 4;
            // 
            // w_tbValue
            //
            this.w_tbValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.w_tbValue.Location = new System.Drawing.Point(72, 66);
            this.w_tbValue.Name = "w_tbValue";
            this.w_tbValue.Size = new System.Drawing.Size(200, 20);
            this.w_tbValue.TabIndex = 5;
            //
            // w_bCancel
            //
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(197, 92);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 6;
            this.w_bCancel.Text = "Cancel";
            this.w_bCancel.UseVisualStyleBackColor = true;
            //
            // w_bOkay
            //
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.Location = new System.Drawing.Point(116, 92);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 7;
            this.w_bOkay.Text = "OK";
            this.w_bOkay.UseVisualStyleBackColor = true;
            this.w_bOkay.Click += new System.EventHandler(this.w_bOkay_Click);
            //
            // SPEditItemFilterDialog
            // 
            this.AcceptButton = this.w_bOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.w_bCancel;
            this.ClientSize = new System.Drawing.Size(284, 127);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_bCancel);
            this.Controls.Add(this.w_tbValue);
            this.Controls.Add(this.w_cbCondition);
            this.Controls.Add(this.w_cbField);
            this.Controls.Add(this.w_lbValue);
            this.Controls.Add(this.w_lbType);
            this.Controls.Add(this.w_lbField);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SPEditItemFilterDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Item Filter";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
		
		/// <summary>
		/// The order matters here: InitializeComponent creates w_cbField, and m_field must point to
		/// it before InitializeFieldSelection copies its size, position and anchor.
		/// </summary>
		public SPEditItemFilterDialog(SPList list)
		{
			InitializeComponent();
			m_field = w_cbField;
			InitializeFieldSelection(list);
			InitializeConditionList();
		}

		private void InitializeFieldSelection(SPList list)
		{
			// With no list, the combo box is removed and a TextBox with the same bounds and anchor
			// takes its place, so the user types a column name.
			if(list == null) {
				this.Controls.Remove(m_field);
				
				TextBox wbField = new TextBox();
				wbField.Size = new System.Drawing.Size(m_field.Size.Width, m_field.Size.Height);
				wbField.Location = new System.Drawing.Point(m_field.Location.X, m_field.Location.Y);
				wbField.Anchor = m_field.Anchor;
				this.m_field = wbField;
				this.Controls.Add(m_field);
				return;
			}

			// Field names are shown sorted, so Title, Created, Author are listed as Author,
			// Created, Title.
			List<string> fieldList = new List<string>();
			foreach(SPPropertyDescriptor field in list.Fields)
			{
				fieldList.Add(field.Name);
			}
			fieldList.Sort();
			w_cbField.Items.AddRange(fieldList.ToArray());
			// On a list with no fields, setting index 0 throws ArgumentOutOfRangeException.
			w_cbField.SelectedIndex = 0;
			m_field = w_cbField;
		}

		private void InitializeConditionList()
		{
			w_cbCondition.Items.Clear();

			// Each AllOperations entry becomes one condition choice in array order, and the first
			// entry is preselected below, so an empty array would make that assignment throw.
			for (int i = 0; i < SPCopyListOptions.ItemFilter.FilterConditions.AllOperations.Length; i++) 
			{
				w_cbCondition.Items.Add(SPCopyListOptions.ItemFilter.FilterConditions.AllOperations[i]);
			}

			w_cbCondition.SelectedIndex = 0;
		}

		/// <summary>
		/// The getter builds a fresh ItemFilter from the current control texts on every read, while
		/// the setter writes all three values back and reads value without a null check.
		/// </summary>
		public SPCopyListOptions.ItemFilter Filter
		{
			get
			{	
				SPCopyListOptions.ItemFilter newFilter = new SPCopyListOptions.ItemFilter();

				newFilter.FilterColumn = m_field.Text;
				newFilter.FilterCondition = w_cbCondition.Text;
				newFilter.FilterValue = w_tbValue.Text;

				return newFilter;
			}
			set
			{
                m_field.Text = value.FilterColumn;
				w_tbValue.Text = value.FilterValue;
				w_cbCondition.Text = value.FilterCondition;
			}
		}

		public string Title
		{
			get
			{
				return this.Text;
			}
			set
			{
				this.Text = value;
			}
		}

        #region Events

        private void w_bOkay_Click(object sender, System.EventArgs e)
        {
            // Only the value and field texts are checked, because the condition is a drop-down
            // list that already has a preselected entry.
            if (w_tbValue.Text == "" || m_field.Text == "")
            {
                MessageBox.Show("The Value and Field fields cannot be empty.", "WARNING", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The result is set here, not on the button, so that failed validation keeps the
            // dialog open.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #endregion
	}

	public class SPIgnoreColumnsSelectionDialog : Form
	{
		private bool m_bShowDisplayNames;
		private System.Windows.Forms.Button w_bOkay;
		private System.Windows.Forms.Button w_bCancel;
		private System.Windows.Forms.Button w_bToggleNames;
		private System.ComponentModel.Container components = null;
		private IncludeExcludeSelectionControl w_includeExcludeControl;

		private static readonly string TOGGLE_TO_DISPLAYNAMES = "Show column display names";
		private static readonly string TOGGLE_TO_INTERNALNAMES = "Show column internal names";

		/// <summary>
		/// Wraps a column descriptor: ShowDisplayName chooses which name ToString returns and so
		/// what the lists display, while InternalName stays the key used for matching and for the
		/// result.
		/// </summary>
		private class Item
		{
			public bool ShowDisplayName;
			private string m_sInternalName = "";
			private string m_sDisplayName = "";
			private PropertyDescriptor m_oObject;
			public Item(PropertyDescriptor prop)
			{
				this.m_sInternalName = prop.Name;
				this.m_sDisplayName = prop.DisplayName;
				this.m_oObject = prop;
			}

			public string InternalName
			{
				get{return this.m_sInternalName;}
			}

			public string DisplayName
			{
				get{return this.m_sDisplayName;}
			}

			public PropertyDescriptor Object
			{
				get{return this.m_oObject;}
			}

			public override string ToString()
			{
				if(!ShowDisplayName)
					return this.InternalName;
				return this.DisplayName;
			}
		}
		#region Constructors

		public SPIgnoreColumnsSelectionDialog(Brabefen.SharePoint.SPList list, string[] sIgnoredColumns)
		{
			this.InitializeComponent();
			
			//get all the columns we're currently ignoring.
			List<string> currentIgnoredList = new List<string>(sIgnoredColumns);

			//Two lists to begin with, a list of IgnoredColumns, and a list of Included columns.
			List<Item> oIncludedItemList = new List<Item>();
			List<Item> oIgnoredItemList = new List<Item>();

			// Only writable columns become items, plus the four named read-only columns, which are
			// kept so they can still be ignored.
			foreach(Brabefen.SharePoint.SPPropertyDescriptor propDesc in list.Fields)
			{
				// only allow read/write columns.
				if(!propDesc.IsReadOnly || (propDesc.Name == "Modified" || propDesc.Name == "Created" || propDesc.Name == "Author" || propDesc.Name == "Editor" ) )
				{
					// Matching uses the exact internal name, so names in sIgnoredColumns that
					// match no eligible column never reach ColumnsToIgnore.
					Item desc = new Item(propDesc);

					// if we find a match, it's an ignored column, else it's an included one.
					if(currentIgnoredList.Contains(desc.InternalName))
						oIgnoredItemList.Add(desc);
					else
						oIncludedItemList.Add(desc);
				}
			}
			
			//setup our sorting of both the include and ignore lists so they appear in alpabetical order.
			Comparison<Item> sortItems = new Comparison<Item>(this.CompareItems);
			// Both lists are sorted by internal name, and toggling to display names later does not
			// re-sort them.
			oIncludedItemList.Sort(sortItems);
			oIgnoredItemList.Sort(sortItems);
			
			//Add the items into their respective lists.

			this.w_includeExcludeControl.SelectedItems.AddRange(oIgnoredItemList.ToArray());
			// Ignored columns go to the control's selected side and included columns to its
			// deselected side, and ColumnsToIgnore reads the selected side back.
			this.w_includeExcludeControl.DeselectedItems.AddRange(oIncludedItemList.ToArray());
			
		}
		#endregion

        #region Events
        private void w_bToggleNames_Click(object sender, EventArgs e)
        {
            // The flag starts false, so the first click switches to display names.
            m_bShowDisplayNames = !m_bShowDisplayNames;
            UpdateUI();
        }
        #endregion

		#region Methods
		//setup some toggle text
		private void UpdateUI()
		{
			if(this.m_bShowDisplayNames)
				this.w_bToggleNames.Text = SPIgnoreColumnsSelectionDialog.TOGGLE_TO_INTERNALNAMES;
			else
				this.w_bToggleNames.Text = SPIgnoreColumnsSelectionDialog.TOGGLE_TO_DISPLAYNAMES;

			// Items are copied out and flagged first, then each collection is cleared and refilled
			// so the lists redraw with the new ToString text.
			List<object> oList = new List<object>();
			//Our include/exclude control still displays the internal value by default, so we need to set the value we want to be displayed.
			//we do this for both the included and ignored lists.
			foreach(object o in this.w_includeExcludeControl.DeselectedItems)
			{
				((Item)o).ShowDisplayName = this.m_bShowDisplayNames;
				oList.Add(o);
			}
			List<object> sList = new List<object>();
			foreach(object o in this.w_includeExcludeControl.SelectedItems)
			{
				((Item)o).ShowDisplayName = this.m_bShowDisplayNames;
				sList.Add(o);
			}
			this.w_includeExcludeControl.SelectedItems.Clear();
			this.w_includeExcludeControl.SelectedItems.AddRange(sList.ToArray());
			this.w_includeExcludeControl.DeselectedItems.Clear();
			this.w_includeExcludeControl.DeselectedItems.AddRange(oList.ToArray());
		}

		#endregion

		#region Properties

		public string[] ColumnsToIgnore
		{
			get
			{
				//Instead of defaulting the display back to the internal name, just get the raw names.
				string[] newArray = new string[this.w_includeExcludeControl.SelectedItems.Count];
				// One internal name is returned per selected item, in the control's current order,
				// whichever name form is on screen.
				int i = 0;
				foreach(object o in this.w_includeExcludeControl.SelectedItems)
				{
					newArray[i] = ((Item)o).InternalName;
					i++;
				}
				return newArray;
			}
		}
		#endregion

		#region Privates
		/// <summary>
		/// Compares internal names with string.CompareTo, which is culture-aware and
		/// ordinal-independent.
		/// </summary>
		private int CompareItems(Item firstItem, Item secondItem)
		{
			return firstItem.InternalName.CompareTo(secondItem.InternalName);
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.w_includeExcludeControl = new Brabefen.Widgets.IncludeExcludeSelectionControl();
            this.w_bOkay = new System.Windows.Forms.Button();
            this.w_bCancel = new System.Windows.Forms.Button();
            this.w_bToggleNames = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // w_includeExcludeControl
            // 
            this.w_includeExcludeControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.w_includeExcludeControl.DeselectedLabel = "Included columns";
            this.w_includeExcludeControl.Location = new System.Drawing.Point(12, 12);
            this.w_includeExcludeControl.Name = "w_includeExcludeControl";
            this.w_includeExcludeControl.SelectedLabel = "Columns to ignore";
            this.w_includeExcludeControl.Size = new System.Drawing.Size(429, 242);
            this.w_includeExcludeControl.TabIndex = 0;
            // 
            // w_bOkay
            // 
            this.w_bOkay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bOkay.Location = new System.Drawing.Point(285, 260);
            this.w_bOkay.Name = "w_bOkay";
            this.w_bOkay.Size = new System.Drawing.Size(75, 23);
            this.w_bOkay.TabIndex = 3;
            this.w_bOkay.Text = "OK";
            this.w_bOkay.UseVisualStyleBackColor = true;
            this.w_bOkay.Click += new System.EventHandler(this.w_bOkay_Click);
            // 
            // w_bCancel
            // 
            this.w_bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.w_bCancel.Location = new System.Drawing.Point(366, 260);
            this.w_bCancel.Name = "w_bCancel";
            this.w_bCancel.Size = new System.Drawing.Size(75, 23);
            this.w_bCancel.TabIndex = 4;
            this.w_bCancel.Text = "Cancel";
            this.w_bCancel.UseVisualStyleBackColor = true;
            // 
            // w_bToggleNames
            // 
            this.w_bToggleNames.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.w_bToggleNames.Location = new System.Drawing.Point(12, 260);
            this.w_bToggleNames.Name = "w_bToggleNames";
            this.w_bToggleNames.Size = new System.Drawing.Size(165, 23);
            this.w_bToggleNames.TabIndex = 5;
            this.w_bToggleNames.Text = "Show column display names";
            this.w_bToggleNames.UseVisualStyleBackColor = true;
            this.w_bToggleNames.Click += new System.EventHandler(this.w_bToggleNames_Click);
            // 
            // SPIgnoreColumnsSelectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(453, 295);
            this.Controls.Add(this.w_bToggleNames);
            this.Controls.Add(this.w_bCancel);
            this.Controls.Add(this.w_bOkay);
            this.Controls.Add(this.w_includeExcludeControl);
            this.Name = "SPIgnoreColumnsSelectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Column Filter";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// No validation is done here, so an empty selection is accepted and ColumnsToIgnore then
        /// returns an empty array.
        /// </summary>
        private void w_bOkay_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
	}
}
