/*
 * Extends the base property-mapping control with a Modify Mapping button that lets the user attach
 * value mappings to one selected column mapping. The button sits in the base class's bottom panel.
 * Its click handler checks the selection and the destination field type, builds an SPValueMapper
 * from the current mapper's source and destination lists, and shows SPValueMappingsDialog modally.
 * Only an OK result writes the dialog's value mappings back onto the selected mapping.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Brabefen.Widgets;
using Brabefen.ViewPoint.Actions;
using System.Drawing;

namespace Brabefen.ViewPoint.Widgets
{
    /// <summary>
    /// A SPPropertyMappingsControl is used to configure the property mappings during migration.
    /// </summary>
    public class SPPropertyMappingsControl : PropertyMappingsControl
    {
        private Container components = null;

        private Button w_buttonModifyMapping;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.w_buttonModifyMapping = new System.Windows.Forms.Button();
            this.w_panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // w_panelBottom
            // 
            this.w_panelBottom.Controls.Add(this.w_buttonModifyMapping);
            this.w_panelBottom.Controls.SetChildIndex(this.w_buttonModifyMapping, 0);
            this.w_panelBottom.Controls.SetChildIndex(this.w_listViewMapings, 0);
            // 
            // w_listViewSource
            // 
            this.w_listViewSource.FullRowSelect = true;
            // 
            // w_listViewDest
            // 
            this.w_listViewDest.FullRowSelect = true;
            // 
            // w_buttonModifyMapping
            // 
            this.w_buttonModifyMapping.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.w_buttonModifyMapping.Location = new System.Drawing.Point(504, 161);
            this.w_buttonModifyMapping.Name = "w_buttonModifyMapping";
            this.w_buttonModifyMapping.Size = new System.Drawing.Size(104, 23);
            this.w_buttonModifyMapping.TabIndex = 30;
            this.w_buttonModifyMapping.Text = "Modify Mapping";
            this.w_buttonModifyMapping.UseVisualStyleBackColor = true;
            this.w_buttonModifyMapping.Click += new System.EventHandler(this.w_buttonModifyMapping_Click);
            // 
            // SPPropertyMappingsControl
            // 
            this.Name = "SPPropertyMappingsControl";
            this.w_panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        public SPPropertyMappingsControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The getter yields null when the stored mapper is not a PropertyMapperSP. The setter
        /// stores into the base field and calls UpdateUI, so the lists reflect the new mapper at
        /// once.
        /// </summary>
        public PropertyMapperSP PropertyMapper
        {
            get
            {
                return m_propertyMapper as PropertyMapperSP;
            }
            set
            {
                m_propertyMapper = value;
                this.UpdateUI();
            }
        }
        #endregion

        private void w_buttonModifyMapping_Click(object sender, System.EventArgs e)
        {
            // Exactly one selected row is required; zero or several selections show a warning and
            // return without changing anything.
            if(this.w_listViewMapings.SelectedItems == null || w_listViewMapings.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select an item to proceed.", "Invalid selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if(w_listViewMapings.SelectedItems.Count > 1)
            {
                MessageBox.Show("Multiselect is not supported.", "Unsupported action", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Brabefen.Data.PropertyMapping pm = (this.w_listViewMapings.SelectedItems[0] as ColumnMappingListViewItem).PropertyMapping;

            // The type name is lowered before comparing, so 'Lookup' and 'USER' also pass; any
            // other destination type is refused.
            if( (pm.DestProperty as Brabefen.SharePoint.SPPropertyDescriptor).SPType.ToLower() != "lookup"
                && (pm.DestProperty as Brabefen.SharePoint.SPPropertyDescriptor).SPType.ToLower() != "user")
            {
                MessageBox.Show("Destination only supports 'lookup' and 'user' field types.", "Unsupported action", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The value mapper needs both lists and the chosen mapping before the dialog is shown,
            // since the dialog works from this one object.
            SPValueMapper vm = new SPValueMapper();
            vm.SourceList = this.PropertyMapper.Source as Brabefen.SharePoint.SPList;
            vm.TargetList = this.PropertyMapper.Destination as Brabefen.SharePoint.SPList;
            vm.PropertyMapping = pm;
            SPValueMappingsDialog dialog = new SPValueMappingsDialog();
            dialog.ValueMapper = vm;
            DialogResult dr = dialog.ShowDialog();
            if(dr != DialogResult.OK)
                return;
            // Reached only on OK; cancelling leaves the mapping's existing ValueMappings as they
            // were.
            pm.ValueMappings = dialog.GetValueMappings();
        }
    }
}
