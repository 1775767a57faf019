// Stand-in for the SharePoint 2007 server (Office SharePoint Server's shared services): user profiles and
// audiences, kept in farm.xml of the XML content store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.Office.Server
{
  public class ServerContext
  {
    internal readonly XDocument Farm;
    internal readonly string SiteUrl;

    private ServerContext(XDocument farm, string siteUrl)
    {
      Farm = farm;
      SiteUrl = siteUrl;
    }

    public static ServerContext GetContext(Microsoft.SharePoint.SPSite site) { return new ServerContext(ContentStore.LoadFarm(), site.Url); }
  }
}

namespace Microsoft.Office.Server.UserProfiles
{
  public class UserNotFoundException : Exception
  {
    public UserNotFoundException(string message) : base(message) { }
  }

  public class UserProfileManager
  {
    internal readonly ServerContext Context;
    public UserProfileManager(ServerContext context) { Context = context; }

    public PropertyCollection Properties { get { return new PropertyCollection(Context.Farm.Root.Elements("ProfileProperty")); } }

    public UserProfile GetUserProfile(string accountName)
    {
      XElement profile = Context.Farm.Root.Elements("Profile").FirstOrDefault(p => string.Equals((string)p.Attribute("Account"), accountName, StringComparison.OrdinalIgnoreCase));
      if (profile == null)
      {
        throw new UserNotFoundException("User Not Found: Could not load profile data from the database.");
      }
      return new UserProfile(this, profile);
    }

    public UserProfile CreateUserProfile(string accountName)
    {
      XElement profile = new XElement("Profile", new XAttribute("Account", accountName));
      Context.Farm.Root.Add(profile);
      UserProfile userProfile = new UserProfile(this, profile);
      userProfile["AccountName"].Add(accountName);
      userProfile.Commit();
      return userProfile;
    }
  }

  public class Property
  {
    private readonly XElement m_node;
    internal Property(XElement node) { m_node = node; }
    public string Name { get { return (string)m_node.Attribute("Name"); } }
    public string Type { get { return (string)m_node.Attribute("Type"); } }
  }

  public class PropertyCollection : IEnumerable
  {
    private readonly List<Property> m_properties;
    internal PropertyCollection(IEnumerable<XElement> nodes) { m_properties = nodes.Select(n => new Property(n)).ToList(); }
    public Property GetPropertyByName(string name) { return m_properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
    public IEnumerator GetEnumerator() { return m_properties.GetEnumerator(); }
  }

  public class UserProfile
  {
    private readonly UserProfileManager m_manager;
    private readonly XElement m_node;
    private readonly Dictionary<string, UserProfileValueCollection> m_values = new Dictionary<string, UserProfileValueCollection>(StringComparer.OrdinalIgnoreCase);

    internal UserProfile(UserProfileManager manager, XElement node)
    {
      m_manager = manager;
      m_node = node;
    }

    public UserProfileManager ProfileManager { get { return m_manager; } }

    public UserProfileValueCollection this[string strPropName]
    {
      get
      {
        UserProfileValueCollection values;
        // Any property name is accepted here, including names that farm.xml does not define as a
        // ProfileProperty; Office Server rejects an undefined property name with an exception.
        if (!m_values.TryGetValue(strPropName, out values))
        {
          XElement property = m_node.Elements("P").FirstOrDefault(p => (string)p.Attribute("Name") == strPropName);
          values = new UserProfileValueCollection(property == null ? new string[0] : property.Elements("Value").Select(v => v.Value));
          m_values[strPropName] = values;
        }
        return values;
      }
    }

    public void Commit()
    {
      foreach (KeyValuePair<string, UserProfileValueCollection> pair in m_values)
      {
        m_node.Elements("P").Where(p => (string)p.Attribute("Name") == pair.Key).Remove();
        m_node.Add(new XElement("P", new XAttribute("Name", pair.Key), pair.Value.Cast<object>().Select(v => new XElement("Value", v is DateTime ? ((DateTime)v).ToString("s") : v.ToString()))));
      }
      ContentStore.Save(m_manager.Context.Farm);
    }
  }

  public class UserProfileValueCollection : IEnumerable
  {
    private readonly ArrayList m_values;
    internal UserProfileValueCollection(IEnumerable<string> values) { m_values = new ArrayList(values.ToList()); }
    public int Count { get { return m_values.Count; } }
    public object Value { get { return m_values.Count > 0 ? m_values[0] : null; } }
    public int Add(object value) { return m_values.Add(value); }
    public void Clear() { m_values.Clear(); }
    public IEnumerator GetEnumerator() { return m_values.GetEnumerator(); }
  }
}

namespace Microsoft.Office.Server.Audience
{
  public enum AudienceGroupOperation { AUDIENCE_NOGROUP_OPERATION, AUDIENCE_OR_OPERATION, AUDIENCE_AND_OPERATION, AUDIENCE_MIX_OPERATION }

  public class AudienceManager
  {
    private readonly ServerContext m_context;
    public AudienceManager(ServerContext context) { m_context = context; }

    public AudienceCollection Audiences { get { return new AudienceCollection(m_context); } }

    /// <summary>The audience of that name, or null.</summary>
    public Audience GetAudience(string audienceName)
    {
      XElement node = m_context.Farm.Root.Elements("Audience").FirstOrDefault(a => string.Equals((string)a.Attribute("Name"), audienceName, StringComparison.OrdinalIgnoreCase));
      return node == null ? null : new Audience(m_context, node);
    }
  }

  public class AudienceCollection : IEnumerable
  {
    private readonly ServerContext m_context;
    internal AudienceCollection(ServerContext context) { m_context = context; }

    public Audience Create(string audienceName, string audienceDescription)
    {
      if (new AudienceManager(m_context).GetAudience(audienceName) != null)
      {
        throw new InvalidOperationException("An audience named " + audienceName + " already exists.");
      }
      XElement node = new XElement("Audience", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Name", audienceName), new XAttribute("Description", audienceDescription ?? ""),
        new XAttribute("Site", m_context.SiteUrl), new XAttribute("GroupOperation", AudienceGroupOperation.AUDIENCE_OR_OPERATION));
      m_context.Farm.Root.Add(node);
      ContentStore.Save(m_context.Farm);
      return new Audience(m_context, node);
    }

    public void Remove(string audienceName)
    {
      Audience audience = new AudienceManager(m_context).GetAudience(audienceName);
      if (audience == null)
      {
        throw new ArgumentException("The audience " + audienceName + " does not exist.");
      }
      audience.Node.Remove();
      ContentStore.Save(m_context.Farm);
    }

    public IEnumerator GetEnumerator() { return m_context.Farm.Root.Elements("Audience").Select(a => new Audience(m_context, a)).ToList().GetEnumerator(); }
  }

  public class Audience
  {
    private readonly ServerContext m_context;
    internal readonly XElement Node;
    private ArrayList m_rules;

    internal Audience(ServerContext context, XElement node)
    {
      m_context = context;
      Node = node;
      if (node.Elements("Rule").Any())
      {
        m_rules = new ArrayList(node.Elements("Rule").Select(r => new AudienceRuleComponent
        {
          LeftContent = (string)r.Attribute("LeftContent"), Operator = (string)r.Attribute("Operator"), RightContent = (string)r.Attribute("RightContent")
        }).ToList());
      }
    }

    public Guid AudienceID { get { return (Guid)Node.Attribute("ID"); } }
    public string AudienceName { get { return (string)Node.Attribute("Name"); } }
    public string AudienceSite { get { return (string)Node.Attribute("Site"); } }
    public string AudienceDescription { get { return (string)Node.Attribute("Description"); } set { Node.SetAttributeValue("Description", value); } }
    public string OwnerAccountName { get { return (string)Node.Attribute("Owner") ?? ""; } set { Node.SetAttributeValue("Owner", value); } }
    public ArrayList AudienceRules { get { return m_rules; } set { m_rules = value; } }

    public AudienceGroupOperation GroupOperation
    {
      get { return (AudienceGroupOperation)Enum.Parse(typeof(AudienceGroupOperation), (string)Node.Attribute("GroupOperation")); }
      set { Node.SetAttributeValue("GroupOperation", value); }
    }

    /// <summary>The number of user profiles that the rules select (property rules: =, &lt;&gt;, Contains, Not contains).</summary>
    public long MemberShipCount
    {
      get
      {
        // The count is worked out afresh from the stored profiles on every read, whereas in Office
        // Server it comes from the audience's last compilation.
        if (m_rules == null || m_rules.Count == 0)
        {
          return 0;
        }
        // Only AND requires every rule to match, so AUDIENCE_MIX_OPERATION is evaluated here like
        // OR, without the grouping that mixed audiences use in Office Server.
        bool all = GroupOperation == AudienceGroupOperation.AUDIENCE_AND_OPERATION;
        return m_context.Farm.Root.Elements("Profile").Count(profile =>
        {
          Func<AudienceRuleComponent, bool> matches = rule =>
          {
            string[] values = profile.Elements("P").Where(p => string.Equals((string)p.Attribute("Name"), rule.LeftContent, StringComparison.OrdinalIgnoreCase))
              .SelectMany(p => p.Elements("Value")).Select(v => v.Value).ToArray();
            switch (rule.Operator)
            {
              case "=": return values.Any(v => string.Equals(v, rule.RightContent, StringComparison.OrdinalIgnoreCase));
              case "<>": return !values.Any(v => string.Equals(v, rule.RightContent, StringComparison.OrdinalIgnoreCase));
              case "Contains": return values.Any(v => v.IndexOf(rule.RightContent ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
              case "Not contains": return !values.Any(v => v.IndexOf(rule.RightContent ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
              // Only these four operators are evaluated; any other operator, such as Office
              // Server's comparison or membership operators, never matches here.
              default: return false;
            }
          };
          // Rules with no LeftContent are skipped, so the bracket entries that group rules in a
          // mixed audience have no effect here.
          IEnumerable<AudienceRuleComponent> rules = m_rules.OfType<AudienceRuleComponent>().Where(r => r.LeftContent != null);
          return all ? rules.All(matches) : rules.Any(matches);
        });
      }
    }

    public void Commit()
    {
      Node.Elements("Rule").Remove();
      if (m_rules != null)
      {
        foreach (AudienceRuleComponent rule in m_rules)
        {
          Node.Add(new XElement("Rule", new XAttribute("LeftContent", rule.LeftContent ?? ""), new XAttribute("Operator", rule.Operator ?? ""), new XAttribute("RightContent", rule.RightContent ?? "")));
        }
      }
      ContentStore.Save(m_context.Farm);
    }
  }

  public class AudienceRuleComponent
  {
    public AudienceRuleComponent() { }
    public string LeftContent { get; set; }
    public string Operator { get; set; }
    public string RightContent { get; set; }
  }
}
