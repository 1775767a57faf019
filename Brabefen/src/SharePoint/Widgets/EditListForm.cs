/*
 * A modal dialog for a new list. The constructor fills a drop-down with the web's templates that
 * are not hidden and selects the first. SelectTemplate can preset a choice by display name. Once
 * the dialog closes with OK, the caller reads ListName, ListDescription and ListTemplate.
 */
using System;
using System.Windows.Forms;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// Asks for the name, description and template of a new list of a web; the caller creates it.
	/// </summary>
	public class EditListForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label w_labelName;
		private System.Windows.Forms.TextBox w_textBoxName;
		private System.Windows.Forms.Label w_labelDescription;
		private System.Windows.Forms.TextBox w_textBoxDescription;
		private System.Windows.Forms.Label w_labelTemplate;
		private System.Windows.Forms.ComboBox w_comboBoxTemplate;
		private System.Windows.Forms.Button w_buttonOK;
		private System.Windows.Forms.Button w_buttonCancel;

		/// <summary>
		/// Offers the web's list templates that are not hidden.
		/// </summary>
		public EditListForm( SPWeb web )
		{
			InitializeComponent();
			// Each SPListTemplate item shows its DisplayName in the drop-down.
			w_comboBoxTemplate.DisplayMember = "DisplayName";
			foreach ( SPListTemplate template in web.ListTemplates )
			{
				if ( !template.Hidden ) w_comboBoxTemplate.Items.Add( template );
			}
			// With no templates, SelectedIndex stays -1 and ListTemplate returns null.
			if ( w_comboBoxTemplate.Items.Count > 0 ) w_comboBoxTemplate.SelectedIndex = 0;
		}

		public string ListName
		{
			// Trimmed, whereas ListDescription returns the multiline box's text as typed.
			get { return w_textBoxName.Text.Trim(); }
			set { w_textBoxName.Text = value; }
		}

		public string ListDescription
		{
			get { return w_textBoxDescription.Text; }
		}

		/// <summary>The chosen template, null when the web offers none.</summary>
		public SPListTemplate ListTemplate
		{
			get { return (SPListTemplate)w_comboBoxTemplate.SelectedItem; }
		}

		/// <summary>
		/// Selects the template of that display name, if the web has it.
		/// </summary>
		public void SelectTemplate( string sDisplayName )
		{
			foreach ( SPListTemplate template in w_comboBoxTemplate.Items )
			{
				// The loop does not stop at a match, so with duplicate names the last one wins;
				// with no match the selection stays.
				if ( template.DisplayName == sDisplayName ) w_comboBoxTemplate.SelectedItem = template;
			}
		}

		private void InitializeComponent()
		{
			this.w_labelName = new System.Windows.Forms.Label();
			this.w_textBoxName = new System.Windows.Forms.TextBox();
			this.w_labelDescription = new System.Windows.Forms.Label();
			this.w_textBoxDescription = new System.Windows.Forms.TextBox();
			this.w_labelTemplate = new System.Windows.Forms.Label();
			this.w_comboBoxTemplate = new System.Windows.Forms.ComboBox();
			this.w_buttonOK = new System.Windows.Forms.Button();
			this.w_buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_labelName
			// 
			this.w_labelName.Location = new System.Drawing.Point(12, 15);
			this.w_labelName.Name = "w_labelName";
			this.w_labelName.Size = new System.Drawing.Size(80, 17);
			this.w_labelName.TabIndex = 0;
			this.w_labelName.Text = "&Name:";
			// 
			// w_textBoxName
			// 
			this.w_textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.w_textBoxName.Location = new System.Drawing.Point(98, 12);
			this.w_textBoxName.Name = "w_textBoxName";
			this.w_textBoxName.Size = new System.Drawing.Size(282, 20);
			this.w_textBoxName.TabIndex = 1;
			// 
			// w_labelDescription
			// 
			this.w_labelDescription.Location = new System.Drawing.Point(12, 41);
			this.w_labelDescription.Name = "w_labelDescription";
			this.w_labelDescription.Size = new System.Drawing.Size(80, 17);
			this.w_labelDescription.TabIndex = 2;
			this.w_labelDescription.Text = "&Description:";
			// 
			// w_textBoxDescription
			// 
			this.w_textBoxDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.w_textBoxDescription.Location = new System.Drawing.Point(98, 38);
			this.w_textBoxDescription.Multiline = true;
			this.w_textBoxDescription.Name = "w_textBoxDescription";
			this.w_textBoxDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.w_textBoxDescription.Size = new System.Drawing.Size(282, 60);
			this.w_textBoxDescription.TabIndex = 3;
			// 
			// w_labelTemplate
			// 
			this.w_labelTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.w_labelTemplate.Location = new System.Drawing.Point(12, 107);
			this.w_labelTemplate.Name = "w_labelTemplate";
			this.w_labelTemplate.Size = new System.Drawing.Size(80, 17);
			this.w_labelTemplate.TabIndex = 4;
			this.w_labelTemplate.Text = "&Template:";
			// 
			// w_comboBoxTemplate
			// 
			this.w_comboBoxTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.w_comboBoxTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.w_comboBoxTemplate.Location = new System.Drawing.Point(98, 104);
			this.w_comboBoxTemplate.Name = "w_comboBoxTemplate";
			this.w_comboBoxTemplate.Size = new System.Drawing.Size(282, 21);
			this.w_comboBoxTemplate.TabIndex = 5;
			// 
			// w_buttonOK
			// 
			this.w_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.w_buttonOK.Location = new System.Drawing.Point(224, 137);
			this.w_buttonOK.Name = "w_buttonOK";
			this.w_buttonOK.Size = new System.Drawing.Size(75, 23);
			this.w_buttonOK.TabIndex = 6;
			this.w_buttonOK.Text = "OK";
			this.w_buttonOK.UseVisualStyleBackColor = true;
			// 
			// w_buttonCancel
			// 
			this.w_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_buttonCancel.Location = new System.Drawing.Point(305, 137);
			this.w_buttonCancel.Name = "w_buttonCancel";
			this.w_buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.w_buttonCancel.TabIndex = 7;
			this.w_buttonCancel.Text = "Cancel";
			this.w_buttonCancel.UseVisualStyleBackColor = true;
			// 
			// EditListForm
			// 
			this.AcceptButton = this.w_buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 172);
			this.Controls.Add(this.w_buttonCancel);
			this.Controls.Add(this.w_buttonOK);
			this.Controls.Add(this.w_comboBoxTemplate);
			this.Controls.Add(this.w_labelTemplate);
			this.Controls.Add(this.w_textBoxDescription);
			this.Controls.Add(this.w_labelDescription);
			this.Controls.Add(this.w_textBoxName);
			this.Controls.Add(this.w_labelName);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditListForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New List";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
