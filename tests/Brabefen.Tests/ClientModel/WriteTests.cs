/*
 * Tests that drive the client model against one site collection written once into the in-process
 * server's store. The constructor seeds the store on first use under a static lock, then gives
 * each test its own SPSite on StandInServer.Url plus SitePath. Each test writes through the Lists,
 * Documents and Versions helpers or the object collections, then reads back through List(), which
 * refetches the site's children so each assertion sees server state and not cached objects. Most
 * tests delete what they add; the document test leaves copy.bin and deep.txt in Docs, and the test
 * that lists Docs' files expects exactly those two.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using Brabefen.Tests.Service;
using WebClient = Brabefen.Web.InternetExplorer.WebClient;
using Admin = Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;
using Xunit;
using Store = Microsoft.SharePoint;

namespace Brabefen.Tests.ClientModel
{
  /// <summary>
  /// The client object model writing lists, fields, views, folders, items, attachments and documents to a site
  /// of the stand-in SharePoint server (in-process, over the service host's store), and reading them back.
  /// </summary>
  [Collection("SharePoint stand-in")]
  public class WriteTests
  {
    /// <summary>
    /// Server-relative path of the site collection FillStore adds; also the prefix of the SourceUrl
    /// and version lookups in the document test.
    /// </summary>
    private const string SitePath = "/sites/writes";
    /// <summary>
    /// xUnit builds a new WriteTests for every test, so the once-only flag and its lock are static
    /// and shared by all instances in the process.
    /// </summary>
    private static readonly object s_sync = new object();
    private static bool s_filled;

    private readonly SPSite m_site;

    public WriteTests(ServiceHostFixture host)
    {
      lock (s_sync)
      {
        // Checked inside the lock so two constructors cannot both add the site; the flag is set
        // only after FillStore returns, so a throwing fill leaves it false.
        if (!s_filled)
        {
          FillStore();
          s_filled = true;
        }
      }
      // Reading StandInServer.Url starts the server on first use, so every test talks to the same
      // port.
      m_site = new SPSite(new SiteContext(StandInServer.Url + SitePath, new NetworkCredential("alice", "secret", "DOMAIN")));
    }

    /// <summary>A site collection with a versioned list "Source" (three fields of its own) and a versioned library "Docs".</summary>
    private static void FillStore()
    {
      // Takes the first web application the local farm's web service lists; the site collection is
      // added to it.
      Admin.SPWebApplication application = Admin.SPFarm.Local.Services.GetValue<Admin.SPWebService>("").WebApplications.Cast<Admin.SPWebApplication>().First();
      Store.SPSite site = application.Sites.Add(SitePath, "Writes", "Written by the client model", 1033, "STS#1", "DOMAIN\\alice", "Alice Archer", "alice@example.com");
      // Source is versioned so the item test can read versions 1.0 and 2.0; its Secret field lets
      // the schema test show a field being left out.
      XElement source = ContentStore.AddList(site.RootWeb.Node, "Source", "Lists/Source", Store.SPBaseType.GenericList, 100);
      source.SetAttributeValue("EnableVersioning", true);
      ContentStore.AddField(source, "Amount", "Number", false, "Amount");
      ContentStore.AddField(source, "Note", "Note", false, "Note");
      ContentStore.AddField(source, "Secret", "Text", false, "Secret");
      ContentStore.AddList(site.RootWeb.Node, "Docs", "Docs", Store.SPBaseType.DocumentLibrary, 101);
      // Saving writes the list nodes into the store; the user added next is the login the item,
      // document and MapUser checks use as author, editor and mapped user.
      ContentStore.Save(site.Doc);
      new Store.SPSite("http://localhost" + SitePath).OpenWeb().SiteUsers.Add("DOMAIN\\bob", "bob@example.com", "Bob Baker", "");
    }

    /// <summary>
    /// FetchChildren runs on every call, so a list deleted on the server comes back null here,
    /// which the deletion asserts rely on.
    /// </summary>
    private SPList List(string name)
    {
      m_site.FetchChildren();
      return m_site.Lists[name];
    }

    [Fact]
    public void Lists_made_from_a_schema_or_template_get_their_fields_settings_and_removal()
    {
      // Starts non-null so the null assert proves PasteListSchema cleared it.
      string warning = "unset";
      SPList copy = Lists.PasteListSchema(List("Source"), m_site, "Copy", null, new[] { "secret" }, ref warning);
      Assert.Null(warning);
      Assert.NotNull(copy.Fields["Amount"]);
      Assert.Equal("Note", ((SPPropertyDescriptor)copy.Fields["Note"]).SPType);
      // The exclusion was given as "secret" in lower case, yet Secret is missing from the copy, so
      // the excluded names match regardless of case.
      Assert.Null(copy.Fields["Secret"]);
      Assert.True(copy.Properties.EnableVersioning);

      // Settings change on a clone handed to SetListProperties; the field add and remove travel
      // together in one CommitChanges, and the refetch below shows all of them stored.
      ListProperties settings = copy.Properties.Clone();
      settings.EnableVersioning = false;
      settings.EnableModeration = true;
      copy.SetListProperties(settings);
      copy.IsOnQuickLaunch = false;
      copy.Fields.Add(new SPPropertyDescriptor("<Field Type=\"Text\" Name=\"Extra\" DisplayName=\"Extra\" />"));
      copy.Fields.Remove(copy.Fields["Note"]);
      copy.Fields.CommitChanges();
      copy = List("Copy");
      Assert.False(copy.Properties.EnableVersioning);
      Assert.True(copy.Properties.EnableModeration);
      Assert.False(copy.IsOnQuickLaunch);
      Assert.NotNull(copy.Fields["Extra"]);
      Assert.Null(copy.Fields["Note"]);

      SPListTemplate tasks = m_site.ListTemplates.First(t => t.ServerTemplate == ServerTemplate.Tasks);
      string id = Lists.AddList(m_site.SiteContext, "Chores", "things to do", tasks).Attributes["ID"].Value;
      Assert.Equal(ServerTemplate.Tasks, List("Chores").ServerTemplate);
      // AddList's ID attribute carries braces around the GUID while SPList.GUID has none, hence
      // the Trim.
      Assert.Equal(id.Trim('{', '}'), List("Chores").GUID);
      SoapException duplicate = Assert.Throws<SoapException>(() => Lists.AddList(m_site.SiteContext, "Chores", "", tasks));
      // The server's message is read from the SoapException detail through GetSoapError.
      Assert.StartsWith("A list, survey, discussion board, or document library with the specified title already exists", RPCUtil.GetSoapError(duplicate.Detail));

      Lists.DeleteList(m_site.SiteContext, List("Chores"));
      Lists.DeleteList(m_site.SiteContext, List("Copy"));
      Assert.Null(List("Chores"));
      Assert.Null(List("Copy"));
    }

    [Fact]
    public void Items_keep_their_author_editor_and_dates_version_by_version_with_attachments()
    {
      SPList source = List("Source");
      SPListItem item = (SPListItem)source.ListItems.AddNew();
      // The extra true argument is passed only for the system fields Author, Editor, Created and
      // Modified. Author is given in "id;#login" form and Editor as a bare login; both read back
      // as the bare login.
      item.Properties["Title"].SetValue("First draft");
      item.Properties["Amount"].SetValue(2.5);
      item.Properties["Author"].SetValue("7;#DOMAIN\\bob", true);
      item.Properties["Editor"].SetValue("DOMAIN\\bob", true);
      item.Properties["Created"].SetValue(new DateTime(2001, 2, 3, 4, 5, 6), true);
      item.Properties["Modified"].SetValue(new DateTime(2001, 2, 3, 4, 5, 6), true);
      // This first commit makes version 1.0 with the first title and Modified; the later edits and
      // the attachment go out with ListItems.CommitChanges as 2.0.
      item.CommitChanges();
      item.Properties["Title"].SetValue("Final");
      item.Properties["Modified"].SetValue(new DateTime(2002, 1, 1, 0, 0, 0), true);
      item.Properties["Editor"].SetValue("DOMAIN\\bob", true);
      string path = Path.Combine(Path.GetTempPath(), "notes.txt");
      File.WriteAllText(path, "attached");
      item.UploadAttachment(new FileInfo(path));
      source.ListItems.CommitChanges();

      SPListItem read = List("Source").FetchItem(item.ID);
      Assert.Equal("Final", read["Title"]);
      Assert.Equal(2.5, read["Amount"]);
      Assert.Equal("DOMAIN\\bob", read["Author"]);
      Assert.Equal("DOMAIN\\bob", read["Editor"]);
      Assert.Equal(new DateTime(2001, 2, 3, 4, 5, 6), read["Created"]);
      Assert.Equal(new DateTime(2002, 1, 1), read["Modified"]);
      // Version 1.0 keeps the earlier title, and its Modified attribute is written as "yyyy-MM-dd
      // HH:mm:ss".
      Assert.Equal(new[] { "1.0", "2.0" }, read.VersionIndices);
      XmlNode first = read.GetVersionXmlByLabel("1.0");
      Assert.Equal("First draft", first.Attributes["Title"].Value);
      Assert.Equal("2001-02-03 04:05:06", first.Attributes["Modified"].Value);
      Assert.Equal("notes.txt", read.Attachments[0].FileName);
      Assert.Equal("attached", Encoding.UTF8.GetString(read.Attachments[0].FileContents));

      XmlDocument xml = new XmlDocument();
      xml.LoadXml(read.ToXml(SPListItem.XmlFormat.Versions, m_site));
      Assert.Equal("Final", xml.SelectSingleNode("/Method/Field[@Name='Title']").InnerText);
      // Meta strings hold "name;type|value" entries, the same form passed as metadata to
      // PutDocument below.
      Assert.Contains("Title;SW|Final", read.ToMetaString(m_site));

      SPListItemCollection items = List("Source").ListItems;
      // Find returns the row index of the first item whose Title is "Final"; removal takes effect
      // only on CommitChanges, after which FetchItem returns null for the old ID.
      items.RemoveAt(items.Find(items.Properties["Title"], "Final"));
      items.CommitChanges();
      Assert.Null(List("Source").FetchItem(item.ID));
    }

    [Fact]
    public void Documents_put_in_a_folder_come_back_byte_for_byte_with_their_versions_and_folders_go()
    {
      SPList docs = List("Docs");
      // The same edit info sets author, editor and both times on the folder and on every document
      // put below.
      Documents.DocumentEditInfo info = new Documents.DocumentEditInfo(m_site.SiteContext)
      {
        CreatedBy = "DOMAIN\\bob", ModifiedBy = "DOMAIN\\bob", CreatedOn = new DateTime(2003, 3, 3, 3, 3, 3), ModifiedOn = new DateTime(2004, 4, 4, 4, 4, 4)
      };
      Lists.AddFolder(docs, "Specs", info);
      IFolder specs = List("Docs").SubFolders["Specs"];
      Assert.Equal("DOMAIN\\bob", specs.EditInfo.CreatedBy);
      Assert.Equal(new DateTime(2003, 3, 3, 3, 3, 3), specs.EditInfo.CreatedOn);

      // Different lengths make the two versions tell apart by size.
      byte[] first = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
      byte[] second = Enumerable.Range(0, 5000).Select(i => (byte)(i * 13 + 1)).ToArray();
      string name = "plan.bin";
      // Putting the same name twice in "Docs/Specs" adds a second version; name is passed by ref
      // and the assert after the second put shows it was not changed.
      UploadedData uploaded = Documents.PutDocument(m_site.SiteContext, m_site.ID, null, "Docs/Specs", ref name, "", null, "first", first, info, true, null);
      Assert.Equal(3000, uploaded.FileSize);
      Documents.PutDocument(m_site.SiteContext, m_site.ID, null, "Docs/Specs", ref name, "", null, "second", second, info, true, null);
      Assert.Equal("plan.bin", name);
      string url = m_site.Address + "/Docs/Specs/plan.bin";
      Assert.Equal(second, WebClient.DownloadURLToByteArray(m_site.SiteContext.Credentials, url, null));
      // download.aspx takes the server-relative path, escaped, and returns the same current bytes
      // as the direct URL.
      Assert.Equal(second, WebClient.DownloadURLToByteArray(m_site.SiteContext.Credentials, m_site.Address + "/_layouts/download.aspx?SourceUrl=" + Uri.EscapeDataString(SitePath + "/Docs/Specs/plan.bin"), null));

      // the extensions service cannot put into a folder that is not there: FrontPage RPC then makes it
      string deep = "deep.txt";
      // The data argument is null and the plan.bin URL is passed as the source, so the new file
      // gets plan.bin's current bytes, as the download below shows; "Title;SW|Deep" sets the
      // item's Title.
      UploadedData fallback = Documents.PutDocument(m_site.SiteContext, m_site.ID, url, "Docs/New/Deeper", ref deep, "Title;SW|Deep", m_site.SiteContext.Credentials, "", null, info, true, null);
      Assert.NotNull(fallback.ExtensionException);
      Assert.Equal(second, WebClient.DownloadURLToByteArray(m_site.SiteContext.Credentials, m_site.Address + "/Docs/New/Deeper/deep.txt", null));
      // The CAML query matches on FileLeafRef to find the item whatever folder it landed in.
      SPListItem deepItem = List("Docs").FetchItems("<Where><Eq><FieldRef Name=\"FileLeafRef\" /><Value Type=\"File\">deep.txt</Value></Eq></Where>", "<Rec>")[0];
      Assert.Equal("Deep", deepItem["Title"]);
      Assert.Equal("DOMAIN\\bob", deepItem["Author"]);
      Assert.Equal(new DateTime(2004, 4, 4, 4, 4, 4), deepItem["Modified"]);

      SPVersionCollection versions = Versions.GetVersions(List("Docs"), SitePath + "/Docs/Specs/plan.bin");
      // Sorted oldest first, so the last entry is the 5000-byte put and the first one's URL still
      // serves the 3000 original bytes.
      versions.Sort();
      Assert.True(versions.Count >= 2);
      Assert.Equal(second.Length, versions[versions.Count - 1].Size);
      Assert.Equal(first, WebClient.DownloadURLToByteArray(m_site.SiteContext.Credentials, versions[0].URL, null));

      SPFileCollection files = ((SPLibrary)List("Docs")).ThicketDirectories["Specs"].Files;
      Assert.Equal(new[] { "plan.bin" }, files.Cast<SPFile>().Select(f => f.Name));
      Assert.Equal(5000, files["plan.bin"].FileSize);
      // The first move gives a reply with no status list item; repeating the same move gives a
      // reply whose first item carries a status code.
      Assert.Null(Documents.MoveDocument(m_site.SiteContext, "Docs/Specs/plan.bin", "Docs/copy.bin", true, false).SelectSingleNode("/html/ul[1]/li[1]"));
      Assert.Equal("status=589826", Documents.MoveDocument(m_site.SiteContext, "Docs/Specs/plan.bin", "Docs/copy.bin", true, false).SelectSingleNode("/html/ul[1]/li[1]").InnerText);

      Lists.DeleteFolder(m_site.SiteContext, List("Docs").SubFolders["Specs"]);
      Assert.Null(List("Docs").SubFolders["Specs"]);
      // Deleting Specs took plan.bin with it, so only the copied file and the deep file are left
      // in the library.
      Assert.Equal(new[] { "copy.bin", "deep.txt" }, List("Docs").FetchItems("", "<Rec>").Cast<SPListItem>().Select(i => (string)i["FileLeafRef"]).OrderBy(n => n));
    }

    [Fact]
    public void Views_added_then_updated_hold_the_new_fields_until_deleted()
    {
      XmlDocument doc = new XmlDocument();
      // ViewFields is given, so the view is not all-columns; RowLimit and the Amount-below-5
      // filter go into the new view.
      doc.LoadXml("<View DisplayName=\"Cheap\"><Query><Where><Lt><FieldRef Name=\"Amount\" /><Value Type=\"Number\">5</Value></Lt></Where></Query>"
        + "<ViewFields><FieldRef Name=\"Title\" /></ViewFields><RowLimit>30</RowLimit></View>");
      Lists.AddView(List("Source"), doc.DocumentElement);
      SPView cheap = List("Source").Views["Cheap"];
      Assert.False(cheap.IsAllColumns);
      // The same XML node is edited and sent again; UpdateView takes the existing view as the one
      // to change.
      doc.DocumentElement.SelectSingleNode("ViewFields").InnerXml = "<FieldRef Name=\"Title\" /><FieldRef Name=\"Amount\" />";
      Lists.UpdateView(cheap.ParentList, doc.DocumentElement, cheap);
      XmlNode schema = List("Source").Views["Cheap"].GetXml();
      // local-name() matches the schema's elements whatever namespace they carry; the field order
      // is kept as sent.
      Assert.Equal(new[] { "Title", "Amount" }, schema.SelectNodes("*[local-name()='ViewFields']/*").Cast<XmlNode>().Select(f => f.Attributes["Name"].Value));
      Assert.Contains("Lt", schema.SelectSingleNode("*[local-name()='Query']").InnerXml);
      Lists.DeleteView(List("Source"), List("Source").Views["Cheap"]);
      Assert.Null(List("Source").Views["Cheap"]);
    }

    [Fact]
    public void Text_rules_of_names_users_and_meta_info()
    {
      Assert.True(RPCUtil.ValidSiteName("team-2"));
      Assert.False(RPCUtil.ValidSiteName("a/b"));
      // A slash, a leading underscore or an empty name make a site name invalid.
      Assert.False(RPCUtil.ValidSiteName("_private"));
      Assert.False(RPCUtil.ValidSiteName(""));
      // Colons and question marks are dropped and the doubled dot becomes one; a name with nothing
      // usable left becomes "Page".
      Assert.Equal("Sales Q1.Report", RPCUtil.ValidSPSDocName("Sales: Q1..Report?"));
      Assert.Equal("Page", RPCUtil.ValidSPSDocName("###"));
      // The key part, before the first ';', encodes the space as '+'.
      Assert.Equal("my+key", RPCUtil.GetFPKeyValuePair("my key", "").Split(';')[0]);
      string failed = null;
      // The id before ";#" is not kept as given; the result still ends with the login. A login the
      // site does not know gives null and is added to the failure text.
      Assert.EndsWith(";#DOMAIN\\bob", RPCUtil.MapUser("99;#DOMAIN\\bob", m_site, m_site, ref failed));
      Assert.Null(failed);
      Assert.Null(RPCUtil.MapUser("DOMAIN\\nobody", m_site, m_site, ref failed));
      Assert.Contains("DOMAIN\\nobody", failed);
    }
  }
}
