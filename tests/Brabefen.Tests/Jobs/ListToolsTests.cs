using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Widgets;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Brabefen.ViewPoint.Widgets;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>The list tools: changing columns, dropping files, the items view, the help menu, comparing
  /// nodes and copying items, each run as the program runs it (behind the licence check).</summary>
  [Collection("SharePoint stand-in")]
  public class ListToolsTests
  {
    public ListToolsTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Modify_columns_turns_text_columns_into_a_lookup_and_a_people_column_keeping_the_values()
    {
      Store.SPSite store;
      SPSite site = CopyRun.NewSite("STS#1", out store);
      ContentStore.AddUser(store.Doc, "DOMAIN\\bob", "Bob Baker", "bob@example.com", "", false);
      System.Xml.Linq.XElement list = ContentStore.AddList(store.RootWeb.Node, "Tasks", "Lists/Tasks", Store.SPBaseType.GenericList, 100);
      ContentStore.AddField(list, "Dept", "Text", false, "Dept");
      ContentStore.AddField(list, "Owner", "Text", false, "Owner");
      ContentStore.AddList(store.RootWeb.Node, "Departments", "Departments", Store.SPBaseType.DocumentLibrary, 101);
      // Save persists the XML-built lists and fields before the object model adds items to them.
      ContentStore.Save(store.Doc);
      foreach (string dept in new[] { "Sales", "Legal" })
      {
        // The library items get ids in loop order, Sales 1 and Legal 2, which the lookup values
        // "1;#Sales" and "2;#Legal" later reflect.
        Store.SPListItem file = store.RootWeb.Lists["Departments"].RootFolder.Files.Add(dept + ".txt", Encoding.UTF8.GetBytes(dept)).Item;
        file["Title"] = dept;
        file.Update();
      }
      Store.SPListItem task = store.RootWeb.Lists["Tasks"].Items.Add();
      task["Title"] = "Audit";
      task["Dept"] = "Legal";
      task["Owner"] = "DOMAIN\\bob";
      task.Update();
      // A department with no title in the library: its lookup comes out empty.
      Store.SPListItem unmapped = new Store.SPSite(store.Url).RootWeb.Lists["Tasks"].Items.Add();
      unmapped["Title"] = "Launch";
      unmapped["Dept"] = "Marketing";
      unmapped.Update();
      // An item in a folder of the list keeps its value too.
      Store.SPList tasksStore = new Store.SPSite(store.Url).RootWeb.Lists["Tasks"];
      // Adding the item under the Q1 folder's URL places it inside that folder.
      Store.SPListItem filed = tasksStore.Items.Add(tasksStore.RootFolder.SubFolders.Add("Q1").ServerRelativeUrl, Store.SPFileSystemObjectType.File);
      filed["Title"] = "Review";
      filed["Dept"] = "Sales";
      filed.Update();

      // "Modify Columns..." on the list: Dept to a lookup of the library's titles, Owner to a people column.
      site = CopyRun.Connect(new Uri(store.Url).AbsolutePath);
      SPChangeColumnsAction action = new SPChangeColumnsAction(site.Lists["Tasks"]);
      // The columns dialog opens once per change: with no changes it converts Dept to a lookup,
      // with one it converts Owner to a people column, and with two it presses OK. The lookup
      // dialog picks Departments and its Title column, and any other dialog gets its OK button.
      Answer(() => Assert.True(action.Configure()), form =>
      {
        SPChangeColumnsDialog columns = form as SPChangeColumnsDialog;
        if (columns != null)
        {
          ListBox names = CopyRun.Field<ListBox>(columns, "w_lbColumns");
          names.SelectedItem = columns.FieldChanges.Count == 0 ? "Dept (Dept)" : "Owner (Owner)";
          return columns.FieldChanges.Count == 2 ? "w_bOkay" : columns.FieldChanges.Count == 0 ? "w_bToLookup" : "w_bToPeople";
        }
        if (form is SPChangeToLookupColumn)
        {
          CopyRun.Field<ListView>(form, "w_listLookup").Items.Cast<ListViewItem>().Single(i => i.Text == "Departments").Selected = true;
          CopyRun.Field<ListView>(form, "w_columnLookup").Items.Cast<ListViewItem>().Single(i => i.Text == "Title (Title)").Selected = true;
        }
        return "w_btnOK";
      });
      action.RunBatch();

      SPList tasks = CopyRun.Connect(new Uri(store.Url).AbsolutePath).Lists["Tasks"];
      tasks.FetchChildren();
      Assert.Equal("Lookup", ((SPPropertyDescriptor)tasks.Fields["Dept"]).SPType);
      Assert.Equal("User", ((SPPropertyDescriptor)tasks.Fields["Owner"]).SPType);
      // The conversion leaves no temporary "ml_temp_" columns behind.
      Assert.DoesNotContain(tasks.Fields.Cast<System.ComponentModel.PropertyDescriptor>(), f => f.Name.StartsWith("ml_temp_"));
      Store.SPListItem stored = new Store.SPSite(store.Url).RootWeb.Lists["Tasks"].GetItemById(1);
      Assert.Equal("2;#Legal", stored["Dept"].ToString());
      Assert.EndsWith(";#DOMAIN\\bob", stored["Owner"].ToString());
      Assert.Null(new Store.SPSite(store.Url).RootWeb.Lists["Tasks"].GetItemById(2)["Dept"]);
      Assert.Equal("1;#Sales", new Store.SPSite(store.Url).RootWeb.Lists["Tasks"].Items.Cast<Store.SPListItem>().Single(i => (string)i["Title"] == "Review")["Dept"].ToString());
    }

    [Fact]
    public void A_folder_dropped_on_a_site_becomes_a_new_library_with_its_folders_and_source_paths()
    {
      Store.SPSite store;
      SPSite site = CopyRun.NewSite("STS#1", out store);
      // The random parent folder keeps the dropped folder's own name, Reports, which becomes the
      // new library's name.
      string dropped = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Reports");
      Directory.CreateDirectory(Path.Combine(dropped, "2024"));
      File.WriteAllText(Path.Combine(dropped, "summary.txt"), "all well");
      File.WriteAllText(Path.Combine(dropped, "2024", "march.txt"), "march");

      // The explorer's drop: a new library named after the folder, then the file options.
      Drop(site, site, dropped, form =>
      {
        // The new-library form is confirmed as proposed; the file options form that follows keeps
        // folders and adds the source-path metadata.
        if (form is EditListForm)
          return "w_buttonOK";
        CopyRun.Field<CheckBox>(form, "w_cbPreserveFolders").Checked = true;
        CopyRun.Field<CheckBox>(form, "w_cbAddMetadata").Checked = true;
        return "w_btnOK";
      });

      Store.SPList library = new Store.SPSite(store.Url).RootWeb.Lists["Reports"];
      Assert.Equal(Store.SPBaseType.DocumentLibrary, library.BaseType);
      // The dropped folder itself appears as a Reports folder inside the library root, with 2024
      // below it.
      Store.SPFolder top = library.RootFolder.SubFolders.Cast<Store.SPFolder>().Single(f => f.Name == "Reports");
      Store.SPFile march = top.SubFolders.Cast<Store.SPFolder>().Single(f => f.Name == "2024").Files.Cast<Store.SPFile>().Single();
      Assert.Equal("march", Encoding.UTF8.GetString(march.OpenBinary()));
      Store.SPListItem summary = top.Files.Cast<Store.SPFile>().Single(f => f.Name == "summary.txt").Item;
      Assert.Equal(Path.Combine(dropped, "summary.txt"), summary["ViewPointSourceFile"]);
    }

    [Fact]
    public void Files_dropped_on_a_list_without_metadata_or_attachments_are_refused_as_empty_items()
    {
      Store.SPSite store;
      SPSite site = CopyRun.NewSite("STS#1", out store);
      ContentStore.AddList(store.RootWeb.Node, "Notes", "Lists/Notes", Store.SPBaseType.GenericList, 100);
      ContentStore.Save(store.Doc);
      site = CopyRun.Connect(new Uri(store.Url).AbsolutePath);
      // GetTempFileName creates an empty file to drop.
      string file = Path.GetTempFileName();
      List<string> shown = new List<string>();

      Drop(site, site.Lists["Notes"], file, form =>
      {
        // The message box is recorded, and the null reply closes it with OK.
        if (form.GetType().Name.Contains("MessageBox"))
        {
          shown.Add(form.Text);
          return null;
        }
        CopyRun.Field<CheckBox>(form, "w_cbAddMetadata").Checked = false;
        CopyRun.Field<CheckBox>(form, "w_cbAttachments").Checked = false;
        // The options form is confirmed once with both boxes unchecked; after the message it is
        // cancelled, so nothing is added.
        return shown.Count == 0 ? "w_btnOK" : "w_btnCancel";
      });

      Assert.Equal(new[] { "Invalid Options" }, shown);
      Assert.Equal(0, new Store.SPSite(store.Url).RootWeb.Lists["Notes"].Items.Count);
    }

    [Fact]
    public void The_items_view_deletes_the_selected_items_once_confirmed_sorts_and_filters_by_selection()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#1", out store);
      ContentStore.AddList(store.RootWeb.Node, "Parts", "Lists/Parts", Store.SPBaseType.GenericList, 100);
      ContentStore.Save(store.Doc);
      foreach (string title in new[] { "washer", "bolt", "nut", "bolt cap" })
      {
        Store.SPListItem part = store.RootWeb.Lists["Parts"].Items.Add();
        part["Title"] = title;
        part.Update();
      }
      using (Form form = new Form())
      {
        ExplorerControlWithDetails pane = new ExplorerControlWithDetails();
        form.Controls.Add(pane);
        form.Show();
        // The site becomes the tree's first root node; expanding it loads the lists.
        pane.Explorer.AddSite(CopyRun.Connect(new Uri(store.Url).AbsolutePath));
        TreeView tree = CopyRun.Field<TreeView>(pane.Explorer, "w_treeView");
        tree.Nodes[0].Expand();
        tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "Parts");
        CopyRun.Field<TabControl>(pane, "w_tabControl").SelectedTab = CopyRun.Field<TabPage>(pane, "w_tabPageListView");
        PagedGridView view = CopyRun.Field<PagedGridView>(pane, "w_listView");
        Brabefen.Widgets.DataGridControl grid = CopyRun.Field<Brabefen.Widgets.DataGridControl>(view, "w_grid");
        Brabefen.Widgets.DataGrid cells = CopyRun.Field<Brabefen.Widgets.DataGrid>(grid, "w_dataGrid");
        int title = cells.TableStyles[0].GridColumnStyles.IndexOf(cells.TableStyles[0].GridColumnStyles["Title"]);

        // Delete key on the selected "bolt" row (no cell editor open), the confirmation answered OK.
        grid.SelectedIndices = new[] { 1 };
        // With no cell editor active, the Delete key reaches the row-delete handling instead of
        // the text.
        cells.ActiveControl = null;
        // ProcessCmdKey is called with a blank Message, and the null reply confirms the deletion
        // with OK.
        Answer(() => cells.GetType().GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
          .Invoke(cells, new object[] { new Message(), Keys.Delete }), answer => null);
        Assert.Equal(new[] { "washer", "nut", "bolt cap" }, new Store.SPSite(store.Url).RootWeb.Lists["Parts"].Items.Cast<Store.SPListItem>().Select(i => (string)i["Title"]));
        Assert.Equal(new[] { "washer", "nut", "bolt cap" }, Titles(view));

        // Sort Ascending on the title column, then Filter by Selection of "bolt" in the first row's title.
        grid.Sort(title, System.ComponentModel.ListSortDirection.Ascending);
        Assert.Equal(new[] { "bolt cap", "nut", "washer" }, Titles(view));
        // Row 0 is now "bolt cap"; selecting its first four characters selects "bolt" as the
        // filter value.
        cells.CurrentCell = new DataGridCell(0, title);
        cells.ActiveControl.TextBox.Select(0, 4);
        CopyRun.Field<ToolStripMenuItem>(grid, "w_menuItemFilterBySelection").PerformClick();
        Assert.Equal(new[] { "bolt cap" }, Titles(view));
        // Removing filter and sort brings back the store's order.
        CopyRun.Field<ToolStripMenuItem>(grid, "w_menuItemRemoveFilterSort").PerformClick();
        Assert.Equal(new[] { "washer", "nut", "bolt cap" }, Titles(view));
      }
    }

    [Fact]
    public void Help_menu_opens_the_help_file_beside_the_program_and_shows_the_about_box()
    {
      // The help file beside the program, under the name the handler gives (read from its code), is a
      // script here, which "opening" runs: it notes that it ran.
      byte[] il = typeof(HelpMenu).GetMethod("On_mnuHelp_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetMethodBody().GetILAsByteArray();
      string name = Enumerable.Range(0, il.Length - 4).Where(i => il[i] == 0x72 && il[i + 4] == 0x70)
        .Select(i => typeof(HelpMenu).Module.ResolveString(BitConverter.ToInt32(il, i + 1))).Single(text => text.EndsWith(".chm"));
      string file = Path.Combine(Path.GetDirectoryName(typeof(HelpMenu).Assembly.Location), name);
      string opened = Path.GetTempFileName();
      // The script writes "opened" into the temp file, so the assertion can check that the help
      // file was started.
      File.WriteAllText(file, "#!/bin/sh\necho opened > " + opened + "\n");
      // chmod makes the script executable; WaitForExit ensures this is done before the menu is
      // clicked.
      System.Diagnostics.Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
      List<string> shown = new List<string>();
      try
      {
        using (HelpMenu help = new HelpMenu())
        {
          // Every dialog the help entry shows is recorded; the final assertion expects none from
          // it.
          Answer(() => CopyRun.Field<MenuItem>(help, "w_mnuHelp").PerformClick(), box =>
          {
            shown.Add(box.Text);
            return null;
          });
          Answer(() => CopyRun.Field<MenuItem>(help, "w_mnuHelpAbout").PerformClick(), about =>
          {
            shown.Add(about.GetType().Name);
            return "w_btnOK";
          });
        }
        // Polls for up to 50 × 100 ms, that is 5 seconds, for the script to write its file.
        for (int i = 0; i < 50 && new FileInfo(opened).Length == 0; i++)
          System.Threading.Thread.Sleep(100);
        Assert.Equal("opened", File.ReadAllText(opened).Trim());
        Assert.Equal(new[] { "ViewPointAboutDialog" }, shown);
      }
      finally
      {
        // The help file is removed even when an assertion fails.
        File.Delete(file);
      }
    }

    [Fact]
    public void Compare_saves_what_is_same_and_missing_on_a_copy_then_reports_what_became_different()
    {
      Store.SPSite sourceStore, targetStore;
      SPSite source = CopyRun.NewSite("STS#1", out sourceStore);
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);
      ContentStore.AddList(sourceStore.RootWeb.Node, "Parts", "Lists/Parts", Store.SPBaseType.GenericList, 100);
      ContentStore.Save(sourceStore.Doc);
      AddItems(sourceStore.Url, "Parts", "washer", "bolt");
      source.FetchChildren();
      SPList parts = source.Lists["Parts"];

      // The list copied to the other site, then a column added to the source only.
      SPCopyListOperation operation = new SPCopyListOperation();
      operation.SourceNode = parts.Location;
      operation.DestinationContainer = target.Location;
      // Copies the list as a batch run would, so the target gets Parts with both items.
      CopyRun.Run(operation, "CopyList", parts, target);
      Store.SPSite changed = new Store.SPSite(sourceStore.Url);
      // The Extra column is added only to the source and only after the copy, so the first
      // comparison reports it missing.
      ContentStore.AddField(changed.RootWeb.Lists["Parts"].Node, "Extra", "Text", false, "Extra");
      ContentStore.Save(changed.Doc);
      SPCopyListOperationCollection batch = new SPCopyListOperationCollection();
      batch.Add(operation);
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bcp");
      // The saved batch holds the single copy operation that SPCompare reads back.
      batch.SaveAs(file);

      // With the third argument true, the comparison writes a standard next to the batch, named
      // with "_Results.txt" in place of ".bcp".
      new SPCompare(file, null, true, false).RunBatch();
      // The result files are read as UTF-16 (Encoding.Unicode).
      string standard = File.ReadAllText(file.Replace(".bcp", "_Results.txt"), Encoding.Unicode);
      Assert.Contains("Items of Parts: 2 | 2 [Same]", standard);
      Assert.Contains("Field Extra of Parts: missing on the target", standard);

      // One more item on the copy, the target read again.
      AddItems(targetStore.Url, "Parts", "nut");
      target.FetchChildren();
      // With false, the comparison checks the standard again and writes "_Report.txt"; the target
      // now has 3 items against the expected 2.
      new SPCompare(file, null, false, false).RunBatch();
      string report = File.ReadAllText(file.Replace(".bcp", "_Report.txt"), Encoding.Unicode);
      Assert.Contains("Comparing SPCopyListOperation: " + parts.Address + " to " + target.Address, report);
      Assert.Contains("Expected result: Items of Parts: 2 | 2 [Same]", report);
      Assert.Contains("Compared result: Items of Parts: 2 | 3 [Different]", report);
    }

    [Fact]
    public void Copying_list_items_adds_them_to_another_list_with_their_values_and_metadata()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#1", out store);
      ContentStore.AddUser(store.Doc, "DOMAIN\\bob", "Bob Baker", "bob@example.com", "", false);
      // Both lists get the same Number column, so the item's Amount has somewhere to go.
      foreach (string name in new[] { "Parts", "Orders" })
        ContentStore.AddField(ContentStore.AddList(store.RootWeb.Node, name, "Lists/" + name, Store.SPBaseType.GenericList, 100), "Amount", "Number", false, "Amount");
      ContentStore.Save(store.Doc);
      Store.SPWeb web = new Store.SPSite(store.Url).RootWeb;
      Store.SPListItem part = web.Lists["Parts"].Items.Add();
      part["Title"] = "washer";
      part["Amount"] = 12.5;
      // Created and Author are set so the copy can be checked for keeping metadata as well as
      // values.
      part["Created"] = new DateTime(2019, 3, 4, 5, 6, 7);
      part["Author"] = web.SiteUsers.Cast<Store.SPUser>().Single(user => user.LoginName == "DOMAIN\\bob");
      part.Update();

      // A caller's copy of the selected items, the mappings dialog answered OK.
      SPSite site = CopyRun.Connect(new Uri(store.Url).AbsolutePath);
      SPList parts = site.Lists["Parts"];
      parts.FetchChildren();
      SPCopyListItem action = new SPCopyListItem();
      action.Items = parts.ListItems.Cast<object>().ToArray();
      action.DestinationList = site.Lists["Orders"];
      // Configure's mappings dialog is accepted with its defaults.
      Answer(() => Assert.True(action.Configure()), dialog => "w_btnOK");
      action.RunBatch();

      // Single requires the target list to hold exactly one item after the copy.
      Store.SPListItem order = new Store.SPSite(store.Url).RootWeb.Lists["Orders"].Items.Cast<Store.SPListItem>().Single();
      Assert.Equal("washer", order["Title"]);
      Assert.Equal(12.5, Convert.ToDouble(order["Amount"]));
      Assert.Equal(new DateTime(2019, 3, 4, 5, 6, 7), order["Created"]);
      Assert.Contains("bob", order["Author"].ToString());
    }

    private static void AddItems(string sSiteUrl, string sList, params string[] titles)
    {
      foreach (string title in titles)
      {
        // Each item is added through a fresh object-model SPSite.
        Store.SPListItem item = new Store.SPSite(sSiteUrl).RootWeb.Lists[sList].Items.Add();
        item["Title"] = title;
        item.Update();
      }
    }

    private static string[] Titles(PagedGridView view)
    {
      // Reads the view's data source, so the order reflects the current sort and filter.
      return view.DataSource.Cast<SPListItem>().Select(item => (string)item["Title"]).ToArray();
    }

    /// <summary>Drops a local path on the node of a site's tree in an explorer, answers the dialogs and
    /// waits for the upload to end.</summary>
    private static void Drop(SPSite site, SPNode target, string sPath, Func<Form, string> reply)
    {
      using (Form form = new Form())
      {
        RichExplorerControl explorer = new RichExplorerControl();
        explorer.Dock = DockStyle.Fill;
        form.Controls.Add(explorer);
        form.Show();
        explorer.AddSite(site);
        TreeView tree = CopyRun.Field<TreeView>(explorer, "w_treeView");
        TreeNode node = tree.Nodes[0];
        node.Expand();
        // Dropping on the site uses the root node; any other target is matched by its node name
        // among the root's children.
        if (target != site)
          node = node.Nodes.Cast<TreeNode>().Single(n => ((SPTreeNode)n).SPNode.Name == target.Name);
        // The drop point is two pixels inside the node's bounds, in screen coordinates, as
        // DragEventArgs expects.
        Point at = explorer.PointToScreen(new Point(node.Bounds.X + 2, node.Bounds.Y + 2));
        DataObject data = new DataObject(DataFormats.FileDrop, new[] { sPath });
        Answer(() => CopyRun.Call(explorer, "On_treeView_DragDrop", tree, new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.Copy)), reply);
        // Keeps pumping messages while the upload runs in the background, so the assertions see
        // its finished result.
        while (Brabefen.Action.HasRunningProcesses)
          Application.DoEvents();
      }
    }

    /// <summary>Runs the action while a timer answers its modal dialogs: the reply gets the top dialog
    /// and names the button to click (clicked once the timer's turn is over).</summary>
    private static void Answer(System.Action action, Func<Form, string> reply)
    {
      using (Timer timer = new Timer())
      {
        // The timer ticks even inside modal dialogs, because their message loop still runs.
        timer.Interval = 200;
        timer.Tick += delegate
        {
          Form top = Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal && open.Visible);
          // A Tag that is set marks a dialog whose answer is still pending, so later ticks skip
          // it.
          if (top == null || top.Tag != null)
            return;
          top.Tag = "answered";
          string name = reply(top);
          // Clicking after the tick returns keeps the dialog from closing inside the timer's own
          // handler; a null reply closes it with DialogResult.OK.
          top.BeginInvoke((MethodInvoker)delegate
          {
            if (name == null)
              top.DialogResult = DialogResult.OK;
            else
              CopyRun.Field<Button>(top, name).PerformClick();
            // Clearing the mark lets a dialog that stays open, like the columns dialog, be
            // answered again on a later tick.
            top.Tag = null;
          });
        };
        timer.Start();
        action();
      }
    }
  }
}
