// Stand-in for the SharePoint 2007 server: lists, document libraries, fields, views, items and their
// versions, folders, files and their versions, attachments and moderation, over the XML content store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
  public enum SPBaseType { GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }
  public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
  public enum SPCheckinType { MinorCheckIn = 0, MajorCheckIn = 1, OverwriteCheckIn = 2 }
  // the numbers matter: _ModerationStatus "0" is Approved
  public enum SPModerationStatusType { Approved = 0, Denied = 1, Pending = 2, Draft = 3, Scheduled = 4 }

  public class SPListCollection : IEnumerable
  {
    private readonly SPWeb m_web;
    internal SPListCollection(SPWeb web) { m_web = web; }

    public SPList this[Guid uniqueID]
    {
      get
      {
        SPList list = m_web.AllLists.FirstOrDefault(l => l.ID == uniqueID);
        if (list == null)
        {
          throw new ArgumentException("List does not exist. The page you selected contains a list that does not exist.");
        }
        return list;
      }
    }

    public SPList this[string strListName]
    {
      get
      {
        SPList list = m_web.AllLists.FirstOrDefault(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
        if (list == null)
        {
          throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + m_web.Url + "'.");
        }
        return list;
      }
    }

    public IEnumerator GetEnumerator() { return m_web.AllLists.ToList().GetEnumerator(); }
  }

  public class SPList
  {
    private readonly SPWeb m_web;
    internal readonly XElement Node;

    internal SPList(SPWeb web, XElement node)
    {
      m_web = web;
      Node = node;
    }

    internal static SPList Wrap(SPWeb web, XElement node)
    {
      return (string)node.Attribute("BaseType") == "DocumentLibrary" ? new SPDocumentLibrary(web, node) : new SPList(web, node);
    }

    internal string RootUrl { get { return ContentStore.Combine(m_web.ServerRelativeUrl, (string)Node.Attribute("Url")); } }
    internal IEnumerable<SPListItem> AllItems { get { return Node.Elements("Item").Select(i => new SPListItem(this, i)); } }

    internal SPListItem FindByPath(string path)
    {
      return AllItems.FirstOrDefault(i => ContentStore.SamePath(i.FileRef, path));
    }

    internal int NextId()
    {
      int id = (int)Node.Attribute("NextID");
      Node.SetAttributeValue("NextID", id + 1);
      return id;
    }

    public Guid ID { get { return (Guid)Node.Attribute("ID"); } }
    public string Title { get { return (string)Node.Attribute("Title"); } }
    public SPBaseType BaseType { get { return (SPBaseType)Enum.Parse(typeof(SPBaseType), (string)Node.Attribute("BaseType")); } }
    public SPFolder RootFolder { get { return new SPFolder(this, RootUrl); } }
    public SPListItemCollection Items { get { return new SPListItemCollection(this); } }
    public SPFieldCollection Fields { get { return new SPFieldCollection(Node); } }
    public SPViewCollection Views { get { return new SPViewCollection(Node); } }
    public SPWeb ParentWeb { get { return m_web; } }
    public bool EnableModeration { get { return ContentStore.Flag(Node, "EnableModeration"); } set { Node.SetAttributeValue("EnableModeration", value); } }
    public bool EnableVersioning { get { return ContentStore.Flag(Node, "EnableVersioning"); } set { Node.SetAttributeValue("EnableVersioning", value); } }
    public bool EnableMinorVersions { get { return ContentStore.Flag(Node, "EnableMinorVersions"); } set { Node.SetAttributeValue("EnableMinorVersions", value); } }
    public bool AllowMultiResponses { get { return ContentStore.Flag(Node, "AllowMultiResponses"); } set { Node.SetAttributeValue("AllowMultiResponses", value); } }
    public int ReadSecurity { get { return (int?)Node.Attribute("ReadSecurity") ?? 1; } set { Node.SetAttributeValue("ReadSecurity", value); } }
    public int WriteSecurity { get { return (int?)Node.Attribute("WriteSecurity") ?? 1; } set { Node.SetAttributeValue("WriteSecurity", value); } }
    public SPAlertTemplate AlertTemplate { get { return new SPAlertTemplate((Guid)Node.Attribute("AlertTemplate")); } }
    public bool HasUniqueRoleAssignments { get { return ContentStore.Flag(Node, "UniquePerms"); } }

    public void BreakRoleInheritance(bool CopyRoleAssignments)
    {
      SPSecurable.BreakRoleInheritance(Node, CopyRoleAssignments);
      Update();
    }

    public SPListItem GetItemById(int id)
    {
      SPListItem item = AllItems.FirstOrDefault(i => i.ID == id);
      if (item == null)
      {
        throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
      }
      return item;
    }

    public SPListItem GetItemByUniqueId(Guid uniqueId)
    {
      SPListItem item = AllItems.FirstOrDefault(i => i.UniqueId == uniqueId);
      if (item == null)
      {
        throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
      }
      return item;
    }

    public void Update() { m_web.Site.Save(); }
  }

  public class SPDocumentLibrary : SPList
  {
    internal SPDocumentLibrary(SPWeb web, XElement node) : base(web, node) { }
    public string DocumentTemplateUrl { get { return (string)Node.Attribute("DocumentTemplateUrl"); } set { Node.SetAttributeValue("DocumentTemplateUrl", value); } }
    public bool ForceCheckout { get { return ContentStore.Flag(Node, "ForceCheckout"); } set { Node.SetAttributeValue("ForceCheckout", value); } }
  }

  public class SPField
  {
    private readonly XElement m_node;
    internal SPField(XElement node) { m_node = node; }
    public Guid Id { get { return (Guid)m_node.Attribute("ID"); } }
    public string InternalName { get { return (string)m_node.Attribute("Name"); } }
    public string Title { get { return (string)m_node.Attribute("DisplayName"); } }
    public bool ReadOnlyField { get { return ContentStore.Flag(m_node, "ReadOnly"); } }
    public string TypeAsString { get { return (string)m_node.Attribute("Type"); } }
  }

  public class SPFieldCollection : IEnumerable
  {
    private readonly XElement m_list;
    internal SPFieldCollection(XElement list) { m_list = list; }

    private XElement Find(string name)
    {
      return m_list.Elements("Field").FirstOrDefault(f => (string)f.Attribute("Name") == name) ??
        m_list.Elements("Field").FirstOrDefault(f => (string)f.Attribute("DisplayName") == name);
    }

    internal SPField ById(Guid id)
    {
      XElement field = m_list.Elements("Field").FirstOrDefault(f => (Guid)f.Attribute("ID") == id);
      return field == null ? null : new SPField(field);
    }

    public bool ContainsField(string strDisplayName) { return Find(strDisplayName) != null; }

    public SPField GetFieldByInternalName(string strName)
    {
      XElement field = m_list.Elements("Field").FirstOrDefault(f => (string)f.Attribute("Name") == strName);
      if (field == null)
      {
        throw new ArgumentException("Value does not fall within the expected range.");
      }
      return new SPField(field);
    }

    public IEnumerator GetEnumerator() { return m_list.Elements("Field").Select(f => new SPField(f)).ToList().GetEnumerator(); }
  }

  public class SPView
  {
    private readonly XElement m_node;
    internal SPView(XElement node) { m_node = node; }
    public Guid ID { get { return (Guid)m_node.Attribute("ID"); } }
    public bool Hidden { get { return ContentStore.Flag(m_node, "Hidden"); } }
    public string Title { get { return (string)m_node.Attribute("Title"); } }
    public string Query { get { return (string)m_node.Attribute("Query"); } }
  }

  public class SPViewCollection
  {
    private readonly XElement m_list;
    internal SPViewCollection(XElement list) { m_list = list; }

    public SPView this[Guid guid]
    {
      get
      {
        XElement view = m_list.Elements("View").FirstOrDefault(v => (Guid)v.Attribute("ID") == guid);
        if (view == null)
        {
          throw new ArgumentException("The view does not exist.");
        }
        return new SPView(view);
      }
    }
  }

  public class SPListItemCollection : IEnumerable
  {
    private readonly SPList m_list;
    internal SPListItemCollection(SPList list) { m_list = list; }

    /// <summary>A new item in the list's root folder; it is stored, and gets its ID, on Update().</summary>
    public SPListItem Add() { return Add(m_list.RootUrl, SPFileSystemObjectType.File, null); }
    public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType) { return Add(folderUrl, underlyingObjectType, null); }

    public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
    {
      string folder = string.IsNullOrEmpty(folderUrl) ? m_list.RootUrl : m_list.ParentWeb.ResolvePath(folderUrl);
      bool isFolder = underlyingObjectType == SPFileSystemObjectType.Folder;
      SPListItem item = new SPListItem(m_list, new XElement("Item", new XAttribute("UniqueId", Guid.NewGuid()), new XAttribute("Folder", isFolder), new XAttribute("Dir", folder)));
      if (leafName != null)
      {
        item.Node.SetAttributeValue("Leaf", leafName.Trim('/'));
        if (isFolder)
        {
          item["Title"] = leafName.Trim('/');
        }
      }
      bool library = m_list.BaseType == SPBaseType.DocumentLibrary;
      item["ContentType"] = isFolder ? "Folder" : library ? "Document" : "Item";
      item["ContentTypeId"] = isFolder ? "0x0120" : library ? "0x0101" : "0x01";
      return item;
    }

    public int Count { get { return m_list.AllItems.Count(i => !i.IsFolder); } }

    public SPListItem GetItemById(int id) { return m_list.GetItemById(id); }

    public void DeleteItemById(int id)
    {
      m_list.GetItemById(id).Node.Remove();
      m_list.Update();
    }

    /// <summary>Every item of the list, in every folder; folders themselves are left out.</summary>
    public IEnumerator GetEnumerator() { return m_list.AllItems.Where(i => !i.IsFolder).ToList().GetEnumerator(); }
  }

  public class SPListItem
  {
    private readonly SPList m_list;
    internal readonly XElement Node;

    internal SPListItem(SPList list, XElement node)
    {
      m_list = list;
      Node = node;
    }

    /// <summary>What was set on the item since its last Update(), shared by every wrapper of the same item.</summary>
    private class Changes
    {
      public readonly HashSet<string> Fields = new HashSet<string>();
      public bool Moderation;
    }

    private Changes Pending
    {
      get
      {
        Changes changes = Node.Annotation<Changes>();
        if (changes == null)
        {
          changes = new Changes();
          Node.AddAnnotation(changes);
        }
        return changes;
      }
    }

    internal bool IsFolder { get { return ContentStore.Flag(Node, "Folder"); } }
    internal string Dir { get { return (string)Node.Attribute("Dir"); } }
    internal string Leaf { get { return (string)Node.Attribute("Leaf") ?? ID + "_.000"; } }
    internal string FileRef { get { return ContentStore.Combine(Dir, Leaf); } }
    internal string VersionLabel { get { XElement last = Node.Elements("Version").LastOrDefault(); return last == null ? "" : (string)last.Attribute("Label"); } }

    /// <summary>
    /// An unknown field name gives null in this stub, unlike SharePoint, which throws
    /// ArgumentException when the list has no such field. Here a name that is neither a stored
    /// value nor one of the computed names in the switch simply falls through to null.
    /// </summary>
    public object this[string fieldName]
    {
      get
      {
        object value = ContentStore.GetValue(Node, fieldName);
        if (value != null)
        {
          return value;
        }
        switch (fieldName)
        {
          case "ID": return ID;
          case "FileRef": case "ServerUrl": return FileRef;
          case "Created_x0020_Date": return this["Created"];
          case "Last_x0020_Modified": return this["Modified"];
          case "FileLeafRef": return Leaf;
          case "FileDirRef": return Dir;
          case "UniqueId": return UniqueId.ToString("B");
          case "FSObjType": return IsFolder ? 1 : 0;
          case "_UIVersionString": return VersionLabel;
          default: return null;
        }
      }
      set
      {
        ContentStore.SetValue(Node, fieldName, value);
        Pending.Fields.Add(fieldName);
      }
    }

    public object this[Guid fieldId]
    {
      get
      {
        SPField field = Fields.ById(fieldId);
        // A field ID that the list does not have gives null in this stub, unlike SharePoint, which
        // throws ArgumentException for an unknown field.
        return field == null ? null : this[field.InternalName];
      }
    }

    public int ID { get { return (int?)Node.Attribute("ID") ?? 0; } }
    public Guid UniqueId { get { return (Guid)Node.Attribute("UniqueId"); } }
    public SPList ParentList { get { return m_list; } }
    public SPListItemCollection ListItems { get { return m_list.Items; } }
    public SPFieldCollection Fields { get { return m_list.Fields; } }
    public SPAttachmentCollection Attachments { get { return new SPAttachmentCollection(Node); } }
    public SPModerationInformation ModerationInformation { get { return m_list.EnableModeration ? new SPModerationInformation(this) : null; } }
    public SPListItemVersionCollection Versions { get { return new SPListItemVersionCollection(this); } }
    public SPFile File { get { return m_list.BaseType == SPBaseType.DocumentLibrary && !IsFolder && Node.Element("File") != null ? new SPFile(this) : null; } }
    public SPFolder Folder { get { return IsFolder ? new SPFolder(m_list, FileRef) : null; } }

    /// <summary>The item as a row of the lists web service (z:row with ows_ attributes).</summary>
    public string Xml
    {
      get
      {
        XNamespace z = "#RowsetSchema";
        XElement row = new XElement(z + "row", new XAttribute(XNamespace.Xmlns + "z", z.NamespaceName));
        foreach (SPField field in Fields)
        {
          object value = this[field.InternalName];
          if (value != null)
          {
            row.SetAttributeValue("ows_" + field.InternalName, value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : value is bool ? ((bool)value ? "1" : "0") : value.ToString());
          }
        }
        row.SetAttributeValue("ows_UniqueId", ID + ";#" + UniqueId.ToString("B"));
        row.SetAttributeValue("ows_FSObjType", ID + ";#" + (IsFolder ? 1 : 0));
        return row.ToString(SaveOptions.DisableFormatting);
      }
    }

    internal void SetModeration(SPModerationStatusType status, string comment)
    {
      ContentStore.SetValue(Node, "_ModerationStatus", (int)status);
      if (comment != null)
      {
        ContentStore.SetValue(Node, "_ModerationComments", comment);
      }
      Pending.Moderation = true;
    }

    /// <summary>Stores the item: a new one gets its ID; Modified and Editor become now and the current user
    /// unless they were set; a moderated list makes it pending unless its moderation was set; and a
    /// version is added (versioning on) or the current one rewritten, unless the file is checked out.</summary>
    public void Update()
    {
      AddToList();
      m_list.Update();
    }

    internal void AddToList()
    {
      if (Node.Parent == null)
      {
        Node.SetAttributeValue("ID", m_list.NextId());
        m_list.Node.Add(Node);
      }
      Changes changes = Pending;
      if (!changes.Fields.Contains("Modified") || this["Modified"] == null)
      {
        ContentStore.SetValue(Node, "Modified", DateTime.Now);
      }
      if (!changes.Fields.Contains("Editor") || this["Editor"] == null)
      {
        ContentStore.SetValue(Node, "Editor", m_list.ParentWeb.CurrentUser);
      }
      if (this["Created"] == null)
      {
        ContentStore.SetValue(Node, "Created", this["Modified"]);
      }
      if (this["Author"] == null)
      {
        ContentStore.SetValue(Node, "Author", this["Editor"]);
      }
      if (!changes.Moderation)
      {
        ContentStore.SetValue(Node, "_ModerationStatus", (int)(m_list.EnableModeration ? SPModerationStatusType.Pending : SPModerationStatusType.Approved));
      }
      if ((string)Node.Attribute("CheckOut") == null || (string)Node.Attribute("CheckOut") == "None")
      {
        AddVersion(m_list.EnableVersioning ? !m_list.EnableMinorVersions : (bool?)null, null);
      }
      Node.RemoveAnnotations<Changes>();
    }

    /// <summary>Keeps the item's values (and file) as a version: a new major or minor one, or (null) in place of the current one.</summary>
    internal void AddVersion(bool? major, string comment)
    {
      XElement last = Node.Elements("Version").LastOrDefault();
      string label = last == null ? "1.0" : (string)last.Attribute("Label");
      if (major == null)
      {
        if (last != null)
        {
          comment = comment ?? (string)last.Attribute("Comment");
          last.Remove();
        }
      }
      else
      {
        string[] parts = (last == null ? "0.0" : label).Split('.');
        int majorNumber = int.Parse(parts[0]);
        int minorNumber = int.Parse(parts[1]);
        label = major.Value ? (majorNumber + 1) + ".0" : majorNumber + "." + (minorNumber + 1);
      }
      XElement version = new XElement("Version", new XAttribute("Label", label), new XAttribute("Comment", comment ?? ""), Node.Elements("V").Select(v => new XElement(v)));
      if (Node.Element("File") != null)
      {
        version.Add(new XElement(Node.Element("File")));
      }
      Node.Add(version);
    }
  }

  public class SPModerationInformation
  {
    private readonly SPListItem m_item;
    internal SPModerationInformation(SPListItem item) { m_item = item; }

    public SPModerationStatusType Status
    {
      get { return (SPModerationStatusType)Convert.ToInt32(m_item["_ModerationStatus"] ?? 0); }
      set { m_item.SetModeration(value, null); }
    }

    public string Comment
    {
      get { return (string)m_item["_ModerationComments"]; }
      set { m_item.SetModeration(Status, value ?? ""); }
    }
  }

  public class SPAttachmentCollection : IEnumerable
  {
    private readonly XElement m_item;
    internal SPAttachmentCollection(XElement item) { m_item = item; }

    public void Add(string leafName, byte[] data)
    {
      if (m_item.Elements("Attachment").Any(a => (string)a.Attribute("Name") == leafName))
      {
        throw new ArgumentException("A file with the name " + leafName + " already exists.");
      }
      m_item.Add(new XElement("Attachment", new XAttribute("Name", leafName), Convert.ToBase64String(data ?? new byte[0])));
    }

    public void Delete(string leafName)
    {
      m_item.Elements("Attachment").Where(a => (string)a.Attribute("Name") == leafName).Remove();
    }

    public int Count { get { return m_item.Elements("Attachment").Count(); } }

    /// <summary>The attachments' file names.</summary>
    public IEnumerator GetEnumerator() { return m_item.Elements("Attachment").Select(a => (string)a.Attribute("Name")).ToList().GetEnumerator(); }
  }

  public class SPListItemVersion
  {
    private readonly SPListItem m_item;
    private readonly XElement m_node;

    internal SPListItemVersion(SPListItem item, XElement node)
    {
      m_item = item;
      m_node = node;
    }

    public object this[string fieldName] { get { return ContentStore.GetValue(m_node, fieldName) ?? (fieldName == "_UIVersionString" ? VersionLabel : null); } }
    public string VersionLabel { get { return (string)m_node.Attribute("Label"); } }
    public DateTime Created { get { return (DateTime)(ContentStore.GetValue(m_node, "Modified") ?? DateTime.MinValue); } }
    public SPFieldUserValue CreatedBy { get { return new SPFieldUserValue(m_item.ParentList.ParentWeb, (string)ContentStore.GetValue(m_node, "Editor")); } }
    public SPListItem ListItem { get { return m_item; } }

    public int VersionId
    {
      get
      {
        string[] parts = VersionLabel.Split('.');
        return int.Parse(parts[0]) * 512 + int.Parse(parts[1]);
      }
    }

    public string Url
    {
      get
      {
        if (m_item.File != null)
        {
          return "_vti_history/" + VersionId + "/" + m_item.File.Url;
        }
        return ContentStore.Combine((string)m_item.ParentList.Node.Attribute("Url"), "DispForm.aspx?ID=" + m_item.ID + "&VersionNo=" + VersionId);
      }
    }
  }

  /// <summary>The item's versions, the current one first.</summary>
  public class SPListItemVersionCollection : IEnumerable
  {
    private readonly SPListItem m_item;
    private readonly List<XElement> m_versions;

    internal SPListItemVersionCollection(SPListItem item)
    {
      m_item = item;
      m_versions = item.Node.Elements("Version").Reverse().ToList();
    }

    public int Count { get { return m_versions.Count; } }
    public SPListItemVersion this[int index] { get { return new SPListItemVersion(m_item, m_versions[index]); } }
    public IEnumerator GetEnumerator() { return m_versions.Select(v => new SPListItemVersion(m_item, v)).ToList().GetEnumerator(); }
  }

  public class SPFieldUserValue
  {
    private readonly SPWeb m_web;
    private readonly string m_value;

    internal SPFieldUserValue(SPWeb web, string value)
    {
      m_web = web;
      m_value = value ?? "";
    }

    /// <summary>The user named by the "ID;#login" value: from the site's users, or as it was if since removed.</summary>
    public SPUser User
    {
      get
      {
        int separator = m_value.IndexOf(";#");
        string login = separator >= 0 ? m_value.Substring(separator + 2) : m_value;
        try
        {
          return m_web.SiteUsers[login];
        }
        catch (InvalidOperationException)
        {
          SPListItem item = new SPListItem(m_web.SiteUserInfoList, new XElement("Item", new XAttribute("UniqueId", Guid.Empty)));
          ContentStore.SetValue(item.Node, "Name", login);
          ContentStore.SetValue(item.Node, "Title", login);
          return new SPUser(item);
        }
      }
    }

    public override string ToString() { return m_value; }
  }

  public class SPFolder
  {
    private readonly SPList m_list;
    private readonly string m_path;

    internal SPFolder(SPList list, string path)
    {
      m_list = list;
      m_path = path;
    }

    internal SPList List { get { return m_list; } }
    internal string Path { get { return m_path; } }

    public string Name { get { return m_path.Substring(m_path.LastIndexOf('/') + 1); } }
    public string ServerRelativeUrl { get { return m_path; } }
    public SPListItem Item { get { return m_list == null ? null : m_list.AllItems.FirstOrDefault(i => i.IsFolder && ContentStore.SamePath(i.FileRef, m_path)); } }
    public Guid ContainingDocumentLibrary { get { return m_list == null ? Guid.Empty : m_list.ID; } }
    public SPFileCollection Files { get { return new SPFileCollection(this); } }
    public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }
  }

  public class SPFolderCollection : IEnumerable
  {
    private readonly SPFolder m_folder;
    internal SPFolderCollection(SPFolder folder) { m_folder = folder; }

    /// <summary>Creates (and stores) the folder, and any missing folder above it; url is relative to this folder or server-relative.</summary>
    public SPFolder Add(string strUrl)
    {
      SPList list = m_folder.List;
      string path = strUrl.StartsWith("/") || strUrl.Contains("://") ? list.ParentWeb.ResolvePath(strUrl) : ContentStore.Combine(m_folder.Path, strUrl);
      string current = list.RootUrl;
      foreach (string part in path.Substring(current.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string parent = current;
        current = ContentStore.Combine(current, part);
        if (list.FindByPath(current) == null)
        {
          SPListItem folder = list.Items.Add(parent, SPFileSystemObjectType.Folder, part);
          folder.AddToList();
        }
      }
      list.Update();
      return new SPFolder(list, current);
    }

    public IEnumerator GetEnumerator()
    {
      SPList list = m_folder.List;
      return list.AllItems.Where(i => i.IsFolder && ContentStore.SamePath(i.Dir, m_folder.Path)).Select(i => new SPFolder(list, i.FileRef)).ToList().GetEnumerator();
    }
  }

  public class SPFileCollection : IEnumerable
  {
    private readonly SPFolder m_folder;
    internal SPFileCollection(SPFolder folder) { m_folder = folder; }

    private SPList List
    {
      get
      {
        // A folder with no list throws here, unlike SharePoint, where a folder outside any list,
        // such as a web's root folder, can still hold files.
        if (m_folder.List == null)
        {
          throw new NotSupportedException("The SharePoint stand-in keeps files only in document libraries: " + m_folder.Path);
        }
        return m_folder.List;
      }
    }

    /// <summary>A file name is relative to this folder; a path with '/' is web-relative, or server-relative when it starts with '/'.</summary>
    private string PathOf(string url)
    {
      return url.Contains("/") ? List.ParentWeb.ResolvePath(url) : ContentStore.Combine(m_folder.Path, url);
    }

    public SPFile this[string urlOfFile]
    {
      get
      {
        SPListItem item = List.FindByPath(PathOf(urlOfFile));
        if (item == null || item.IsFolder)
        {
          throw new ArgumentException("The file " + urlOfFile + " does not exist.");
        }
        return item.File;
      }
    }

    public SPFile Add(string urlOfFile, byte[] file)
    {
      return Add(urlOfFile, file, null, null, DateTime.MinValue, DateTime.MinValue);
    }

    /// <summary>Stores the file (over an existing one) with its author, editor and UTC times.</summary>
    public SPFile Add(string urlOfFile, byte[] file, SPUser createdBy, SPUser modifiedBy, DateTime timeCreated, DateTime timeLastModified)
    {
      string path = PathOf(urlOfFile);
      SPListItem item = List.FindByPath(path);
      if (item == null)
      {
        item = List.Items.Add(path.Substring(0, path.LastIndexOf('/')), SPFileSystemObjectType.File, path.Substring(path.LastIndexOf('/') + 1));
        if (List is SPDocumentLibrary && ((SPDocumentLibrary)List).ForceCheckout)
        {
          item.Node.SetAttributeValue("CheckOut", SPFile.SPCheckOutStatus.LongTerm);
        }
      }
      item.Node.SetElementValue("File", Convert.ToBase64String(file ?? new byte[0]));
      SPTimeZone zone = List.ParentWeb.RegionalSettings.TimeZone;
      if (createdBy != null) { item["Author"] = createdBy; item["Created_x0020_By"] = createdBy; }
      if (modifiedBy != null) { item["Editor"] = modifiedBy; item["Modified_x0020_By"] = modifiedBy; }
      if (timeCreated != DateTime.MinValue) { item["Created"] = zone.UTCToLocalTime(timeCreated); }
      if (timeLastModified != DateTime.MinValue) { item["Modified"] = zone.UTCToLocalTime(timeLastModified); }
      item.Update();
      return item.File;
    }

    public void Delete(string urlOfFile)
    {
      SPFile file = this[urlOfFile];
      List.Items.DeleteItemById(file.Item.ID);
    }

    public IEnumerator GetEnumerator()
    {
      return List.AllItems.Where(i => !i.IsFolder && ContentStore.SamePath(i.Dir, m_folder.Path)).Select(i => i.File).ToList().GetEnumerator();
    }
  }

  public class SPFile
  {
    public enum SPCheckOutStatus { None, ShortTerm, LongTerm }

    private readonly SPListItem m_item;
    internal SPFile(SPListItem item) { m_item = item; }

    private SPList List { get { return m_item.ParentList; } }

    public string Name { get { return m_item.Leaf; } }
    /// <summary>The file's URL relative to its web.</summary>
    public string Url { get { return m_item.FileRef.Substring(List.ParentWeb.ServerRelativeUrl.TrimEnd('/').Length + 1); } }
    public string ServerRelativeUrl { get { return m_item.FileRef; } }
    public long Length { get { return OpenBinary().Length; } }
    public string UIVersionLabel { get { return m_item.VersionLabel; } }
    public string CheckInComment { get { XElement last = m_item.Node.Elements("Version").LastOrDefault(); return last == null ? "" : (string)last.Attribute("Comment"); } }
    public SPFolder ParentFolder { get { return new SPFolder(List, m_item.Dir); } }
    public SPListItem Item { get { return m_item; } }
    public SPCheckOutStatus CheckOutStatus { get { return (SPCheckOutStatus)Enum.Parse(typeof(SPCheckOutStatus), (string)m_item.Node.Attribute("CheckOut") ?? "None"); } }
    public SPFileVersionCollection Versions { get { return new SPFileVersionCollection(m_item.Node); } }
    public byte[] OpenBinary() { return Convert.FromBase64String(m_item.Node.Element("File").Value); }

    public void CheckOut()
    {
      m_item.Node.SetAttributeValue("CheckOut", SPCheckOutStatus.LongTerm);
      List.Update();
    }

    public void CheckIn(string comment)
    {
      CheckIn(comment, List.EnableMinorVersions ? SPCheckinType.MinorCheckIn : SPCheckinType.MajorCheckIn);
    }

    public void CheckIn(string comment, SPCheckinType checkinType)
    {
      if (CheckOutStatus == SPCheckOutStatus.None)
      {
        throw new InvalidOperationException("The file " + Url + " is not checked out.");
      }
      m_item.Node.SetAttributeValue("CheckOut", SPCheckOutStatus.None);
      bool? major = !List.EnableVersioning ? (bool?)null : checkinType == SPCheckinType.MajorCheckIn || !List.EnableMinorVersions;
      m_item.AddVersion(major, comment);
      if (List.EnableModeration && major == true)
      {
        ContentStore.SetValue(m_item.Node, "_ModerationStatus", (int)SPModerationStatusType.Pending);
      }
      List.Update();
    }

    /// <summary>Makes the current minor version a major one; on a moderated library it then waits for approval.</summary>
    public void Publish(string comment)
    {
      m_item.AddVersion(true, comment);
      if (List.EnableModeration)
      {
        ContentStore.SetValue(m_item.Node, "_ModerationStatus", (int)SPModerationStatusType.Pending);
      }
      List.Update();
    }

    public void Approve(string comment)
    {
      ContentStore.SetValue(m_item.Node, "_ModerationStatus", (int)SPModerationStatusType.Approved);
      ContentStore.SetValue(m_item.Node, "_ModerationComments", comment);
      List.Update();
    }
  }

  public class SPFileVersion
  {
    private readonly XElement m_node;
    internal SPFileVersion(XElement node) { m_node = node; }
    public int Size { get { return Convert.FromBase64String(m_node.Element("File").Value).Length; } }
    public string CheckInComment { get { return (string)m_node.Attribute("Comment"); } }
    public string VersionLabel { get { return (string)m_node.Attribute("Label"); } }
    public byte[] OpenBinary() { return Convert.FromBase64String(m_node.Element("File").Value); }
  }

  /// <summary>The file's earlier versions, oldest first (the current one is the file itself).</summary>
  public class SPFileVersionCollection : IEnumerable
  {
    private readonly List<XElement> m_versions;

    internal SPFileVersionCollection(XElement item)
    {
      m_versions = item.Elements("Version").ToList();
      if (m_versions.Count > 0)
      {
        m_versions.RemoveAt(m_versions.Count - 1);
      }
    }

    public int Count { get { return m_versions.Count; } }
    public SPFileVersion this[int index] { get { return new SPFileVersion(m_versions[index]); } }
    public IEnumerator GetEnumerator() { return m_versions.Select(v => new SPFileVersion(v)).ToList().GetEnumerator(); }
  }
}

namespace Microsoft.SharePoint.Utilities
{
  public static class SPUtility
  {
    /// <summary>A new discussion topic: a folder item of the discussion board, stored on Update().</summary>
    public static SPListItem CreateNewDiscussion(SPListItemCollection items, string title)
    {
      SPListItem topic = items.Add("", SPFileSystemObjectType.Folder, title);
      topic["ContentType"] = "Discussion";
      topic["ContentTypeId"] = "0x012002";
      return topic;
    }

    /// <summary>A new reply, in the topic's folder, stored on Update().</summary>
    public static SPListItem CreateNewDiscussionReply(SPListItem parent)
    {
      string folder = parent.IsFolder ? (string)parent["FileRef"] : (string)parent["FileDirRef"];
      SPListItem reply = parent.ListItems.Add(folder, SPFileSystemObjectType.File);
      reply["ContentType"] = "Message";
      reply["ContentTypeId"] = "0x0107";
      reply["Title"] = parent["Title"];
      return reply;
    }
  }
}

namespace Microsoft.SharePoint.Workflow
{
  // The extensions service imports this namespace; nothing of it is used.
  internal static class NamespacePlaceholder { }
}
