namespace Brabefen.Widgets
{
  partial class IncludeExcludeSelectionControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IncludeExcludeSelectionControl));
      this.w_lbDeselectedList = new System.Windows.Forms.ListBox();
      this.w_lbSelectedList = new System.Windows.Forms.ListBox();
      this.w_bAddSelection = new System.Windows.Forms.Button();
      this.w_bRemoveSelection = new System.Windows.Forms.Button();
      this.w_lbDeselectedText = new System.Windows.Forms.Label();
      this.w_lbSelectedText = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // w_lbDeselectedList
      // 
      this.w_lbDeselectedList.FormattingEnabled = true;
      this.w_lbDeselectedList.Location = new System.Drawing.Point(0, 17);
      this.w_lbDeselectedList.Name = "w_lbDeselectedList";
      this.w_lbDeselectedList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.w_lbDeselectedList.Size = new System.Drawing.Size(197, 225);
      this.w_lbDeselectedList.TabIndex = 0;
      // 
      // w_lbSelectedList
      // 
      this.w_lbSelectedList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.w_lbSelectedList.FormattingEnabled = true;
      this.w_lbSelectedList.Location = new System.Drawing.Point(232, 17);
      this.w_lbSelectedList.Name = "w_lbSelectedList";
      this.w_lbSelectedList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.w_lbSelectedList.Size = new System.Drawing.Size(197, 225);
      this.w_lbSelectedList.TabIndex = 1;
      // 
      // w_bAddSelection
      // 
      this.w_bAddSelection.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.w_bAddSelection.Image = ((System.Drawing.Image)(resources.GetObject("w_bAddSelection.Image")));
      this.w_bAddSelection.Location = new System.Drawing.Point(203, 95);
      this.w_bAddSelection.Name = "w_bAddSelection";
      this.w_bAddSelection.Size = new System.Drawing.Size(23, 23);
      this.w_bAddSelection.TabIndex = 2;
      this.w_bAddSelection.UseVisualStyleBackColor = true;
      this.w_bAddSelection.Click += new System.EventHandler(this.w_bAddSelection_Click);
      // 
      // w_bRemoveSelection
      // 
      this.w_bRemoveSelection.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.w_bRemoveSelection.Image = ((System.Drawing.Image)(resources.GetObject("w_bRemoveSelection.Image")));
      this.w_bRemoveSelection.Location = new System.Drawing.Point(203, 124);
      this.w_bRemoveSelection.Name = "w_bRemoveSelection";
      this.w_bRemoveSelection.Size = new System.Drawing.Size(23, 23);
      this.w_bRemoveSelection.TabIndex = 3;
      this.w_bRemoveSelection.UseVisualStyleBackColor = true;
      this.w_bRemoveSelection.Click += new System.EventHandler(this.w_bRemoveSelection_Click);
      // 
      // w_lbDeselectedText
      // 
      this.w_lbDeselectedText.AutoSize = true;
      this.w_lbDeselectedText.Location = new System.Drawing.Point(-3, 0);
      this.w_lbDeselectedText.Name = "w_lbDeselectedText";
      this.w_lbDeselectedText.Size = new System.Drawing.Size(61, 13);
      this.w_lbDeselectedText.TabIndex = 4;
      this.w_lbDeselectedText.Text = "Deselected";
      // 
      // w_lbSelectedText
      // 
      this.w_lbSelectedText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.w_lbSelectedText.AutoSize = true;
      this.w_lbSelectedText.Location = new System.Drawing.Point(229, 0);
      this.w_lbSelectedText.Name = "w_lbSelectedText";
      this.w_lbSelectedText.Size = new System.Drawing.Size(49, 13);
      this.w_lbSelectedText.TabIndex = 5;
      this.w_lbSelectedText.Text = "Selected";
      // 
      // IncludeExcludeSelectionControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.w_lbSelectedText);
      this.Controls.Add(this.w_lbDeselectedText);
      this.Controls.Add(this.w_bRemoveSelection);
      this.Controls.Add(this.w_bAddSelection);
      this.Controls.Add(this.w_lbSelectedList);
      this.Controls.Add(this.w_lbDeselectedList);
      this.Name = "IncludeExcludeSelectionControl";
      this.Size = new System.Drawing.Size(429, 243);
      this.Resize += new System.EventHandler(this.IncludeExcludeSelectionControl_Resize);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.ListBox w_lbDeselectedList;
    private System.Windows.Forms.ListBox w_lbSelectedList;
    private System.Windows.Forms.Button w_bAddSelection;
    private System.Windows.Forms.Button w_bRemoveSelection;
    private System.Windows.Forms.Label w_lbDeselectedText;
    private System.Windows.Forms.Label w_lbSelectedText;
  }
}
