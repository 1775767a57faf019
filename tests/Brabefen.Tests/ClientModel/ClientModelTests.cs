/*
 * Checks the client object model against StandInServer, which serves over a loopback port from the
 * Microsoft.SharePoint store types. The classes covered are SiteContext, SPSite, SPServer, lists,
 * library folders, users, groups, CAML queries and SPLocation XML. The first test instance fills
 * the store once: a site collection with a sub-site, a list of three items with a view, a library
 * folder of two files, a second user and a group. Every test then reads that content through the
 * server's URL. The constructor takes the collection's ServiceHostFixture, so xUnit sets it up
 * before any test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brabefen.SharePoint;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.Tests.Service;
using Admin = Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;
using Xunit;
using Store = Microsoft.SharePoint;

namespace Brabefen.Tests.ClientModel
{
  /// <summary>
  /// The client object model connecting to and reading a site of the stand-in SharePoint server, which runs
  /// in-process on a free loopback port over the stand-in's store (the service host's data folder, so the
  /// extensions service answers for the same machine).
  /// </summary>
  [Collection("SharePoint stand-in")]
  public class ClientModelTests
  {
    private const string SitePath = "/sites/clientom";
    /// <summary>
    /// xUnit makes a new instance for each test, so s_sync and s_filled are static; the lock and
    /// flag let only the first constructor call FillStore, which keeps the site path from being
    /// added twice.
    /// </summary>
    private static readonly object s_sync = new object();
    private static bool s_filled;

    private readonly string m_siteUrl;
    private readonly ICredentials m_credentials = new NetworkCredential("alice", "secret", "DOMAIN");

    public ClientModelTests(ServiceHostFixture host)
    {
      lock (s_sync)
      {
        if (!s_filled)
        {
          FillStore();
          s_filled = true;
        }
      }
      // Every test addresses the filled site collection under the server's root URL.
      m_siteUrl = StandInServer.Url + SitePath;
    }

    /// <summary>A site collection with a sub-site, a custom list with three items and a view, a document
    /// library with a folder of two files, two users and a group.</summary>
    private static void FillStore()
    {
      // The site collection goes into the first web application of the farm's web service, with
      // language 1033, the STS#1 template and the owner account as given.
      Admin.SPWebApplication application = Admin.SPFarm.Local.Services.GetValue<Admin.SPWebService>("").WebApplications.Cast<Admin.SPWebApplication>().First();
      Store.SPSite site = application.Sites.Add(SitePath, "Client OM", "Read by the client model", 1033, "STS#1", "DOMAIN\\alice", "Alice Archer", "alice@example.com");
      // Sub-site, lists, view and group are written straight into the stored XML through
      // ContentStore and take effect on Save.
      XElement root = site.RootWeb.Node;
      ContentStore.AddWeb(root, SitePath + "/team", "Team Site", "STS#1", 1033);
      XElement inventory = ContentStore.AddList(root, "Inventory", "Lists/Inventory", Store.SPBaseType.GenericList, 100);
      ContentStore.AddField(inventory, "Amount", "Number", false, "Amount");
      // The view keeps the Title and Amount fields and filters on Amount greater than 0; the tests
      // read back only its field list.
      inventory.Add(new XElement("View", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", "Stock"), new XAttribute("Hidden", false),
        new XAttribute("Query", "<Where><Gt><FieldRef Name=\"Amount\" /><Value Type=\"Number\">0</Value></Gt></Where>"),
        new XElement("ViewFields", new XElement("FieldRef", new XAttribute("Name", "Title")), new XElement("FieldRef", new XAttribute("Name", "Amount")))));
      ContentStore.AddList(root, "Documents", "Documents", Store.SPBaseType.DocumentLibrary, 101);
      // The group ID is taken from the site's NextGroupID counter, and the counter is advanced so
      // that a later group gets a new ID.
      int group = (int)site.Node.Attribute("NextGroupID");
      site.Node.SetAttributeValue("NextGroupID", group + 1);
      site.Node.Add(new XElement("Group", new XAttribute("ID", group), new XAttribute("Name", "Reviewers")));
      // Saved before the object-model calls below look up the Inventory and Documents lists by
      // name.
      ContentStore.Save(site.Doc);

      // Reopened by its localhost URL so that users, items and files go in through the object
      // model rather than raw XML.
      Store.SPWeb web = new Store.SPSite("http://localhost" + SitePath).OpenWeb();
      web.SiteUsers.Add("DOMAIN\\bob", "bob@example.com", "Bob Baker", "");
      // Added in the order Bolts, Nuts, Washers; the query tests rely on that order, on IDs 1 to
      // 3, and on Nuts being ListItems[1].
      foreach (object[] values in new[] { new object[] { "Bolts", 12.5 }, new object[] { "Nuts", 40.0 }, new object[] { "Washers", 3.0 } })
      {
        Store.SPListItem item = web.Lists["Inventory"].Items.Add();
        item["Title"] = values[0];
        item["Amount"] = values[1];
        item.Update();
      }
      // Both files go into Specs and none into the library root, which is why the library's own
      // item list reads as empty.
      Store.SPFolder specs = web.Lists["Documents"].RootFolder.SubFolders.Add("Specs");
      specs.Files.Add("plan.txt", Encoding.UTF8.GetBytes("the plan"));
      specs.Files.Add("notes.txt", Encoding.UTF8.GetBytes("some notes"));
    }

    [Fact]
    public void Connection_is_valid_for_a_stored_site_only()
    {
      SiteContext context = new SiteContext(m_siteUrl, m_credentials);
      Assert.True(context.CheckConnection());
      Assert.True(context.ConnectionChecked && context.IsValidConnection);
      Assert.Equal("DOMAIN\\alice", context.UserName);
      Assert.Equal("Alice Archer", context.FullUserName);
      // Machine is the loopback address the server listens on, while HostName is the server's root
      // URL without the site path.
      Assert.Equal("127.0.0.1", context.Machine);
      Assert.Equal(StandInServer.Url, context.HostName);

      SiteContext missing = new SiteContext(StandInServer.Url + "/sites/nosuch", m_credentials);
      // A site path that no site collection holds gives false and marks the context as checked but
      // invalid; passing true raises the WebException instead.
      Assert.False(missing.CheckConnection());
      Assert.True(missing.ConnectionChecked && !missing.IsValidConnection);
      Assert.ThrowsAny<WebException>(() => missing.CheckConnection(true));

      // No server answers on the port FreePort gives, so the failure is the framework's connect
      // error instead of a bad site.
      SiteContext unreachable = new SiteContext("http://127.0.0.1:" + StandInServer.FreePort() + SitePath, m_credentials);
      Assert.False(unreachable.CheckConnection());
      WebException failure = Assert.Throws<WebException>(() => unreachable.CheckConnection(true));
      Assert.Equal("Unable to connect to the remote server", failure.Message);
    }

    [Fact]
    public void Tree_read_through_the_client_model_holds_what_the_store_holds()
    {
      SPSite site = new SPSite(new SiteContext(m_siteUrl, m_credentials));
      site.FetchChildren();
      Assert.Equal("Client OM", site.DisplayName);
      Assert.StartsWith("12.", site.SharePointVersion);
      Assert.True(site.SPExtensionsServiceRunning);
      SPWeb team = site.SubWebs["team"];
      Assert.Equal("Team Site", team.DisplayName);
      // A sub-web points back to the same SPSite object, and its SiteContext address is the parent
      // URL plus the web name.
      Assert.Same(site, team.ParentSite);
      Assert.Equal(m_siteUrl + "/team", team.SiteContext.Address);

      SPList inventory = site.Lists["Inventory"];
      Assert.Equal(ListType.GenericList, inventory.BaseType);
      Assert.Equal(ServerTemplate.GenericList, inventory.ServerTemplate);
      // Items come back in insertion order, and Amount comes back as double values.
      Assert.Equal(new[] { "Bolts", "Nuts", "Washers" }, inventory.ListItems.Cast<SPListItem>().Select(i => (string)i["Title"]));
      Assert.Equal(new[] { 12.5, 40.0, 3.0 }, inventory.ListItems.Cast<SPListItem>().Select(i => (double)i["Amount"]));
      Assert.IsType<DateTime>(inventory.ListItems[0]["Modified"]);
      Assert.Equal("Amount", inventory.Fields["Amount"].DisplayName);
      XmlNode view = inventory.Views["Stock"].GetXml();
      // local-name() matches ViewFields whatever namespace the returned view XML uses.
      Assert.Equal(new[] { "Title", "Amount" }, view.SelectNodes("*[local-name()='ViewFields']/*").Cast<XmlNode>().Select(f => f.Attributes["Name"].Value));
      // The fill adds only the Stock view, so All Items is the default view that the list itself
      // carries.
      Assert.Equal("All Items", inventory.DefaultView.Name);

      SPList documents = site.Lists["Documents"];
      Assert.IsType<SPLibrary>(documents);
      // The library lists no items at its root, while the Specs folder node read as an SPList
      // holds the two files; their order is not fixed, so the names are sorted.
      Assert.Equal(0, documents.ListItems.Count);
      IFolder specs = documents.SubFolders["Specs"];
      Assert.IsType<SPLibraryFolder>(specs);
      Assert.Equal(new[] { "notes.txt", "plan.txt" }, ((SPList)specs.Node).ListItems.Cast<SPListItem>().Select(i => (string)i["FileLeafRef"]).OrderBy(n => n));
      Assert.Equal(documents.SiteRelativeAddress + "/Specs", ((SPList)specs.Node).SiteRelativeAddress);

      // Only accounts in DOMAIN are compared; the lookup with a lowercase domain name below shows
      // that user keys match without regard to case.
      Assert.Equal(new[] { "DOMAIN\\alice", "DOMAIN\\bob" }, site.Users.Cast<SPUser>().Select(u => u.LoginName).Where(l => l.StartsWith("DOMAIN")).OrderBy(l => l));
      Assert.Equal("Bob Baker", site.Users["domain\\bob"].Name);
      Assert.Contains("Reviewers", site.Groups.Cast<SPGroup>().Select(g => g.Name));
      // The group is also read raw from UserGroupService, whose first child holds one node per
      // group with a Name attribute.
      XmlNode groups = new UserGroupService(site.SiteContext).GetGroupCollectionFromSite().FirstChild;
      Assert.Contains("Reviewers", groups.ChildNodes.Cast<XmlNode>().Select(g => g.Attributes["Name"].Value));
    }

    [Fact]
    public void Server_root_lists_its_site_collections_languages_and_web_application()
    {
      SPServer server = new SPServer(new SiteContext(StandInServer.Url, m_credentials));
      server.FetchChildren(false);
      Assert.Equal("Client OM", server.Sites[m_siteUrl].DisplayName);
      // Sites is keyed by full URL and holds site collections only, so a sub-site's URL gives
      // null.
      Assert.Null(server.Sites[m_siteUrl + "/team"]);
      Assert.Contains("STS#0", server.Languages["1033"].TemplateArray.Select(t => t.Name));
      Assert.True(server.Languages["1033"].Templates["SPS#0"].IsHidden);
      // The web application's managed paths include "sites", the prefix of SitePath.
      Assert.Contains("sites", server.WebApplications[0].Paths);
    }

    [Fact]
    public void Queries_select_order_and_reach_into_folders()
    {
      SPSite site = new SPSite(new SiteContext(m_siteUrl, m_credentials));
      SPList inventory = site.Lists["Inventory"];
      // Amount below 20, highest first, viewing Title only: Bolts (12.5) then Washers (3.0), with
      // Nuts (40) left out and Amount absent from each item.
      SPListItemCollection cheap = inventory.FetchItems(
        "<Where><Lt><FieldRef Name=\"Amount\" /><Value Type=\"Number\">20</Value></Lt></Where><OrderBy><FieldRef Name=\"Amount\" Ascending=\"FALSE\" /></OrderBy>", "<FieldRef Name=\"Title\" />");
      Assert.Equal(new[] { "Bolts", "Washers" }, cheap.Cast<SPListItem>().Select(i => (string)i["Title"]));
      Assert.Null(cheap[0]["Amount"]);
      // Find returns the position in the result: "washers" matches Washers at 1 when the flag is
      // left off, and gives -1 when it is set to true.
      Assert.Equal(1, cheap.Find(inventory.Fields["Title"], "washers"));
      Assert.Equal(-1, cheap.Find(inventory.Fields["Title"], "washers", true));
      // NotContains "ash" drops Washers and leaves Bolts; after ClearFilters(true) the collection
      // counts three items, and the search from index 1 lands on index 2.
      cheap.AddFilter(new Brabefen.Data.FilterExpression(inventory.Fields["Title"], "ash", Brabefen.Data.FilterOperand.NotContains, "", false));
      Assert.Equal(new[] { "Bolts" }, cheap.Cast<SPListItem>().Select(i => (string)i["Title"]));
      cheap.ClearFilters(true);
      Assert.Equal(3, cheap.Count);
      Assert.Equal(2, cheap.Find(new Brabefen.Data.FilterExpression(inventory.Fields["Title"], "SHER"), 1, true));
      Assert.Equal("Nuts", (string)inventory.FetchItem(inventory.ListItems[1].ID)["Title"]);
      // An ID that no item has gives null, and MaxID is 3 after the three items added in the fill.
      Assert.Null(inventory.FetchItem("999"));
      Assert.Equal(3, inventory.MaxID);

      SPList documents = site.Lists["Documents"];
      // The files sit in Specs, yet the empty query from the library returns both, and an equality
      // on FileLeafRef narrows the result to one.
      Assert.Equal(2, documents.FetchItems("", "<Rec>").Count);
      Assert.Equal(1, documents.FetchItems("<Where><Eq><FieldRef Name=\"FileLeafRef\" /><Value Type=\"File\">plan.txt</Value></Eq></Where>", "<Rec>").Count);

      // The folder's SPLocation is written to XML and loaded into a new SPLocation, whose Node is
      // again the library folder with both files.
      StringBuilder xml = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
      {
        ((SPNode)documents.SubFolders["Specs"].Node).Location.ToXml(writer);
      }
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xml.ToString());
      SPLocation location = new SPLocation();
      location.FromXml(doc.DocumentElement);
      SPNode folder = location.Node;
      Assert.IsType<SPLibraryFolder>(folder);
      Assert.Equal(2, ((SPList)folder).ListItems.Count);
    }
  }
}
