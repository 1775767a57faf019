/*
 * Runs the tree's edit actions against a new site and checks what each one leaves behind: link
 * checking, navigation settings, find and replace, publishing and export. Each test seeds the site
 * through the Store objects and ContentStore, builds the action, and sets through CopyRun.Set the
 * fields its dialog would fill. It then runs RunBatch or calls single steps by name with
 * CopyRun.Call. CheckLinks repeats the link check's run by hand so that its XML result and its log
 * can be read. Answer works dialogs through a timer, noting the caption of each message box it
 * closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Brabefen.Logging;
using Brabefen.SharePoint;
using Brabefen.Tests.ClientModel;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>The tree's edit actions (check links, navigation settings, replace, publish, export), each built as
  /// its menu handler builds it, with its dialog's default options, and run from the point after any licence check.</summary>
  [Collection("SharePoint stand-in")]
  public class SiteActionsTests
  {
    public SiteActionsTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Check_links_follows_the_links_of_a_site_and_of_a_list_and_reports_the_broken_one()
    {
      Store.SPSite store;
      SPSite site = CopyRun.NewSite("STS#0", out store);
      // Template 119 makes a document library for wiki pages, and the Note column WikiField holds
      // each page's HTML.
      XElement wiki = ContentStore.AddList(store.RootWeb.Node, "Wiki Pages", "Wiki Pages", Store.SPBaseType.DocumentLibrary, 119);
      ContentStore.AddField(wiki, "WikiField", "Note", false, "Wiki Content");
      ContentStore.Save(store.Doc);
      store.RootWeb.GetFolder("Shared Documents").Files.Add("plan.txt", Encoding.UTF8.GetBytes("plan"));
      // The link base is the library's absolute address with the space encoded as %20.
      string docs = site.Address.TrimEnd('/') + "/Shared%20Documents/";
      Store.SPListItem page = store.RootWeb.GetFolder("Wiki Pages").Files.Add("Home.aspx", new byte[0]).Item;
      // The page links to plan.txt, which exists, and to gone.txt, which was never created, so
      // exactly one link should pass and one fail.
      page["WikiField"] = "<p>See <a href=\"" + docs + "plan.txt\">the plan</a> and <a href=\"" + docs + "gone.txt\">the old one</a>.</p>";
      page.Update();

      site = CopyRun.Connect(store.ServerRelativeUrl);
      // The site is checked recursively and the list is not, but the only links are in this list,
      // so both runs expect the same totals.
      foreach (SPNode node in new SPNode[] { site, site.Lists["Wiki Pages"] })
      {
        string log;
        XDocument result = CheckLinks(node, out log);
        Assert.Contains("1 succeeded, 1 failed", log);
        XElement failures = result.Root.Element("Summary").Element("Failures");
        Assert.Equal("1", (string)failures.Attribute("Total"));
        Assert.Equal(docs + "gone.txt", (string)failures.Element("Item").Attribute("TargetUrl"));
        Assert.Equal("1", (string)result.Root.Element("Summary").Element("Successes").Attribute("Total"));
      }

      // A hyperlink column's links: one to a document there, one to a document gone, one to a host that does not answer,
      // and one to the document there given from the server's root.
      XElement links = ContentStore.AddList(store.RootWeb.Node, "Links", "Lists/Links", Store.SPBaseType.GenericList, 100);
      ContentStore.AddField(links, "Ref", "URL", false, "Reference");
      ContentStore.Save(store.Doc);
      string nowhere = "http://127.0.0.1:" + StandInServer.FreePort() + "/x.txt";
      // The fourth link is server-relative, without a host; it is expected to resolve against the
      // site's server and pass. That gives 2 passes (plan.txt twice) and 2 failures (lost.txt and
      // the silent host).
      foreach (string link in new[] { docs + "plan.txt", docs + "lost.txt", nowhere, store.ServerRelativeUrl + "/Shared Documents/plan.txt" })
      {
        Store.SPListItem item = store.RootWeb.Lists["Links"].Items.Add();
        // A hyperlink column's value is stored as "url, description".
        item["Ref"] = link + ", a link";
        item.Update();
      }

      site = CopyRun.Connect(store.ServerRelativeUrl);
      string linkLog;
      XDocument linkResult = CheckLinks(site.Lists["Links"], out linkLog);
      Assert.Contains("2 succeeded, 2 failed", linkLog);
      // Both lists of failed URLs are sorted, since the order in which failures are written is not
      // relied on.
      Assert.Equal(new[] { docs + "lost.txt", nowhere }.OrderBy(u => u), linkResult.Root.Element("Summary").Element("Failures").Elements("Item").Select(i => (string)i.Attribute("TargetUrl")).OrderBy(u => u));
    }

    [Fact]
    public void Change_navigation_settings_sets_quick_launch_tree_view_and_top_bar_of_the_web()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#0", out store);
      ContentStore.AddWeb(store.RootWeb.Node, store.ServerRelativeUrl + "/team", "Team", "STS#1", 1033);
      ContentStore.Save(store.Doc);
      SPSite site = CopyRun.Connect(store.ServerRelativeUrl);
      site.CheckSPExtensionsService();

      SPNavSettingsChange action = new SPNavSettingsChange();
      action.TargetWeb = site.SubWebs["team"];
      // As the dialog writes them back on OK: the web's settings, with its boxes changed.
      CopyRun.Set(action, "m_changeQuicklaunch", true);
      CopyRun.Set(action, "m_changeTopNavBar", true);
      CopyRun.Set(action, "m_quicklaunchEnabled", false);
      CopyRun.Set(action, "m_treeviewEnabled", true);
      CopyRun.Set(action, "m_inheritTopNavBar", false);
      CopyRun.Set(action, "m_currentNavigationType", SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.ShowSiblings);
      Assert.True(action.Initialize());
      // SetSettings is called directly after Initialize, on the sub web whose settings were given.
      CopyRun.Call(action, "SetSettings", action.TargetWeb);

      SPWeb team = CopyRun.Connect(store.ServerRelativeUrl).SubWebs["team"];
      Assert.False(team.QuickLaunchEnabled);
      Assert.True(team.TreeViewEnabled);
      Assert.False(team.InheritsNavigation);
      Assert.Equal(SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.ShowSiblings, team.CurrentNavigationSettings.NavigationInheritance);

      // Set on the root site and pushed to its sub sites: the sub site inherits the top bar again.
      SPNavSettingsChange fromRoot = new SPNavSettingsChange();
      fromRoot.TargetWeb = CopyRun.Connect(store.ServerRelativeUrl);
      fromRoot.TargetWeb.ParentSite.CheckSPExtensionsService();
      CopyRun.Set(fromRoot, "m_changeTopNavBar", true);
      CopyRun.Set(fromRoot, "m_inheritTopNavBar", true);
      CopyRun.Set(fromRoot, "m_pushToSubWebs", true);
      Assert.True(fromRoot.Initialize());
      // PushToSubSite is called for the team web only, and the check that follows reads whether
      // that web inherits the top bar again.
      CopyRun.Call(fromRoot, "PushToSubSite", fromRoot.TargetWeb.SubWebs["team"]);
      Assert.True(CopyRun.Connect(store.ServerRelativeUrl).SubWebs["team"].InheritsNavigation);
    }

    [Fact]
    public void Replace_within_field_changes_the_column_of_the_selected_items_only()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#0", out store);
      foreach (string title in new[] { "Picnic on Friday", "Picnic on Monday" })
      {
        Store.SPListItem item = store.RootWeb.Lists["Announcements"].Items.Add();
        item["Title"] = title;
        item.Update();
      }

      SPList list = CopyRun.Connect(store.ServerRelativeUrl).Lists["Announcements"];
      SPSearchAndReplaceAction action = new SPSearchAndReplaceAction(list);
      // As the items view asks: the second item selected, its column given.
      action.SelectedIndices = new[] { 2 };
      bool bConfigured = false;
      // The dialog's text boxes and OK button are its private fields, filled and clicked by name.
      Answer(() => bConfigured = action.Configure(list.Fields["Title"]), dialog =>
      {
        CopyRun.Field<TextBox>(dialog, "w_txtFindValue").Text = "Picnic";
        CopyRun.Field<TextBox>(dialog, "w_txtReplaceValue").Text = "Party";
        CopyRun.Field<Button>(dialog, "w_btnOk").PerformClick();
      });
      Assert.True(bConfigured);
      action.RunBatch();

      SPList after = CopyRun.Connect(store.ServerRelativeUrl).Lists["Announcements"];
      Assert.Equal(new[] { "Picnic on Friday", "Party on Monday" }, after.ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
    }

    [Fact]
    public void Replace_dialog_with_an_empty_search_text_says_so_and_stays_open()
    {
      Store.SPSite store;
      SPSite site = CopyRun.NewSite("STS#0", out store);
      SPSearchAndReplaceAction action = new SPSearchAndReplaceAction(site.Lists["Announcements"]);
      // bConfigured starts true, so the final assertion shows that Configure returned false and
      // not only that it never set the flag.
      bool bConfigured = true, bClicked = false, bOpenAfterwards = false;
      List<string> boxes = Answer(() => bConfigured = action.Configure(), dialog =>
      {
        if (!bClicked)
        {
          bClicked = true;
          // Clicked after the tick, so that the timer answers the message box it opens.
          dialog.BeginInvoke((MethodInvoker)CopyRun.Field<Button>(dialog, "w_btnOk").PerformClick);
          return;
        }
        // On the next tick the dialog still has DialogResult None, so it stayed open after the
        // error box; setting Cancel then closes it.
        bOpenAfterwards = dialog.DialogResult == DialogResult.None;
        dialog.DialogResult = DialogResult.Cancel;
      });
      // Exactly one message box, with the caption "Error", must have been shown.
      Assert.Equal(new[] { "Error" }, boxes);
      Assert.True(bOpenAfterwards);
      Assert.False(bConfigured);
    }

    [Fact]
    public void Publish_documents_checks_in_publishes_and_approves_the_documents_of_the_library()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#0", out store);
      Store.SPList docs = store.RootWeb.Lists["Shared Documents"];
      docs.EnableMinorVersions = true;
      docs.EnableModeration = true;
      docs.Update();
      // With minor versions and moderation on and the file checked out, the action has to check
      // the file in, publish it as major version 1.0 and approve it, as the checks below expect.
      docs.RootFolder.Files.Add("plan.txt", Encoding.UTF8.GetBytes("plan")).CheckOut();

      SPUpdateWorkflowAction action = new SPUpdateWorkflowAction(CopyRun.Connect(store.ServerRelativeUrl).Lists["Shared Documents"]);
      // The approval comment that the dialog holds, with characters that XML escapes.
      ((SPUpdateWorkflowDialog)CopyRun.Call(action, "get_ConfigDialog")).Settings.ApproveComment = "R&D <ok>";
      action.RunBatch();

      Store.SPFile file = new Store.SPSite(store.Url).RootWeb.GetFile("Shared Documents/plan.txt");
      Assert.Equal(Store.SPFile.SPCheckOutStatus.None, file.CheckOutStatus);
      Assert.Equal("1.0", file.UIVersionLabel);
      Assert.Equal(0, file.Item["_ModerationStatus"]);
      // The comment is read back unchanged, so the characters escaped in XML on the way out were
      // unescaped again.
      Assert.Equal("R&D <ok>", file.Item["_ModerationComments"]);
    }

    [Fact]
    public void Export_writes_the_folders_and_documents_of_a_library_under_the_folder_chosen()
    {
      Store.SPSite store;
      CopyRun.NewSite("STS#0", out store);
      Store.SPList docs = store.RootWeb.Lists["Shared Documents"];
      docs.RootFolder.Files.Add("plan.txt", Encoding.UTF8.GetBytes("plan"));
      // The folder is made through the list's items with the Folder type, and june.txt is then
      // added inside it.
      docs.Items.Add(docs.RootFolder.ServerRelativeUrl, Store.SPFileSystemObjectType.Folder, "Reports").Update();
      store.RootWeb.GetFolder("Shared Documents/Reports").Files.Add("june.txt", Encoding.UTF8.GetBytes("june"));
      string target = Path.Combine(Path.GetTempPath(), "export" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(target);

      SPExportLibraryToFile action = new SPExportLibraryToFile(CopyRun.Connect(store.ServerRelativeUrl).Lists["Shared Documents"]);
      // The export target is given as the field the folder chooser would fill.
      CopyRun.Set(action, "m_sTargetAddress", target);
      action.RunBatch();

      string library = Path.Combine(target, "Shared Documents");
      Assert.Equal("plan", File.ReadAllText(Path.Combine(library, "plan.txt")));
      Assert.Equal("june", File.ReadAllText(Path.Combine(library, "Reports", "june.txt")));
      XDocument listed = XDocument.Load(Path.Combine(library, "Reports", "Reports.xml"));
      // The listing written for each folder records, in ML_ExportedPath, where each of its
      // documents was written on disk.
      Assert.Equal(Path.Combine(library, "Reports", "june.txt"), (string)listed.Root.Element("ListItem").Attribute("ML_ExportedPath"));
      Directory.Delete(target, true);
    }

    /// <summary>Runs what SPLinkCheck.RunBatch runs after its licence check, with the options SPLinkCheckOption
    /// gives by default (recursive on a site, not on a list), and reads its XML result and its log.</summary>
    private static XDocument CheckLinks(SPNode node, out string log)
    {
      // CheckLinks does by hand what the action's run does, so the XML file and the log path are
      // known to the test.
      SPLinkCheck action = new SPLinkCheck();
      action.SourceNode = node;
      // Lists are checked non-recursively, the same default as the options dialog; sites keep the
      // recursive default.
      if (node is SPList)
        CopyRun.Set(action, "m_bIsRecursive", false);
      Assert.True(action.Initialize());
      CopyRun.Call(action, "FireBatchStarted");
      // Both result lists are set before testing starts, since the test steps add each checked
      // link to one of them.
      CopyRun.Set(action, "m_FailedItemList", new System.Collections.ArrayList());
      CopyRun.Set(action, "m_SuccessfulItemList", new System.Collections.ArrayList());
      string file = Path.Combine(action.SaveLocation, Guid.NewGuid().ToString("N") + ".xml");
      // The result is written as UTF-16, and XDocument.Load reads it back from the encoding in the
      // file.
      using (XmlTextWriter writer = new XmlTextWriter(file, Encoding.Unicode))
      {
        writer.WriteStartElement("Result");
        // TestLists takes a collection, so the single list is wrapped in a one-element
        // SPListCollection.
        if (node is SPList)
          CopyRun.Call(action, "TestLists", new SPListCollection(new SPList[] { (SPList)node }), writer);
        else
          CopyRun.Call(action, "TestSite", node, writer);
        // The summary is written inside the Result element, which is where the Summary element is
        // read from.
        CopyRun.Call(action, "PrintSummary", writer);
        writer.WriteEndElement();
      }
      CopyRun.Call(action, "FireBatchFinished");
      CopyRun.Call(action, "Finalize_");
      // The log is read only after FireBatchFinished and Finalize_, so it already holds the totals
      // line that the tests look for.
      log = File.ReadAllText(CopyRun.Field<ActionLogger>(action, "m_logger").LogFilePath);
      return XDocument.Load(file);
    }

    /// <summary>Runs an action while a timer answers the topmost modal dialog it opens: a message box is noted
    /// (its caption) and closed, any other dialog is handed to answer.</summary>
    private static List<string> Answer(System.Action action, Action<Form> answer)
    {
      List<string> boxes = new List<string>();
      using (Timer timer = new Timer())
      {
        timer.Interval = 100;
        timer.Tick += delegate
        {
          // LastOrDefault takes the modal form opened last, so a message box shown over a dialog
          // is answered before the dialog under it.
          Form open = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal && form.Visible);
          // Message boxes are told apart by their type name; their caption is kept and OK is set
          // to close them.
          if (open != null && open.GetType().Name.Contains("MessageBox"))
          {
            boxes.Add(open.Text);
            open.DialogResult = DialogResult.OK;
          }
          else if (open != null)
            answer(open);
        };
        timer.Start();
        action();
      }
      // The captions come back in the order the boxes were shown.
      return boxes;
    }
  }
}
