// Stand-in for the SharePoint 2007 server: the farm, its web service, web applications and their site
// collections, read from farm.xml and the sites folder of the XML content store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
  public enum SPPrefixType { ExplicitInclusion, WildcardInclusion }

  public class SPFarm
  {
    private readonly XDocument m_farm;
    private SPFarm(XDocument farm) { m_farm = farm; }

    public static SPFarm Local { get { return new SPFarm(ContentStore.LoadFarm()); } }
    public SPServiceCollection Services { get { return new SPServiceCollection(m_farm); } }
  }

  public class SPService
  {
  }

  public class SPServiceCollection
  {
    private readonly XDocument m_farm;
    internal SPServiceCollection(XDocument farm) { m_farm = farm; }

    /// <summary>The farm's web service (the stand-in has one, whatever its name, central administration's included).</summary>
    public T GetValue<T>(string name) where T : SPService
    {
      if (typeof(T) != typeof(SPWebService))
      {
        return null;
      }
      return (T)(SPService)new SPWebService(m_farm);
    }
  }

  public class SPWebService : SPService
  {
    private readonly XDocument m_farm;
    internal SPWebService(XDocument farm) { m_farm = farm; }
    public SPWebApplicationCollection WebApplications { get { return new SPWebApplicationCollection(m_farm); } }
  }

  public class SPWebApplicationCollection : IEnumerable
  {
    private readonly XDocument m_farm;
    internal SPWebApplicationCollection(XDocument farm) { m_farm = farm; }

    public SPWebApplication this[string name]
    {
      get
      {
        XElement webApp = m_farm.Root.Elements("WebApplication").FirstOrDefault(w => string.Equals((string)w.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
        return webApp == null ? null : new SPWebApplication(webApp);
      }
    }

    public IEnumerator GetEnumerator() { return m_farm.Root.Elements("WebApplication").Select(w => new SPWebApplication(w)).ToList().GetEnumerator(); }
  }

  public class SPWebApplication
  {
    private readonly XElement m_node;
    internal SPWebApplication(XElement node) { m_node = node; }

    public string Name { get { return (string)m_node.Attribute("Name"); } }
    public SPAlternateUrlCollection AlternateUrls { get { return new SPAlternateUrlCollection(new Uri((string)m_node.Attribute("Url"))); } }
    public SPPrefixCollection Prefixes { get { return new SPPrefixCollection(m_node.Elements("Prefix").Select(p => new SPPrefix((string)p.Attribute("Name"), (SPPrefixType)Enum.Parse(typeof(SPPrefixType), (string)p.Attribute("Type"))))); } }
    public SPSiteCollection Sites { get { return new SPSiteCollection(m_node); } }
  }

  public class SPAlternateUrl
  {
    internal SPAlternateUrl(Uri uri) { Uri = uri; }
    public Uri Uri { get; private set; }
  }

  public class SPAlternateUrlCollection
  {
    private readonly SPAlternateUrl[] m_urls;
    /// <summary>
    /// Holds one URL only, the web application's Url attribute, so any index above 0 throws here;
    /// real SharePoint lists an alternate access URL for each zone.
    /// </summary>
    internal SPAlternateUrlCollection(Uri uri) { m_urls = new[] { new SPAlternateUrl(uri) }; }
    public SPAlternateUrl this[int index] { get { return m_urls[index]; } }
  }

  public class SPPrefix
  {
    internal SPPrefix(string name, SPPrefixType type) { Name = name; PrefixType = type; }
    public string Name { get; private set; }
    public SPPrefixType PrefixType { get; private set; }
  }

  public class SPPrefixCollection : IEnumerable
  {
    private readonly List<SPPrefix> m_prefixes;
    internal SPPrefixCollection(IEnumerable<SPPrefix> prefixes) { m_prefixes = prefixes.ToList(); }
    public IEnumerator GetEnumerator() { return m_prefixes.GetEnumerator(); }
  }

  /// <summary>The site collections of a web application, each a file of the store's sites folder.</summary>
  public class SPSiteCollection : IEnumerable
  {
    private readonly XElement m_webApp;
    internal SPSiteCollection(XElement webApp) { m_webApp = webApp; }

    private List<SPSite> All
    {
      get
      {
        // Rereads every site file of the store on each access, so Count, the indexer and
        // enumeration each see the store as it is at that moment.
        return ContentStore.LoadSites().Where(s => (string)s.Root.Attribute("WebApplication") == (string)m_webApp.Attribute("Name"))
          .OrderBy(s => (string)s.Root.Attribute("ServerRelativeUrl")).Select(s => new SPSite(s)).ToList();
      }
    }

    public int Count { get { return All.Count; } }
    public SPSite this[int index] { get { return All[index]; } }
    public IEnumerator GetEnumerator() { return All.GetEnumerator(); }

    public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail)
    {
      return Add(siteUrl, title, description, nLCID, webTemplate, ownerLogin, ownerName, ownerEmail, null, null, null);
    }

    public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail,
      string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail)
    {
      if (string.IsNullOrEmpty(ownerLogin))
      {
        throw new ArgumentException("The site collection owner's login is required.");
      }
      string authority;
      string path = ContentStore.SplitUrl(siteUrl, out authority);
      string[] secondary = string.IsNullOrEmpty(secondaryContactLogin) ? null : new[] { secondaryContactLogin, secondaryContactName, secondaryContactEmail };
      return new SPSite(ContentStore.CreateSite(m_webApp, path, title, description, nLCID, webTemplate, new[] { ownerLogin, ownerName, ownerEmail }, secondary));
    }

    public void Delete(string strSiteUrl)
    {
      string authority;
      string path = ContentStore.SplitUrl(strSiteUrl, out authority);
      SPSite site = All.FirstOrDefault(s => ContentStore.SamePath((string)s.Node.Attribute("ServerRelativeUrl"), path));
      if (site == null)
      {
        throw new System.IO.FileNotFoundException("There is no site collection at " + strSiteUrl + ".");
      }
      ContentStore.Delete(site.Doc);
    }
  }

  public class SPContentDatabase
  {
    internal SPContentDatabase(string connectionString) { DatabaseConnectionString = connectionString; }
    public string DatabaseConnectionString { get; private set; }
  }
}
