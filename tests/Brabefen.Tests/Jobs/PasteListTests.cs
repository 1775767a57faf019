/*
 * These tests write source lists straight into the XML-backed content store through the Store
 * alias and then connect to them through the client-side SPSite and SPList model. Each runs the
 * copy action with an operation shaped like PasteList's, then reopens the target from its URL to
 * check what arrived. The first test copies a document library and a generic list into a fresh
 * site collection. It checks the folder, the earlier file version, field values, author and
 * editor, dates, attachment bytes and a view. The second test pastes into an existing list whose
 * Priority field is a Number while the source's is Text, so one of the two items is refused and
 * counted while the other still copies.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Brabefen.SharePoint;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>"Paste list": a library and a custom list copied to another site collection, as PasteList builds
  /// the operation and RunBatch runs it after the licence check.</summary>
  [Collection("SharePoint stand-in")]
  public class PasteListTests
  {
    /// <summary>
    /// Taking the ServiceHostFixture makes xUnit supply the collection's shared fixture to every
    /// test of the class; nothing from it is kept.
    /// </summary>
    public PasteListTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void A_library_and_a_custom_list_arrive_with_folders_versions_metadata_attachments_and_views()
    {
      Store.SPSite source;
      // NewSite's returned client site is dropped here; the client connection is made only after
      // all source content is written.
      CopyRun.NewSite("STS#1", out source);
      // 101 and 100 are the list template numbers, and the asserts at the end check that each copy
      // keeps its number.
      XElement specs = ContentStore.AddList(source.RootWeb.Node, "Specs", "Specs", Store.SPBaseType.DocumentLibrary, 101);
      ContentStore.AddField(specs, "Project", "Text", false, "Project");
      XElement tasks = ContentStore.AddList(source.RootWeb.Node, "Tasks", "Lists/Tasks", Store.SPBaseType.GenericList, 100);
      ContentStore.AddField(tasks, "Priority", "Number", false, "Priority");
      // The view is added as raw XML on the list node; the asserts later check its field order,
      // Title then Priority, and that its query still names Priority.
      tasks.Add(new XElement("View", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", "Urgent"), new XAttribute("Hidden", false),
        new XAttribute("Query", "<Where><Gt><FieldRef Name=\"Priority\" /><Value Type=\"Number\">1</Value></Gt></Where>"),
        new XElement("ViewFields", new XElement("FieldRef", new XAttribute("Name", "Title")), new XElement("FieldRef", new XAttribute("Name", "Priority")))));
      // bob is added on both the source and the target, so the Editor value has the same login on
      // each side; alice is read from SiteUsers below without being added.
      ContentStore.AddUser(source.Doc, "DOMAIN\\bob", "Bob", "bob@example.com", "", false);
      // Save writes the XML document before the Store object model reads the list back on the
      // following lines.
      ContentStore.Save(source.Doc);
      Store.SPUser alice = source.RootWeb.SiteUsers["DOMAIN\\alice"], bob = source.RootWeb.SiteUsers["DOMAIN\\bob"];
      Store.SPList library = source.RootWeb.Lists["Specs"];
      Store.SPFolder drafts = library.RootFolder.SubFolders.Add("Drafts");
      // A second Add of the same name follows, so this first content, "first", together with its
      // Project value "Apollo" is what the copy must keep as the single older version.
      drafts.Files.Add("plan.txt", Encoding.ASCII.GetBytes("first"), alice, alice, new DateTime(2020, 1, 2, 3, 4, 5), new DateTime(2020, 1, 2, 3, 4, 5)).Item["Project"] = "Apollo";
      // This upload is the current content, "second", created by alice at the 2020 date and
      // modified by bob at the 2021 date, and these are the values the copy is checked against.
      Store.SPFile plan = drafts.Files.Add("plan.txt", Encoding.ASCII.GetBytes("second"), alice, bob, new DateTime(2020, 1, 2, 3, 4, 5), new DateTime(2021, 6, 7, 8, 9, 10));
      // The task sets Author, Editor, Created and Modified explicitly and carries one three-byte
      // attachment; Update commits it all at once.
      Store.SPListItem task = source.RootWeb.Lists["Tasks"].Items.Add();
      task["Title"] = "Fix the roof";
      task["Priority"] = 3.0;
      task["Author"] = alice;
      task["Editor"] = bob;
      task["Created"] = new DateTime(2019, 5, 6, 7, 8, 9);
      task["Modified"] = new DateTime(2019, 5, 7, 7, 8, 9);
      task.Attachments.Add("photo.png", new byte[] { 1, 2, 3 });
      task.Update();

      // The client-side view of the source is connected only now, after the files and the task
      // exist.
      SPSite sourceSite = CopyRun.Connect(new Uri(source.Url).AbsolutePath);
      Store.SPSite target;
      SPSite targetSite = CopyRun.NewSite("STS#1", out target);
      ContentStore.AddUser(target.Doc, "DOMAIN\\bob", "Bob", "bob@example.com", "", false);
      ContentStore.Save(target.Doc);
      foreach (string name in new[] { "Specs", "Tasks" })
      {
        // Each list goes through its own Paste-built operation and its own run of CopyList against
        // the target site.
        SPCopyList action = CopyRun.Run(Paste(sourceSite.Lists[name], targetSite), "CopyList", sourceSite.Lists[name], targetSite);
        CopyRun.Call(action, "FlushViewPageTable");
        // m_iFailures is the action's private failure counter, read by name; each list must copy
        // with a count of zero.
        Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
      }

      // A new Store.SPSite opened from the URL reads the target afresh rather than through the
      // handle made before the copy.
      Store.SPWeb copy = new Store.SPSite(target.Url).RootWeb;
      Store.SPList specsCopy = copy.Lists["Specs"];
      Assert.Equal(101, (int)specsCopy.Node.Attribute("Template"));
      Store.SPFile planCopy = copy.GetFile("Specs/Drafts/plan.txt");
      Assert.Equal("second", Encoding.ASCII.GetString(planCopy.OpenBinary()));
      // Exactly one older version means the first upload became a version and the second stayed
      // current.
      Assert.Equal(1, planCopy.Versions.Count);
      Assert.Equal("first", Encoding.ASCII.GetString(planCopy.Versions[0].OpenBinary()));
      Assert.Equal("Apollo", planCopy.Item["Project"]);
      Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), planCopy.Item["Created"]);
      Assert.Equal(new DateTime(2021, 6, 7, 8, 9, 10), planCopy.Item["Modified"]);
      // Only the end of the stored value is compared with the login, so anything the store puts
      // before the login does not matter.
      Assert.EndsWith("DOMAIN\\alice", (string)planCopy.Item["Author"]);
      Assert.EndsWith("DOMAIN\\bob", (string)planCopy.Item["Editor"]);

      Store.SPList tasksCopy = copy.Lists["Tasks"];
      Assert.Equal(100, (int)tasksCopy.Node.Attribute("Template"));
      Assert.Equal("Number", tasksCopy.Fields.GetFieldByInternalName("Priority").TypeAsString);
      Store.SPListItem taskCopy = tasksCopy.Items.Cast<Store.SPListItem>().Single();
      Assert.Equal("Fix the roof", taskCopy["Title"]);
      Assert.Equal(3.0, Convert.ToDouble(taskCopy["Priority"]));
      Assert.Equal(new DateTime(2019, 5, 6, 7, 8, 9), taskCopy["Created"]);
      Assert.Equal(new DateTime(2019, 5, 7, 7, 8, 9), taskCopy["Modified"]);
      Assert.EndsWith("DOMAIN\\alice", (string)taskCopy["Author"]);
      Assert.EndsWith("DOMAIN\\bob", (string)taskCopy["Editor"]);
      Assert.Equal(new[] { "photo.png" }, taskCopy.Attachments.Cast<string>());
      // The copy keeps the attachment's bytes as base64 text in the item's Attachment element.
      Assert.Equal(new byte[] { 1, 2, 3 }, Convert.FromBase64String(taskCopy.Node.Element("Attachment").Value));
      XElement urgent = tasksCopy.Node.Elements("View").Single(view => (string)view.Attribute("Title") == "Urgent");
      Assert.Equal(new[] { "Title", "Priority" }, urgent.Element("ViewFields").Elements().Select(field => (string)field.Attribute("Name")));
      Assert.Contains("Priority", (string)urgent.Attribute("Query"));
    }

    [Fact]
    public void Into_a_list_of_that_name_an_item_the_target_refuses_is_counted_and_the_copy_goes_on()
    {
      Store.SPSite source, target;
      CopyRun.NewSite("STS#1", out source);
      // The source's Priority field is Text while the target's is Number, so only a value that
      // reads as a number can go into the target.
      ContentStore.AddField(ContentStore.AddList(source.RootWeb.Node, "Tasks", "Lists/Tasks", Store.SPBaseType.GenericList, 100), "Priority", "Text", false, "Priority");
      ContentStore.Save(source.Doc);
      // "high" cannot become a Number and "3" can, giving one item to refuse and one to accept.
      foreach (string priority in new[] { "high", "3" })
      {
        Store.SPListItem task = source.RootWeb.Lists["Tasks"].Items.Add();
        task["Title"] = "Task " + priority;
        task["Priority"] = priority;
        task.Update();
      }
      CopyRun.NewSite("STS#1", out target);
      ContentStore.AddField(ContentStore.AddList(target.RootWeb.Node, "Tasks", "Lists/Tasks", Store.SPBaseType.GenericList, 100), "Priority", "Number", false, "Priority");
      ContentStore.Save(target.Doc);
      SPSite targetSite = CopyRun.Connect(new Uri(target.Url).AbsolutePath);
      SPList tasks = CopyRun.Connect(new Uri(source.Url).AbsolutePath).Lists["Tasks"];

      SPCopyListOperation operation = Paste(tasks, targetSite);
      // With overwriting off, the existing target list with its Number field is kept and filled
      // rather than replaced by the source's list.
      operation.CopyListSettings.OverWriteExisting = false; // "Preserve existing lists"
      SPCopyList action = CopyRun.Run(operation, "CopyList", tasks, targetSite);

      // Expected counts: one failure for "Task high" and one success for "Task 3", which lands as
      // the number 3.0.
      Assert.Equal(1, CopyRun.Field<int>(action, "m_iFailures"));
      Assert.Equal(1, CopyRun.Field<int>(action, "m_iSuccesses"));
      Store.SPListItem copied = new Store.SPSite(target.Url).RootWeb.Lists["Tasks"].Items.Cast<Store.SPListItem>().Single();
      Assert.Equal("Task 3", copied["Title"]);
      Assert.Equal(3.0, copied["Priority"]);
    }

    /// <summary>The operation as PasteList builds it for a list pasted onto a web, with the options dialog's
    /// defaults and versions and views chosen.</summary>
    private static SPCopyListOperation Paste(SPList list, SPWeb target)
    {
      SPCopyListOperation operation = new SPCopyListOperation();
      // Only document libraries turn PreserveIDs off; every other list type keeps the operation's
      // default.
      if (list.BaseType == ListType.DocumentLibrary)
        operation.CopyListSettings.PreserveIDs = false;
      operation.SourceNode = list.Location;
      operation.DestinationContainer = target.Location;
      // Items, versions and views are all switched on, which is what lets the first test check the
      // version history and the Urgent view.
      operation.CopyListSettings.IncludeItems = true;
      operation.CopyListSettings.CopyVersions = true;
      operation.CopyListSettings.ViewOptions.CopyViews = true;
      return operation;
    }
  }
}
