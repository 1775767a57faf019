/*
 * Exercises the service's calls end to end. Each test calls IMLSharePointService through the
 * proxy, which reaches the host that ServiceHostFixture started, and then opens the content store
 * directly through SPSite and SPWeb to check what the call stored. All classes in this xUnit
 * collection share one host and one data folder. Tests therefore create the files and sites they
 * check under names of their own, and read list and user IDs at run time instead of fixing them.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Brabefen.SharePoint.Service;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Service
{
  /// <summary>The service's calls that the program makes, through MLSharePointServiceProxy (remoting) to the host, against the stand-in's store.</summary>
  [Collection("SharePoint stand-in")]
  public class MLSharePointServiceTests
  {
    private readonly ServiceHostFixture m_host;
    private readonly IMLSharePointService m_service;

    public MLSharePointServiceTests(ServiceHostFixture host)
    {
      m_host = host;
      m_service = MLSharePointServiceProxy.GetService("127.0.0.1");
    }

    /// <summary>
    /// Each helper opens a new SPSite, so every read sees the store as the service left it rather
    /// than an object loaded before the call.
    /// </summary>
    private SPWeb Web(string url = null) { return new SPSite(url ?? m_host.SiteUrl).OpenWeb(); }
    private string ListId(string title) { return Web().Lists[title].ID.ToString(); }
    private string WebId { get { return Web().ID.ToString(); } }
    /// <summary>
    /// Site users are looked up by login; the assertions rebuild user field values as the user's
    /// ID, then ;#, then the login.
    /// </summary>
    private SPUser User(string login) { return Web().SiteUsers[login]; }

    [Fact]
    public void Reachable_service_answers_its_version_and_an_unreachable_one_Unknown()
    {
      m_service.TestConnection();
      // The service version is expected to end with the host name in parentheses; host and test
      // run in one process, so Dns() gives the same machine name.
      Assert.EndsWith("(" + Dns() + ")", m_service.GetServiceVersion());
      Assert.Equal("12.0.0.0", m_service.GetSharePointVersion());

      // The .invalid name cannot resolve; GetServiceVersion is expected to answer Unknown instead
      // of throwing, while TestConnection does throw.
      IMLSharePointService missing = MLSharePointServiceProxy.GetService("unreachable.invalid");
      Assert.Equal("Unknown", missing.GetServiceVersion());
      Assert.ThrowsAny<Exception>(() => missing.TestConnection());
    }

    private static string Dns() { return System.Net.Dns.GetHostName(); }

    [Fact]
    public void UploadDocument_stores_the_file_with_its_author_editor_dates_and_comment()
    {
      byte[] content = Encoding.UTF8.GetBytes("quarterly figures");
      // The query string carries the check-in comment URL-encoded, so comment=first%20upload comes
      // back as "first upload". Dates are month first: "1/2/2020 10:00:00" is read as 2 January
      // 2020, as the Created assertion shows. The first login becomes Author and the second
      // becomes Editor.
      m_service.UploadDocument(m_host.SiteUrl, WebId, "report.txt", "Shared Documents", content, "method=put+document&comment=first%20upload&keep=1",
        "1/2/2020 10:00:00", "3/4/2021 11:30:00", "DOMAIN\\alice", "DOMAIN\\bob", "DOMAIN\\admin", "3/4/2021 11:30:00", null, "");

      SPFile file = Web().GetFile("Shared Documents/report.txt");
      Assert.Equal(content, file.OpenBinary());
      // The upload must leave the file checked in, and the library must end with versioning on.
      Assert.Equal(SPFile.SPCheckOutStatus.None, file.CheckOutStatus);
      Assert.Equal("first upload", file.CheckInComment);
      Assert.Equal(User("DOMAIN\\alice").ID + ";#DOMAIN\\alice", file.Item["Author"]);
      Assert.Equal(User("DOMAIN\\bob").ID + ";#DOMAIN\\bob", file.Item["Editor"]);
      Assert.Equal(new DateTime(2020, 1, 2, 10, 0, 0), file.Item["Created"]);
      Assert.Equal(new DateTime(2021, 3, 4, 11, 30, 0), file.Item["Modified"]);
      Assert.True(Web().Lists["Shared Documents"].EnableVersioning);
    }

    [Fact]
    public void UpdateModerationStatus_denies_with_a_comment_and_approves()
    {
      Web().GetFolder("Pages").Files.Add("Denied.aspx", new byte[] { 1 });
      // A new page in Pages is expected to start at moderation status 2, before the service
      // changes it.
      Assert.Equal(2, Web().GetFile("Pages/Denied.aspx").Item["_ModerationStatus"]);

      // Fields holds name and value pairs: status 1 is read back as SPModerationStatusType.Denied,
      // and the comment field is set in the same call.
      m_service.UpdateModerationStatus(m_host.SiteUrl, null, "Pages/Denied.aspx",
        "<Fields><Field Name=\"_ModerationStatus\">1</Field><Field Name=\"_ModerationComments\">needs work</Field></Fields>");
      SPListItem item = Web().GetFile("Pages/Denied.aspx").Item;
      Assert.Equal((int)SPModerationStatusType.Denied, item["_ModerationStatus"]);
      Assert.Equal("needs work", item["_ModerationComments"]);

      // The leading slash in the file path still resolves to the same page; status 0 is read back
      // as Approved.
      m_service.UpdateModerationStatus(m_host.SiteUrl, null, "/Pages/Denied.aspx", "<Fields><Field Name=\"_ModerationStatus\">0</Field></Fields>");
      Assert.Equal((int)SPModerationStatusType.Approved, Web().GetFile("Pages/Denied.aspx").Item["_ModerationStatus"]);
      SPList pages = Web().Lists["Pages"];
      Assert.True(pages.EnableModeration && pages.EnableVersioning && pages.EnableMinorVersions);
    }

    [Fact]
    public void UpdateWorkflowStatus_checks_in_publishes_and_approves_keeping_editor_and_date()
    {
      DateTime modified = new DateTime(2019, 7, 1, 9, 0, 0);
      // The file is created and checked out as alice with a fixed date, so the assertions can show
      // that check-in, publish and approve leave Editor and Modified as they were.
      SPFile file = Web().GetFolder("Pages").Files.Add("Flow.aspx", new byte[] { 2 }, User("DOMAIN\\alice"), User("DOMAIN\\alice"), modified, modified);
      file.CheckOut();
      string url = m_host.SiteUrl + "/Pages/Flow.aspx";

      // The full file URL is passed as both the site URL and the file URL. The Approve element's
      // text becomes the moderation comment, and the result is expected to be published version
      // 1.0 at status 0.
      m_service.UpdateWorkflowStatus(url, null, url, "<UpdateWorkflow><Checkin>in</Checkin><Publish>out</Publish><Approve>fine</Approve></UpdateWorkflow>");

      file = Web().GetFile("Pages/Flow.aspx");
      Assert.Equal(SPFile.SPCheckOutStatus.None, file.CheckOutStatus);
      Assert.Equal("1.0", file.UIVersionLabel);
      Assert.Equal(0, file.Item["_ModerationStatus"]);
      Assert.Equal("fine", file.Item["_ModerationComments"]);
      Assert.Equal(User("DOMAIN\\alice").ID + ";#DOMAIN\\alice", file.Item["Editor"]);
      Assert.Equal(modified, file.Item["Modified"]);
      Assert.True(Web().Lists["Pages"].EnableModeration);
    }

    [Fact]
    public void CreateSiteCollection_creates_a_site_owned_by_the_primary_administrator()
    {
      // Validate="false" takes Domain and LoginName as given, so DOMAIN\alice becomes the owner
      // without any directory lookup.
      string users = "<Users Validate=\"false\"><User Type=\"Primary\" Domain=\"DOMAIN\" LoginName=\"alice\" /></Users>";
      Assert.Equal("Success", m_service.CreateSiteCollection("/sites/created", "Created", "made by the service", "SharePoint - 80", "1033", "STS#0", users));

      SPSite site = new SPSite("http://localhost/sites/created");
      Assert.Equal("http://localhost/sites/created", site.Url);
      Assert.Equal("Created", site.RootWeb.Title);
      Assert.True(site.RootWeb.SiteUsers["DOMAIN\\alice"].IsSiteAdmin);
      Assert.Contains("<Site Name=\"http://localhost/sites/created\" />", m_service.GetSiteCollections());
      // Creating a site at the same URL again answers with a Failure string instead of throwing.
      Assert.StartsWith("Failure: Another site already exists", m_service.CreateSiteCollection("/sites/created", "Again", "", "SharePoint - 80", "1033", "STS#0", users));
    }

    [Fact]
    public void SetUserProfileProperties_creates_the_profile_with_its_values_only_when_asked()
    {
      // NoSuchProperty names no profile property, yet with creation allowed the call still reports
      // no errors. SPS-Skills holds two Value elements, which are stored as a two-value property
      // in the same order.
      string properties = "<Profile><WorkPhone><Value>555-0100</Value></WorkPhone><SPS-Skills><Value>C#</Value><Value>SharePoint</Value></SPS-Skills><NoSuchProperty><Value>x</Value></NoSuchProperty></Profile>";
      string errors;
      // carol has no profile yet; with create false the call sets errors instead of making one.
      m_service.SetUserProfileProperties(m_host.SiteUrl, WebId, "DOMAIN\\carol", properties, false, out errors);
      Assert.NotNull(errors);

      m_service.SetUserProfileProperties(m_host.SiteUrl, WebId, "DOMAIN\\carol", properties, true, out errors);
      Assert.Null(errors);
      UserProfile profile = new UserProfileManager(ServerContext.GetContext(new SPSite(m_host.SiteUrl))).GetUserProfile("DOMAIN\\carol");
      Assert.Equal(new object[] { "555-0100" }, profile["WorkPhone"].Cast<object>());
      Assert.Equal(new object[] { "C#", "SharePoint" }, profile["SPS-Skills"].Cast<object>());
    }

    [Fact]
    public void Request_access_settings_need_unique_permissions_which_BreakRoleInheritance_gives()
    {
      string subsite = m_host.SiteUrl + "/subsite";
      // The subsite starts out inheriting its permissions, and GetRequestAccessSettings answers
      // null for it.
      Assert.Null(m_service.GetRequestAccessSettings(subsite));

      // An empty list ID makes BreakRoleInheritance act on the web itself; once the subsite has
      // unique permissions, the request-access address can be set and read back.
      string result = m_service.BreakRoleInheritance(subsite, Web(subsite).ID.ToString(), "", true);
      Assert.Contains("Success", result);
      Assert.True(Web(subsite).HasUniqueRoleAssignments);
      m_service.SetRequestAccessSettings(subsite, "owners@example.com");
      Assert.Equal("owners@example.com", m_service.GetRequestAccessSettings(subsite));

      string announcements = ListId("Announcements");
      // Given a list ID, inheritance is broken on that list instead of on the web.
      Assert.Contains("Success", m_service.BreakRoleInheritance(m_host.SiteUrl, WebId, announcements, false));
      Assert.True(Web().Lists[new Guid(announcements)].HasUniqueRoleAssignments);
    }

    [Fact]
    public void AddAlerts_adds_those_of_known_users_and_GetAlertCollection_reads_them_back()
    {
      string docs = ListId("Shared Documents");
      string alerts = "<AlertCollection>" + Alert("Docs for Alice", "DOMAIN\\alice", docs) + Alert("Docs for a stranger", "DOMAIN\\nobody", docs) + "</AlertCollection>";
      // Of the two alerts, only the one for a site user is expected to be stored: the call answers
      // "1", and the stranger's alert is absent when the collection is read back.
      Assert.Equal("1", m_service.AddAlerts(m_host.SiteUrl, m_host.SiteUrl, alerts));

      XmlDocument collection = new XmlDocument();
      collection.LoadXml(m_service.GetAlertCollection(m_host.SiteUrl, m_host.SiteUrl));
      XmlElement alert = (XmlElement)collection.SelectSingleNode("//Alert[@Title='Docs for Alice']");
      Assert.Equal("DOMAIN\\alice", alert.GetAttribute("User"));
      Assert.Equal("List", alert.GetAttribute("AlertType"));
      Assert.Equal(docs, alert.GetAttribute("ListID"));
      Assert.Equal("Daily", alert.GetAttribute("AlertFrequency"));
      Assert.Equal("Add", alert.GetAttribute("EventType"));
      // The PropertyBag attributes are kept, so the eventtypeindex written by Alert comes back
      // unchanged.
      Assert.Equal("1", ((XmlElement)alert.SelectSingleNode("PropertyBag")).GetAttribute("eventtypeindex"));
      Assert.Null(collection.SelectSingleNode("//Alert[@Title='Docs for a stranger']"));
    }

    private static string Alert(string title, string user, string listId)
    {
      // Builds one Alert element in the form AddAlerts reads; frequency, event type and property
      // bag are fixed, and only the title, user and list ID vary.
      return "<Alert Title=\"" + title + "\" User=\"" + user + "\" AlertType=\"List\" ListID=\"" + listId + "\" AlertFrequency=\"Daily\" EventType=\"Add\" Status=\"On\" " +
        "AlertTemplate=\"\" AlwaysNotify=\"False\" AlertTime=\"2021-01-01T09:00:00\" DynamicRecipient=\"\" AlertVersion=\"V3\"><Filter />" +
        "<PropertyBag viewid=\"\" filterindex=\"0\" eventtypeindex=\"1\" dispformurl=\"\" siteurl=\"\" /></Alert>";
    }

    [Fact]
    public void SetFormLibraryTemplate_sets_the_librarys_template()
    {
      string forms = ListId("Forms");
      // The Forms list ID is passed for both list arguments; the template path is expected as the
      // library's DocumentTemplateUrl.
      m_service.SetFormLibraryTemplate(m_host.SiteUrl, WebId, forms, forms, "Forms/Forms/template.xsn");
      Assert.Equal("Forms/Forms/template.xsn", ((SPDocumentLibrary)Web().Lists["Forms"]).DocumentTemplateUrl);
    }

    [Fact]
    public void AddDiscussionItem_adds_the_topic_its_attachment_and_replies_and_UpdateDiscussionLastUpdated_dates_it()
    {
      string board = ListId("Team Discussion");
      // The Method fields describe the topic. Attachments Indices="0" picks entry 0 of the file
      // name and content arrays, plan.txt, and each Replies/Discussion element becomes a reply.
      string discussion = "<Discussion><Method><Field Name=\"Title\">Launch</Field><Field Name=\"Body\">Shall we?</Field><Field Name=\"_ModerationStatus\">0</Field>" +
        "<Field Name=\"Author\">DOMAIN\\alice</Field><Field Name=\"Created\">2020-05-01T08:00:00Z</Field></Method><Attachments Indices=\"0\" />" +
        "<Replies><Discussion><Method><Field Name=\"Body\">Yes</Field><Field Name=\"_ModerationStatus\">0</Field><Field Name=\"Author\">DOMAIN\\bob</Field></Method></Discussion></Replies></Discussion>";
      m_service.AddDiscussionItem(m_host.SiteUrl, WebId, board, null, discussion, new[] { "plan.txt" }, new[] { new byte[] { 7 } });

      SPList list = Web().Lists["Team Discussion"];
      SPListItem topic = list.GetItemById(1);
      Assert.Equal("Launch", topic["Title"]);
      Assert.Equal("Shall we?", topic["Body"]);
      Assert.Equal(User("DOMAIN\\alice").ID + ";#DOMAIN\\alice", topic["Author"]);
      Assert.Equal(new[] { "plan.txt" }, topic.Attachments.Cast<string>());
      // list.Items yields the reply but not the topic, so Single also shows that the topic is held
      // as a folder; the reply sits in a folder named after the topic's title.
      SPListItem reply = list.Items.Cast<SPListItem>().Single();
      Assert.Equal("Yes", reply["Body"]);
      Assert.Equal("/Lists/Team Discussion/Launch", reply["FileDirRef"]);

      // Field ID 1 selects the topic; with a trailing Z the stored value keeps the written clock
      // time, so 12:00 stays 12:00.
      m_service.UpdateDiscussionLastUpdated(m_host.SiteUrl, WebId, board, "<Discussion><Method><Field Name=\"ID\">1</Field>" +
        "<Field Name=\"DiscussionLastUpdated\">2020-06-01T12:00:00Z</Field><Field Name=\"Modified\">2020-06-02T12:00:00Z</Field></Method></Discussion>");
      topic = Web().Lists["Team Discussion"].GetItemById(1);
      Assert.Equal(new DateTime(2020, 6, 1, 12, 0, 0), topic["DiscussionLastUpdated"]);
      Assert.Equal(new DateTime(2020, 6, 2, 12, 0, 0), topic["Modified"]);
      // Dates without the trailing Z are taken as they are.
      m_service.UpdateDiscussionLastUpdated(m_host.SiteUrl, WebId, board, "<Discussion><Method><Field Name=\"ID\">1</Field>" +
        "<Field Name=\"DiscussionLastUpdated\">2020-07-01T09:00:00</Field><Field Name=\"Modified\">2020-07-02T09:00:00</Field></Method></Discussion>");
      Assert.Equal(new DateTime(2020, 7, 1, 9, 0, 0), Web().Lists["Team Discussion"].GetItemById(1)["DiscussionLastUpdated"]);
    }

    [Fact]
    public void AddSurveyItem_stores_the_answers()
    {
      // Author is given in lookup form, an ID, then ;#, then the login; each Field is the answer
      // to the question column of that name.
      string survey = "<SurveyItem ID=\"1\" Author=\"3;#DOMAIN\\bob\"><Field Name=\"Q1\">Blue</Field><Field Name=\"Q2\">4</Field></SurveyItem>";
      Assert.Equal("Success", m_service.AddSurveyItem(m_host.SiteUrl, WebId, ListId("Survey"), survey, 0));

      SPList list = Web().Lists["Survey"];
      SPListItem answer = list.Items.Cast<SPListItem>().Single(i => "Blue".Equals(i["Q1"]));
      Assert.Equal("4", answer["Q2"]);
      // Answers come back as strings, so Q2 reads "4", and after the call the survey does not
      // allow multiple responses.
      Assert.False(list.AllowMultiResponses);
    }

    [Fact]
    public void IncrimentDocLibIDs_burns_item_IDs_without_leaving_files()
    {
      SPFolder folder = Web().GetFolder("Shared Documents");
      int before = folder.Files.Add("before.txt", new byte[0]).Item.ID;
      // Asks the service to use up 3 item IDs, with burn.tmp as the file name. If before is 5, the
      // burned items take 6, 7 and 8, so after.txt gets 9, which is before + 4.
      m_service.IncrimentDocLibIDs(m_host.SiteUrl, WebId, ListId("Shared Documents"), 3, "burn.tmp");

      folder = Web().GetFolder("Shared Documents");
      Assert.Equal(before + 4, folder.Files.Add("after.txt", new byte[0]).Item.ID);
      // The indexer throws for a name the folder lacks, which shows that no burn.tmp file was left
      // behind.
      Assert.Throws<ArgumentException>(() => folder.Files["burn.tmp"]);
    }
  }
}
