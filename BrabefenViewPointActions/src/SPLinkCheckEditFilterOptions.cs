/*
 * Modal dialog that collects a link check filter made of a condition, an operator and a value.
 * When one of the checks in the OK handler fails, the handler resets DialogResult so the dialog
 * stays open. Changing the condition disables the operator list and presets its selection. Callers
 * set or read the three properties around showing the dialog.
 */
using System;
using System.Windows.Forms;

namespace Brabefen.ViewPoint.Actions
{
    public partial class SPLinkCheckEditFilterOptions : Form
    {
        public string Operator
        {
            // SelectedItem is null until an item is chosen, so read this only after OK has passed
            // validation.
            get { return w_comboBoxOperator.SelectedItem.ToString(); }
            set { w_comboBoxOperator.SelectedItem = value; }
        }

        public string Condition
        {
            get { return w_comboBoxCondition.SelectedItem.ToString(); }
            set { w_comboBoxCondition.SelectedItem = value; }
        }

        public string Value
        {
            get { return w_textBoxValue.Text; }
            set { w_textBoxValue.Text = value; }
        }

        /// <summary>
        /// Opens a dialgo containing options for advacned link check editing for list migration
        /// </summary>
        public SPLinkCheckEditFilterOptions()
        {
            InitializeComponent();
        }

        private void w_buttonOK_Click(object sender, EventArgs e)
        {
            if (w_comboBoxCondition.SelectedItem == null)
            {
                MessageBox.Show("Please choose a condition", "Invalid condition", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Without this, the OK button's DialogResult would close the form; None keeps it
                // open so the user can correct the input.
                DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }

            if (w_comboBoxOperator.SelectedItem == null)
            {
                MessageBox.Show("Please choose an operator", "Invalid operator", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }

            if (w_textBoxValue.Text == string.Empty)
            {
                MessageBox.Show("Please enter a value", "Invalid value", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }

            // Rejects ';', which the message names as the delimiting character.
            if (w_textBoxValue.Text.Contains(";"))
            {
                MessageBox.Show("Delimiting character ';' detected, please avoid using ';'", "Invalid character", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }
        }

        private void w_comboBoxCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (w_comboBoxCondition.SelectedItem.ToString().ToUpper().Contains("NOT"))
            {
                w_comboBoxOperator.Enabled = false;
                w_comboBoxOperator.SelectedItem = "Required";
                return;
            }
            // OR is the only item in the operator list, so this branch leaves the operator valid
            // as soon as a condition is picked.
            w_comboBoxOperator.Enabled = false;
            w_comboBoxOperator.SelectedItem = "OR";
        }
    }
}
