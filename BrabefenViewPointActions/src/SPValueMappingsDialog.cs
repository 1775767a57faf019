/*
 * Lets the user choose, for each value the source column holds, the destination value the copy
 * should write. The choices are shown as a two-column list, and one combo box edits the selected
 * rows. Setting ValueMapper fills the combo box with the two placeholder entries and the
 * destination values. It then adds the "(any other value)" and "(empty value)" rows, followed by
 * one row per source value showing any mapping that already exists. The rows' second column is the
 * only record of the choices, and GetValueMappings turns those display texts back into
 * ValueMapping objects.
 */
using System;
using System.Windows.Forms;
using Brabefen.Data;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Form that lets the user map the values a source column holds to values the destination
	/// column may take, plus the value for any other source value and for an empty one.
	/// </summary>
	public class SPValueMappingsDialog : Form
	{
		/// <summary>
		/// Display text for a row without a mapping; ToMapping gives null for such a row, so the
		/// row adds nothing to the result.
		/// </summary>
		private const string NO_MAPPING = "(no mapping)";
		/// <summary>
		/// Display text for the empty value; ToDisplay and ToMapping translate between this text
		/// and EMPTY_VALUE in both directions.
		/// </summary>
		private const string EMPTY_TEXT = "(empty)";
		// The value the copy writes as an empty value.
		private const string EMPTY_VALUE = "<!--empty--!>";

		private SPValueMapper m_valueMapper;
		private ListViewItem m_itemDefault;
		private ListViewItem m_itemEmpty;
		/// <summary>
		/// True while a list selection copies a row's text into the combo box, so the combo box's
		/// change handler does not write that text back to the rows.
		/// </summary>
		private bool m_bUpdating;

		private System.ComponentModel.IContainer components;
		private Label w_lblInfo;
		private ListView w_lvValues;
		private ColumnHeader w_colSource;
		private ColumnHeader w_colTarget;
		private Label w_lblTarget;
		private ComboBox w_cmbTarget;
		private Button w_btnOK;
		private Button w_btnCancel;

		public SPValueMappingsDialog()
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
			this.w_lvValues = new System.Windows.Forms.ListView();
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
			this.w_lblInfo.Text = "Choose the destination value for each source value:";
			// 
			// w_lvValues
			// 
			this.w_lvValues.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.w_lvValues.Columns.AddRange(new ColumnHeader[] { this.w_colSource, this.w_colTarget });
			this.w_lvValues.FullRowSelect = true;
			this.w_lvValues.HideSelection = false;
			this.w_lvValues.Location = new System.Drawing.Point(12, 28);
			this.w_lvValues.Name = "w_lvValues";
			this.w_lvValues.Size = new System.Drawing.Size(456, 250);
			this.w_lvValues.TabIndex = 1;
			this.w_lvValues.UseCompatibleStateImageBehavior = false;
			this.w_lvValues.View = View.Details;
			this.w_lvValues.SelectedIndexChanged += new System.EventHandler(this.On_lvValues_SelectedIndexChanged);
			// 
			// w_colSource
			// 
			this.w_colSource.Text = "Source value";
			this.w_colSource.Width = 225;
			// 
			// w_colTarget
			// 
			this.w_colTarget.Text = "Destination value";
			this.w_colTarget.Width = 225;
			// 
			// w_lblTarget
			// 
			this.w_lblTarget.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.w_lblTarget.Location = new System.Drawing.Point(12, 284);
			this.w_lblTarget.Name = "w_lblTarget";
			this.w_lblTarget.Size = new System.Drawing.Size(100, 21);
			this.w_lblTarget.TabIndex = 2;
			this.w_lblTarget.Text = "Destination value:";
			this.w_lblTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// w_cmbTarget
			// 
			this.w_cmbTarget.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
			this.w_cmbTarget.DropDownStyle = ComboBoxStyle.DropDownList;
			this.w_cmbTarget.Enabled = false;
			this.w_cmbTarget.Location = new System.Drawing.Point(118, 284);
			this.w_cmbTarget.Name = "w_cmbTarget";
			this.w_cmbTarget.Size = new System.Drawing.Size(350, 21);
			this.w_cmbTarget.TabIndex = 3;
			this.w_cmbTarget.SelectedIndexChanged += new System.EventHandler(this.On_cmbTarget_SelectedIndexChanged);
			// 
			// w_btnOK
			// 
			this.w_btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnOK.DialogResult = DialogResult.OK;
			this.w_btnOK.Location = new System.Drawing.Point(312, 318);
			this.w_btnOK.Name = "w_btnOK";
			this.w_btnOK.Size = new System.Drawing.Size(75, 23);
			this.w_btnOK.TabIndex = 4;
			this.w_btnOK.Text = "OK";
			this.w_btnOK.UseVisualStyleBackColor = true;
			// 
			// w_btnCancel
			// 
			this.w_btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_btnCancel.DialogResult = DialogResult.Cancel;
			this.w_btnCancel.Location = new System.Drawing.Point(393, 318);
			this.w_btnCancel.Name = "w_btnCancel";
			this.w_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.w_btnCancel.TabIndex = 5;
			this.w_btnCancel.Text = "Cancel";
			this.w_btnCancel.UseVisualStyleBackColor = true;
			// 
			// SPValueMappingsDialog
			// 
			this.AcceptButton = this.w_btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_btnCancel;
			this.ClientSize = new System.Drawing.Size(480, 353);
			this.Controls.Add(this.w_lblInfo);
			this.Controls.Add(this.w_lvValues);
			this.Controls.Add(this.w_lblTarget);
			this.Controls.Add(this.w_cmbTarget);
			this.Controls.Add(this.w_btnOK);
			this.Controls.Add(this.w_btnCancel);
			this.MinimumSize = new System.Drawing.Size(380, 250);
			this.Name = "SPValueMappingsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Define Value Mappings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The mapper that gives the source and destination values; the value mappings the
		/// column mapping already has are shown.
		/// </summary>
		public SPValueMapper ValueMapper
		{
			get { return m_valueMapper; }
			set
			{
				m_valueMapper = value;
				Cursor.Current = Cursors.WaitCursor;
				// May be null when the column mapping has no value mappings yet; the rows below
				// then all start as unmapped.
				ValueMappingList current = value.PropertyMapping.ValueMappings;
				w_cmbTarget.Items.Clear();
				w_cmbTarget.Items.Add(NO_MAPPING);
				w_cmbTarget.Items.Add(EMPTY_TEXT);
				foreach (string target in value.GetTargetValues())
					w_cmbTarget.Items.Add(target);

				w_lvValues.Items.Clear();
				// The two special rows get no Tag, so GetValueMappings reads them through these
				// fields and the loop there skips them.
				m_itemDefault = AddRow("(any other value)", current == null ? null : current.DefaultMapping);
				m_itemEmpty = AddRow("(empty value)", current == null ? null : current.EmptyMapping);
				foreach (string source in value.GetSourceValues())
				{
					ValueMapping mapping = null;
					if (current != null)
					{
						foreach (ValueMapping vm in current)
						{
							// Exact, case-sensitive comparison; the first mapping with a matching
							// source value is shown.
							if (vm.SourceValue == source)
							{
								mapping = vm;
								break;
							}
						}
					}
					// The Tag holds the source value; it is what marks a row as an ordinary
					// source-value row.
					AddRow(source, mapping).Tag = source;
				}
				Cursor.Current = Cursors.Default;
			}
		}

		private ListViewItem AddRow(string text, ValueMapping mapping)
		{
			ListViewItem item = new ListViewItem(text);
			item.SubItems.Add(mapping == null ? NO_MAPPING : ToDisplay(mapping.TargetValue));
			w_lvValues.Items.Add(item);
			return item;
		}

		private static string ToDisplay(string targetValue)
		{
			return targetValue == EMPTY_VALUE ? EMPTY_TEXT : targetValue;
		}

		private static ValueMapping ToMapping(string source, ListViewItem item)
		{
			string target = item.SubItems[1].Text;
			if (target == NO_MAPPING)
				return null;
			// For example, a row showing "(empty)" becomes a mapping to EMPTY_VALUE, while a row
			// showing a destination value keeps that text as the target.
			return new ValueMapping(source, target == EMPTY_TEXT ? EMPTY_VALUE : target);
		}

		/// <summary>
		/// The mappings chosen; null when no value is mapped
		/// </summary>
		public ValueMappingList GetValueMappings()
		{
			ValueMappingList mappings = new ValueMappingList();
			// The special rows carry an empty source value; they are kept in DefaultMapping and
			// EmptyMapping rather than in the list itself.
			mappings.DefaultMapping = ToMapping("", m_itemDefault);
			mappings.EmptyMapping = ToMapping("", m_itemEmpty);
			foreach (ListViewItem item in w_lvValues.Items)
			{
				ValueMapping mapping = item.Tag == null ? null : ToMapping((string)item.Tag, item);
				if (mapping != null)
					mappings.Add(mapping);
			}
			if (mappings.Count == 0 && mappings.DefaultMapping == null && mappings.EmptyMapping == null)
				return null;
			return mappings;
		}

		private void On_lvValues_SelectedIndexChanged(object sender, EventArgs e)
		{
			w_cmbTarget.Enabled = w_lvValues.SelectedItems.Count > 0;
			if (!w_cmbTarget.Enabled)
				return;
			m_bUpdating = true;
			// When several rows are selected, the combo box shows the first selected row's value.
			w_cmbTarget.SelectedItem = w_lvValues.SelectedItems[0].SubItems[1].Text;
			m_bUpdating = false;
		}

		private void On_cmbTarget_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem can be null when nothing is chosen in the combo box; the rows are then
			// left as they are.
			if (m_bUpdating || w_cmbTarget.SelectedItem == null)
				return;
			// Sets the value of every selected row.
			foreach (ListViewItem item in w_lvValues.SelectedItems)
				item.SubItems[1].Text = w_cmbTarget.SelectedItem.ToString();
		}
	}
}
