/*
 * Each test creates two STS#0 site collections, writes source content through the Store object
 * model, connects to the matching list or web through the client model, configures a copy
 * operation and runs the action's named method. The views test checks that a custom view arrives
 * with its field order and query. The list alerts test checks that the list's alert and its item
 * alerts arrive while an item alert of another list does not. The site alerts test checks that
 * each list's alert reaches the list of the same name. AddAlert makes list or item alerts for
 * alice, and Alerts reads the target's alert titles, marking any alert whose list differs from the
 * one its title names.
 */
using System.Linq;
using System.Xml.Linq;
using Brabefen.SharePoint;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>A list's views, and the alerts of a list or of a site, pasted into another site collection, as the
  /// tree's paste entries build them, run behind the licence check.</summary>
  [Collection("SharePoint stand-in")]
  public class PasteViewsAlertsTests
  {
    /// <summary>
    /// Taking the ServiceHostFixture makes xUnit supply the collection's shared fixture; nothing
    /// from it is kept.
    /// </summary>
    public PasteViewsAlertsTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Paste_views_adds_the_lists_views_with_their_fields_and_query()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      Store.SPList announcements = sourceStore.RootWeb.Lists["Announcements"];
      // The view's query orders by Modified, newest first, and the target's copy must still name
      // Modified in its query.
      announcements.Node.Add(new XElement("View", new XAttribute("ID", System.Guid.NewGuid()), new XAttribute("Title", "Recent"), new XAttribute("Hidden", false),
        new XAttribute("Query", "<OrderBy><FieldRef Name=\"Modified\" Ascending=\"FALSE\" /></OrderBy>"),
        new XElement("ViewFields", new XElement("FieldRef", new XAttribute("Name", "Title")), new XElement("FieldRef", new XAttribute("Name", "Modified")))));
      // Update writes the view added to the list's XML node before the client model connects.
      announcements.Update();
      SPList source = CopyRun.Connect(sourceStore.ServerRelativeUrl).Lists["Announcements"];
      SPList target = CopyRun.Connect(targetStore.ServerRelativeUrl).Lists["Announcements"];

      SPCopyViewsOperation operation = new SPCopyViewsOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = true;
      // Configure is run through PasteItemsTests.Accept here and must report true before the run.
      Assert.True(PasteItemsTests.Accept(operation.Configure));
      CopyRun.Run(operation, "CopyViews", source, target);

      XElement view = new Store.SPSite(targetStore.Url).RootWeb.Lists["Announcements"].Node.Elements("View").Single(v => (string)v.Attribute("Title") == "Recent");
      Assert.Equal(new[] { "Title", "Modified" }, view.Element("ViewFields").Elements().Select(f => (string)f.Attribute("Name")).ToArray());
      Assert.Contains("Modified", (string)view.Attribute("Query"));
    }

    [Fact]
    public void Paste_alerts_of_a_list_adds_them_to_the_target_list_through_the_extensions_service()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      // With no item title this is a whole-list alert.
      AddAlert(sourceStore.RootWeb, "Announcements", "Announcements: Changes");
      // An item alert of the list, and one of another list of the web, which the query for the target's items leaves out.
      AddAlert(sourceStore.RootWeb, "Announcements", "Announcements: Launch", "Launch");
      // This item alert belongs to Team Discussion, not Announcements, so it must not reach the
      // target list.
      AddAlert(sourceStore.RootWeb, "Team Discussion", "Team Discussion: Launch", "Launch");
      // The target list is given its own Launch item, matching the title of the item alert above.
      Store.SPListItem launch = targetStore.RootWeb.Lists["Announcements"].Items.Add();
      launch["Title"] = "Launch";
      launch.Update();
      SPList source = CopyRun.Connect(sourceStore.ServerRelativeUrl).Lists["Announcements"];
      SPList target = CopyRun.Connect(targetStore.ServerRelativeUrl).Lists["Announcements"];

      SPCopyAlertsOperation operation = new SPCopyAlertsOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = true;
      // Here Configure is called directly, and it is the run that goes through Accept.
      Assert.True(operation.Configure());
      // The list path asks to confirm that users will be notified.
      PasteItemsTests.Accept(() => CopyRun.Run(operation, "CopyAlerts", source, target, true));

      // Only the two Announcements alerts arrive, in this order, and neither carries the
      // wrong-list mark.
      Assert.Equal(new[] { "Announcements: Changes", "Announcements: Launch" }, Alerts(targetStore));
    }

    [Fact]
    public void Paste_alerts_of_a_site_adds_every_lists_alerts_to_the_matching_lists()
    {
      CopyRun.NewSite("STS#0", out Store.SPSite sourceStore);
      CopyRun.NewSite("STS#0", out Store.SPSite targetStore);
      AddAlert(sourceStore.RootWeb, "Announcements", "Announcements: Changes");
      AddAlert(sourceStore.RootWeb, "Shared Documents", "Shared Documents: New files");
      SPWeb source = CopyRun.Connect(sourceStore.ServerRelativeUrl);
      SPWeb target = CopyRun.Connect(targetStore.ServerRelativeUrl);

      SPCopyAlertsOperation operation = new SPCopyAlertsOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = true;
      Assert.True(PasteItemsTests.Accept(operation.Configure));
      // The alert options' Recursive flag is passed to CopyAlerts, followed by true.
      CopyRun.Run(operation, "CopyAlerts", source, target, operation.CopyListSettings.AlertOptions.Recursive, true);

      // The titles are sorted before comparing, so the order in which the lists were visited does
      // not matter.
      Assert.Equal(new[] { "Announcements: Changes", "Shared Documents: New files" }, Alerts(targetStore).OrderBy(t => t).ToArray());
    }

    private static void AddAlert(Store.SPWeb web, string sList, string sTitle, string sItemTitle = null)
    {
      // Every alert is made for alice; a null item title gives a list alert, and any other value
      // creates an item of that title in the list and alerts on it.
      Store.SPAlert alert = web.Alerts.Add();
      alert.Title = sTitle;
      alert.User = web.SiteUsers["DOMAIN\\alice"];
      alert.List = web.Lists[sList];
      alert.AlertType = sItemTitle == null ? Store.SPAlertType.List : Store.SPAlertType.Item;
      if (sItemTitle != null)
      {
        Store.SPListItem item = web.Lists[sList].Items.Add();
        item["Title"] = sItemTitle;
        item.Update();
        alert.Item = item;
      }
      alert.Update();
    }

    private static string[] Alerts(Store.SPSite store)
    {
      // The text before the first colon of each title must equal the alert's list title;
      // "Announcements: Changes" on Announcements stays as it is, and on any other list it gets "
      // (wrong list)" appended.
      Store.SPWeb web = new Store.SPSite(store.Url).RootWeb;
      return web.Alerts.Cast<Store.SPAlert>().Select(alert => alert.Title + (alert.List.Title == alert.Title.Split(':')[0] ? "" : " (wrong list)")).ToArray();
    }
  }
}
