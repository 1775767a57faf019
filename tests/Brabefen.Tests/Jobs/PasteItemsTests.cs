/*
 * Pastes selected items, a folder, all items of a library and all lists of a web from one new site
 * collection into another, and checks the copies. Each test makes two sites with CopyRun.NewSite
 * and fills the source through the Store objects and ContentStore. It then connects the program's
 * own SPSite/SPList view with CopyRun.Connect and configures a copy operation, with Accept
 * pressing OK on any dialog that Configure opens. CopyRun.Run runs the operation, and the test
 * reopens the target through a new Store.SPSite so the checks read the saved result. The
 * Collection attribute puts these tests in one collection with the other classes that name it, so
 * they share its fixture.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Brabefen.Data;
using Brabefen.SharePoint;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>Folders, items, all items and child lists pasted from one site collection into another, as the
  /// tree's paste entries build them, run behind the licence check.</summary>
  [Collection("SharePoint stand-in")]
  public class PasteItemsTests
  {
    /// <summary>
    /// Taking ServiceHostFixture lets xUnit hand in the fixture of the collection named above; the
    /// body has nothing to do.
    /// </summary>
    public PasteItemsTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Paste_items_copies_the_selected_items()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      Store.SPList announcements = sourceStore.RootWeb.Lists["Announcements"];
      // The Code column is added and the list updated before any item is added, so the three items
      // can hold a Code value.
      ContentStore.AddField(announcements.Node, "Code", "Text", false, "Code");
      announcements.Update();
      foreach (string title in new[] { "Picnic", "Party", "Meeting" })
      {
        Store.SPListItem item = announcements.Items.Add();
        item["Title"] = title;
        item["Code"] = "C-" + title;
        item.Update();
      }
      // The program's view is connected only after the items are saved, so the connected list sees
      // the new column and all three items.
      SPList source = CopyRun.Connect(sourceStore.ServerRelativeUrl).Lists["Announcements"];
      SPList target = CopyRun.Connect(targetStore.ServerRelativeUrl).Lists["Announcements"];

      SPCopySelectedOperation operation = new SPCopySelectedOperation();
      // Items get IDs in the order they were added (Picnic 1, Party 2, Meeting 3), so IDs 1 and 3
      // copy Picnic and Meeting and skip Party, as the check below expects.
      operation.SelectedItemIDs = new[] { 1, 3 };
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = true;
      // The mapping the options dialog's "Advanced" gives: the source's Code into a new column Reference.
      operation.CopyListSettings.PropertyMapper = new PropertyMapperSP();
      operation.CopyListSettings.PropertyMapper.SetSource(source);
      operation.CopyListSettings.PropertyMapper.SetDestination(target);
      // With CreateDestination and NewDestName, the target gains a Reference column that receives
      // each source item's Code, which is why the copies read "Picnic/C-Picnic".
      operation.CopyListSettings.PropertyMapper.MappedProperties.Add(new PropertyMapping { SourceProperty = source.Fields["Code"], CreateDestination = true, NewDestName = "Reference" });
      // Configure shows the operation's dialog; Accept presses its OK, and a true result means the
      // operation took the settings.
      Assert.True(Accept(operation.Configure));
      CopyRun.Run(operation, "CopySelected", source, target, operation);

      Store.SPList copied = new Store.SPSite(targetStore.Url).RootWeb.Lists["Announcements"];
      Assert.Equal(new[] { "Picnic/C-Picnic", "Meeting/C-Meeting" }, copied.Items.Cast<Store.SPListItem>().Select(i => i["Title"] + "/" + i["Reference"]).ToArray());

      // Picnic pasted again onto its copy (same ID, not appended), through a value mapping without a default,
      // once its Code is emptied at the source: the copy's Reference is emptied too, not left as it was.
      Store.SPListItem picnic = announcements.GetItemById(1);
      picnic["Code"] = null;
      picnic.Update();
      // With Append off, the pasted item overwrites the copy that has the same ID instead of
      // adding a third item, so the target still holds exactly two items.
      operation.CopyListSettings.Append = false;
      operation.SelectedItemIDs = new[] { 1 };
      PropertyMapping reference = (PropertyMapping)operation.CopyListSettings.PropertyMapper.MappedProperties[0];
      // The only value mapping is "C-Meeting" to "M", with no default. Picnic's now-empty Code
      // matches nothing, and the expected Reference is empty. Meeting is not pasted again, so it
      // keeps "C-Meeting".
      reference.ValueMappings = new ValueMappingList();
      reference.ValueMappings.Add(new ValueMapping("C-Meeting", "M"));
      // Both lists are connected again so the second run reads the emptied Code and not the state
      // from before.
      source = CopyRun.Connect(sourceStore.ServerRelativeUrl).Lists["Announcements"];
      target = CopyRun.Connect(targetStore.ServerRelativeUrl).Lists["Announcements"];
      SPCopyList again = CopyRun.Run(operation, "CopySelected", source, target, operation);
      copied = new Store.SPSite(targetStore.Url).RootWeb.Lists["Announcements"];
      Assert.Equal(new[] { "Picnic/", "Meeting/C-Meeting" }, copied.Items.Cast<Store.SPListItem>().Select(i => i["Title"] + "/" + i["Reference"]).ToArray());
      // The second run must not have counted any warning for the empty value.
      Assert.Equal(0, CopyRun.Field<int>(again, "m_iWarnings"));
    }

    [Fact]
    public void Paste_folder_copies_the_folder_with_its_files_and_subfolders_into_the_library()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      Store.SPList docs = sourceStore.RootWeb.Lists["Shared Documents"];
      // Adding "Reports/2024" creates the nested folder in one call, and plan.txt goes into the
      // inner folder, so the copy has to carry a subfolder as well as a file.
      docs.RootFolder.SubFolders.Add("Reports/2024").Files.Add("plan.txt", new byte[] { 1, 2, 3 });
      // The folder is taken as an SPList node, so it can be the source of a list copy.
      SPList folder = (SPList)CopyRun.Connect(sourceStore.ServerRelativeUrl).Lists["Shared Documents"].SubFolders["Reports"];
      SPList target = CopyRun.Connect(targetStore.ServerRelativeUrl).Lists["Shared Documents"];

      SPCopyListOperation operation = new SPCopyListOperation();
      operation.CopyListSettings.PreserveIDs = false;
      operation.SourceNode = folder.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = true;
      Assert.True(Accept(operation.Configure));
      CopyRun.Run(operation, "CopyList", folder, target);

      Store.SPList copied = new Store.SPSite(targetStore.Url).RootWeb.Lists["Shared Documents"];
      // The file is found under Reports/2024 in the target library, so the whole folder tree
      // landed under the library's root.
      Assert.Equal(new byte[] { 1, 2, 3 }, copied.RootFolder.Files["Shared Documents/Reports/2024/plan.txt"].OpenBinary());
    }

    [Fact]
    public void Copy_all_list_items_pastes_every_document_of_the_library()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      Store.SPFolder root = sourceStore.RootWeb.Lists["Shared Documents"].RootFolder;
      root.Files.Add("a.txt", new byte[] { 1 });
      root.Files.Add("b.txt", new byte[] { 2 });
      SPList source = CopyRun.Connect(sourceStore.ServerRelativeUrl).Lists["Shared Documents"];
      SPList target = CopyRun.Connect(targetStore.ServerRelativeUrl).Lists["Shared Documents"];

      SPCopySelectedOperation operation = new SPCopySelectedOperation();
      // A single ID of -1 selects every item of the list; the test expects both documents to
      // arrive, though neither was named.
      operation.SelectedItemIDs = new[] { -1 };
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = true;
      Assert.True(Accept(operation.Configure));
      CopyRun.Run(operation, "CopySelected", source, target, operation);

      Store.SPFolder copied = new Store.SPSite(targetStore.Url).RootWeb.Lists["Shared Documents"].RootFolder;
      Assert.Equal(new byte[] { 1 }, copied.Files["a.txt"].OpenBinary());
      Assert.Equal(new byte[] { 2 }, copied.Files["b.txt"].OpenBinary());
    }

    [Fact]
    public void Copy_all_child_lists_pastes_every_list_of_the_site_with_the_options_chosen_once()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      // The sub web "team" is added to the source's XML with its own template and locale 1033, and
      // saved before it is opened through its URL.
      ContentStore.AddWeb(sourceStore.RootWeb.Node, sourceStore.ServerRelativeUrl + "/team", "Team", "STS#1", 1033);
      ContentStore.Save(sourceStore.Doc);
      Store.SPWeb team = new Store.SPSite(sourceStore.Url + "/team").OpenWeb();
      // A custom list with template 100 is added to the sub web, so the web holds a list of items
      // as well as its document library.
      ContentStore.AddList(team.Node, "Inventory", "Lists/Inventory", Store.SPBaseType.GenericList, 100);
      team.Update();
      Store.SPListItem chair = team.Lists["Inventory"].Items.Add();
      chair["Title"] = "Chair";
      chair.Update();
      team.Lists["Shared Documents"].RootFolder.Files.Add("a.txt", new byte[] { 1 });
      SPWeb web = CopyRun.Connect(sourceStore.ServerRelativeUrl).SubWebs["team"];
      SPWeb target = CopyRun.Connect(targetStore.ServerRelativeUrl);

      // As "Paste lists" builds them for several lists: the options asked once, for all.
      SPCopyListOptions choices = null;
      // Every list of the sub web gets its own operation, all pasted into the target's root web.
      foreach (SPList list in web.Lists)
      {
        SPCopyListOperation operation = new SPCopyListOperation();
        operation.SourceNode = list.Location;
        operation.DestinationContainer = target.Location;
        operation.CopyListSettings.IncludeItems = true;
        // The ?? shows the options dialog only for the first list; each later list reuses the same
        // settings object without asking again.
        choices = choices ?? Accept(() => SPCopyListOptions.GetOptions(operation));
        // This replaces the settings set two lines up, so what applies to every list is what
        // GetOptions returned for the first one.
        operation.CopyListSettings = choices;
        CopyRun.Run(operation, "CopyList", list, target);
      }

      Store.SPWeb copied = new Store.SPSite(targetStore.Url).RootWeb;
      // Single() also asserts that exactly one item was copied into Inventory.
      Assert.Equal("Chair", copied.Lists["Inventory"].Items.Cast<Store.SPListItem>().Single()["Title"]);
      Assert.Equal(new byte[] { 1 }, copied.Lists["Shared Documents"].RootFolder.Files["a.txt"].OpenBinary());
    }

    /// <summary>Runs a step while a timer accepts the dialogs it opens, as a user pressing OK would.</summary>
    internal static T Accept<T>(Func<T> step)
    {
      // This is the Windows Forms timer, whose Tick runs on the UI thread. While step blocks
      // inside a modal dialog's ShowDialog, that dialog's message loop keeps the ticks coming, so
      // the dialog can be answered from the same thread.
      using (Timer timer = new Timer())
      {
        timer.Interval = 100;
        timer.Tick += delegate
        {
          // The open forms are copied into an array first, because answering a form closes it, and
          // changing Application.OpenForms during the loop would break the enumeration.
          foreach (Form open in Application.OpenForms.Cast<Form>().Where(form => form.Modal && form.Visible).ToArray())
          {
            // Clicking the AcceptButton runs the dialog's own OK handling; a form without one is
            // closed by setting DialogResult, which ends a modal dialog.
            if (open.AcceptButton != null)
              open.AcceptButton.PerformClick();
            else
              open.DialogResult = DialogResult.OK;
          }
        };
        timer.Start();
        // The step's result is returned inside the using block, so the timer is disposed as soon
        // as the step ends and answers no later dialog.
        return step();
      }
    }
  }
}
