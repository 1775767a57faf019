/*
 * Exercises the site-level client model against StandInServer: party and template mappings,
 * sub-site creation, settings and navigation, web parts, area listings, site comparison, user
 * profiles and gallery copies. Each test makes its own site collections through NewSite, so no
 * test sees another's changes. Changes go through the client classes and are checked in one of two
 * ways: by reading the stored XML through StoredWeb, or by connecting again with a new SPSite so
 * that nothing held by the first client object is what is asserted. Raw store calls seed data the
 * client cannot create, such as role assignments, gallery files or profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brabefen.SharePoint;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.RPC.WebServices.Areas;
using Brabefen.Tests.Service;
using Admin = Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;
using Xunit;
using Store = Microsoft.SharePoint;

namespace Brabefen.Tests.ClientModel
{
  /// <summary>
  /// The site-level client model (permissions, sub-sites, settings, navigation, web parts, templates, portal
  /// areas) against the stand-in SharePoint server, run in-process over the service host's store.
  /// </summary>
  [Collection("SharePoint stand-in")]
  public class SiteTests
  {
    /// <summary>
    /// Static, so it keeps growing across the instances xUnit creates; it is not locked, and it
    /// relies on the collection running its tests one at a time.
    /// </summary>
    private static int s_sites;

    private readonly ICredentials m_credentials = new NetworkCredential("alice", "secret", "DOMAIN");

    /// <summary>
    /// Takes the fixture only so that xUnit sets up the collection's host before these tests; the
    /// body needs nothing from it.
    /// </summary>
    public SiteTests(ServiceHostFixture host)
    {
    }

    /// <summary>A new site collection of the store (Alice its owner, Bob a user, a group Editors); its server-relative path.</summary>
    private static string NewSite(string name, string template)
    {
      // The counter is shared by all names, so the first call of a run with "source" gives
      // /sites/source1 and the next call with "target" gives /sites/target2.
      string path = "/sites/" + name + ++s_sites;
      Admin.SPWebApplication application = Admin.SPFarm.Local.Services.GetValue<Admin.SPWebService>("").WebApplications.Cast<Admin.SPWebApplication>().First();
      Store.SPSite site = application.Sites.Add(path, name, "", 1033, template, "DOMAIN\\alice", "Alice Archer", "alice@example.com");
      // The group ID is taken from the site's NextGroupID counter, which is advanced before the
      // Editors group element is added.
      int group = (int)site.Node.Attribute("NextGroupID");
      site.Node.SetAttributeValue("NextGroupID", group + 1);
      site.Node.Add(new XElement("Group", new XAttribute("ID", group), new XAttribute("Name", "Editors")));
      // Saved before the site is reopened by URL to add the second user through the object model.
      ContentStore.Save(site.Doc);
      new Store.SPSite("http://localhost" + path).OpenWeb().SiteUsers.Add("DOMAIN\\bob", "bob@example.com", "Bob Baker", "");
      return path;
    }

    private SPSite Connect(string path)
    {
      return new SPSite(new SiteContext(StandInServer.Url + path, m_credentials));
    }

    /// <summary>
    /// Reads the stored root web node directly, bypassing the client, so assertions see what was
    /// persisted.
    /// </summary>
    private static XElement StoredWeb(string path)
    {
      return new Store.SPSite("http://localhost" + path).OpenWeb().Node;
    }

    [Fact]
    public void Party_mapping_from_a_source_site_gives_its_users_and_groups_the_target_roles_of_the_same_name()
    {
      string sourcePath = NewSite("source", "STS#1");
      string targetPath = NewSite("target", "STS#1");
      XElement sourceWeb = StoredWeb(sourcePath);
      // Role assignments are seeded straight into the source web's XML: the second user gets
      // Design and the Editors group gets Contribute.
      sourceWeb.Add(new XElement("RoleAssignment", new XAttribute("Member", "DOMAIN\\bob"), new XAttribute("Role", "Design")),
        new XElement("RoleAssignment", new XAttribute("Member", "Editors"), new XAttribute("Role", "Contribute")));
      ContentStore.Save(sourceWeb.Document);
      SPSite source = Connect(sourcePath);
      SPSite target = Connect(targetPath);

      SPPartyMappingCollection mapping = new SPPartyMappingCollection(source, target);
      // Keys the mapping by the source's users and groups, each mapped to target roles of the same
      // name; the lowercase-domain lookup shows that keys match without regard to case.
      mapping.BuildMappingFromSource();
      Assert.Equal(new[] { "DOMAIN\\alice", "DOMAIN\\bob" }, mapping.Keys.OfType<SPUser>().Select(u => u.LoginName).OrderBy(l => l));
      Assert.Contains("Editors", mapping.Keys.OfType<SPGroup>().Select(g => g.Name));
      SPRoleMapping bobs = Assert.Single(mapping["domain\\bob"]);
      Assert.Equal("Design", bobs.Source.Name);
      Assert.Equal("Design", bobs.Target.Name);
      // The target role belongs to the target SPSite object itself.
      Assert.Same(target, bobs.Target.Node);

      // Copying the memberships as the copy job does: a group the target lacks cannot be added.
      foreach (SPPartyMapping party in mapping)
      {
        foreach (SPRoleMapping role in party.RoleMappingCollection)
        {
          // Each target site carries only the Editors group from NewSite, so any other source
          // group is refused with that message, while users and Editors are added as stored role
          // assignments.
          if (party.Party is SPGroup && party.Party.Name != "Editors")
          {
            ArgumentOutOfRangeException refused = Assert.Throws<ArgumentOutOfRangeException>(() => role.Target.AddParty(party.Party));
            Assert.Equal("This user cannot be added.", refused.Message);
          }
          else
          {
            role.Target.AddParty(party.Party);
          }
        }
      }
      XElement targetWeb = StoredWeb(targetPath);
      Assert.Contains(targetWeb.Elements("RoleAssignment"), r => (string)r.Attribute("Member") == "DOMAIN\\bob" && (string)r.Attribute("Role") == "Design");
      Assert.Contains(targetWeb.Elements("RoleAssignment"), r => (string)r.Attribute("Member") == "Editors" && (string)r.Attribute("Role") == "Contribute");
      // Once assignments are added, the target's permissions report Inherited as false.
      Assert.Equal("false", MLPermissionsService.GetSitePermissions(target).Attributes["Inherited"].Value);

      // ClearMembership removes every role assignment stored on the target web.
      target.Roles.ClearMembership();
      Assert.Empty(StoredWeb(targetPath).Elements("RoleAssignment"));

      // A batch file names parties and roles; a role the target lacks is not migrated.
      SPPartyMappingCollection loaded = new SPPartyMappingCollection(source, target);
      // Adding Contribute with the target role Approve ends as DoNotMigrate, which is the name the
      // mapping's target takes.
      loaded["Editors"].Add("Contribute", "Approve");
      Assert.Equal(SPPartyMappingCollection.DoNotMigrate, loaded["Editors"][0].Target.Name);
      // A party that the source does not know throws instead of creating an entry.
      Assert.Throws<ArgumentOutOfRangeException>(() => loaded["DOMAIN\\nobody"]);
    }

    [Fact]
    public void Sub_site_made_by_name_from_a_template_is_stored_with_that_template_and_found_again()
    {
      string path = NewSite("parent", "STS#0");
      SPSite site = Connect(path);
      // With create true and no such web, a sub-web is made with the given title, description and
      // template, stored at the parent path plus the name.
      SPWeb blog = site.GetSubWebByName("blog", "Our Blog", "Posts of the team", true, new SPTemplate("BLOG#0"));
      Assert.Equal("Our Blog", blog.DisplayName);
      Assert.Equal("BLOG#0", blog.SiteTemplate.Name);
      XElement stored = StoredWeb(path + "/blog");
      Assert.Equal(path + "/blog", (string)stored.Attribute("ServerRelativeUrl"));
      Assert.Equal("BLOG#0", (string)stored.Attribute("Template"));
      Assert.Equal("Posts of the team", (string)stored.Attribute("Description"));

      // A second call for the same name finds the existing web and ignores the new title and
      // template.
      Assert.Equal(blog.Address, Connect(path).GetSubWebByName("blog", "Other", "", true, new SPTemplate("STS#0")).Address);
      // With create false, a missing name gives null.
      Assert.Null(site.GetSubWebByName("wiki", "Wiki", "", false, new SPTemplate("STS#0")));
      // Creating with the SPS#0 template throws here, and the parent's own template stays STS#0.
      Assert.ThrowsAny<Exception>(() => site.GetSubWebByName("portal", "Portal", "", true, new SPTemplate("SPS#0")));
      Assert.Equal("STS#0", site.SiteTemplate.Name);
    }

    [Fact]
    public void Site_settings_are_written_back_and_read_again()
    {
      string path = NewSite("settings", "STS#0");
      SPSite site = Connect(path);
      // Flips whatever value is current, so the check does not depend on the default.
      bool treeView = site.TreeViewEnabled;
      site.TreeViewEnabled = !treeView;
      site.QuickLaunchEnabled = false;
      site.Theme = "Granite";
      // Setting the properties writes them through, and a fresh connection reads the changed
      // values.
      SPSite again = Connect(path);
      Assert.Equal(!treeView, again.TreeViewEnabled);
      Assert.False(again.QuickLaunchEnabled);
      Assert.Equal("Granite", again.Theme);

      // The group string is stored as the associategroups RPC property, and the metadata call sets
      // a custom master URL, as SW| strings, with __InheritsMasterUrl False.
      RPCUtil.GetGroupQuickLaunch("3;4", site);
      RPCUtil2.SetMetaInfoRPC(site.SiteContext, site.SiteContext.Address, null, path.TrimStart('/'),
        "vti_masterurl;SW|" + path + "/_catalogs/masterpage/custom.master;__InheritsMasterUrl;SW|False");
      again = Connect(path);
      Assert.Equal("3;4", again.RPCProperties["associategroups"]);
      // DefaultMasterPageName stays server-relative, while GetMasterPageMetaString prefixes the
      // host name and emits the same URL under vti_masterurl and under vti_custommasterurl.
      Assert.Equal(path + "/_catalogs/masterpage/custom.master", again.DefaultMasterPageName);
      Assert.Equal("vti_masterurl;SW|" + again.SiteContext.HostName + path + "/_catalogs/masterpage/custom.master;vti_custommasterurl;SW|"
        + again.SiteContext.HostName + path + "/_catalogs/masterpage/custom.master", again.GetMasterPageMetaString());

      SPWeb sub = site.GetSubWebByName("sub", "Sub", "", true, new SPTemplate("STS#1"));
      site.CurrentNavigationSettings.NavigationInheritance = SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.ShowSiblings;
      site.CurrentNavigationSettings.OrderingMethod = SPWeb.SPCurrentNavigationSettings.NavigationOrderingMethods.Manual;
      site.CurrentNavigationSettings.ShowPages = false;
      // CommitChanges stores the parent's navigation settings, which a freshly connected source
      // then copies to the sub-web.
      site.CurrentNavigationSettings.CommitChanges();
      RPCUtil.CopyCurrentNavigation(Connect(path), sub);
      SPWeb.SPCurrentNavigationSettings copied = Connect(path).SubWebs["sub"].CurrentNavigationSettings;
      Assert.Equal(SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes.ShowSiblings, copied.NavigationInheritance);
      Assert.Equal(SPWeb.SPCurrentNavigationSettings.NavigationOrderingMethods.Manual, copied.OrderingMethod);
      // ShowSubSites is never set here; the copy keeps it true while ShowPages comes over as
      // false.
      Assert.True(copied.ShowSubSites);
      Assert.False(copied.ShowPages);
    }

    [Fact]
    public void Navigation_nodes_copied_to_another_web_read_back_in_order()
    {
      SPSite source = Connect(NewSite("navsource", "STS#0"));
      string targetPath = NewSite("navtarget", "STS#0");
      SPWebStructureNodeCollection bar = source.Navigation.TopNavigationBarNode.ChildNodes;
      System.Collections.Hashtable audience = new System.Collections.Hashtable();
      audience["Audience"] = "SW|Managers";
      // Three top-bar nodes: a page, a page with one child and Audience metadata, and an external
      // link; nothing is stored until Commit.
      bar.Add(new SPWebStructureNode("Home", "/", "page", new SPWebStructureNode[0], null));
      bar.Add(new SPWebStructureNode("Reports", "Lists/Reports", "page",
        new[] { new SPWebStructureNode("2026", "Lists/Reports/2026", "link", new SPWebStructureNode[0], null) }, audience));
      bar.Add(new SPWebStructureNode("Search", "http://search.example.com/", "link", new SPWebStructureNode[0], null));
      source.Navigation.Commit();

      SPSite target = Connect(targetPath);
      // Nodes are read from a fresh source connection and added one by one; Add returns the
      // target's node, whose Audience is replaced before each Commit.
      foreach (SPWebStructureNode node in Connect(source.RelativePath).Navigation.TopNavigationBarNode.ChildNodes)
      {
        SPWebStructureNode added = target.Navigation.TopNavigationBarNode.ChildNodes.Add(node);
        if (added.MetaInfo["Audience"] != null)
        {
          added.MetaInfo["Audience"] = "SW|Everyone";
        }
        target.Navigation.Commit();
      }

      SPWebStructureNode[] read = Connect(targetPath).Navigation.TopNavigationBarNode.ChildNodes.ToArray();
      Assert.Equal(new[] { "Home", "Reports", "Search" }, read.Select(n => n.Name));
      Assert.Equal(new[] { "/", "Lists/Reports", "http://search.example.com/" }, read.Select(n => n.Url));
      // Only Reports carries Audience, and its child comes along; the source still holds
      // SW|Managers, so the change touched the copy only.
      Assert.Equal("SW|Everyone", read[1].MetaInfo["Audience"]);
      Assert.Null(read[0].MetaInfo["Audience"]);
      Assert.Equal("2026", Assert.Single(read[1].ChildNodes.ToArray()).Name);
      Assert.Equal("SW|Managers", Connect(source.RelativePath).Navigation.TopNavigationBarNode.ChildNodes.ToArray()[1].MetaInfo["Audience"]);
    }

    [Fact]
    public void Web_part_added_to_a_page_reads_back_with_its_zone_and_properties()
    {
      SPSite site = Connect(NewSite("parts", "STS#0"));
      // The site's web part page is default.aspx under the site address.
      Assert.Equal(site.Address + "/default.aspx", site.WebPartPageUrl);
      XmlDocument doc = new XmlDocument();
      doc.LoadXml("<WebPart xmlns=\"http://schemas.microsoft.com/WebPart/v2\"><Title>Welcome</Title><ZoneID>Right</ZoneID><PartOrder>2</PartOrder>"
        + "<IsIncluded>true</IsIncluded><TypeName>Microsoft.SharePoint.WebPartPages.ContentEditorWebPart</TypeName>"
        + "<Content xmlns=\"http://schemas.microsoft.com/WebPart/v2/ContentEditor\">Hello</Content></WebPart>");
      // For this XML in the v2 web part namespace, CreateWebPart returns an SPWebPartV2.
      SPWebPart part = SPWebPart.CreateWebPart(doc.DocumentElement, null);
      Assert.IsType<SPWebPartV2>(part);
      Guid id = Guid.Empty;
      // id goes in empty and comes back holding the new part's GUID, which read.Guid later gives
      // as a string.
      site.WebPartPage.AddWebPart(part, ref id);
      Assert.NotEqual(Guid.Empty, id);

      SPWebPartPage page = Connect(site.RelativePath).WebPartPage;
      SPWebPart read = Assert.Single(page.WebParts.Cast<SPWebPart>());
      Assert.Equal(id, new Guid(read.Guid));
      Assert.Equal("Welcome", read.Title);
      Assert.Equal("Right", read.ZoneId);
      Assert.Equal(2, read.PartOrder);
      Assert.Equal("Microsoft.SharePoint.WebPartPages.ContentEditorWebPart", read.Type);
      Assert.Equal("Hello", read["Content"]);
      // Zones lists only the zones that hold parts.
      Assert.Equal(new List<string> { "Right" }, page.Zones);

      // Among Left and RightColumn, DetermineBestZone maps Right onto RightColumn; UpdateWebPart
      // by GUID then stores the zone and the title set through the indexer.
      read.ZoneId = new SPWebPartZoneMapping().DetermineBestZone("Right", new List<string> { "Left", "RightColumn" });
      read["Title"] = "Welcome back";
      page.UpdateWebPart(read.Guid, read);
      SPWebPart updated = Assert.Single(Connect(site.RelativePath).WebPartPage.WebParts.Cast<SPWebPart>());
      Assert.Equal("RightColumn", updated.ZoneId);
      Assert.Equal("Welcome back", updated.Title);

      page.DeleteAllWebParts();
      Assert.Equal(0, Connect(site.RelativePath).WebPartPage.WebParts.Count);

      // A page made in a library from a layout template takes parts too.
      SPWebPartPage made = new SPWebPartPage(site.Lists["Shared Documents"], "Listing", SPWebPartPageType.HomePage, true);
      Assert.Equal(site.Lists["Shared Documents"].Address + "/Listing.aspx", made.Url);
      Assert.Equal(1, made.GuessTemplateID());
      Assert.False(made.IsUnghosted);
      Assert.True(SPWebPartPage.IsWebPartPage(site, made.Url));
      Assert.False(SPWebPartPage.IsWebPartPage(site, site.Address + "/Shared Documents/none.aspx"));
      made.AddWebPart(part, ref id);
      Assert.Equal("Welcome", Assert.Single(new SPWebPartPage(site, made.Url).WebParts.Cast<SPWebPart>()).Title);
    }

    [Fact]
    public void Template_mapping_survives_its_xml()
    {
      SPSite source = Connect(NewSite("tplsource", "STS#0"));
      SPSite target = Connect(NewSite("tpltarget", "STS#0"));
      // Both sites use STS#0, and with LCID 1033 STS#0 maps to STS#0 by default.
      SPTemplateMappingCollection mappings = new SPTemplateMappingCollection(source, target);
      mappings.LCID = "1033";
      Assert.Equal("STS#0", mappings["STS#0"].Target.Name);
      // The clone is separate, so changing its target leaves the original mapped to STS#0.
      SPTemplateMappingCollection changed = mappings.Clone();
      changed["STS#0"].Target = new SPTemplate("STS#1");
      Assert.Equal("STS#0", mappings["STS#0"].Target.Name);

      StringBuilder xml = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
      {
        changed.ToXml(writer);
      }
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xml.ToString());
      // Loading from XML alone restores the LCID and the changed target, and also holds BLOG#0
      // mapped to itself, so the XML carries more than the one entry changed.
      SPTemplateMappingCollection loaded = new SPTemplateMappingCollection(doc.DocumentElement);
      Assert.Equal("1033", loaded.LCID);
      Assert.Equal("STS#1", loaded["STS#0"].Target.Name);
      Assert.Equal("BLOG#0", loaded["BLOG#0"].Target.Name);

      SPTemplateMappingCollection mapped = new SPTemplateMappingCollection(source, target);
      // Mapping the same XML onto a collection bound to both sites also fills in the target
      // template's title.
      mapped.MapFromXml(doc.DocumentElement);
      Assert.Equal("STS#1", mapped["STS#0"].Target.Name);
      Assert.Equal("Blank Site", mapped["STS#0"].Target.Title);
    }

    [Fact]
    public void Area_listing_created_on_a_portal_reads_back_its_data()
    {
      // An SPS#0 site reports IsPortal; the area service needs its Url pointed at the site's
      // areaservice.asmx.
      SPSite portal = Connect(NewSite("portal", "SPS#0"));
      Assert.True(portal.IsPortal);
      AreaService areas = new AreaService(portal.SiteContext);
      areas.Url = portal.Address + "/_vti_bin/areaservice.asmx";
      // The area is created under the portal's GUID and shows up as a sub-web named News.
      Guid news = areas.CreateArea(new Guid(portal.GUID), "News", "");
      AreaData area = areas.GetAreaData(news);
      Assert.Equal("News", area.AreaName);
      Assert.Equal(new Guid(portal.GUID), area.ParentID);
      Assert.Equal("News", portal.SubWebs["News"].DisplayName);

      Guid listing = areas.CreateAreaListing(news, "Quarterly report", "The figures", ListingType.Document, "http://intranet/report.doc");
      // Overwrites the listing's description, icon and URL; GetAreaListings then returns only this
      // listing.
      areas.SetAreaListingData(listing, new AreaListingData { Title = "Quarterly report", Description = "The new figures", SmallIconUrl = "/_layouts/images/icdoc.gif",
        url = "http://intranet/report2.doc", Type = ListingType.Document });
      Assert.Equal(new[] { listing }, areas.GetAreaListings(news));
      AreaListingData data = areas.GetAreaListingData(listing);
      Assert.Equal("Quarterly report", data.Title);
      Assert.Equal("The new figures", data.Description);
      Assert.Equal("/_layouts/images/icdoc.gif", data.SmallIconUrl);
      Assert.Equal("http://intranet/report2.doc", data.url);
      Assert.Equal(ListingType.Document, data.Type);
      Assert.Equal(news, data.AreaID);

      SPSite team = Connect(NewSite("team", "STS#0"));
      Assert.False(team.IsPortal);
      // On a non-portal site the area call fails with a SoapException.
      Assert.Throws<System.Web.Services.Protocols.SoapException>(() => new AreaService(team.SiteContext).GetAreaListings(new Guid(team.GUID)));
    }

    [Fact]
    public void Comparing_a_site_with_its_copy_counts_what_differs_and_what_is_missing()
    {
      string sourcePath = NewSite("compare", "STS#0");
      XElement sourceRoot = StoredWeb(sourcePath);
      // The Extra list and the sub-web exist only on the source, and the copy is a fresh NewSite
      // with the same template.
      ContentStore.AddList(sourceRoot, "Extra", "Lists/Extra", Store.SPBaseType.GenericList, 100);
      ContentStore.AddWeb(sourceRoot, sourcePath + "/sub", "Sub", "STS#1", 1033);
      ContentStore.Save(sourceRoot.Document);
      SPSite source = Connect(sourcePath);
      SPSite copy = Connect(NewSite("copied", "STS#0"));

      System.IO.StringWriter report = new System.IO.StringWriter();
      // With Recurse the comparison counts two missing items (list Extra and site sub) and one
      // difference, and the report has no ": Same" lines.
      SPNodeCompareResults results = source.CompareTo(copy, new SPNodeCompareOptions { Recurse = true }, report);
      Assert.Equal(2, results.Missing);
      Assert.Equal(1, results.Different);
      Assert.Contains("List Extra: missing on the target", report.ToString());
      Assert.Contains("Site sub: missing on the target", report.ToString());
      Assert.DoesNotContain(": Same", report.ToString());

      // Shared Documents compares the same on both sites even with All logging; adding the results
      // gives 2 missing plus 1 different, which is 3.
      SPNodeCompareResults lists = source.Lists["Shared Documents"].CompareTo(copy.Lists["Shared Documents"],
        new SPNodeCompareOptions { LoggingOptions = SPNodeCompareLogOptions.All }, report);
      Assert.True(lists.AreSame);
      Assert.Equal(3, (results + lists).Missing + (results + lists).Different);
    }

    [Fact]
    public void User_profile_is_read_once_and_again_after_it_is_invalidated()
    {
      string path = NewSite("profiles", "STS#0");
      // A profile with Department Sales is created in the store, and the account is then added to
      // the site's users.
      Microsoft.Office.Server.UserProfiles.UserProfile stored = new Microsoft.Office.Server.UserProfiles.UserProfileManager(
        Microsoft.Office.Server.ServerContext.GetContext(new Store.SPSite("http://localhost" + path))).CreateUserProfile("DOMAIN\\dave");
      stored["Department"].Add("Sales");
      stored.Commit();
      new Store.SPSite("http://localhost" + path).OpenWeb().SiteUsers.Add("DOMAIN\\dave", "", "Dave", "");
      SPSite site = Connect(path);
      SPUser dave = site.Users["DOMAIN\\dave"];
      Assert.Equal("Sales", dave.Profile.SelectSingleNode("Department/Value").InnerText);

      XmlNode profile = dave.Profile.Clone();
      profile.SelectSingleNode("Department/Value").InnerText = "Support";
      string error;
      // The changed profile goes through the service proxy for the site's machine; error stays
      // null on success.
      Brabefen.SharePoint.Service.MLSharePointServiceProxy.GetService(site.SiteContext.Machine).SetUserProfileProperties(site.Address, site.ID, "DOMAIN\\dave", profile.OuterXml, true, out error);
      Assert.Null(error);
      // Profile is cached after the first read, so it still shows Sales until InvalidateProfile
      // makes the next read fetch Support.
      Assert.Equal("Sales", dave.Profile.SelectSingleNode("Department/Value").InnerText);
      dave.InvalidateProfile();
      Assert.Equal("Support", dave.Profile.SelectSingleNode("Department/Value").InnerText);
    }

    [Fact]
    public void Master_pages_and_page_layouts_of_the_gallery_copy_to_another_site_and_pages_are_made_in_a_pages_library()
    {
      string sourcePath = NewSite("gallerysource", "STS#0");
      string targetPath = NewSite("gallerytarget", "STS#0");
      foreach (string path in new[] { sourcePath, targetPath })
      {
        XElement root = StoredWeb(path);
        // Both sites get a Pages document library with template 850, which the page build below
        // needs.
        ContentStore.AddList(root, "Pages", "Pages", Store.SPBaseType.DocumentLibrary, 850);
        ContentStore.Save(root.Document);
      }
      Store.SPList gallery = new Store.SPSite("http://localhost" + sourcePath).OpenWeb().Lists["Master Page Gallery"];
      // A master page and a layout page are put straight into the source's Master Page Gallery
      // through the object model.
      gallery.RootFolder.Files.Add("custom.master", Encoding.UTF8.GetBytes("<%@ Master %><html/>"));
      gallery.RootFolder.Files.Add("article.aspx", Encoding.UTF8.GetBytes("<%@ Page %>"));

      SPSite source = Connect(sourcePath);
      SPSite target = Connect(targetPath);
      // Only article.aspx counts as a page layout, while custom.master is reached through
      // MasterPages.
      Assert.Equal("article.aspx", Assert.IsType<SPPageLayout>(Assert.Single(source.PageLayouts.PageLayouts.Cast<SPListItem>())).FileRefName);
      SPMasterPage master = source.PageLayouts.MasterPages["custom.master"];
      string fileName = master.FileRefName;
      // Uploads the master page's bytes and metadata into the target's gallery; fileName is passed
      // by reference.
      Documents.PutDocument(target.SiteContext, target.ID, null, target.PageLayouts.RelativeAddress, ref fileName, master.ToMetaString(), null, "", master.PageData, null, true, null);
      Assert.Equal("<%@ Master %><html/>", Encoding.UTF8.GetString(Connect(targetPath).PageLayouts.MasterPages["custom.master"].PageData));
      // A master page name that the gallery does not hold gives null.
      Assert.Null(target.PageLayouts.MasterPages["other.master"]);

      string document;
      ISPPagesTarget pages = (ISPPagesTarget)Connect(targetPath).Lists["Pages"];
      // BuildWebPage returns the page name and sets document to its server-relative URL; the
      // stored file contains TemplateRedirectionPage.
      Assert.Equal("news.aspx", pages.BuildWebPage("news.aspx", null, "", null, out document, "draft"));
      Assert.Equal(targetPath + "/Pages/news.aspx", document);
      Assert.Contains("TemplateRedirectionPage", Encoding.UTF8.GetString(new Store.SPSite("http://localhost" + targetPath).OpenWeb().GetFile(document).OpenBinary()));
    }
  }
}
