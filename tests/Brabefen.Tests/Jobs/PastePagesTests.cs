/*
 * Each test prepares a source and a target site collection, builds one of the specialised copy
 * operations with the source location and the destination container, and runs the named method of
 * the copy action through CopyRun. It then reads the target back from the store's XML to check the
 * result. Portal listings must become a summary-link web part on a page plus a PortalListingData
 * list. Master page gallery files must arrive byte for byte. The source home page's web parts must
 * replace the target's. Navigation must add the missing top bar links and carry the quick launch
 * flag. AddPart and NavNode build the source and target content.
 */
using System;
using System.IO;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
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
  /// <summary>Paste portal listings, master page gallery, web parts and navigation, run behind the licence check.</summary>
  [Collection("SharePoint stand-in")]
  public class PastePagesTests
  {
    /// <summary>
    /// Taking the ServiceHostFixture makes xUnit supply the collection's shared fixture; nothing
    /// from it is kept.
    /// </summary>
    public PastePagesTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Paste_portal_listings_puts_them_in_a_summary_link_part_and_keeps_a_2003_listings_link()
    {
      Store.SPSite portal, targetStore;
      // The source uses the SPS#0 template, and its listings are written as Listing elements on
      // the root web's XML node.
      CopyRun.NewSite("SPS#0", out portal);
      // One listing is a Site with an absolute URL and the other is a Text listing with a layouts
      // URL; the asserts check that the intranet's title and the layouts URL both appear in the
      // links.
      portal.RootWeb.Node.Add(new XElement("Listing", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", "Intranet"), new XAttribute("Description", "The old intranet"),
        new XAttribute("Url", "http://intranet.example.com/"), new XAttribute("Type", "Site")));
      portal.RootWeb.Node.Add(new XElement("Listing", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", "Holidays"), new XAttribute("Description", "Our holidays"),
        new XAttribute("Url", "/_layouts/txtlstvw.aspx?LstID=42"), new XAttribute("Type", "Text")));
      ContentStore.Save(portal.Doc);
      SPSite source = CopyRun.Connect(portal.ServerRelativeUrl);
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);
      SPCopyPortalListingsOperation operation = new SPCopyPortalListingsOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.CopyPortalListing = true;

      // The action's CopyPortalListing method runs with the source and target sites, and the
      // operation's CopyPortalListing flag is set before the run.
      SPCopyList action = CopyRun.Run(operation, "CopyPortalListing", source, target);

      XElement web = new Store.SPSite(targetStore.Url).RootWeb.Node;
      // The target must end up with exactly one page holding exactly one web part; that part's
      // text is itself XML, which is parsed so the Contains checks search the link markup.
      string links = XElement.Parse(web.Elements("Page").Single().Elements("WebPart").Single().Value).ToString();
      Assert.Contains("Intranet", links);
      Assert.Contains("/_layouts/txtlstvw.aspx?LstID=42", links);
      // Besides the web part, a list titled PortalListingData must exist on the target web.
      Assert.Contains(web.Elements("List"), l => (string)l.Attribute("Title") == "PortalListingData");
      Assert.Equal(2, CopyRun.Field<int>(action, "m_iSuccesses"));
      Assert.Equal(1, CopyRun.Field<int>(action, "m_iFailures"));
    }

    [Fact]
    public void Paste_master_page_gallery_uploads_master_pages_and_page_layouts()
    {
      Store.SPSite sourceStore, targetStore;
      CopyRun.NewSite("STS#1", out sourceStore);
      // A new STS#1 site already has a Master Page Gallery, so the files are added straight into
      // its root folder.
      Store.SPFolder gallery = sourceStore.RootWeb.Lists["Master Page Gallery"].RootFolder;
      gallery.Files.Add("brand.master", Encoding.UTF8.GetBytes("<%@ Master language=\"C#\" %><html>Brand</html>"));
      gallery.Files.Add("welcome.aspx", Encoding.UTF8.GetBytes("<%@ Page language=\"C#\" %>Welcome"));
      SPSite source = CopyRun.Connect(sourceStore.ServerRelativeUrl);
      SPSite target = CopyRun.NewSite("STS#1", out targetStore);
      SPCopyPagesGalleryOperation operation = new SPCopyPagesGalleryOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;

      // CopyPageGallery is also passed the operation itself, after the source and the target.
      SPCopyList action = CopyRun.Run(operation, "CopyPageGallery", source, target, operation);

      Store.SPFileCollection files = new Store.SPSite(targetStore.Url).RootWeb.Lists["Master Page Gallery"].RootFolder.Files;
      // Contents are compared as exact UTF-8 strings, directives included.
      Assert.Equal("<%@ Master language=\"C#\" %><html>Brand</html>", Encoding.UTF8.GetString(files["brand.master"].OpenBinary()));
      Assert.Equal("<%@ Page language=\"C#\" %>Welcome", Encoding.UTF8.GetString(files["welcome.aspx"].OpenBinary()));
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }

    /// <summary>Puts a content editor part on the home page of a web of the store.</summary>
    private static void AddPart(Store.SPWeb web, string sTitle, string sContent)
    {
      // The manager works on default.aspx in shared scope, so the part lands on the home page for
      // all users.
      Store.WebPartPages.SPLimitedWebPartManager manager = web.GetLimitedWebPartManager("default.aspx", PersonalizationScope.Shared);
      string error;
      // The part is imported from v2 web part XML built by concatenation; the title and content
      // are inserted as they are, so any markup in them becomes part of the XML.
      System.Web.UI.WebControls.WebParts.WebPart part = manager.ImportWebPart(XmlReader.Create(new StringReader("<WebPart xmlns=\"http://schemas.microsoft.com/WebPart/v2\"><Title>" + sTitle
        + "</Title><ZoneID>Left</ZoneID><PartOrder>1</PartOrder><IsIncluded>true</IsIncluded><TypeName>Microsoft.SharePoint.WebPartPages.ContentEditorWebPart</TypeName>"
        + "<Content xmlns=\"http://schemas.microsoft.com/WebPart/v2/ContentEditor\">" + sContent + "</Content></WebPart>")), out error);
      // The part goes into the Left zone at index 1.
      manager.AddWebPart(part, "Left", 1);
    }

    [Fact]
    public void Paste_web_parts_replaces_the_home_pages_parts_with_the_sources()
    {
      Store.SPSite sourceStore, targetStore;
      CopyRun.NewSite("STS#1", out sourceStore);
      AddPart(sourceStore.RootWeb, "Welcome", "Hello from the source");
      SPSite source = CopyRun.Connect(sourceStore.ServerRelativeUrl);
      CopyRun.NewSite("STS#1", out targetStore);
      // The target's own part, "Old news", must be gone after the paste, because the final check
      // expects a single part titled Welcome.
      AddPart(targetStore.RootWeb, "Old news", "Gone");
      SPSite target = CopyRun.Connect(targetStore.ServerRelativeUrl);
      SPCopyWebPartPageOperation operation = new SPCopyWebPartPageOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;
      operation.CopyListSettings.IncludeItems = false;

      // CopyWebPartsPage runs first, then CopyWebPartsInPagesFolder is called by name with the
      // same arguments and "pages".
      SPCopyList action = CopyRun.Run(operation, "CopyWebPartsPage", source, target, operation);
      CopyRun.Call(action, "CopyWebPartsInPagesFolder", source, target, operation, "pages");

      // The single page with a single part shows that the target's earlier part was replaced
      // rather than kept beside the new one.
      XElement part = new Store.SPSite(targetStore.Url).RootWeb.Node.Elements("Page").Single().Elements("WebPart").Single();
      Assert.Equal("Welcome", (string)part.Attribute("Title"));
      Assert.Contains("Hello from the source", part.Value);
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }

    private static XElement NavNode(string sName, string sUrl)
    {
      // A link-type navigation node carrying only a name and a URL.
      return new XElement("Node", new XAttribute("Name", sName), new XAttribute("Url", sUrl), new XAttribute("Type", "link"));
    }

    [Fact]
    public void Paste_navigation_adds_the_top_bar_links_the_target_lacks_and_the_quick_launch_setting()
    {
      Store.SPSite sourceStore, targetStore;
      CopyRun.NewSite("STS#1", out sourceStore);
      // The source bar has Partners and Wiki while the target's has only Partners, so Wiki is the
      // one link the target lacks.
      sourceStore.RootWeb.Node.Add(new XElement("TopNavigationBar", NavNode("Partners", "http://partners.example.com/"), NavNode("Wiki", "http://wiki.example.com/")));
      // Only the source sets QuickLaunchEnabled, to false; the target reading false afterwards
      // shows the setting was copied.
      sourceStore.RootWeb.Node.SetAttributeValue("QuickLaunchEnabled", false);
      ContentStore.Save(sourceStore.Doc);
      SPSite source = CopyRun.Connect(sourceStore.ServerRelativeUrl);
      CopyRun.NewSite("STS#1", out targetStore);
      targetStore.RootWeb.Node.Add(new XElement("TopNavigationBar", NavNode("Partners", "http://partners.example.com/")));
      ContentStore.Save(targetStore.Doc);
      SPSite target = CopyRun.Connect(targetStore.ServerRelativeUrl);
      SPCopyNavigationOperation operation = new SPCopyNavigationOperation();
      operation.SourceNode = source.Location;
      operation.DestinationContainer = target.Location;

      SPCopyList action = CopyRun.Run(operation, "CopyNavigation", source, target);

      XElement web = new Store.SPSite(targetStore.Url).RootWeb.Node;
      // Partners must appear once, not twice, and be followed by the added Wiki.
      Assert.Equal(new[] { "Partners", "Wiki" }, web.Element("TopNavigationBar").Elements("Node").Select(n => (string)n.Attribute("Name")));
      Assert.False((bool)web.Attribute("QuickLaunchEnabled"));
      Assert.Equal(0, CopyRun.Field<int>(action, "m_iFailures"));
    }
  }
}
