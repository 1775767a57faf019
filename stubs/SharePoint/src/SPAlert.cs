// Stand-in for the SharePoint 2007 server: alerts of a web, kept with the web in the XML content store.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
  public enum SPAlertType { Item, List, Custom }
  public enum SPEventType { Add, Modify, Delete, Discussion, All }
  public enum SPAlertFrequency { Immediate, Daily, Weekly }
  public enum SPAlertStatus { On, Off, Error }

  public class SPAlertTemplate
  {
    internal SPAlertTemplate(Guid id) { Id = id; }
    public Guid Id { get; private set; }
  }

  public class SPAlertCollection : IEnumerable
  {
    private readonly SPWeb m_web;
    internal SPAlertCollection(SPWeb web) { m_web = web; }

    /// <summary>A new alert of the web; it is stored on its Update().</summary>
    public SPAlert Add() { return new SPAlert(m_web, new XElement("Alert", new XAttribute("ID", Guid.NewGuid()))); }

    public IEnumerator GetEnumerator() { return m_web.Node.Elements("Alert").Select(a => new SPAlert(m_web, a)).ToList().GetEnumerator(); }
  }

  public class SPAlert
  {
    private readonly SPWeb m_web;
    private readonly XElement m_node;
    private SPPropertyBag m_properties;

    internal SPAlert(SPWeb web, XElement node)
    {
      m_web = web;
      m_node = node;
    }

    private string Get(string name) { return (string)m_node.Attribute(name); }
    private void Set(string name, object value) { m_node.SetAttributeValue(name, value); }
    private T GetEnum<T>(string name, T fallback) { return Get(name) == null ? fallback : (T)Enum.Parse(typeof(T), Get(name)); }

    public Guid ID { get { return (Guid)m_node.Attribute("ID"); } }
    public string Title { get { return Get("Title"); } set { Set("Title", value); } }
    public SPAlertType AlertType { get { return GetEnum("AlertType", SPAlertType.List); } set { Set("AlertType", value); } }
    public SPAlertFrequency AlertFrequency { get { return GetEnum("AlertFrequency", SPAlertFrequency.Immediate); } set { Set("AlertFrequency", value); } }
    public SPEventType EventType { get { return GetEnum("EventType", SPEventType.All); } set { Set("EventType", value); } }
    public SPAlertStatus Status { get { return GetEnum("Status", SPAlertStatus.On); } set { Set("Status", value); } }
    public bool AlwaysNotify { get { return ContentStore.Flag(m_node, "AlwaysNotify"); } set { Set("AlwaysNotify", value); } }
    public DateTime AlertTime { get { return Get("AlertTime") == null ? DateTime.MinValue : DateTime.Parse(Get("AlertTime"), CultureInfo.InvariantCulture); } set { Set("AlertTime", value.ToString("s", CultureInfo.InvariantCulture)); } }
    public Guid MatchId { get { return Get("MatchId") == null ? Guid.Empty : new Guid(Get("MatchId")); } set { Set("MatchId", value); } }
    public string DynamicRecipient { get { return Get("DynamicRecipient"); } set { Set("DynamicRecipient", value); } }
    public string Filter { get { return Get("Filter"); } set { Set("Filter", value); } }
    public Guid ListID { get { return Get("ListID") == null ? Guid.Empty : new Guid(Get("ListID")); } }

    public SPUser User
    {
      get
      {
        try { return Get("User") == null ? null : m_web.SiteUsers[Get("User")]; }
        catch (InvalidOperationException) { return null; }
      }
      set { Set("User", value == null ? null : value.LoginName); }
    }

    public SPList List
    {
      get { return Get("ListID") == null ? null : m_web.Lists[ListID]; }
      set { Set("ListID", value == null ? (Guid?)null : value.ID); }
    }

    public SPListItem Item
    {
      get { return Get("ItemID") == null ? null : List.GetItemById((int)m_node.Attribute("ItemID")); }
      set
      {
        Set("ListID", value == null ? (Guid?)null : value.ParentList.ID);
        Set("ItemID", value == null ? (int?)null : value.ID);
      }
    }

    public SPAlertTemplate AlertTemplate
    {
      get { return Get("AlertTemplate") == null ? null : new SPAlertTemplate(new Guid(Get("AlertTemplate"))); }
      set { Set("AlertTemplate", value == null ? (Guid?)null : value.Id); }
    }

    public SPPropertyBag Properties
    {
      get
      {
        if (m_properties == null)
        {
          m_properties = new SPPropertyBag(Update);
          foreach (XElement property in m_node.Elements("Property"))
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
        m_node.Elements("Property").Remove();
        foreach (DictionaryEntry entry in m_properties)
        {
          m_node.Add(new XElement("Property", new XAttribute("Key", entry.Key), new XAttribute("Value", entry.Value ?? "")));
        }
      }
      if (m_node.Parent == null)
      {
        m_web.Node.Add(m_node);
      }
      // This saves the whole site collection file, so any other unsaved change made through the
      // same site is written along with the alert; SharePoint saves only the alert.
      m_web.Site.Save();
    }
  }
}
