/*
 * A UserControl filled by a flat ToolBar that holds one DropDownButton. The public properties
 * forward to that button and toolbar, so the menu, image and texts are all set from outside. A
 * click on the button body shows the same ContextMenu that the arrow opens, placed at the button's
 * lower-left corner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brabefen.Widgets
{
    /// <summary>
    /// A flat toolbar with one drop-down button whose menu opens from the arrow or the button itself.
    /// </summary>
    public class ToolbarDropDownButton : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.ToolBar w_toolBar;
        private System.Windows.Forms.ToolBarButton w_toolBarButton;

        public ToolbarDropDownButton()
        {
            InitializeComponent();
        }

        public ContextMenu ToolBarContextMenu
        {
            // DropDownMenu is typed Menu. The cast holds because the setter below is the only
            // place that stores one, and it takes a ContextMenu.
            get { return (ContextMenu)w_toolBarButton.DropDownMenu; }
            set { w_toolBarButton.DropDownMenu = value; }
        }

        public int ToolBarImageIndex
        {
            get { return w_toolBarButton.ImageIndex; }
            set { w_toolBarButton.ImageIndex = value; }
        }

        public ImageList ToolBarImageList
        {
            get { return w_toolBar.ImageList; }
            set { w_toolBar.ImageList = value; }
        }

        public string ToolBarText
        {
            get { return w_toolBarButton.Text; }
            set { w_toolBarButton.Text = value; }
        }

        public string ToolBarToolTipText
        {
            get { return w_toolBarButton.ToolTipText; }
            set { w_toolBarButton.ToolTipText = value; }
        }

        private void On_toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Without a menu the click does nothing. The point is in w_toolBar's client
            // coordinates, so the menu drops just below the button's left edge.
            if (ToolBarContextMenu != null)
                ToolBarContextMenu.Show(w_toolBar, new Point(w_toolBarButton.Rectangle.Left, w_toolBarButton.Rectangle.Bottom));
        }

        private void InitializeComponent()
        {
            this.w_toolBar = new System.Windows.Forms.ToolBar();
            this.w_toolBarButton = new System.Windows.Forms.ToolBarButton();
            this.SuspendLayout();
            // 
            // w_toolBar
            // 
            this.w_toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.w_toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.w_toolBarButton});
            this.w_toolBar.Divider = false;
            this.w_toolBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w_toolBar.DropDownArrows = true;
            this.w_toolBar.Name = "w_toolBar";
            this.w_toolBar.ShowToolTips = true;
            this.w_toolBar.TabIndex = 0;
            this.w_toolBar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.w_toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.On_toolBar_ButtonClick);
            // 
            // w_toolBarButton
            // 
            this.w_toolBarButton.Name = "w_toolBarButton";
            this.w_toolBarButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            // 
            // ToolbarDropDownButton
            // 
            this.Controls.Add(this.w_toolBar);
            this.Name = "ToolbarDropDownButton";
            this.Size = new System.Drawing.Size(80, 28);
            this.ResumeLayout(false);
        }
    }
}
