using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brabefen.SharePoint.Widgets;
using Brabefen.Tests.ClientModel;
using Brabefen.Tests.Jobs;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Brabefen.ViewPoint.Widgets;
using Admin = Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.ViewPoint
{
  /// <summary>The main window's content, built as ViewPointDialog builds it after the licence check, in a
  /// form of its own; the dialogs it opens are answered by a timer, as a user would.</summary>
  [Collection("SharePoint stand-in")]
  public class MainWindowTests
  {
    /// <summary>
    /// Messages the window shows are answered with OK. xUnit builds a new class instance for each
    /// test, so the Messages count read in the last test holds only that test's messages.
    /// </summary>
    private readonly WindowUser m_user = new WindowUser { MessageAnswer = DialogResult.OK };

    /// <summary>
    /// xUnit supplies the host fixture through this parameter; the tests need nothing else from it,
    /// so the body is empty.
    /// </summary>
    public MainWindowTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Connecting_fills_the_tree_and_a_list_copied_in_one_pane_pastes_in_batch_in_the_other()
    {
      string path;
      Store.SPSite store = NewSite("window", "STS#0", out path);
      ContentStore.Save(store.Doc);
      Store.SPList docs = store.RootWeb.Lists["Shared Documents"];
      docs.Items.Add(docs.RootFolder.ServerRelativeUrl, Store.SPFileSystemObjectType.Folder, "Reports").Update();
      foreach (string title in new[] { "Picnic on Friday", "Party on Monday" })
      {
        Store.SPListItem item = new Store.SPSite(store.Url).RootWeb.Lists["Announcements"].Items.Add();
        item["Title"] = title;
        item.Update();
      }

      // The control sits in a shown form so that it has window handles, as it does inside the
      // running dialog.
      using (Form form = new Form())
      {
        ExplorerFullControl full = new ExplorerFullControl();
        full.Dock = DockStyle.Fill;
        form.Controls.Add(full);
        form.Show();

        // Connect returns whether AddSite reported the site as added, so a failed connection fails
        // here before any field lookups.
        Assert.True(Connect(full, StandInServer.Url + path));
        RichExplorerControl primary = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerPrimary").Explorer;
        RichExplorerControl second = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerSecond").Explorer;
        // The connected site is expected to be the only root node in the primary tree.
        TreeNode root = CopyRun.Field<TreeView>(primary, "w_treeView").Nodes.Cast<TreeNode>().Single();
        root.Expand();
        Assert.Contains("Team", Texts(root.Nodes));
        TreeNode library = root.Nodes.Cast<TreeNode>().Single(node => node.Text == "Shared Documents");
        library.Expand();
        Assert.Equal(new[] { "Reports" }, Texts(library.Nodes));

        // The items view shows the list's items from the store.
        ExplorerControlWithDetails details = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerPrimary");
        TreeNode announcements = root.Nodes.Cast<TreeNode>().Single(node => node.Text == "Announcements");
        CopyRun.Field<TreeView>(primary, "w_treeView").SelectedNode = announcements;
        string address = ((SPTreeNode)announcements).SPNode.Address;
        // The URL button shows a shortened address ending in "...", while Copy must still put the
        // full node address on the clipboard.
        Assert.EndsWith("...", CopyRun.Field<ToolStripButton>(details, "w_toolStripButtonURL").Text);
        CopyRun.Call(details, "On_toolStripMenuItemCopy_Click", null, EventArgs.Empty);
        Assert.Equal(address, Clipboard.GetText());
        TabControl tabs = CopyRun.Field<TabControl>(details, "w_tabControl");
        tabs.SelectedTab = CopyRun.Field<TabPage>(details, "w_tabPageListView");
        PagedGridView grid = CopyRun.Field<PagedGridView>(details, "w_listView");
        System.Collections.IList rows = (System.Collections.IList)grid.DataSource;
        // The row index is found by title rather than assumed, because the grid's row order is not
        // fixed by this test.
        int picnic = rows.Cast<Brabefen.SharePoint.SPListItem>().ToList().FindIndex(listItem => (string)listItem["Title"] == "Picnic on Friday");
        Assert.True(picnic >= 0);

        // A title typed into its cell is saved when another row is chosen.
        Brabefen.Widgets.DataGrid cells = CopyRun.Field<Brabefen.Widgets.DataGrid>(CopyRun.Field<Brabefen.Widgets.DataGridControlCopier>(grid, "w_grid"), "w_dataGrid");
        DataGridColumnStyle titleColumn = cells.TableStyles[0].GridColumnStyles["Title"];
        cells.CurrentCell = new DataGridCell(picnic, cells.TableStyles[0].GridColumnStyles.IndexOf(titleColumn));
        cells.BeginEdit(titleColumn, picnic);
        ((DataGridTextBoxColumn)titleColumn).TextBox.Text = "Picnic on Saturday";
        // Moving the current cell to another row commits the edit. With two rows, 1 - picnic picks
        // the other one: if picnic is 0, the cell moves to row 1.
        cells.CurrentCell = new DataGridCell(1 - picnic, cells.CurrentCell.ColumnNumber);
        // A fresh connection reads the titles back, so the assertion sees the stored value rather
        // than the grid's copy. Ordering makes the comparison independent of row order.
        Assert.Equal(new[] { "Party on Monday", "Picnic on Saturday" }, CopyRun.Connect(path).Lists["Announcements"].ListItems.Cast<Brabefen.SharePoint.SPListItem>().Select(listItem => (string)listItem["Title"]).OrderBy(title => title));

        // Copy the list in the first pane, paste it in batch onto the sub-site in the second.
        Assert.Contains("Copy list", WindowUser.Menu(primary, announcements).Select(menuItem => menuItem.Text));
        WindowUser.Menu(primary, announcements).First(menuItem => menuItem.Text == "Copy list").PerformClick();
        TreeNode secondRoot = CopyRun.Field<TreeView>(second, "w_treeView").Nodes.Cast<TreeNode>().Single();
        secondRoot.Expand();
        TreeNode team = secondRoot.Nodes.Cast<TreeNode>().Single(node => node.Text == "Team");
        List<ToolStripItem> paste = WindowUser.Menu(second, team);
        Assert.Contains("Paste list...", paste.Select(menuItem => menuItem.Text));
        // The first argument of Answer is the text given to the dialog; null gives none, and the
        // batch paste's dialog is simply confirmed.
        m_user.Answer(null, () => paste.First(menuItem => menuItem.Text == "Paste list in batch...").PerformClick());

        BatchCopyControl pane = CopyRun.Field<BatchCopyControl>(full, "w_batchCopy");
        SPCopyListOperationCollection batch = pane.CopyOperations;
        Assert.Equal(1, batch.Count);
        Assert.Equal(1, CopyRun.Field<ListView>(pane, "w_listView").Items.Count);
        Assert.Equal("Announcements", batch[0].SourceNode.Node.Name);
        // The destination is the Team sub-site that NewSite creates at path + "/team".
        Assert.EndsWith(path + "/team", batch[0].DestinationContainer.Node.Address);
        Assert.True(full.BatchCopyViewShowing);
        Assert.True(full.BatchFileDirty);

        // Copied after the master page gallery, the site's child lists paste as lists; copied after the portal
        // listings, the site's alerts paste as alerts.
        m_user.Click(primary, root, "Copy master page gallery");
        m_user.Click(primary, root, "Copy all child lists");
        m_user.Click(second, team, "Paste lists in batch...");
        Assert.True(batch.Count > 2);
        Assert.All(batch, operation => Assert.Equal(typeof(SPCopyListOperation), operation.GetType()));
        // The handler is called directly rather than through a menu, so the root is selected
        // first, as a click on it would do.
        CopyRun.Field<TreeView>(primary, "w_treeView").SelectedNode = root;
        CopyRun.Call(primary, "On_mnuItemCopyPortalListing_Click", null, EventArgs.Empty);
        m_user.Click(primary, root, "Copy alerts");
        m_user.Click(second, team, "Paste alerts in batch...");
        // Alerts copied after the portal listing must add an alerts operation as the newest entry
        // in the batch.
        Assert.IsType<SPCopyAlertsOperation>(batch.Last());
      }
    }

    [Fact]
    public void Paste_special_pastes_a_list_with_another_template_of_its_base_type_after_a_paste_saved_the_defaults()
    {
      string path;
      Store.SPSite store = NewSite("special", "STS#1", out path);
      ContentStore.AddList(store.RootWeb.Node, "Parts", "Lists/Parts", Store.SPBaseType.GenericList, 100);
      ContentStore.Save(store.Doc);
      Store.SPListItem item = new Store.SPSite(store.Url).RootWeb.Lists["Parts"].Items.Add();
      item["Title"] = "washer";
      item.Update();

      using (Form form = new Form())
      {
        ExplorerFullControl full = new ExplorerFullControl();
        form.Controls.Add(full);
        form.Show();
        Assert.True(Connect(full, StandInServer.Url + path));
        RichExplorerControl primary = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerPrimary").Explorer;
        RichExplorerControl second = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerSecond").Explorer;
        TreeNode root = CopyRun.Field<TreeView>(primary, "w_treeView").Nodes.Cast<TreeNode>().Single();
        root.Expand();
        SPTreeNode parts = (SPTreeNode)root.Nodes.Cast<TreeNode>().Single(node => node.Text == "Parts");
        m_user.Click(primary, parts, "Copy list");
        TreeNode secondRoot = CopyRun.Field<TreeView>(second, "w_treeView").Nodes.Cast<TreeNode>().Single();
        secondRoot.Expand();
        SPTreeNode team = (SPTreeNode)secondRoot.Nodes.Cast<TreeNode>().Single(node => node.Text == "Team");
        m_user.Click(second, team, "Paste list in batch...");

        // Paste special is expected to hold exactly one submenu, the template choice, and that
        // submenu offers Announcements among its templates.
        ToolStripMenuItem special = (ToolStripMenuItem)WindowUser.Menu(second, team).Single(entry => entry.Text == "Paste special...");
        ToolStripMenuItem templates = (ToolStripMenuItem)special.DropDownItems.Cast<ToolStripItem>().Single();
        Assert.Equal("Paste list using different template", templates.Text);
        m_user.Answer(null, () => templates.DropDownItems.Cast<ToolStripItem>().Single(entry => entry.Text == "Announcements").PerformClick());

        // A plain paste after it takes the list's own template again, not the one the defaults now hold.
        m_user.Click(second, team, "Paste list in batch...");
        SPCopyListOperationCollection batch = CopyRun.Field<BatchCopyControl>(full, "w_batchCopy").CopyOperations;
        // Three operations are queued in order: the first plain paste at 0, the paste special at 1
        // and the second plain paste at 2.
        Assert.Equal(3, batch.Count);
        // A null ListTemplate on the later plain paste shows that the template chosen in paste
        // special did not carry over into it.
        Assert.Null(batch[2].CopyListSettings.ListTemplate);
        // The paste-special operation is run directly. The copy that appears on Team is then
        // checked for its Template attribute and for the one item, washer, that it took along.
        CopyRun.Run(batch[1], "CopyList", parts.SPNode, team.SPNode);
        Store.SPList copy = new Store.SPSite(store.Url + "/team").OpenWeb().Lists["Parts"];
        Assert.Equal(104, (int)copy.Node.Attribute("Template"));
        Assert.Equal(new[] { "washer" }, copy.Items.Cast<Store.SPListItem>().Select(listItem => (string)listItem["Title"]));
      }
    }

    [Fact]
    public void Connecting_to_an_address_where_no_site_answers_adds_nothing()
    {
      using (Form form = new Form())
      {
        ExplorerFullControl full = new ExplorerFullControl();
        form.Controls.Add(full);
        form.Show();

        // FreePort gives a port where nothing listens, so AddSite must fail.
        Assert.False(Connect(full, "http://127.0.0.1:" + StandInServer.FreePort() + "/"));
        Assert.Equal(0, full.Sites.Count);
        // Only the single message shown for the failed connection may appear, and m_user has
        // already answered it with OK.
        Assert.Single(m_user.Messages);
      }
    }

    /// <summary>A new site collection under /sites/ with a sub-site Team.</summary>
    private static Store.SPSite NewSite(string sName, string sTemplate, out string path)
    {
      // Eight characters of a new GUID keep each test's path distinct in the shared store, for
      // example "/sites/window" followed by "3f2a9c1b".
      path = "/sites/" + sName + Guid.NewGuid().ToString("N").Substring(0, 8);
      // The site collection is created in the first web application of the local farm.
      Admin.SPWebApplication application = Admin.SPFarm.Local.Services.GetValue<Admin.SPWebService>("").WebApplications.Cast<Admin.SPWebApplication>().First();
      Store.SPSite store = application.Sites.Add(path, sName, "", 1033, sTemplate, "DOMAIN\\alice", "Alice Archer", "alice@example.com");
      // Every site made here gets the same Team sub-site, which the paste tests use as their
      // destination.
      ContentStore.AddWeb(store.RootWeb.Node, path + "/team", "Team", "STS#1", 1033);
      return store;
    }

    /// <summary>Runs the window's own "Connect to site" path; the timer fills in the connect dialog.</summary>
    private bool Connect(ExplorerFullControl full, string sUrl)
    {
      // The flag is set inside the lambda, which runs while the timer fills in and confirms the
      // connect dialog with sUrl.
      bool bAdded = false;
      m_user.Answer(sUrl, () => bAdded = full.AddSite());
      return bAdded;
    }

    /// <summary>
    /// Node captions in collection order, used for Contains and Equal checks on expanded tree
    /// levels.
    /// </summary>
    private static string[] Texts(TreeNodeCollection nodes)
    {
      return nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
    }
  }
}
