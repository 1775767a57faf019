/*
 * Lets the user pick a target template for each source template, editing copies in the list view
 * and writing them into the mappings only on OK. Setting DataSource fills the list with one row
 * per mapping, keeping its target in the Tag of the row's second subitem, and fills the combo box
 * with "(none)" and the choices. Selecting a row loads that Tag into the combo box, and choosing
 * in the combo box writes the Tag and text back. OK copies every row's Tag to its mapping's
 * Target; Cancel leaves the mappings unchanged.
 */
using System;
using System.Windows.Forms;

namespace Brabefen.SharePoint.Widgets
{
	/// <summary>
	/// Form that lets the user choose, for each template of the source, the template of the
	/// target that webs made from it are made from.
	/// </summary>
	public class TemplateMappingDialog : Form
	{
		/// <summary>
		/// A plain string item, not an SPTemplate, so choosing it stores a null target for the row.
		/// </summary>
		private const string NO_TEMPLATE = "(none)";

		private SPTemplateMappingCollection m_mappings;
		/// <summary>
		/// True while a row selection sets the combo box, so the combo box's change handler does
		/// not write that value back onto the row.
		/// </summary>
		private bool m_bUpdating;

		private System.ComponentModel.IContainer components;
		private Label w_lblInfo;
		private ListView w_lvMappings;
		private ColumnHeader w_colSource;
		private ColumnHeader w_colTarget;
		private Label w_lblTarget;
		private ComboBox w_cmbTarget;
		private Button w_btnOK;
		private Button w_btnCancel;

		public TemplateMappingDialog()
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
			this.w_lvMappings = new System.Windows.Forms.ListView();
			this.w_colSource = new System.Windows.Forms.ColumnHeader();
			this.w_colTarget = new System.Windows.Forms.ColumnHeader();
			this.w_lblTarget = new System.Windows.Forms.Label();
			this.w_cmbTarget = new System.Windows.Forms.ComboBox();
			this.w_btnOK = new System.Windows.Forms.Button();
			this.w_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// w_lblInfo
			// 
			this.w_lblInfo.AutoSize = true;
			this.w_lblInfo.Location = new System.Drawing.Point(12, 9);
			this.w_lblInfo.Name = "w_lblInfo";
			this.w_lblInfo.Size = new System.Drawing.Size(300, 13);
			this.w_lblInfo.TabIndex = 0;
			this.w_lblInfo.Text = "Choose the target template for each source template:";
			// 
			// w_lvMappings
			// 
			this.w_lvMappings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.w_lvMappings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.w_colSource,
			this.w_colTarget});
			this.w_lvMappings.FullRowSelect = true;
			this.w_lvMappings.HideSelection = false;
			this.w_lvMappings.Location = new System.Drawing.Point(12, 28);
			this.w_lvMappings.MultiSelect = false;
			this.w_lvMappings.Name = "w_lvMappings";
			this.w_lvMappings.Size = new System.Drawing.Size(416, 220);
			this.w_lvMappings.TabIndex = 1;
			this.w_lvMappings.UseCompatibleStateImageBehavior = false;
			this.w_lvMappings.View = System.Windows.Forms.View.Details;
			this.w_lvMappings.SelectedIndexChanged += new System.EventHandler(this.On_lvMappings_SelectedIndexChanged);
			// 
			// w_colSource
			// 
			this.w_colSource.Text = "Source template";
			this.w_colSource.Width = 205;
			// 
			// w_colTarget
			// 
			this.w_colTarget.Text = "Target template";
			this.w_colTarget.Width = 205;
			// 
			// w_lblTarget
			// 
			this.w_lblTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.w_lblTarget.Location = new System.Drawing.Point(12, 254);
			this.w_lblTarget.Name = "w_lblTarget";
			this.w_lblTarget.Size = new System.Drawing.Size(100, 21);
			this.w_lblTarget.TabIndex = 2;
			this.w_lblTarget.Text = "Target template:";
			this.w_lblTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// w_cmbTarget
			// 
			this.w_cmbTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.w_cmbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.w_cmbTarget.Enabled = false;
			this.w_cmbTarget.Location = new System.Drawing.Point(118, 254);
			this.w_cmbTarget.Name = "w_cmbTarget";
			this.w_cmbTarget.Size = new System.Drawing.Size(310, 21);
			this.w_cmbTarget.TabIndex = 3;
			this.w_cmbTarget.SelectedIndexChanged += new System.EventHandler(this.On_cmbTarget_SelectedIndexChanged);
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(272, 288);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(75, 23);
			this.w_btnOK.TabIndex = 4;
			this.w_btnOK.Text = "&OK";
			this.w_btnOK.Click += new System.EventHandler(this.On_btnOK_Click);
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(353, 288);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.w_btnCancel.TabIndex = 5;
			this.w_btnCancel.Text = "&Cancel";
			// 
			// TemplateMappingDialog
			// 
			this.AcceptButton = this.w_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_btnCancel;
			this.ClientSize = new System.Drawing.Size(440, 323);
			this.Controls.Add(this.w_lblInfo);
			this.Controls.Add(this.w_lvMappings);
			this.Controls.Add(this.w_lblTarget);
			this.Controls.Add(this.w_cmbTarget);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_btnCancel);
			this.MinimumSize = new System.Drawing.Size(360, 250);
			this.Name = "TemplateMappingDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map Templates";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The mappings shown; the chosen targets are written into them on OK.
		/// </summary>
		public SPTemplateMappingCollection DataSource
		{
			get { return m_mappings; }
			set
			{
				m_mappings = value;
				w_lvMappings.Items.Clear();
				w_cmbTarget.Items.Clear();
				w_cmbTarget.Items.Add(NO_TEMPLATE);
				if (value == null)
					return;
				// The choices are the target site's templates in the target language.
				SPTemplate[] targets = value.TargetTemplates;
				if (targets != null)
				{
					foreach (SPTemplate template in targets)
					{
						if (!template.IsHidden)
							w_cmbTarget.Items.Add(template);
					}
				}
				foreach (SPTemplateMapping mapping in value)
				{
					ListViewItem item = new ListViewItem(mapping.Source.ToString());
					item.Tag = mapping;
					item.SubItems.Add(mapping.Target == null ? NO_TEMPLATE : mapping.Target.ToString()).Tag = mapping.Target;
					w_lvMappings.Items.Add(item);
					// A current target that is hidden or not among TargetTemplates is still added,
					// so the row's own choice can be shown and kept.
					if (mapping.Target != null && FindTarget(mapping.Target.Name) == null)
						w_cmbTarget.Items.Add(mapping.Target);
				}
			}
		}

		/// <summary>
		/// Matches by name, ignoring case, because a mapping's target may be a different object
		/// from the combo box item for the same template.
		/// </summary>
		private SPTemplate FindTarget(string sName)
		{
			foreach (object item in w_cmbTarget.Items)
			{
				if (item is SPTemplate && String.Equals(((SPTemplate)item).Name, sName, StringComparison.OrdinalIgnoreCase))
					return (SPTemplate)item;
			}
			return null;
		}

		private void On_lvMappings_SelectedIndexChanged(object sender, EventArgs e)
		{
			w_cmbTarget.Enabled = w_lvMappings.SelectedItems.Count > 0;
			if (!w_cmbTarget.Enabled)
				return;
			SPTemplate target = (SPTemplate)w_lvMappings.SelectedItems[0].SubItems[1].Tag;
			m_bUpdating = true;
			w_cmbTarget.SelectedItem = target == null ? (object)NO_TEMPLATE : FindTarget(target.Name);
			m_bUpdating = false;
		}

		private void On_cmbTarget_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_bUpdating || w_lvMappings.SelectedItems.Count == 0)
				return;
			ListViewItem.ListViewSubItem subItem = w_lvMappings.SelectedItems[0].SubItems[1];
			subItem.Tag = w_cmbTarget.SelectedItem as SPTemplate;
			subItem.Text = w_cmbTarget.SelectedItem.ToString();
		}

		private void On_btnOK_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in w_lvMappings.Items)
				((SPTemplateMapping)item.Tag).Target = (SPTemplate)item.SubItems[1].Tag;
		}
	}
}
