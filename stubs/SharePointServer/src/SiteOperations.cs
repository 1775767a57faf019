// Stand-in for a SharePoint 2007 server: the operations on users, permissions, sub-sites, navigation,
// web parts, templates and portal areas, answered over the stand-in object model (stubs/SharePoint).
// Permissions.asmx names roles rather than giving masks; FrontPage RPC "get/set web structure" carries the
// top navigation bar as XML (<Structure><Node Name Url Type><Meta Key Value/>…</Node></Structure>);
// areaservice.asmx answers only on a site collection made from a portal template (SPS*), whose areas are its
// webs and whose listings are kept on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.StandIn;
using Microsoft.SharePoint.WebPartPages;

namespace SharePointServer
{
  internal partial class Operations
  {
    /// <summary>The role definitions every web has, in their order.</summary>
    private static readonly string[] s_roles = { "Full Control", "Design", "Contribute", "Read", "Limited Access" };

    /// <summary>Answers a web service operation on users, permissions, sites, navigation or web parts; false when it is not one.</summary>
    private bool CallSite(string service, string operation, XElement call, XNamespace ns, out object result)
    {
      switch (service.ToLowerInvariant() + "/" + operation)
      {
        case "usergroup/GetRoleCollectionFromWeb":
          result = new XElement(ns + operation, new XElement(ns + "Roles", s_roles.Select((r, i) => new XElement(ns + "Role",
            new XAttribute("ID", 1073741825 + i), new XAttribute("Name", r), new XAttribute("Description", ""))))); break;
        case "usergroup/GetGroupCollectionFromUser":
          result = new XElement(ns + operation, new XElement(ns + "Groups", m_web.Site.Node.Elements("Group").Where(g => g.Elements("Member").Any(m => string.Equals((string)m.Attribute("Login"), Parameter(call, "userLoginName"), StringComparison.OrdinalIgnoreCase)))
            .Select(g => new XElement(ns + "Group", new XAttribute("ID", (string)g.Attribute("ID")), new XAttribute("Name", (string)g.Attribute("Name")))))); break;
        case "usergroup/AddUserToGroup": AddUserToGroup(call); result = null; break;
        case "permissions/GetPermissionCollection": result = Permissions(ns, Securable(call)); break;
        case "permissions/AddPermission": AddPermission(Securable(call), Parameter(call, "permissionIdentifier"), Parameter(call, "permissionType"), Parameter(call, "roleName")); result = null; break;
        case "permissions/RemovePermissionCollection": RemovePermissions(Securable(call), Inner(call, "memberIdsXml")); result = null; break;
        case "sitedata/GetWeb":
          string[] template = ((string)m_web.Node.Attribute("Template") ?? "STS#0").Split('#');
          result = new XElement(ns + "sWebMetadata", new XAttribute("WebTemplate", template[0]), new XAttribute("Configuration", template.Length > 1 ? template[1] : "0"),
            new XAttribute("Title", m_web.Title ?? ""), new XAttribute("URL", Absolute(m_web.ServerRelativeUrl))); break;
        case "sites/CreateWeb": CreateWeb(call); result = null; break;
        case "webpartpages/GetWebPartProperties": result = new XElement(ns + "WebParts", PageParts(Parameter(call, "pageUrl")).Select(p => PartXml(p))); break;
        case "webpartpages/GetWebPart": result = PartXml(FindPart(Parameter(call, "pageurl"), Parameter(call, "storageKey"))).ToString(SaveOptions.DisableFormatting); break;
        case "webpartpages/AddWebPart": result = AddWebPart(Parameter(call, "pageUrl"), Parameter(call, "webPartXml")).ToString("B"); break;
        case "webpartpages/SaveWebPart": SaveWebPart(Parameter(call, "pageUrl"), Parameter(call, "storageKey"), Parameter(call, "webPartXml")); result = null; break;
        case "webpartpages/DeleteWebPart":
          FindPart(Parameter(call, "pageUrl"), Parameter(call, "storageKey")).Remove();
          m_web.Site.Save(); result = null; break;
        default:
          if (!service.Equals("areaservice", StringComparison.OrdinalIgnoreCase))
          {
            result = null;
            return false;
          }
          result = CallArea(operation, call, ns); break;
      }
      return true;
    }

    /// <summary>Answers a FrontPage RPC method on site settings; null when it is not one.</summary>
    private string FrontPageSite(string method, Dictionary<string, string> form)
    {
      switch (method)
      {
        case "open service":
          return "<p>service=\n<ul>\n<li>service_name=" + HttpUtility.HtmlEncode(m_web.ServerRelativeUrl) + "\n<li>meta_info=\n<ul>\n"
            + string.Concat(m_web.Node.Elements("Property").Select(p => "<li>" + HttpUtility.HtmlEncode((string)p.Attribute("Key")) + "\n<li>SW|" + HttpUtility.HtmlEncode((string)p.Attribute("Value")) + "\n"))
            + "</ul>\n</ul>\n";
        case "set service meta-info":
          string[] parts = (form.ContainsKey("meta_info") ? form["meta_info"] : "").Trim('[', ']').Split(';');
          for (int i = 0; i + 1 < parts.Length; i += 2)
          {
            string value = parts[i + 1];
            m_web.AllProperties[parts[i].ToLowerInvariant()] = value.IndexOf('|') == 2 ? value.Substring(3) : value;
          }
          m_web.Update();
          return "<p>message=successfully set service meta-info\n";
        case "get web structure":
          XElement bar = m_web.Node.Element("TopNavigationBar") ?? new XElement("TopNavigationBar");
          return "<p>structure=" + HttpUtility.HtmlEncode(new XElement("Structure", bar.Elements("Node")).ToString(SaveOptions.DisableFormatting)) + "\n";
        case "set web structure":
          m_web.Node.Elements("TopNavigationBar").Remove();
          m_web.Node.Add(new XElement("TopNavigationBar", XElement.Parse(form["structure"]).Elements("Node")));
          m_web.Site.Save();
          return "<p>message=successfully set web structure\n";
        default:
          return null;
      }
    }

    // ---- permissions ----

    /// <summary>The web or list element that Permissions.asmx's objectName and objectType name.</summary>
    private XElement Securable(XElement call)
    {
      return string.Equals(Parameter(call, "objectType"), "List", StringComparison.OrdinalIgnoreCase) ? FindList(Parameter(call, "objectName")).Node : m_web.Node;
    }

    /// <summary>The element whose role assignments hold for node: itself when its permissions are its own, else the nearest such parent.</summary>
    private static XElement Owner(XElement node)
    {
      XElement owner = node;
      while (owner.Parent != null && owner.Name != "Site" && !ContentStore.Flag(owner, "UniquePerms"))
      {
        owner = owner.Parent;
      }
      return owner;
    }

    private XElement Group(string name)
    {
      return m_web.Site.Node.Elements("Group").FirstOrDefault(g => string.Equals((string)g.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
    }

    private XElement Permissions(XNamespace ns, XElement node)
    {
      XElement permissions = new XElement(ns + "Permissions", new XAttribute("Inherited", ContentStore.Flag(node, "UniquePerms") ? "false" : "true"));
      foreach (XElement assignment in Owner(node).Elements("RoleAssignment"))
      {
        string member = (string)assignment.Attribute("Member");
        XElement group = Group(member);
        SPUser user = group == null ? Users().FirstOrDefault(u => string.Equals(u.LoginName, member, StringComparison.OrdinalIgnoreCase)) : null;
        if (group == null && user == null)
        {
          continue;
        }
        permissions.Add(new XElement(ns + "Permission", new XAttribute("MemberID", group != null ? (string)group.Attribute("ID") : user.ID.ToString(CultureInfo.InvariantCulture)),
          new XAttribute("MemberIsUser", group == null ? "True" : "False"), new XAttribute(group == null ? "UserLogin" : "GroupName", group == null ? user.LoginName : (string)group.Attribute("Name")),
          new XAttribute("RoleName", (string)assignment.Attribute("Role"))));
      }
      return new XElement(ns + "GetPermissionCollection", permissions);
    }

    private void AddPermission(XElement node, string member, string type, string role)
    {
      if (!ContentStore.Flag(node, "UniquePerms"))
      {
        throw new InvalidOperationException("This operation is not allowed on an object that inherits permissions.");
      }
      if (!s_roles.Contains(role, StringComparer.OrdinalIgnoreCase))
      {
        throw new ArgumentException("Permission level cannot be found: " + role);
      }
      if (string.Equals(type, "group", StringComparison.OrdinalIgnoreCase))
      {
        if (Group(member) == null)
        {
          throw new InvalidOperationException("Group cannot be found.");
        }
      }
      else if (!Users().Any(u => string.Equals(u.LoginName, member, StringComparison.OrdinalIgnoreCase)))
      {
        m_web.SiteUsers.Add(member, "", member, "");
      }
      if (!node.Elements("RoleAssignment").Any(r => string.Equals((string)r.Attribute("Member"), member, StringComparison.OrdinalIgnoreCase) && (string)r.Attribute("Role") == role))
      {
        node.Add(new XElement("RoleAssignment", new XAttribute("Member", member), new XAttribute("Role", role)));
      }
      m_web.Site.Save();
    }

    /// <summary>UserGroup.asmx AddUserToGroup: makes the user (added to the site when it lacks it) a member of the group, kept as &lt;Member Login/&gt;.</summary>
    private void AddUserToGroup(XElement call)
    {
      XElement group = Group(Parameter(call, "groupName"));
      if (group == null)
      {
        throw new InvalidOperationException("Group cannot be found.");
      }
      string login = Parameter(call, "userLoginName");
      if (!Users().Any(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase)))
      {
        m_web.SiteUsers.Add(login, Parameter(call, "userEmail") ?? "", Parameter(call, "userName") ?? login, Parameter(call, "userNotes") ?? "");
      }
      if (!group.Elements("Member").Any(m => string.Equals((string)m.Attribute("Login"), login, StringComparison.OrdinalIgnoreCase)))
      {
        group.Add(new XElement("Member", new XAttribute("Login", login)));
      }
      m_web.Site.Save();
    }

    /// <summary>Removes the roles of the members of &lt;Members&gt;&lt;Member ID IsUser/&gt;…: a user by its ID, a group by its ID.</summary>
    private void RemovePermissions(XElement node, XElement members)
    {
      if (!ContentStore.Flag(node, "UniquePerms"))
      {
        throw new InvalidOperationException("This operation is not allowed on an object that inherits permissions.");
      }
      foreach (XElement member in members == null ? new XElement[0] : members.Elements().Where(e => e.Name.LocalName == "Member"))
      {
        string id = (string)member.Attribute("ID");
        bool isUser = !string.Equals((string)member.Attribute("IsUser"), "False", StringComparison.OrdinalIgnoreCase);
        string name = isUser ? Users().Where(u => u.ID.ToString(CultureInfo.InvariantCulture) == id).Select(u => u.LoginName).FirstOrDefault()
          : m_web.Site.Node.Elements("Group").Where(g => (string)g.Attribute("ID") == id).Select(g => (string)g.Attribute("Name")).FirstOrDefault();
        node.Elements("RoleAssignment").Where(r => string.Equals((string)r.Attribute("Member"), name, StringComparison.OrdinalIgnoreCase)).Remove();
      }
      m_web.Site.Save();
    }

    // ---- sub-webs ----

    /// <summary>Sites.asmx CreateWeb: a sub-web of this web at url, made from a template of its language.</summary>
    private void CreateWeb(XElement call)
    {
      string authority;
      string path = ContentStore.SplitUrl(Parameter(call, "url"), out authority);
      if (!ContentStore.SamePath(path.Substring(0, path.LastIndexOf('/')) == "" ? "/" : path.Substring(0, path.LastIndexOf('/')), m_web.ServerRelativeUrl))
      {
        throw new InvalidOperationException("The web " + path + " is not a direct sub-web of " + m_web.ServerRelativeUrl + ".");
      }
      if (m_web.Node.Elements("Web").Any(w => ContentStore.SamePath((string)w.Attribute("ServerRelativeUrl"), path)))
      {
        throw new InvalidOperationException("The Web site address \"" + path + "\" is already in use.");
      }
      string templateName = Parameter(call, "templateName");
      uint lcid = uint.Parse(Parameter(call, "language") ?? m_web.RegionalSettings.LocaleId.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
      if (!m_web.Site.GetWebTemplates(lcid).Cast<SPWebTemplate>().Any(t => string.Equals(t.Name, templateName, StringComparison.OrdinalIgnoreCase) && !t.IsRootWebOnly))
      {
        throw new ArgumentException("The template " + templateName + " is not available for new sub-sites in language " + lcid + ".");
      }
      XElement web = ContentStore.AddWeb(m_web.Node, path, Parameter(call, "title"), templateName, lcid);
      web.SetAttributeValue("Description", Parameter(call, "description") ?? "");
      m_web.Site.Save();
    }

    // ---- web parts ----

    /// <summary>The stored page of a URL of this web: a Page element, made when the web part page exists (the home page or a file of a library).</summary>
    private XElement Page(string url)
    {
      string path = m_web.ResolvePath(url);
      XElement page = m_web.Node.Elements("Page").FirstOrDefault(p => ContentStore.SamePath((string)p.Attribute("Url"), path));
      if (page != null)
      {
        return page;
      }
      // The home page and the lists' view pages are pages without a file of their own.
      if (!ContentStore.SamePath(path, ContentStore.Combine(m_web.ServerRelativeUrl, "default.aspx"))
        && !m_web.Lists.Cast<SPList>().Any(l => Views(l).Any(v => ContentStore.SamePath(ViewUrl(l, v), path))))
      {
        m_web.GetFile(path);
      }
      page = new XElement("Page", new XAttribute("Url", path));
      m_web.Node.Add(page);
      return page;
    }

    private IEnumerable<XElement> PageParts(string url)
    {
      return Page(url).Elements("WebPart").OrderBy(p => (string)p.Attribute("ZoneID")).ThenBy(p => (int?)p.Attribute("ZoneIndex") ?? 0).ToList();
    }

    private XElement FindPart(string url, string storageKey)
    {
      Guid key = new Guid(storageKey);
      XElement part = Page(url).Elements("WebPart").FirstOrDefault(p => (Guid)p.Attribute("StorageKey") == key);
      if (part == null)
      {
        throw new InvalidOperationException("The Web Part " + storageKey + " does not exist on the page.");
      }
      return part;
    }

    /// <summary>A stored part's definition, with its storage key as ID and its zone and order as stored.</summary>
    private static XElement PartXml(XElement part)
    {
      XElement definition = XElement.Parse(part.Value);
      definition.SetAttributeValue("ID", ((Guid)part.Attribute("StorageKey")).ToString("B"));
      SetPartProperty(definition, "ZoneID", (string)part.Attribute("ZoneID"));
      SetPartProperty(definition, "PartOrder", (string)part.Attribute("ZoneIndex"));
      return definition;
    }

    /// <summary>A property of a definition: a child element of a v2 &lt;WebPart&gt;, a property[@name] of a v3 part.</summary>
    private static XElement PartProperty(XElement definition, string name)
    {
      return definition.Name.LocalName == "WebPart" ? definition.Elements().FirstOrDefault(e => e.Name.LocalName == name)
        : definition.Descendants().FirstOrDefault(e => e.Name.LocalName == "property" && (string)e.Attribute("name") == name);
    }

    private static void SetPartProperty(XElement definition, string name, string value)
    {
      XElement property = PartProperty(definition, name);
      if (property != null)
      {
        property.Value = value ?? "";
      }
      else if (value != null && definition.Name.LocalName == "WebPart")
      {
        definition.Add(new XElement(definition.Name.Namespace + name, value));
      }
    }

    /// <summary>Reads a definition as the web part manager imports it.</summary>
    private WebPart Import(SPLimitedWebPartManager manager, string xml)
    {
      string error;
      WebPart part;
      using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
      {
        part = (WebPart)manager.ImportWebPart(reader, out error);
      }
      if (error != null)
      {
        throw new InvalidOperationException(error);
      }
      return part;
    }

    private static int PartOrder(string xml)
    {
      XElement order = PartProperty(XElement.Parse(xml), "PartOrder");
      int value;
      return order != null && int.TryParse(order.Value, out value) ? value : 0;
    }

    private Guid AddWebPart(string url, string xml)
    {
      Page(url);
      SPLimitedWebPartManager manager = m_web.GetLimitedWebPartManager(url, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
      WebPart part = Import(manager, xml);
      manager.AddWebPart(part, part.ZoneID ?? "Left", PartOrder(xml));
      return manager.GetStorageKey(part);
    }

    private void SaveWebPart(string url, string storageKey, string xml)
    {
      XElement node = FindPart(url, storageKey);
      WebPart part = Import(m_web.GetLimitedWebPartManager(url, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared), xml);
      part.StorageKey = (Guid)node.Attribute("StorageKey");
      part.ZoneID = part.ZoneID ?? (string)node.Attribute("ZoneID");
      part.WriteTo(node);
      node.SetAttributeValue("ZoneIndex", PartOrder(xml));
      m_web.Site.Save();
    }

    // ---- portal areas ----

    /// <summary>areaservice.asmx of a portal: areas are the webs of the site collection (by their ids), listings are kept on them.</summary>
    private object CallArea(string operation, XElement call, XNamespace ns)
    {
      XElement site = m_web.Site.Node;
      if (!((string)site.Element("Web").Attribute("Template") ?? "").StartsWith("SPS", StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidOperationException("The site " + m_web.Site.Url + " is not a portal: it has no areas.");
      }
      switch (operation)
      {
        case "GetAreaListings": return Area(site, Parameter(call, "areaID")).Elements("Listing").Select(l => new XElement(ns + "guid", (string)l.Attribute("ID")));
        case "GetAreaListingData":
          XElement listing = Listing(site, Parameter(call, "listingID"));
          return new[] { "ID", "AreaID", "Title", "Description", "SmallIconUrl", "Url", "Type" }.Select(n => new XElement(ns + (n == "ID" ? "ListingID" : n),
            n == "AreaID" ? (string)listing.Parent.Attribute("ID") : (string)listing.Attribute(n) ?? ""));
        case "GetAreaData":
          XElement area = Area(site, Parameter(call, "areaID"));
          return new XElement[] { new XElement(ns + "AreaID", (string)area.Attribute("ID")), new XElement(ns + "ParentID", area.Parent.Name == "Web" ? (string)area.Parent.Attribute("ID") : Guid.Empty.ToString()),
            new XElement(ns + "AreaName", (string)area.Attribute("Title")), new XElement(ns + "WebUrl", Absolute((string)area.Attribute("ServerRelativeUrl"))) };
        case "CreateArea":
          XElement parent = Area(site, Parameter(call, "parentID"));
          string name = Parameter(call, "name");
          string template = Parameter(call, "template");
          XElement created = ContentStore.AddWeb(parent, ContentStore.Combine((string)parent.Attribute("ServerRelativeUrl"), name.Replace(" ", "")), name,
            string.IsNullOrEmpty(template) ? (string)parent.Attribute("Template") : template, (uint)parent.Attribute("LCID"));
          m_web.Site.Save();
          return (string)created.Attribute("ID");
        case "CreateAreaListing":
          Guid id = Guid.NewGuid();
          Area(site, Parameter(call, "areaID")).Add(new XElement("Listing", new XAttribute("ID", id), new XAttribute("Title", Parameter(call, "title") ?? ""),
            new XAttribute("Description", Parameter(call, "description") ?? ""), new XAttribute("Url", Parameter(call, "url") ?? ""), new XAttribute("Type", Parameter(call, "type") ?? "Site")));
          m_web.Site.Save();
          return id.ToString();
        case "SetAreaListingData":
          XElement stored = Listing(site, Parameter(call, "listingID"));
          foreach (XElement value in Inner(call, "listingData").Elements())
          {
            stored.SetAttributeValue(value.Name.LocalName, value.Value);
          }
          m_web.Site.Save();
          return null;
        default:
          throw new NotSupportedException("The SharePoint stand-in does not answer areaservice.asmx " + operation);
      }
    }

    private static XElement Area(XElement site, string id)
    {
      XElement area = site.Descendants("Web").FirstOrDefault(w => (Guid)w.Attribute("ID") == new Guid(id));
      if (area == null)
      {
        throw new InvalidOperationException("The area " + id + " does not exist.");
      }
      return area;
    }

    private static XElement Listing(XElement site, string id)
    {
      XElement listing = site.Descendants("Listing").FirstOrDefault(l => (Guid)l.Attribute("ID") == new Guid(id));
      if (listing == null)
      {
        throw new InvalidOperationException("The listing " + id + " does not exist.");
      }
      return listing;
    }
  }
}
