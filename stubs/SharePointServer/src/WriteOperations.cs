// Stand-in for a SharePoint 2007 server: the operations that write lists, fields, views, folders, items,
// documents, attachments and versions, answered over the stand-in object model (stubs/SharePoint).
// Lists.asmx (AddList, UpdateList, DeleteList, ApplyContentTypeToList, UpdateListItems, AddAttachment, GetAttachmentCollection,
// GetVersionCollection), Views.asmx (AddView, UpdateView, UpdateViewHtml, DeleteView), Versions.asmx
// (GetVersions) and the FrontPage RPC methods put document, list documents, move document and
// setDocsMetaInfo; GET of attachments and of earlier file versions (_vti_history).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.StandIn;

namespace SharePointServer
{
  internal partial class Operations
  {
    /// <summary>FrontPage meta-info times: "13 Dec 2026 14:35:42 -0000".</summary>
    internal const string MetaTimeFormat = "dd MMM yyyy HH:mm:ss";

    /// <summary>The bytes that follow the form of a FrontPage RPC post (the document of "put document").</summary>
    internal byte[] Document { get; set; }

    /// <summary>Answers a web service operation that writes lists and their content; false when it is not one.</summary>
    private bool CallWrite(string service, string operation, XElement call, XNamespace ns, out object result)
    {
      result = null;
      switch (service.ToLowerInvariant() + "/" + operation)
      {
        case "lists/AddList": result = AddList(Parameter(call, "listName"), Parameter(call, "description"), int.Parse(Parameter(call, "templateID"), CultureInfo.InvariantCulture)); break;
        case "lists/DeleteList":
          SPList deleted = FindList(Parameter(call, "listName"));
          deleted.Node.Remove();
          deleted.Update();
          result = "";
          break;
        case "lists/UpdateList": result = UpdateList(FindList(Parameter(call, "listName")), call); break;
        case "lists/ApplyContentTypeToList":
          SPList typed = FindList(Parameter(call, "listName"));
          typed.Node.Add(new XElement("ContentType", new XAttribute("Name", s_contentTypes.First(t => t[1] == Parameter(call, "contentTypeId"))[0])));
          typed.Update();
          result = "";
          break;
        case "lists/UpdateListItems": result = UpdateListItems(FindList(Parameter(call, "listName")), Inner(call, "updates")); break;
        case "lists/AddAttachment":
          SPListItem owner = FindList(Parameter(call, "listName")).GetItemById(int.Parse(Parameter(call, "listItemID"), CultureInfo.InvariantCulture));
          owner.Attachments.Add(Parameter(call, "fileName"), Convert.FromBase64String(Parameter(call, "attachment")));
          owner.ParentList.Update();
          result = AttachmentUrl(owner, Parameter(call, "fileName"));
          break;
        case "lists/GetAttachmentCollection":
          SPListItem item = FindList(Parameter(call, "listName")).GetItemById(int.Parse(Parameter(call, "listItemID"), CultureInfo.InvariantCulture));
          result = new XElement(ns + "Attachments", item.Attachments.Cast<string>().Select(name => new XElement(ns + "Attachment", AttachmentUrl(item, name))));
          break;
        case "lists/GetVersionCollection": result = ItemVersions(FindList(Parameter(call, "strlistID")), Parameter(call, "strlistItemID")); break;
        case "views/AddView":
          SPList viewList = FindList(Parameter(call, "listName"));
          XElement view = new XElement("View", new XAttribute("ID", Guid.NewGuid()), new XAttribute("Title", Parameter(call, "viewName")), new XAttribute("Hidden", false));
          viewList.Node.Add(view);
          WriteView(view, call);
          if (string.Equals(Parameter(call, "makeViewDefault"), "true", StringComparison.OrdinalIgnoreCase))
          {
            view.Remove();
            viewList.Node.Elements("View").First().AddBeforeSelf(view);
          }
          viewList.Update();
          result = ViewXml(view, true);
          break;
        case "views/UpdateView":
        // UpdateViewHtml is handled exactly as UpdateView here, so its header, body, footer,
        // toolbar and other HTML parameters are not stored, while SharePoint keeps them in the
        // view.
        case "views/UpdateViewHtml":
          SPList updated = FindList(Parameter(call, "listName"));
          XElement existing = FindView(updated, Parameter(call, "viewName"));
          WriteView(existing, call);
          updated.Update();
          result = ViewXml(existing, true);
          break;
        case "views/DeleteView":
          SPList owning = FindList(Parameter(call, "listName"));
          FindView(owning, Parameter(call, "viewName")).Remove();
          owning.Update();
          result = "";
          break;
        case "versions/GetVersions": result = FileVersions(Parameter(call, "fileName")); break;
        default: return false;
      }
      return true;
    }

    /// <summary>Answers a FrontPage RPC method that writes documents; null when it is not one.</summary>
    private string FrontPageWrite(string method, Dictionary<string, string> form)
    {
      switch (method)
      {
        case "put document": return PutDocument(form);
        case "list documents": return ListDocuments(form);
        case "move document": return MoveDocument(form);
        case "setDocsMetaInfo": return SetDocsMetaInfo(form);
        case "checkin document": return CheckinDocument(form);
        default: return null;
      }
    }

    // ---- lists and fields ----

    private XElement AddList(string title, string description, int template)
    {
      if (m_web.AllLists.Any(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)))
      {
        throw new InvalidOperationException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
      }
      object[] known = s_listTemplates.FirstOrDefault(t => (int)t[2] == template);
      SPBaseType baseType = known == null ? SPBaseType.GenericList : (SPBaseType)(int)known[3];
      string url = baseType == SPBaseType.DocumentLibrary ? title : "Lists/" + title;
      XElement node = ContentStore.AddList(m_web.Node, title, url.Replace(" ", ""), baseType, template);
      node.SetAttributeValue("Description", description ?? "");
      node.SetAttributeValue("OnQuickLaunch", true);
      m_web.Site.Save();
      return ListXml(FindList(title), true);
    }

    /// <summary>Lists.asmx UpdateList: list properties (attributes of &lt;List&gt;), then new, updated and deleted
    /// fields (&lt;Fields&gt;&lt;Method ID&gt;&lt;Field …/&gt;&lt;/Method&gt;…); each method gets a Result with its error code.</summary>
    private XElement UpdateList(SPList list, XElement call)
    {
      // listVersion is not read here, so no conflicting change is detected. SharePoint compares it
      // with the list's version.
      XElement properties = Inner(call, "listProperties");
      if (properties != null)
      {
        foreach (XAttribute attribute in properties.Attributes())
        {
          string name = attribute.Name.LocalName;
          string value = attribute.Value;
          bool flag = string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase);
          switch (name)
          {
            case "Title": case "Description": case "WelcomePage": list.Node.SetAttributeValue(name, value); break;
            case "EnableMinorVersion": list.Node.SetAttributeValue("EnableMinorVersions", flag); break;
            case "EnableVersioning": case "EnableModeration": case "OnQuickLaunch": case "Hidden": case "MultipleDataList": list.Node.SetAttributeValue(name, flag); break;
          }
        }
      }
      XElement results = new XElement(SharePointSoap + "Results");
      foreach (string kind in new[] { "newFields", "updateFields", "deleteFields" })
      {
        XElement fields = Inner(call, kind);
        foreach (XElement method in fields == null ? new XElement[0] : fields.Elements().Where(e => e.Name.LocalName == "Method"))
        {
          XElement field = method.Elements().First(e => e.Name.LocalName == "Field");
          string name = (string)field.Attribute("Name");
          XElement stored = list.Node.Elements("Field").FirstOrDefault(f => (string)f.Attribute("Name") == name);
          string error = null;
          if (kind == "newFields" && stored != null)
          {
            error = "A duplicate field name \"" + name + "\" was found.";
          }
          else if (kind != "newFields" && stored == null)
          {
            error = "Field \"" + name + "\" does not exist.";
          }
          else if (kind == "deleteFields")
          {
            // As on SharePoint, the items' values of the field go with it.
            stored.Remove();
            list.Node.Descendants("V").Where(v => (string)v.Attribute("N") == name).Remove();
          }
          else
          {
            if (stored == null)
            {
              ContentStore.AddField(list.Node, name, (string)field.Attribute("Type") ?? "Text", false, (string)field.Attribute("DisplayName") ?? name);
              stored = list.Node.Elements("Field").Last();
            }
            foreach (XAttribute attribute in field.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName != "ID" && a.Name.LocalName != "StaticName"))
            {
              string value = attribute.Value;
              stored.SetAttributeValue(attribute.Name.LocalName, value == "TRUE" ? "true" : value == "FALSE" ? "false" : value);
            }
          }
          results.Add(new XElement(SharePointSoap + "Result", new XAttribute("ID", (string)method.Attribute("ID") ?? ""),
            new XElement(SharePointSoap + "ErrorCode", error == null ? "0x00000000" : "0x81020014"), error == null ? null : new XElement(SharePointSoap + "ErrorText", error)));
        }
      }
      list.Update();
      return new XElement(SharePointSoap + "UpdateListResult", results, ListXml(list, true));
    }

    // ---- items and folders ----

    /// <summary>
    /// Lists.asmx UpdateListItems: a &lt;Batch RootFolder&gt; of &lt;Method ID Cmd="New|Update|Delete"&gt; with
    /// &lt;Field Name&gt;value&lt;/Field&gt;; FSObjType 1 with BaseName makes a folder. Created, Modified, Author and
    /// Editor are kept as given. Deleting a folder deletes what it holds.
    /// </summary>
    private XElement UpdateListItems(SPList list, XElement batch)
    {
      string root = (string)batch.Attribute("RootFolder");
      string folder = string.IsNullOrEmpty(root) ? list.RootUrl : m_web.ResolvePath(root);
      Dictionary<string, string> types = list.Node.Elements("Field").ToDictionary(f => (string)f.Attribute("Name"), f => (string)f.Attribute("Type"));
      XElement results = new XElement(SharePointSoap + "Results");
      // Every Method runs here whatever the Batch's OnError says: a failure is reported with
      // 0x81020014 and the next Method goes on. SharePoint stops at the first failure unless
      // OnError is Continue, and it gives a code for each kind of error.
      foreach (XElement method in batch.Elements().Where(e => e.Name.LocalName == "Method"))
      {
        string cmd = (string)method.Attribute("Cmd");
        Dictionary<string, string> values = method.Elements().Where(e => e.Name.LocalName == "Field").ToDictionary(f => (string)f.Attribute("Name"), f => f.Value);
        XElement result = new XElement(SharePointSoap + "Result", new XAttribute("ID", (string)method.Attribute("ID") + "," + cmd));
        try
        {
          SPListItem item;
          if (cmd == "New")
          {
            string value;
            bool isFolder = values.TryGetValue("FSObjType", out value) && value == "1";
            string leaf = values.TryGetValue("BaseName", out value) ? value : null;
            if (isFolder && list.FindByPath(ContentStore.Combine(folder, leaf)) != null)
            {
              throw new InvalidOperationException("A file or folder with the name " + leaf + " already exists.");
            }
            item = list.Items.Add(folder, isFolder ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File, leaf);
          }
          else
          {
            item = list.GetItemById(int.Parse(values["ID"], CultureInfo.InvariantCulture));
          }
          if (cmd == "Delete")
          {
            if (item.IsFolder)
            {
              list.AllItems.Where(i => ContentStore.IsUnder(i.Dir, item.FileRef)).ToList().ForEach(i => i.Node.Remove());
            }
            item.Node.Remove();
            list.Update();
          }
          else
          {
            foreach (KeyValuePair<string, string> pair in values.Where(p => types.ContainsKey(p.Key) && p.Key != "ID" && p.Key != "FileRef"))
            {
              item[pair.Key] = FieldValue(types[pair.Key], pair.Value);
            }
            SPUser caller = Users().FirstOrDefault(u => string.Equals(u.LoginName, m_login, StringComparison.OrdinalIgnoreCase));
            if (!values.ContainsKey("Editor") && caller != null)
            {
              item["Editor"] = caller;
            }
            item.Update();
          }
          result.Add(new XElement(SharePointSoap + "ErrorCode", "0x00000000"), cmd == "Delete" ? null : RowXml(list, item, types));
        }
        catch (Exception ex)
        {
          result.Add(new XElement(SharePointSoap + "ErrorCode", "0x81020014"), new XElement(SharePointSoap + "ErrorText", ex.Message));
        }
        results.Add(result);
      }
      return results;
    }

    /// <summary>A value sent for a field, as the store keeps it for the field's type.</summary>
    private object FieldValue(string type, string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return null;
      }
      switch (type)
      {
        case "DateTime": return DateTime.Parse(text.TrimEnd('Z'), CultureInfo.InvariantCulture);
        case "Number": case "Currency": return double.Parse(text, CultureInfo.InvariantCulture);
        case "Integer": return int.Parse(text, CultureInfo.InvariantCulture);
        case "Boolean": return text == "1" || string.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase);
        case "User": return FindUser(text);
        default: return text;
      }
    }

    /// <summary>A user of the site by "ID;#login", login or ID; the system account as on SharePoint.</summary>
    private SPUser FindUser(string value)
    {
      int separator = value.IndexOf(";#", StringComparison.Ordinal);
      string login = separator >= 0 ? value.Substring(separator + 2) : value;
      SPUser user = Users().FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase))
        ?? Users().FirstOrDefault(u => u.ID.ToString(CultureInfo.InvariantCulture) == (separator >= 0 ? value.Substring(0, separator) : value));
      if (user == null && string.Equals(login, SPUserCollection.SystemLogin, StringComparison.OrdinalIgnoreCase))
      {
        user = m_web.SiteUsers.SystemAccount;
      }
      if (user == null)
      {
        throw new InvalidOperationException("The user does not exist or is not unique: " + value);
      }
      return user;
    }

    private XElement RowXml(SPList list, SPListItem item, Dictionary<string, string> types)
    {
      IEnumerable<string> names = types.Keys.Concat(new[] { "FileRef", "FileLeafRef", "FileDirRef", "FSObjType", "UniqueId" }).Distinct();
      return new XElement(Z + "row", names.Select(n => new { Name = n, Value = Value(item, n, types) }).Where(v => v.Value != null)
        .Select(v => new XAttribute("ows_" + XmlName(v.Name), v.Value)));
    }

    // ---- attachments and versions of items ----

    private string AttachmentUrl(SPListItem item, string name)
    {
      return Absolute(ContentStore.Combine(item.ParentList.RootUrl, "Attachments/" + item.ID + "/" + name));
    }

    /// <summary>Lists.asmx GetVersionCollection: the item's versions, newest first, each with every field's value
    /// as GetListItems gives it (strFieldName, when given, narrows to that field).</summary>
    private XElement ItemVersions(SPList list, string itemId)
    {
      SPListItem item = list.GetItemById(int.Parse(itemId, CultureInfo.InvariantCulture));
      Dictionary<string, string> types = list.Node.Elements("Field").ToDictionary(f => (string)f.Attribute("Name"), f => (string)f.Attribute("Type"));
      // strFieldName is not read here, so each version carries every field. SharePoint's
      // GetVersionCollection answers only the named field's values, with Modified and Editor.
      return new XElement(SharePointSoap + "Versions", item.Node.Elements("Version").Reverse().Select(version =>
      {
        SPListItem snapshot = new SPListItem(list, new XElement("Item", new XAttribute("ID", item.ID), new XAttribute("UniqueId", item.UniqueId),
          new XAttribute("Dir", item.Dir), item.Node.Attribute("Leaf"), version.Elements("V")));
        XElement xml = new XElement(SharePointSoap + "Version", new XAttribute("_UIVersionString", (string)version.Attribute("Label")));
        foreach (string name in types.Keys)
        {
          string value = Value(snapshot, name, types);
          if (value != null && name != "_UIVersionString")
          {
            xml.SetAttributeValue(XmlName(name), value);
          }
        }
        return xml;
      }));
    }

    /// <summary>Versions.asmx GetVersions: a file's versions, oldest first; the current one's label starts with '@'.</summary>
    private XElement FileVersions(string fileName)
    {
      SPFile file = m_web.GetFile(fileName);
      List<XElement> versions = file.Item.Node.Elements("Version").ToList();
      XElement results = new XElement(SharePointSoap + "results", new XElement(SharePointSoap + "list", new XAttribute("id", file.Item.ParentList.ID.ToString("B"))),
        new XElement(SharePointSoap + "versioning", new XAttribute("enabled", file.Item.ParentList.EnableVersioning ? 1 : 0)),
        new XElement(SharePointSoap + "settings", new XAttribute("url", Absolute(ContentStore.Combine(m_web.ServerRelativeUrl, "_layouts/VersionDiff.aspx")))));
      for (int i = 0; i < versions.Count; i++)
      {
        XElement version = versions[i];
        string label = (string)version.Attribute("Label");
        string[] parts = label.Split('.');
        int versionId = int.Parse(parts[0]) * 512 + int.Parse(parts[1]);
        bool current = i == versions.Count - 1;
        object modified = ContentStore.GetValue(version, "Modified");
        string editor = (string)ContentStore.GetValue(version, "Editor") ?? "";
        XElement content = version.Element("File");
        results.Add(new XElement(SharePointSoap + "result", new XAttribute("version", (current ? "@" : "") + label),
          new XAttribute("url", Absolute(current ? file.ServerRelativeUrl : ContentStore.Combine(m_web.ServerRelativeUrl, "_vti_history/" + versionId + "/" + file.Url))),
          new XAttribute("created", modified is DateTime ? ((DateTime)modified).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : ""),
          new XAttribute("createdBy", editor.Substring(editor.IndexOf(";#", StringComparison.Ordinal) + (editor.Contains(";#") ? 2 : 1))),
          new XAttribute("size", content == null ? 0 : Convert.FromBase64String(content.Value).Length), new XAttribute("comments", (string)version.Attribute("Comment") ?? "")));
      }
      return results;
    }

    /// <summary>GET of what only this part of the stand-in answers: _layouts/download.aspx?SourceUrl=&lt;file&gt;, an item's attachment
    /// (&lt;list&gt;/Attachments/&lt;id&gt;/&lt;name&gt;) or an earlier version of a file (&lt;web&gt;/_vti_history/&lt;id&gt;/&lt;file&gt;); null when it is neither.</summary>
    internal static byte[] StoredFile(Uri requestUrl, string path)
    {
      SPWeb web;
      try
      {
        web = new SPSite(requestUrl.GetLeftPart(UriPartial.Authority) + path).OpenWeb();
      }
      catch (FileNotFoundException)
      {
        return null;
      }
      if (path.EndsWith("/_layouts/download.aspx", StringComparison.OrdinalIgnoreCase))
      {
        string source = HttpUtility.ParseQueryString(requestUrl.Query)["SourceUrl"];
        return source == null ? null : web.GetFile(source).OpenBinary();
      }
      int history = path.IndexOf("/_vti_history/", StringComparison.OrdinalIgnoreCase);
      if (history >= 0)
      {
        string[] rest = path.Substring(history + "/_vti_history/".Length).Split(new[] { '/' }, 2);
        SPFile file = web.GetFile(ContentStore.Combine(path.Substring(0, history), rest[1]));
        XElement version = file.Item.Node.Elements("Version").FirstOrDefault(v =>
        {
          string[] parts = ((string)v.Attribute("Label")).Split('.');
          return (int.Parse(parts[0]) * 512 + int.Parse(parts[1])).ToString(CultureInfo.InvariantCulture) == rest[0];
        });
        return version == null || version.Element("File") == null ? null : Convert.FromBase64String(version.Element("File").Value);
      }
      foreach (SPList list in web.AllLists)
      {
        string prefix = ContentStore.Combine(list.RootUrl, "Attachments") + "/";
        if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
          string[] parts = path.Substring(prefix.Length).Split(new[] { '/' }, 2);
          XElement attachment = list.GetItemById(int.Parse(parts[0], CultureInfo.InvariantCulture)).Node.Elements("Attachment").FirstOrDefault(a => (string)a.Attribute("Name") == parts[1]);
          return attachment == null ? null : Convert.FromBase64String(attachment.Value);
        }
      }
      return null;
    }

    // ---- views ----

    /// <summary>Writes a view's query, fields and properties from the parameters of AddView or UpdateView.</summary>
    private static void WriteView(XElement view, XElement call)
    {
      // Only query, viewFields and the DisplayName of viewProperties are taken here. rowLimit,
      // aggregations, formats and the other viewProperties attributes, which SharePoint applies to
      // the view, are not read.
      XElement query = Inner(call, "query");
      if (query != null)
      {
        view.SetAttributeValue("Query", string.Concat(query.Elements().Select(e => StripNamespaces(e).ToString(SaveOptions.DisableFormatting))));
      }
      XElement fields = Inner(call, "viewFields");
      if (fields != null)
      {
        view.Elements("ViewFields").Remove();
        view.Add(new XElement("ViewFields", fields.Elements().Where(e => e.Name.LocalName == "FieldRef").Select(f => new XElement("FieldRef", new XAttribute("Name", (string)f.Attribute("Name"))))));
      }
      XElement properties = Inner(call, "viewProperties");
      if (properties != null && properties.Attribute("DisplayName") != null)
      {
        view.SetAttributeValue("Title", (string)properties.Attribute("DisplayName"));
      }
    }

    private static XElement StripNamespaces(XElement element)
    {
      return new XElement(element.Name.LocalName, element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
        element.Nodes().Select(n => n is XElement ? StripNamespaces((XElement)n) : n));
    }

    // ---- documents (FrontPage RPC) ----

    /// <summary>The parts of a FrontPage list value "[a;b;c]" split at top-level ';', or the name=value pairs of "[name=value;…]".</summary>
    internal static List<string> MetaParts(string list)
    {
      string text = (list ?? "").Trim();
      if (text.StartsWith("[") && text.EndsWith("]"))
      {
        text = text.Substring(1, text.Length - 2);
      }
      List<string> parts = new List<string>();
      int depth = 0;
      StringBuilder current = new StringBuilder();
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        if (c == '\\' && i + 1 < text.Length)
        {
          current.Append(text[++i]);
          continue;
        }
        if (c == '[') depth++;
        if (c == ']') depth--;
        if (c == ';' && depth == 0)
        {
          parts.Add(current.ToString());
          current.Clear();
          continue;
        }
        current.Append(c);
      }
      if (current.Length > 0)
      {
        parts.Add(current.ToString());
      }
      return parts;
    }

    /// <summary>Meta-info "[name;TYPE|value;…]" as name → (type, value).</summary>
    private static Dictionary<string, string[]> MetaInfo(string text)
    {
      Dictionary<string, string[]> meta = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
      List<string> parts = MetaParts(text);
      for (int i = 0; i + 1 < parts.Count; i += 2)
      {
        // names and values come url-encoded, as the client's meta strings carry them
        int bar = parts[i + 1].IndexOf('|');
        meta[HttpUtility.UrlDecode(parts[i])] = bar < 0 ? new[] { "SW", HttpUtility.UrlDecode(parts[i + 1]) } : new[] { parts[i + 1].Substring(0, bar), HttpUtility.UrlDecode(parts[i + 1].Substring(bar + 1)) };
      }
      return meta;
    }

    private static DateTime? MetaTime(Dictionary<string, string[]> meta, string name)
    {
      string[] value;
      DateTime time;
      if (meta.TryGetValue(name, out value) && DateTime.TryParseExact(value[1].Replace(" -0000", ""), MetaTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
      {
        return time;
      }
      return null;
    }

    private SPList ListOf(string path)
    {
      return m_web.AllLists.Where(l => ContentStore.IsUnder(path, l.RootUrl)).OrderByDescending(l => l.RootUrl.Length).FirstOrDefault();
    }

    /// <summary>Sets an item's values from meta-info: vti_title is Title, vti_author/vti_modifiedby the users,
    /// vti_timecreated/vti_timelastmodified the times; other names are fields of the list.</summary>
    private void ApplyMeta(SPListItem item, Dictionary<string, string[]> meta)
    {
      Dictionary<string, string> types = item.ParentList.Node.Elements("Field").ToDictionary(f => (string)f.Attribute("Name"), f => (string)f.Attribute("Type"));
      foreach (KeyValuePair<string, string[]> pair in meta)
      {
        string name = pair.Key == "vti_title" ? "Title" : pair.Key == "vti_author" ? "Author" : pair.Key == "vti_modifiedby" ? "Editor" : pair.Key;
        if (name == "Author" || name == "Editor")
        {
          item[name] = FindUser(pair.Value[1]);
          item[name == "Author" ? "Created_x0020_By" : "Modified_x0020_By"] = item[name];
        }
        else if (name == "vti_timecreated" || name == "vti_timelastmodified")
        {
          item[name == "vti_timecreated" ? "Created" : "Modified"] = MetaTime(meta, pair.Key);
        }
        else if (types.ContainsKey(name) && !ContentStore.Flag(item.ParentList.Node.Elements("Field").First(f => (string)f.Attribute("Name") == name), "ReadOnly"))
        {
          item[name] = FieldValue(types[name], pair.Value[1]);
        }
      }
    }

    /// <summary>"put document": document=[document_name=…;meta_info=[…]], put_option (overwrite, createdir), comment;
    /// the file's bytes follow the form. The file gets one new version with the meta-info's users and times.</summary>
    private string PutDocument(Dictionary<string, string> form)
    {
      Dictionary<string, string> document = MetaParts(form["document"]).Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
      string path = m_web.ResolvePath(document["document_name"]);
      string putOption = form.ContainsKey("put_option") ? form["put_option"] : "";
      SPList list = ListOf(path);
      if (list == null || list.BaseType != SPBaseType.DocumentLibrary)
      {
        return Status(589838, "The folder of " + document["document_name"] + " is not a document library.");
      }
      SPListItem item = list.FindByPath(path);
      if (item != null && !putOption.Contains("overwrite"))
      {
        return Status(589830, "A file named " + document["document_name"] + " already exists.");
      }
      string dir = path.Substring(0, path.LastIndexOf('/'));
      if (!ContentStore.SamePath(dir, list.RootUrl) && list.FindByPath(dir) == null)
      {
        if (!putOption.Contains("createdir"))
        {
          return Status(589836, "The folder of " + document["document_name"] + " does not exist.");
        }
        list.RootFolder.SubFolders.Add(dir);
      }
      if (item == null)
      {
        item = list.Items.Add(dir, SPFileSystemObjectType.File, path.Substring(path.LastIndexOf('/') + 1));
      }
      item.Node.SetElementValue("File", Convert.ToBase64String(Document ?? new byte[0]));
      Dictionary<string, string[]> meta = MetaInfo(document.ContainsKey("meta_info") ? document["meta_info"] : "");
      SPUser caller = Users().FirstOrDefault(u => string.Equals(u.LoginName, m_login, StringComparison.OrdinalIgnoreCase));
      if (caller != null)
      {
        item["Editor"] = item["Modified_x0020_By"] = caller;
        if (item["Author"] == null) { item["Author"] = item["Created_x0020_By"] = caller; }
      }
      ApplyMeta(item, meta);
      item.AddToList();
      if (form.ContainsKey("comment") && item.Node.Elements("Version").Any())
      {
        item.Node.Elements("Version").Last().SetAttributeValue("Comment", form["comment"]);
      }
      list.Update();
      string name = item.FileRef.Substring(m_web.ServerRelativeUrl.TrimEnd('/').Length + 1);
      // The answer's meta_info lists only vti_filesize here, where SharePoint returns the stored
      // document's full set of vti_ meta-info.
      return "<p>message=successfully put document '" + HttpUtility.HtmlEncode(name) + "' as '" + HttpUtility.HtmlEncode(name) + "'\n<p>document=\n<ul>\n<li>document_name=" + HttpUtility.HtmlEncode(name)
        + "\n<li>meta_info=\n<ul>\n<li>vti_filesize\n<li>IR|" + (Document ?? new byte[0]).Length + "\n</ul>\n</ul>\n";
    }

    /// <summary>"list documents": the files and folders in initialUrl (every level below with listRecurse=true).</summary>
    private string ListDocuments(Dictionary<string, string> form)
    {
      // listFiles, listFolders, listHiddenDocs and listExplorerDocs are not read here, so files
      // and folders are both listed, with only times, users and size as meta-info. SharePoint
      // filters by these parameters and gives more meta-info.
      string initial = form.ContainsKey("initialUrl") ? form["initialUrl"] : "";
      string folder = m_web.ResolvePath(initial);
      bool recurse = form.ContainsKey("listRecurse") && form["listRecurse"] == "true";
      StringBuilder answer = new StringBuilder("<p>document_list=\n<ul>\n");
      StringBuilder folders = new StringBuilder("<p>urldirs=\n<ul>\n");
      foreach (SPList list in m_web.AllLists)
      {
        foreach (SPListItem item in list.AllItems.Where(i => recurse ? ContentStore.IsUnder(i.Dir, folder) : ContentStore.SamePath(i.Dir, folder)))
        {
          string url = HttpUtility.HtmlEncode(item.FileRef.Substring(m_web.ServerRelativeUrl.TrimEnd('/').Length + 1));
          StringBuilder meta = new StringBuilder();
          foreach (string[] pair in new[] { new[] { "vti_timecreated", "Created" }, new[] { "vti_timelastmodified", "Modified" } })
          {
            object time = item[pair[1]];
            meta.Append("<li>" + pair[0] + "\n<li>TR|" + (time is DateTime ? ((DateTime)time).ToString(MetaTimeFormat, CultureInfo.InvariantCulture) + " -0000" : "") + "\n");
          }
          foreach (string[] pair in new[] { new[] { "vti_author", "Author" }, new[] { "vti_modifiedby", "Editor" } })
          {
            string user = (string)item[pair[1]] ?? "";
            meta.Append("<li>" + pair[0] + "\n<li>SR|" + HttpUtility.HtmlEncode(user.Substring(user.IndexOf(";#", StringComparison.Ordinal) + (user.Contains(";#") ? 2 : 1))) + "\n");
          }
          if (item.File != null)
          {
            meta.Append("<li>vti_filesize\n<li>IR|" + item.File.OpenBinary().Length + "\n");
          }
          (item.IsFolder ? folders : answer).Append("<ul>\n<li>" + (item.IsFolder ? "url=" : "document_name=") + url + "\n<li>meta_info=\n<ul>\n" + meta + "</ul>\n</ul>\n");
        }
      }
      return answer.Append("</ul>\n").ToString() + folders.Append("</ul>\n").ToString();
    }

    /// <summary>"move document": old_url to new_url (web-relative), copied when docopy=true; a target that exists
    /// and may not be overwritten (put_option without overwrite) gives status 589826.</summary>
    private string MoveDocument(Dictionary<string, string> form)
    {
      string oldPath = m_web.ResolvePath(form["old_url"]);
      string newPath = m_web.ResolvePath(form["new_url"]);
      SPList source = ListOf(oldPath);
      SPListItem item = source == null ? null : source.FindByPath(oldPath);
      // A folder is answered here as a file that does not exist, while SharePoint's move document
      // also moves and renames folders together with what they hold.
      if (item == null || item.IsFolder)
      {
        return Status(589838, "The file " + form["old_url"] + " does not exist.");
      }
      SPList target = ListOf(newPath);
      if (target == null || target.BaseType != SPBaseType.DocumentLibrary)
      {
        return Status(589838, "The folder of " + form["new_url"] + " is not a document library.");
      }
      SPListItem existing = target.FindByPath(newPath);
      if (existing != null && !(form.ContainsKey("put_option") && form["put_option"].Contains("overwrite")))
      {
        return Status(589826, "A file with the name " + form["new_url"] + " already exists.");
      }
      if (existing != null)
      {
        existing.Node.Remove();
      }
      SPListItem copy = target.Items.Add(newPath.Substring(0, newPath.LastIndexOf('/')), SPFileSystemObjectType.File, newPath.Substring(newPath.LastIndexOf('/') + 1));
      copy.Node.Add(item.Node.Elements("V").Where(v => (string)v.Attribute("N") != "ContentType" && (string)v.Attribute("N") != "ContentTypeId").Select(v => new XElement(v)), new XElement(item.Node.Element("File")));
      copy["Modified"] = item["Modified"];
      copy["Editor"] = FindUser((string)item["Editor"]);
      copy.AddToList();
      if (!(form.ContainsKey("docopy") && form["docopy"] == "true"))
      {
        item.Node.Remove();
      }
      target.Update();
      source.Update();
      return "<p>message=successfully renamed URL '" + HttpUtility.HtmlEncode(form["old_url"]) + "' as '" + HttpUtility.HtmlEncode(form["new_url"]) + "'\n<p>oldUrl=" + HttpUtility.HtmlEncode(form["old_url"])
        + "\n<p>newUrl=" + HttpUtility.HtmlEncode(form["new_url"]) + "\n";
    }

    /// <summary>"setDocsMetaInfo": url_list=[url;…] and metaInfoList=[[meta];…]; the values are set without a new version.</summary>
    private string SetDocsMetaInfo(Dictionary<string, string> form)
    {
      List<string> urls = MetaParts(form["url_list"]);
      List<string> metas = MetaParts(form["metaInfoList"]);
      for (int i = 0; i < urls.Count; i++)
      {
        string path = m_web.ResolvePath(urls[i]);
        SPList list = ListOf(path);
        SPListItem item = list == null ? null : list.FindByPath(path);
        if (item == null)
        {
          return Status(589838, "The file " + urls[i] + " does not exist.");
        }
        ApplyMeta(item, MetaInfo(i < metas.Count ? metas[i] : ""));
        list.Update();
      }
      return "<p>message=successfully set document meta-info\n";
    }

    /// <summary>"checkin document": document_name with a comment becomes a major (published) version.</summary>
    private string CheckinDocument(Dictionary<string, string> form)
    {
      string path = m_web.ResolvePath(form["document_name"]);
      SPList list = ListOf(path);
      SPListItem item = list == null ? null : list.FindByPath(path);
      if (item == null || item.File == null)
      {
        return Status(589838, "The file " + form["document_name"] + " does not exist.");
      }
      item.File.Publish(form.ContainsKey("comment") ? form["comment"] : "");
      return "<p>message=successfully checked in document '" + HttpUtility.HtmlEncode(form["document_name"]) + "'\n";
    }

    private static string Status(int status, string message)
    {
      return "<p>status=\n<ul>\n<li>status=" + status + "\n<li>osstatus=0\n<li>msg=" + HttpUtility.HtmlEncode(message) + "\n<li>osmsg=\n</ul>\n";
    }
  }
}
