/*
 * Runs SharePoint object-model operations for a remote caller that copies content into a site:
 * uploading documents with their original authors and dates, adding list items and attachments,
 * setting approval and check-in state, and reading or writing users, profiles, audiences and web
 * parts. Most public methods open a SiteContext from the site URL, work on its Web and close it in
 * a finally block. Failures are either written to the Windows event log and rethrown as a new
 * Exception, or returned through an sErrors out parameter. Many members only return an error text
 * or throw.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Text;
using System.Web;
using System.Web.Mail;
using System.Xml;

using Microsoft.Win32;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.Topology;
using Microsoft.SharePoint.Portal.Audience;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

namespace Brabefen.SharePoint.Service
{
    /// <summary>
    /// Deriving from MarshalByRefObject means remoting clients hold a proxy, so every call runs
    /// here in the SharePoint server process and only the arguments and results cross the boundary.
    /// </summary>
    public class MLSharePointService : MarshalByRefObject, IMLSharePointService
    {
        /// <summary>
        /// Turns a textual SID into a native binary SID whose pointer comes back in sid;
        /// StringToSid pairs it with GetLengthSid to copy the bytes into a managed array.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool
        ConvertStringSidToSid(
            #region Args
    [In]
	[MarshalAs(UnmanagedType.LPTStr)]
	string pStringSid,
	ref IntPtr sid
            #endregion
 );

        /// <summary>
        /// Returns the byte count of a valid native SID: eight bytes of header plus four per
        /// sub-authority, so a SID with five sub-authorities measures 8 + 5 × 4 = 28 bytes.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern Int32
        GetLengthSid(
            #region Args
		IntPtr pSID
            #endregion
  );

        /// <summary>
        /// Always returns text beginning with "Error:" rather than throwing, so callers must
        /// inspect the returned string to notice that nothing was done.
        /// </summary>
        public string AddFolder(string sSiteUrl, string sWebId, string sListGuid, string sFolderUrl, string sModifiedOn, string sModifiedBy, string sCreatedOn, string sCreatedBy, string sCurrentUser)
        {
            return "Error: Cannot preserve metadata for folders when migrating to SP 2003 server";
        }


        /// <summary>
        /// Finds the group in the web's Groups collection by name, takes its numeric ID and removes
        /// it by that ID; any failure is logged as an error and rethrown.
        /// </summary>
        public void RemoveGroupByRole(string sSiteURL, string sWebID, string sRoleName, string sGroupName)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                ctx.Web.Groups.RemoveByID(ctx.Web.Groups[sGroupName].ID);
            }
            catch (Exception x)
            {
                // The new message carries the site URL, the original message and its stack trace
                // as plain text; the original exception object isn't attached as an inner
                // exception, so callers only get this text.
                string sMessage = "MLSPServiceMethods.RemoveGroupByRole() Failed\n" + "Site: " + sSiteURL + x.Message + ", " + x.StackTrace;
                LogEvent(sMessage, EventLogEntryType.Error);
                throw new Exception(sMessage);
            }
            finally
            {
                // Closing in finally disposes the SPSite and SPWeb whether the removal succeeded
                // or threw.
                if (ctx != null) ctx.Close();
            }
        }

       

        /// <summary>
        /// Sets the document template URL of the target library and saves it with Update. The
        /// target must be a document library: for any other list the 'as' cast gives null, the
        /// assignment throws NullReferenceException, and that is logged and rethrown like any other
        /// failure.
        /// </summary>
        public void SetFormLibraryTemplate(string sSiteURL, string sWebID, string sTargetGuid, string sSourceGuid, string sTemplatePath)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                // sTargetGuid must parse as a Guid; otherwise new Guid throws FormatException
                // before any list is touched.
                SPList targetList = ctx.Web.Lists[new Guid(sTargetGuid)] as SPList;

                (targetList as SPDocumentLibrary).DocumentTemplateUrl = sTemplatePath;
                targetList.Update();
            }
            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.SetFormLibraryTemplate() Failed\n" + "Site: " + sSiteURL + x.Message + ", " + x.StackTrace;
                LogEvent(sMessage, EventLogEntryType.Error);
                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Reads the request-access email of the web at sSourceUrl and reports every failure by
        /// logging it and returning null rather than throwing.
        /// </summary>
        public string GetRequestAccessSettings(string sSourceUrl)
        {
            SiteContext ctx = null;
            try
            {
                // Passing null for the web ID is enough because SiteContext opens the web
                // addressed by the URL itself.
                ctx = new SiteContext(sSourceUrl, null);
                string email = ctx.Web.Permissions.RequestAccessEmail;
                return email;
            }
            catch (Exception x)
            {
                // This exact message text marks a web that inherits its permissions, and it is
                // only logged as a warning. Both branches return null, so the caller can't tell an
                // inheriting web from another failure except through the event log.
                if (x.Message == "You can only use request for access in sites with unique permissions.")
                {
                    string sMessage = "Request Access settings will only be preserved if permissions are copied.";
                    LogEvent(sMessage, EventLogEntryType.Warning);
                    return null;
                }
                else
                {
                    string sMessage = "MLSPServiceMethods.SetFormLibraryTemplate() Failed\n" + "Source Site: " + sSourceUrl + " Message: " + x.Message + ", " + x.StackTrace;
                    LogEvent(sMessage, EventLogEntryType.Error);
                    return null;
                }
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Writes the request-access email of the web at sSourceUrl. Failures are only logged, as a
        /// warning for the inheriting-permissions message and as an error otherwise, so the caller
        /// sees a normal return either way.
        /// </summary>
        public void SetRequestAccessSettings(string sSourceUrl, string email)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSourceUrl, null);
                ctx.Web.Permissions.RequestAccessEmail = email;
            }
            catch (Exception x)
            {
                if (x.Message == "You can only use request for access in sites with unique permissions.")
                {
                    string sMessage = "Request Access settings will only be preserved if permissions are copied.";
                    LogEvent(sMessage, EventLogEntryType.Warning);
                }
                else
                {
                    string sMessage = "MLSPServiceMethods.SetFormLibraryTemplate() Failed\n" + "Source Site: " + sSourceUrl + " Message: " + x.Message + ", " + x.StackTrace;
                    LogEvent(sMessage, EventLogEntryType.Error);
                }
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Restores DiscussionLastUpdated and Modified on one discussion item. ndDisLastUpdated is
        /// XML shaped as &lt;Discussion&gt;&lt;Method&gt;&lt;Field
        /// Name="ID"&gt;…&lt;/Field&gt;…&lt;/Method&gt;&lt;/Discussion&gt;; the ID field picks the
        /// item and the two date fields give the values, written in a single Update.
        /// </summary>
        public void UpdateDiscussionLastUpdated(string sSiteUrl, string sWebID, string sListGUID, string ndDisLastUpdated)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteUrl, sWebID);
                SPList dis = ctx.Web.Lists[new Guid(sListGUID)];

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(ndDisLastUpdated);

                XmlNode ndRoot = xmlDoc.DocumentElement;
                // The paths are absolute, so the root element must be Discussion; a missing field
                // gives a null node, its InnerText throws NullReferenceException, and the outer
                // handler logs and rethrows that.
                XmlNode ndID = ndRoot.SelectSingleNode("/Discussion/Method/Field[@Name='ID']");
                XmlNode ndDisLU = ndRoot.SelectSingleNode("/Discussion/Method/Field[@Name='DiscussionLastUpdated']");
                XmlNode ndModif = ndRoot.SelectSingleNode("/Discussion/Method/Field[@Name='Modified']");

                // A non-numeric ID throws FormatException here, before any item is read.
                int DisId = Convert.ToInt32(ndID.InnerText);
                SPListItem item = null;
                item = dis.GetItemById(DisId);
                if (item != null)
                {
                    try
                    {

                        string tempDisLU = ndDisLU.InnerText;
                        string tempModif = ndModif.InnerText;
                        // The 'Z' is removed for the same reason as in CastStringToFieldType.
                        if (ndDisLU.InnerText.EndsWith("Z"))
                            tempDisLU = ndDisLU.InnerText.Substring(0, ndDisLU.InnerText.Length - 1);
                        if (ndModif.InnerText.EndsWith("Z"))
                            tempModif = ndModif.InnerText.Substring(0, ndModif.InnerText.Length - 1);
                        // After the trailing Z is removed both strings are parsed with the
                        // server's current culture and stored as the clock time written in the
                        // XML; Update then saves both values together.
                        item["DiscussionLastUpdated"] = DateTime.Parse(tempDisLU);
                        item["Modified"] = DateTime.Parse(tempModif);
                        item.Update();
                    }
                    catch (Exception x)
                    {
                        throw new Exception("Source Value: " + ndDisLU + ", Exception: " + x.Message);
                    }
                }
            }
            catch (Exception x1)
            {
                string sMessage = "MLSPServiceMethods.UpdateDiscussionLastUpdated() Failed\n" + "Site: " + sSiteUrl + " Message: " + x1.Message + ", " + x1.StackTrace;
                LogEvent(sMessage, EventLogEntryType.Error);
                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Applies an approval status to one file. sXMLParameters holds Field elements named
        /// _ModerationStatus and optionally _ModerationComments; nothing happens when the status
        /// field is absent or the file's library has moderation off. Versioning is switched off
        /// around SetModerationStatus, and the inner finally puts the original setting back even if
        /// the status change throws.
        /// </summary>
        public void UpdateModerationStatus(string sSiteURL, string sWebID, string sFileName, string sXMLParameters)
        {
            SiteContext ctx = null;
            SPFile file = null;
            SPDocumentLibrary list = null;

            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sXMLParameters);

                XmlNode ndModerationStatus = xmlDoc.SelectSingleNode("//Field[@Name='_ModerationStatus']");
                XmlNode ndModerationComments = xmlDoc.SelectSingleNode("//Field[@Name='_ModerationComments']");
                // Returning here is still inside the outer try, so the finally below closes the
                // context.
                if (ndModerationStatus == null) return;

                // Enum.Parse is case-sensitive and takes either a member name such as Approved or
                // a numeric string mapped to the underlying value; anything else throws
                // ArgumentException, which is logged and rethrown.
                SPModerationStatusType status = (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), ndModerationStatus.InnerText);
                string comments = (ndModerationComments != null ? ndModerationComments.InnerText : "");

                file = ctx.Web.GetFile(sFileName);
                // The library is found through the Guid of the document library that contains the
                // file's parent folder, so sFileName only needs to identify the file within the
                // web.
                list = ctx.Web.Lists[file.ParentFolder.ContainingDocumentLibrary] as SPDocumentLibrary;
                // This check comes before versioning is touched, so an unmoderated library is left
                // completely unchanged.
                if (!list.EnableModeration) return;

                bool bVersioning = list.EnableVersioning;

                list.EnableVersioning = false;
                list.Update();

                try
                {
                    SetModerationStatus(file.Item, status, comments);
                }
                finally
                {
                    list.EnableVersioning = bVersioning;
                    list.Update();
                }

                // Successful calls are logged only when FullLogging is on, and then as Warning
                // entries, so they appear next to real warnings in the event log.
                if (FullLogging)
                {
                    string sMessage = "MLSPServiceMethods.UpdateModerationStatus() Succeeded.\n" + "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters;

                    LogEvent(sMessage, EventLogEntryType.Warning);
                }
            }
            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.UpdateModerationStatus() Failed\n" + "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters + "\nException: " + x.Message + ", " + x.StackTrace;

                LogEvent(sMessage, EventLogEntryType.Error);

                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null)
                {
                    ctx.Close();
                    ctx = null;
                }
                // Clearing the locals and calling GC.Collect forces a full blocking collection at
                // the end of every call, whether it succeeded or failed.
                file = null;
                list = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Applies check-in, publish and approval side effects to a file while keeping its Editor
        /// and Modified values. sXMLParameters may contain Editor, Checkin, Publish and Approve
        /// elements anywhere in the document; for Publish and Approve only their presence matters,
        /// while Editor and Checkin supply text.
        /// </summary>
        public void UpdateWorkflowStatus(string sSiteURL, string sWebID, string sFileName, string sXMLParameters)
        {
            SiteContext ctx = null;
            SPFile file = null;
            SPDocumentLibrary list = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sXMLParameters);

                file = ctx.Web.GetFile(sFileName);
                list = ctx.Web.Lists[file.ParentFolder.ContainingDocumentLibrary] as SPDocumentLibrary;

                // figure out the values of editor, modified date due to side effects of changing
                // content type (lookup fields are destroyed)
                // user must also be set before modified date, as setting user changes modified date

                object user = file.Item["Editor"];
                object modified = file.Item["Modified"];

                XmlNode ndEditor = xmlDoc.SelectSingleNode("//Editor");
                // A new editor is resolved through LookupUser, which falls back first to the
                // string form of the current Editor value and then to the web's current user if
                // the name can't be resolved.
                if (ndEditor != null) user = LookupUser(ctx.Web, ndEditor.InnerText, user.ToString());

                bool bVersioningEnabled = list.EnableVersioning;
                bool bModerationEnabled = list.EnableModeration;

                XmlNode ndCheckin = xmlDoc.SelectSingleNode("//Checkin");
                // Check-in happens only when requested and the file is actually checked out; the
                // Checkin element's text becomes the check-in comment.
                if (ndCheckin != null && file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                    file.CheckIn(ndCheckin.InnerText);


                XmlNode ndPublish = xmlDoc.SelectSingleNode("//Publish");
                XmlNode ndApprove = xmlDoc.SelectSingleNode("//Approve");

                // Disable versioning while publishing
                if (ndPublish != null)
                {
                    // Versioning goes off before the item update, so writing Editor and Modified
                    // back happens with versioning disabled; the original setting is restored
                    // after the update.
                    list.EnableVersioning = false;
                    list.Update();
                }

                // Editor and Modified are written back from the values captured at the start, so
                // the check-in and publish steps don't leave a new editor or time on the item.
                file.Item["Editor"] = user;
                file.Item["Modified"] = modified;

                file.Item.Update();

                if (ndApprove != null && list.EnableModeration != bModerationEnabled) list.EnableModeration = bModerationEnabled;

                if (ndPublish != null)
                {
                    list.EnableVersioning = bVersioningEnabled;
                    list.Update();
                }

                if (FullLogging)
                {
                    string sMessage = "MLSPServiceMethods.UpdateWorkflowStatus() Succeeded.\n" + "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters;

                    LogEvent(sMessage, EventLogEntryType.Warning);
                }
            }
            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.UpdateWorkflowStatus() Failed\n" + "Site: " + sSiteURL + ", FileName: " + sFileName + ",  Parameters: " + sXMLParameters + "\nException: " + x.Message + ", " + x.StackTrace;

                LogEvent(sMessage, EventLogEntryType.Error);

                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null)
                {
                    ctx.Close();
                    ctx = null;
                }
                file = null;
                list = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Has no body: a call that returns normally shows the remote object can be reached, and
        /// any transport failure surfaces as an exception at the caller.
        /// </summary>
        public void TestConnection() { }

        /// <summary>
        /// Formats as the executing assembly's four-part version followed by the machine's host
        /// name in parentheses, as in Major.Minor.Build.Revision (HOSTNAME).
        /// </summary>
        public string GetServiceVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString() + " (" + Dns.GetHostName() + ")";
        }

        /// <summary>
        /// Reports the version of the assembly that defines SPSite; UploadDocument checks whether
        /// this string starts with "12." before applying item metadata.
        /// </summary>
        public string GetSharePointVersion()
        {
            return Assembly.GetAssembly(typeof(SPSite)).GetName().Version.ToString();
        }

        /// <summary>
        /// Builds &lt;SiteCollections&gt; with one &lt;Site Name="…" /&gt; per site collection URL
        /// across the virtual servers. A URL seen before is skipped, so each URL appears once even
        /// if two virtual servers report it.
        /// </summary>
        public string GetSiteCollections()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<SiteCollections>");

            // Holds the URLs already written; Contains is a linear scan, so the duplicate check
            // costs time proportional to the number of sites listed so far.
            ArrayList arrayCheck = new ArrayList();

            SPGlobalAdmin objGlobalAdmin = new SPGlobalAdmin();
            foreach (SPVirtualServer objVirtSec in objGlobalAdmin.VirtualServers)
            {
                // Virtual servers in any state other than Ready or NeedUpgrade are left out
                // entirely.
                if (objVirtSec.State == SPVirtualServerState.Ready || objVirtSec.State == SPVirtualServerState.NeedUpgrade)
                {
                    // Encompass objVirtSec.Sites in a try catch, since on the users box we saw 
                    // "Virtual Server Not Found" being thrown, most likely because the site was in
                    // a provisioning state
                    try
                    {
                        // If enumerating one virtual server's sites throws, the empty catch
                        // abandons the rest of that server's sites but keeps the ones already
                        // appended and moves on to the next server.
                        foreach (SPSite objSite in objVirtSec.Sites)
                        {
                            if (!arrayCheck.Contains(objSite.Url))
                            {
                                sb.Append("<Site Name=\"");
                                sb.Append(objSite.Url);
                                sb.Append("\" />");

                                arrayCheck.Add(objSite.Url);
                            }

                            // Logically this should be in a finally, but let's not muddy up the try catch for now
                            objSite.Dispose();
                        }
                    }
                    catch // Do nothing
                    {
                    }
                }
            }

            objGlobalAdmin = null;



            sb.Append("</SiteCollections>");

            return sb.ToString();

        }

        public string GetWebApplications()
        {
            return "Error: Web applications list can only be gotten from MOSS2007";
        }

        public string GetLanguagesAndWebTemplates()
        {
            return "Error: Web templates list can only be gotten from MOSS2007";
        }

        public string GetWebProperty(string sSiteURL, string sWebID,
            string sKey, out string sErrors)
        {
            throw new Exception("Web properties can only be retrieved for MOSS 2007");
        }

        public void SetWebProperty(string sSiteURL, string sWebID,
            string sKey, string sValue, out string sErrors)
        {
            throw new Exception("Web properties can only be set for MOSS 2007");
        }

        public string CreateSiteCollection(
            string sSiteURL,
            string sTitle,
            string sDescription,
            string sWebApp,
            string sLCID,
            string sWebTemplate,
            string sUserXml)
        {
            return "Error: Site Collections can only be created in MOSS2007";
        }

        /// <summary>
        /// Splits the identifier on backslashes: "DOMAIN\account" gives domain DOMAIN and that
        /// account; a bare "account" leaves the domain empty, so the directory search uses its
        /// default root; three or more parts are treated as one account name. Returns
        /// &lt;UserValidation IsValid="True" FullName="…" /&gt;, with IsValid rendered by
        /// bool.ToString as True or False.
        /// </summary>
        public string ValidateUserInfo(string sUserIdentifier, bool bCanBeDomainGroup)
        {
            string sDomain = "";
            string sUserID = "";
            string sName = "";

            string[] os = sUserIdentifier.Split('\\');
            if (os.Length == 2)
            {
                sDomain = os[0];
                sUserID = os[1];
            }
            else
            {
                sUserID = sUserIdentifier;
            }

            string sDomain2 = sDomain;
            string sUserID2 = sUserID;

            string sUserLogin = null;
            string sEmail = null;

            bool bIsValid = GetUserInformation(sDomain2, sUserID2, out sUserLogin, out sEmail, out sName, bCanBeDomainGroup);

            // SecurityElement.Escape replaces characters such as <, & and quotes in the full name
            // so it can sit inside the attribute value.
            string sRet = "<UserValidation IsValid=\"" + bIsValid + "\" FullName=\"" + System.Security.SecurityElement.Escape(sName) + "\" />";

            return sRet;
        }

        /// <summary>
        /// Looks the account up in three stages and stops at the first hit: an LDAP search on
        /// samaccountname, an LDAP search on name, then a walk of the WinNT provider's children
        /// comparing each entry's name and FullName. Returns true on a hit; the out values start as
        /// empty strings and keep them when nothing matches.
        /// </summary>
        private bool GetUserInformation(string sDomain, string sUserIdentifier, out string sUserLogin,
             out string sEmail, out string sName, bool bCanBeDomainGroup)
        {
            DirectoryEntry dirNet = null;
            DirectoryEntry user = null;
            DirectorySearcher ds = null;
            SearchResult srchForUser = null;
            bool bIsValid = false;
            string sFilter = null;

            // Escaping makes characters such as *, (, ) and backslash in the identifier match
            // literally instead of acting as wildcard or grouping syntax in the filter.
            string sFilterValue = EscapeLdapFilterValue(sUserIdentifier);

            // With bCanBeDomainGroup true, any object with that account name matches, groups
            // included; otherwise the filter also requires a person-category user object.
            if(bCanBeDomainGroup)
                sFilter = "(samaccountname=" + sFilterValue + ")";
            else
                sFilter = "(&(&(objectclass=user)(objectcategory=person))(samaccountname=" + sFilterValue + "))";

            sUserLogin = "";
            sEmail = "";
            sName = "";
            try
            {
                 dirNet = sDomain.Length > 0 ? new DirectoryEntry("LDAP://" + sDomain) : null;

                ds = (dirNet != null) ? new DirectorySearcher(dirNet) : new DirectorySearcher();
                ds.Filter = sFilter;

                try
                {
                    // Any search error is treated as no match, so an unreachable domain moves on
                    // to the next stage without reporting anything.
                    srchForUser = ds.FindOne();
                }
                catch
                {
                    srchForUser = null;
                }

                if (srchForUser != null)
                {
                    user = srchForUser.GetDirectoryEntry();
                    sUserLogin = sUserIdentifier;
                    sEmail = (user.Properties["mail"].Value != null) ? user.Properties["mail"].Value.ToString() : "";
                    // For a samaccountname hit the login is the identifier itself and the display
                    // name comes from the name attribute, or from the identifier when that
                    // attribute is empty.
                    sName = (user.Properties["name"].Value != null) ? user.Properties["name"].Value.ToString() : sUserIdentifier;
                    bIsValid = true;
                }
                else
                {
                    // Switching the attribute turns "(samaccountname=x)" into "(name=x)", likewise
                    // inside the person filter, so the second search treats the identifier as a
                    // display name and reads the login back from samaccountname.
                    ds.Filter = ds.Filter.Replace("samaccountname", "name");

                    try
                    {
                        srchForUser = ds.FindOne();
                    }
                    catch
                    {
                        srchForUser = null;
                    }

                    if (srchForUser != null)
                    {
                        user = srchForUser.GetDirectoryEntry();
                        sUserLogin = user.Properties["samaccountname"].Value.ToString();
                        sEmail = (user.Properties["mail"].Value != null) ? user.Properties["mail"].Value.ToString() : "";
                        sName = sUserIdentifier;
                        bIsValid = true;
                    }
                    else
                    {
                 

                        // The last stage uses the WinNT provider, against the domain if one was
                        // given or else the local machine, and compares names exactly, case
                        // included.
                        dirNet = (sDomain.Length > 0) ? new DirectoryEntry("WinNT://" + sDomain) :
                            new DirectoryEntry("WinNT://" + Environment.MachineName);

                        int iIndex = 0;
                        // This enumerates every child entry of the domain or machine one by one,
                        // so its cost grows with the number of accounts; an entry without FullName
                        // can only match by its Name.
                        foreach (DirectoryEntry result in dirNet.Children)
                        {
                            iIndex = iIndex + 1;
                            if (sUserIdentifier == result.Name)
                            {
                                sUserLogin = sUserIdentifier;

                                // No need to look for email again in a WinNT search

                                 sEmail = "";
                                sName = (result.Properties["FullName"].Value != null) ? result.Properties["FullName"].Value.ToString() : sUserIdentifier;
                                bIsValid = true;
                                break;
                            }
                            else if (result.Properties["FullName"].Value != null && 
                                sUserIdentifier == result.Properties["FullName"].Value.ToString())
                            {
                                sUserLogin = result.Name;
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
                // The cleanup runs whether a stage found the account, found nothing or threw;
                // exceptions other than those from FindOne still propagate to the caller after it.
                if (dirNet != null)
                {
                    dirNet.Dispose();
                    dirNet = null;
                }

                if (user != null)
                {
                    user.Dispose(); 
                    user = null;
                }

                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
             
                if (srchForUser != null)
                    srchForUser = null;
            }
            return bIsValid;
        }

        /// <summary>
        /// Replaces each filter special character with a backslash and its two hex digits, leaving
        /// all other characters unchanged; for example a*b(c) becomes a\2ab\28c\29. A null value is
        /// returned as null, which string concatenation in the filter then treats as empty.
        /// </summary>
        private static string EscapeLdapFilterValue(string sValue)
        {
            if (sValue == null) return sValue;

            StringBuilder sb = new StringBuilder();
            foreach (char c in sValue)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Always returns an error string and deletes nothing.
        /// </summary>
        public string DeleteSiteCollection(string sSiteURL, string sWebApp)
        {
            return "Error: Site Collections can only be created in MOSS2007";
        }

        /// <summary>
        /// Saves the web description with Update; sErrors is null on success and holds the
        /// exception message otherwise, instead of an exception being thrown.
        /// </summary>
        public void SetSiteDescription(string sSiteURL, string sWebID, string sDescription, out string sErrors)
        {
            SiteContext ctx = null;
            sErrors = null;

            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                ctx.Web.Description = sDescription;
                ctx.Web.Update();
            }
            catch (Exception x)
            {
                sErrors = x.Message;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Writes one entry under the fixed event source; any exception from creating or writing
        /// the entry is swallowed, so a logging failure doesn't reach the caller or turn a result
        /// into a failure.
        /// </summary>
        private static void LogEvent(string sMessage, EventLogEntryType type)
        {
            try
            {
                EventLog eventLog = new EventLog();
                eventLog.Source = "Brabefen SharePoint Extensions";
                eventLog.WriteEntry(sMessage, type);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Cached result of the registry check; static, so it is shared by every instance in the
        /// process.
        /// </summary>
        private static bool s_bFullLogging = false;
        /// <summary>
        /// Set once the registry has been consulted; after that first check, later changes to the
        /// registry value aren't read while the process keeps running.
        /// </summary>
        private static bool s_bFullLoggingChecked = false;
        private static bool FullLogging
        {
            get
            {
                if (!s_bFullLoggingChecked)
                {
                    try
                    {
                        // The flag is set before the registry is opened, so a failed read, caught
                        // below, still counts as checked and leaves full logging off for the rest
                        // of the process.
                        s_bFullLoggingChecked = true;
                        RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Brabefen\\Service");
                        if (key == null) s_bFullLogging = false;
                        else
                        {
                            object o = key.GetValue("FullLogging");
                            if (o == null)
                                s_bFullLogging = false;
                            else
                                s_bFullLogging = (o.ToString().ToLower() == "true");
                        }
                    }
                    catch
                    {
                    }
                }

                return s_bFullLogging;
            }
        }

        private readonly string[] SqlAddUserIncludedFields = new string[] { "_ModerationComments", "Notes", "Locale", "CalendarType", "AdjustHijriDays", "TimeZone", "AltCalendarType", "CalendarViewOptions", "WorkDays", "WorkDayStartHour", "WorkDayEndHour", "Picture", "Department", "JobTitle", "WorkPhone", "Office", "WebSite", "SPSResponsibility", "Title", "Name", "EMail", "SipAddress", "Time24", "IsSiteAdmin", "Deleted", "IsActive", "FirstName", "LastName", "UserName", "Order", "MetaInfo" };

        /// <summary>
        /// Forwards to the full overload with a null check-in type.
        /// </summary>
        public void UploadDocument(string sSiteURL, string sWebID, string sFileName,
                        string sTargetFolder, Byte[] fileContents,
                        string sPostBody,
                        string sCreatedOn, string sModifiedOn,
                        string sCreatedBy, string sModifiedBy, string sCurrentUser, string sVersionModifiedOn, string versionModifiedBy,
                        string sXMLMetadata)
        {
            UploadDocument(sSiteURL, sWebID, sFileName, sTargetFolder, fileContents, sPostBody, sCreatedOn, sModifiedOn,
                sCreatedBy, sModifiedBy, sCurrentUser, sVersionModifiedOn, versionModifiedBy, sXMLMetadata, null);
        }

        /// <summary>
        /// Adds a file to a folder with its original creator, editor and times. Dates are parsed in
        /// en-US format, the users are resolved with a fallback to sCurrentUser, the times are
        /// converted to UTC for Files.Add, and when the SharePoint assembly version starts with 12.
        /// the item's metadata fields are written afterwards. Metadata field errors only turn the
        /// success log entry into a warning; any other failure is logged and rethrown.
        /// </summary>
        public void UploadDocument(string sSiteURL, string sWebID, string sFileName,
                string sTargetFolder, Byte[] fileContents,
                string sPostBody,
                string sCreatedOn, string sModifiedOn,
                string sCreatedBy, string sModifiedBy, string sCurrentUser, string sVersionModifiedOn, string versionModifiedBy,
                string sXMLMetadata, string sCheckinType)
        {

            string sParameters = "";

            SiteContext ctx = null;
            SPDocumentLibrary list = null;
            SPFolder targetFolder = null;
            SPUser createdSpUser = null;
            SPUser modifiedSpUser = null;
            SPFile newFile = null;

            try
            {
                try
                {
                    // A fixed en-US culture means the incoming date strings are read month first
                    // whatever the server's own culture is.
                    IFormatProvider format = new CultureInfo("en-US", true);
                    // An unparsable or null date throws here, before sParameters is filled, so the
                    // logged failure message has no parameter list.
                    DateTime createdOn = DateTime.Parse(sCreatedOn, format);
                    DateTime modifiedOn = DateTime.Parse(sModifiedOn, format);
                    DateTime versionModifiedOn = DateTime.Parse(sVersionModifiedOn, format);

                    sParameters = string.Format(" SiteURL: {0}\n sFileName: {1}\n TargetFolder: {2}\n CreatedOn: {3}\n ModifiedOn: {4}\n CreatedBy: {5}\n ModifiedBy: {6}\n CurrentUser: {7}\nVersionModifiedOn: {8}\nVersionModifiedBy: {9}", sSiteURL, sFileName, sTargetFolder, createdOn, modifiedOn, sCreatedBy, sModifiedBy, sCurrentUser, versionModifiedOn, versionModifiedBy);

                    ctx = new SiteContext(sSiteURL, sWebID);

                    if (fileContents == null)
                        throw new Exception("No file contents were specified");

                    // When a version editor is supplied, that version's editor and time replace
                    // the item-level ModifiedBy and ModifiedOn for every step below.
                    if (versionModifiedBy != null)
                    {
                        sModifiedBy = versionModifiedBy;
                        modifiedOn = versionModifiedOn;
                    }

                    targetFolder = ctx.Web.GetFolder(sTargetFolder);

                    // if the created/modified usernames could not be found, use 
                    // the current user (ie the migration admin)
                    createdSpUser = LookupUser(ctx.Web, sCreatedBy, sCurrentUser);
                    modifiedSpUser = LookupUser(ctx.Web, sModifiedBy, sCurrentUser);

                    // DateTime.MinValue is taken as no date and becomes the current time; either
                    // way the value is treated as local time of the web's regional time zone and
                    // converted to UTC before being handed to Files.Add.
                    DateTime dtCreate = createdOn != DateTime.MinValue ? ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(createdOn) : ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(DateTime.Now);
                    DateTime dtMod = modifiedOn != DateTime.MinValue ? ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(modifiedOn) : ctx.Web.RegionalSettings.TimeZone.LocalTimeToUTC(DateTime.Now);

                    string sComment = "";
                    if (sPostBody != null)
                    {
                        // Pulls the comment parameter out of a form-encoded post body:
                        // "a=1&comment=Fixed%20typo&b=2" yields "Fixed typo". The value needs a
                        // following &; when comment is the last parameter or its value is empty,
                        // sComment stays empty.
                        int iIndex = sPostBody.IndexOf("&comment=");
                        if (iIndex >= 0)
                        {
                            iIndex = iIndex + "&comment=".Length;
                            int iIndex2 = sPostBody.IndexOf("&", iIndex);
                            if (iIndex2 > iIndex)
                            {
                                sComment = sPostBody.Substring(iIndex, iIndex2 - iIndex);
                                sComment = HttpUtility.UrlDecode(sComment);
                            }
                        }
                    }

                    bool bVersioning = false;

                    // With an empty target folder no library is looked up, so list stays null and
                    // both the metadata step and the versioning restore below are skipped.
                    if (sTargetFolder != "")
                    {
                        list = ctx.Web.Lists[targetFolder.ContainingDocumentLibrary] as SPDocumentLibrary;
                        bVersioning = list.EnableVersioning;
                    }

                    string sERROR = string.Empty;
                    try
                    {
                        // This overload of Files.Add stores the resolved creator and editor and
                        // the UTC times along with the contents.
                        newFile = targetFolder.Files.Add(sFileName, fileContents, createdSpUser, modifiedSpUser, dtCreate, dtMod);
                        try
                        {
                            // Both conditions must hold: the SharePoint assembly version must
                            // start with 12. and the target library must be known.
                            if (GetSharePointVersion().StartsWith("12.") && list != null)
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                if (sXMLMetadata != null && sXMLMetadata.Length > 0)
                                {
                                    xmlDoc.LoadXml(sXMLMetadata);
                                    try
                                    {
                                        // Field errors are kept in sERROR instead of failing the
                                        // upload; the file stays added and the remaining steps
                                        // still run.
                                        UpdateItemMetadata(list, newFile.Item, xmlDoc, sCurrentUser, ctx, false, true);
                                    }
                                    catch (Exception x)
                                    {
                                        sERROR = x.Message;
                                    }
                                }
                                // These assignments come after the XML metadata, so creator,
                                // editor and dates from the upload arguments win over any values
                                // in sXMLMetadata; here the unconverted local times are used.
                                newFile.Item["Editor"] = modifiedSpUser;
                                newFile.Item["Modified_x0020_By"] = modifiedSpUser;
                                newFile.Item["Author"] = createdSpUser;
                                newFile.Item["Created"] = createdOn != DateTime.MinValue ? createdOn : DateTime.Now;
                                newFile.Item["Modified"] = modifiedOn != DateTime.MinValue ? modifiedOn : DateTime.Now;

                                // The content type is captured before Update; if the save changed
                                // it, a second Update restores it together with Modified and
                                // Editor so those keep the migrated values too.
                                string sContentType = newFile.Item["ContentType"].ToString();
                                string sContentTypeID = newFile.Item["ContentTypeId"].ToString();

                                newFile.Item.Update();

                                if (newFile.Item["ContentType"].ToString() != sContentType)
                                {
                                    newFile.Item["ContentType"] = sContentType;
                                    newFile.Item["ContentTypeId"] = sContentTypeID;
                                    newFile.Item["Modified"] = modifiedOn != DateTime.MinValue ? modifiedOn : DateTime.Now;
                                    newFile.Item["Editor"] = modifiedSpUser;
                                    newFile.Item.Update();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // The outer handler logs the failure and reports it to the caller.
                            throw;
                        }
                    }
                    finally
                    {
                        //Enable versioning back if it was disabled
                        if (list != null)
                        {
                            list.EnableVersioning = bVersioning;
                            list.Update();
                        }
                    }
                    if (FullLogging)
                    {
                        // sERROR only changes which success message is logged; with FullLogging
                        // off, metadata problems leave no trace.
                        if (sERROR != string.Empty)
                        {
                            string sMessage = "MLSPServiceMethods.UploadDocument() Succeeded with warnings when updating item metadata.\n" + sParameters;
                            LogEvent(sMessage, EventLogEntryType.Warning);
                        }
                        else
                        {
                            string sMessage = "MLSPServiceMethods.UploadDocument() Succeeded.\n" + sParameters;
                            LogEvent(sMessage, EventLogEntryType.Warning);
                        }
                    }
                }
                catch (Exception x)
                {
                    // Any failure above, including errors rethrown from the version-specific
                    // block, is logged with the parameter list and rethrown as a new Exception
                    // carrying the text.
                    string sMessage = "MLSPServiceMethods.UploadDocument() Failed\n" + sParameters + "\nException: " + x.Message + ", " + x.StackTrace;

                    LogEvent(sMessage, EventLogEntryType.Error);

                    throw new Exception(sMessage);
                }
            }
            finally
            {
                if (ctx != null)
                {
                    ctx.Close();
                    ctx = null;
                }

                list = null;

                targetFolder = null;

                createdSpUser = null;
                modifiedSpUser = null;

                newFile = null;

                // Assigning null only clears this method's copy of the reference; the caller's
                // array is untouched.
                fileContents = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Applies one moderation outcome to an item and does nothing on an unmoderated list.
        /// Approved saves the item while moderation is switched off on the list and then turns
        /// moderation back on; Pending only re-saves the item; every other status is written, with
        /// sComment, through ModerationInformation. sComment is used only in that last branch.
        /// </summary>
        private static void SetModerationStatus(SPListItem item, SPModerationStatusType status, string sComment)
        {
            if (!item.ParentList.EnableModeration) return;

            if (status == SPModerationStatusType.Approved)
            {
                item.ParentList.EnableModeration = false;
                item.ParentList.Update();
                // Assigning Modified and Editor to themselves includes their current values in the
                // Update, so the item is saved with its existing time and editor.
                item["Modified"] = item["Modified"];
                item["Editor"] = item["Editor"];
                item.Update();
                item.ParentList.EnableModeration = true;
                item.ParentList.Update();
            }
            else if (status == SPModerationStatusType.Pending)
            {
                // Code to make a file pending is a bit hairy
                // Don't update status yet! Do this later to prevent grey out files hell
                item["Modified"] = item["Modified"];
                item["Editor"] = item["Editor"];
                item.Update();
            }
            else
            {
                item.ModerationInformation.Status = status;
                item.ModerationInformation.Comment = sComment;
                item.Update();
            }
        }


        #region Web User Data...

        /// <summary>
        /// Adds a login to the site collection's users and returns the new user's XML. The part
        /// after the backslash, or the whole login when there is none, is looked up in the
        /// directory with an empty domain, and whatever that lookup returns replaces the sName and
        /// sEmail arguments.
        /// </summary>
        public string AddUser(string sSiteURL, string sWebID,
           string sLogin, string sName, string sEmail, string sNotes)
        {

            string sParameters = "";

            SiteContext ctx = null;

            try
            {
                sParameters = " sSiteURL: " + sSiteURL + "\n sLogin: " + sLogin;

                string sDomain = "";

                string[] os = sLogin.Split('\\');
                if (os.Length == 2)
                    sDomain = os[1];
                else
                    sDomain = os[0];

                ctx = new SiteContext(sSiteURL, sWebID);
                SPWeb oWeb = ctx.Web.Site.RootWeb;

                try
                {
                    SPUserCollection users = oWeb.SiteUsers;
                    bool bCanBeDomainGroup = false;

                    string sUserLogin = "";
                    try
                    {
                        // GetUserInformation empties its out values before it can throw, so when
                        // the lookup fails or finds nothing the user is added with an empty name
                        // and email; the empty catch lets the add go ahead either way.
                        GetUserInformation("", sDomain, out sUserLogin, out sEmail, out sName, bCanBeDomainGroup);
                    }

                    catch (Exception)
                    {
                    }

                    SPUserInfo newUser = new SPUserInfo();
                    newUser.LoginName = sLogin;
                    newUser.Name = sName;
                    newUser.Email = sEmail;
                    newUser.Notes = sNotes;

                    // The user is added through a one-element batch and then read back by login
                    // from the same collection to produce the returned XML.
                    users.AddCollection(new SPUserInfo[] { newUser });

                    SPUser user = users[sLogin];
                    ctx.Web.Update();

                    if (FullLogging)
                    {
                        string sMessage = "MLSPServiceMethods.AddUser() Succeeded\n" + sParameters;
                        LogEvent(sMessage, EventLogEntryType.Warning);
                    }

                    return (user.Xml);
                }
                finally
                {
                    if (oWeb != null) oWeb.Dispose();
                }

            }

            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.AddUser() Failed.\n" + sParameters + "\nException: " + x.Message + ", " + x.StackTrace;

                // This failure path isn't written to the event log; only the caller receives the
                // message and stack text.
                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Removes the login from the web's site users; the rethrown message keeps only the
        /// original text, without stack trace or logging.
        /// </summary>
        public void DeleteUser(string sSiteURL, string sWebID, string sLogin)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                ctx.Web.SiteUsers.Remove(sLogin);
            }
            catch (Exception x)
            {
                throw new Exception("DeleteUser failed: " + x.Message);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Assigns every out parameter and then always throws.
        /// </summary>
        public string SqlAddUser(string sSiteURL, string sWebID, string userXml, string sCurrentUser, out bool bUsedSql, out bool bFailedInDangerZone, out string sWarnings, out string sErrors)
        {
            bUsedSql = false;
            bFailedInDangerZone = false;
            sWarnings = null;
            sErrors = null;

            throw new Exception("SqlAddUser is only available on a SharePoint 2007 Server");
        }

        /// <summary>
        /// Converts a SID string to its binary form and returns null both when the API reports
        /// failure and when anything throws. The byte count comes from GetLengthSid, so a SID with
        /// two sub-authorities copies 16 bytes.
        /// </summary>
        private byte[] StringToSid(string Sid)
        {
            IntPtr pSid = new IntPtr();
            int BytesToCopy = -1;

            try
            {
                if (ConvertStringSidToSid(Sid, ref pSid))
                {
                    BytesToCopy = GetLengthSid(pSid);
                    byte[] CopyOfBytes = new byte[BytesToCopy];
                    Marshal.Copy(pSid, CopyOfBytes, 0, BytesToCopy);
                    return CopyOfBytes;
                }
                else
                    return null;
            }

            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up a content type ID for the site in the ContentTypes table by site ID and
        /// ResourceDir. Both values travel as command parameters, and a null name is sent as an
        /// empty string. The connection is opened only if it was closed and then closed again,
        /// leaving an already open connection as the caller had it.
        /// </summary>
        private byte[] GetUserContentTypeID(SiteContext ctx, SqlConnection connection, string ContentTypeName)
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                cmd.CommandText = @"select ContentTypeID from ContentTypes where SiteId = @SiteId and ResourceDir = @ResourceDir";
                cmd.Parameters.AddWithValue("@SiteId", ctx.Site.ID.ToString());
                cmd.Parameters.AddWithValue("@ResourceDir", ContentTypeName ?? "");

                bool bOpenedConnection = false;

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                    bOpenedConnection = true;
                }

                object o = cmd.ExecuteScalar();

                if (bOpenedConnection)
                    connection.Close();

                try
                {
                    // ExecuteScalar gives null when no row matches, which casts to a null array; a
                    // DBNull or any non-binary value makes the cast throw and also ends as null.
                    byte[] bytes = (byte[])o;
                    return bytes;
                }
                catch
                {
                    return null;
                }
            }
            catch (Exception x)
            {
                throw new Exception("Failed to fetch ContentType ID: " + x.Message);
            }
        }

        /// <summary>
        /// Reads one site user through the object model and returns a single User element with ID,
        /// Name, LoginName, Email, Notes, IsDomainGroup, IsSiteAdmin and Sid attributes. Errors
        /// propagate to the caller unlogged. The context is created before the try; a constructor
        /// failure has already closed what it opened, so there's nothing for the finally to
        /// release.
        /// </summary>
        public string SqlGetUser(string sSiteURL, string sWebID, string sLoginName)
        {
            SiteContext ctx = new SiteContext(sSiteURL, sWebID);
            try
            {

            SPUser oUser = ctx.Web.SiteUsers[sLoginName];

            StringBuilder sb = new StringBuilder();
            System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(new StringWriter(sb));
            xw.WriteStartElement("User");
            xw.WriteAttributeString("ID", oUser.ID.ToString());
            xw.WriteAttributeString("Name", oUser.Name);
            xw.WriteAttributeString("LoginName", oUser.LoginName);
            xw.WriteAttributeString("Email", oUser.Email);
            xw.WriteAttributeString("Notes", oUser.Notes);
            xw.WriteAttributeString("IsDomainGroup", oUser.IsDomainGroup.ToString());
            xw.WriteAttributeString("IsSiteAdmin", oUser.IsSiteAdmin.ToString());

            System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();

            xw.WriteAttributeString("Sid", oUser.Sid);
            xw.WriteEndElement();
            xw.Flush();
            return sb.ToString();
            }
            finally
            {
                ctx.Close();
            }


        }


        #endregion
        #region User Profiles...

        /// <summary>
        /// Returns &lt;UserProfile&gt; with one child per profile property that has a value, each
        /// holding a Value element with the value's string form; on failure it returns null and
        /// puts the message in sErrors.
        /// </summary>
        public string GetUserProfile(string sSiteURL, string sWebID, string sLoginName, out string sErrors)
        {
            SiteContext ctx = null;
            sErrors = null;

            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                Microsoft.SharePoint.Portal.UserProfiles.UserProfileManager userManager = new Microsoft.SharePoint.Portal.UserProfiles.UserProfileManager(PortalApplication.GetContext(portalSite.ID));
                Microsoft.SharePoint.Portal.UserProfiles.UserProfile userProfile = userManager.GetUserProfile(sLoginName);

                StringBuilder sb = new StringBuilder();
                XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));

                xw.WriteStartElement("UserProfile");

                foreach (Microsoft.SharePoint.Portal.UserProfiles.Property oProp in userProfile.ProfileManager.Properties)
                {
                    if (userProfile[oProp.Name] != null)
                    {
                        xw.WriteStartElement(oProp.Name);
                        xw.WriteElementString("Value", userProfile[oProp.Name].ToString());
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();
                xw.Flush();
                return sb.ToString();
            }

            catch (Exception x)
            {
                sErrors = x.Message;
                return null;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Writes profile properties from XML whose root's child elements are named after
        /// properties and whose text is the new value, then commits the profile once. Children
        /// naming unknown properties are skipped.
        /// </summary>
        public void SetUserProfileProperties(string sSiteURL, string sWebID,
            string sLoginName, string sPropertyXml, bool bCreateIfNotFound, out string sErrors)
        {


            SiteContext ctx = null;
            sErrors = null;

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(sPropertyXml);

                XmlNode xmlRootNode = xmlDocument.DocumentElement;

                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                Microsoft.SharePoint.Portal.UserProfiles.UserProfileManager userManager = new Microsoft.SharePoint.Portal.UserProfiles.UserProfileManager(PortalApplication.GetContext(portalSite.ID));
                Microsoft.SharePoint.Portal.UserProfiles.UserProfile userProfile = null;
                try
                {
                    // Only a user-not-found error with bCreateIfNotFound set creates the profile;
                    // every other lookup failure is swallowed and leaves userProfile null, which
                    // makes the loop below throw and ends in sErrors.
                    userProfile = userManager.GetUserProfile(sLoginName);
                }
                catch (Exception x)
                {
                    if (x is Microsoft.SharePoint.Portal.UserProfiles.UserNotFoundException)
                    {
                        if (bCreateIfNotFound)
                        {
                            userProfile = userManager.CreateUserProfile(sLoginName);
                        }
                    }
                }

                foreach (XmlNode propertyNode in xmlRootNode.ChildNodes)
                {
                    Microsoft.SharePoint.Portal.UserProfiles.Property pro = userProfile.ProfileManager.Properties.GetPropertyByName(propertyNode.Name);
                    if (pro != null)
                    {
                        // The first child node's Value is the element's text; an empty element has
                        // no child, so the read throws and nothing is committed, including
                        // properties set earlier in the loop.
                        string value = propertyNode.ChildNodes[0].Value;
                        userProfile[propertyNode.Name] = CastToUserProfileValue(value, pro.Type);
                    }
                }

                userProfile.Commit();
            }

            catch (Exception x)
            {
                sErrors = x.Message;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// "date" and "datenoyear" are parsed with the server's current culture, "unique
        /// identifier" must be a Guid string, and any other type name passes the text through
        /// unchanged.
        /// </summary>
        private object CastToUserProfileValue(string value, string type)
        {
            switch (type)
            {
                case "datenoyear":
                case "date":
                    return DateTime.Parse(value);
                case "unique identifier":
                    return new Guid(value);
                default:
                    return value;
            }
        }



        #endregion

        #region Audiences...

        /// <summary>
        /// Lists every audience of the portal found from the web's URL as
        /// &lt;AudienceCollection&gt; with one Audience element each; errors return null with the
        /// message in sErrors.
        /// </summary>
        public string GetAudienceCollection(string sSiteURL, string sWebID, out string sErrors)
        {
            SiteContext ctx = null;
            sErrors = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));
                xw.WriteStartElement("AudienceCollection");

                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                Microsoft.SharePoint.Portal.Audience.AudienceManager audMgr = new Microsoft.SharePoint.Portal.Audience.AudienceManager(PortalApplication.GetContext(portalSite.ID));

                foreach (Microsoft.SharePoint.Portal.Audience.Audience audience in audMgr.Audiences)
                {
                    WriteAudienceXml2003(audience, xw);
                }

                xw.WriteEndElement();
                xw.Flush();
                return sb.ToString();
            }

            catch (Exception x)
            {
                sErrors = x.Message;
                return null;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Writes one Audience element with its ID, name, description, site, group operation and
        /// membership count, then a Rule child per audience rule. Anything that throws while
        /// reading the rules is swallowed, so an audience can come out with fewer or no Rule
        /// children.
        /// </summary>
        private void WriteAudienceXml2003(Audience audience, XmlTextWriter writer)
        {
            writer.WriteStartElement("Audience");
            writer.WriteAttributeString("ID", audience.AudienceID.ToString());
            writer.WriteAttributeString("Name", audience.AudienceName);
            writer.WriteAttributeString("Description", audience.AudienceDescription);
            writer.WriteAttributeString("Site", audience.AudienceSite);
            writer.WriteAttributeString("GroupOperation", audience.GroupOperation.ToString());
            writer.WriteAttributeString("MemberShipCount", audience.MemberShipCount.ToString());

            try
            {
                // Audience.Rules. seems to cause unhandled exceptions - just ignore these

                if (audience.AudienceRules != null)
                {
                    foreach (object obj in audience.AudienceRules)
                    {
                        AudienceRuleComponent rule = (AudienceRuleComponent)obj;
                        writer.WriteStartElement("Rule");
                        writer.WriteAttributeString("LeftContent", rule.m_LeftContent);
                        writer.WriteAttributeString("Operator", rule.m_Operator);
                        writer.WriteAttributeString("RightContent", rule.m_RightContent);
                        writer.WriteEndElement();
                    }
                }
            }
            catch
            {
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates or updates an audience from XML whose root has Name, Description and
        /// GroupOperation attributes and whose child elements are rules. The rule list is cleared
        /// and rebuilt from the children, committed, and the saved audience is returned in the same
        /// XML form as the collection listing; errors return null with the message in sErrors.
        /// </summary>
        public string UpdateAudience(string sSiteURL, string sWebID, string sAudienceXml, bool bCreateIfDoesNotExist, out string sErrors)
        {
            SiteContext ctx = null;
            sErrors = null;

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(sAudienceXml);

                XmlNode xmlRootNode = xmlDocument.DocumentElement;

                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                Microsoft.SharePoint.Portal.Audience.AudienceManager audMgr = new Microsoft.SharePoint.Portal.Audience.AudienceManager(PortalApplication.GetContext(portalSite.ID));

                Audience audience = null;

                try
                {
                    // Any failure of the name lookup counts as not found: the audience is created
                    // when allowed, otherwise the method fails with "Audience does not exist".
                    audience = audMgr.GetAudience(xmlRootNode.Attributes["Name"].Value);
                }
                catch
                {
                    if (bCreateIfDoesNotExist)
                        audience = audMgr.Audiences.Create(xmlRootNode.Attributes["Name"].Value, xmlRootNode.Attributes["Description"].Value);
                    else
                        throw new Exception("Audience does not exist");
                }

                AudienceGroupOperation op = AudienceGroupOperation.AUDIENCE_AND_OPERATION;

                // The match is exact and case-sensitive: AUDIENCE_OR_OPERATION selects OR, while a
                // lower-case spelling throws "Invalid GroupOperation" before any rule is changed.
                switch (xmlRootNode.Attributes["GroupOperation"].Value)
                {
                    case "AUDIENCE_AND_OPERATION":
                        op = AudienceGroupOperation.AUDIENCE_AND_OPERATION;
                        break;
                    case "AUDIENCE_MIX_OPERATION":
                        op = AudienceGroupOperation.AUDIENCE_MIX_OPERATION;
                        break;
                    case "AUDIENCE_NOGROUP_OPERATION":
                        op = AudienceGroupOperation.AUDIENCE_NOGROUP_OPERATION;
                        break;
                    case "AUDIENCE_OR_OPERATION":
                        op = AudienceGroupOperation.AUDIENCE_OR_OPERATION;
                        break;
                    default:
                        throw new Exception("Invalid GroupOperation");
                }

                audience.AudienceDescription = xmlRootNode.Attributes["Description"].Value;
                audience.GroupOperation = op;

                audience.AudienceRules.Clear();

                // Every child node is read as a rule, so each must carry LeftContent, Operator and
                // RightContent attributes; a missing one throws before Commit is reached.
                foreach (XmlNode ruleNode in xmlRootNode.ChildNodes)
                {
                    AudienceRuleComponent rule = new AudienceRuleComponent();
                    rule.m_LeftContent = ruleNode.Attributes["LeftContent"].Value;
                    rule.m_Operator = ruleNode.Attributes["Operator"].Value;
                    rule.m_RightContent = ruleNode.Attributes["RightContent"].Value;

                    audience.AudienceRules.Add(rule);
                }

                audience.Commit();

                StringBuilder sb = new StringBuilder();
                XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));

                WriteAudienceXml2003(audience, xw);

                xw.Flush();
                return sb.ToString();
            }

            catch (Exception x)
            {
                sErrors = x.Message;
                return null;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Removes the audience by name from the portal's audience collection; failures go to
        /// sErrors rather than being thrown.
        /// </summary>
        public void DeleteAudience(string sSiteURL, string sWebID,
            string sAudienceName, out string sErrors)
        {


            SiteContext ctx = null;
            sErrors = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                Microsoft.SharePoint.Portal.Audience.AudienceManager audMgr = new Microsoft.SharePoint.Portal.Audience.AudienceManager(PortalApplication.GetContext(portalSite.ID));

                audMgr.Audiences.Remove(sAudienceName);
            }

            catch (Exception x)
            {
                sErrors = x.Message;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Returns &lt;PortalListingCollection&gt; with a Listing element for each listing of the
        /// area whose ID is the web's ID, but only for listings that have audiences. AudienceString
        /// joins each audience as a quoted item: two audiences a and b give 'a','b'.
        /// </summary>
        public string GetAreaListingAudienceSettings(string sSiteURL, string sWebID, out string sErrors)
        {


            sErrors = null;
            SiteContext ctx = null;

            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                PortalContext portalContext = PortalApplication.GetContext(portalSite);
                Microsoft.SharePoint.Portal.SiteData.Area area = Microsoft.SharePoint.Portal.SiteData.AreaManager.GetArea(portalContext, ctx.Web.ID);

                StringBuilder sb = new StringBuilder();
                XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));

                xw.WriteStartElement("PortalListingCollection");

                foreach (Microsoft.SharePoint.Portal.SiteData.AreaListing listing in area.Listings)
                {
                    if (listing.Audiences != null && listing.Audiences.Length > 0)
                    {
                        xw.WriteStartElement("Listing");
                        xw.WriteAttributeString("URL", listing.URL);

                        string sAudiences = "";

                        for (int i = 0; i < listing.Audiences.Length; i++)
                        {
                            if (sAudiences.Length > 0) sAudiences = sAudiences + ",";
                            sAudiences = sAudiences + "'" + listing.Audiences[i].ToString() + "'";
                        }

                        xw.WriteAttributeString("AudienceString", sAudiences);
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();
                xw.Flush();
                return sb.ToString();
            }

            catch (Exception x)
            {
                sErrors = x.Message;
                return null;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Finds the listing with the given ID in the web's area and returns its HTML, with a
        /// missing blob returned as an empty string. No matching listing also returns null but
        /// leaves sErrors null, which tells it apart from a failure.
        /// </summary>
        public string GetAreaListingHtmlBlob(string sSiteURL, string sWebID, string sListingId, out string sErrors)
        {


            sErrors = null;
            SiteContext ctx = null;

            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                string sPortalUrl = ctx.Web.Url;
                int iPos = sPortalUrl.IndexOf("://");
                if (iPos >= 0)
                {
                    iPos = sPortalUrl.IndexOf("/", iPos + "://".Length);
                    if (iPos >= 0)
                    {
                        sPortalUrl = sPortalUrl.Substring(0, iPos);
                    }
                }
                sPortalUrl = sPortalUrl + ctx.Web.PortalUrl;

                TopologyManager topMgr = new TopologyManager();
                PortalSite portalSite = topMgr.PortalSites[new Uri(sPortalUrl)];

                PortalContext portalContext = PortalApplication.GetContext(portalSite);
                Microsoft.SharePoint.Portal.SiteData.Area area = Microsoft.SharePoint.Portal.SiteData.AreaManager.GetArea(portalContext, ctx.Web.ID);

                Guid listingID = new Guid(sListingId);

                foreach (Microsoft.SharePoint.Portal.SiteData.AreaListing listing in area.Listings)
                {
                    if (listing.ID.Equals(listingID))
                    {
                        string sHtml = listing.HtmlBlob;
                        return sHtml == null ? "" : sHtml;
                    }
                }

                return null;
            }

            catch (Exception x)
            {
                sErrors = x.Message;
                return null;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// This getter and the next three members always throw, so callers must treat tree view and
        /// quick launch settings as unsupported here.
        /// </summary>
        public bool GetWebTreeViewEnabled(string sSiteURL, string sWebID, out string sErrors)
        {
            throw new Exception("Tree View Enabled settings cannot be retrieved on a WSS 2.0 or SPS 2003 server");
        }

        public void SetWebTreeViewEnabled(string sSiteURL, string sWebID, bool bValue, out string sErrors)
        {
            throw new Exception("Tree View Enabled settings cannot be set on a WSS 2.0 or SPS 2003 server");
        }

        public bool GetWebQuickLaunchEnabled(string sSiteURL, string sWebID, out string sErrors)
        {
            throw new Exception("Quick Launch Enabled settings cannot be retrieved on a WSS 2.0 or SPS 2003 server");

        }

        public void SetWebQuickLaunchEnabled(string sSiteURL, string sWebID, bool bValue, out string sErrors)
        {
            throw new Exception("Quick Launch Enabled settings cannot be set on a WSS 2.0 or SPS 2003 server");
        }

        #endregion

        /// <summary>
        /// Resolves a user by login in the site collection's root web. A leading "id;#" prefix is
        /// stripped first, so "7;#DOMAIN\account" is looked up as DOMAIN\account. If that fails for
        /// any reason, the fallback login is tried unchanged, and if that also fails the web's
        /// current user is returned.
        /// </summary>
        private static SPUser LookupUser(SPWeb spWeb, string sUserIn, string sUserToFallBackOn)
        {
            try
            {
                // A null user goes straight to the fallback path through this exception.
                if (sUserIn == null) throw new Exception("Source user was empty");

                string sUser = StripValuePrefix(sUserIn);

                SPUser spUser = spWeb.Site.RootWeb.SiteUsers[sUser];

                if (spUser == null)
                    throw new Exception("Could not find user: '" + sUserIn + "' in target user collection");

                return spUser;
            }
            catch (Exception)
            {
                try
                {
                    SPUser spUser2 = spWeb.Site.RootWeb.SiteUsers[sUserToFallBackOn];
                    if (spUser2 != null) return spUser2;
                }
                catch
                {
                }

                // Return the current user, not necessarily the site administrator
                return spWeb.CurrentUser;
            }
        }


        /// <summary>
        /// Always reports false with no error text, while the setter below always returns an error
        /// text without throwing.
        /// </summary>
        public bool GetWebInheritsNavigation(string sSiteURL, string sWebID, out string sErrors)
        {
            sErrors = null;
            return false;
        }

        public void SetWebInheritsNavigation(string sSiteURL, string sWebID, bool bInherits, out string sErrors)
        {
            sErrors = "Cannot set global navigation setting of a WSS 2.0 or SPS 2003 site";
        }

        /// <summary>
        /// Applies the named theme and saves the web; failures are returned in sErrors with a
        /// prefix instead of being thrown.
        /// </summary>
        public void SetSiteTheme(string sSiteURL, string sWebID, string sTheme, out string sErrors)
        {
            SiteContext ctx = null;
            sErrors = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                ctx.Web.ApplyTheme(sTheme);
                ctx.Web.Update();
            }
            catch (Exception x)
            {
                sErrors = "Failed to set site theme: " + x.Message;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Writes the two integers to the list's ReadSecurity and WriteSecurity unchanged and saves
        /// the list; failures are rethrown with the message only and aren't logged.
        /// </summary>
        public void SetListSecurityOption(string sSiteURL, string sWebID, string sListGuid, int iReadSecurity, int iWriteSecurity)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                SPList list = ctx.Web.Lists[new Guid(sListGuid)];
                list.ReadSecurity = iReadSecurity;
                list.WriteSecurity = iWriteSecurity;
                list.Update();
            }
            catch (Exception x)
            {
                throw new Exception("SetListSecurity failed: " + x.Message);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Runs sXml as a batch through ProcessBatchData and returns its result XML unexamined, so
        /// the caller must read that result itself.
        /// </summary>
        public string AddListItems(string sSiteURL, string sWebID, string sXml)
        {
            string sParameters = "";

            SiteContext ctx = null;

            try
            {
                sParameters = " sSiteURL: " + sSiteURL + "\n sXml: " + sXml;

                ctx = new SiteContext(sSiteURL, sWebID);

                string sResult = ctx.Web.ProcessBatchData(sXml);
                if (FullLogging)
                {
                    string sMessage = "MLSPServiceMethods.AddListItems() Succeeeded\n" + sParameters;
                    LogEvent(sMessage, EventLogEntryType.Warning);
                }

                return sResult;
            }

            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.AddListItems() Failed.\n" + sParameters + "\nException: " + x.Message + ", " + x.StackTrace;

                LogEvent(sMessage, EventLogEntryType.Error);

                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null)
                {
                    ctx.Close();
                    ctx = null;
                }
            }

        }


        public string AddDiscussionItem(string sSiteURL, string sWebID, string sListGUID, string sParentDiscussionGUID, string sDiscussionXml, string[] fileAttachmentNames,
                                          byte[][] fileAttachments)
        {

            return null;
        }

        public string AddSurveyItem(string sSiteURL, string sWebID, string sListGUID, string sSurveyXml, int iExistingIDToUpdate)
        {
            return "Copying survey items is only supported when migrating to SharePoint V3";
        }

        public string AddWebPart(string sSiteURL, string sWebID, string sPageUrl, string sWebPartXml, string sZoneId, ref string sErrors)
        {
            throw new Exception("Web Parts can only be added to 2003 sites using web service calls.");
        }

        /// <summary>
        /// Deletes the web parts on the page's shared view except those whose type is listed, those
        /// in the MeetingSummary or MeetingNavigator zones, and list views that are visible or
        /// titled. Failures end in sErrors instead of an exception.
        /// </summary>
        public void DeleteAllWebParts(string sSiteURL, string sWebID, string sPageUrl, string readonlyWebPartTypes, ref string sErrors)
        {
            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);

                SPWebPartCollection webParts = ctx.Web.GetWebPartCollection(sPageUrl, Storage.Shared);

                // Problem:
                // Cannot copy a SharePoint site's NewsDate Site Property: when the web part is deleted before the copy takes place,
                // the source site's NewsDate web part is lost, and this results in the lost of the Site Property

                // Create an array of web part types that must not be deleted from the target page
                ArrayList readOnlyWebPartTypes = new ArrayList();
                int i = 0;
                // readonlyWebPartTypes is a list of full runtime type names each ending in ';':
                // "A;B;" yields A and B. The last name also needs its ';', since a missing one
                // makes IndexOf return -1 and Substring throw, which ends in sErrors before
                // anything is deleted.
                while(i < readonlyWebPartTypes.Length)
                {
                    int next = readonlyWebPartTypes.IndexOf(';', i);
                    readOnlyWebPartTypes.Add(readonlyWebPartTypes.Substring(i, next-i));
                    i = next + 1;
                }

                // Storage keys are collected first and deleted after the loop, so the collection
                // isn't changed while it is being enumerated.
                ArrayList deleteList = new ArrayList();
                foreach (WebPart webPart in webParts)
                {
                    // Do not delete news date web part
                    if (readOnlyWebPartTypes.Contains(webPart.GetType().ToString()))
                        continue;

                    // Parts in these two zones are always kept.
                    if (webPart.ZoneID == "MeetingSummary" || webPart.ZoneID == "MeetingNavigator")
                        continue;

                    // Only delete list views that are hidden and untitled, ie. that have been created using
                    // the legacy format
                    if (webPart is ListViewWebPart)
                    {
                        try
                        {
                            // If the list or view can't be resolved, the empty catch lets the part
                            // fall through and be deleted like any other.
                            Guid listToLookup = new Guid(((ListViewWebPart)webPart).ListName);
                            SPView spView = ctx.Web.Lists[listToLookup].Views[webPart.StorageKey];
                            if (!spView.Hidden || (spView.Title != null && spView.Title != string.Empty))
                                continue;
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }

                    deleteList.Add(webPart.StorageKey);
                }

                foreach (object deleteID in deleteList)
                {
                    // Use the storage key as some webparts return crappy unique ids
                    webParts.Delete((Guid)deleteID);
                }
            }
            catch (Exception x)
            {
                sErrors = "DeleteAllWebParts failed: " + x.Message;
                return;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Always ends with sErrors set and no exception: the throw inside the try is caught at
        /// once, and the context is never opened.
        /// </summary>
        public void SetWebPartIsIncludedFilter(string sSiteURL, string sWebID, string sPageUrl, string sWebPartID, string sIsIncludedFilterValue, out string sErrors)
        {
            sErrors = null;
            SiteContext ctx = null;
            try
            {
                throw new Exception("Cannot set IsIncludedFilter of web parts on 2003 sites");
            }
            catch (Exception x)
            {
                sErrors = "Failed to set web part IsIncludedFilter value: " + x.Message;
                return;
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }


        public void IncludeSiteInParentSiteNavigation(string sSiteURL, string sWebID, bool bIncludeSite)
        {
            throw new Exception("This setting only applies to MOSS 2007");
        }

        public void IncludeSubSitesInSiteNavigation(string sSiteURL, string sWebID, bool bIncludeSites)
        {
            throw new Exception("This setting only applies to MOSS 2007");
        }

        /// <summary>
        /// Adds and deletes an empty file IncCount times in the library's root folder. Each add
        /// takes the next item ID and deletion doesn't give it back, so with a next ID of 10 and
        /// IncCount 3 the next real item gets 13.
        /// </summary>
        public void IncrimentDocLibIDs(string sSiteURL, string sWebID, string sDocLibId, int IncCount, string sTempFileName)
        {


            SiteContext ctx = null;
            try
            {
                ctx = new SiteContext(sSiteURL, sWebID);
                Guid docLibGuid = new Guid(sDocLibId);
                SPList docLib = ctx.Web.Lists[docLibGuid];
                SPFileCollection fileCol = docLib.RootFolder.Files;
                for (int i = 0; i < IncCount; i++)
                {
                    SPFile tempFile = fileCol.Add(sTempFileName, new byte[0]);
                    fileCol.Delete(tempFile.Url);
                }
            }
            catch (Exception x)
            {
                throw new Exception("IncrimentDocLibIDs failed: " + x.Message);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }

        /// <summary>
        /// Copies values from &lt;Field Name="…"&gt; elements onto the item for each list field
        /// that may be written: non-read-only fields other than Attachments, the author, editor and
        /// date fields when bUpdateEditInfoFields is set, and the content type and e-mail fields
        /// always. It doesn't save the item; the caller must call Update. Per-field failures are
        /// collected and thrown together once every field has been tried.
        /// </summary>
        private void UpdateItemMetadata(SPList spList, SPListItem spListItem, XmlDocument xmlDoc, string sCurrentUser, SiteContext ctx,
            bool bUpdateEditInfoFields, bool bInitializeUsersFieldsWithNull)
        {
            string errors = string.Empty;

            foreach (SPField spField in spList.Fields)
            {
                try
                {
                    bool isModInfoField = (spField.InternalName == "Author" ||
                                          spField.InternalName == "Editor" ||
                                          spField.InternalName == "Created" ||
                                          spField.InternalName == "Modified" ||
                                          spField.InternalName == "DiscussionLastUpdated");

                    bool isContentTypeField = spField.InternalName == "ContentType" || spField.InternalName == "ContentTypeId" || spField.InternalName == "PublishingPageLayout";

                    bool isEmailField = spField.InternalName == "InstanceID" || spField.InternalName == "NameOverloaded" || spField.InternalName == "_EmailInsertsFrom" || spField.InternalName == "_EmailInsertsSubject";

                    if ((!spField.ReadOnlyField && spField.TypeAsString != "Attachments")
                        || (isModInfoField && bUpdateEditInfoFields != false) || isContentTypeField || isEmailField)
                    {
                        // With bInitializeUsersFieldsWithNull set, every writable user field is
                        // cleared even when the XML has no value for it, so such fields end up
                        // empty rather than keeping what the new item was given. UploadDocument
                        // passes true, AddListItem false.
                        if (bInitializeUsersFieldsWithNull && spField.TypeAsString == "User")
                        {
                            spListItem[spField.InternalName] = null;
                        }

                        XmlNode ndValue = xmlDoc.SelectSingleNode("//Field[@Name='" + spField.InternalName + "']");

                        if (ndValue != null)
                        {
                            try
                            {
                                spListItem[spField.InternalName] = CastStringToFieldType(ctx, ndValue.InnerText, spField, sCurrentUser);
                            }
                            catch (Exception x)
                            {
                                throw new Exception("Source Value: " + ndValue.InnerText + ", Exception: " + x.Message);
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Two failing fields produce two lines, each naming the field's internal name
                    // and type; the fields after a failure are still processed.
                    errors = errors + "Error setting field data: Target Field Name: " + spField.InternalName + ", Target Type: " + spField.TypeAsString + ", " + x.Message + "\n";
                }
            }
            if (errors != string.Empty) throw new Exception(errors);
        }

        /// <summary>
        /// Turns the XML text into the value for one field: DateTime text loses a trailing Z and is
        /// parsed with the current culture, User text goes through LookupUser with sCurrentUser as
        /// fallback, and every other type, Text included, passes the string through.
        /// </summary>
        private object CastStringToFieldType(SiteContext ctx, string value, SPField field, string sCurrentUser)
        {
            object returnValue = null;

            switch (field.TypeAsString)
            {
                case "Text":
                    returnValue = value;
                    break;
                case "DateTime":
                    string temp = value;
                    // DateTime.Parse would read a trailing Z as UTC and shift the value to server
                    // local time: yyyy-MM-ddT10:00:00Z on a server two hours ahead of UTC would
                    // become 12:00. Without the Z it stays 10:00 as written.
                    if (temp.EndsWith("Z"))
                        temp = temp.Substring(0, temp.Length - 1);
                    returnValue = DateTime.Parse(temp);
                    break;
                case "User":
                    returnValue = LookupUser(ctx.Web, value, sCurrentUser);
                    break;
                default:
                    returnValue = value;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Creates or updates one list item from field XML, optionally using up item IDs first,
        /// replaces same-named attachments, saves once, approves the item when the XML gives status
        /// 0 on a moderated list, and returns a result XML that embeds the saved item.
        /// </summary>
        public string AddListItem(string sSiteURL, string sWebID, string sXml, string sListGUID, int iRowsToSkip,
            int iExistingItemIDToUpdate, int iAttachmentCount, string[] fileAttachmentNames, Byte[][] fileAttachments,
            string sCurrentUser)
        {

            SiteContext ctx = null;
            string sParameters = "";

            try
            {
                sParameters = string.Format(" sSiteURL: {0}\n sXml: {1}\n sListGUID: {2}\n iRowsToSkip: {3}\n iAttachmentCount: {4}\n", sSiteURL, sXml, sListGUID, iRowsToSkip, iAttachmentCount);

                ctx = new SiteContext(sSiteURL, sWebID);
                SPList spList = ctx.Web.Lists[new Guid(sListGUID)];

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(sXml);

                // Each dummy item is saved and deleted to consume an ID: with a next ID of 5 and
                // iRowsToSkip 2, the dummies take 5 and 6 and the real item gets 7.
                for (int i = 0; i < iRowsToSkip; i++)
                {
                    SPListItem newItem = spList.Items.Add();
                    newItem.Update();
                    newItem.ListItems.DeleteItemById(newItem.ID);
                }

                SPListItem spListItem = null;

                // Zero means add a new item; any other value selects an existing item by ID.
                if (iExistingItemIDToUpdate == 0)
                {
                    spListItem = spList.Items.Add();
                }
                else
                {
                    spListItem = spList.Items.GetItemById(iExistingItemIDToUpdate);
                }

                // bUpdateEditInfoFields is true here, so Author, Editor, Created, Modified and
                // DiscussionLastUpdated from the XML are written too, and user fields aren't
                // cleared first.
                UpdateItemMetadata(spList, spListItem, xmlDoc, sCurrentUser, ctx, true, false);

                if (iAttachmentCount > 0)
                {
                    // Names and contents are parallel arrays; both must hold exactly
                    // iAttachmentCount entries.
                    if (fileAttachmentNames.Length != iAttachmentCount || fileAttachments.Length != iAttachmentCount)
                    {
                        throw new Exception("Invalid number of attachments supplied in fileAttachmentNames, or fileAttachments parameters");
                    }

                    try
                    {
                        for (int i = 0; i < iAttachmentCount; i++)
                        {
                            // Bug fix 8/25/05: Adding an item with attachments that already exist
                            // this occurs if an source item is being updated, but it has the same attachments
                            // in both the source and target

                            // Delete the attachment if it already exists
                            foreach (string fileName in spListItem.Attachments)
                            {
                                // The name comparison is exact and case-sensitive; break leaves
                                // the enumeration right after the delete so the changed collection
                                // isn't enumerated further.
                                if (fileName == fileAttachmentNames[i])
                                {
                                    spListItem.Attachments.Delete(fileAttachmentNames[i]);
                                    break;
                                }
                            }

                            // Then add. If it doesnt already exist, no delete will take place
                            spListItem.Attachments.Add(fileAttachmentNames[i], fileAttachments[i]);
                        }
                    }
                    catch (Exception x)
                    {
                        throw new Exception("Error adding attachments: " + x.Message);
                    }
                }

                // This single Update saves the metadata and the attachment changes together.
                spListItem.Update();

                // This is to enable building of the result XML
                // This is really a backwards bug, but placing this here enables
                // the last written changes to be seen
                if (spListItem.Xml == null)
                {
                    object o2 = spListItem.Attachments;
                }

                // The item's own XML is wrapped in a Results/Result element with fixed Result ID
                // and ErrorCode values.
                string sResult = "<Results xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><Result ID=\"0,New,New\"><ErrorCode>0x00000000</ErrorCode><ID/>" + spListItem.Xml + "</Result></Results>";

                if (spList.EnableModeration)
                {
                    XmlNode ndModerationStatus = xmlDoc.SelectSingleNode("//Field[@Name='_ModerationStatus']");
                    XmlNode ndModerationComments = xmlDoc.SelectSingleNode("//Field[@Name='_ModerationComments']");

                    string sComments = "";
                    if (ndModerationComments != null)
                        sComments = ndModerationComments.InnerText;

                    // This piece of code mimics the actions of the UI when setting the status to Approved!
                    // Ignore the rest of the cases
                    if (ndModerationStatus != null && ndModerationStatus.InnerText == "0")
                    {
                        // Versioning is switched off only for the approval and then set back to
                        // its previous value, each change saved with the list's Update.
                        bool bVersioning = spList.EnableVersioning;

                        spList.EnableVersioning = false;
                        spList.Update();

                        SetModerationStatus(spListItem, SPModerationStatusType.Approved, sComments);

                        spList.EnableVersioning = bVersioning;
                        spList.Update();
                    }
                }

                if (FullLogging)
                {
                    string sMessage = "MLSPServiceMethods.AddListItem() Succeeeded\n" + sParameters;
                    LogEvent(sMessage, EventLogEntryType.Warning);
                }

                return sResult;
            }

            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.AddListItems() Failed: " + x.Message + "\n" + sParameters + "\n\n" + x.StackTrace;

                LogEvent(sMessage, EventLogEntryType.Error);

                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }

        }


        #region Helper Methods


        /// <summary>
        /// Removes everything up to and including the first ";#": "7;#DOMAIN\account" gives
        /// "DOMAIN\account". Text without ";#", or starting with it, is returned unchanged because
        /// the position must be greater than zero.
        /// </summary>
        private static string StripValuePrefix(string strValue)
        {
            int iPos = strValue.IndexOf(";#");
            if (iPos > 0) return strValue.Substring(iPos + 2);
            return strValue;
        }


        #endregion



        #region Alerts


        /// <summary>
        /// Returns &lt;AlertCollection&gt; with an Alert element for each alert whose User is set,
        /// listing title, ID, user login, type, list ID, frequency and event type, with
        /// AlertVersion fixed at V2. A web without an alert collection returns null; other failures
        /// are logged and rethrown.
        /// </summary>
        public string GetAlertCollection(string sSiteURL, string sWebID)
        {
            SiteContext ctx = null;

            SPAlertCollection spAlerts = null;

            StringBuilder sb = new StringBuilder();
            XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));
            xw.WriteStartElement("AlertCollection");

            try
            {
                ctx = new SiteContext(sWebID, sWebID);

                if (ctx.Web.Alerts == null) return null;

                spAlerts = ctx.Web.Alerts;

                foreach (SPAlert alert in spAlerts)
                {
                    // Added the user comparison for some alert which appear to be broken
                    if (alert.User != null)
                    {

                        xw.WriteStartElement("Alert");

                        xw.WriteAttributeString("Title", alert.Title);
                        xw.WriteAttributeString("ID", alert.ID.ToString());
                        xw.WriteAttributeString("User", alert.User.LoginName);

                        xw.WriteAttributeString("AlertType", alert.AlertType.ToString());
                        xw.WriteAttributeString("ListID", alert.ListID.ToString());
                        xw.WriteAttributeString("AlertFrequency", alert.AlertFrequency.ToString());

                        // LinkFilename and ItemIntID are written only for item alerts, each only
                        // when the alert still has an item, and the name only when that item has a
                        // file.
                        if (alert.AlertType == SPAlertType.Item)
                        {
                            if (alert.Item != null && alert.Item.File != null)
                                xw.WriteAttributeString("LinkFilename", alert.Item.File.Name);

                            if (alert.Item != null)
                                xw.WriteAttributeString("ItemIntID", alert.Item.ID.ToString());
                        }

                        xw.WriteAttributeString("EventType", alert.EventType.ToString());
                        xw.WriteAttributeString("AlertVersion", "V2");
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();
                xw.Flush();
                return sb.ToString();
            }

            catch (Exception x)
            {
                string sMessage = "MLSPServiceMethods.GetAlertsCollection() Failed: " + x.Message + "\n\n" + x.StackTrace;
                LogEvent(sMessage, EventLogEntryType.Error);
                throw new Exception(sMessage);
            }
            finally
            {
                if (ctx != null) ctx.Close();
            }
        }


        /// <summary>
        /// Logs an error and returns null without throwing, so the caller sees no exception.
        /// </summary>
        public string AddAlerts(string sSiteURL, string sWebID, string xmlAlerts)
        {
            string sMessage = "MLSPServiceMethods.AddAlerts() Failed: Cannot copy alerts to a SharePoint 2003 site.";
            LogEvent(sMessage, EventLogEntryType.Error);
            return null;
        }

        #endregion


        public string GetVersions(string sSiteURL, string sWebID, string sListGUID, string sFileRef)
        {
            string sdsXml = "";
            return sdsXml;
        }

        public string GetItemVersions(string sSiteURL, string sWebID, string sListGUID, int iID)
        {
            string sdsXml = null;
            return sdsXml;
        }


        public string BreakRoleInheritance(string sSiteURL, string sWebID, string sListGUID, bool bCopyRoleInheritance)
        {
            string sXML = null;
            return sXML;
        }

        /// <summary>
        /// Holds the SPSite and SPWeb opened from one URL for the duration of a single call;
        /// callers create it, use Site and Web, and must call Close in a finally block.
        /// </summary>
        private class SiteContext
        {
            private SPSite m_spSite;
            private SPWeb m_spWeb;

            public SiteContext(string sSiteURL, string sWebID)
            {
                string sErrors = "";
                try
                {
                    // OpenSiteByURL closes whatever it opened before throwing, so a failed
                    // constructor leaves nothing to dispose and the caller's variable stays null.
                    OpenSiteByURL(sSiteURL);
                }
                catch (Exception x)
                {
                    sErrors = sErrors + x.Message + "\n";
                    throw new Exception(sErrors);
                }
            }

            private void OpenSiteByURL(string sSiteURL)
            {
                try
                {
                    // SPSite resolves the site collection containing the URL, and OpenWeb with no
                    // arguments opens the web that the URL itself addresses, so a subsite URL
                    // opens that subsite.
                    m_spSite = new SPSite(sSiteURL);
                    m_spWeb = m_spSite.OpenWeb();

                    // Touch the url to make sure the web is reachable
                    string sUrl = m_spWeb.Url;
                }
                catch (Exception x)
                {
                    Close();
                    throw new Exception("Error in OpenSiteByURL(): sSiteURL: '" + sSiteURL + "'. " + x.Message);
                }
            }

            private void OpenSiteByLocalHostName(string sSiteURL)
            {
                try
                {
                    Uri siteUri = new Uri(sSiteURL);
                    string sHostName = Dns.GetHostName();
                    string sLocalUrl = siteUri.Scheme + "://" + sHostName + ":" + siteUri.Port + siteUri.PathAndQuery;

                    m_spSite = new SPSite(sLocalUrl);
                    m_spWeb = m_spSite.OpenWeb();

                    // Touch the url to make sure the web is reachable
                    string sUrl = m_spWeb.Url;
                }
                catch (Exception x)
                {
                    Close();
                    throw new Exception("Error in OpenSiteByLocalHostName(): " + x);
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
            /// Disposes the root web, the site and the opened web and clears the fields; a second
            /// call finds both fields null and only runs the collection, so Close may be called
            /// more than once.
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
        }
    }
}
