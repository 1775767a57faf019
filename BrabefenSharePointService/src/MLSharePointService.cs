using System;
using System.Data;
using System.DirectoryServices;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebPartPages;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Publishing;
using Microsoft.Office.Server.UserProfiles;
using System.Data.SqlClient;
using Microsoft.Office.Server.Audience;

namespace Brabefen.SharePoint.Service
{
  /// <summary>
  /// Each public method is self-contained: it takes a site URL, a web ID and string or XML
  /// arguments, opens its own SiteContext and keeps no per-call state in fields, so one instance
  /// can serve repeated remote calls. Only the static logging flags and the readonly field list are
  /// shared between calls.
  /// </summary>
  public class MLSharePointService : System.MarshalByRefObject, IMLSharePointService 
  {
    /// <summary>
    /// Cached result of the registry FullLogging value; it only means something once
    /// s_bFullLoggingChecked is true.
    /// </summary>
    private static bool s_bFullLogging;
    /// <summary>
    /// Set on the first read of FullLogging so the registry is consulted once per process; it is
    /// set before the read, so a read that throws leaves logging off and is never retried.
    /// </summary>
    private static bool s_bFullLoggingChecked;

    /// <summary>
    /// Turns a textual SID into a native SID buffer; StringToSid pairs it with GetLengthSid to copy
    /// the bytes into a managed array.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "ConvertStringSidToSid", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool ConvertStringSidToSid([In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid, ref IntPtr sid);

    /// <summary>
    /// Returns the byte length of a native SID, which sizes the managed copy made in StringToSid.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "GetLengthSid", CharSet = CharSet.Auto)]
    private static extern int GetLengthSid(IntPtr pSID);

    //
    // FolderService Methods
    //
    public string AddFolder(string sSiteUrl, string sWebId, string sListGuid, string sFolderUrl, string sModifiedOn, string sModifiedBy, string sCreatedOn, string sCreatedBy, string sCurrentUser)
    {
      // Creates a folder in a list or library and stamps it with the source author, editor and
      // dates, returning "Success" or "Error: " plus the logged message instead of throwing.
      // Callers must therefore check the prefix of the returned string.
      SiteContext ctx = null;
      try
      {
        // Dates are parsed with the en-US culture (LCID 1033), so the day and month order of the
        // incoming text does not depend on the server's culture.
        IFormatProvider ifProvider = new System.Globalization.CultureInfo(1033, true);
        // The local names are crossed: sCreatedOn is parsed into dModifiedOn, which is later
        // written to Created, and sModifiedOn into dCreatedOn, which is written to Modified, so
        // each source date still ends up in its matching field.
        DateTime dModifiedOn = DateTime.Parse(sCreatedOn, ifProvider);
        DateTime dCreatedOn = DateTime.Parse(sModifiedOn, ifProvider);

        ctx = new SiteContext(sSiteUrl, sWebId);
        SPList spList = ctx.Web.Lists[new Guid(sListGuid)];
        // LookupUser does not fail on an unknown user: it falls back to sCurrentUser and then to
        // the web's current user, so both fields always receive some user.
        SPUser spModifiedByUser = LookupUser(ctx.Web, sModifiedBy, sCurrentUser);
        SPUser spCreatedByUser = LookupUser(ctx.Web, sCreatedBy, sCurrentUser);
        SPListItem oListItem = null;

        if (spList.BaseType == SPBaseType.DocumentLibrary)
        {
          // In a document library the folder is created under the root folder, and its list item
          // is taken from the new folder so the same stamping code below serves both list kinds.
          SPFolder oFolder = spList.RootFolder.SubFolders.Add(sFolderUrl);
          oListItem = oFolder.Item;
        }
        else
        {
          // Other lists create folders as list items of type Folder; the empty first argument
          // places the folder at the list root, with sFolderUrl as its leaf name.
          oListItem = spList.Items.Add("", SPFileSystemObjectType.Folder, sFolderUrl);
        }
        oListItem["Editor"] = spModifiedByUser;
        oListItem["Author"] = spCreatedByUser;
        // DateTime.MinValue is treated as "no date" and replaced by the current time, the same
        // rule used for Modified on the next line.
        oListItem["Created"] = dModifiedOn != DateTime.MinValue ? dModifiedOn : DateTime.Now;
        oListItem["Modified"] = dCreatedOn != DateTime.MinValue ? dCreatedOn : DateTime.Now;

        if (spList.BaseType == SPBaseType.DocumentLibrary)
        {
          // Libraries carry a separate Modified By field, which is set to the same user as Editor
          // so both show the source modifier.
          oListItem["Modified_x0020_By"] = spModifiedByUser;
        }

        // A single Update saves the folder item together with all stamped fields.
        oListItem.Update();

        if (FullLogging)
        {
          LogEvent("MLSPServiceMethods.AddFolder() Succeeded\n" + sFolderUrl, System.Diagnostics.EventLogEntryType.Information);
        }

        return "Success";
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.AddFolder() Failed.\n" +
           sFolderUrl + "\nException: " + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        return "Error: " + sMsg;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    //
    // SecurityService Methods
    //
    public void RemoveGroupByRole(string sSiteURL, string sWebID, string sRoleName, string sGroupName)
    {
      // Deletes the web's group named sGroupName by resolving it to its ID first; any failure,
      // including an unknown group name, is logged and rethrown with the site URL in the message.
      SiteContext ctx = null;

      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        ctx.Web.Groups.RemoveByID(ctx.Web.Groups[sGroupName].ID);
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.RemoveGroupByRole() Failed\n" +
           "Site: " + sSiteURL + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    //
    // SiteDataService Methods
    //  

    /// <summary>
    /// Sets the document template URL of the target form library.
    /// </summary>
    public void SetFormLibraryTemplate(string sSiteURL, string sWebID, string sTargetGuid, string sSourceGuid, string sTemplatePath)
    {
      // Looks up the target list by GUID and sets its document template URL; the cast to
      // SPDocumentLibrary throws for lists that are not libraries, and the catch logs and rethrows
      // that like any other failure.
      SiteContext ctx = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        SPList siteList = ctx.Web.Lists[new Guid(sTargetGuid)];
        ((SPDocumentLibrary)siteList).DocumentTemplateUrl = sTemplatePath;
        siteList.Update();
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.SetFormLibraryTemplate() Failed\n" +
           "Site: " + sSiteURL + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public string GetRequestAccessSettings(string sSourceUrl)
    {
      // Reads the access-request e-mail of the web at sSourceUrl; null is returned both when the
      // web inherits permissions and on any other failure, so null does not tell the caller which
      // case occurred.
      SiteContext ctx = null;
      try
      {
        ctx = new SiteContext(sSourceUrl, null);
        string email = ctx.Web.Permissions.RequestAccessEmail;
        return email;
      }
      catch (Exception ex)
      {
        // Inherited permissions are recognised only by this exact English message text; that case
        // is logged as information rather than as an error.
        if (ex.Message == "You can only use request for access in sites with unique permissions.")
        {
          string request = "Request Access settings will only be preserved if permissions are copied.";
          LogEvent(request, System.Diagnostics.EventLogEntryType.Information);
          return null;
        }
        string sMsg = "MLSPServiceMethods.SetFormLibraryTemplate() Failed\n" + "Source Site: " + sSourceUrl + " Message: " + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        return null;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetRequestAccessSettings(string sSourceUrl, string email)
    {
      // Assigns the access-request e-mail on the web at sSourceUrl; failures are written to the
      // event log but never reported back to the caller.
      SiteContext ctx = null;
      try
      {
        ctx = new SiteContext(sSourceUrl, null);
        ctx.Web.Permissions.RequestAccessEmail = email;
      }
      catch (Exception ex)
      {
        // The same message match as in GetRequestAccessSettings turns the inherited-permissions
        // case into an informational log entry.
        if (ex.Message == "You can only use request for access in sites with unique permissions.")
        {
          string request = "Request Access settings will only be preserved if permissions are copied.";
          LogEvent(request, System.Diagnostics.EventLogEntryType.Information);
        }
        else
        {
          string sMsg = "MLSPServiceMethods.SetFormLibraryTemplate() Failed\n" + "Source Site: " + sSourceUrl + " Message: " + ex.Message + ", " + ex.StackTrace;
          LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        }
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    //This method fixes the DiscussionLastUpdated column of
    // a discussion list item, since it reports it as the
    // date the item itself was added.
    //  
    // Because of where we do this in the code, that
    // value is frozen as the value of when we created
    // that item, so we need to set these both.
    // 
    public void UpdateDiscussionLastUpdated(string sSiteUrl, string sWebID, string sListGUID, string ndDisLastUpdated)
    {
      // Rewrites DiscussionLastUpdated and Modified of one discussion item from the source XML;
      // the item is found by the ID field of the XML, so source and target item IDs must match.
      SiteContext ctx = null;
      try
      {
        ctx = new SiteContext(sSiteUrl, sWebID);
        SPList oListConnect = ctx.Web.Lists[new Guid(sListGUID)];

        XmlDocument xmlDoc = new XmlDocument();
        // A null XmlResolver stops the parser from fetching external entities or DTDs named in the
        // incoming XML; the other XML loads in this class set it the same way.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(ndDisLastUpdated); //ndDisLastUpdated === the metadata Source node w/ ID, DiscussionLastUpdated, Title, Modified fields

        XmlNode rootNode = xmlDoc.DocumentElement;
        // The XPath expressions are absolute, so the XML must have Discussion as its root with
        // Method/Field children; a missing field node gives null, and the InnerText access below
        // then throws into the silent outer catch.
        XmlNode idNode = rootNode.SelectSingleNode("/Discussion/Method/Field[@Name='ID']");
        XmlNode disLastUpdatedNode = rootNode.SelectSingleNode("/Discussion/Method/Field[@Name='DiscussionLastUpdated']");
        XmlNode modifiedNode = rootNode.SelectSingleNode("/Discussion/Method/Field[@Name='Modified']");

        int iItemID = Convert.ToInt32(idNode.InnerText);
        SPListItem oItem = null;
        oItem = oListConnect.GetItemById(iItemID);
        if (oItem != null)
        {
          try
          {
            string sDLU = disLastUpdatedNode.InnerText;
            string sMod = modifiedNode.InnerText;

            // A trailing Z is removed before parsing so DateTime.Parse keeps the clock time as
            // written instead of converting it from UTC to server local time; for example a value
            // ending in T10:00:00Z is stored as 10:00.
            if (disLastUpdatedNode.InnerText.EndsWith("Z"))
            {
              sDLU = disLastUpdatedNode.InnerText.Substring(0, disLastUpdatedNode.InnerText.Length - 1);
            }

            if (modifiedNode.InnerText.EndsWith("Z"))
            {
              sMod = modifiedNode.InnerText.Substring(0, modifiedNode.InnerText.Length - 1);
            }

            oItem["DiscussionLastUpdated"] = DateTime.Parse(sDLU);
            oItem["Modified"] = DateTime.Parse(sMod);
            oItem.Update();
          }
          catch (Exception e)
          {
            // The inner failure is rewrapped with the source value, but the outer catch discards
            // it, so neither the caller nor the event log sees any failure of this method.
            throw new Exception("Source Value: " + disLastUpdatedNode +
               ", Exception: " + e.Message);
          }
        }

      }
      catch (Exception)
      {
        //trap... we can't do anything here.
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }// ---  end of UpdateDiscussionLastUpdated()
    }

    public void UpdateModerationStatus(string sSiteURL, string sWebID, string sFileName,
      string sXMLParameters)
    {
      // Applies the _ModerationStatus and optional _ModerationComments fields from the XML to one
      // file; it returns without changes when the status field is absent or the file's library is
      // not moderated.
      SiteContext ctx = null;
      SPFile spFile = null;
      SPDocumentLibrary oDocLib = null;

      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        XmlDocument xmlRequestDoc = new XmlDocument();
        xmlRequestDoc.XmlResolver = null;
        xmlRequestDoc.LoadXml(sXMLParameters);
        XmlNode requestEditorNode = xmlRequestDoc.SelectSingleNode("//Field[@Name='_ModerationStatus']");
        XmlNode requestCheckinNode = xmlRequestDoc.SelectSingleNode("//Field[@Name='_ModerationComments']");

        if (requestEditorNode == null)
        {
          return;
        }

        // Enum.Parse accepts either the status name, such as Approved, or its numeric value as
        // text; any other text throws and is logged and rethrown.
        SPModerationStatusType mod = (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), requestEditorNode.InnerText);
        string comment = requestCheckinNode != null ? requestCheckinNode.InnerText : "";
        spFile = ctx.Web.GetFile(sFileName);
        // The library is found through the file's parent folder, so sFileName must resolve to a
        // file inside a document library.
        oDocLib = (SPDocumentLibrary)ctx.Web.Lists[spFile.ParentFolder.ContainingDocumentLibrary];
        if (!oDocLib.EnableModeration)
        {
          return;
        }
        bool bEnableVersioning = oDocLib.EnableVersioning;
        bool bEnableMinorVersions = oDocLib.EnableMinorVersions;
        // Versioning and minor versions are switched off while the status is set so the save adds
        // no version; the finally block puts both flags back even if SetModerationStatus throws.
        oDocLib.EnableMinorVersions = false;
        oDocLib.EnableVersioning = false;
        oDocLib.Update();
        try
        {
          SetModerationStatus(spFile.Item, mod, comment);
        }
        finally
        {
          oDocLib.EnableMinorVersions = bEnableMinorVersions;
          oDocLib.EnableVersioning = bEnableVersioning;
          oDocLib.Update();
        }

        if (FullLogging)
        {
          LogEvent("MLSPServiceMethods.UpdateModerationStatus() Succeeded.\n" +
             "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters,
             System.Diagnostics.EventLogEntryType.Information);
        }
      }
      catch (Exception e)
      {
        string sMsg = "MLSPServiceMethods.UpdateModerationStatus() Failed\n" +
           "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters +
           "\nException: " + e.Message + ", " + e.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        // The locals are cleared and GC.Collect forces a full collection at the end of every call,
        // releasing the SharePoint objects used here.
        if (ctx != null) { ctx.Close(); ctx = null; }
        spFile = null;
        oDocLib = null;
        GC.Collect();
      }
    } //end UpdateModerationStatus()

    public void UpdateWorkflowStatus(string sSiteURL, string sWebID, string sFileName,
      string sXMLParameters)
    {
      // Replays check-in, publish and approve steps from the XML on one file while keeping its
      // Editor and Modified values, or the Editor named in the XML. Each step runs only when its
      // element is present: Checkin also needs the file to be checked out, Publish needs minor
      // versions and Approve needs moderation.
      SiteContext ctx = null;
      SPFile spFile = null;
      SPDocumentLibrary oDocLib = null;

      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        XmlDocument xmlRequestDoc = new XmlDocument();
        xmlRequestDoc.XmlResolver = null;
        xmlRequestDoc.LoadXml(sXMLParameters);

        spFile = ctx.Web.GetFile(sFileName);
        oDocLib = (SPDocumentLibrary)ctx.Web.Lists[spFile.ParentFolder.ContainingDocumentLibrary];
        // Editor and Modified are captured before any step because check-in, publish and approve
        // each stamp the acting user and time; they are written back after the steps.
        object editor = spFile.Item["Editor"];
        object modified = spFile.Item["Modified"];
        XmlNode sourceEditorNode = xmlRequestDoc.SelectSingleNode("//Editor");
        if (sourceEditorNode != null)
        {
          // The file's current editor text serves as the fallback identity when the editor named
          // in the XML cannot be found.
          editor = LookupUser(ctx.Web, sourceEditorNode.InnerText,
             editor.ToString());
        }
        bool bEnableVersioning = oDocLib.EnableVersioning;
        bool bEnableModeration = oDocLib.EnableModeration;
        bool bEnableMinorVersions = false;
        bEnableMinorVersions = oDocLib.EnableMinorVersions;

        XmlNode checkinNode = xmlRequestDoc.SelectSingleNode("//Checkin");
        if (checkinNode != null)
        {

          if (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.None)
          {
            spFile.CheckIn(checkinNode.InnerText);
          }
        }

        XmlNode publishNode = xmlRequestDoc.SelectSingleNode("//Publish");
        XmlNode approveNode = xmlRequestDoc.SelectSingleNode("//Approve");

        if (publishNode != null && oDocLib.EnableMinorVersions)
        {
          spFile.Publish(publishNode.InnerText);
        }

        if (approveNode != null && oDocLib.EnableModeration)
        {
          spFile.Approve(approveNode.InnerText);
          // Moderation is left off until Editor and Modified have been rewritten, so that save
          // happens in an unmoderated library; the captured setting is assigned back afterwards.
          oDocLib.EnableModeration = false;
        }

        if (publishNode != null)//since publishing applies approving when it is called will be necessary to turn the versioning and minorversions back on
        {
          // When a Publish element is present, versioning and minor versions are switched off
          // before the rewrite so it adds no version; the matching block after the save turns them
          // back on from the captured values.
          oDocLib.EnableMinorVersions = false;
          oDocLib.EnableVersioning = false;
          oDocLib.Update();
        }

        spFile.Item["Editor"] = editor;
        spFile.Item["Modified"] = modified;
        spFile.Item.Update();

        if (approveNode != null && oDocLib.EnableModeration != bEnableModeration)
        {
          oDocLib.EnableModeration = bEnableModeration;
        }

        if (publishNode != null)//since publishing applies approving when it is called will be necessary to turn the versioning and minorversions back on
        {
          oDocLib.EnableMinorVersions = bEnableMinorVersions;
          oDocLib.EnableVersioning = bEnableVersioning;
          oDocLib.Update();
        }
        if (FullLogging)
        {

          LogEvent("MLSPServiceMethods.UpdateWorkflowStatus() Succeeded.\n" +
             "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters,
             System.Diagnostics.EventLogEntryType.Information);
        }
      }
      catch (Exception e)
      {
        string sMsg = "MLSPServiceMethods.UpdateWorkflowStatus() Failed\n" +
           "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters +
           "\nException: " + e.Message + ", " + e.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); ctx = null; }
        spFile = null;
        oDocLib = null;
        GC.Collect();
      }
    } //end UpdateWorkflowStatus()

    //
    // MLSharePointService Methods
    //
    public void TestConnection()
    {
      // this function simply exists to test the connection
    }

    public string GetServiceVersion()
    {
      // Returns the service assembly version followed by the host name in parentheses, so the
      // caller can see which server answered.
      return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " (" + System.Net.Dns.GetHostName() + ")";
    }

    public string GetSharePointVersion()
    {
      // Reports the version of the loaded SharePoint assembly; UploadDocument checks whether this
      // text starts with "12." to enable its check-in and metadata path.
      return System.Reflection.Assembly.GetAssembly(typeof(Microsoft.SharePoint.SPSite)).GetName().Version.ToString();
    }


    public string GetSiteCollections()
    {
      // Builds a SiteCollections element with one Site Name entry per distinct site collection URL
      // across all web applications of the local farm's web service; AddedSiteCols keeps seen URLs
      // so duplicates are written once.
      StringBuilder sbRetVal = new StringBuilder();
      sbRetVal.Append("<SiteCollections>");
      ArrayList AddedSiteCols = new ArrayList();
      //start with the root of farm to look for sitecollections
      SPWebService spWebSrvs = SPFarm.Local.Services.GetValue<SPWebService>("");

      // 9-6-06  This change reworks the method to use WebApplications and takes the
      // top level url of each web app to put in the returned list.  This returns all site
      // collections, but not include the named paths (virtual directories) that they 
      // might exist under.  
      foreach (SPWebApplication webApp in spWebSrvs.WebApplications)
      {
        foreach (SPSite vSite in webApp.Sites)
        {
          if (AddedSiteCols.Contains(vSite.Url) == false)
          {
            sbRetVal.Append("<Site Name=\"");
            sbRetVal.Append(vSite.Url);
            sbRetVal.Append("\" />");
            AddedSiteCols.Add(vSite.Url);
          }
          // Each SPSite from the enumeration is disposed whether or not its URL was added, because
          // only the URL is kept.
          vSite.Dispose();
        }
      }
      spWebSrvs = null;
      sbRetVal.Append("</SiteCollections>");
      return sbRetVal.ToString();
    }

    public string GetWebApplications()
    {
      // Returns a WebApplicationCollection XML listing each web application's name, its first
      // alternate URL and one Path element per wildcard-inclusion managed path; explicit
      // inclusions are left out.
      XmlDocument xmlDoc = new XmlDocument();
      XmlElement root = xmlDoc.CreateElement("WebApplicationCollection");
      SPWebService webSrv = SPFarm.Local.Services.GetValue<SPWebService>("");
      foreach (SPWebApplication webApp in webSrv.WebApplications)
      {
        XmlElement webAppNode = xmlDoc.CreateElement("WebApplication");
        XmlAttribute nameAttr = xmlDoc.CreateAttribute("Name");
        nameAttr.Value = webApp.Name;
        webAppNode.Attributes.Append(nameAttr);

        XmlAttribute urlAttr = xmlDoc.CreateAttribute("URL");
        // The first alternate URL is taken as the application's URL.
        urlAttr.Value = webApp.AlternateUrls[0].Uri.ToString();
        webAppNode.Attributes.Append(urlAttr);

        foreach (SPPrefix pref in webApp.Prefixes)
        {
          if (pref.PrefixType == SPPrefixType.WildcardInclusion)
          {
            XmlElement pathNode = xmlDoc.CreateElement("Path");
            pathNode.InnerText = pref.Name;
            webAppNode.AppendChild(pathNode);
          }
        }
        root.AppendChild(webAppNode);
      }
      xmlDoc.AppendChild(root);
      webSrv = null;
      return xmlDoc.InnerXml;
    }

    public string GetLanguagesAndWebTemplates()
    {
      // Lists each installed language with its name and LCID and, under it, every web template
      // available for that language with name, title, description and the hidden, root-only and
      // subweb-only flags.
      XmlDocument xmlDoc = new XmlDocument();
      XmlElement root = xmlDoc.CreateElement("LanguageCollection");
      SPWebService webSrv = SPFarm.Local.Services.GetValue<SPWebService>("WSS_Administration");

      //start with the root of farm to look for sitecollections
      SPSite vSite = null;
      // The loop keeps only the first site collection of the last web application of the
      // administration service, which then serves as the source of languages and templates; with
      // no web applications vSite stays null and OpenWeb throws.
      foreach (SPWebApplication webApp in webSrv.WebApplications)
      {
        vSite = webApp.Sites[0];
      }

      SPWeb vWeb = vSite.OpenWeb();
      foreach (SPLanguage lang in vWeb.RegionalSettings.InstalledLanguages)
      {
        XmlElement langNode = xmlDoc.CreateElement("Language");

        XmlAttribute langAttr = xmlDoc.CreateAttribute("Name");
        XmlAttribute lcidAttr = xmlDoc.CreateAttribute("LCID");

        langAttr.Value = lang.DisplayName;
        lcidAttr.Value = lang.LCID.ToString();
        langNode.Attributes.Append(langAttr);
        langNode.Attributes.Append(lcidAttr);

        // Templates are requested per language, so the same template can appear under several
        // Language elements.
        foreach (SPWebTemplate template in vSite.GetWebTemplates((uint)lang.LCID))
        {
          XmlElement templateNode = xmlDoc.CreateElement("SPTemplate");

          XmlElement tNameNode = xmlDoc.CreateElement("Name");
          XmlElement tTitleNode = xmlDoc.CreateElement("Title");
          XmlElement tDesc = xmlDoc.CreateElement("Description");
          XmlElement tIsHidden = xmlDoc.CreateElement("IsHidden");
          XmlElement tRootOnly = xmlDoc.CreateElement("IsRootWebOnly");
          XmlElement tSubWebOnly = xmlDoc.CreateElement("IsSubWebOnly");

          tNameNode.InnerXml = template.Name;
          tTitleNode.InnerXml = template.Title;
          tDesc.InnerXml = template.Description;
          tIsHidden.InnerXml = template.IsHidden.ToString();
          tRootOnly.InnerXml = template.IsRootWebOnly.ToString();
          tSubWebOnly.InnerXml = template.IsSubWebOnly.ToString();

          templateNode.AppendChild(tNameNode);
          templateNode.AppendChild(tTitleNode);
          templateNode.AppendChild(tDesc);
          templateNode.AppendChild(tIsHidden);
          templateNode.AppendChild(tRootOnly);
          templateNode.AppendChild(tSubWebOnly);

          langNode.AppendChild(templateNode);
        }
        root.AppendChild(langNode);
      }

      xmlDoc.AppendChild(root);

      // The web and site opened here are disposed explicitly because this method does not use a
      // SiteContext.
      if (vWeb != null) { vWeb.Dispose(); vWeb = null; }
      if (vSite != null) { vSite.Dispose(); vSite = null; }
      webSrv = null;

      return xmlDoc.InnerXml;
    }


    public string GetWebProperty(string sSiteURL, string sWebID, string sKey,
      out string sErrors)
    {
      // Returns the web property value as text, or null when the key is absent, its value is null
      // or an error occurs; only the error case fills sErrors.
      SiteContext ctx = null;

      sErrors = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        SPWeb web = ctx.Web;

        string val = null;
        // The key is lowercased before the lookup, so only properties stored under a lowercase key
        // are found; for example "MyKey" is looked up as "mykey".
        sKey = sKey.ToLower();
        if (web.AllProperties.ContainsKey(sKey))
        {
          object obj = web.AllProperties[sKey];
          if (obj != null)
          {
            val = obj.ToString();
          }
        }
        return val;
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return null;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } // ---  end of GetWebProperty()

    public void SetWebProperty(string sSiteURL, string sWebID, string sKey, string sValue, out string sErrors)
    {
      // Sets or adds an entry in the web's property bag inside RunWithElevatedPrivileges; errors
      // come back in sErrors and are not logged.
      SPSecurity.CodeToRunElevated elevCode = null;

      SiteContext ctx = null;

      sErrors = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        if (elevCode == null)
        {
          elevCode = delegate()
          {
            SPWeb spWeb = ctx.Web;

            // AllowUnsafeUpdates is switched on only if it was off, and switched back off only in
            // that case, so a web that already allowed unsafe updates keeps that state.
            bool bUnsafeSet = spWeb.AllowUnsafeUpdates;
            if (!bUnsafeSet)
            {
              spWeb.AllowUnsafeUpdates = true;
            }
                        
            // An existing key is overwritten through AllProperties; a new key is added through
            // Properties, and a null or empty new key is ignored. Properties.Update then saves the
            // bag in every case.
            if (spWeb.AllProperties.ContainsKey(sKey))
            {
              spWeb.AllProperties[sKey] = sValue;
            }
            else if (sKey != null && sKey.Length > 0)
            {
              spWeb.Properties.Add(sKey, sValue);
            }
          
            spWeb.Properties.Update();

            if (!bUnsafeSet)
            {
              spWeb.AllowUnsafeUpdates = false;
            }
          };
        }
        SPSecurity.RunWithElevatedPrivileges(elevCode);
      }
      catch (Exception e)
      {
        sErrors = e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } // ---  end of SetWebProperty()

    public string CreateSiteCollection(string sSiteURL, string sTitle, string sDescription, string sWebApp,
      string sLCID, string sWebTemplate, string sUserXml)
    {
      // Creates a site collection in the named web application from URL, title, description, LCID
      // and template, with owners described in sUserXml; the result is "Success" or a
      // "Failed:"/"Failure:" string, never an exception.
      bool bValidate = true;
      bool bHaveSecondaryUser = false;

      string primaryDomain = null;
      string primaryLogin = null;
      string primaryName = null;
      string primaryEmail = null;
      string primaryOwnerLogin = null;
      string secondaryDomain = null;
      string secondaryLogin = null;
      string secondaryName = null;
      string secondaryEmail = null;
      string secondaryOwnerLogin = null;

      SPWebService spWebServices = null;
      SPWebApplication spWebApp = null;
      XmlDocument xmlUsers = null;

      try
      {
        spWebServices = SPFarm.Local.Services.GetValue<SPWebService>("");
        spWebApp = spWebServices.WebApplications[sWebApp];
        SPSite vSite = null;
        uint lcid;

        // The LCID text, for example "1033", must parse as an unsigned integer; anything else
        // returns before the user XML is read.
        if (!uint.TryParse(sLCID, out lcid))
        {
          return "Failed: Could not parse language code";
        }

        xmlUsers = new XmlDocument();
        xmlUsers.XmlResolver = null;
        xmlUsers.LoadXml(sUserXml);

        // Validate is read from the document's first child, which is the root element when the XML
        // has no declaration; it defaults to true, and bool.Parse accepts only "true" or "false"
        // in any letter case.
        XmlAttribute validateAttr = xmlUsers.FirstChild.Attributes["Validate"];
        if (validateAttr != null)
        {
          bValidate = bool.Parse(validateAttr.Value);
        }

        // Both owners are found by the Type attribute on User elements anywhere in the document;
        // the primary owner is required and the secondary optional.
        XmlNode prim = xmlUsers.SelectSingleNode("//User[@Type=\"Primary\"]");
        try
        {
          primaryDomain = prim.Attributes["Domain"].Value;
          primaryLogin = prim.Attributes["LoginName"].Value;
          if (bValidate)
          {
            // When validating, the directory lookup may replace primaryLogin with the account name
            // it found and supplies the display name and e-mail used for the owner.
            bool bWasValid = GetUserInformation(primaryDomain, primaryLogin,
              out primaryLogin, out primaryEmail, out primaryName, false);
            if (!bWasValid)
            {
              return "Failure: Could not determine identity of primary site collection administrator";
            }
          }

          primaryOwnerLogin = (primaryDomain.Length > 0) ?
            (primaryDomain + "\\" + primaryLogin) : primaryLogin;
        }
        catch (Exception e)
        {
          return "Failure: " + e.Message;
        }

        XmlNode sec = xmlUsers.SelectSingleNode("//User[@Type=\"Secondary\"]");
        if (sec != null)
        {
          secondaryDomain = sec.Attributes["Domain"].Value;
          secondaryLogin = sec.Attributes["LoginName"].Value;

          if (bValidate)
          {
            // A secondary owner that fails validation is dropped without a message and the site is
            // created with the primary owner only.
            bHaveSecondaryUser = GetUserInformation(secondaryDomain, secondaryLogin,
              out secondaryLogin, out secondaryEmail, out secondaryName, false);
          }
          else
          {
            bHaveSecondaryUser = true;
          }

          secondaryOwnerLogin = (secondaryDomain.Length > 0) ? (secondaryDomain + "\\" + secondaryLogin) : secondaryLogin;
        }

        if (bHaveSecondaryUser)
        {
          vSite = spWebApp.Sites.Add(sSiteURL, sTitle,
            sDescription, //description
            lcid,
            sWebTemplate, //web template
            primaryOwnerLogin, primaryName, primaryEmail,
            secondaryOwnerLogin, secondaryName, secondaryEmail);

          vSite.Dispose();
          vSite = null;
        }
        else
        {
          vSite = spWebApp.Sites.Add(sSiteURL, sTitle,
            sDescription, //description
            lcid,
            sWebTemplate, //web template
            primaryOwnerLogin, primaryName, primaryEmail);

          vSite.Dispose();
          vSite = null;
        }
        
        return "Success";
      }
      catch (Exception e)
      {
        return "Failure: " + e.Message;
      }
      finally
      {
        spWebServices = null;
        spWebApp = null;
        xmlUsers = null;
        primaryDomain = null;
        primaryLogin = null;
        primaryName = null;
        primaryEmail = null;
        primaryOwnerLogin = null;
        secondaryDomain = null;
        secondaryLogin = null;
        secondaryName = null;
        secondaryEmail = null;
        secondaryOwnerLogin = null;
        // GC.Collect forces a full collection after every call, as in the other long-running
        // methods here.
        GC.Collect();
      }

    } //end CreateSiteCollection()

    /// <summary>
    /// Splits "domain\login" into its parts, checks the account through GetUserInformation and
    /// returns a UserValidation element with IsValid and the full name escaped for XML.
    /// </summary>
    public string ValidateUserInfo(string sUserIdentifier, bool bCanBeDomainGroup)
    {
      string sDomainName = "";
      string sUserLogin = "";
      string sEmail = "";
      string sName = "";

      string[] splitter = sUserIdentifier.Split(new char[] { '\\' });

      if (splitter.Length == 2)
      {
        sDomainName = splitter[0];
        sUserLogin = splitter[1];
      }
      else
      {
        sUserLogin = sUserIdentifier;
      }

      bool bValid = GetUserInformation(sDomainName, sUserLogin, out sUserLogin, out sEmail, out sName, bCanBeDomainGroup);

      string sRetVal = "<UserValidation IsValid=\"" + bValid.ToString() + "\" FullName=\"" + System.Security.SecurityElement.Escape(sName) + "\" />";
      return sRetVal;
    }

    //
    // bCanBeDomainGroup is basically the flag to search on samaccountname, another very odd exception.
    //
    private bool GetUserInformation(string sDomain, string sUserIdentifier,
      out string sUserLogin, out string sEmail, out string sName, bool bCanBeDomainGroup)
    {
      // Tries three ways to find an account and stops at the first hit: an LDAP search on
      // samaccountname, the same search on name, then a walk over the WinNT children of the domain
      // or local machine comparing login and FullName. It returns whether a match was found and
      // fills the out login, e-mail and display name; e-mail is empty for WinNT matches, and all
      // three are empty strings when nothing is found.
      DirectoryEntry entryRoot = null;
      DirectoryEntry entryUser = null;
      DirectorySearcher dirSearch = null;
      SearchResult result = null;

      bool bIsValid = false;

      string sLdapRequest = null;

      sUserLogin = "";
      sEmail = "";
      sName = "";

      // The identifier is escaped before it goes into the filter so characters such as * or
      // parentheses match literally instead of changing the query.
      string sEscapedIdentifier = EscapeLdapFilterValue(sUserIdentifier);
      // With bCanBeDomainGroup the filter matches any object by samaccountname; otherwise it is
      // limited to person users.
      sLdapRequest = bCanBeDomainGroup == true ?
        "(samaccountname=" + sEscapedIdentifier + ")" :
        "(&(&(objectclass=user)(objectcategory=person))(samaccountname=" + sEscapedIdentifier + "))";

      try
      {

        // With no domain the searcher starts from a DirectoryEntry with no path, that is, the
        // default directory root.
        entryRoot = sDomain.Length > 0 ? new DirectoryEntry("LDAP://" + sDomain) : null;

        dirSearch = entryRoot != null ? new DirectorySearcher(entryRoot) : new DirectorySearcher(new DirectoryEntry());

        dirSearch.Filter = sLdapRequest;

        try
        {
          // Search errors, such as an unreachable domain, are treated the same as no match and
          // lead to the next attempt.
          result = dirSearch.FindOne();
        }
        catch
        {
          result = null;
        }

        if (result != null)
        {
          entryUser = result.GetDirectoryEntry();
          // On a samaccountname hit the input already is the login, and the directory name becomes
          // the display name, or the input itself when name is empty.
          sUserLogin = sUserIdentifier;
          sEmail = entryUser.Properties["mail"].Value != null ? entryUser.Properties["mail"].Value.ToString() : "";
          sName = entryUser.Properties["name"].Value != null ? entryUser.Properties["name"].Value.ToString() : sUserIdentifier;
          bIsValid = true;
        }
        else
        {
          //Try again
          dirSearch.Filter = dirSearch.Filter.Replace("samaccountname", "name");

          try
          {
            result = dirSearch.FindOne();
          }
          catch
          {
            result = null;
          }

          if (result != null)
          {
            entryUser = result.GetDirectoryEntry();
            sUserLogin = (string)entryUser.Properties["samaccountname"].Value;
            sEmail = entryUser.Properties["mail"].Value != null ? entryUser.Properties["mail"].Value.ToString() : "";
            sName = sUserIdentifier;
            bIsValid = true;
          }
          else
          {
            // At this point, we are out of options -- see if we can find
            // the user by iterating over each entry of the domain or machine, looking
            // for a user with a matching login or full name.
            entryRoot = sDomain.Length > 0 ? new DirectoryEntry("WinNT://" + sDomain) : new DirectoryEntry("WinNT://" + System.Environment.MachineName);

            int i = 0;
            foreach (DirectoryEntry d in entryRoot.Children)
            {

              i++;
              if (sUserIdentifier == d.Name)
              {
                sUserLogin = sUserIdentifier;
                sEmail = "";
                sName = d.Properties["FullName"].Value != null ? d.Properties["FullName"].Value.ToString() : sUserIdentifier;
                bIsValid = true;
                break;
              }
              else if (d.Properties["FullName"].Value != null && sUserIdentifier == d.Properties["FullName"].Value.ToString())
              {
                sUserLogin = d.Name;
                sEmail = "";
                sName = sUserIdentifier;
                bIsValid = true;
                break;
              }
            }
          }
        }
      }
      finally
      {
        // The directory objects are disposed here whether or not a match was found or an exception
        // escaped.
        if (entryRoot != null) { entryRoot.Dispose(); entryRoot = null; }
        if (entryUser != null) { entryUser.Dispose(); entryUser = null; }
        if (dirSearch != null) { dirSearch.Dispose(); dirSearch = null; }
        if (result != null) { result = null; }
      }

      return bIsValid;
    }

    private static string EscapeLdapFilterValue(string sValue)
    {
      // Replaces each character with meaning in an LDAP filter value by a backslash and two hex
      // digits; for example "a*(b)" becomes "a\2a\28b\29", and null is returned as null.
      if (sValue == null)
      {
        return sValue;
      }

      StringBuilder sbEscaped = new StringBuilder();
      foreach (char ch in sValue)
      {
        switch (ch)
        {
          case '\\':
            sbEscaped.Append("\\5c");
            break;
          case '*':
            sbEscaped.Append("\\2a");
            break;
          case '(':
            sbEscaped.Append("\\28");
            break;
          case ')':
            sbEscaped.Append("\\29");
            break;
          case '\0':
            sbEscaped.Append("\\00");
            break;
          default:
            sbEscaped.Append(ch);
            break;
        }
      }
      return sbEscaped.ToString();
    }

    public string DeleteSiteCollection(string sSiteURL, string sWebApp)
    {
      // Deletes the site collection at sSiteURL from the web application named sWebApp, returning
      // "Success" or "Failure: " with the exception message.
      SPWebService spWebServices = null;
      SPWebApplication spWebApp = null;
      try
      {

        spWebServices = SPFarm.Local.Services.GetValue<SPWebService>("");
        spWebApp = spWebServices.WebApplications[sWebApp];

        spWebApp.Sites.Delete(sSiteURL);

        return "Success";
      }
      catch (Exception e)
      {
        return "Failure: " + e.Message;
      }//end try/catch
      finally
      {
        spWebServices = null;
        spWebApp = null;
        GC.Collect();
      }

    } //end DeleteSiteCollection()

    public void SetSiteDescription(string sSiteURL, string sWebID, string sDescription, out string sErrors)
    {
      // Sets the web's description and saves it; errors come back in sErrors and are not logged.
      SiteContext ctx = null;

      sErrors = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        ctx.Web.Description = sDescription;
        ctx.Web.Update();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } //---  end of SetSiteDescription()

    //
    // Utility methods
    //
    private static void LogEvent(string sMessage, System.Diagnostics.EventLogEntryType type)
    {
      // Writes to the Windows event log under a fixed source; any failure, such as an unregistered
      // source or missing rights, is swallowed so logging never breaks the calling operation.
      try
      {
        System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog();
        eventLog.Source = "Brabefen SharePoint Extensions";
        eventLog.WriteEntry(sMessage, type);
      }
      catch
      { }
    }

    private static bool FullLogging
    {
      get
      {
        // Reads the FullLogging value under the service's key in HKLM once per process; it counts
        // as on only when its text is "true" in any letter case, and a missing key or value means
        // off.
        if (!s_bFullLoggingChecked)
        {
          try
          {
            s_bFullLoggingChecked = true;
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Brabefen\\Service");
            if (key == null)
            {
              s_bFullLogging = false;
            }
            else
            {
              object value = key.GetValue("FullLogging");
              if (value == null)
              {
                s_bFullLogging = false;
              }
              else
              {
                s_bFullLogging = value.ToString().ToLower() == "true";
              }
            }
          }
          catch
          { }
        }
        return s_bFullLogging;
      }
    }

    //
    // Document upload
    //
    public void UploadDocument(string sSiteURL, string sWebID, string sFileName, string sTargetFolder, byte[] fileContents, string sPostBody, string sCreatedOn, string sModifiedOn, string sCreatedBy, string sModifiedBy, string sCurrentUser, string sVersionModifiedOn, string versionModifiedBy, string sXMLMetadata)
    {
      // Same as the full overload with no check-in type, which then defaults to a major check-in.
      UploadDocument(sSiteURL, sWebID, sFileName, sTargetFolder, fileContents, sPostBody, sCreatedOn, sModifiedOn, sCreatedBy, sModifiedBy, sCurrentUser, sVersionModifiedOn, versionModifiedBy, sXMLMetadata, null);
    }

    public void UploadDocument(string sSiteURL, string sWebID, string sFileName, string sTargetFolder, byte[] fileContents, string sPostBody, string sCreatedOn, string sModifiedOn, string sCreatedBy, string sModifiedBy, string sCurrentUser, string sVersionModifiedOn, string versionModifiedBy, string sXMLMetadata, string sCheckinType)
    {
      // Uploads file contents into a folder with the source author, editor and dates, adding a new
      // version when the file exists, and on SharePoint 12 applies metadata and checks the file in
      // with the comment from the original post body. Library versioning, minor versions and
      // forced check-out are switched as needed and put back in the inner finally block; failures
      // are logged and rethrown with all inputs in the message.
      string sSource = "";
      SiteContext ctx = null;
      SPDocumentLibrary oDocLib = null;
      SPFolder oFolder = null;
      SPUser spCreatedByUser = null;
      SPUser spModifiedByUser = null;
      SPFile spFile = null;
      SPFile spExistingFile = null;

      try
      {
        IFormatProvider ifProvider = new System.Globalization.CultureInfo(1033, true);
        DateTime dCreatedOn = DateTime.Parse(sCreatedOn, ifProvider);
        DateTime dModifiedOn = DateTime.Parse(sModifiedOn, ifProvider);
        DateTime dVersionModifiedOn = DateTime.Parse(sVersionModifiedOn, ifProvider);

        // sSource carries all inputs into every log message for this upload, so a logged failure
        // shows which file and users it concerned.
        sSource = string.Format(" SiteURL: {0}\n sFileName: {1}\n TargetFolder: {2}\n CreatedOn: {3}\n ModifiedOn: {4}\n CreatedBy: {5}\n ModifiedBy: {6}\n CurrentUser: {7}\nVersionModifiedOn: {8}\nVersionModifiedBy: {9}",
          sSiteURL, sFileName, sTargetFolder, dCreatedOn, dModifiedOn, sCreatedBy, sModifiedBy, sCurrentUser, dVersionModifiedOn, versionModifiedBy);

        ctx = new SiteContext(sSiteURL, sWebID);

        if (fileContents == null)
        {
          throw new Exception("No file contents were specified");
        }

        // A version-specific modifier replaces both the modifier and the modified date, so the
        // upload carries that version's values rather than the item's latest ones.
        if (versionModifiedBy != null)
        {
          sModifiedBy = versionModifiedBy;
          dModifiedOn = dVersionModifiedOn;
        }

        oFolder = ctx.Web.GetFolder(sTargetFolder);
        spCreatedByUser = LookupUser(ctx.Web, sCreatedBy, sCurrentUser);
        spModifiedByUser = LookupUser(ctx.Web, sModifiedBy, sCurrentUser);

        // Times passed to Files.Add are converted from the target web's regional time zone to UTC;
        // a MinValue date is replaced by the current time first.
        DateTime dCreatedUtc = dCreatedOn != DateTime.MinValue ?
          ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(dCreatedOn) :
          ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(DateTime.Now);
        DateTime dModifiedUtc = dModifiedOn != DateTime.MinValue ?
          ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(dModifiedOn) :
          ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(DateTime.Now);

        // pull the check in comment out of the original post body
        string sComment = "";
        // The comment is the URL-encoded text between "&comment=" and the next "&"; for example
        // "a=1&comment=Fixed%20typo&b=2" gives "Fixed typo". A comment at the end of the body,
        // with no "&" after it, is not picked up and the comment stays empty.
        if (sPostBody != null)
        {
          int iStart = sPostBody.IndexOf("&comment=");
          if (iStart >= 0)
          {
            iStart += "&comment=".Length;
            int iEnd = sPostBody.IndexOf("&", iStart);
            if (iEnd > iStart)
            {
              sComment = sPostBody.Substring(iStart, iEnd - iStart);
              sComment = System.Web.HttpUtility.UrlDecode(sComment);
            }
          }
        }

        bool bEnableVersioning = false;
        bool bForceCheckout = false;
        bool bEnableMinorVersions = false;

        // With an empty sTargetFolder no library is looked up, so oDocLib stays null, library
        // settings are neither captured nor changed and item metadata is not applied.
        if (sTargetFolder != "")
        {
          oDocLib = (SPDocumentLibrary)ctx.Web.Lists[oFolder.ContainingDocumentLibrary];
          bEnableVersioning = oDocLib.EnableVersioning;
          bForceCheckout = oDocLib.ForceCheckout;
          bEnableMinorVersions = oDocLib.EnableMinorVersions;
        }

        string sMetadataWarning = string.Empty;
        try
        {
          try
          {
            // The Files indexer throws when the file does not exist, which sends control to the
            // catch; any other failure in this block, including a failed add after the check-out,
            // takes the same path.
            spExistingFile = oFolder.Files[sFileName];
            if (oDocLib != null)
            {
              // Forced check-out is turned on before the existing file is checked out, and the new
              // contents are then added over it as a new version.
              oDocLib.ForceCheckout = true;
              oDocLib.Update();
            }
            spExistingFile.CheckOut();
            spFile = oFolder.Files.Add(sFileName, fileContents, spCreatedByUser, spModifiedByUser, dCreatedUtc, dModifiedUtc);
          }
          catch
          {
            // the file does not exist yet
            spFile = oFolder.Files.Add(sFileName, fileContents, spCreatedByUser, spModifiedByUser, dCreatedUtc, dModifiedUtc);
            // A new file is checked out right after it is added so the metadata changes below go
            // into the same check-in; versioning is switched off so this first upload adds no
            // extra version.
            spFile.CheckOut();
            if (oDocLib != null)
            {
              oDocLib.EnableVersioning = false;
              oDocLib.Update();
            }
          }

          try
          {
            // The metadata and check-in steps run only when the loaded SharePoint assembly version
            // starts with "12."; on other versions this whole block is skipped.
            if (GetSharePointVersion().StartsWith("12."))
            {
              SPCheckinType checkinType = SPCheckinType.MajorCheckIn;
              // Only the exact text "minor" selects a minor check-in; null or any other value
              // keeps a major one.
              if (sCheckinType != null && sCheckinType == "minor")
              {
                checkinType = SPCheckinType.MinorCheckIn;
              }

              if (oDocLib != null)
              {
                XmlDocument xmlMetadata = new XmlDocument();
                xmlMetadata.XmlResolver = null;
                if (sXMLMetadata != null && sXMLMetadata.Length > 0)
                {
                  xmlMetadata.LoadXml(sXMLMetadata);
                  try
                  {
                    // Metadata errors do not stop the upload: the aggregated message is kept as a
                    // warning for the success log. User fields are cleared first, and edit-info
                    // fields are written from the XML only if they are not read-only, because
                    // bUpdateEditInfoFields is false here.
                    UpdateItemMetadata(oDocLib, spFile.Item, xmlMetadata, sCurrentUser, ctx, false, true);
                  }
                  catch (Exception e)
                  {
                    sMetadataWarning = e.Message;
                  }

                  XmlNode versionNode = xmlMetadata.SelectSingleNode("//SetVar[@Name=\"Version\"]");
                  float fVersion;
                  // A Version value with a fractional part selects a minor check-in when the
                  // library keeps minor versions; for example "2.5" leaves a remainder of 0.5 and
                  // gives a minor check-in, while "3.0" stays major. The number is parsed with the
                  // server's current culture.
                  if (versionNode != null && float.TryParse(versionNode.InnerText, out fVersion) && fVersion % 1f != 0f)
                  {
                    if (bEnableMinorVersions)
                    {
                      checkinType = SPCheckinType.MinorCheckIn;
                    }
                  }
                }

                // Editor, author and dates are set after the metadata step, so the source values
                // win over anything the XML wrote to these fields.
                spFile.Item["Editor"] = spModifiedByUser;
                spFile.Item["Modified_x0020_By"] = spModifiedByUser;
                spFile.Item["Author"] = spCreatedByUser;
                spFile.Item["Created"] = dCreatedOn != DateTime.MinValue ? dCreatedOn : DateTime.Now;
                spFile.Item["Modified"] = dModifiedOn != DateTime.MinValue ? dModifiedOn : DateTime.Now;
                // The content type is captured before saving and written back, with Modified and
                // Editor again, if the save changed it, so the item keeps the content type the
                // metadata step set.
                string sContentType = spFile.Item["ContentType"].ToString();
                string sContentTypeId = spFile.Item["ContentTypeId"].ToString();
                spFile.Item.Update();

                if (spFile.Item["ContentType"].ToString() != sContentType)
                {
                  spFile.Item["ContentType"] = sContentType;
                  spFile.Item["ContentTypeId"] = sContentTypeId;
                  spFile.Item["Modified"] = dModifiedOn != DateTime.MinValue ? dModifiedOn : DateTime.Now;
                  spFile.Item["Editor"] = spModifiedByUser;
                  spFile.Item.Update();
                }
              }

              if (spFile.CheckOutStatus != SPFile.SPCheckOutStatus.None)
              {
                // Check-in happens only if the file is still checked out, using the comment taken
                // from the post body and the chosen check-in type.
                spFile.CheckIn(sComment, checkinType);
                if (oDocLib != null && checkinType == SPCheckinType.MajorCheckIn)
                {
                  // After a major check-in, forced check-out and versioning are switched off so
                  // Modified and the editor fields can be reset to the source values without a new
                  // version or check-out; the finally block restores the captured settings.
                  oDocLib.ForceCheckout = false;
                  oDocLib.EnableVersioning = false;
                  oDocLib.Update();
                  spFile.Item["Modified"] = dModifiedOn != DateTime.MinValue ? dModifiedOn : DateTime.Now;
                  spFile.Item["Editor"] = spModifiedByUser;
                  spFile.Item["Modified_x0020_By"] = spModifiedByUser;
                  spFile.Item.Update();
                }
              }
            }
          }
          catch (Exception)
          {
            // the outer handler logs the failure and reports it to the caller
            throw;
          }
        }
        finally
        {
          // This restoration runs even when the upload fails, so the library ends with the
          // settings captured before the upload.
          if (oDocLib != null)
          {
            oDocLib.EnableVersioning = bEnableVersioning;
            oDocLib.EnableMinorVersions = bEnableMinorVersions;
            oDocLib.ForceCheckout = bForceCheckout;
            oDocLib.Update();
          }
        }

        if (FullLogging)
        {
          // A metadata warning changes only the wording of the success log entry; the upload still
          // counts as successful.
          if (sMetadataWarning != string.Empty)
          {
            LogEvent("MLSPServiceMethods.UploadDocument() Succeeded with warnings when updating item metadata.\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
          }
          else
          {
            LogEvent("MLSPServiceMethods.UploadDocument() Succeeded.\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
          }
        }
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.UploadDocument() Failed\n" + sSource + "\nException: " + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); ctx = null; }
        oDocLib = null;
        oFolder = null;
        spCreatedByUser = null;
        spModifiedByUser = null;
        spFile = null;
        spExistingFile = null;
        fileContents = null;
        GC.Collect();
      }
    } // ---  end of UploadDocument()

    private static void SetModerationStatus(SPListItem item, SPModerationStatusType status, string sComment)
    {
      // Sets the approval state of an item in a moderated list and leaves items of other lists
      // alone. For Approved the item is saved while the list's moderation is switched off and then
      // switched back on; for Pending it is only saved again; other states are written through
      // ModerationInformation with the comment.
      if (!item.ParentList.EnableModeration)
      {
        return;
      }

      if (status == SPModerationStatusType.Approved)
      {
        item.ParentList.EnableModeration = false;
        item.ParentList.Update();
        // Assigning Modified and Editor their own values makes the save keep them instead of
        // stamping the current time and user.
        item["Modified"] = item["Modified"];
        item["Editor"] = item["Editor"];
        item.Update();
        item.ParentList.EnableModeration = true;
        item.ParentList.Update();
        return;
      }

      if (status == SPModerationStatusType.Pending)
      {
        item["Modified"] = item["Modified"];
        item["Editor"] = item["Editor"];
        item.Update();
        return;
      }

      item.ModerationInformation.Status = status;
      item.ModerationInformation.Comment = sComment;
      item.Update();
    }

    public string AddUser(string sSiteURL, string sWebID, string sLogin, string sName, string sEmail, string sNotes)
    {
      // Adds a login to the site collection's users, taking name and e-mail from the directory
      // when found, and returns the new user's XML; failures are rethrown with the login in the
      // message but, unlike most methods here, not logged.
      string sSource = "";
      SiteContext ctx = null;
      try
      {
        sSource = " sSiteURL: " + sSiteURL + "\n sLogin: " + sLogin;
        string sUserName = "";
        string[] splitter = sLogin.Split(new char[] { '\\' });
        if (splitter.Length == 2)
          sUserName = splitter[1];
        else
          sUserName = splitter[0];
        ctx = new SiteContext(sSiteURL, sWebID);
        SPWeb rootWeb = ctx.Web.Site.RootWeb;
        try
        {
          SPUserCollection users = rootWeb.SiteUsers;
          bool bIsGroup = false;
          // Lookup user's full name and email
          string sFoundLogin = "";

          // The lookup runs against the default directory; when it finds nothing the out values
          // are empty strings, which replace the caller's sName and sEmail.
          try { GetUserInformation("", sUserName, out sFoundLogin, out sEmail, out sName, bIsGroup); }
          catch (Exception) { }

          SPUserInfo spUserInfo = new SPUserInfo();
          spUserInfo.LoginName = sLogin;
          spUserInfo.Name = sName;
          spUserInfo.Email = sEmail;
          spUserInfo.Notes = sNotes;
          users.AddCollection(new SPUserInfo[] { spUserInfo });
          SPUser spUser = users[sLogin];
          ctx.Web.Update();
          if (FullLogging)
          {
            LogEvent("MLSPServiceMethods.AddUser() Succeeded\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
          }

          return spUser.Xml;
        }
        finally
        {
          // The root web obtained from the site is disposed here once the user has been added.
          if (rootWeb != null) { rootWeb.Dispose(); }
        }
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.AddUser() Failed.\n" + sSource + "\nException: " + ex.Message + ", " + ex.StackTrace;
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }

    } // ---  end of AddUser()

    public void DeleteUser(string sSiteURL, string sWebID, string sLogin)
    {
      SiteContext ctx = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        ctx.Web.SiteUsers.Remove(sLogin);
      }
      catch (Exception e)
      {
        throw new Exception("DeleteUser failed: " + e.Message);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
      return;
    } // ---  end of DeleteUser()

    public string SqlAddUser(string sSiteURL, string sWebID, string userXml, string sCurrentUser, out bool bUsedSql,
      out bool bFailedInDangerZone,
      out string sWarnings, out string sErrors)
    {
      // Adds a user described by the root element's attributes, first through the object model
      // and, if that throws and CanUseSql is "True", by calling the content database's stored
      // procedures directly; extra user-info fields from the first child element are then copied
      // through the object model. bUsedSql tells whether the SQL route ran, bFailedInDangerZone
      // whether it stopped between its first and last write, sWarnings carries non-fatal notes,
      // and sErrors the failure message with a null return.
      bUsedSql = false;
      bFailedInDangerZone = false;
      sWarnings = null;
      sErrors = null;

      SiteContext ctx = null;

      try
      {

        ctx = new SiteContext(sSiteURL, sWebID);
        XmlDocument inputXml = new XmlDocument();
        inputXml.XmlResolver = null;
        inputXml.LoadXml(userXml);

        XmlNode userNode = inputXml.DocumentElement;

        // If we are in an old style SharePoint server, or even if the new one does not want to add the
        // user to the new UserInfo list (because of the remove SPAddUser bug), we must go the SP2003
        // route and just add the user to the old UserInfo table.  The price is some user info does not
        // get set
        try
        {
          // LoginName, Email, Name and Notes are all required; a missing one throws, and that
          // exception also leads into the SQL route below.
          ctx.Web.SiteUsers.Add(userNode.Attributes["LoginName"].Value,
            userNode.Attributes["Email"].Value,
            userNode.Attributes["Name"].Value,
            userNode.Attributes["Notes"].Value
          );
        }

        // If the SPAddUser failed and we can still use Sql, inject the
        // user directly into UserInfo
        catch (Exception ex)
        {
          // The check is case-sensitive: only "True" enables SQL; otherwise the original exception
          // is rethrown and ends up in sErrors.
          if (userNode.Attributes["CanUseSql"] != null && userNode.Attributes["CanUseSql"].Value == "True")
          {
            // The SID text is converted to binary because proc_SecAddUser takes the system ID as
            // varbinary.
            byte[] sid = StringToSid(userNode.Attributes["Sid"].Value);
            if (sid == null)
              throw new Exception("Failed to convert string sid to bytes");

            byte[] userToken = null;
            if (userNode.Attributes["UserToken"] != null)
            {
              System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
              // UserToken holds the binary token that SqlGetUser decoded as UTF-16 text; encoding
              // it with the same UnicodeEncoding rebuilds the bytes from that text.
              userToken = encoding.GetBytes(userNode.Attributes["UserToken"].Value);
            }

            SqlConnection sqlConn = new SqlConnection(ctx.Site.ContentDatabase.DatabaseConnectionString);
            SqlCommand addUserCmd = new SqlCommand();
            SqlCommand addAwakeListItemCmd = new SqlCommand();

            addUserCmd.Connection = sqlConn;
            addUserCmd.CommandText = "proc_SecAddUser";
            addUserCmd.CommandType = CommandType.StoredProcedure;
            addUserCmd.Parameters.Add("@SiteID", SqlDbType.UniqueIdentifier);
            addUserCmd.Parameters["@SiteID"].Value = ctx.Site.ID;
            addUserCmd.Parameters.Add("@SystemId", SqlDbType.VarBinary, 512);
            if (sid != null) addUserCmd.Parameters["@SystemId"].Value = sid; else addUserCmd.Parameters["@SystemId"].Value = DBNull.Value;
            addUserCmd.Parameters.Add("@IsDomainGroup", SqlDbType.Bit);
            addUserCmd.Parameters["@IsDomainGroup"].Value = bool.Parse(userNode.Attributes["IsDomainGroup"].Value);
            addUserCmd.Parameters.Add("@Login", SqlDbType.NVarChar, 255);
            addUserCmd.Parameters["@Login"].Value = userNode.Attributes["LoginName"].Value;
            addUserCmd.Parameters.Add("@Title", SqlDbType.NVarChar, 255);
            addUserCmd.Parameters["@Title"].Value = userNode.Attributes["Name"].Value;
            addUserCmd.Parameters.Add("@Email", SqlDbType.NVarChar, 255);
            addUserCmd.Parameters["@Email"].Value = userNode.Attributes["Email"].Value;
            addUserCmd.Parameters.Add("@Notes", SqlDbType.NVarChar, 1023);
            addUserCmd.Parameters["@Notes"].Value = userNode.Attributes["Notes"].Value;

            // Needing this for domain group. We are pulling from the IDv3 now
            addUserCmd.Parameters.Add("@ExternalToken", SqlDbType.Image);
            if (userToken != null)
              addUserCmd.Parameters["@ExternalToken"].Value = userToken;
            else
              addUserCmd.Parameters["@ExternalToken"].Value = DBNull.Value;

            addUserCmd.Parameters.Add("@ExternalTokenTime", SqlDbType.DateTime);
            addUserCmd.Parameters["@ExternalTokenTime"].Value = DateTime.Now;
            addUserCmd.Parameters.Add("@IsActive", SqlDbType.Bit);
            addUserCmd.Parameters["@IsActive"].Value = true;
            addUserCmd.Parameters.Add("@ImportDeleted", SqlDbType.Bit);
            addUserCmd.Parameters["@ImportDeleted"].Value = false;
            addUserCmd.Parameters.Add("@IncrementUserCount", SqlDbType.Bit);

            // Domain groups are added without increasing the site's user count; person users
            // increase it.
            if (bool.Parse(userNode.Attributes["IsDomainGroup"].Value))
              addUserCmd.Parameters["@IncrementUserCount"].Value = false;
            else
              addUserCmd.Parameters["@IncrementUserCount"].Value = true;

            // Output Parameters
            SqlParameter addedToTable = new SqlParameter("@AddedToTable", SqlDbType.Bit);
            addedToTable.Direction = ParameterDirection.Output;
            addUserCmd.Parameters.Add(addedToTable);
            // These output parameters receive the stored procedure's results; only @UserIdOut is
            // read afterwards.
            addUserCmd.Parameters["@AddedToTable"].Value = true;
            SqlParameter uidOut = new SqlParameter("@UserIdOut", SqlDbType.Int);
            uidOut.Direction = ParameterDirection.Output;
            addUserCmd.Parameters.Add(uidOut);
            addUserCmd.Parameters["@UserIdOut"].Value = 0;
            addUserCmd.Parameters.Add("@LoginOut", SqlDbType.NVarChar, 255);
            addUserCmd.Parameters["@LoginOut"].Value = "";
            addUserCmd.Parameters.Add("@TitleOut", SqlDbType.NVarChar, 255);
            addUserCmd.Parameters["@TitleOut"].Value = "";
            addUserCmd.Parameters.Add("@EmailOut", SqlDbType.NVarChar, 255);
            addUserCmd.Parameters["@EmailOut"].Value = "";
            addUserCmd.Parameters.Add("@NotesOut", SqlDbType.NVarChar, 1023);
            addUserCmd.Parameters["@NotesOut"].Value = "";
            addUserCmd.Parameters.Add("@DeletedOut", SqlDbType.Bit);
            addUserCmd.Parameters["@DeletedOut"].Value = false;

            addAwakeListItemCmd.Connection = sqlConn;
            addAwakeListItemCmd.CommandText = "proc_AddListItem";
            addAwakeListItemCmd.CommandType = CommandType.StoredProcedure;
            addAwakeListItemCmd.Parameters.Add("@SiteId", SqlDbType.UniqueIdentifier);
            addAwakeListItemCmd.Parameters["@SiteId"].Value = ctx.Site.ID;
            addAwakeListItemCmd.Parameters.Add("@WebId", SqlDbType.UniqueIdentifier);
            addAwakeListItemCmd.Parameters["@WebID"].Value = ctx.Web.ID;
            addAwakeListItemCmd.Parameters.Add("@ListID", SqlDbType.UniqueIdentifier);
            // The list item goes into the site's user information list of this web.
            addAwakeListItemCmd.Parameters["@ListID"].Value = ctx.Web.SiteUserInfoList.ID;
            addAwakeListItemCmd.Parameters.Add("@RowOrdinal", SqlDbType.Int);
            addAwakeListItemCmd.Parameters["@RowOrdinal"].Value = 0;
            addAwakeListItemCmd.Parameters.Add("@ItemId", SqlDbType.Int);
            addAwakeListItemCmd.Parameters["@ItemId"].Value = DBNull.Value;
            addAwakeListItemCmd.Parameters.Add("@UserId", SqlDbType.Int);
            addAwakeListItemCmd.Parameters["@UserId"].Value = 1;
            addAwakeListItemCmd.Parameters.Add("@TimeNow", SqlDbType.DateTime);
            addAwakeListItemCmd.Parameters["@TimeNow"].Value = DateTime.Now;
            addAwakeListItemCmd.Parameters.Add("@Size", SqlDbType.Int);
            addAwakeListItemCmd.Parameters["@Size"].Value = 0;
            addAwakeListItemCmd.Parameters.Add("@tp_ContentType", SqlDbType.NVarChar, 255);

            if (bool.Parse(userNode.Attributes["IsDomainGroup"].Value))
              addAwakeListItemCmd.Parameters["@tp_ContentType"].Value = "DomainGroup";
            else
              addAwakeListItemCmd.Parameters["@tp_ContentType"].Value = "Person";

            if (bool.Parse(userNode.Attributes["IsDomainGroup"].Value))
            {
              addAwakeListItemCmd.Parameters.Add("@tp_ContentTypeId", SqlDbType.VarBinary, 512);
              // Lets get the ContentTypeID for the other type
              // we are hard coding in the one for domain group
              byte[] contentTypeID = GetUserContentTypeID(ctx, sqlConn, "DomainGroup");
              if (contentTypeID != null)
              {
                addAwakeListItemCmd.Parameters["@tp_ContentTypeId"].Value = contentTypeID;
              }
              else
              {
                throw new Exception("Failed to add DomainGroup: Cannot find content type ID");
              }
            }

            addAwakeListItemCmd.Parameters.Add("@nvarchar1", SqlDbType.NVarChar, 255);
            addAwakeListItemCmd.Parameters["@nvarchar1"].Value = userNode.Attributes["Name"].Value;
            addAwakeListItemCmd.Parameters.Add("@nvarchar3", SqlDbType.NVarChar, 255);
            addAwakeListItemCmd.Parameters["@nvarchar3"].Value = userNode.Attributes["LoginName"].Value;

            if (!bool.Parse(userNode.Attributes["IsDomainGroup"].Value))
            {
              addAwakeListItemCmd.Parameters.Add("@nvarchar4", SqlDbType.NVarChar, 255);
              addAwakeListItemCmd.Parameters["@nvarchar4"].Value = userNode.Attributes["Email"].Value;
            }

            addAwakeListItemCmd.Parameters.Add("@bit2", SqlDbType.Bit);
            addAwakeListItemCmd.Parameters["@bit2"].Value = bool.FalseString;
            addAwakeListItemCmd.Parameters.Add("@bit3", SqlDbType.Bit);
            addAwakeListItemCmd.Parameters["@bit3"].Value = false;
            addAwakeListItemCmd.Parameters.Add("@bit4", SqlDbType.Bit);
            addAwakeListItemCmd.Parameters["@bit4"].Value = true;
            addAwakeListItemCmd.Parameters.Add("@AddNamespace", SqlDbType.Bit);
            addAwakeListItemCmd.Parameters["@AddNameSpace"].Value = true;

            // Open database connection and add user
            bUsedSql = true;
            // bUsedSql is set before the connection opens, so it is true even when the SQL route
            // fails.
            try
            {
              int userId = -1;
              sqlConn.Open();
              try
              {
                // bFailedInDangerZone goes true just before the first database write and back to
                // false only after the list item is also written, so a caller that sees true knows
                // the UserInfo row may exist without its list item.
                bFailedInDangerZone = true;
                addUserCmd.ExecuteNonQuery();
                // The stored procedure's user ID output is read here; a negative value is treated
                // as failure.
                userId = (int)uidOut.Value;

                if (userId < 0)
                {
                  throw new Exception();
                }
              }
              catch (Exception)
              {
                throw new Exception("Failed to add user to UserInfo table");
              }

              // The new list item gets the user ID as its ID so the user information list item and
              // the UserInfo row share the same number.
              addAwakeListItemCmd.Parameters.Add("tp_ID", SqlDbType.Int);
              addAwakeListItemCmd.Parameters["tp_ID"].Value = userId;

              // Since the awake list item is added last for the proc_AddListItem() MUST have the tp_ID parameter
              // proc_UpdateListItem() cannot have the tp_id;
              // The primary key in the database for the list item table is the tp_ID and tp_Version
              // and when we call the update it fails since the UI object for SPUser does not set the 
              // tp_Version on a newer schema  (in WSS2007)
              try
              {
                addAwakeListItemCmd.ExecuteNonQuery();
              }
              catch
              {
                // If the proc_AddListItem() fails, it may because of the tp_ID field being passed in the paraneters
                // We can grab the ID back;
                try
                {
                  // Fallback: the same command is sent to proc_UpdateListItem with the user ID as
                  // ItemId, after removing tp_ID and @AddNameSpace.
                  addAwakeListItemCmd.CommandText = "proc_UpdateListItem";
                  addAwakeListItemCmd.Parameters.Remove(addAwakeListItemCmd.Parameters["tp_ID"]);
                  addAwakeListItemCmd.Parameters.Remove(addAwakeListItemCmd.Parameters["@AddNameSpace"]);
                  addAwakeListItemCmd.Parameters["@ItemId"].Value = userId;
                  addAwakeListItemCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                  throw new Exception("Failed to add user to the site's UserInfo list: " + e.Message);
                }
              }
              ///////////////////////////////////////////////////////////////
              //End of danger Zone
              bFailedInDangerZone = false;
            }
            finally
            {
              // The connection is closed whether the writes succeed or fail.
              sqlConn.Close();
            }
          }
          else
          {
            // If we can't use Sql, bubble the exception back up, we are done.
            throw ex;
          }
        }

        // Update the properties in UserInfo that were passed in
        // Some of these can't be updated directly via SQL, hence we
        // must go through the Object model here
        // THIS HAS BECOME THE NEW DEFAULT PATH ON OUR UPDATES BECAUSE WE CAN'T ADD VIA SP_USERINFO STORED PROC ANYMORE.
        if (userNode.ChildNodes[0] != null)
        {
          // The first child element holds the extra user-info fields as attributes; only names in
          // SqlAddUserIncludedFields that also exist on the list item are copied.
          XmlNode userInfoNode = userNode.ChildNodes[0];
          SPListItem userInfoListItem = null;
          ctx.Web.SiteUserInfoList.Update(); // this fixes an apparant caching issue that can occur on some environments. 
          // The item is found by a linear scan comparing its Name field to the login, so the work
          // grows with the number of entries in the user information list.
          foreach (SPListItem aUserItem in ctx.Web.SiteUserInfoList.Items)
          {
            if (aUserItem["Name"].ToString() == userNode.Attributes["LoginName"].Value)
            {
              userInfoListItem = aUserItem;
              break;
            }
          }

          if (userInfoListItem == null)
          {
            // Several warnings are joined with " | ".
            if (sWarnings == null) { sWarnings = ""; }
            else { sWarnings += " | "; }
            sWarnings += "Failed to locate new user in UserInfo list. Some user info may be lost.";
          }
          else
          {

            foreach (string fieldName in SqlAddUserIncludedFields)
            {
              if (userInfoListItem.Fields.ContainsField(fieldName) && userInfoNode.Attributes[fieldName] != null)
              {
                // Values go through CastStringToFieldType, so DateTime and User fields receive
                // typed values and other types receive the text.
                userInfoListItem[fieldName] = CastStringToFieldType(ctx, userInfoNode.Attributes[fieldName].Value,
                   userInfoListItem.Fields.GetFieldByInternalName(fieldName), sCurrentUser);
              }
            }

            userInfoListItem.Update();
          }

        }
        // The returned XML is read back from the site users after all writes; a user that cannot
        // be found there throws and the message goes to sErrors.
        return ctx.Web.SiteUsers[userNode.Attributes["LoginName"].Value].Xml;
      }
      catch (Exception e)
      {
        sErrors = "SqlAddUser failed: " + e.Message;
        return null;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } // ---  end of SqlAddUser

    private byte[] StringToSid(string Sid)
    {
      // Returns the binary form of a string SID, or null when the conversion fails or throws.
      IntPtr pSid = new System.IntPtr();

      int sidLength = -1;
      try
      {
        if (ConvertStringSidToSid(Sid, ref pSid))
        {
          // GetLengthSid gives the exact size, so the managed array holds the whole SID and
          // nothing more.
          sidLength = GetLengthSid(pSid);
          byte[] SidBytes = new byte[sidLength];
          System.Runtime.InteropServices.Marshal.Copy(pSid, SidBytes, 0, sidLength); //copies bytes from the unmanaged memory pointer to the managed byte array.

          return SidBytes;
        }
        else
        {
          return null;
        }
      }
      catch
      {
        return null;
      }
    }

    private byte[] GetUserContentTypeID(SiteContext ctx, SqlConnection connection, string ContentTypeName)
    {
      try
      {
        // Reads the content type ID of a named user content type of this site from the
        // ContentTypes table; the connection is opened only if it is not already open, and closed
        // only if it was opened here.
        SqlCommand selectCmd = new SqlCommand();
        selectCmd.Connection = connection;
        selectCmd.CommandText = "select ContentTypeID from ContentTypes where SiteId = @SiteId and ResourceDir = @ResourceDir";
        selectCmd.Parameters.AddWithValue("@SiteId", ctx.Site.ID);
        selectCmd.Parameters.AddWithValue("@ResourceDir", ContentTypeName);

        bool closedBeforeDone = false;
        if (connection.State != ConnectionState.Open)
        {
          connection.Open();
          closedBeforeDone = true;
        }

        object id = selectCmd.ExecuteScalar();

        if (closedBeforeDone)
        {
          connection.Close();
        }

        try
        {
          // No matching row gives null, and a value that is not binary fails the cast and also
          // returns null; SqlAddUser treats null as fatal for domain groups.
          byte[] returnId = (byte[])id;
          return returnId;
        }
        catch
        {
          return null;
        }
      }
      catch (Exception e)
      {
        throw new Exception("Failed to fetch ContentType ID: " + e.Message);
      }
    } // --- end of GetUserContentTypeID

    public string SqlGetUser(string sSiteURL, string sWebID, string sLoginName)
    {
      StringBuilder sb = new StringBuilder();
      XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));

      // The context is created outside the try, so a failure to open the site propagates directly
      // to the caller.
      SiteContext ctx = new SiteContext(sSiteURL, sWebID);
      try
      {
      SPUser user = ctx.Web.SiteUsers[sLoginName];

      // The User element's attribute names match those SqlAddUser reads from its input, and the
      // UserInfoListItem child becomes the first child SqlAddUser copies fields from.
      writer.WriteStartElement("User");
      writer.WriteAttributeString("ID", user.ID.ToString());
      writer.WriteAttributeString("Name", user.Name);
      writer.WriteAttributeString("LoginName", user.LoginName);
      writer.WriteAttributeString("Email", user.Email);
      writer.WriteAttributeString("Notes", user.Notes);
      writer.WriteAttributeString("IsDomainGroup", user.IsDomainGroup.ToString());
      writer.WriteAttributeString("IsSiteAdmin", user.IsSiteAdmin.ToString());

      System.Text.UnicodeEncoding unicodeEncoder = new System.Text.UnicodeEncoding();

      writer.WriteAttributeString("Sid", user.Sid);
      // The binary token is decoded as UTF-16 text so it fits into an XML attribute; SqlAddUser
      // encodes it back the same way.
      writer.WriteAttributeString("UserToken", unicodeEncoder.GetString(user.UserToken.BinaryToken));

      SPList siteUsersList = ctx.Web.SiteUserInfoList;

      SPListItem userInfoItem = null;

      // The Name field has to be compared through ToString().
      foreach (SPListItem item in siteUsersList.Items)
      {
        item["Name"].ToString();
        if (item["Name"].ToString() == user.LoginName)
        {
          userInfoItem = item;
          break;
        }
      }

      if (userInfoItem != null)
      {
        writer.WriteStartElement("UserInfoListItem");
        foreach (SPField f in userInfoItem.Fields)
        {
          if (userInfoItem[f.Id] != null)
          {

            // Each non-null field is written as an attribute named by the field's internal name,
            // with the value's ToString form.
            writer.WriteAttributeString(f.InternalName, userInfoItem[f.Id].ToString());
          }
        }
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
      writer.Flush();
      return sb.ToString();
      }
      finally
      {
        ctx.Close();
      }
    } // --- end of SqlGetUser



    //
    // User Profile Methods
    //
    public string GetUserProfile(string sSiteURL, string sWebID, string sLoginName, out string sErrors)
    {
      // Writes a UserProfile element with one child per profile property that has values, each
      // value as a Value element; properties without values are left out. Errors come back in
      // sErrors with a null result.
      SiteContext ctx = null;
      sErrors = null;
      try
      {

        ctx = new SiteContext(sSiteURL, sWebID);
        UserProfileManager profileManager = new UserProfileManager(Microsoft.Office.Server.ServerContext.GetContext(ctx.Site));
        UserProfile profile = profileManager.GetUserProfile(sLoginName);
        
        StringBuilder sb = new StringBuilder();
        XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));

        writer.WriteStartElement("UserProfile");
        foreach (Microsoft.Office.Server.UserProfiles.Property prop in profile.ProfileManager.Properties)
        {
          if (profile[prop.Name] != null)
          {
            UserProfileValueCollection value = profile[prop.Name];
            if (value.Count > 0)
            {
              writer.WriteStartElement(prop.Name);
              foreach (object values in value)
              {
                writer.WriteElementString("Value", values.ToString());
              }
              writer.WriteEndElement();
            }
          }
        }

        writer.WriteEndElement();	
        writer.Flush();

        return sb.ToString();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return null;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetUserProfileProperties(string sSiteURL, string sWebID, string sLoginName, string sPropertyXml, bool bCreateIfNotFound, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        // Each child of the root is a property named by its element name, and each of its children
        // is one value; a known property's values are replaced in full, unknown names are skipped
        // and all changes are committed once at the end.
        XmlDocument xDoc = new XmlDocument();
        xDoc.XmlResolver = null;
        xDoc.LoadXml(sPropertyXml);
        XmlNode root = xDoc.DocumentElement;
        
        ctx = new SiteContext(sSiteURL, sWebID);
        UserProfileManager profileManager = new UserProfileManager(Microsoft.Office.Server.ServerContext.GetContext(ctx.Site));
        
        UserProfile profile = null;
        try
        {
          profile = profileManager.GetUserProfile(sLoginName);
        }
        catch (Exception e)
        {
          // A missing profile is created only when bCreateIfNotFound is set; otherwise profile
          // stays null and the loop below fails with the error in sErrors. Other lookup errors are
          // swallowed the same way.
          if (e is Microsoft.Office.Server.UserProfiles.UserNotFoundException)
          {
            if (bCreateIfNotFound)
            {
              profile = profileManager.CreateUserProfile(sLoginName);
            }
          }
        }

        foreach (XmlNode property in root.ChildNodes)
        {
          Microsoft.Office.Server.UserProfiles.Property prop = profile.ProfileManager.Properties.GetPropertyByName(property.Name);
          if (prop != null)
          {
            // Values are cleared before the new ones are added, so a property element with no
            // children empties that property.
            profile[property.Name].Clear();
            foreach (XmlNode value in property.ChildNodes)
            {
              string val = value.InnerText;
              profile[property.Name].Add(CastToUserProfileValue(val, prop.Type));
            }
          }
        }

        profile.Commit();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    private object CastToUserProfileValue(string value, string type)
    {
      // Converts value text by the profile property's type name: "date" and "datenoyear" become
      // DateTime, "unique identifier" becomes a Guid, and every other type stays a string.
      switch (type)
      {
        case "datenoyear":
          return DateTime.Parse(value);
        case "date":
          return DateTime.Parse(value);
        case "unique identifier":
          return new Guid(value);
      }
      return value;
    }

    //
    // Audience Methods
    //

    public string GetAudienceCollection(string sSiteURL, string sWebID, out string sErrors)
    {
      // Writes all audiences of the site's server context into an AudienceCollection element
      // through WriteAudienceXml2007; errors come back in sErrors with a null result.
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        StringBuilder sb = new StringBuilder();
        XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
        writer.WriteStartElement("AudienceCollection");
        ctx = new SiteContext(sSiteURL, sWebID);

        AudienceManager manager = new AudienceManager(Microsoft.Office.Server.ServerContext.GetContext(ctx.Site));
        foreach (Microsoft.Office.Server.Audience.Audience audience in manager.Audiences)
        {
          WriteAudienceXml2007(audience, writer);
        }

        writer.WriteEndElement();
        writer.Flush();

        return sb.ToString();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return null;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    private void WriteAudienceXml2007(Microsoft.Office.Server.Audience.Audience audience, XmlTextWriter writer)
    {
      // Writes one Audience element with its properties and one Rule child per rule;
      // UpdateAudience reads the same attribute names back.
      writer.WriteStartElement("Audience");
      writer.WriteAttributeString("ID", audience.AudienceID.ToString());
      writer.WriteAttributeString("Name", audience.AudienceName);
      writer.WriteAttributeString("Description", audience.AudienceDescription);
      writer.WriteAttributeString("Site", audience.AudienceSite);
      writer.WriteAttributeString("GroupOperation", audience.GroupOperation.ToString());
      writer.WriteAttributeString("Owner", audience.OwnerAccountName);
      writer.WriteAttributeString("MemberShipCount", audience.MemberShipCount.ToString());
      
      if (audience.AudienceRules != null)
      {
        foreach (object o in audience.AudienceRules)
        {
          // The rule list is untyped, so each entry is cast to AudienceRuleComponent.
          Microsoft.Office.Server.Audience.AudienceRuleComponent rule = (Microsoft.Office.Server.Audience.AudienceRuleComponent)o ;
          writer.WriteStartElement("Rule");
          writer.WriteAttributeString("LeftContent", rule.LeftContent);
          writer.WriteAttributeString("Operator", rule.Operator);
          writer.WriteAttributeString("RightContent", rule.RightContent);
          writer.WriteEndElement();
        }
      }

      writer.WriteEndElement();
    }


    public string UpdateAudience(string sSiteURL, string sWebID, string sAudienceXml, bool bCreateIfDoesNotExist, out string sErrors)
    {
      // Finds the audience by the root's Name attribute, creating it when allowed, then overwrites
      // description, group operation, optional owner and the full rule list, commits and returns
      // the audience as stored.
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        XmlDocument xDoc = new XmlDocument();
        xDoc.XmlResolver = null;
        xDoc.LoadXml(sAudienceXml);
        XmlNode root = xDoc.DocumentElement;

        ctx = new SiteContext(sSiteURL, sWebID);
        AudienceManager manager = new AudienceManager(Microsoft.Office.Server.ServerContext.GetContext(ctx.Site));

        Microsoft.Office.Server.Audience.Audience audience = manager.GetAudience(root.Attributes["Name"].Value);
        
        if (audience == null)
        {
          if (bCreateIfDoesNotExist)
          {
            audience = manager.Audiences.Create(root.Attributes["Name"].Value, root.Attributes["Description"].Value);
          }
          else
          {
            throw new Exception("Audience does not exist");
          }
        }
        
        // GroupOperation is required: a missing attribute throws, and text other than the four
        // names throws "Invalid GroupOperation", both reported through sErrors.
        Microsoft.Office.Server.Audience.AudienceGroupOperation groupOp = Microsoft.Office.Server.Audience.AudienceGroupOperation.AUDIENCE_OR_OPERATION;
        switch (root.Attributes["GroupOperation"].Value)
        {
          case "AUDIENCE_AND_OPERATION":
            groupOp = Microsoft.Office.Server.Audience.AudienceGroupOperation.AUDIENCE_AND_OPERATION;
            break;
          case "AUDIENCE_MIX_OPERATION":
            groupOp = Microsoft.Office.Server.Audience.AudienceGroupOperation.AUDIENCE_MIX_OPERATION;
            break;
          case "AUDIENCE_NOGROUP_OPERATION":
            groupOp = Microsoft.Office.Server.Audience.AudienceGroupOperation.AUDIENCE_NOGROUP_OPERATION;
            break;
          case "AUDIENCE_OR_OPERATION":
            groupOp = Microsoft.Office.Server.Audience.AudienceGroupOperation.AUDIENCE_OR_OPERATION;
            break;
          default:
            throw new Exception("Invalid GroupOperation");
        }

        audience.AudienceDescription = root.Attributes["Description"].Value;
        audience.GroupOperation = groupOp;
        if (root.Attributes["Owner"] != null)
        {
          audience.OwnerAccountName = root.Attributes["Owner"].Value;
        }

        // Existing rules are always replaced, never merged with the incoming ones.
        if (audience.AudienceRules == null)
        {
          audience.AudienceRules = new ArrayList();
        }
        else
        {
          audience.AudienceRules.Clear();
        }

        // Every child of the root is read as a rule, and LeftContent, Operator and RightContent
        // are all required.
        foreach (XmlNode ruleNode in root.ChildNodes)
        {
          Microsoft.Office.Server.Audience.AudienceRuleComponent rule = new
            Microsoft.Office.Server.Audience.AudienceRuleComponent();
          rule.LeftContent = ruleNode.Attributes["LeftContent"].Value;
          rule.Operator = ruleNode.Attributes["Operator"].Value;
          rule.RightContent = ruleNode.Attributes["RightContent"].Value;
          audience.AudienceRules.Add(rule);
        }

        audience.Commit();

        // Output the new audience to ensure we write it out with all actual rule operators
        StringBuilder sb = new StringBuilder();
        XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
        // Only the Audience element is returned, without a surrounding collection element.
        WriteAudienceXml2007(audience, writer);
        writer.Flush();
        return sb.ToString();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return null;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void DeleteAudience(string sSiteURL, string sWebID, string sAudienceName, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        // Removes the audience by name; errors come back in sErrors.
        ctx = new SiteContext(sSiteURL, sWebID);
        AudienceManager manager = new AudienceManager(Microsoft.Office.Server.ServerContext.GetContext(ctx.Site));
        manager.Audiences.Remove(sAudienceName);
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    //
    // Area Listing Methods
    //
    public string GetAreaListingAudienceSettings(string sSiteURL, string sWebID, out string sErrors)
    {
      sErrors = null;
      // Always throws with this message; callers must treat any call as a failure.
      throw new Exception("GetAreaListingAudienceSettings is only available on 2003 servers");
    }

    public string GetAreaListingHtmlBlob(string sSiteURL, string sWebID, string sListingId, out string sErrors)
    {
      sErrors = null;
      // Always throws with this message, like GetAreaListingAudienceSettings.
      throw new Exception("GetAreaListingHtmlBlob is only available on 2003 servers");
    }

    //
    // Global Navigation Settings
    //
    public bool GetWebTreeViewEnabled(string sSiteURL, string sWebID, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        // false is returned both when the tree view is off and on error, so sErrors must be
        // checked to tell them apart.
        ctx = new SiteContext(sSiteURL, sWebID);
        return ctx.Web.TreeViewEnabled;
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return false;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetWebTreeViewEnabled(string sSiteURL, string sWebID, bool bValue, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        // Sets the web's tree view flag and saves the web; errors come back in sErrors.
        ctx = new SiteContext(sSiteURL, sWebID);
        ctx.Web.TreeViewEnabled = bValue;
        ctx.Web.Update();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public bool GetWebQuickLaunchEnabled(string sSiteURL, string sWebID, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        // false is returned both when quick launch is off and on error, so sErrors must be
        // checked.
        ctx = new SiteContext(sSiteURL, sWebID);
        return ctx.Web.QuickLaunchEnabled;
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return false;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetWebQuickLaunchEnabled(string sSiteURL, string sWebID, bool bValue, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        // Sets the web's quick launch flag and saves the web; errors come back in sErrors.
        ctx = new SiteContext(sSiteURL, sWebID);
        ctx.Web.QuickLaunchEnabled = bValue;
        ctx.Web.Update();
      }
      catch (Exception e)
      {
        sErrors = e.Message;
        return;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    private static SPUser LookupUser(SPWeb spWeb, string sUserIn, string sUserToFallBackOn)
    {
      // Resolves a user in three steps: the source value with any "ID;#" prefix removed, then
      // sUserToFallBackOn, then the web's current user, which is returned when both others fail.
      // Lookups use the root web's site users, so the whole site collection is searched.
      try
      {
        if (sUserIn == null)
        {
          throw new Exception("Source user was empty");
        }

        string sLogin = StripValuePrefix(sUserIn);
        SPUser spUser = spWeb.Site.RootWeb.SiteUsers[sLogin];
        if (spUser == null)
        {
          throw new Exception("Could not find user: '" + sUserIn + "' in target user collection");
        }
        return spUser;
      }
      catch (Exception)
      {
        try
        {
          SPUser spFallBackUser = spWeb.Site.RootWeb.SiteUsers[sUserToFallBackOn];
          if (spFallBackUser != null)
          {
            return spFallBackUser;
          }
        }
        catch
        { }
        return spWeb.CurrentUser;
      }
    }

    public bool GetWebInheritsNavigation(string sSiteURL, string sWebID, out string sErrors)
    {
      sErrors = null;
      SiteContext ctx = null;
      bool bInherits = false;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        // UseShared tells whether the web uses its parent's shared top navigation; on error false
        // is returned with sErrors set.
        bInherits = ctx.Web.Navigation.UseShared;
      }
      catch (Exception e)
      {
        sErrors = "Failed to retrieve Global Navigation setting: " + e.Message;
        return false;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
      return bInherits;
    }

    public void SetWebInheritsNavigation(string sSiteURL, string sWebID, bool bInherits, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        // Sets whether the web uses its parent's shared top navigation and saves the web.
        ctx.Web.Navigation.UseShared = bInherits;
        ctx.Web.Update();
      }
      catch (Exception e)
      {
        sErrors = "Failed to retrieve Global Navigation setting: " + e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetSiteTheme(string sSiteURL, string sWebID, string sTheme, out string sErrors)
    {
      SiteContext ctx = null;
      sErrors = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        // Applies the named theme to the web and saves it; errors come back in sErrors.
        ctx.Web.ApplyTheme(sTheme);
        ctx.Web.Update();
      }
      catch (Exception e)
      {
        sErrors = "Failed to set site theme: " + e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetListSecurityOption(string sSiteURL, string sWebID, string sListGuid, int iReadSecurity, int iWriteSecurity)
    {
      SiteContext ctx = null;
      try
      {
        // ReadSecurity and WriteSecurity are passed through as the list's numeric item-level
        // settings; a rejected value surfaces as the rethrown exception.
        ctx = new SiteContext(sSiteURL, sWebID);
        SPList spList = ctx.Web.Lists[new Guid(sListGuid)];
        spList.ReadSecurity = iReadSecurity;
        spList.WriteSecurity = iWriteSecurity;
        spList.Update();
      }
      catch (Exception e)
      {
        throw new Exception("SetListSecurity failed: " + e.Message);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    //
    // List item methods
    //
    public string AddListItems(string sSiteURL, string sWebID, string sXml)
    {
      // Passes the batch XML straight to ProcessBatchData and returns its result XML; the whole
      // batch text is included in log messages.
      string sSource = "";
      SiteContext ctx = null;
      try
      {
        sSource = " sSiteURL: " + sSiteURL + "\n sXml: " + sXml;
        ctx = new SiteContext(sSiteURL, sWebID);
        string sResult = ctx.Web.ProcessBatchData(sXml);
        if (FullLogging)
        {
          LogEvent("MLSPServiceMethods.AddListItems() Succeeeded\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
        }
        return sResult;
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.AddListItems() Failed.\n" + sSource + "\nException: " + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public string AddDiscussionItem(string sSiteURL, string sWebID, string sListGUID, string sParentDiscussionGUID, string sDiscussionXml, string[] fileAttachmentNames, byte[][] fileAttachments)
    {
      // Creates a discussion topic when no parent GUID is given, or a reply to the item with that
      // unique ID, fills its fields and attachments from the XML, approves it when the source
      // status is 0, then adds each child of Replies as a reply to the new item. It returns
      // Results XML in the Lists web service format with the item's XML.
      SiteContext ctx = null;
      string sSource = "";
      try
      {
        sSource = string.Format(" sSiteURL: {0}\n sWebID: {1}\n sListGUID: {2}\n sDiscussionXml: {3}\n", sSiteURL, sWebID, sListGUID, sDiscussionXml);
        ctx = new SiteContext(sSiteURL, sWebID);
        SPList spList = ctx.Web.Lists[new Guid(sListGUID)];
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(sDiscussionXml);
        SPListItem oItem = null;
        XmlNode rootNode = xmlDoc.DocumentElement;

        if (sParentDiscussionGUID == null)
        {
          XmlNode titleNode = rootNode.SelectSingleNode("/Discussion/Method/Field[@Name='Title']");
          if (titleNode != null)
          {
            // A new topic needs a Title field; without it oItem stays null and the later metadata
            // or Update call fails into the logged exception.
            oItem = SPUtility.CreateNewDiscussion(spList.Items, titleNode.InnerText);
          }
        }
        else
        {
          SPListItem parentItem = spList.GetItemByUniqueId(new Guid(sParentDiscussionGUID));
          oItem = SPUtility.CreateNewDiscussionReply(parentItem);
        }

        XmlDocument methodDoc = new XmlDocument();
        // The Method element is copied into its own document so the absolute /Method/... paths
        // below and the //Field lookups in UpdateItemMetadata see only this item's fields, not
        // those of nested replies.
        XmlNode methodNode = rootNode["Method"];
        methodNode = methodDoc.ImportNode(methodNode, true);
        methodDoc.AppendChild(methodNode);
        XmlNode moderationStatusNode = methodNode.SelectSingleNode("/Method/Field[@Name='_ModerationStatus']");
        XmlNode moderationCommentsNode = methodNode.SelectSingleNode("/Method/Field[@Name='_ModerationComments']");
        // _ModerationStatus is required and a missing node throws here; the value 0 triggers
        // approval after the item is saved.
        int iModerationStatus = int.Parse(moderationStatusNode.InnerText);
        string sModerationComment = null;
        if (moderationCommentsNode != null)
        {
          sModerationComment = moderationCommentsNode.InnerText;
        }

        if (methodNode != null)
        {
          // Edit-info fields are written from the XML here, so the source author, editor and dates
          // are kept.
          UpdateItemMetadata(spList, oItem, methodDoc, null, ctx, true, false);
        }

        XmlNode attachmentsNode = rootNode["Attachments"];
        // Indices lists positions in the attachment arrays for this item, e.g. "0,2" attaches the
        // first and third file; the arrays are shared by the topic and all its replies. An entry
        // that fails to parse becomes 0, because TryParse sets its output to zero on failure.
        if (fileAttachmentNames.Length > 0 && fileAttachments.Length > 0 && attachmentsNode != null && attachmentsNode.Attributes["Indices"] != null)
        {
          // The name and content arrays must have the same length so each index picks a matching
          // name and content pair.
          if (fileAttachmentNames.Length != fileAttachments.GetLength(0))
          {
            throw new Exception("Invalid number of attachments supplied in fileAttachmentNames, or fileAttachments parameters");
          }

          try
          {
            string sIndices = attachmentsNode.Attributes["Indices"].Value;
            string[] indexStrings = sIndices.Split(new char[] { ',' });
            int[] indices = new int[indexStrings.Length];
            for (int i = 0; i < indexStrings.Length; i++)
            {
              int iIndex = -1;
              int.TryParse(indexStrings[i].Trim(), out iIndex);
              indices[i] = iIndex;
            }

            for (int j = 0; j < indices.Length; j++)
            {
              int iIndex = indices[j];
              oItem.Attachments.Add(fileAttachmentNames[iIndex], fileAttachments[iIndex]);
            }
          }
          catch (Exception e)
          {
            throw new Exception("Error adding attachments: " + e.Message);
          }
        }

        oItem.Update();

        if (iModerationStatus == 0)
        {
          SetModerationStatus(oItem, SPModerationStatusType.Approved, sModerationComment);
        }

        string sErrorCode = "0x00000000";
        XmlNode repliesNode = rootNode["Replies"];
        if (repliesNode != null)
        {
          foreach (XmlNode replyNode in repliesNode.ChildNodes)
          {
            // Each reply is added by a recursive call that opens its own SiteContext and gets the
            // new item's unique ID as parent; the reply's Results string is then parsed.
            string sReplyResult = AddDiscussionItem(sSiteURL, sWebID, sListGUID, oItem.UniqueId.ToString(), replyNode.OuterXml, fileAttachmentNames, fileAttachments);
            XmlDocument replyDoc = new XmlDocument();
            replyDoc.XmlResolver = null;
            replyDoc.LoadXml(sReplyResult);
            XmlNode errorCodeNode = xmlDoc.SelectSingleNode("/Results/Result/ErrorCode");
            if (errorCodeNode != null)
            {
              sErrorCode = errorCodeNode.InnerText;
            }
          }
        }

        if (oItem.Xml == null)
        {
          SPAttachmentCollection attachments = oItem.Attachments;
        }

        // The Results wrapper has a fixed Result ID of "0,New,New" and the item's XML inside it.
        string sResult = "<Results xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><Result ID=\"0,New,New\"><ErrorCode>" + sErrorCode + "</ErrorCode><ID/>" + oItem.Xml + "</Result></Results>";

        if (FullLogging)
        {
          LogEvent("MLSPServiceMethods.AddDiscussionItem() Succeeeded\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
        }

        return sResult;
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.AddDiscussionItem() Failed: " + ex.Message + "\n" + sSource + "\n\n" + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } // ---  end of AddDiscussionItem()

    public string AddSurveyItem(string sSiteURL, string sWebID, string sListGUID, string sSurveyXml, int iExistingIDToUpdate)
    {
      // Adds a survey response, or updates the response with ID iExistingIDToUpdate when that is
      // nonzero, from SurveyItem XML; returns "Success" or the exception message itself.
      SiteContext ctx = null;
      SPList spList = null;
      SPListItem oItem = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        Guid listId = new Guid(sListGUID);
        spList = ctx.Web.Lists[listId];
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(sSurveyXml);
        XmlNode surveyNode = xmlDoc.SelectSingleNode("//SurveyItem");
        string sAuthor = surveyNode.Attributes["Author"].Value;
        if (sAuthor.Length > 0)
        {
          int iPrefixEnd = sAuthor.IndexOf(";#");
          if (iPrefixEnd >= 0)
          {
            sAuthor = sAuthor.Substring(iPrefixEnd + 2);
          }
        }

        bool bAllowMultiResponses = spList.AllowMultiResponses;
        // Multiple responses are allowed while the item is written so the same author can have
        // another response; the original setting is assigned back after the save.
        spList.AllowMultiResponses = true;
        spList.Update();

        if (iExistingIDToUpdate == 0)
        {
          oItem = spList.Items.Add();
        }
        else
        {
          oItem = spList.GetItemById(iExistingIDToUpdate);
        }

        // The stripped author is the fallback user for User fields, and user fields are cleared
        // before the XML values are applied.
        UpdateItemMetadata(spList, oItem, xmlDoc, sAuthor, ctx, true, true);
        oItem.Update();

        spList.AllowMultiResponses = bAllowMultiResponses;
        spList.Update();

        return "Success";
      }
      catch (Exception e)
      {
        return e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); ctx = null; }
        spList = null;
        oItem = null;
        GC.Collect();
      }
    } // ---  end of AddSurveyItem()

    //
    // Web part methods
    //
    public string AddWebPart(string sSiteURL, string sWebID, string sPageUrl, string sWebPartXml, string sZoneId, ref string sErrors)
    {
      // Imports web part XML into the page's shared web part manager, adds it to sZoneId at the
      // part's own ZoneIndex and returns its storage key as an upper-case GUID in braces; on
      // failure it returns null with sErrors set.
      SiteContext ctx = null;
      SPLimitedWebPartManager mgr = null;
      string sStorageKey = null;
      try
      {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(sWebPartXml);
        XmlReader reader = new XmlNodeReader(xmlDoc.DocumentElement);

        ctx = new SiteContext(sSiteURL, sWebID);
        mgr = ctx.Web.GetLimitedWebPartManager(sPageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);

        string sImportErrors = "";
        System.Web.UI.WebControls.WebParts.WebPart webPart = mgr.ImportWebPart(reader, out sImportErrors);
        // ImportWebPart reports problems through its out string, and any non-null value is treated
        // as a failure.
        if (sImportErrors != null)
        {
          throw new Exception(sImportErrors);
        }

        mgr.AddWebPart(webPart, sZoneId, webPart.ZoneIndex);
        sStorageKey = mgr.GetStorageKey(webPart).ToString("B").ToUpper();
      }
      catch (Exception e)
      {
        sErrors = "AddWebPart failed: " + e.Message;
      }
      finally
      {
        if (mgr != null)
        {
          // The manager holds its own SPWeb, which is disposed here together with the manager.
          mgr.Web.Dispose();
          mgr.Dispose();
        }
        if (ctx != null) { ctx.Close(); }
      }
      return sStorageKey;
    }

    public void DeleteAllWebParts(string sSiteURL, string sWebID, string sPageUrl, string readonlyWebPartTypes, ref string sErrors)
    {
      // Deletes web parts from the page's shared collection except those whose type is listed in
      // readonlyWebPartTypes, those in the MeetingSummary or MeetingNavigator zones, and list view
      // parts whose view is visible or has a title.
      SiteContext ctx = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        SPWebPartCollection webParts = ctx.Web.GetWebPartCollection(sPageUrl, Storage.Shared);

        // readonlyWebPartTypes is a ';' separated list of type names
        ArrayList readonlyTypes = new ArrayList();
        int iStart = 0;
        // Splits on ';': "A;B" gives A and B, a trailing ';' adds nothing, "A;;B" also includes an
        // empty name, and an empty string gives no names.
        while (iStart < readonlyWebPartTypes.Length)
        {
          int iEnd = readonlyWebPartTypes.IndexOf(';', iStart);
          if (iEnd < 0)
          {
            iEnd = readonlyWebPartTypes.Length;
          }
          readonlyTypes.Add(readonlyWebPartTypes.Substring(iStart, iEnd - iStart));
          iStart = iEnd + 1;
        }

        ArrayList keysToDelete = new ArrayList();
        foreach (Microsoft.SharePoint.WebPartPages.WebPart webPart in webParts)
        {
          // Names are compared with the full type name from GetType().ToString(), so the list must
          // use namespace-qualified type names.
          if (!readonlyTypes.Contains(webPart.GetType().ToString()) && webPart.ZoneID != "MeetingSummary" && webPart.ZoneID != "MeetingNavigator")
          {
            if (webPart is ListViewWebPart)
            {
              try
              {
                // The list view part's storage key is used as its view ID; a hidden untitled view
                // marks the part for deletion, and a failed view lookup also leaves it marked.
                SPView view = ctx.Web.Lists[new Guid(((ListViewWebPart)webPart).ListName)].Views[webPart.StorageKey];
                if (!view.Hidden || (view.Title != null && view.Title != ""))
                {
                  continue;
                }
              }
              catch
              { }
            }
            keysToDelete.Add(webPart.StorageKey);
          }
        }

        // Keys are collected first and deleted afterwards so the collection is not changed while
        // it is being enumerated.
        foreach (object key in keysToDelete)
        {
          webParts.Delete((Guid)key);
        }
      }
      catch (Exception e)
      {
        sErrors = "DeleteAllWebParts failed: " + e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void SetWebPartIsIncludedFilter(string sSiteURL, string sWebID, string sPageUrl, string sWebPartID, string sIsIncludedFilterValue, out string sErrors)
    {
      sErrors = null;
      SiteContext ctx = null;
      try
      {
        // Writes the same value to both IsIncludedFilter and AuthorizationFilter of the part with
        // that storage key and saves it through the manager.
        ctx = new SiteContext(sSiteURL, sWebID);
        SPLimitedWebPartManager mgr = ctx.Web.GetLimitedWebPartManager(sPageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
        Microsoft.SharePoint.WebPartPages.WebPart webPart = (Microsoft.SharePoint.WebPartPages.WebPart)mgr.WebParts[new Guid(sWebPartID)];
        webPart.IsIncludedFilter = sIsIncludedFilterValue;
        webPart.AuthorizationFilter = sIsIncludedFilterValue;
        mgr.SaveChanges(webPart);
      }
      catch (Exception e)
      {
        sErrors = "Failed to set web part IsIncludedFilter value: " + e.Message;
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    //
    // Publishing navigation methods
    //
    public void IncludeSiteInParentSiteNavigation(string sSiteURL, string sWebID, bool bIncludeSite)
    {
      SiteContext ctx = null;
      try
      {
        // Sets both current and global navigation inclusion to bIncludeSite and saves the
        // publishing web only when at least one of them changed.
        ctx = new SiteContext(sSiteURL, sWebID);
        PublishingWeb pubWeb = PublishingWeb.GetPublishingWeb(ctx.Web);
        bool bChanged = false;
        if (pubWeb.IncludeInCurrentNavigation != bIncludeSite)
        {
          pubWeb.IncludeInCurrentNavigation = bIncludeSite;
          bChanged = true;
        }
        if (pubWeb.IncludeInGlobalNavigation != bIncludeSite)
        {
          pubWeb.IncludeInGlobalNavigation = bIncludeSite;
          bChanged = true;
        }
        if (bChanged)
        {
          pubWeb.Update();
        }
      }
      catch (Exception e)
      {
        throw new Exception("IncludeSubsitesInSiteNavigation failed: " + e.Message);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void IncludeSubSitesInSiteNavigation(string sSiteURL, string sWebID, bool bIncludeSites)
    {
      SiteContext ctx = null;
      try
      {
        // The publishing web is saved only when the subsite navigation setting actually changes.
        ctx = new SiteContext(sSiteURL, sWebID);
        PublishingWeb pubWeb = PublishingWeb.GetPublishingWeb(ctx.Web);
        if (pubWeb.IncludeSubSitesInNavigation != bIncludeSites)
        {
          pubWeb.IncludeSubSitesInNavigation = bIncludeSites;
          pubWeb.Update();
        }
      }
      catch (Exception e)
      {
        throw new Exception("IncludeSubsitesInSiteNavigation failed: " + e.Message);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    public void IncrimentDocLibIDs(string sSiteURL, string sWebID, string sDocLibId, int IncCount, string sTempFileName)
    {
      SiteContext ctx = null;
      try
      {
        // Advances the library's item ID counter by IncCount: each round adds an empty file named
        // sTempFileName at the root folder and deletes it, consuming one ID; for example IncCount
        // 3 with next ID 5 leaves next ID 8.
        ctx = new SiteContext(sSiteURL, sWebID);
        Guid listId = new Guid(sDocLibId);
        SPList spList = ctx.Web.Lists[listId];
        SPFileCollection files = spList.RootFolder.Files;
        for (int i = 0; i < IncCount; i++)
        {
          SPFile tempFile = files.Add(sTempFileName, new byte[0]);
          files.Delete(tempFile.Url);
        }
      }
      catch (Exception e)
      {
        throw new Exception("IncrimentDocLibIDs failed: " + e.Message);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    }

    private void UpdateItemMetadata(SPList spList, SPListItem spListItem, XmlDocument xmlDoc, string sCurrentUser, SiteContext ctx, bool bUpdateEditInfoFields, bool bInitializeUsersFieldsWithNull)
    {
      // Copies each list field's value from a Field node whose Name attribute is the field's
      // internal name into the item without saving it; the caller saves. All fields are tried,
      // per-field errors are collected, and one exception listing every error is thrown at the
      // end.
      string sErrors = string.Empty;
      foreach (SPField field in spList.Fields)
      {
        try
        {
          bool bIsEditInfoField = field.InternalName == "Author" || field.InternalName == "Editor" || field.InternalName == "Created" || field.InternalName == "Modified" || field.InternalName == "DiscussionLastUpdated";
          bool bIsContentTypeField = field.InternalName == "ContentType" || field.InternalName == "ContentTypeId" || field.InternalName == "PublishingPageLayout";
          bool bIsSpecialField = field.InternalName == "InstanceID" || field.InternalName == "NameOverloaded" || field.InternalName == "_EmailInsertsFrom" || field.InternalName == "_EmailInsertsSubject";

          // A field is written when it is writable and not of type Attachments, when it is an
          // edit-info field and bUpdateEditInfoFields is set, or when it is one of the content
          // type or special fields, even if those are read-only.
          if ((!field.ReadOnlyField && field.TypeAsString != "Attachments") || (bIsEditInfoField && bUpdateEditInfoFields) || bIsContentTypeField || bIsSpecialField)
          {
            // User fields are cleared first, so with bInitializeUsersFieldsWithNull a User field
            // missing from the XML ends up empty.
            if (bInitializeUsersFieldsWithNull && field.TypeAsString == "User")
            {
              spListItem[field.InternalName] = null;
            }

            XmlNode fieldNode = xmlDoc.SelectSingleNode("//Field[@Name='" + field.InternalName + "']");
            if (fieldNode != null)
            {
              try
              {
                spListItem[field.InternalName] = CastStringToFieldType(ctx, fieldNode.InnerText, field, sCurrentUser);
              }
              catch (Exception e)
              {
                // The source text is added to the message so the collected error shows which value
                // failed to convert.
                throw new Exception("Source Value: " + fieldNode.InnerText + ", Exception: " + e.Message);
              }
            }
          }
        }
        catch (Exception ex)
        {
          sErrors += "Error setting field data: Target Field Name: " + field.InternalName + ", Target Type: " + field.TypeAsString + ", " + ex.Message + "\n";
        }
      }

      if (sErrors != string.Empty)
      {
        throw new Exception(sErrors);
      }
    }

    private object CastStringToFieldType(SiteContext ctx, string value, SPField field, string sCurrentUser)
    {
      // Text and unrecognised types pass through as strings; DateTime drops a trailing Z and
      // parses in the server's culture, keeping the clock time as written; User resolves through
      // LookupUser with sCurrentUser as fallback.
      object oValue = null;
      switch (field.TypeAsString)
      {
        case "Text":
          oValue = value;
          break;
        case "DateTime":
          string sDate = value;
          if (sDate.EndsWith("Z"))
          {
            sDate = sDate.Substring(0, sDate.Length - 1);
          }
          oValue = DateTime.Parse(sDate);
          break;
        case "User":
          oValue = LookupUser(ctx.Web, value, sCurrentUser);
          break;
        default:
          oValue = value;
          break;
      }
      return oValue;
    }

    public string AddListItem(string sSiteURL, string sWebID, string sXml, string sListGUID, int iRowsToSkip, int iExistingItemIDToUpdate, int iAttachmentCount, string[] fileAttachmentNames, byte[][] fileAttachments, string sCurrentUser)
    {
      // Adds or updates a list item from field XML, optionally consuming iRowsToSkip IDs first so
      // the new item gets the source ID, replaces same-named attachments and approves the item
      // when the list is moderated and the source status is 0; returns Results XML in the Lists
      // web service format.
      SiteContext ctx = null;
      string sSource = "";
      try
      {
        sSource = string.Format(" sSiteURL: {0}\n sXml: {1}\n sListGUID: {2}\n iRowsToSkip: {3}\n iAttachmentCount: {4}\n", sSiteURL, sXml, sListGUID, iRowsToSkip, iAttachmentCount);
        ctx = new SiteContext(sSiteURL, sWebID);
        SPList spList = ctx.Web.Lists[new Guid(sListGUID)];
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(sXml);

        // burn item IDs so the new item gets the same ID as the source
        for (int i = 0; i < iRowsToSkip; i++)
        {
          // Each skipped row is a real item saved and then deleted, consuming one ID; for example
          // next ID 10 with iRowsToSkip 2 gives the new item ID 12.
          SPListItem skipItem = spList.Items.Add();
          skipItem.Update();
          skipItem.ListItems.DeleteItemById(skipItem.ID);
        }

        SPListItem oItem = null;
        if (iExistingItemIDToUpdate == 0)
        {
          // A FileRef field places the item in a folder: the part before the last '/' is taken,
          // e.g. "/Lists/Tasks/Sub/5_.000" gives "/Lists/Tasks/Sub", and trailing slashes are then
          // trimmed.
          XmlNode fileRefNode = xmlDoc.DocumentElement.SelectSingleNode(".//Field[@Name=\"FileRef\"]");
          if (fileRefNode == null)
          {
            oItem = spList.Items.Add();
          }
          else
          {
            string sFolderUrl = fileRefNode.InnerText;
            sFolderUrl = sFolderUrl.Substring(0, sFolderUrl.LastIndexOf("/"));
            while (sFolderUrl.EndsWith("/"))
            {
              sFolderUrl = sFolderUrl.Substring(0, sFolderUrl.Length - 1);
            }
            oItem = spList.Items.Add(sFolderUrl, SPFileSystemObjectType.File);
          }
        }
        else
        {
          oItem = spList.Items.GetItemById(iExistingItemIDToUpdate);
        }

        UpdateItemMetadata(spList, oItem, xmlDoc, sCurrentUser, ctx, true, false);

        if (iAttachmentCount > 0)
        {
          // Both arrays must have exactly iAttachmentCount entries, matched by position.
          if (fileAttachmentNames.Length != iAttachmentCount || fileAttachments.Length != iAttachmentCount)
          {
            throw new Exception("Invalid number of attachments supplied in fileAttachmentNames, or fileAttachments parameters");
          }

          try
          {
            for (int i = 0; i < iAttachmentCount; i++)
            {
              // An existing attachment with the same name is deleted first so the new content
              // replaces it instead of failing on a duplicate name.
              foreach (string sAttachmentName in oItem.Attachments)
              {
                if (sAttachmentName == fileAttachmentNames[i])
                {
                  oItem.Attachments.Delete(fileAttachmentNames[i]);
                  break;
                }
              }
              oItem.Attachments.Add(fileAttachmentNames[i], fileAttachments[i]);
            }
          }
          catch (Exception e)
          {
            throw new Exception("Error adding attachments: " + e.Message);
          }
        }

        oItem.Update();

        if (oItem.Xml == null)
        {
          SPAttachmentCollection attachments = oItem.Attachments;
        }

        string sResult = "<Results xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><Result ID=\"0,New,New\"><ErrorCode>0x00000000</ErrorCode><ID/>" + oItem.Xml + "</Result></Results>";

        if (spList.EnableModeration)
        {
          XmlNode moderationStatusNode = xmlDoc.SelectSingleNode("//Field[@Name='_ModerationStatus']");
          XmlNode moderationCommentsNode = xmlDoc.SelectSingleNode("//Field[@Name='_ModerationComments']");
          string sModerationComment = "";
          if (moderationCommentsNode != null)
          {
            sModerationComment = moderationCommentsNode.InnerText;
          }

          // _ModerationStatus must be present when the list is moderated; "0" approves the item
          // with versioning and minor versions switched off so no extra version is added.
          if (moderationStatusNode.InnerText == "0")
          {
            bool bEnableVersioning = spList.EnableVersioning;
            bool bEnableMinorVersions = spList.EnableMinorVersions;
            spList.EnableMinorVersions = false;
            spList.EnableVersioning = false;
            spList.Update();
            SetModerationStatus(oItem, SPModerationStatusType.Approved, sModerationComment);
            spList.EnableMinorVersions = bEnableMinorVersions;
            spList.EnableVersioning = bEnableVersioning;
            spList.Update();
          }
        }

        if (FullLogging)
        {
          LogEvent("MLSPServiceMethods.AddListItem() Succeeeded\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
        }

        return sResult;
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.AddListItems() Failed: " + ex.Message + "\n" + sSource + "\n\n" + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } // ---  end of AddListItem()

    private static string StripValuePrefix(string strValue)
    {
      int iIndex = strValue.IndexOf(";#");
      if (iIndex > 0)
      {
        return strValue.Substring(iIndex + 2);
      }
      return strValue;
    }

    //
    // Alert methods
    //
    public string GetAlertCollection(string sSiteURL, string sWebID)
    {
      // Writes every alert of the web that has a user into AlertCollection XML, including a
      // PropertyBag and, when filterindex is "4", the query and title of the alert's view;
      // AddAlerts reads the same format.
      SiteContext ctx = null;
      SPAlertCollection alerts = null;
      StringBuilder sb = new StringBuilder();
      XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
      writer.WriteStartElement("AlertCollection");
      SPView view = null;
      try
      {
        // Both arguments are sWebID, so callers must pass the web's URL in sWebID; SiteContext
        // opens by URL and does not use its second argument.
        ctx = new SiteContext(sWebID, sWebID);
        if (ctx.Web.Alerts == null)
        {
          return null;
        }

        alerts = ctx.Web.Alerts;
        foreach (SPAlert alert in alerts)
        {
          // Alerts without a user are skipped.
          if (alert.User != null && !alert.Status.Equals(null))
          {
            writer.WriteStartElement("Alert");
            writer.WriteAttributeString("Title", alert.Title);
            writer.WriteAttributeString("ID", alert.ID.ToString());
            writer.WriteAttributeString("User", alert.User.LoginName);
            writer.WriteAttributeString("AlertType", alert.AlertType.ToString());
            writer.WriteAttributeString("ListID", alert.ListID.ToString());
            writer.WriteAttributeString("AlertFrequency", alert.AlertFrequency.ToString());

            if (alert.AlertType == SPAlertType.Item && alert.Item != null)
            {
              if (alert.Item != null && alert.Item.File != null)
              {
                writer.WriteAttributeString("LinkFilename", alert.Item.File.Name);
              }
              writer.WriteAttributeString("ItemIntID", alert.Item.ID.ToString());
            }

            writer.WriteAttributeString("EventType", alert.EventType.ToString());
            writer.WriteAttributeString("Status", alert.Status.ToString());

            if (alert.AlertTemplate != null)
            {
              writer.WriteAttributeString("AlertTemplate", alert.AlertTemplate.Id.ToString());
            }
            else
            {
              writer.WriteAttributeString("AlertTemplate", "");
            }

            writer.WriteAttributeString("AlwaysNotify", alert.AlwaysNotify.ToString());

            if (alert.AlertFrequency != SPAlertFrequency.Immediate)
            {
              writer.WriteAttributeString("AlertTime", alert.AlertTime.ToString());
            }

            try
            {
              // MatchId is read in its own try block, so an alert whose MatchId throws is still
              // written, just without that attribute.
              writer.WriteAttributeString("MatchId", alert.MatchId.ToString());
            }
            catch (Exception)
            { }

            writer.WriteAttributeString("DynamicRecipient", alert.DynamicRecipient);
            // AlertVersion V3 tells AddAlerts to restore the full set of status, time, filter and
            // property values from this element.
            writer.WriteAttributeString("AlertVersion", "V3");
            writer.WriteElementString("Filter", alert.Filter);

            if (alert.Properties != null)
            {
              writer.WriteStartElement("PropertyBag");
              writer.WriteAttributeString("viewid", alert.Properties["viewid"]);
              writer.WriteAttributeString("filterindex", alert.Properties["filterindex"]);
              writer.WriteAttributeString("eventtypeindex", alert.Properties["eventtypeindex"]);
              writer.WriteAttributeString("dispformurl", alert.Properties["dispformurl"]);
              writer.WriteAttributeString("siteurl", alert.Properties["siteurl"]);
              writer.WriteEndElement();

              // When filterindex is "4" and a viewid is present, the view's query and title are
              // exported; an invalid view ID is logged and the rest of the alert is still written.
              if (alert.Properties["filterindex"] == "4" && alert.Properties["viewid"] != null)
              {
                try
                {
                  Guid viewId = new Guid(alert.Properties["viewid"].ToString());
                  view = ctx.Web.Lists[alert.ListID].Views[viewId];
                  writer.WriteElementString("ViewQuery", view.Query);
                  writer.WriteElementString("ViewName", view.Title);
                }
                catch (Exception)
                {
                  string sViewMsg = "MLSPServiceMethods.GetAlertsCollection() Error: The viewid associated with alert: " + alert.Title + "was invalid. \n\t View information not collected";
                  LogEvent(sViewMsg, System.Diagnostics.EventLogEntryType.Error);
                }
              }
            }

            writer.WriteEndElement();
          }
        }

        writer.WriteEndElement();
        writer.Flush();
        return sb.ToString();
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.GetAlertsCollection() Failed: " + ex.Message + "\n\n" + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        throw new Exception(sMsg);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
    } // ---  end of GetAlertCollection()

    public string AddAlerts(string sSiteURL, string sWebID, string xmlAlerts)
    {
      // Creates an alert for each Alert element and returns how many were saved, as a string; any
      // exception ends the whole run and returns a fixed message saying alerts are off, whatever
      // the cause.
      SiteContext ctx = null;
      int iAlertsAdded = 0;
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.XmlResolver = null;
      xmlDoc.LoadXml(xmlAlerts);
      XmlNodeList alertNodes = xmlDoc.SelectNodes("//Alert");
      SPAlert alert = null;
      try
      {
        // As in GetAlertCollection, sWebID must carry the web's URL because it is passed as the
        // URL.
        ctx = new SiteContext(sWebID, sWebID);
        foreach (XmlNode alertNode in alertNodes)
        {
          Guid listId = new Guid(alertNode.Attributes["ListID"].Value);
          SPList spList = ctx.Web.Lists[listId];
          // Alerts.Add gives a new alert that is stored only by the Update call at the end of each
          // pass, so the continue statements skip saving it.
          alert = ctx.Web.Alerts.Add();
          alert.Title = alertNode.Attributes["Title"].Value;

          try
          {
            alert.User = ctx.Web.SiteUsers[alertNode.Attributes["User"].Value];
          }
          catch (Exception e)
          {
            // Only the exact "User cannot be found." message skips the alert; other lookup errors
            // leave the user unset and processing continues.
            if (e.Message == "User cannot be found.")
            {
              continue;
            }
          }

          switch (alertNode.Attributes["AlertType"].Value)
          {
            case "Item":
              alert.AlertType = SPAlertType.Item;
              // Item alerts need an item ID; an empty ItemIntID skips the alert.
              if (alertNode.Attributes["ItemIntID"].Value == string.Empty)
              {
                continue;
              }
              alert.Item = spList.GetItemById(int.Parse(alertNode.Attributes["ItemIntID"].Value));
              break;
            case "Custom":
              alert.AlertType = SPAlertType.Custom;
              alert.List = spList;
              break;
            case "List":
            default:
              alert.AlertType = SPAlertType.List;
              alert.List = spList;
              break;
          }

          switch (alertNode.Attributes["EventType"].Value)
          {
            case "Add":
              alert.EventType = SPEventType.Add;
              break;
            case "Delete":
              alert.EventType = SPEventType.Delete;
              break;
            case "Discussion":
              alert.EventType = SPEventType.Discussion;
              break;
            case "Modify":
              alert.EventType = SPEventType.Modify;
              break;
            case "All":
            default:
              alert.EventType = SPEventType.All;
              break;
          }

          switch (alertNode.Attributes["AlertFrequency"].Value)
          {
            case "Daily":
              alert.AlertFrequency = SPAlertFrequency.Daily;
              break;
            case "Weekly":
              alert.AlertFrequency = SPAlertFrequency.Weekly;
              break;
            case "Immediate":
            default:
              alert.AlertFrequency = SPAlertFrequency.Immediate;
              break;
          }

          // The alert always takes the target list's alert template, not a template from the XML.
          alert.AlertTemplate = spList.AlertTemplate;

          // V3 elements carry status, notify flag, time, MatchId, recipient, filter and property
          // bag; older elements get status On, no forced notification and an eventtypeindex
          // derived from EventType.
          if (alertNode.Attributes["AlertVersion"].Value == "V3")
          {
            switch (alertNode.Attributes["Status"].Value)
            {
              case "On":
                alert.Status = SPAlertStatus.On;
                break;
              case "Error":
                alert.Status = SPAlertStatus.Error;
                break;
              case "Off":
              default:
                alert.Status = SPAlertStatus.Off;
                break;
            }

            alert.AlwaysNotify = bool.Parse(alertNode.Attributes["AlwaysNotify"].Value);

            if (alert.AlertFrequency == SPAlertFrequency.Daily || alert.AlertFrequency == SPAlertFrequency.Weekly)
            {
              alert.AlertTime = DateTime.Parse(alertNode.Attributes["AlertTime"].Value);
            }

            // MatchId is read only when the attribute text appears in the element's XML, so a
            // missing attribute is never dereferenced.
            if (alertNode.OuterXml.Contains("MatchId="))
            {
              alert.MatchId = new Guid(alertNode.Attributes["MatchId"].Value);
            }

            alert.DynamicRecipient = alertNode.Attributes["DynamicRecipient"].Value;
            alert.Filter = alertNode.SelectSingleNode(".//Filter").InnerXml;
            // viewid is lowercased, and siteurl is set to the target site URL instead of any value
            // from the source.
            alert.Properties["viewid"] = alertNode.SelectSingleNode(".//PropertyBag").Attributes["viewid"].Value.ToLower();
            alert.Properties["filterindex"] = alertNode.SelectSingleNode(".//PropertyBag").Attributes["filterindex"].Value;
            alert.Properties["eventtypeindex"] = alertNode.SelectSingleNode(".//PropertyBag").Attributes["eventtypeindex"].Value;
            alert.Properties["siteurl"] = sSiteURL;
          }
          else
          {
            alert.Status = SPAlertStatus.On;
            alert.AlwaysNotify = false;

            // EventType maps to eventtypeindex as Add 1, Modify 2, Delete 3, Discussion 4, and All
            // or anything else 0.
            switch (alertNode.Attributes["EventType"].Value)
            {
              case "Add":
                alert.Properties["eventtypeindex"] = "1";
                break;
              case "Delete":
                alert.Properties["eventtypeindex"] = "3";
                break;
              case "Modify":
                alert.Properties["eventtypeindex"] = "2";
                break;
              case "Discussion":
                alert.Properties["eventtypeindex"] = "4";
                break;
              case "All":
              default:
                alert.Properties["eventtypeindex"] = "0";
                break;
            }
          }

          alert.Update();
          iAlertsAdded++;
        }
      }
      catch (Exception ex)
      {
        string sMsg = "MLSPServiceMethods.AddAlerts() Failed.\n\nException: " + ex.Message + ", " + ex.StackTrace;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
        return "Alerts have been turned off on the target site/server. Cannot create alerts.";
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
      return iAlertsAdded.ToString();
    } // ---  end of AddAlerts()

    //
    // Version methods
    //
    public string GetVersions(string sSiteURL, string sWebID, string sListGUID, string sFileRef)
    {
      // Returns the version history of a library file as results XML: one result for the current
      // version, its label prefixed with "@", then one per older version, each with URL, creation
      // time in the web's locale, creator, size and check-in comment. A list that is not a library
      // gives an empty string.
      string sResult = "";
      SiteContext ctx = null;
      SPList spList = null;
      SPDocumentLibrary oDocLib = null;
      SPFolder oFolder = null;
      SPFile spFile = null;
      SPListItem oItem = null;
      SPFileVersion fileVersion = null;
      SPListItemVersion itemVersion = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        Guid listId = new Guid(sListGUID);
        spList = ctx.Web.Lists[listId];
        if (spList is SPDocumentLibrary)
        {
          StringBuilder sb = new StringBuilder();
          XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
          string sWebUrl = spList.ParentWeb.Url;

          writer.WriteStartElement("results", "http://schemas.microsoft.com/sharepoint/soap/");
          writer.WriteStartElement("list");
          writer.WriteAttributeString("id", spList.ID.ToString());
          writer.WriteEndElement();
          writer.WriteStartElement("versioning");
          writer.WriteAttributeString("enabled", spList.EnableVersioning ? "1" : "0");
          writer.WriteEndElement();

          // The path is split on '/', e.g. "/Docs/A/b.docx" gives Docs, A and b.docx; every
          // segment but the last is matched against subfolder names from the root folder down, and
          // a segment with no match leaves the current folder in place.
          string sTrimmedFileRef = sFileRef.Trim(new char[] { '/' });
          string[] pathParts = sTrimmedFileRef.Split(new char[] { '/' });
          oDocLib = (SPDocumentLibrary)spList;
          oFolder = oDocLib.RootFolder;
          for (int i = 0; i < pathParts.Length - 1; i++)
          {
            foreach (SPFolder subFolder in oFolder.SubFolders)
            {
              if (subFolder.Name == pathParts[i])
              {
                oFolder = subFolder;
                break;
              }
            }
          }

          spFile = oFolder.Files[pathParts[pathParts.Length - 1]];
          oItem = spFile.Item;

          uint lcid = ctx.Web.RegionalSettings.LocaleId;
          IFormatProvider ifProvider = new System.Globalization.CultureInfo((int)lcid, true);

          // current version
          writer.WriteStartElement("result");
          writer.WriteAttributeString("version", "@" + spFile.UIVersionLabel);
          writer.WriteAttributeString("url", sWebUrl + "/" + spFile.Url);
          // The item's Versions[0] supplies the creation time and creator of the current row.
          writer.WriteAttributeString("created", oItem.Versions[0].Created.ToLocalTime().ToString(ifProvider));
          writer.WriteAttributeString("createdBy", oItem.Versions[0].CreatedBy.User.LoginName);
          writer.WriteAttributeString("size", spFile.Length.ToString());
          writer.WriteAttributeString("comments", spFile.CheckInComment);
          writer.WriteEndElement();

          // older versions
          for (int i = 0; i < spFile.Versions.Count; i++)
          {
            fileVersion = spFile.Versions[i];
            // File version i is paired with item version Count-1-i, treating the two collections
            // as ordered in opposite directions; with three item versions, file version 0 pairs
            // with item version 2.
            itemVersion = oItem.Versions[oItem.Versions.Count - 1 - i];
            writer.WriteStartElement("result");
            writer.WriteAttributeString("version", itemVersion.VersionLabel);
            writer.WriteAttributeString("url", sWebUrl + "/" + itemVersion.Url);
            writer.WriteAttributeString("created", itemVersion.Created.ToLocalTime().ToString(ifProvider));
            writer.WriteAttributeString("createdBy", itemVersion.CreatedBy.User.LoginName);
            writer.WriteAttributeString("size", fileVersion.Size.ToString());
            writer.WriteAttributeString("comments", fileVersion.CheckInComment);
            writer.WriteEndElement();
          }

          writer.WriteEndElement();
          sResult = sb.ToString();
        }
      }
      finally
      {
        if (ctx != null) { ctx.Close(); ctx = null; }
        spList = null;
        oDocLib = null;
        oFolder = null;
        spFile = null;
        oItem = null;
        fileVersion = null;
        itemVersion = null;
      }
      return sResult;
    } // ---  end of GetVersions()

    public string GetItemVersions(string sSiteURL, string sWebID, string sListGUID, int iID)
    {
      // Returns every version of a list item with all its field values except two date fields, or
      // an Error element holding the message on failure.
      string sResult = null;
      SiteContext ctx = null;
      SPList spList = null;
      SPListItem oItem = null;
      try
      {
        ctx = new SiteContext(sSiteURL, sWebID);
        Guid listId = new Guid(sListGUID);
        spList = ctx.Web.Lists[listId];
        oItem = spList.GetItemById(iID);
        if (oItem != null)
        {
          StringBuilder sb = new StringBuilder();
          XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
          writer.WriteStartElement("ListItemVersionCollection");
          writer.WriteAttributeString("ItemID", iID.ToString());

          // Labels are inserted at the front, reversing the collection's order: labels enumerated
          // as 3.0, 2.0, 1.0 give "1.0;2.0;3.0".
          StringBuilder sbLabels = new StringBuilder(oItem.Versions.Count * 5);
          foreach (SPListItemVersion version in oItem.Versions)
          {
            sbLabels.Insert(0, version.VersionLabel + (sbLabels.Length > 0 ? ";" : ""));
          }
          writer.WriteAttributeString("VersionLabelIndices", sbLabels.ToString());

          foreach (SPListItemVersion version in oItem.Versions)
          {
            writer.WriteStartElement("ListItemVersion");
            writer.WriteAttributeString("VersionID", version.VersionId.ToString());
            writer.WriteAttributeString("VersionLabel", version.VersionLabel);

            foreach (SPField field in oItem.Fields)
            {
              if (field.InternalName != "Last_x0020_Modified" && field.InternalName != "Created_x0020_Date")
              {
                object oValue = version[field.InternalName];

                // take the check in comment from the matching file version
                if (field.InternalName == "_CheckinComment" && spList.BaseType == SPBaseType.DocumentLibrary && version.ListItem.File != null && version.ListItem.File.Versions != null)
                {
                  foreach (SPFileVersion fileVersion in version.ListItem.File.Versions)
                  {
                    if (fileVersion.VersionLabel == version.VersionLabel)
                    {
                      // When the stored comment has a ";#" part, the text before it is kept and
                      // the file version's comment replaces the rest, e.g. "5;#old" with file
                      // comment "new" gives "5;#new"; otherwise the file version's comment is used
                      // alone.
                      string sComment = oValue != null ? oValue.ToString() : "";
                      int iSeparator = sComment.IndexOf(";#");
                      if (iSeparator >= 0)
                      {
                        sComment = sComment.Substring(0, iSeparator);
                        oValue = sComment + ";#" + fileVersion.CheckInComment;
                        break;
                      }
                      oValue = fileVersion.CheckInComment;
                      break;
                    }
                  }
                }

                if (oValue != null)
                {
                  string sValue;
                  if (oValue is DateTime)
                  {
                    // Dates are converted to local time and written with the invariant culture as
                    // yyyy-MM-dd HH:mm:ss, whatever the server's culture.
                    sValue = ((DateTime)oValue).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", new System.Globalization.CultureInfo("", false));
                  }
                  else
                  {
                    sValue = oValue.ToString();
                  }
                  writer.WriteAttributeString(field.InternalName, sValue);
                }
              }
            }

            writer.WriteEndElement();
          }

          writer.WriteEndElement();
          sResult = sb.ToString();
        }
      }
      catch (Exception e)
      {
        sResult = "<Error>" + e.Message + "</Error>";
      }
      finally
      {
        if (ctx != null) { ctx.Close(); ctx = null; }
        spList = null;
        oItem = null;
      }
      return sResult;
    } // ---  end of GetItemVersions()

    //
    // Permission methods
    //
    public string BreakRoleInheritance(string sSiteURL, string sWebID, string sListGUID, bool bCopyRoleInheritance)
    {
      // Gives the list named by sListGUID, or the web when sListGUID is empty, its own
      // permissions, copying the inherited ones when bCopyRoleInheritance is set; objects that
      // already have unique permissions are left as they are. Returns Results XML with Type
      // Success or Failed and the message.
      string sResult = null;
      SiteContext ctx = null;
      string sSource = "";
      try
      {
        sSource = string.Format(" sSiteURL: {0}\n sWebID: {1}\n sListGUID: {2}\n bRowsToSkip: {3}\n", sSiteURL, sWebID, sListGUID, bCopyRoleInheritance);
        ctx = new SiteContext(sSiteURL, sWebID);
        SPList spList = null;
        if (sListGUID.Length > 0)
        {
          spList = ctx.Web.Lists[new Guid(sListGUID)];
        }

        if (spList != null)
        {
          if (!spList.HasUniqueRoleAssignments)
          {
            spList.BreakRoleInheritance(bCopyRoleInheritance);
            // The list's parent web object is disposed after inheritance has been broken.
            spList.ParentWeb.Dispose();
          }
        }
        else if (!ctx.Web.HasUniqueRoleAssignments)
        {
          ctx.Web.BreakRoleInheritance(bCopyRoleInheritance);
        }

        sResult = "<Results xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><Result Type=\"Success\" /></Results>";

        if (FullLogging)
        {
          LogEvent("MLSPServiceMethods.BreakRoleInheritance() Succeeeded\n" + sSource, System.Diagnostics.EventLogEntryType.Information);
        }
      }
      catch (Exception e)
      {
        sResult = "<Results xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><Result Type=\"Failed\">" + e.Message + "</Result></Results>";
        string sMsg = "MLSPServiceMethods.BreakRoleInheritance() Failed: " + e.Message + "\n" + sSource;
        LogEvent(sMsg, System.Diagnostics.EventLogEntryType.Error);
      }
      finally
      {
        if (ctx != null) { ctx.Close(); }
      }
      return sResult;
    } // ---  end of BreakRoleInheritance()

    //
    // Site context internal class
    //

    private class SiteContext
    {
      /// <summary>
      /// The site collection and web opened for one call; both are null after Close.
      /// </summary>
      private SPSite m_spSite;
      private SPWeb m_spWeb;

      /// <summary>
      /// Opens the site collection and web for sSiteURL; sWebID is not used, so the web is the one
      /// OpenWeb resolves from the URL. Any open error is rethrown with the URL in its message.
      /// </summary>
      public SiteContext(string sSiteURL, string sWebID)
      {
        string sErrors = "";
        try
        {
          OpenSiteByURL(sSiteURL);
        }
        catch (Exception e1)
        {
          sErrors += e1.Message + "\n";
        }

        if (sErrors.Length > 0)
        {
          throw new Exception(sErrors);
        }
      }

      private void OpenSiteByURL(string sSiteURL)
      {
        try
        {
          m_spSite = new SPSite(sSiteURL);
          // OpenWeb without arguments returns the web addressed by the URL given to SPSite.
          m_spWeb = m_spSite.OpenWeb();

          // Reading Url touches the web inside the try, so a failure there also goes through the
          // Close and rethrow below.
          if (m_spWeb.Url == null) { }
        }
        catch (Exception e)
        {
          Close();
          throw new Exception("Error in OpenSiteByURL(): sSiteURL: '" + sSiteURL + "'. " + e.Message);
        }
      }

      private void OpenSiteByLocalHostName(string sSiteURL)
      {
        // when you call a site from another server, the URL's that you think are web locale are treated
        // like remote site names.  So you have to try locating them through the local host name.
        try
        {
          Uri siteUri = new Uri(sSiteURL);
          string sNewURL = siteUri.Scheme + "://" + System.Net.Dns.GetHostName() + ":" + siteUri.Port + siteUri.PathAndQuery;
          m_spSite = new SPSite(sNewURL);
          m_spWeb = m_spSite.OpenWeb();
          if (m_spWeb.Url == null) { }
        }
        catch (Exception e)
        {
          Close();
          throw new Exception("Error in OpenSiteByLocalHostName(): " + e);
        }
      }

      public SPSite Site
      {
        get { return m_spSite; }
      }

      public SPWeb Web
      {
        get { return m_spWeb; }
      }

      /// <summary>
      /// Disposes the root web, the site and the opened web, then forces a collection; a second
      /// call only collects, because both fields are already null.
      /// </summary>
      public void Close()
      {
        if (m_spSite != null)
        {
          m_spSite.RootWeb.Dispose();
          m_spSite.Dispose();
          m_spSite = null;
        }

        if (m_spWeb != null)
        {
          m_spWeb.Dispose();
          m_spWeb = null;
        }
        GC.Collect();
      }
    } // --- end of private class SiteContext


    /// <summary>
    /// User information fields that SqlAddUser copies from its input onto the user information list
    /// item; a field is written only if the item has it and the input element carries an attribute
    /// of that name.
    /// </summary>
    private readonly string[] SqlAddUserIncludedFields = new string[]
    {
      // This is coded here, based on the recursive import->export->rec of staging migrations
      // of the snapshot userinfo.asmx response from sp2007
      // If you change these, you must also do so in the library MLSP_ServiceMethods.dll 

      "_ModerationComments",
      "Notes",
      "Locale",
      "CalendarType",
      "AdjustHijriDays",
      "TimeZone",
      "AltCalendarType",
      "CalendarViewOptions",
      "WorkDays",
      "WorkDayStartHour",
      "WorkDayEndHour",
      "Picture",
      "Department",
      "JobTitle",
      "WorkPhone",
      "Office",
      "WebSite",
      "SPSResponsibility",
      "Title",
      "Name",
      "EMail",
      "SipAddress",
      "Time24",
      "IsSiteAdmin",
      "Deleted",
      "IsActive",
      "FirstName",
      "LastName",
      "UserName",
      "Order",
      "MetaInfo"
    };
  }
}
