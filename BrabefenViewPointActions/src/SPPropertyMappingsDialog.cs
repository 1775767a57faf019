/*
 * Hosts an SPPropertyMappingsControl for editing column mappings. The form keeps no mapper of its
 * own, and its PropertyMapper property reads and writes the control's mapper directly. A
 * constructor flag sets whether the control shows its create-new button. OK and Cancel are the
 * accept and cancel buttons, so Enter and Esc also close the form with those results.
 */
using System.Windows.Forms;
using Brabefen.ViewPoint.Widgets;

namespace Brabefen.ViewPoint.Actions
{
	/// <summary>
	/// Form that allows the user to define property mapping from property the
	/// source node to a property on the destination content node.
	/// </summary>
	public class SPPropertyMappingsDialog : Form
	{
		/// <summary>
		/// The only place the mapper lives while this form is open.
		/// </summary>
		private SPPropertyMappingsControl w_columnMappingsControl;
		private Label label1;
		private System.ComponentModel.IContainer components;
		private Button w_buttonCancel;
        private Button w_buttonOK;

		#region Clean up code

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region " Windows Form Designer generated code "

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
			Justification = "Designer code is excluded" )]
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( SPPropertyMappingsDialog ) );
			this.label1 = new System.Windows.Forms.Label();
			this.w_buttonCancel = new System.Windows.Forms.Button();
			this.w_buttonOK = new System.Windows.Forms.Button();
			this.w_columnMappingsControl = new SPPropertyMappingsControl();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 269, 13 );
			this.label1.TabIndex = 1;
			this.label1.Text = "Define column mappings to be applied at migration time:";
			// 
			// w_buttonCancel
			// 
			this.w_buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_buttonCancel.DialogResult = DialogResult.Cancel;
			this.w_buttonCancel.Location = new System.Drawing.Point( 540, 370 );
			this.w_buttonCancel.Name = "w_buttonCancel";
			this.w_buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.w_buttonCancel.TabIndex = 2;
			this.w_buttonCancel.Text = "Cancel";
			this.w_buttonCancel.UseVisualStyleBackColor = true;
			// 
			// w_buttonOK
			// 
			this.w_buttonOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.w_buttonOK.DialogResult = DialogResult.OK;
			this.w_buttonOK.Location = new System.Drawing.Point( 459, 370 );
			this.w_buttonOK.Name = "w_buttonOK";
			this.w_buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.w_buttonOK.TabIndex = 3;
			this.w_buttonOK.Text = "OK";
			this.w_buttonOK.UseVisualStyleBackColor = true;
			// 
			// w_columnMappingsControl
			// 
			this.w_columnMappingsControl.Location = new System.Drawing.Point( -2, 26 );
			this.w_columnMappingsControl.Name = "w_columnMappingsControl";
			this.w_columnMappingsControl.PropertyMapper = null;
			this.w_columnMappingsControl.Size = new System.Drawing.Size( 640, 326 );
			this.w_columnMappingsControl.TabIndex = 0;
			// 
			// SPPropertyMappingsDialog
			// 
			this.AcceptButton = this.w_buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.w_buttonCancel;
			this.ClientSize = new System.Drawing.Size( 638, 405 );
			this.Controls.Add( this.w_buttonOK );
			this.Controls.Add( this.w_buttonCancel );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.w_columnMappingsControl );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.Name = "SPPropertyMappingsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = " Define Column Mappings";
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		#endregion

		/// <summary>
		/// Basic constructor
		/// </summary>
		public SPPropertyMappingsDialog(): this(true)
		{} 

		/// <summary>
		/// Basic constructor, but will show the "create new" button if specified
		/// </summary>
		public SPPropertyMappingsDialog(bool showCreateNew)
		{
			InitializeComponent();
			// Must follow InitializeComponent, because the control does not exist before that
			// call.
			this.w_columnMappingsControl.ShowCreateNewButton = showCreateNew;
		}

		/// <summary>
		/// The mapper used to store and display column mappings
		/// </summary>
		public virtual PropertyMapperSP PropertyMapper
		{
			get
			{
                // Null until a caller assigns a mapper, because InitializeComponent sets the
                // control's mapper to null.
                return this.w_columnMappingsControl.PropertyMapper;
			}
			set
			{
                this.w_columnMappingsControl.PropertyMapper = value;
			}
		}
	}
}
