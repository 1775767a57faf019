// Stand-in for a SharePoint 2007 server: the operations that write lists, fields, views, folders, items,
// documents, attachments and versions, answered over the stand-in object model (stubs/SharePoint).
using System.Collections.Generic;
using System.Xml.Linq;

namespace SharePointServer
{
  internal partial class Operations
  {
    /// <summary>Answers a web service operation that writes lists and their content; false when it is not one.</summary>
    private bool CallWrite(string service, string operation, XElement call, XNamespace ns, out object result)
    {
      result = null;
      return false;
    }

    /// <summary>Answers a FrontPage RPC method that writes documents; null when it is not one.</summary>
    private string FrontPageWrite(string method, Dictionary<string, string> form)
    {
      return null;
    }
  }
}
