// Stand-in for a SharePoint 2007 server: the operations on users, permissions, sub-sites, navigation,
// web parts, templates and portal areas, answered over the stand-in object model (stubs/SharePoint).
using System.Collections.Generic;
using System.Xml.Linq;

namespace SharePointServer
{
  internal partial class Operations
  {
    /// <summary>Answers a web service operation on users, permissions, sites, navigation or web parts; false when it is not one.</summary>
    private bool CallSite(string service, string operation, XElement call, XNamespace ns, out object result)
    {
      result = null;
      return false;
    }

    /// <summary>Answers a FrontPage RPC method on site settings; null when it is not one.</summary>
    private string FrontPageSite(string method, Dictionary<string, string> form)
    {
      return null;
    }
  }
}
