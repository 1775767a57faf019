/*
 * These tests cover pasting a site with its sub-sites onto a web, a site collection onto the
 * server, MySites onto the server in a batch, and a site collection onto a URL that already holds
 * one. The site and site collection tests start from NewSourceSite, set the options the paste
 * handler sets through SiteOperation, and run the copy action's named method.
 * SiteCollectionOperation adds the answers to the creation dialog. The MySites test drives the
 * explorer control itself, with WindowUser answering the dialogs. It collects two queued batch
 * operations and runs the second. The directory fixture's domain supplies the owner logins and the
 * LDAP port.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Brabefen.SharePoint.Widgets;
using Brabefen.Tests.ViewPoint;
using Brabefen.ViewPoint.Widgets;
using Brabefen.SharePoint;
using Brabefen.Tests.ClientModel;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Microsoft.SharePoint.StandIn;
using Admin = Microsoft.SharePoint.Administration;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>Paste site(s) onto a web, site collection(s) and MySites onto a server, run behind the licence check.</summary>
  [Collection("SharePoint stand-in")]
  public class PasteSiteTests : IClassFixture<DirectoryServerFixture>
  {
    /// <summary>
    /// The directory fixture's domain; it prefixes owner logins, and the text after its first colon
    /// is used as the LDAP port, so it must contain a colon.
    /// </summary>
    private readonly string m_domain;

    /// <summary>
    /// xUnit supplies the ServiceHostFixture from the collection and the DirectoryServerFixture
    /// once for this class.
    /// </summary>
    public PasteSiteTests(ServiceHostFixture host, DirectoryServerFixture directory)
    {
      m_domain = directory.Domain;
    }

    [Fact]
    public void Pasting_a_site_with_its_sub_sites_makes_them_under_the_target_with_the_mapped_names_and_the_lists_content()
    {
      Store.SPSite sourceStore;
      SPSite source = NewSourceSite(out sourceStore);
      Store.SPSite targetStore;
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);

      // As "Paste site..." builds it, with sub-sites asked for and the dialog's list and site name mappings.
      SPCopySiteOperation operation = new SPCopySiteOperation();
      // The shared paste options come first, then the options that only the site paste adds.
      SiteOperation(operation, source, target);
      operation.CopyChildren = true;
      operation.CopyPermissions = true;
      operation.CopyNavigationSettings = true;
      // Inventory is renamed to Stock, so the copy must have no Inventory list and must have
      // Widget in Stock.
      operation.ListNameMappings.Add("Inventory", "Stock");
      // The sub-site team must arrive with the URL name crew and the title Crew.
      operation.SubSiteNameMappings.Add("team", new SPCopySiteOperation.SiteRenameValues { NewSiteUrlName = "crew", NewSiteTitle = "Crew" });
      CopyRun.Run(operation, "CopySite", source, target);

      // The copied web is found under the target by the source site collection's last URL segment,
      // so that segment becomes the new sub-site's URL name.
      SPWeb copy = CopyRun.Connect(new Uri(target.Address).AbsolutePath).SubWebs[new Uri(source.Address).Segments.Last()];
      // The web's children are fetched before its Lists and SubWebs are read.
      copy.FetchChildren();
      Assert.Equal("Source", copy.Name);
      Assert.True(new Store.SPSite(copy.Address.Replace(StandInServer.Url, "http://localhost")).OpenWeb().HasUniqueRoleAssignments);
      Assert.Null(copy.Lists["Inventory"]);
      Assert.Equal(new[] { "Widget" }, copy.Lists["Stock"].ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
      SPWeb crew = copy.SubWebs["crew"];
      crew.FetchChildren();
      Assert.Equal("Crew", crew.Name);
      Assert.Equal(new[] { "Kick-off" }, crew.Lists["Announcements"].ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
    }

    [Fact]
    public void Pasting_a_site_collection_onto_the_server_creates_it_with_the_dialogs_settings_and_fills_it()
    {
      Store.SPSite sourceStore;
      SPSite source = NewSourceSite(out sourceStore);
      // The "N" format gives 32 hex digits, and 8 of them make a URL name that no earlier site
      // collection uses.
      string name = "copy" + Guid.NewGuid().ToString("N").Substring(0, 8);
      // A master page is put in the source's gallery; the target gallery must end up with exactly
      // one item whose file is brand.master.
      new Store.SPSite(sourceStore.Url).RootWeb.GetFolder("_catalogs/masterpage").Files.Add("brand.master", System.Text.Encoding.UTF8.GetBytes("<%@ Master %>"));
      SPCopySiteCollectionOperation operation = SiteCollectionOperation(source, name);
      SPCopyList action = CopyRun.Run(operation, "CopySiteCollection", source, operation.TargetServer);

      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
      Assert.Single(new Store.SPSite("http://localhost/sites/" + name).RootWeb.Lists["Master Page Gallery"].Items.Cast<Store.SPListItem>(), item => item.File != null && item.File.Name == "brand.master");
      SPSite copy = CopyRun.Connect("/sites/" + name);
      Assert.Equal("Source", copy.Name);
      // The template is STS#0, the source's template, because SiteCollectionOperation looks up the
      // template by the source's template name.
      Assert.Equal("STS#0", copy.SiteTemplate.Name);
      Assert.Equal(new[] { "Widget" }, copy.Lists["Inventory"].ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
      SPWeb team = copy.SubWebs["team"];
      team.FetchChildren();
      Assert.Equal(new[] { "Kick-off" }, team.Lists["Announcements"].ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
      // The owner login uses the fixture's domain; the display name Alice Smith comes from the
      // directory, and the owner is made site admin.
      Store.SPUser owner = new Store.SPSite("http://localhost/sites/" + name).RootWeb.SiteUsers[m_domain + "\\alice"];
      Assert.Equal("Alice Smith", owner.Name);
      Assert.True(owner.IsSiteAdmin);
    }

    [Fact]
    public void Pasting_MySites_onto_a_server_makes_each_personal_site_under_the_chosen_path_for_its_owner()
    {
      // The site is added to the first web application of the local farm's web service.
      Admin.SPWebApplication application = Admin.SPFarm.Local.Services.GetValue<Admin.SPWebService>("").WebApplications.Cast<Admin.SPWebApplication>().First();
      // bob's personal site uses the SPSPERS#0 template under /personal, titled "My Site".
      Store.SPSite mySite = application.Sites.Add("/personal/bob", "My Site", "", 1033, "SPSPERS#0", "bob", "Bob", "");
      ContentStore.AddList(mySite.RootWeb.Node, "Notes", "Lists/Notes", Store.SPBaseType.GenericList, 100);
      ContentStore.Save(mySite.Doc);
      Add(mySite.RootWeb.Lists["Notes"], "Call Alice");
      // The server's own domain, which a login without one is looked up in: the directory fixture.
      AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapPort", m_domain.Split(':')[1]);
      // The finally block clears the LDAP port again, so later tests do not inherit it.
      try
      {
        // "Copy MySites" on the server in one pane, "Paste MySites in batch..." twice on a second connection to it (the
        // second paste reads the defaults the first saved), each dialog answered with its first language,
        // web application and path.
        using (Form form = new Form())
        {
          ExplorerFullControl full = new ExplorerFullControl();
          form.Controls.Add(full);
          form.Show();
          // An account with no domain, as the server's own directory (the fixture) knows it.
          WindowUser user = new WindowUser { UserName = "alice" };
          // Each AddSite is answered with the server's root URL, giving the two connections the
          // primary and second explorers show.
          user.Answer(StandInServer.Url + "/", () => full.AddSite());
          user.Answer(StandInServer.Url + "/", () => full.AddSite());
          RichExplorerControl primary = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerPrimary").Explorer;
          RichExplorerControl second = CopyRun.Field<ExplorerControlWithDetails>(full, "w_explorerSecond").Explorer;
          user.Click(primary, CopyRun.Field<TreeView>(primary, "w_treeView").Nodes[0], "Copy MySites");
          TreeNode target = CopyRun.Field<TreeView>(second, "w_treeView").Nodes[1];
          user.Click(second, target, "Paste MySites in batch...");
          user.Click(second, target, "Paste MySites in batch...");
          // No messages shown means that neither the copy nor either paste raised an error to the
          // user.
          Assert.Empty(user.Messages);
          SPCopyListOperationCollection batch = CopyRun.Field<BatchCopyControl>(full, "w_batchCopy").CopyOperations;
          Assert.Equal(2, batch.Count);
          SPServer server = (SPServer)((SPTreeNode)target).SPNode;
          // batch[1] is the second paste's operation; CopyMySites runs with the server node as
          // both source and target.
          CopyRun.Run(batch[1], "CopyMySites", server, server);
        }
      }
      finally
      {
        AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapPort", null);
      }

      // The personal site lands at /sites/bob, the chosen path plus the owner's name, and its
      // title is the owner's display name, not "My Site".
      SPSite copy = CopyRun.Connect("/sites/bob");
      Assert.Equal("Bob Jones", copy.Name);
      Assert.Equal("SPSPERS#0", copy.SiteTemplate.Name);
      Assert.Equal(new[] { "Call Alice" }, copy.Lists["Notes"].ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
      Assert.True(new Store.SPSite("http://localhost/sites/bob").RootWeb.SiteUsers["bob"].IsSiteAdmin);
    }

    [Fact]
    public void Pasting_a_site_collection_onto_a_url_where_one_exists_fills_the_existing_one()
    {
      Store.SPSite sourceStore;
      SPSite source = NewSourceSite(out sourceStore);
      Store.SPSite existingStore;
      SPSite existing = CopyRun.NewSite("STS#1", out existingStore);
      // The target URL name is the existing site collection's own last segment, so the paste meets
      // a site collection that is already there.
      SPCopySiteCollectionOperation operation = SiteCollectionOperation(source, new Uri(existing.Address).Segments.Last());
      CopyRun.Run(operation, "CopySiteCollection", source, operation.TargetServer);

      SPSite copy = CopyRun.Connect(existingStore.ServerRelativeUrl);
      // An unchanged ID shows the existing site collection was filled, not deleted and created
      // again.
      Assert.Equal(existingStore.ID, new Store.SPSite(existingStore.Url).ID);
      // The existing title "Job" and template STS#1 stay, and only the source content is added.
      Assert.Equal("Job", copy.Name);
      Assert.Equal("STS#1", copy.SiteTemplate.Name);
      Assert.Equal(new[] { "Widget" }, copy.Lists["Inventory"].ListItems.Cast<SPListItem>().Select(item => (string)item["Title"]));
    }

    /// <summary>"Paste site collection..." on the server node, its dialog answered: path sites/, the URL name, an owner of the domain.</summary>
    private SPCopySiteCollectionOperation SiteCollectionOperation(SPSite source, string sUrlName)
    {
      // The server connection is made with a NetworkCredential for alice in DOMAIN, while the
      // owner set below uses the fixture's domain.
      SPServer server = Server(new NetworkCredential("alice", "secret", "DOMAIN"));
      SPCopySiteCollectionOperation operation = new SPCopySiteCollectionOperation();
      SiteOperation(operation, source, server);
      operation.CopyChildren = true;
      SPCreateSiteCollectionSettings settings = operation.SiteCollectionCreationSettings;
      settings.TargetServer = server;
      settings.Title = source.Name;
      settings.WebApplication = server.WebApplications[0];
      settings.Path = "sites/";
      settings.URL = sUrlName;
      // 1033 is the English (United States) locale ID, and the template is then looked up among
      // that language's templates.
      settings.Language = server.Languages["1033"];
      // Looking the template up by the source's name keeps the copy on the source's template,
      // STS#0 for NewSourceSite.
      settings.Template = settings.Language.Templates[source.SiteTemplate.Name];
      settings.OwnerLogin = m_domain + "\\alice";
      return operation;
    }

    /// <summary>The stand-in server's root, as "Connect to site…" makes it for the server's address.</summary>
    private static SPServer Server(NetworkCredential credential)
    {
      // CheckConnection(true) is called on the new server before it is handed back.
      SPServer server = new SPServer(new SiteContext(StandInServer.Url, credential));
      server.SiteContext.CheckConnection(true);
      return server;
    }

    /// <summary>A site collection "Source" with a list Inventory (one item) and a sub-site team (one announcement).</summary>
    private static SPSite NewSourceSite(out Store.SPSite store)
    {
      CopyRun.NewSite("STS#0", out store);
      // The new site's server-relative path serves both as the parent path for the team sub-site
      // and as the address to connect to at the end.
      string path = store.ServerRelativeUrl;
      store.RootWeb.Node.SetAttributeValue("Title", "Source");
      ContentStore.AddList(store.RootWeb.Node, "Inventory", "Lists/Inventory", Store.SPBaseType.GenericList, 100);
      // The sub-site team uses STS#0, whose Announcements list receives the one item below.
      ContentStore.AddWeb(store.RootWeb.Node, path + "/team", "Team", "STS#0", 1033);
      // The XML is saved before items are added through the Store object model, which reads the
      // lists from the store.
      ContentStore.Save(store.Doc);
      Add(store.RootWeb.Lists["Inventory"], "Widget");
      Add(new Store.SPSite(store.Url + "/team").OpenWeb().Lists["Announcements"], "Kick-off");
      return CopyRun.Connect(path);
    }

    /// <summary>
    /// Adds one item with only a Title and commits it with Update.
    /// </summary>
    private static void Add(Store.SPList list, string sTitle)
    {
      Store.SPListItem item = list.Items.Add();
      item["Title"] = sTitle;
      item.Update();
    }

    /// <summary>The options that the paste handler sets on a site operation (RichExplorerControl.PasteList).</summary>
    private static void SiteOperation(SPCopySiteOperation operation, SPWeb source, SPNode target)
    {
      // Overwriting, versions, views and alerts are all off, and list content is on, so the site
      // tests check only lists, items and site settings.
      operation.CopyListSettings.OverWriteExisting = false;
      operation.CopyListSettings.CopyVersions = false;
      operation.CopyListSettings.ViewOptions.CopyViews = false;
      operation.CopyListSettings.AlertOptions.CopyAlerts = false;
      operation.SelectedTemplate = source.SiteTemplate;
      operation.SelectedSubSiteTemplate = source.SiteTemplate;
      operation.CopyListContent = true;
      // The template mappings pair the source's and the target's site collections, while the
      // source's own template serves for both the site and its sub-sites.
      operation.TemplateMappings = new SPTemplateMappingCollection(source.ParentSite, target.ParentSite);
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
    }
  }
}
