// Stand-in for a SharePoint 2007 server: the read operations of its web services and FrontPage RPC, each
// answered from the stand-in object model (stubs/SharePoint) in the shapes of SharePoint's public contracts
// (Lists.asmx, Webs.asmx, Views.asmx, UserGroup.asmx, Sites.asmx, Admin.asmx, SiteData.asmx, Authentication.asmx).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;

namespace SharePointServer
{
  internal partial class Operations
  {
    internal static readonly XNamespace SharePointSoap = "http://schemas.microsoft.com/sharepoint/soap/";
    private static readonly XNamespace Directory = "http://schemas.microsoft.com/sharepoint/soap/directory/";
    private static readonly XNamespace Admin = "http://schemas.microsoft.com/sharepoint/soap/admin/";
    private static readonly XNamespace Rowset = "urn:schemas-microsoft-com:rowset";
    private static readonly XNamespace Z = "#RowsetSchema";

    /// <summary>The server's version: that of the object model it runs on.</summary>
    internal static readonly string Version = typeof(SPSite).Assembly.GetName().Version.ToString();

    /// <summary>The list templates a web offers: Name, DisplayName, server template, base type.</summary>
    private static readonly object[][] s_listTemplates =
    {
      new object[] { "doclib", "Document Library", 101, 1 }, new object[] { "xmlform", "Form Library", 115, 1 },
      new object[] { "webpagelib", "Wiki Page Library", 119, 1 }, new object[] { "piclib", "Picture Library", 109, 1 },
      new object[] { "announce", "Announcements", 104, 0 }, new object[] { "contacts", "Contacts", 105, 0 },
      new object[] { "discuss", "Discussion Board", 108, 3 }, new object[] { "links", "Links", 103, 0 },
      new object[] { "events", "Calendar", 106, 0 }, new object[] { "tasks", "Tasks", 107, 0 },
      new object[] { "issue", "Issue Tracking", 1100, 5 }, new object[] { "custlist", "Custom List", 100, 0 },
      new object[] { "datasrcs", "Data Sources", 110, 1 }, new object[] { "survey", "Survey", 102, 4 }
    };

    /// <summary>The built-in content types: name, id, the list base types that carry them ("" = every list).</summary>
    private static readonly string[][] s_contentTypes =
    {
      new[] { "Item", "0x01", "GenericList Survey Issue" }, new[] { "Document", "0x0101", "DocumentLibrary" },
      new[] { "Folder", "0x0120", "" }, new[] { "Discussion", "0x012002", "DiscussionBoard" }, new[] { "Message", "0x0107", "DiscussionBoard" },
      new[] { "Announcement", "0x0104", "" }, new[] { "Event", "0x0102", "" }, new[] { "Task", "0x0108", "" },
      new[] { "Link", "0x0105", "" }, new[] { "Contact", "0x0106", "" }, new[] { "Issue", "0x0103", "" }
    };

    private readonly SPWeb m_web;
    private readonly string m_authority;
    private readonly Uri m_requestUrl;
    private readonly string m_login;

    internal Operations(SPWeb web, Uri requestUrl, string login)
    {
      m_web = web;
      m_requestUrl = requestUrl;
      m_authority = requestUrl.GetLeftPart(UriPartial.Authority);
      m_login = login;
    }

    /// <summary>A cookie the answer sets (forms sign-in).</summary>
    internal Cookie Cookie { get; private set; }

    /// <summary>Runs an operation of a service and gives its &lt;…Response&gt; element.</summary>
    internal XElement Call(string service, string operation, XElement call)
    {
      XNamespace ns = service.Equals("UserGroup", StringComparison.OrdinalIgnoreCase) ? Directory
        : service.Equals("Admin", StringComparison.OrdinalIgnoreCase) ? Admin : SharePointSoap;
      object result;
      switch (service.ToLowerInvariant() + "/" + operation)
      {
        case "webs/GetWeb": result = WebXml(ResolveWeb(Parameter(call, "webUrl"))); break;
        case "webs/GetWebCollection": result = new XElement(ns + "Webs", m_web.Node.Elements("Web").Select(w => new XElement(ns + "Web",
            new XAttribute("Title", (string)w.Attribute("Title")), new XAttribute("Url", Absolute((string)w.Attribute("ServerRelativeUrl")))))); break;
        // Every template goes out with Hidden="FALSE", and the list is the same fixed set for any
        // web. SharePoint lists the templates the web actually offers and flags the hidden ones.
        case "webs/GetListTemplates": result = new XElement(ns + "ListTemplates", s_listTemplates.Select(t => new XElement(ns + "ListTemplate",
            new XAttribute("Name", t[0]), new XAttribute("DisplayName", t[1]), new XAttribute("Type", t[2]), new XAttribute("BaseType", t[3]), new XAttribute("Hidden", "FALSE")))); break;
        // Any web gets the same fixed built-in table here. SharePoint answers with the content
        // types defined on and inherited by the web that is asked.
        case "webs/GetContentTypes": result = ContentTypes(s_contentTypes); break;
        case "lists/GetListCollection": result = new XElement(ns + "Lists", m_web.AllLists.Select(l => ListXml(l, false))); break;
        case "lists/GetList": result = ListXml(FindList(Parameter(call, "listName")), true); break;
        case "lists/GetListItems": result = ListItems(call); break;
        case "lists/GetListContentTypes": result = ListContentTypes(FindList(Parameter(call, "listName"))); break;
        case "views/GetViewCollection": result = new XElement(ns + "Views", Views(FindList(Parameter(call, "listName"))).Select(v => ViewXml(v, false))); break;
        case "views/GetView": result = ViewXml(FindView(FindList(Parameter(call, "listName")), Parameter(call, "viewName")), true); break;
        case "usergroup/GetUserCollectionFromWeb":
        case "usergroup/GetUserCollectionFromSite": result = new XElement(ns + operation, new XElement(ns + "Users", Users().Select(u => UserXml(u)))); break;
        case "usergroup/GetGroupCollectionFromWeb":
        case "usergroup/GetGroupCollectionFromSite": result = new XElement(ns + operation, new XElement(ns + "Groups", m_web.Site.Node.Elements("Group").Select(g => new XElement(ns + "Group",
            new XAttribute("ID", (string)g.Attribute("ID")), new XAttribute("Name", (string)g.Attribute("Name")), new XAttribute("Description", (string)g.Attribute("Description") ?? ""))))); break;
        case "usergroup/GetCurrentUserInfo":
          SPUser user = Users().FirstOrDefault(u => string.Equals(u.LoginName, m_login, StringComparison.OrdinalIgnoreCase));
          if (user == null)
          {
            throw new InvalidOperationException("User cannot be found.");
          }
          result = new XElement(ns + "GetUserInfo", UserXml(user)); break;
        case "sites/GetSiteTemplates":
          return new XElement(ns + "GetSiteTemplatesResponse", new XElement(ns + "GetSiteTemplatesResult", 0),
            new XElement(ns + "TemplateList", m_web.Site.GetWebTemplates(uint.Parse(Parameter(call, "LCID"), CultureInfo.InvariantCulture)).Cast<SPWebTemplate>().Select(t => new XElement(ns + "Template",
              new XAttribute("Name", t.Name), new XAttribute("Title", t.Title), new XAttribute("Description", t.Description ?? ""),
              new XAttribute("IsHidden", t.IsHidden), new XAttribute("IsRootWebOnly", t.IsRootWebOnly), new XAttribute("IsSubWebOnly", t.IsSubWebOnly)))));
        case "admin/GetLanguages": result = new XElement(ns + "Languages", m_web.RegionalSettings.InstalledLanguages.Cast<SPLanguage>().Select(l => new XElement(ns + "LCID", l.LCID))); break;
        case "sitedata/GetContent": result = Content(Parameter(call, "objectType"), Parameter(call, "objectId")).ToString(SaveOptions.DisableFormatting); break;
        // The username and password in the call are never read, so every login succeeds with
        // ErrorCode NoError and a fresh random cookie value. SharePoint checks the credentials and
        // answers PasswordNotMatch when they fail.
        case "authentication/Login":
          Cookie = new Cookie("FedAuth", Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "/");
          return new XElement(ns + "LoginResponse", new XElement(ns + "LoginResult", new XElement(ns + "CookieName", Cookie.Name), new XElement(ns + "ErrorCode", "NoError")));
        default:
          if (!CallWrite(service, operation, call, ns, out result) && !CallSite(service, operation, call, ns, out result))
            throw new NotSupportedException("The SharePoint stand-in does not answer " + service + ".asmx " + operation);
          break;
      }
      return new XElement(ns + operation + "Response", new XElement(ns + operation + "Result", result));
    }

    /// <summary>A FrontPage RPC method: the lines of its answer packet after the method line.</summary>
    internal string FrontPage(string method, Dictionary<string, string> form)
    {
      if (method == "server version")
      {
        string[] parts = Version.Split('.');
        return "<p>server version=\n<ul>\n<li>major ver=" + parts[0] + "\n<li>minor ver=" + parts[1] + "\n<li>phase ver=" + parts[2] + "\n<li>ver incr=" + parts[3] + "\n</ul>\n<p>source control=1\n";
      }
      string answer = FrontPageWrite(method, form) ?? FrontPageSite(method, form);
      if (answer != null)
        return answer;
      return "<p>status=\n<ul>\n<li>status=589825\n<li>osstatus=0\n<li>msg=The method " + method + " is not answered by the SharePoint stand-in\n</ul>\n";
    }

    // ---- webs ----

    private string Absolute(string serverRelativeUrl)
    {
      return m_authority + (serverRelativeUrl == "/" ? "" : serverRelativeUrl);
    }

    private SPWeb ResolveWeb(string url)
    {
      if (string.IsNullOrEmpty(url))
      {
        return m_web;
      }
      string authority;
      SPWeb web = Server.OpenWeb(m_requestUrl, ContentStore.SplitUrl(url, out authority));
      if (web == null)
      {
        throw new InvalidOperationException("There is no Web named \"" + url + "\".");
      }
      return web;
    }

    private XElement WebXml(SPWeb web)
    {
      return new XElement(SharePointSoap + "Web", new XAttribute("Title", web.Title ?? ""), new XAttribute("Url", Absolute(web.ServerRelativeUrl)),
        new XAttribute("Description", web.Description ?? ""), new XAttribute("Language", web.RegionalSettings.LocaleId), new XAttribute("Theme", (string)web.Node.Attribute("Theme") ?? ""),
        new XAttribute("Id", web.ID.ToString("B")));
    }

    // ---- lists, fields and content types ----

    private SPList FindList(string name)
    {
      Guid id;
      SPList list = Guid.TryParse(name, out id) ? m_web.AllLists.FirstOrDefault(l => l.ID == id)
        : m_web.AllLists.FirstOrDefault(l => string.Equals(l.Title, name, StringComparison.OrdinalIgnoreCase));
      if (list == null)
      {
        throw new InvalidOperationException("List does not exist. The page you selected contains a list that does not exist.");
      }
      return list;
    }

    private static string Flag(XElement node, string name)
    {
      return ContentStore.Flag(node, name) ? "True" : "False";
    }

    private XElement ListXml(SPList list, bool withFields)
    {
      List<SPListItem> items = list.AllItems.ToList();
      DateTime modified = items.Select(i => i["Modified"]).OfType<DateTime>().DefaultIfEmpty(DateTime.Now).Max();
      XElement defaultView = Views(list).FirstOrDefault(v => !ContentStore.Flag(v, "Hidden"));
      // AllowDeletion is always "True" here, whatever the list's own setting, unlike SharePoint,
      // which reports the list's value.
      XElement xml = new XElement(SharePointSoap + "List", new XAttribute("ID", list.ID.ToString("B").ToUpperInvariant()), new XAttribute("Name", list.ID.ToString("B").ToUpperInvariant()),
        new XAttribute("Title", list.Title), new XAttribute("Description", (string)list.Node.Attribute("Description") ?? ""),
        new XAttribute("DefaultViewUrl", defaultView == null ? "" : ViewUrl(list, defaultView)), new XAttribute("BaseType", (int)list.BaseType),
        new XAttribute("ServerTemplate", (string)list.Node.Attribute("Template")), new XAttribute("Modified", modified.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture)),
        new XAttribute("ItemCount", items.Count), new XAttribute("Hidden", Flag(list.Node, "Hidden")),
        new XAttribute("OnQuickLaunch", Flag(list.Node, "OnQuickLaunch")), new XAttribute("WelcomePage", (string)list.Node.Attribute("WelcomePage") ?? ""),
        new XAttribute("EnableVersioning", Flag(list.Node, "EnableVersioning")), new XAttribute("EnableMinorVersion", Flag(list.Node, "EnableMinorVersions")),
        new XAttribute("EnableModeration", Flag(list.Node, "EnableModeration")), new XAttribute("AllowDeletion", "True"),
        new XAttribute("MultipleDataList", Flag(list.Node, "MultipleDataList")), new XAttribute("RootFolder", list.RootUrl),
        new XAttribute("WebFullUrl", m_web.ServerRelativeUrl), new XAttribute("DocTemplateUrl", (string)list.Node.Attribute("DocumentTemplateUrl") ?? ""));
      if (withFields)
      {
        xml.Add(new XElement(SharePointSoap + "Fields", list.Node.Elements("Field").Select(f => FieldXml(f))));
      }
      return xml;
    }

    private static XElement FieldXml(XElement field)
    {
      XElement xml = new XElement(SharePointSoap + "Field", field.Attributes().Select(a => new XAttribute(a.Name,
        a.Value == "true" ? "TRUE" : a.Value == "false" ? "FALSE" : a.Value)));
      xml.SetAttributeValue("ID", ((Guid)field.Attribute("ID")).ToString("B"));
      xml.SetAttributeValue("StaticName", (string)field.Attribute("Name"));
      return xml;
    }

    private XElement ContentTypes(IEnumerable<string[]> types)
    {
      // Description is always empty in this stub, while SharePoint sends each content type's own
      // description.
      return new XElement(SharePointSoap + "ContentTypes", types.Select(t => new XElement(SharePointSoap + "ContentType",
        new XAttribute("Name", t[0]), new XAttribute("ID", t[1]), new XAttribute("Description", ""))));
    }

    /// <summary>The list's content types: the built-in ones of its base type and those applied to it, then those its items use.</summary>
    private XElement ListContentTypes(SPList list)
    {
      string baseType = list.BaseType.ToString();
      List<string[]> types = s_contentTypes.Where(t => t[2].Split(' ').Contains(baseType) || t[0] == "Folder"
        || list.Node.Elements("ContentType").Any(e => (string)e.Attribute("Name") == t[0])).ToList();
      foreach (string used in list.AllItems.Select(i => i["ContentType"] as string).Where(n => n != null).Distinct())
      {
        if (!types.Any(t => t[0] == used))
        {
          // A content type that items use but the list does not declare gets a made-up ID of
          // "0x01" plus a two-digit count, e.g. "0x0104" when three types are already listed. On
          // SharePoint a list content type's ID is its parent's ID followed by "00" and a GUID.
          types.Add(new[] { used, "0x01" + (types.Count + 1).ToString("X2", CultureInfo.InvariantCulture), "" });
        }
      }
      return ContentTypes(types);
    }

    // ---- items ----

    /// <summary>
    /// Lists.asmx GetListItems: the items of a folder (QueryOptions Folder, else the root folder) that the
    /// CAML query selects, in its order, with the fields of ViewFields (absent: the view's; empty: all).
    /// ViewAttributes Scope: none = files and folders of the folder, Recursive = the files below it,
    /// RecursiveAll = everything below it, FilesOnly = the files of the folder.
    /// </summary>
    private XElement ListItems(XElement call)
    {
      SPList list = FindList(Parameter(call, "listName"));
      string viewName = Parameter(call, "viewName");
      XElement view = string.IsNullOrEmpty(viewName) ? Views(list).FirstOrDefault(v => !ContentStore.Flag(v, "Hidden")) : FindView(list, viewName);
      XElement query = Inner(call, "query");
      if (query == null && view != null)
      {
        query = XElement.Parse("<Query>" + ((string)view.Attribute("Query") ?? "") + "</Query>");
      }
      XElement parameter = Child(call, "viewFields");
      XElement viewFields = parameter == null ? ViewFields(list, view) : Inner(call, "viewFields") ?? new XElement("ViewFields");
      XElement options = Inner(call, "queryOptions");
      string folderOption = Text(Child(options, "Folder"));
      string authority;
      string folder = string.IsNullOrEmpty(folderOption) ? list.RootUrl
        : folderOption.StartsWith("/") || folderOption.Contains("://") ? ContentStore.SplitUrl(folderOption, out authority)
        : ContentStore.SplitUrl(ContentStore.Combine(m_web.ServerRelativeUrl, folderOption), out authority);
      XElement attributes = Child(options, "ViewAttributes");
      string scope = attributes == null ? null : (string)attributes.Attribute("Scope");

      Dictionary<string, string> types = list.Node.Elements("Field").ToDictionary(f => (string)f.Attribute("Name"), f => (string)f.Attribute("Type"));
      IEnumerable<SPListItem> items = list.AllItems.Where(i =>
        scope == "Recursive" ? !i.IsFolder && ContentStore.IsUnder(i.Dir, folder)
        : scope == "RecursiveAll" ? ContentStore.IsUnder(i.Dir, folder)
        : scope == "FilesOnly" ? !i.IsFolder && ContentStore.SamePath(i.Dir, folder)
        : ContentStore.SamePath(i.Dir, folder));
      XElement where = Child(query, "Where");
      if (where != null && where.Elements().Any())
      {
        items = items.Where(i => Caml.Matches(where.Elements().First(), name => Caml.Text(Value(i, name, types))));
      }
      List<SPListItem> sorted = items.ToList();
      XElement orderBy = Child(query, "OrderBy");
      List<XElement> keys = orderBy == null ? new List<XElement>() : orderBy.Elements().Where(e => e.Name.LocalName == "FieldRef").ToList();
      keys.Add(new XElement("FieldRef", new XAttribute("Name", "ID")));
      sorted.Sort((a, b) =>
      {
        foreach (XElement key in keys)
        {
          string name = (string)key.Attribute("Name");
          int order = Caml.CompareValues(Caml.Text(Value(a, name, types)), Caml.Text(Value(b, name, types)));
          if (order != 0)
          {
            return string.Equals((string)key.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase) ? -order : order;
          }
        }
        return 0;
      });
      int limit;
      // Without a positive rowLimit every matching row is returned, and a cut list carries no
      // ListItemCollectionPositionNext. SharePoint falls back to the view's row limit and pages
      // the results.
      if (int.TryParse(Parameter(call, "rowLimit"), out limit) && limit > 0 && sorted.Count > limit)
      {
        sorted = sorted.Take(limit).ToList();
      }

      List<string> fields = viewFields.Elements().Where(e => e.Name.LocalName == "FieldRef").Select(e => (string)e.Attribute("Name")).ToList();
      if (fields.Count == 0)
      {
        fields = types.Keys.Concat(new[] { "EncodedAbsUrl" }).Distinct().ToList();
      }
      // As on SharePoint, a library's rows carry their file's dates whatever the view fields.
      string[] dates = list.BaseType == SPBaseType.DocumentLibrary ? new[] { "Created_x0020_Date", "Last_x0020_Modified" } : new string[0];
      foreach (string always in new[] { "ID", "FileRef", "FileLeafRef", "FileDirRef", "FSObjType", "UniqueId", "ServerUrl" }.Concat(dates))
      {
        if (!fields.Contains(always))
        {
          fields.Add(always);
        }
      }
      return new XElement(SharePointSoap + "listitems", new XAttribute(XNamespace.Xmlns + "rs", Rowset.NamespaceName), new XAttribute(XNamespace.Xmlns + "z", Z.NamespaceName),
        new XElement(Rowset + "data", new XAttribute("ItemCount", sorted.Count), sorted.Select(i => new XElement(Z + "row",
          fields.Select(f => new { Name = f, Value = f == "EncodedAbsUrl" ? Absolute(Uri.EscapeUriString((string)i["FileRef"])) : Value(i, f, types) }).Where(v => v.Value != null).Select(v => new XAttribute("ows_" + XmlName(v.Name), v.Value))))));
    }

    /// <summary>An item's value as GetListItems sends it ("id;#…" for file paths), or null.</summary>
    private static string Value(SPListItem item, string name, Dictionary<string, string> types)
    {
      object value = item[name];
      if (value == null)
      {
        return null;
      }
      string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
        : value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
      switch (name)
      {
        case "FileRef": case "FileDirRef": return item.ID + ";#" + text.TrimStart('/');
        case "Created_x0020_Date": case "Last_x0020_Modified":
        case "FileLeafRef": case "FSObjType": case "UniqueId": return item.ID + ";#" + text;
        default: return text;
      }
    }

    /// <summary>The field's name as an attribute name: an internal name such as Created_x0020_Date is one already.</summary>
    private static string XmlName(string name)
    {
      return System.Xml.XmlConvert.EncodeLocalName(System.Xml.XmlConvert.DecodeName(name));
    }

    // ---- views ----

    private static IEnumerable<XElement> Views(SPList list)
    {
      return list.Node.Elements("View");
    }

    private static XElement FindView(SPList list, string name)
    {
      Guid id;
      XElement view = Guid.TryParse(name ?? "", out id) ? Views(list).FirstOrDefault(v => (Guid)v.Attribute("ID") == id)
        : string.IsNullOrEmpty(name) ? Views(list).FirstOrDefault(v => !ContentStore.Flag(v, "Hidden"))
        : Views(list).FirstOrDefault(v => string.Equals((string)v.Attribute("Title"), name, StringComparison.OrdinalIgnoreCase));
      if (view == null)
      {
        throw new InvalidOperationException("The view does not exist.");
      }
      return view;
    }

    /// <summary>A view's page: Forms/&lt;name&gt;.aspx in a library, &lt;name&gt;.aspx in a list.</summary>
    private static string ViewUrl(SPList list, XElement view)
    {
      string page = ((string)view.Attribute("Title") ?? "").Replace(" ", "") + ".aspx";
      return ContentStore.Combine(list.RootUrl, list.BaseType == SPBaseType.DocumentLibrary ? "Forms/" + page : page);
    }

    /// <summary>The fields a view shows: those stored with it, else every field that is not read-only.</summary>
    private static XElement ViewFields(SPList list, XElement view)
    {
      XElement stored = view == null ? null : view.Element("ViewFields");
      if (stored != null)
      {
        return new XElement(SharePointSoap + "ViewFields", stored.Elements("FieldRef").Select(f => new XElement(SharePointSoap + "FieldRef", new XAttribute("Name", (string)f.Attribute("Name")))));
      }
      return new XElement(SharePointSoap + "ViewFields", list.Node.Elements("Field").Where(f => !ContentStore.Flag(f, "ReadOnly"))
        .Select(f => new XElement(SharePointSoap + "FieldRef", new XAttribute("Name", (string)f.Attribute("Name")))));
    }

    private XElement ViewXml(XElement view, bool withSchema)
    {
      SPList list = m_web.AllLists.First(l => l.Node == view.Parent);
      XElement first = Views(list).FirstOrDefault(v => !ContentStore.Flag(v, "Hidden"));
      // Type is always "HTML" here, even though SharePoint views can also be calendar, grid or
      // other kinds.
      XElement xml = new XElement(SharePointSoap + "View", new XAttribute("Name", ((Guid)view.Attribute("ID")).ToString("B").ToUpperInvariant()),
        new XAttribute("DefaultView", view == first ? "TRUE" : "FALSE"), new XAttribute("Type", "HTML"), new XAttribute("DisplayName", (string)view.Attribute("Title") ?? ""),
        new XAttribute("Url", ViewUrl(list, view)), new XAttribute("Hidden", ContentStore.Flag(view, "Hidden") ? "TRUE" : "FALSE"));
      if (withSchema)
      {
        XElement query = XElement.Parse("<Query>" + ((string)view.Attribute("Query") ?? "") + "</Query>");
        // The RowLimit here is always 100, paged, for every view, instead of the limit stored with
        // the view as in SharePoint.
        xml.Add(new XElement(SharePointSoap + "Query", query.Elements()), ViewFields(list, view), new XElement(SharePointSoap + "RowLimit", new XAttribute("Paged", "TRUE"), 100));
      }
      return xml;
    }

    // ---- users ----

    private IEnumerable<SPUser> Users()
    {
      return m_web.SiteUsers.Cast<SPUser>();
    }

    private static XElement UserXml(SPUser user)
    {
      return new XElement(Directory + "User", new XAttribute("ID", user.ID), new XAttribute("Sid", user.Sid), new XAttribute("Name", user.Name ?? user.LoginName),
        new XAttribute("LoginName", user.LoginName), new XAttribute("Email", user.Email), new XAttribute("Notes", user.Notes),
        new XAttribute("IsSiteAdmin", user.IsSiteAdmin ? "True" : "False"), new XAttribute("IsDomainGroup", user.IsDomainGroup ? "True" : "False"));
    }

    // ---- site data ----

    /// <summary>SiteData.asmx GetContent: a web application (with its name and managed paths) and its one content
    /// database, or that database's sites.</summary>
    private XElement Content(string objectType, string objectId)
    {
      SPWebApplication application = null;
      foreach (SPWebApplication candidate in SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications)
      {
        if (application == null || candidate.AlternateUrls[0].Uri.Port == m_requestUrl.Port)
        {
          application = candidate;
        }
      }
      if (objectType == "VirtualServer")
      {
        return new XElement("VirtualServer", new XElement("Metadata", new XAttribute("URL", m_authority + "/"), new XAttribute("Name", application.Name), new XAttribute("Version", Version)),
          new XElement("ContentDatabases", new XElement("ContentDatabase", new XAttribute("ID", application.Name))),
          new XElement("Paths", application.Prefixes.Cast<SPPrefix>().Where(p => p.Name != "").Select(p => new XElement("Path", new XAttribute("Name", p.Name)))));
      }
      if (objectType == "ContentDatabase")
      {
        return new XElement("ContentDatabase", new XElement("Metadata", new XAttribute("ID", objectId)),
          new XElement("Sites", application.Sites.Cast<SPSite>().Select(s => new XElement("Site", new XAttribute("URL", Absolute(s.ServerRelativeUrl)), new XAttribute("ID", s.ID.ToString("B"))))));
      }
      throw new NotSupportedException("The SharePoint stand-in does not give the content of " + objectType);
    }

    // ---- parameters ----

    private static XElement Child(XElement parent, string localName)
    {
      return parent == null ? null : parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
    }

    private static string Text(XElement element)
    {
      return element == null ? null : element.Value;
    }

    private static string Parameter(XElement call, string name)
    {
      return Text(Child(call, name));
    }

    /// <summary>The element a parameter holds (e.g. &lt;Query&gt; in &lt;query&gt;), or null.</summary>
    private static XElement Inner(XElement call, string name)
    {
      XElement parameter = Child(call, name);
      return parameter == null ? null : parameter.Elements().FirstOrDefault();
    }
  }
}
