/*
 * Covers the rest of the service's public calls in the same way. Each test calls through the proxy
 * to the host from ServiceHostFixture. It then checks the effect by reading the content store, the
 * profile and audience managers, or the web part managers directly. The helpers open a new SPSite
 * on each use and build user field values from the IDs the store assigned. The last test calls
 * against a site URL that does not exist and checks how each kind of call reports the failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Brabefen.SharePoint.Service;
using Microsoft.Office.Server;
using Microsoft.Office.Server.Audience;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Brabefen.Tests.Service
{
  /// <summary>The service's other public calls (those its remoting callers make), through MLSharePointServiceProxy
  /// to the host, checked against the stand-in's store afterwards.</summary>
  [Collection("SharePoint stand-in")]
  public class ServiceMethodsTests
  {
    private readonly ServiceHostFixture m_host;
    private readonly IMLSharePointService m_service;

    public ServiceMethodsTests(ServiceHostFixture host)
    {
      m_host = host;
      m_service = MLSharePointServiceProxy.GetService("127.0.0.1");
    }

    private string SubsiteUrl { get { return m_host.SiteUrl + "/subsite"; } }
    private SPWeb Web(string url = null) { return new SPSite(url ?? m_host.SiteUrl).OpenWeb(); }
    private string WebId(string url = null) { return Web(url).ID.ToString(); }
    private string ListId(string title) { return Web().Lists[title].ID.ToString(); }
    /// <summary>
    /// Builds a user field value in the stored form; for example, ID 5 and DOMAIN\alice give
    /// "5;#DOMAIN\alice".
    /// </summary>
    private string UserValue(string login) { return Web().SiteUsers[login].ID + ";#" + login; }

    private static XmlDocument Xml(string text)
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(text);
      return doc;
    }

    [Fact]
    public void Users_are_added_read_and_deleted_and_a_group_removed()
    {
      // AddUser answers an XML element describing the added user, and the notes argument ends up
      // as the user's Notes.
      string added = m_service.AddUser(m_host.SiteUrl, WebId(), "DOMAIN\\dave", "Dave", "dave@example.com", "joined in May");
      Assert.Equal("DOMAIN\\dave", Xml(added).DocumentElement.GetAttribute("LoginName"));
      Assert.Equal("joined in May", Web().SiteUsers["DOMAIN\\dave"].Notes);

      bool usedSql, failedInDangerZone;
      string warnings, errors;
      string user = "<User LoginName=\"DOMAIN\\erin\" Name=\"Erin\" Email=\"erin@example.com\" Notes=\"\" IsDomainGroup=\"False\"><UserInfo Department=\"Sales\" JobTitle=\"Buyer\" /></User>";
      // The user is given as XML, with extra fields in UserInfo; the call is expected to report
      // usedSql false and no errors, after which the user can be read with the given e-mail.
      m_service.SqlAddUser(m_host.SiteUrl, WebId(), user, "DOMAIN\\admin", out usedSql, out failedInDangerZone, out warnings, out errors);
      Assert.Null(errors);
      Assert.False(usedSql);
      Assert.Equal("erin@example.com", Web().SiteUsers["DOMAIN\\erin"].Email);

      // SqlGetUser answers with the login as UserToken, and with the UserInfo fields given to
      // SqlAddUser under UserInfoListItem.
      XmlElement read = Xml(m_service.SqlGetUser(m_host.SiteUrl, WebId(), "DOMAIN\\erin")).DocumentElement;
      Assert.Equal("Erin", read.GetAttribute("Name"));
      Assert.Equal("DOMAIN\\erin", read.GetAttribute("UserToken"));
      XmlElement info = (XmlElement)read.SelectSingleNode("UserInfoListItem");
      Assert.Equal("Sales", info.GetAttribute("Department"));
      Assert.Equal("Buyer", info.GetAttribute("JobTitle"));

      m_service.DeleteUser(m_host.SiteUrl, WebId(), "DOMAIN\\erin");
      // Once the login is no longer a site user, the indexer throws InvalidOperationException.
      Assert.Throws<InvalidOperationException>(() => Web().SiteUsers["DOMAIN\\erin"]);

      // The group named together with its role is removed from the web, so looking it up throws in
      // the same way.
      m_service.RemoveGroupByRole(m_host.SiteUrl, WebId(), "Read", "Sample Site Visitors");
      Assert.Throws<InvalidOperationException>(() => Web().Groups["Sample Site Visitors"]);

      // no Windows domain here: the directory lookup ends in the WinNT provider, which Mono lacks
      Assert.ThrowsAny<Exception>(() => m_service.ValidateUserInfo("alice", false));
    }

    [Fact]
    public void Profiles_are_read_and_audiences_created_updated_listed_and_deleted()
    {
      // The profile is created through the manager directly, so GetUserProfile is tested against
      // values it did not write itself.
      UserProfile profile = new UserProfileManager(ServerContext.GetContext(new SPSite(m_host.SiteUrl))).CreateUserProfile("DOMAIN\\frank");
      profile["Department"].Add("Procurement");
      profile["SPS-Skills"].Add("Negotiation");
      profile["SPS-Skills"].Add("Contracts");
      profile.Commit();
      string errors;
      XmlElement read = Xml(m_service.GetUserProfile(m_host.SiteUrl, WebId(), "DOMAIN\\frank", out errors)).DocumentElement;
      Assert.Null(errors);
      Assert.Equal("Procurement", read.SelectSingleNode("Department/Value").InnerText);
      // Multi-value properties come back as one Value element per value, in the order they were
      // added.
      Assert.Equal(new[] { "Negotiation", "Contracts" }, read.SelectNodes("SPS-Skills/Value").Cast<XmlNode>().Select(v => v.InnerText));

      string audience = "<Audience Name=\"Buyers\" Description=\"who buys\" GroupOperation=\"AUDIENCE_AND_OPERATION\" Owner=\"DOMAIN\\alice\">" +
        "<Rule LeftContent=\"Department\" Operator=\"=\" RightContent=\"Procurement\" /></Audience>";
      // With create false an unknown audience is not made: the call answers null and sets errors
      // to the exact text checked next.
      Assert.Null(m_service.UpdateAudience(m_host.SiteUrl, WebId(), audience, false, out errors));
      Assert.Equal("Audience does not exist", errors);
      XmlElement created = Xml(m_service.UpdateAudience(m_host.SiteUrl, WebId(), audience, true, out errors)).DocumentElement;
      Assert.Null(errors);
      // MemberShipCount is expected to be 1, with frank's profile matching the rule Department =
      // Procurement.
      Assert.Equal("1", created.GetAttribute("MemberShipCount"));

      Audience stored = new AudienceManager(ServerContext.GetContext(new SPSite(m_host.SiteUrl))).GetAudience("Buyers");
      Assert.Equal("DOMAIN\\alice", stored.OwnerAccountName);
      Assert.Equal(AudienceGroupOperation.AUDIENCE_AND_OPERATION, stored.GroupOperation);
      AudienceRuleComponent rule = stored.AudienceRules.Cast<AudienceRuleComponent>().Single();
      // The rule is stored as three parts, which joined read Department=Procurement, as given in
      // the Rule element.
      Assert.Equal("Department=Procurement", rule.LeftContent + rule.Operator + rule.RightContent);

      XmlDocument collection = Xml(m_service.GetAudienceCollection(m_host.SiteUrl, WebId(), out errors));
      Assert.Equal("who buys", ((XmlElement)collection.SelectSingleNode("//Audience[@Name='Buyers']")).GetAttribute("Description"));

      m_service.DeleteAudience(m_host.SiteUrl, WebId(), "Buyers", out errors);
      Assert.Null(errors);
      Assert.Null(new AudienceManager(ServerContext.GetContext(new SPSite(m_host.SiteUrl))).GetAudience("Buyers"));

      // This call is expected to fail on this server, with a message that names 2003 servers.
      Exception areaListing = Assert.ThrowsAny<Exception>(() => m_service.GetAreaListingAudienceSettings(m_host.SiteUrl, WebId(), out errors));
      Assert.Contains("only available on 2003 servers", areaListing.Message);
    }

    [Fact]
    public void Site_collections_web_applications_languages_and_templates_are_listed_and_a_site_deleted()
    {
      string users = "<Users Validate=\"false\"><User Type=\"Primary\" Domain=\"DOMAIN\" LoginName=\"bob\" /></Users>";
      // The site is created only so that the listing and deletion below have something to act on.
      Assert.Equal("Success", m_service.CreateSiteCollection("/sites/doomed", "Doomed", "", "SharePoint - 80", "1033", "STS#1", users));
      Assert.Contains("<Site Name=\"http://localhost/sites/doomed\" />", m_service.GetSiteCollections());

      XmlElement webApp = (XmlElement)Xml(m_service.GetWebApplications()).SelectSingleNode("/WebApplicationCollection/WebApplication[@Name='SharePoint - 80']");
      Assert.Equal("http://localhost/", webApp.GetAttribute("URL"));
      // The web application's managed path is sites, matching the /sites/ URLs the site
      // collections are created under.
      Assert.Equal("sites", webApp.SelectSingleNode("Path").InnerText);

      XmlElement english = (XmlElement)Xml(m_service.GetLanguagesAndWebTemplates()).SelectSingleNode("/LanguageCollection/Language[@LCID='1033']");
      Assert.Equal("English", english.GetAttribute("Name"));
      // The language entry lists its templates as SPTemplate elements, and SPS#0 is expected to be
      // hidden and limited to root webs.
      XmlNode portal = english.SelectSingleNode("SPTemplate[Name='SPS#0']");
      Assert.Equal("True", portal.SelectSingleNode("IsHidden").InnerText);
      Assert.Equal("True", portal.SelectSingleNode("IsRootWebOnly").InnerText);

      Assert.Equal("Success", m_service.DeleteSiteCollection("/sites/doomed", "SharePoint - 80"));
      Assert.DoesNotContain("sites/doomed", m_service.GetSiteCollections());
      // Once deleted, the URL no longer opens, because SPSite throws FileNotFoundException, and a
      // second delete answers a Failure string.
      Assert.Throws<System.IO.FileNotFoundException>(() => new SPSite("http://localhost/sites/doomed"));
      Assert.StartsWith("Failure: ", m_service.DeleteSiteCollection("/sites/doomed", "SharePoint - 80"));
    }

    [Fact]
    public void Web_settings_and_navigation_are_set_and_read_back()
    {
      string web = WebId(SubsiteUrl);
      string errors;
      m_service.SetWebProperty(SubsiteUrl, web, "brabefen.migrated", "first", out errors);
      // Setting the same key twice keeps only the last value, and reading it back with different
      // casing still finds it.
      m_service.SetWebProperty(SubsiteUrl, web, "brabefen.migrated", "second", out errors);
      Assert.Null(errors);
      Assert.Equal("second", Web(SubsiteUrl).AllProperties["brabefen.migrated"]);
      Assert.Equal("second", m_service.GetWebProperty(SubsiteUrl, web, "Brabefen.Migrated", out errors));

      m_service.SetSiteDescription(SubsiteUrl, web, "moved here", out errors);
      m_service.SetWebTreeViewEnabled(SubsiteUrl, web, true, out errors);
      m_service.SetWebQuickLaunchEnabled(SubsiteUrl, web, false, out errors);
      m_service.SetWebInheritsNavigation(SubsiteUrl, web, false, out errors);
      m_service.SetSiteTheme(SubsiteUrl, web, "Verdant", out errors);
      Assert.Null(errors);
      // These two calls take no errors argument; their effect shows in the PublishingWeb flags
      // checked below, which are all expected to be false.
      m_service.IncludeSiteInParentSiteNavigation(SubsiteUrl, web, false);
      m_service.IncludeSubSitesInSiteNavigation(SubsiteUrl, web, false);

      SPWeb stored = Web(SubsiteUrl);
      Assert.Equal("moved here", stored.Description);
      Assert.True(stored.TreeViewEnabled);
      Assert.False(stored.QuickLaunchEnabled);
      Assert.False(stored.Navigation.UseShared);
      // The theme is read from the web's stored node attribute Theme.
      Assert.Equal("Verdant", (string)stored.Node.Attribute("Theme"));
      PublishingWeb publishing = PublishingWeb.GetPublishingWeb(stored);
      Assert.False(publishing.IncludeInCurrentNavigation || publishing.IncludeInGlobalNavigation || publishing.IncludeSubSitesInNavigation);

      // The getters answer what the setters stored: tree view on, quick launch off, and no
      // inherited navigation.
      Assert.True(m_service.GetWebTreeViewEnabled(SubsiteUrl, web, out errors));
      Assert.False(m_service.GetWebQuickLaunchEnabled(SubsiteUrl, web, out errors));
      Assert.False(m_service.GetWebInheritsNavigation(SubsiteUrl, web, out errors));
      Assert.Null(errors);
    }

    [Fact]
    public void Folders_and_list_items_are_added_with_their_authors_dates_and_attachments()
    {
      string announcements = ListId("Announcements");
      // The date and user arguments run as modified, editor, created, author, then a fallback
      // user; here Modified is 2021 by bob and Created is 2020 by alice, as the assertions below
      // show.
      Assert.Equal("Success", m_service.AddFolder(m_host.SiteUrl, WebId(), ListId("Shared Documents"), "Reports",
        "3/4/2021 11:30:00", "DOMAIN\\bob", "1/2/2020 10:00:00", "DOMAIN\\alice", "DOMAIN\\admin"));
      // DOMAIN\nobody is not a site user, so the folder's Author is expected to fall back to the
      // last argument, DOMAIN\admin.
      Assert.Equal("Success", m_service.AddFolder(m_host.SiteUrl, WebId(), announcements, "Ideas",
        "3/4/2021 11:30:00", "DOMAIN\\bob", "1/2/2020 10:00:00", "DOMAIN\\nobody", "DOMAIN\\admin"));
      SPListItem reports = Web().GetFolder("Shared Documents/Reports").Item;
      Assert.Equal(UserValue("DOMAIN\\alice"), reports["Author"]);
      Assert.Equal(UserValue("DOMAIN\\bob"), reports["Editor"]);
      Assert.Equal(new DateTime(2020, 1, 2, 10, 0, 0), reports["Created"]);
      Assert.Equal(new DateTime(2021, 3, 4, 11, 30, 0), reports["Modified"]);
      Assert.Equal(UserValue("DOMAIN\\admin"), Web().GetFolder("Lists/Announcements/Ideas").Item["Author"]);

      // FileRef places the item in the Ideas folder made above, so its FileDirRef is
      // /Lists/Announcements/Ideas; the attachment arrays pair agenda.txt with its bytes by
      // position.
      string item = "<Item><Field Name=\"Title\">Kick-off</Field><Field Name=\"Author\">2;#DOMAIN\\alice</Field>" +
        "<Field Name=\"Created\">2020-05-01T08:00:00Z</Field><Field Name=\"FileRef\">Lists/Announcements/Ideas/1_.000</Field></Item>";
      string result = m_service.AddListItem(m_host.SiteUrl, WebId(), item, announcements, 0, 0, 1, new[] { "agenda.txt" }, new[] { Encoding.UTF8.GetBytes("agenda") }, "DOMAIN\\admin");
      // Success is reported as an ErrorCode of 0x00000000 inside the result XML.
      Assert.Contains("<ErrorCode>0x00000000</ErrorCode>", result);
      SPListItem added = Web().Lists["Announcements"].Items.Cast<SPListItem>().Single(i => "Kick-off".Equals(i["Title"]));
      Assert.Equal("/Lists/Announcements/Ideas", added["FileDirRef"]);
      Assert.Equal(UserValue("DOMAIN\\alice"), added["Author"]);
      Assert.Equal(new DateTime(2020, 5, 1, 8, 0, 0), added["Created"]);
      Assert.Equal(new[] { "agenda.txt" }, added.Attachments.Cast<string>());

      // A CAML batch with one New method: SetList holds the list ID, and the Title field is named
      // by its office namespace URN.
      string batch = "<Batch><Method ID=\"1\" Cmd=\"New\"><SetList>" + announcements + "</SetList><SetVar Name=\"ID\">New</SetVar>" +
        "<SetVar Name=\"urn:schemas-microsoft-com:office:office#Title\">From a batch</SetVar></Method></Batch>";
      Assert.Contains("<ErrorCode>0x00000000</ErrorCode>", m_service.AddListItems(m_host.SiteUrl, WebId(), batch));
      Assert.Single(Web().Lists["Announcements"].Items.Cast<SPListItem>(), i => "From a batch".Equals(i["Title"]));

      // The two numbers are expected to be stored unchanged as the list's ReadSecurity and
      // WriteSecurity.
      m_service.SetListSecurityOption(m_host.SiteUrl, WebId(), announcements, 2, 4);
      SPList list = Web().Lists["Announcements"];
      Assert.Equal(2, list.ReadSecurity);
      Assert.Equal(4, list.WriteSecurity);
    }

    [Fact]
    public void Web_parts_are_added_filtered_and_deleted_but_for_the_kept_types()
    {
      string web = WebId(SubsiteUrl);
      string errors = null;
      // One part is in the v3 webParts format and the other in the v2 WebPart format; the list
      // view names its list by ID in the braced "B" form.
      string editor = "<webParts><webPart xmlns=\"http://schemas.microsoft.com/WebPart/v3\"><metaData><type name=\"Microsoft.SharePoint.WebPartPages.ContentEditorWebPart, Microsoft.SharePoint\" />" +
        "</metaData><data><properties><property name=\"Title\">Welcome</property></properties></data></webPart></webParts>";
      string listView = "<WebPart xmlns=\"http://schemas.microsoft.com/WebPart/v2\"><Title>Documents</Title><TypeName>Microsoft.SharePoint.WebPartPages.ListViewWebPart</TypeName>" +
        "<ListName xmlns=\"http://schemas.microsoft.com/WebPart/v2/ListView\">" + Web(SubsiteUrl).Lists["Shared Documents"].ID.ToString("B") + "</ListName></WebPart>";
      m_service.AddWebPart(SubsiteUrl, web, "default.aspx", editor, "Left", ref errors);
      // AddWebPart answers the storage key of the added part, which is used below to find the part
      // again.
      string listViewKey = m_service.AddWebPart(SubsiteUrl, web, "default.aspx", listView, "Right", ref errors);
      Assert.Null(errors);
      // An empty v2 WebPart cannot be added: the call answers null and sets errors to a message
      // starting with "AddWebPart failed: ".
      Assert.Null(m_service.AddWebPart(SubsiteUrl, web, "default.aspx", "<WebPart xmlns=\"http://schemas.microsoft.com/WebPart/v2\" />", "Left", ref errors));
      Assert.StartsWith("AddWebPart failed: ", errors);

      string filterErrors;
      // The filter is set on the list view part, found by its key; the part keeps its zone and its
      // type.
      m_service.SetWebPartIsIncludedFilter(SubsiteUrl, web, "default.aspx", listViewKey, "DOMAIN\\alice", out filterErrors);
      Assert.Null(filterErrors);
      WebPart filtered = (WebPart)Web(SubsiteUrl).GetLimitedWebPartManager("default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).WebParts[new Guid(listViewKey)];
      Assert.Equal("DOMAIN\\alice", filtered.IsIncludedFilter);
      Assert.Equal("Right", filtered.ZoneID);
      Assert.IsType<ListViewWebPart>(filtered);

      // errors is passed by ref, so the message from the failed add is cleared first; otherwise
      // the null check after DeleteAllWebParts would see it.
      errors = null;
      // Every part except those of the named type is deleted, so only the list view part, with its
      // key, is expected to remain.
      m_service.DeleteAllWebParts(SubsiteUrl, web, "default.aspx", "Microsoft.SharePoint.WebPartPages.ListViewWebPart", ref errors);
      Assert.Null(errors);
      WebPart kept = Web(SubsiteUrl).GetWebPartCollection("default.aspx", Storage.Shared).Cast<WebPart>().Single();
      Assert.Equal(new Guid(listViewKey), kept.StorageKey);
    }

    [Fact]
    public void Versions_of_a_file_and_of_its_item_are_listed_newest_first()
    {
      SPFolder folder = Web().GetFolder("Shared Documents");
      DateTime first = new DateTime(2020, 1, 2, 10, 0, 0), second = new DateTime(2021, 3, 4, 11, 30, 0);
      // Adding the same file name twice makes a second version: the first by alice with "one",
      // then one by bob with "second".
      folder.Files.Add("history.txt", Encoding.UTF8.GetBytes("one"), Web().SiteUsers["DOMAIN\\alice"], Web().SiteUsers["DOMAIN\\alice"], first, first);
      int id = folder.Files.Add("history.txt", Encoding.UTF8.GetBytes("second"), Web().SiteUsers["DOMAIN\\bob"], Web().SiteUsers["DOMAIN\\bob"], second, second).Item.ID;
      string docs = ListId("Shared Documents");

      XmlDocument versions = Xml(m_service.GetVersions(m_host.SiteUrl, WebId(), docs, "Shared Documents/history.txt"));
      XmlNamespaceManager ns = new XmlNamespaceManager(versions.NameTable);
      ns.AddNamespace("s", "http://schemas.microsoft.com/sharepoint/soap/");
      XmlElement[] results = versions.SelectNodes("/s:results/s:result", ns).Cast<XmlElement>().ToArray();
      // Results are newest first, and the current version's label carries an @ prefix; sizes are
      // byte counts, "second" being 6 bytes and "one" 3.
      Assert.Equal(new[] { "@2.0", "1.0" }, results.Select(r => r.GetAttribute("version")));
      Assert.Equal(new[] { "DOMAIN\\bob", "DOMAIN\\alice" }, results.Select(r => r.GetAttribute("createdBy")));
      Assert.Equal(new[] { "6", "3" }, results.Select(r => r.GetAttribute("size")));
      Assert.Equal("http://localhost/Shared Documents/history.txt", results[0].GetAttribute("url"));
      // The versioning element reports enabled as 1 for the library.
      Assert.Equal("1", ((XmlElement)versions.SelectSingleNode("/s:results/s:versioning", ns)).GetAttribute("enabled"));

      XmlElement itemVersions = Xml(m_service.GetItemVersions(m_host.SiteUrl, WebId(), docs, id)).DocumentElement;
      // VersionLabelIndices lists labels oldest first, while the ListItemVersion elements come
      // newest first; the version IDs pair 2.0 with 1024 and 1.0 with 512.
      Assert.Equal("1.0;2.0", itemVersions.GetAttribute("VersionLabelIndices"));
      XmlElement[] each = itemVersions.SelectNodes("ListItemVersion").Cast<XmlElement>().ToArray();
      Assert.Equal(new[] { "2.0", "1.0" }, each.Select(v => v.GetAttribute("VersionLabel")));
      Assert.Equal(new[] { "1024", "512" }, each.Select(v => v.GetAttribute("VersionID")));
      // each[1] is version 1.0, so its Editor is alice, in the ID;#login form.
      Assert.Equal(UserValue("DOMAIN\\alice"), each[1].GetAttribute("Editor"));
    }

    [Fact]
    public void Calls_on_a_site_that_does_not_exist_answer_with_their_errors()
    {
      // A URL under the root site that names no web; list IDs are read from the root site, since
      // the site named here has no lists.
      string missing = m_host.SiteUrl + "/sites/nosuch";
      string errors;
      // Each kind of call reports the absent site in its own way: an errors out value, an "Error:
      // " string, an <Error> element, or a thrown exception with a fixed prefix.
      Assert.False(m_service.GetWebTreeViewEnabled(missing, "", out errors));
      Assert.Contains("could not be found", errors);
      Assert.StartsWith("Error: ", m_service.AddFolder(missing, "", ListId("Announcements"), "Lost", "1/1/2020", "DOMAIN\\bob", "1/1/2020", "DOMAIN\\bob", "DOMAIN\\admin"));
      Assert.StartsWith("<Error>", m_service.GetItemVersions(missing, "", ListId("Announcements"), 1));
      Exception thrown = Assert.ThrowsAny<Exception>(() => m_service.SetListSecurityOption(missing, "", ListId("Announcements"), 2, 2));
      Assert.StartsWith("SetListSecurity failed: ", thrown.Message);
      // The failed AddFolder must not have made the folder in the root site's list either.
      Assert.Null(Web().GetFolder("Lists/Announcements/Lost").Item);
    }
  }
}
