// Stand-in for the SharePoint 2007 server: web parts of web part pages and publishing navigation,
// kept with their web in the XML content store (a Page element per page, a WebPart element per web part).
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;
using AspWebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace Microsoft.SharePoint.WebPartPages
{
  public enum Storage { None, Personal, Shared }

  public class WebPart : AspWebPart
  {
    public string ZoneID { get; set; }
    public Guid StorageKey { get; internal set; }
    public string IsIncludedFilter { get; set; }
    internal string TypeName { get; set; }
    internal string Definition { get; set; }

    internal static WebPart FromElement(XElement node)
    {
      string type = (string)node.Attribute("Type") ?? "";
      WebPart part = type.EndsWith("ListViewWebPart") ? new ListViewWebPart { ListName = (string)node.Attribute("ListName") } : new WebPart();
      part.TypeName = type;
      part.Title = (string)node.Attribute("Title") ?? "";
      part.ZoneID = (string)node.Attribute("ZoneID");
      part.StorageKey = (Guid)node.Attribute("StorageKey");
      part.IsIncludedFilter = (string)node.Attribute("IsIncludedFilter");
      part.AuthorizationFilter = (string)node.Attribute("AuthorizationFilter") ?? "";
      part.Definition = node.Value;
      return part;
    }

    internal void WriteTo(XElement node)
    {
      node.SetAttributeValue("Type", TypeName);
      node.SetAttributeValue("Title", Title);
      node.SetAttributeValue("ZoneID", ZoneID);
      node.SetAttributeValue("StorageKey", StorageKey);
      node.SetAttributeValue("IsIncludedFilter", IsIncludedFilter);
      node.SetAttributeValue("AuthorizationFilter", AuthorizationFilter);
      ListViewWebPart listView = this as ListViewWebPart;
      node.SetAttributeValue("ListName", listView == null ? null : listView.ListName);
      node.Value = Definition ?? "";
    }
  }

  public class ListViewWebPart : WebPart
  {
    public string ListName { get; set; }
  }

  public class SPWebPartCollection : IEnumerable
  {
    private readonly SPWeb m_web;
    private readonly XElement m_page;

    internal SPWebPartCollection(SPWeb web, XElement page)
    {
      m_web = web;
      m_page = page;
    }

    public void Delete(Guid storageKey)
    {
      m_page.Elements("WebPart").Where(w => (Guid)w.Attribute("StorageKey") == storageKey).Remove();
      m_web.Site.Save();
    }

    public IEnumerator GetEnumerator() { return m_page.Elements("WebPart").Select(WebPart.FromElement).ToList().GetEnumerator(); }
  }

  public class SPLimitedWebPartCollection
  {
    private readonly XElement m_page;
    internal SPLimitedWebPartCollection(XElement page) { m_page = page; }

    public AspWebPart this[Guid storageKey]
    {
      get
      {
        XElement node = m_page.Elements("WebPart").FirstOrDefault(w => (Guid)w.Attribute("StorageKey") == storageKey);
        if (node == null)
        {
          throw new ArgumentException("The web part " + storageKey + " does not exist on the page.");
        }
        return WebPart.FromElement(node);
      }
    }
  }

  public class SPLimitedWebPartManager : IDisposable
  {
    private readonly SPWeb m_web;
    private readonly XElement m_page;

    internal SPLimitedWebPartManager(SPWeb web, XElement page)
    {
      m_web = web;
      m_page = page;
    }

    public SPWeb Web { get { return m_web; } }
    public SPLimitedWebPartCollection WebParts { get { return new SPLimitedWebPartCollection(m_page); } }

    /// <summary>Reads a web part definition (.dwp v2 or .webpart v3): its type, title, zone and list.</summary>
    public AspWebPart ImportWebPart(XmlReader reader, out string errorMessage)
    {
      XElement definition = XElement.Load(reader);
      Func<string, string> value = name =>
      {
        XElement element = definition.Descendants().FirstOrDefault(e => e.Name.LocalName == name) ??
          definition.Descendants().FirstOrDefault(e => e.Name.LocalName == "property" && (string)e.Attribute("name") == name);
        return element == null ? null : element.Value;
      };
      XElement typeElement = definition.Descendants().FirstOrDefault(e => e.Name.LocalName == "type" && e.Attribute("name") != null);
      string type = typeElement != null ? (string)typeElement.Attribute("name") : value("TypeName");
      if (string.IsNullOrEmpty(type))
      {
        errorMessage = "Cannot import this Web Part: its definition names no type.";
        return null;
      }
      type = type.Split(',')[0].Trim();
      WebPart part = type.EndsWith("ListViewWebPart") ? new ListViewWebPart { ListName = value("ListName") } : new WebPart();
      part.TypeName = type;
      part.Title = value("Title") ?? "";
      part.ZoneID = value("ZoneID");
      part.Definition = definition.ToString(SaveOptions.DisableFormatting);
      errorMessage = null;
      return part;
    }

    public void AddWebPart(AspWebPart webPart, string zoneId, int zoneIndex)
    {
      WebPart part = (WebPart)webPart;
      part.ZoneID = zoneId;
      part.StorageKey = Guid.NewGuid();
      XElement node = new XElement("WebPart", new XAttribute("ZoneIndex", zoneIndex));
      part.WriteTo(node);
      m_page.Add(node);
      m_web.Site.Save();
    }

    public Guid GetStorageKey(AspWebPart webPart) { return ((WebPart)webPart).StorageKey; }

    public void SaveChanges(AspWebPart webPart)
    {
      WebPart part = (WebPart)webPart;
      XElement node = m_page.Elements("WebPart").First(w => (Guid)w.Attribute("StorageKey") == part.StorageKey);
      part.WriteTo(node);
      m_web.Site.Save();
    }

    public void Dispose() { }
  }
}

namespace Microsoft.SharePoint.Publishing
{
  /// <summary>A web's publishing navigation settings, kept as attributes of the web.</summary>
  public class PublishingWeb
  {
    private readonly SPWeb m_web;
    private PublishingWeb(SPWeb web) { m_web = web; }

    /// <summary>
    /// This stub wraps any web, with or without publishing features. SharePoint's GetPublishingWeb
    /// throws InvalidPublishingWebException for a web that is not a publishing web.
    /// </summary>
    public static PublishingWeb GetPublishingWeb(SPWeb web) { return new PublishingWeb(web); }

    private bool Get(string name) { return (bool?)m_web.Node.Attribute(name) ?? true; }

    public bool IncludeInCurrentNavigation { get { return Get("IncludeInCurrentNavigation"); } set { m_web.Node.SetAttributeValue("IncludeInCurrentNavigation", value); } }
    public bool IncludeInGlobalNavigation { get { return Get("IncludeInGlobalNavigation"); } set { m_web.Node.SetAttributeValue("IncludeInGlobalNavigation", value); } }
    public bool IncludeSubSitesInNavigation { get { return Get("IncludeSubSitesInNavigation"); } set { m_web.Node.SetAttributeValue("IncludeSubSitesInNavigation", value); } }
    public void Update() { m_web.Site.Save(); }
  }
}
