using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brabefen.SharePoint.Widgets;
using Brabefen.Tests.ClientModel;
using Brabefen.Tests.Service;
using Brabefen.Tests.ViewPoint;
using Brabefen.ViewPoint.Actions;
using Brabefen.ViewPoint.Widgets;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>The batch pane of the main window's content, driven through its own toolbar and context menu
  /// handlers, with its dialogs answered by a timer as a user would.</summary>
  [Collection("SharePoint stand-in")]
  public class BatchPaneTests
  {
    private readonly WindowUser m_user = new WindowUser();

    public BatchPaneTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Operations_pasted_in_batch_are_saved_moved_deleted_reopened_and_run_up_to_the_licence_check()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      // The Reports subfolder gives the "Copy folder" step something below a library to copy.
      sourceStore.RootWeb.Lists["Shared Documents"].RootFolder.SubFolders.Add("Reports");
      // The unique name keeps runs apart; the batch file and its two log files are deleted at the
      // end.
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bcp");
      using (Form form = new Form())
      {
        ExplorerFullControl full = new ExplorerFullControl();
        full.Dock = DockStyle.Fill;
        form.Controls.Add(full);
        form.Show();
        m_user.Answer(StandInServer.Url + sourceStore.ServerRelativeUrl, () => full.AddSite());
        m_user.Answer(StandInServer.Url + targetStore.ServerRelativeUrl, () => full.AddSite());
        RichExplorerControl tree = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerPrimary").Explorer;
        TreeNode[] roots = CopyRun.Field<TreeView>(tree, "w_treeView").Nodes.Cast<TreeNode>().ToArray();
        BatchCopyControl pane = CopyRun.Field<BatchCopyControl>(full, "w_batchCopy");
        ListView list = CopyRun.Field<ListView>(pane, "w_listView");

        // The "in batch" paste entries add one operation each.
        m_user.Click(tree, Node(roots[0], "Announcements"), "Copy all list items");
        m_user.Click(tree, Node(roots[1], "Announcements"), "Paste items in batch...");
        m_user.Click(tree, Node(roots[0], "Announcements"), "Copy all list views");
        m_user.Click(tree, Node(roots[1], "Announcements"), "Paste views in batch...");
        m_user.Click(tree, Node(roots[0], "Shared Documents", "Reports"), "Copy folder");
        m_user.Click(tree, Node(roots[1], "Shared Documents"), "Paste folder in batch...");
        // Kinds follows paste order: copied items become a CopySelected operation, views
        // CopyViews, and the folder CopyList.
        Assert.Equal(new[] { "CopySelected", "CopyViews", "CopyList" }, Kinds(pane));
        Assert.Equal(3, list.Items.Count);
        // A row's text is the source address and its second column the destination.
        Assert.EndsWith("/Lists/Announcements", list.Items[0].Text);
        Assert.EndsWith("/Shared Documents", list.Items[2].SubItems[1].Text);

        m_user.Answer(file, () => Button(pane, "w_tbSaveAs"));
        Assert.Equal(file, CopyRun.Field<TextBox>(pane, "w_txtFile").Text);
        Select(list, 2);
        // Moving row 2 up swaps it with row 1, and the file box gains the " * " unsaved marker.
        Button(pane, "w_tbUp");
        Assert.Equal(new[] { "CopySelected", "CopyList", "CopyViews" }, Kinds(pane));
        Assert.Equal(file + " * ", CopyRun.Field<TextBox>(pane, "w_txtFile").Text);
        Button(pane, "w_tbDn");
        Assert.Equal(new[] { "CopySelected", "CopyViews", "CopyList" }, Kinds(pane));
        Select(list, 0);
        // The null answer accepts the delete confirmation, which is recorded as "Delete?".
        m_user.Answer(null, () => Button(pane, "w_tbDelete"));
        Assert.Equal(new[] { "CopyViews", "CopyList" }, Kinds(pane));
        // Save writes to the current file and clears the marker.
        Button(pane, "w_tbSave");
        Assert.Equal(file, CopyRun.Field<TextBox>(pane, "w_txtFile").Text);

        // Several operations of different kinds have no common configuration; one has its own.
        Button(pane, "w_tbSelectAll");
        Assert.Equal(2, list.SelectedItems.Count);
        // Two operations of different kinds share no configuration, so the plural entry is absent.
        Assert.DoesNotContain("Change Configurations...", Popup(pane).Select(item => item.Text));
        Select(list, 1);
        m_user.Answer(null, () => Popup(pane).Single(item => item.Text == "Change Configuration...").PerformClick());
        Assert.True(pane.CopyOperations.Dirty);

        // New asks whether to save the changes (No), Open brings the saved batch back.
        m_user.MessageAnswer = DialogResult.No;
        m_user.Answer(null, () => Button(pane, "w_tbNew"));
        Assert.Equal(0, list.Items.Count);
        Assert.Equal("[Untitled]", CopyRun.Field<TextBox>(pane, "w_txtFile").Text);
        // The saved file still holds the two operations, in their saved order.
        m_user.Answer(file, () => Button(pane, "w_tbOpen"));
        Assert.Equal(new[] { "CopyViews", "CopyList" }, Kinds(pane));

        // Operations whose logs exist offer them.
        foreach (SPCopyListOperation operation in pane.CopyOperations)
        {
          // Each log path is the batch file plus the operation's index, so index 0 gives file +
          // "0.txt", matching the cleanup list.
          File.WriteAllText(operation.LogFile = file + pane.CopyOperations.IndexOf(operation) + ".txt", "Copied 1 item.");
        }
        Button(pane, "w_tbSelectAll");
        Assert.Contains("View Logs", Popup(pane).Select(item => item.Text));
        Select(list, 0);
        m_user.Answer(null, () => Popup(pane).Single(item => item.Text == "View Log").PerformClick());

        // Run stops at the licence check: no operation starts, every status stays as it was.
        Button(pane, "w_tbSelectAll");
        // A snapshot of every row, as Row renders it, taken before the run so the rows can be
        // compared after it.
        string[] before = list.Items.Cast<ListViewItem>().Select(Row).ToArray();
        Button(pane, "w_tbRun");
        Assert.Contains(Application.OpenForms.Cast<Form>(), open => open is Brabefen.Widgets.ActionStatusDialog);
        // Pumps messages for up to 30 seconds until the pane clears its current action, which
        // happens once the licence check stops the run.
        for (DateTime end = DateTime.Now.AddSeconds(30); CopyRun.Field<SPCopyList>(pane, "m_currAction") != null && DateTime.Now < end; )
        {
          Application.DoEvents();
        }
        Assert.Null(CopyRun.Field<SPCopyList>(pane, "m_currAction"));
        Assert.Equal(before, list.Items.Cast<ListViewItem>().Select(Row).ToArray());
        Assert.All(pane.CopyOperations.Cast<SPCopyListOperation>(), operation => Assert.Equal(SPCopyListOperation.OperationStatus.None, operation.Status));
        Assert.True(CopyRun.Field<ToolBarButton>(pane, "w_tbRun").Enabled);
        // Take(2) shows that the delete confirmation came before the save prompt.
        Assert.Equal(new[] { "Delete?", "Save?" }, m_user.Messages.Take(2));
      }
      foreach (string written in new[] { file, file + "0.txt", file + "1.txt" })
        File.Delete(written);
    }

    /// <summary>
    /// Icon index, a space, then the column texts joined by "|"; for example, icon 0 with columns a
    /// and b gives "0 a|b".
    /// </summary>
    private static string Row(ListViewItem item)
    {
      return item.ImageIndex + " " + string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text));
    }

    private static string[] Kinds(BatchCopyControl pane)
    {
      // Removes "SP" and "Operation" from the type name; for example, SPCopyViewsOperation gives
      // "CopyViews".
      return pane.CopyOperations.Cast<SPCopyListOperation>().Select(operation => operation.GetType().Name.Replace("SP", "").Replace("Operation", "")).ToArray();
    }

    private static void Select(ListView list, int index)
    {
      // Clearing first leaves exactly one row selected.
      list.SelectedItems.Clear();
      list.Items[index].Selected = true;
    }

    private static void Button(BatchCopyControl pane, string sButton)
    {
      // Calls the toolbar handler with the named button and a null sender, as a click would.
      CopyRun.Call(pane, "On_toolBarTop_ButtonClick", null, new ToolBarButtonClickEventArgs(CopyRun.Field<ToolBarButton>(pane, sButton)));
    }

    private static List<MenuItem> Popup(BatchCopyControl pane)
    {
      // Running the popup handler first makes the menu items match the current selection.
      CopyRun.Call(pane, "On_contextMenuList_Popup", null, EventArgs.Empty);
      return CopyRun.Field<ContextMenu>(pane, "w_contextMenuList").MenuItems.Cast<MenuItem>().ToList();
    }

    private static TreeNode Node(TreeNode node, params string[] path)
    {
      // Each level is expanded before it is searched; Single throws unless exactly one child has
      // that text.
      foreach (string sText in path)
      {
        node.Expand();
        node = node.Nodes.Cast<TreeNode>().Single(child => child.Text == sText);
      }
      return node;
    }
  }
}
