// Stand-in for the SharePoint 2007 server: the content store behind this stand-in object model.
// It is a folder of XML (farm.xml: web applications, languages, templates, user profiles, audiences;
// sites/<id>.xml: one site collection each, with its webs, lists, items, files, versions, users, groups,
// alerts, web parts). Every open reads the folder and every Update() writes it, so two processes can share it.
// The folder comes from ContentStore.DataFolder, else from the environment variable SHAREPOINT_STANDIN_DATA.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

[assembly: AssemblyVersion("12.0.0.0")]

namespace Microsoft.SharePoint.StandIn
{
  public static class ContentStore
  {
    public const string DataFolderVariable = "SHAREPOINT_STANDIN_DATA";
    public const string DefaultWebApplicationUrl = "http://localhost/";
    internal static readonly object Sync = new object();
    private static string s_dataFolder;

    /// <summary>The folder of XML that holds the content; set by the host, else read from SHAREPOINT_STANDIN_DATA.</summary>
    public static string DataFolder
    {
      get
      {
        string folder = s_dataFolder ?? Environment.GetEnvironmentVariable(DataFolderVariable);
        if (string.IsNullOrEmpty(folder))
        {
          throw new InvalidOperationException("The SharePoint stand-in has no data folder: set " + DataFolderVariable + " or give one on the command line");
        }
        return folder;
      }
      set { s_dataFolder = value; }
    }

    private static string FarmFile { get { return Path.Combine(DataFolder, "farm.xml"); } }
    private static string SitesFolder { get { return Path.Combine(DataFolder, "sites"); } }

    /// <summary>When the folder holds no site collection, creates a web application at webApplicationUrl
    /// (default http://localhost/) with a sample site collection at its root; returns that site's URL.</summary>
    public static string EnsureSample(string webApplicationUrl)
    {
      lock (Sync)
      {
        XDocument farm = LoadFarm();
        XElement webApp = farm.Root.Element("WebApplication");
        if (webApp == null)
        {
          webApp = AddWebApplication(farm, webApplicationUrl ?? DefaultWebApplicationUrl);
          Save(farm);
        }
        if (Directory.Exists(SitesFolder) && Directory.GetFiles(SitesFolder, "*.xml").Length > 0)
        {
          return null;
        }
        XDocument site = CreateSite(webApp, "/", "Sample Site", "A sample site collection of the SharePoint stand-in", 1033, "STS#0",
          new[] { "DOMAIN\\admin", "Administrator", "admin@example.com" }, null);
        XElement rootWeb = site.Root.Element("Web");
        AddUser(site, "DOMAIN\\alice", "Alice", "alice@example.com", "", false);
        AddUser(site, "DOMAIN\\bob", "Bob", "bob@example.com", "", false);
        XElement pages = AddList(rootWeb, "Pages", "Pages", SPBaseType.DocumentLibrary, 850);
        pages.SetAttributeValue("EnableModeration", true);
        pages.SetAttributeValue("EnableVersioning", true);
        pages.SetAttributeValue("EnableMinorVersions", true);
        AddList(rootWeb, "Forms", "Forms", SPBaseType.DocumentLibrary, 115);
        XElement survey = AddList(rootWeb, "Survey", "Lists/Survey", SPBaseType.Survey, 102);
        AddField(survey, "Q1", "Text", false, "What is your favourite colour?");
        AddField(survey, "Q2", "Number", false, "How many sites do you own?");
        AddWeb(rootWeb, "/subsite", "Sub Site", "STS#0", 1033);
        Save(site);
        return Url(webApp, "/");
      }
    }

    // ---- files ----

    internal static XDocument LoadFarm()
    {
      lock (Sync)
      {
        if (File.Exists(FarmFile))
        {
          XDocument doc = XDocument.Load(FarmFile);
          doc.AddAnnotation(new StoreFile { Path = FarmFile });
          return doc;
        }
        XDocument farm = new XDocument(new XElement("Farm"));
        farm.AddAnnotation(new StoreFile { Path = FarmFile });
        AddFarmDefaults(farm.Root);
        return farm;
      }
    }

    internal static IEnumerable<XDocument> LoadSites()
    {
      lock (Sync)
      {
        if (!Directory.Exists(SitesFolder))
        {
          return new XDocument[0];
        }
        List<XDocument> sites = new List<XDocument>();
        foreach (string file in Directory.GetFiles(SitesFolder, "*.xml"))
        {
          XDocument doc = XDocument.Load(file);
          doc.AddAnnotation(new StoreFile { Path = file });
          sites.Add(doc);
        }
        return sites;
      }
    }

    internal static void Save(XDocument doc)
    {
      lock (Sync)
      {
        string path = doc.Annotation<StoreFile>().Path;
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        doc.Save(path);
      }
    }

    internal static void Delete(XDocument doc)
    {
      lock (Sync)
      {
        File.Delete(doc.Annotation<StoreFile>().Path);
      }
    }

    private class StoreFile
    {
      public string Path;
    }

    // ---- creation ----

    private static void AddFarmDefaults(XElement farm)
    {
      farm.Add(new XElement("Language", new XAttribute("LCID", 1033), new XAttribute("Name", "English"),
        Template("STS#0", "Team Site", "A site for teams to create, organize, and share information.", false),
        Template("STS#1", "Blank Site", "A blank site.", false),
        Template("MPS#0", "Basic Meeting Workspace", "A site to plan, organize, and capture the results of a meeting.", false),
        Template("BLOG#0", "Blog", "A site for a person or team to post ideas, observations, and expertise.", false),
        Template("SPS#0", "SharePoint Portal Server Site", "", true)));
      string[][] properties =
      {
        new[] { "AccountName", "string" }, new[] { "FirstName", "string" }, new[] { "LastName", "string" },
        new[] { "PreferredName", "string" }, new[] { "WorkPhone", "string" }, new[] { "WorkEmail", "string" },
        new[] { "Department", "string" }, new[] { "Title", "string" }, new[] { "Manager", "person" },
        new[] { "AboutMe", "HTML" }, new[] { "SPS-Skills", "string" }, new[] { "SPS-Birthday", "datenoyear" },
        new[] { "SPS-HireDate", "date" }, new[] { "UserProfile_GUID", "unique identifier" }
      };
      foreach (string[] property in properties)
      {
        farm.Add(new XElement("ProfileProperty", new XAttribute("Name", property[0]), new XAttribute("Type", property[1])));
      }
    }

    private static XElement Template(string name, string title, string description, bool hidden)
    {
      return new XElement("WebTemplate", new XAttribute("Name", name), new XAttribute("Title", title), new XAttribute("Description", description),
        new XAttribute("IsHidden", hidden), new XAttribute("IsRootWebOnly", name.StartsWith("SPS")), new XAttribute("IsSubWebOnly", false));
    }

    internal static XElement AddWebApplication(XDocument farm, string url)
    {
      Uri uri = new Uri(url);
      XElement webApp = new XElement("WebApplication", new XAttribute("Name", "SharePoint - " + uri.Port), new XAttribute("Url", uri.GetLeftPart(UriPartial.Authority) + "/"),
        new XElement("Prefix", new XAttribute("Name", ""), new XAttribute("Type", "ExplicitInclusion")),
        new XElement("Prefix", new XAttribute("Name", "sites"), new XAttribute("Type", "WildcardInclusion")));
      farm.Root.Add(webApp);
      return webApp;
    }

    /// <summary>Creates and saves a site collection; owners are {login, name, email} or null.</summary>
    internal static XDocument CreateSite(XElement webApp, string path, string title, string description, uint lcid, string template, string[] owner, string[] secondOwner)
    {
      lock (Sync)
      {
        foreach (XDocument other in LoadSites())
        {
          if ((string)other.Root.Attribute("WebApplication") == (string)webApp.Attribute("Name") && SamePath((string)other.Root.Attribute("ServerRelativeUrl"), path))
          {
            throw new InvalidOperationException("Another site already exists at " + Url(webApp, path) + ". Delete this site before attempting to create a new site with the same URL.");
          }
        }
        Guid id = Guid.NewGuid();
        XDocument site = new XDocument(new XElement("Site", new XAttribute("ID", id), new XAttribute("ServerRelativeUrl", path),
          new XAttribute("WebApplication", (string)webApp.Attribute("Name")), new XAttribute("WebApplicationUrl", (string)webApp.Attribute("Url")), new XAttribute("NextGroupID", 1)));
        site.AddAnnotation(new StoreFile { Path = System.IO.Path.Combine(SitesFolder, id.ToString() + ".xml") });
        XElement rootWeb = AddWeb(site.Root, path, title, template, lcid);
        rootWeb.SetAttributeValue("Description", description);
        rootWeb.SetAttributeValue("UniquePerms", true);
        XElement users = AddList(rootWeb, "User Information List", "_catalogs/users", SPBaseType.GenericList, 112);
        users.SetAttributeValue("Hidden", true);
        AddList(rootWeb, "Master Page Gallery", "_catalogs/masterpage", SPBaseType.DocumentLibrary, 116);
        foreach (string[] field in new[] { new[] { "Name", "Text" }, new[] { "EMail", "Text" }, new[] { "Notes", "Note" }, new[] { "IsSiteAdmin", "Boolean" },
          new[] { "Sid", "Text" }, new[] { "UserToken", "Text" }, new[] { "Department", "Text" }, new[] { "JobTitle", "Text" }, new[] { "WorkPhone", "Text" },
          new[] { "FirstName", "Text" }, new[] { "LastName", "Text" }, new[] { "UserName", "Text" }, new[] { "IsActive", "Boolean" }, new[] { "Deleted", "Boolean" } })
        {
          AddField(users, field[0], field[1], false, field[0]);
        }
        foreach (string[] user in new[] { owner, secondOwner })
        {
          if (user != null)
          {
            AddUser(site, user[0], user[1], user[2], "", true);
            rootWeb.Add(new XElement("RoleAssignment", new XAttribute("Member", user[0]), new XAttribute("Role", "Full Control")));
          }
        }
        foreach (string group in new[] { " Owners", " Members", " Visitors" })
        {
          int groupId = (int)site.Root.Attribute("NextGroupID");
          site.Root.SetAttributeValue("NextGroupID", groupId + 1);
          site.Root.Add(new XElement("Group", new XAttribute("ID", groupId), new XAttribute("Name", title + group)));
          rootWeb.Add(new XElement("RoleAssignment", new XAttribute("Member", title + group), new XAttribute("Role", group == " Owners" ? "Full Control" : group == " Members" ? "Contribute" : "Read")));
        }
        Save(site);
        return site;
      }
    }

    internal static XElement AddWeb(XElement parent, string path, string title, string template, uint lcid)
    {
      XElement web = new XElement("Web", new XAttribute("ID", Guid.NewGuid()), new XAttribute("ServerRelativeUrl", path), new XAttribute("Title", title ?? ""),
        new XAttribute("Description", ""), new XAttribute("Template", template ?? "STS#0"), new XAttribute("LCID", lcid), new XAttribute("UniquePerms", false),
        new XAttribute("TreeViewEnabled", false), new XAttribute("QuickLaunchEnabled", true), new XAttribute("UseShared", parent.Name != "Site"));
      parent.Add(web);
      AddList(web, "Shared Documents", "Shared Documents", SPBaseType.DocumentLibrary, 101);
      if ((template ?? "STS#0").StartsWith("STS#0"))
      {
        AddList(web, "Announcements", "Lists/Announcements", SPBaseType.GenericList, 104);
        AddList(web, "Team Discussion", "Lists/Team Discussion", SPBaseType.DiscussionBoard, 108);
      }
      return web;
    }

    internal static XElement AddList(XElement web, string title, string url, SPBaseType baseType, int template)
    {
      XElement list = new XElement("List", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", title), new XAttribute("Url", url),
        new XAttribute("BaseType", baseType), new XAttribute("Template", template), new XAttribute("NextID", 1), new XAttribute("AlertTemplate", Guid.NewGuid()),
        new XAttribute("EnableVersioning", baseType == SPBaseType.DocumentLibrary), new XAttribute("EnableMinorVersions", false), new XAttribute("EnableModeration", false),
        new XAttribute("UniquePerms", false));
      string[][] fields =
      {
        new[] { "ID", "Counter", "1" }, new[] { "Title", "Text", "" }, new[] { "Created", "DateTime", "1" }, new[] { "Modified", "DateTime", "1" },
        new[] { "Author", "User", "1" }, new[] { "Editor", "User", "1" }, new[] { "ContentType", "Computed", "1" }, new[] { "ContentTypeId", "ContentTypeId", "1" },
        new[] { "_ModerationStatus", "ModStat", "1" }, new[] { "_ModerationComments", "Note", "1" }, new[] { "_UIVersionString", "Text", "1" },
        new[] { "FileRef", "Lookup", "1" }, new[] { "FileLeafRef", "File", "" }
      };
      foreach (string[] field in fields)
      {
        AddField(list, field[0], field[1], field[2] == "1", field[0]);
      }
      switch (baseType)
      {
        case SPBaseType.DocumentLibrary:
          AddField(list, "Modified_x0020_By", "User", true, "Document Modified By");
          AddField(list, "Created_x0020_By", "User", true, "Document Created By");
          AddField(list, "_CheckinComment", "Lookup", true, "Check In Comment");
          AddField(list, "Created_x0020_Date", "DateTime", true, "Created Date");
          AddField(list, "Last_x0020_Modified", "DateTime", true, "Last Modified");
          break;
        case SPBaseType.DiscussionBoard:
          AddField(list, "Body", "Note", false, "Body");
          AddField(list, "DiscussionLastUpdated", "DateTime", true, "Last Updated");
          AddField(list, "Attachments", "Attachments", false, "Attachments");
          break;
        default:
          AddField(list, "Attachments", "Attachments", false, "Attachments");
          break;
      }
      list.Add(new XElement("View", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", baseType == SPBaseType.DocumentLibrary ? "All Documents" : "All Items"),
        new XAttribute("Hidden", false), new XAttribute("Query", "<OrderBy><FieldRef Name=\"ID\" /></OrderBy>")));
      web.Add(list);
      return list;
    }

    internal static void AddField(XElement list, string name, string type, bool readOnly, string title)
    {
      list.Add(new XElement("Field", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Name", name), new XAttribute("Type", type),
        new XAttribute("ReadOnly", readOnly), new XAttribute("DisplayName", title)));
    }

    internal static void AddUser(XDocument site, string login, string name, string email, string notes, bool siteAdmin)
    {
      SPSite spSite = new SPSite(site);
      SPList userList = spSite.RootWeb.SiteUserInfoList;
      SPListItem item = userList.Items.Add();
      item["ContentType"] = "Person";
      item["Name"] = login;
      item["Title"] = name ?? login;
      item["EMail"] = email ?? "";
      item["Notes"] = notes ?? "";
      item["IsSiteAdmin"] = siteAdmin;
      item.AddToList();
    }

    // ---- urls and values ----

    internal static string Url(XElement webApp, string path)
    {
      return ((string)webApp.Attribute("Url")).TrimEnd('/') + (path == "/" ? "" : path);
    }

    /// <summary>Splits an absolute http(s) URL into its authority and decoded path; any other text is taken as a path.</summary>
    internal static string SplitUrl(string url, out string authority)
    {
      authority = null;
      string path = url ?? "";
      Uri uri;
      if (Uri.TryCreate(path, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
      {
        authority = uri.Authority.ToLowerInvariant();
        path = Uri.UnescapeDataString(uri.AbsolutePath);
      }
      int query = path.IndexOf('?');
      if (query >= 0)
      {
        path = path.Substring(0, query);
      }
      return "/" + path.Trim('/');
    }

    internal static bool SamePath(string a, string b)
    {
      return string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }

    internal static bool IsUnder(string path, string root)
    {
      return root == "/" || SamePath(path, root) || path.StartsWith(root.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
    }

    internal static string Combine(string root, string relative)
    {
      relative = (relative ?? "").Trim('/');
      return relative.Length == 0 ? root : root.TrimEnd('/') + "/" + relative;
    }

    internal static void SetValue(XElement owner, string name, object value)
    {
      XElement element = owner.Elements("V").FirstOrDefault(v => (string)v.Attribute("N") == name);
      if (value == null)
      {
        if (element != null) { element.Remove(); }
        return;
      }
      string type = "Text";
      string text;
      if (value is DateTime) { type = "DateTime"; text = ((DateTime)value).ToString("s", CultureInfo.InvariantCulture); }
      else if (value is SPUser) { type = "User"; text = ((SPUser)value).ID + ";#" + ((SPUser)value).LoginName; }
      else if (value is bool) { type = "Boolean"; text = (bool)value ? "1" : "0"; }
      else if (value is int || value is Enum) { type = "Integer"; text = Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture); }
      else if (value is double || value is float) { type = "Number"; text = Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture); }
      else { text = value.ToString(); }
      if (element == null)
      {
        element = new XElement("V", new XAttribute("N", name));
        owner.Add(element);
      }
      element.SetAttributeValue("T", type);
      element.Value = text;
    }

    internal static object GetValue(XElement owner, string name)
    {
      XElement element = owner.Elements("V").FirstOrDefault(v => (string)v.Attribute("N") == name);
      if (element == null)
      {
        return null;
      }
      switch ((string)element.Attribute("T"))
      {
        case "DateTime": return DateTime.Parse(element.Value, CultureInfo.InvariantCulture);
        case "Boolean": return element.Value == "1";
        case "Integer": return int.Parse(element.Value, CultureInfo.InvariantCulture);
        case "Number": return double.Parse(element.Value, CultureInfo.InvariantCulture);
        default: return element.Value;
      }
    }

    internal static bool Flag(XElement element, string name)
    {
      return (bool?)element.Attribute(name) ?? false;
    }
  }
}
