using System;
using System.IO;
using System.Linq;
using System.Net;
using Brabefen.SharePoint;
using Brabefen.Tests.ClientModel;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Admin = Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;
using Xunit;
using Store = Microsoft.SharePoint;

namespace Brabefen.Tests.ViewPoint
{
  /// <summary>A batch of copy operations between nodes of the stand-in SharePoint server, kept as a .bcp file.</summary>
  [Collection("SharePoint stand-in")]
  public class BatchFileTests
  {
    /// <summary>
    /// The host fixture is received but not kept; the test reaches the server only through
    /// StandInServer.Url.
    /// </summary>
    public BatchFileTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Batch_saved_and_opened_again_holds_the_same_operations_nodes_and_options()
    {
      // The first eight of the Guid's 32 hex digits keep each run's site path distinct, for
      // example /sites/batch3f9a0c1d.
      string path = "/sites/batch" + Guid.NewGuid().ToString("N").Substring(0, 8);
      Admin.SPWebApplication application = Admin.SPFarm.Local.Services.GetValue<Admin.SPWebService>("").WebApplications.Cast<Admin.SPWebApplication>().First();
      Store.SPSite store = application.Sites.Add(path, "Batch", "", 1033, "STS#1", "DOMAIN\\alice", "Alice Archer", "alice@example.com");
      ContentStore.AddWeb(store.RootWeb.Node, path + "/team", "Team Site", "STS#1", 1033);
      ContentStore.AddList(store.RootWeb.Node, "Inventory", "Lists/Inventory", Store.SPBaseType.GenericList, 100);
      // The sub-site and the list are added and saved in the store before the client connects, so
      // the name lookups below can find them.
      ContentStore.Save(store.Doc);
      SPSite site = new SPSite(new SiteContext(StandInServer.Url + path, new NetworkCredential("alice", "secret", "DOMAIN")));
      site.FetchChildren();
      SPList list = site.Lists["Inventory"];
      SPWeb team = site.SubWebs["team"];

      // As the explorer's "paste in batch" builds them: a list into the sub-site, the sub-site into the top site.
      SPCopyListOperation copyList = new SPCopyListOperation();
      copyList.SourceNode = list.Location;
      copyList.DestinationContainer = team.Location;
      copyList.CopyListSettings.IncludeItems = false;
      copyList.CopyListSettings.PreserveIDs = false;
      // The list template is picked by its server template number, and the same number is checked
      // after reopening.
      copyList.CopyListSettings.ListTemplate = team.ListTemplates.First(template => (int)template.ServerTemplate == 104);
      SPCopySiteOperation copySite = new SPCopySiteOperation();
      copySite.CopyListSettings.OverWriteExisting = false;
      copySite.SelectedTemplate = team.SiteTemplate;
      copySite.CopyListContent = true;
      // The template mappings use the top site as both source and target.
      copySite.TemplateMappings = new SPTemplateMappingCollection(site, site);
      copySite.SourceNode = team.Location;
      copySite.DestinationContainer = site.Location;

      SPCopyNavigationOperation copyNavigation = new SPCopyNavigationOperation();
      System.Xml.XmlDocument flags = new System.Xml.XmlDocument();
      flags.LoadXml("<CopyOperation><CopyQuickLaunch>False</CopyQuickLaunch><CopySubSiteNavigation>True</CopySubSiteNavigation></CopyOperation>");
      // The navigation flags come from XML: quick launch off, sub-site navigation on. Both values
      // are checked after reopening.
      copyNavigation.ImportSettings(flags.DocumentElement);
      copyNavigation.SourceNode = team.Location;
      copyNavigation.DestinationContainer = site.Location;

      SPCopyListOperationCollection batch = new SPCopyListOperationCollection();
      batch.Add(copyList);
      batch.Add(copySite);
      batch.Add(copyNavigation);
      // A collection holding newly added operations counts as unsaved.
      Assert.True(batch.Dirty);
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bcp");
      try
      {
        // SaveAs must clear Dirty and record the path as FileName.
        batch.SaveAs(file);
        Assert.False(batch.Dirty);
        Assert.Equal(file, batch.FileName);

        SPCopyListOperationCollection opened = new SPCopyListOperationCollection();
        opened.Open(file);
        Assert.False(opened.Dirty);
        Assert.Equal(3, opened.Count);
        Assert.IsType<SPCopyListOperation>(opened[0]);
        SPCopySiteOperation openedSite = Assert.IsType<SPCopySiteOperation>(opened[1]);
        // Locations are compared through the Address of the node each one resolves to. The first
        // source must still resolve to an SPList.
        Assert.Equal(list.Address, Assert.IsAssignableFrom<SPList>(opened[0].SourceNode.Node).Address);
        Assert.Equal(team.Address, opened[0].DestinationContainer.Node.Address);
        Assert.Equal(team.Address, opened[1].SourceNode.Node.Address);
        Assert.Equal(site.Address, opened[1].DestinationContainer.Node.Address);
        Assert.False(opened[0].CopyListSettings.IncludeItems);
        Assert.False(opened[0].CopyListSettings.PreserveIDs);
        Assert.Equal(104, (int)opened[0].CopyListSettings.ListTemplate.ServerTemplate);
        // The navigation job keeps the parts of the navigation it copies.
        SPCopyNavigationOperation openedNavigation = Assert.IsType<SPCopyNavigationOperation>(opened[2]);
        Assert.False(openedNavigation.CopyQuickLaunch);
        Assert.True(openedNavigation.CopySubSiteNavigation);
        Assert.False(openedSite.CopyListSettings.OverWriteExisting);
        Assert.True(openedSite.CopyListContent);
        Assert.Equal(team.SiteTemplate.Name, openedSite.SelectedTemplate.Name);
        // Comparing the whole XML of the original and reopened list and site operations catches
        // any setting the single assertions miss. The navigation operation is checked only through
        // its two flags.
        Assert.Equal(copyList.ToXml(), opened[0].ToXml());
        Assert.Equal(copySite.ToXml(), opened[1].ToXml());

        // Changing one operation's property must mark the whole collection dirty again.
        opened[0].LogFile = "copy.txt";
        Assert.True(opened.Dirty);
      }
      finally
      {
        // The file is deleted in finally, so a failed assertion leaves no .bcp file behind.
        File.Delete(file);
      }
    }
  }
}
