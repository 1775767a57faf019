// Stand-in for the SharePoint 2007 server: site collections, webs and what hangs on a web (users, groups,
// permissions, regional settings, properties, navigation), over the XML content store (see ContentStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
  public class SPSite : IDisposable
  {
    internal readonly XDocument Doc;
    private readonly string m_requestPath;

    /// <summary>Opens the site collection that holds requestUrl (a site, web, folder or file URL), read afresh from the store.</summary>
    public SPSite(string requestUrl)
    {
      string authority;
      m_requestPath = ContentStore.SplitUrl(requestUrl, out authority);
      int best = -1;
      foreach (XDocument site in ContentStore.LoadSites())
      {
        string path = (string)site.Root.Attribute("ServerRelativeUrl");
        if (!ContentStore.IsUnder(m_requestPath, path))
        {
          continue;
        }
        string siteAuthority;
        ContentStore.SplitUrl((string)site.Root.Attribute("WebApplicationUrl"), out siteAuthority);
        int score = path.Length + (authority != null && authority == siteAuthority ? 10000 : 0);
        if (score > best)
        {
          best = score;
          Doc = site;
        }
      }
      if (Doc == null)
      {
        throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
      }
      if (UnderMissingSite(Doc, m_requestPath))
      {
        throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application " + (string)Doc.Root.Attribute("WebApplication") + ".");
      }
    }

    /// <summary>Whether path lies where a site collection of a wildcard managed path (such as /sites/name) would be, and site is not that one.</summary>
    private static bool UnderMissingSite(XDocument site, string path)
    {
      XElement webApp = ContentStore.LoadFarm().Root.Elements("WebApplication").FirstOrDefault(w => (string)w.Attribute("Name") == (string)site.Root.Attribute("WebApplication"));
      foreach (XElement prefix in webApp == null ? new XElement[0] : webApp.Elements("Prefix").Where(p => (string)p.Attribute("Type") == "WildcardInclusion"))
      {
        string root = "/" + ((string)prefix.Attribute("Name")).Trim('/') + "/";
        if (path.Length > root.Length && path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
          string sitePath = root + path.Substring(root.Length).Split('/')[0];
          return !ContentStore.IsUnder((string)site.Root.Attribute("ServerRelativeUrl"), sitePath);
        }
      }
      return false;
    }

    internal SPSite(XDocument doc)
    {
      Doc = doc;
      m_requestPath = ServerRelativeUrl;
    }

    internal XElement Node { get { return Doc.Root; } }
    internal string ServerRelativeUrl { get { return (string)Node.Attribute("ServerRelativeUrl"); } }
    internal string WebApplicationUrl { get { return (string)Node.Attribute("WebApplicationUrl"); } }
    internal void Save() { ContentStore.Save(Doc); }

    public SPWeb OpenWeb()
    {
      XElement best = Node.Element("Web");
      foreach (XElement web in Node.Descendants("Web"))
      {
        string path = (string)web.Attribute("ServerRelativeUrl");
        if (ContentStore.IsUnder(m_requestPath, path) && path.Length > ((string)best.Attribute("ServerRelativeUrl")).Length)
        {
          best = web;
        }
      }
      return new SPWeb(this, best);
    }

    public SPWeb RootWeb { get { return new SPWeb(this, Node.Element("Web")); } }
    public string Url { get { return WebApplicationUrl.TrimEnd('/') + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); } }
    public Guid ID { get { return (Guid)Node.Attribute("ID"); } }
    public Administration.SPContentDatabase ContentDatabase { get { return new Administration.SPContentDatabase("Data Source=" + ContentStore.DataFolder + ";Initial Catalog=" + ID); } }

    public SPWebTemplateCollection GetWebTemplates(uint LCID)
    {
      XElement language = ContentStore.LoadFarm().Root.Elements("Language").FirstOrDefault(l => (uint)l.Attribute("LCID") == LCID);
      return new SPWebTemplateCollection(language == null ? new XElement[0] : language.Elements("WebTemplate"));
    }

    /// <summary>
    /// Dispose does nothing in this stub, while SharePoint's SPSite.Dispose releases the unmanaged
    /// resources of the site. Code that never disposes its SPSite therefore shows no leak against
    /// this stub.
    /// </summary>
    public void Dispose() { }
  }

  public class SPWeb : IDisposable
  {
    private readonly SPSite m_site;
    internal readonly XElement Node;
    private Hashtable m_allProperties;
    private SPPropertyBag m_properties;

    internal SPWeb(SPSite site, XElement node)
    {
      m_site = site;
      Node = node;
    }

    internal string ServerRelativeUrl { get { return (string)Node.Attribute("ServerRelativeUrl"); } }

    /// <summary>Turns an absolute, server-relative or web-relative URL into a server-relative path.</summary>
    internal string ResolvePath(string url)
    {
      string authority;
      if (url != null && !url.StartsWith("/") && !url.Contains("://"))
      {
        return ContentStore.SplitUrl(ContentStore.Combine(ServerRelativeUrl, url), out authority);
      }
      return ContentStore.SplitUrl(url, out authority);
    }

    internal IEnumerable<SPList> AllLists { get { return Node.Elements("List").Select(l => SPList.Wrap(this, l)); } }

    public SPListCollection Lists { get { return new SPListCollection(this); } }
    public SPGroupCollection Groups { get { return new SPGroupCollection(m_site); } }
    public SPPermissionCollection Permissions { get { return new SPPermissionCollection(this); } }
    public SPRegionalSettings RegionalSettings { get { return new SPRegionalSettings(this); } }
    public SPSite Site { get { return m_site; } }
    public SPUserCollection SiteUsers { get { return new SPUserCollection(m_site); } }
    public SPList SiteUserInfoList { get { return SPList.Wrap(m_site.RootWeb, m_site.Node.Element("Web").Elements("List").First(l => (int)l.Attribute("Template") == 112)); } }
    /// <summary>
    /// This stub always gives the system account, whoever the caller is. SharePoint gives the user
    /// of the current request, or of the user token the site was opened with.
    /// </summary>
    public SPUser CurrentUser { get { return SiteUsers.SystemAccount; } }
    public Guid ID { get { return (Guid)Node.Attribute("ID"); } }
    public string Url { get { return m_site.WebApplicationUrl.TrimEnd('/') + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); } }
    public string Title { get { return (string)Node.Attribute("Title"); } }
    /// <summary>
    /// This stub only stores the value and never reads it, so no update fails for lack of it. In
    /// SharePoint, leaving it false makes an update made during a GET request without a form digest
    /// throw.
    /// </summary>
    public bool AllowUnsafeUpdates { get; set; }
    public string Description { get { return (string)Node.Attribute("Description"); } set { Node.SetAttributeValue("Description", value); } }
    public bool TreeViewEnabled { get { return ContentStore.Flag(Node, "TreeViewEnabled"); } set { Node.SetAttributeValue("TreeViewEnabled", value); } }
    public bool QuickLaunchEnabled { get { return ContentStore.Flag(Node, "QuickLaunchEnabled"); } set { Node.SetAttributeValue("QuickLaunchEnabled", value); } }
    public Navigation.SPNavigation Navigation { get { return new Navigation.SPNavigation(Node); } }
    public SPAlertCollection Alerts { get { return new SPAlertCollection(this); } }
    public bool HasUniqueRoleAssignments { get { return ContentStore.Flag(Node, "UniquePerms"); } }

    public void BreakRoleInheritance(bool CopyRoleAssignments)
    {
      SPSecurable.BreakRoleInheritance(Node, CopyRoleAssignments);
      m_site.Save();
    }

    public SPFile GetFile(string strUrl)
    {
      string path = ResolvePath(strUrl);
      foreach (SPList list in AllLists)
      {
        SPListItem item = list.FindByPath(path);
        if (item != null && !item.IsFolder)
        {
          return item.File;
        }
      }
      throw new FileNotFoundException("The file " + strUrl + " does not exist.");
    }

    public SPFolder GetFolder(string strUrl)
    {
      string path = ResolvePath(strUrl);
      foreach (SPList list in AllLists)
      {
        if (ContentStore.IsUnder(path, list.RootUrl) && (ContentStore.SamePath(path, list.RootUrl) || list.FindByPath(path) != null))
        {
          return new SPFolder(list, path);
        }
      }
      return new SPFolder(null, path);
    }

    public Hashtable AllProperties
    {
      get
      {
        if (m_allProperties == null)
        {
          m_allProperties = new Hashtable();
          foreach (XElement property in Node.Elements("Property"))
          {
            m_allProperties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
          }
        }
        return m_allProperties;
      }
    }

    public SPPropertyBag Properties
    {
      get
      {
        if (m_properties == null)
        {
          m_properties = new SPPropertyBag(Update);
          foreach (XElement property in Node.Elements("Property"))
          {
            m_properties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
          }
        }
        return m_properties;
      }
    }

    public void Update()
    {
      if (m_properties != null)
      {
        // the bag's values as read from the store would undo a newer write through AllProperties: only its changes go over
        foreach (DictionaryEntry entry in m_properties)
        {
          XElement stored = Node.Elements("Property").FirstOrDefault(p => string.Equals((string)p.Attribute("Key"), (string)entry.Key, StringComparison.OrdinalIgnoreCase));
          if (stored == null || (string)stored.Attribute("Value") != (string)entry.Value)
          {
            AllProperties[entry.Key] = entry.Value;
          }
        }
      }
      if (m_allProperties != null)
      {
        Node.Elements("Property").Remove();
        foreach (DictionaryEntry entry in m_allProperties)
        {
          Node.Add(new XElement("Property", new XAttribute("Key", entry.Key), new XAttribute("Value", entry.Value ?? "")));
        }
      }
      m_site.Save();
    }

    public void ApplyTheme(string strNewTheme)
    {
      Node.SetAttributeValue("Theme", strNewTheme);
      m_site.Save();
    }

    /// <summary>Runs a CAML batch of New/Update/Delete methods on the web's lists.</summary>
    public string ProcessBatchData(string strBatchData)
    {
      XElement results = new XElement("Results");
      foreach (XElement method in XElement.Parse(strBatchData).Elements("Method"))
      {
        string cmd = (string)method.Attribute("Cmd") ?? "New";
        XElement result = new XElement("Result", new XAttribute("ID", (string)method.Attribute("ID") + "," + cmd));
        try
        {
          SPList list = Lists[new Guid(method.Element("SetList").Value)];
          XElement idVar = method.Elements("SetVar").FirstOrDefault(v => (string)v.Attribute("Name") == "ID");
          bool isNew = cmd == "New" || idVar == null || idVar.Value == "New";
          SPListItem item = isNew ? list.Items.Add() : list.GetItemById(int.Parse(idVar.Value));
          if (cmd == "Delete")
          {
            list.Items.DeleteItemById(item.ID);
          }
          else
          {
            foreach (XElement setVar in method.Elements("SetVar"))
            {
              string name = (string)setVar.Attribute("Name");
              int hash = name.IndexOf('#');
              if (hash >= 0)
              {
                item[name.Substring(hash + 1)] = setVar.Value;
              }
            }
            item.Update();
          }
          result.Add(new XElement("ErrorCode", "0x00000000"), new XElement("ID", item.ID));
        }
        catch (Exception e)
        {
          result.Add(new XElement("ErrorCode", "0x81020014"), new XElement("ErrorText", e.Message));
        }
        results.Add(result);
      }
      return results.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// This stub ignores scope, so every caller gets the same web parts. In SharePoint,
    /// PersonalizationScope.User gives the current user's personalized view of the page.
    /// </summary>
    public WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(string fullOrRelativeUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
    {
      return new WebPartPages.SPLimitedWebPartManager(this, Page(fullOrRelativeUrl));
    }

    /// <summary>
    /// This stub ignores storage and always gives the page's one shared set of web parts, unlike
    /// SharePoint, where Personal storage gives the current user's personalized parts.
    /// </summary>
    public WebPartPages.SPWebPartCollection GetWebPartCollection(string strUrl, WebPartPages.Storage storage)
    {
      return new WebPartPages.SPWebPartCollection(this, Page(strUrl));
    }

    private XElement Page(string url)
    {
      string path = ResolvePath(url);
      XElement page = Node.Elements("Page").FirstOrDefault(p => ContentStore.SamePath((string)p.Attribute("Url"), path));
      if (page == null)
      {
        page = new XElement("Page", new XAttribute("Url", path));
        Node.Add(page);
      }
      return page;
    }

    /// <summary>
    /// Dispose does nothing in this stub, while SharePoint's SPWeb.Dispose releases the unmanaged
    /// resources the web holds.
    /// </summary>
    public void Dispose() { }
  }

  /// <summary>Role inheritance of a web or list: a UniquePerms flag and the RoleAssignment elements.</summary>
  internal static class SPSecurable
  {
    internal static void BreakRoleInheritance(XElement node, bool copy)
    {
      if (ContentStore.Flag(node, "UniquePerms"))
      {
        return;
      }
      XElement source = node.Parent;
      while (source != null && source.Name != "Site" && !ContentStore.Flag(source, "UniquePerms"))
      {
        source = source.Parent;
      }
      node.Elements("RoleAssignment").Remove();
      if (copy && source != null)
      {
        node.Add(source.Elements("RoleAssignment").Select(r => new XElement(r)));
      }
      node.SetAttributeValue("UniquePerms", true);
    }
  }

  public class SPPermissionCollection
  {
    private readonly SPWeb m_web;
    internal SPPermissionCollection(SPWeb web) { m_web = web; }

    public string RequestAccessEmail
    {
      get { CheckUnique(); return (string)m_web.Node.Attribute("RequestAccessEmail") ?? ""; }
      set { CheckUnique(); m_web.Node.SetAttributeValue("RequestAccessEmail", value); m_web.Site.Save(); }
    }

    private void CheckUnique()
    {
      if (!m_web.HasUniqueRoleAssignments)
      {
        throw new InvalidOperationException("You can only use request for access in sites with unique permissions.");
      }
    }
  }

  public class SPRegionalSettings
  {
    private readonly SPWeb m_web;
    internal SPRegionalSettings(SPWeb web) { m_web = web; }

    public uint LocaleId { get { return (uint)m_web.Node.Attribute("LCID"); } }
    /// <summary>The web's time zone, as its bias in minutes (UTC = local + bias); 0 when not set.</summary>
    public SPTimeZone TimeZone { get { return new SPTimeZone((int?)m_web.Node.Attribute("TimeZoneBias") ?? 0); } }

    public SPLanguageCollection InstalledLanguages
    {
      get { return new SPLanguageCollection(ContentStore.LoadFarm().Root.Elements("Language").Select(l => new SPLanguage((string)l.Attribute("Name"), (int)l.Attribute("LCID")))); }
    }
  }

  public class SPTimeZone
  {
    private readonly int m_bias;
    internal SPTimeZone(int bias) { m_bias = bias; }
    /// <summary>
    /// This stub shifts by a fixed bias and applies no daylight saving time. SharePoint converts
    /// with the zone's standard and daylight rules, so a summer date can come out an hour apart
    /// from SharePoint's.
    /// </summary>
    public DateTime LocalTimeToUTC(DateTime date) { return date.AddMinutes(m_bias); }
    public DateTime UTCToLocalTime(DateTime date) { return date.AddMinutes(-m_bias); }
  }

  public class SPLanguage
  {
    internal SPLanguage(string name, int lcid) { DisplayName = name; LCID = lcid; }
    public string DisplayName { get; private set; }
    public int LCID { get; private set; }
  }

  public class SPLanguageCollection : IEnumerable
  {
    private readonly List<SPLanguage> m_languages;
    internal SPLanguageCollection(IEnumerable<SPLanguage> languages) { m_languages = languages.ToList(); }
    public IEnumerator GetEnumerator() { return m_languages.GetEnumerator(); }
  }

  public class SPWebTemplate
  {
    private readonly XElement m_node;
    internal SPWebTemplate(XElement node) { m_node = node; }
    public string Name { get { return (string)m_node.Attribute("Name"); } }
    public string Title { get { return (string)m_node.Attribute("Title"); } }
    public string Description { get { return (string)m_node.Attribute("Description"); } }
    public bool IsHidden { get { return ContentStore.Flag(m_node, "IsHidden"); } }
    public bool IsRootWebOnly { get { return ContentStore.Flag(m_node, "IsRootWebOnly"); } }
    public bool IsSubWebOnly { get { return ContentStore.Flag(m_node, "IsSubWebOnly"); } }
  }

  public class SPWebTemplateCollection : IEnumerable
  {
    private readonly List<SPWebTemplate> m_templates;
    internal SPWebTemplateCollection(IEnumerable<XElement> nodes) { m_templates = nodes.Select(n => new SPWebTemplate(n)).ToList(); }
    public IEnumerator GetEnumerator() { return m_templates.GetEnumerator(); }
  }

  /// <summary>A string dictionary (keys lower-cased) that its owner writes back on Update().</summary>
  public class SPPropertyBag : StringDictionary
  {
    private readonly Action m_onUpdate;
    internal SPPropertyBag(Action onUpdate) { m_onUpdate = onUpdate; }
    public void Update() { m_onUpdate(); }
  }

  public static class SPSecurity
  {
    public delegate void CodeToRunElevated();

    /// <summary>The stand-in has no accounts to switch to: the code runs as it is.</summary>
    public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
    {
      secureCode();
    }
  }

  public class SPGroup
  {
    private readonly XElement m_node;
    internal SPGroup(XElement node) { m_node = node; }
    public int ID { get { return (int)m_node.Attribute("ID"); } }
    public string Name { get { return (string)m_node.Attribute("Name"); } }
  }

  public class SPGroupCollection
  {
    private readonly SPSite m_site;
    internal SPGroupCollection(SPSite site) { m_site = site; }

    public SPGroup this[string name]
    {
      get
      {
        XElement group = m_site.Node.Elements("Group").FirstOrDefault(g => string.Equals((string)g.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
        if (group == null)
        {
          throw new InvalidOperationException("Group cannot be found.");
        }
        return new SPGroup(group);
      }
    }

    public void RemoveByID(int id)
    {
      XElement group = m_site.Node.Elements("Group").FirstOrDefault(g => (int)g.Attribute("ID") == id);
      if (group == null)
      {
        throw new InvalidOperationException("Group cannot be found.");
      }
      foreach (XElement assignment in m_site.Node.Descendants("RoleAssignment").Where(r => (string)r.Attribute("Member") == (string)group.Attribute("Name")).ToList())
      {
        assignment.Remove();
      }
      group.Remove();
      m_site.Save();
    }
  }

  /// <summary>A user of the site collection: an item of its User Information List.</summary>
  public class SPUser
  {
    internal readonly SPListItem Item;
    internal SPUser(SPListItem item) { Item = item; }

    public int ID { get { return Item.ID; } }
    public string LoginName { get { return (string)Item["Name"]; } }
    public string Name { get { return (string)Item["Title"]; } }
    public string Email { get { return (string)Item["EMail"] ?? ""; } }
    public string Notes { get { return (string)Item["Notes"] ?? ""; } }
    public string Sid { get { return (string)Item["Sid"] ?? ""; } }
    public bool IsSiteAdmin { get { return true.Equals(Item["IsSiteAdmin"]); } }
    public bool IsDomainGroup { get { return "DomainGroup".Equals(Item["ContentType"]); } }
    /// <summary>
    /// In this stub the token is only the stored UserToken text, or else the login name, as UTF-16
    /// bytes. In SharePoint, BinaryToken holds a real serialized security token for the user.
    /// </summary>
    public SPUserToken UserToken { get { return new SPUserToken(new UnicodeEncoding().GetBytes((string)Item["UserToken"] ?? LoginName)); } }

    public string Xml
    {
      get
      {
        return new XElement("User", new XAttribute("ID", ID), new XAttribute("Sid", Sid), new XAttribute("Name", Name ?? ""), new XAttribute("LoginName", LoginName),
          new XAttribute("Email", Email), new XAttribute("Notes", Notes), new XAttribute("IsSiteAdmin", IsSiteAdmin), new XAttribute("IsDomainGroup", IsDomainGroup)).ToString();
      }
    }

    public override string ToString() { return LoginName; }
  }

  public class SPUserToken
  {
    internal SPUserToken(byte[] token) { BinaryToken = token; }
    public byte[] BinaryToken { get; private set; }
  }

  public struct SPUserInfo
  {
    public string LoginName;
    public string Name;
    public string Email;
    public string Notes;
  }

  public class SPUserCollection : IEnumerable
  {
    internal const string SystemLogin = "SHAREPOINT\\system";
    private readonly SPSite m_site;
    internal SPUserCollection(SPSite site) { m_site = site; }

    private SPList UserList { get { return m_site.RootWeb.SiteUserInfoList; } }

    private SPListItem Find(string loginName)
    {
      foreach (SPListItem item in UserList.Items)
      {
        if (string.Equals((string)item["Name"], loginName, StringComparison.OrdinalIgnoreCase))
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>The account the stand-in works as, like SharePoint's system account.</summary>
    internal SPUser SystemAccount
    {
      get
      {
        SPListItem item = Find(SystemLogin);
        if (item == null)
        {
          item = new SPListItem(UserList, new XElement("Item", new XAttribute("ID", 1073741823), new XAttribute("UniqueId", Guid.Empty)));
          ContentStore.SetValue(item.Node, "Name", SystemLogin);
          ContentStore.SetValue(item.Node, "Title", "System Account");
          ContentStore.SetValue(item.Node, "ContentType", "Person");
        }
        return new SPUser(item);
      }
    }

    public SPUser this[string loginName]
    {
      get
      {
        SPListItem item = Find(loginName);
        if (item == null)
        {
          if (string.Equals(loginName, SystemLogin, StringComparison.OrdinalIgnoreCase))
          {
            return SystemAccount;
          }
          throw new InvalidOperationException("User cannot be found.");
        }
        return new SPUser(item);
      }
    }

    public void Add(string loginName, string email, string name, string notes)
    {
      SPListItem item = Find(loginName) ?? UserList.Items.Add();
      item["ContentType"] = "Person";
      item["Name"] = loginName;
      item["Title"] = string.IsNullOrEmpty(name) ? loginName : name;
      item["EMail"] = email;
      item["Notes"] = notes;
      item.Update();
    }

    public void AddCollection(SPUserInfo[] addUsersInfo)
    {
      foreach (SPUserInfo info in addUsersInfo)
      {
        Add(info.LoginName, info.Email, info.Name, info.Notes);
      }
    }

    public void Remove(string loginName)
    {
      SPListItem item = Find(loginName);
      if (item == null)
      {
        throw new InvalidOperationException("User cannot be found.");
      }
      UserList.Items.DeleteItemById(item.ID);
    }

    public IEnumerator GetEnumerator()
    {
      return UserList.Items.Cast<SPListItem>().Select(i => new SPUser(i)).ToList().GetEnumerator();
    }
  }
}

namespace Microsoft.SharePoint.Navigation
{
  public class SPNavigation
  {
    private readonly XElement m_web;
    internal SPNavigation(XElement web) { m_web = web; }
    /// <summary>Whether the web shows its parent's top navigation bar; kept with the web on SPWeb.Update().</summary>
    public bool UseShared { get { return Microsoft.SharePoint.StandIn.ContentStore.Flag(m_web, "UseShared"); } set { m_web.SetAttributeValue("UseShared", value); } }
  }
}
