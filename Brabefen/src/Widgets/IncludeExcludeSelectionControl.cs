using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
  public partial class IncludeExcludeSelectionControl : UserControl
  {
    #region Private Fields
    /// <summary>
    /// Space between the two lists minus the buttons between them
    /// </summary>
    private int m_iListGapLeft;

    /// <summary>
    /// Space between the  buttons and the right box
    /// </summary>
    private int m_iListGapRight;

    /// <summary>
    /// A space between the right side box and the end of the control
    /// </summary>
    private int m_iListWallGapRight;

    /// <summary>
    /// Determines the offset between the right list and the right text
    /// </summary>
    private int m_iRightLabelDiff;

    /// <summary>
    /// Determines the difference between the left side control and the bottom
    /// </summary>
    private int m_iLeftListLowerSep;

    /// <summary>
    /// Determines the difference between the right side control and the bottom
    /// </summary>
    private int m_iRightListLowerSep;
    #endregion

    /// <summary>
    /// Constructor for the control
    /// </summary>
    public IncludeExcludeSelectionControl()
    {
      // Must come first, since every gap below is measured from the designer layout it builds and
      // the Resize handler depends on those gaps.
      InitializeComponent();

      // With the designer values this is 203 - (0 + 197) = 6 pixels.
      m_iListGapLeft = w_bAddSelection.Location.X - (w_lbDeselectedList.Location.X + w_lbDeselectedList.Size.Width);
      m_iListGapRight = w_lbSelectedList.Location.X - w_bAddSelection.Location.X;

      ///effectively the width of the control minus the stuff to the right.  This is so that we can keep the right
      ///alignment when the control is resized
      m_iListWallGapRight = this.Width - (w_lbSelectedList.Location.X + w_lbSelectedList.Size.Width);

      // This can be negative: 229 - 232 = -3, so the caption starts 3 pixels left of the list.
      m_iRightLabelDiff = w_lbSelectedText.Location.X - w_lbSelectedList.Location.X;

      // A negative value means the list ends above the bottom edge: (17 + 225) - 243 = -1.
      m_iRightListLowerSep = (w_lbSelectedList.Location.Y + w_lbSelectedList.Height) - this.Height;
      m_iLeftListLowerSep = (w_lbDeselectedList.Location.Y + w_lbDeselectedList.Height) - this.Height;
    }

    /// <summary>
    /// Handles the resizing of the control, moving around and resizing the elements.
    /// </summary>
    private void IncludeExcludeSelectionControl_Resize(object sender, EventArgs e)
    {
      // The left list keeps its X and stretches to 6 pixels short of the add button, which has no
      // anchor and moves on its own.
      w_lbDeselectedList.Width = (w_bAddSelection.Location.X - m_iListGapLeft) - w_lbDeselectedList.Location.X;
      w_lbDeselectedList.Height = (this.Height + m_iLeftListLowerSep) - w_lbDeselectedList.Location.Y;

      // The list is moved before its width is set, because the width is computed from the new X.
      w_lbSelectedList.Location = new Point(w_bAddSelection.Location.X + m_iListGapRight, w_lbSelectedList.Location.Y);
      w_lbSelectedList.Width = (this.Width - m_iListWallGapRight) - w_lbSelectedList.Location.X;
      w_lbSelectedList.Height = (this.Height + m_iRightListLowerSep) - w_lbSelectedList.Location.Y;
      // This uses the list's new X, so it must follow the move above.
      w_lbSelectedText.Location = new Point(w_lbSelectedList.Location.X + m_iRightLabelDiff, w_lbSelectedText.Location.Y);
    }

    #region Public Accessors
    /// <summary>
    /// The selected list items, technically this is just the items in the ListBox.ObjectCollection
    /// </summary>
    public ListBox.ObjectCollection SelectedItems
    {
      // This returns the live collection, so changes made through it show in the list at once.
      get { return w_lbSelectedList.Items; }
    }

    /// <summary>
    /// The deselected list items, technically this is just the items in the ListBox.ObjectCollection
    /// </summary>
    public ListBox.ObjectCollection DeselectedItems
    {
      get { return w_lbDeselectedList.Items; }
    }

    /// <summary>
    /// The text that is placed above the selected list
    /// </summary>
    public string SelectedLabel
    {
      get { return w_lbSelectedText.Text; }
      set { w_lbSelectedText.Text = value; }
    }

    /// <summary>
    /// The text that is placed above the deselected list
    /// </summary>
    public string DeselectedLabel
    {
      get { return w_lbDeselectedText.Text; }
      set { w_lbDeselectedText.Text = value; }
    }
    #endregion

    /// <summary>
    /// Moves every highlighted entry from the included list to the excluded list.
    /// </summary>
    private void w_bRemoveSelection_Click(object sender, EventArgs e)
    {
      //Keep a reference to the items to remove in this list since we can't change the collection while iterating over it
      List<object> lstItemsToRemove = new List<object>(w_lbSelectedList.SelectedItems.Count);
      //Move the selected items to the deselected list
      foreach (object objItem in w_lbSelectedList.SelectedItems)
        lstItemsToRemove.Add(objItem);

      // The remove and AddRange steps are skipped when nothing is selected.
      if (lstItemsToRemove.Count > 0)
      {
        foreach (object objItem in lstItemsToRemove)
          w_lbSelectedList.Items.Remove(objItem);
        // Moved entries are added at the end of the other list, in their former order.
        w_lbDeselectedList.Items.AddRange(lstItemsToRemove.ToArray());
      }
    }

    private void w_bAddSelection_Click(object sender, EventArgs e)
    {
      //Keep a reference to the items to remove in this list since we can't change the collection while iterating over it
      List<object> lstItemsToRemove = new List<object>(w_lbDeselectedList.SelectedItems.Count);
      //Move the selected items to the selected list
      foreach (object objItem in w_lbDeselectedList.SelectedItems)
        lstItemsToRemove.Add(objItem);

      if (lstItemsToRemove.Count > 0)
      {
        foreach (object objItem in lstItemsToRemove)
          w_lbDeselectedList.Items.Remove(objItem);
        w_lbSelectedList.Items.AddRange(lstItemsToRemove.ToArray());
      }
    }
  }
}
