using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brabefen.SharePoint.Widgets;
using Brabefen.Tests.Jobs;

namespace Brabefen.Tests.ViewPoint
{
  /// <summary>Drives the main window's content as a user would: right-click menus of the tree, and a timer
  /// that answers the modal dialogs a step opens.</summary>
  internal class WindowUser
  {
    /// <summary>The captions of the message boxes answered so far.</summary>
    internal readonly List<string> Messages = new List<string>();
    /// <summary>How message boxes are answered.</summary>
    internal DialogResult MessageAnswer = DialogResult.Yes;
    /// <summary>The account the connect dialog is given.</summary>
    internal string UserName = "DOMAIN\\alice";
    private string m_sAnswer;

    /// <summary>The tree's right-click menu of a node (with its submenus' entries), built as right-clicking
    /// it builds it.</summary>
    internal static List<ToolStripItem> Menu(ExplorerControl explorer, TreeNode node)
    {
      CopyRun.Field<TreeView>(explorer, "w_treeView").SelectedNode = node;
      typeof(ExplorerControl).GetMethod("On_contextMenuStripRightClick_Opening", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(explorer, new object[] { null, new CancelEventArgs() });
      IEnumerable<ToolStripItem> items = CopyRun.Field<ContextMenuStrip>(explorer, "w_contextMenuStripRightClick").Items.Cast<ToolStripItem>();
      return items.Concat(items.OfType<ToolStripMenuItem>().SelectMany(item => item.DropDownItems.Cast<ToolStripItem>())).ToList();
    }

    /// <summary>Right-clicks the node and clicks the entry of its menu with that text.</summary>
    internal void Click(ExplorerControl explorer, TreeNode node, string sEntry)
    {
      List<ToolStripItem> items = Menu(explorer, node);
      Answer(null, () => items.Single(item => item.Text == sEntry).PerformClick());
    }

    /// <summary>Runs a step while a timer answers the modal dialogs it opens: the connect dialog (with an
    /// account) and the file dialogs get sAnswer, message boxes MessageAnswer, any other dialog is accepted.</summary>
    internal void Answer(string sAnswer, System.Action step)
    {
      m_sAnswer = sAnswer;
      using (Timer timer = new Timer())
      {
        timer.Interval = 100;
        timer.Tick += delegate
        {
          foreach (Form open in Application.OpenForms.Cast<Form>().Where(form => form.Modal && form.Visible).ToArray())
          {
            ConnectToSiteDialog connect = open as ConnectToSiteDialog;
            ComboBox fileName = open.Controls.OfType<ComboBox>().FirstOrDefault(combo => combo.GetType() == typeof(ComboBox) && combo.DropDownStyle == ComboBoxStyle.DropDown);
            if (connect != null)
            {
              connect.SiteUrl = m_sAnswer;
              connect.UserName = UserName;
              connect.Password = "secret";
              connect.DialogResult = DialogResult.OK;
            }
            else if (open.GetType().Name.Contains("MessageBox"))
            {
              Messages.Add(open.Text);
              open.DialogResult = MessageAnswer;
            }
            else if (fileName != null)
            {
              fileName.Text = m_sAnswer;
              open.AcceptButton.PerformClick();
            }
            else if (open.AcceptButton != null)
              open.AcceptButton.PerformClick();
            else
              open.DialogResult = DialogResult.OK;
          }
        };
        timer.Start();
        step();
      }
    }
  }
}
