// The interface of the extensions service (MLSharePointService), the contract between the program and the
// service that runs on the SharePoint server; every parameter and result is a string, bool, int or array of them.
namespace Brabefen.SharePoint.Service
{
  /// <summary>
  /// Every member is invoked through the RealProxy in MLSharePointServiceProxy. A failure on the
  /// server reaches the caller as the inner exception, except for GetServiceVersion. The host
  /// registers the type as SingleCall, so each call runs on a new server object. Nothing can be
  /// kept in instance fields between calls, which is why each call passes the site URL and web ID
  /// again.
  /// </summary>
  public interface IMLSharePointService
  {
    /// <summary>
    /// Creation and modification dates and users travel as plain strings, so their format is agreed
    /// between caller and service and is not checked by the type system.
    /// </summary>
    string AddFolder(string sSiteUrl, string sWebId, string sListGuid, string sFolderUrl, string sModifiedOn, string sModifiedBy, string sCreatedOn, string sCreatedBy, string sCurrentUser);
    void RemoveGroupByRole(string sSiteURL, string sWebID, string sRoleName, string sGroupName);
    void SetFormLibraryTemplate(string sSiteURL, string sWebID, string sTargetGuid, string sSourceGuid, string sTemplatePath);
    string GetRequestAccessSettings(string sSourceUrl);
    void SetRequestAccessSettings(string sSourceUrl, string email);
    void UpdateDiscussionLastUpdated(string sSiteUrl, string sWebID, string sListGUID, string ndDisLastUpdated);
    void UpdateModerationStatus(string sSiteURL, string sWebID, string sFileName, string sXMLParameters);
    void UpdateWorkflowStatus(string sSiteURL, string sWebID, string sFileName, string sXMLParameters);
    /// <summary>
    /// Returns nothing; over the proxy, returning without an exception is the only sign that the
    /// service answered.
    /// </summary>
    void TestConnection();
    /// <summary>
    /// The only member the proxy shields. Any failure of this call, including an unreachable
    /// service, yields "Unknown" instead of an exception, so a caller cannot tell that case from a
    /// service that reports this text.
    /// </summary>
    string GetServiceVersion();
    string GetSharePointVersion();
    string GetSiteCollections();
    string GetWebApplications();
    string GetLanguagesAndWebTemplates();
    /// <summary>
    /// sErrors is an out parameter. The proxy's ReturnMessage carries the args array back, so the
    /// value set on the server reaches the caller's variable; the same holds for every out and ref
    /// parameter here.
    /// </summary>
    string GetWebProperty(string sSiteURL, string sWebID, string sKey, out string sErrors);
    void SetWebProperty(string sSiteURL, string sWebID, string sKey, string sValue, out string sErrors);
    string CreateSiteCollection(string sSiteURL, string sTitle, string sDescription, string sWebApp, string sLCID, string sWebTemplate, string sUserXml);
    string ValidateUserInfo(string sUserIdentifier, bool bCanBeDomainGroup);
    string DeleteSiteCollection(string sSiteURL, string sWebApp);
    void SetSiteDescription(string sSiteURL, string sWebID, string sDescription, out string sErrors);
    /// <summary>
    /// The whole file goes as one byte array in a single remoting message.
    /// </summary>
    void UploadDocument(string sSiteURL, string sWebID, string sFileName, string sTargetFolder, byte[] fileContents, string sPostBody, string sCreatedOn, string sModifiedOn, string sCreatedBy, string sModifiedBy, string sCurrentUser, string sVersionModifiedOn, string versionModifiedBy, string sXMLMetadata);
    /// <summary>
    /// The two overloads differ only in the trailing sCheckinType. The proxy invokes the exact
    /// interface method that was called, so the overloads stay distinct over the wire.
    /// </summary>
    void UploadDocument(string sSiteURL, string sWebID, string sFileName, string sTargetFolder, byte[] fileContents, string sPostBody, string sCreatedOn, string sModifiedOn, string sCreatedBy, string sModifiedBy, string sCurrentUser, string sVersionModifiedOn, string versionModifiedBy, string sXMLMetadata, string sCheckinType);
    string AddUser(string sSiteURL, string sWebID, string sLogin, string sName, string sEmail, string sNotes);
    void DeleteUser(string sSiteURL, string sWebID, string sLogin);
    /// <summary>
    /// Four out parameters come back with the string result, so bUsedSql, bFailedInDangerZone,
    /// sWarnings and sErrors are all read after one round trip.
    /// </summary>
    string SqlAddUser(string sSiteURL, string sWebID, string userXml, string sCurrentUser, out bool bUsedSql, out bool bFailedInDangerZone, out string sWarnings, out string sErrors);
    string SqlGetUser(string sSiteURL, string sWebID, string sLoginName);
    string GetUserProfile(string sSiteURL, string sWebID, string sLoginName, out string sErrors);
    void SetUserProfileProperties(string sSiteURL, string sWebID, string sLoginName, string sPropertyXml, bool bCreateIfNotFound, out string sErrors);
    string GetAudienceCollection(string sSiteURL, string sWebID, out string sErrors);
    string UpdateAudience(string sSiteURL, string sWebID, string sAudienceXml, bool bCreateIfDoesNotExist, out string sErrors);
    void DeleteAudience(string sSiteURL, string sWebID, string sAudienceName, out string sErrors);
    string GetAreaListingAudienceSettings(string sSiteURL, string sWebID, out string sErrors);
    string GetAreaListingHtmlBlob(string sSiteURL, string sWebID, string sListingId, out string sErrors);
    bool GetWebTreeViewEnabled(string sSiteURL, string sWebID, out string sErrors);
    void SetWebTreeViewEnabled(string sSiteURL, string sWebID, bool bValue, out string sErrors);
    bool GetWebQuickLaunchEnabled(string sSiteURL, string sWebID, out string sErrors);
    void SetWebQuickLaunchEnabled(string sSiteURL, string sWebID, bool bValue, out string sErrors);
    bool GetWebInheritsNavigation(string sSiteURL, string sWebID, out string sErrors);
    void SetWebInheritsNavigation(string sSiteURL, string sWebID, bool bInherits, out string sErrors);
    void SetSiteTheme(string sSiteURL, string sWebID, string sTheme, out string sErrors);
    void SetListSecurityOption(string sSiteURL, string sWebID, string sListGuid, int iReadSecurity, int iWriteSecurity);
    string AddListItems(string sSiteURL, string sWebID, string sXml);
    /// <summary>
    /// Attachment names and contents are two separate arrays, names as strings and contents as byte
    /// arrays, sent whole in one message.
    /// </summary>
    string AddDiscussionItem(string sSiteURL, string sWebID, string sListGUID, string sParentDiscussionGUID, string sDiscussionXml, string[] fileAttachmentNames, byte[][] fileAttachments);
    string AddSurveyItem(string sSiteURL, string sWebID, string sListGUID, string sSurveyXml, int iExistingIDToUpdate);
    /// <summary>
    /// sErrors is ref, not out: the caller's value is sent to the server as well as returned, so C#
    /// requires the caller to assign it before the call.
    /// </summary>
    string AddWebPart(string sSiteURL, string sWebID, string sPageUrl, string sWebPartXml, string sZoneId, ref string sErrors);
    void DeleteAllWebParts(string sSiteURL, string sWebID, string sPageUrl, string readonlyWebPartTypes, ref string sErrors);
    void SetWebPartIsIncludedFilter(string sSiteURL, string sWebID, string sPageUrl, string sWebPartID, string sIsIncludedFilterValue, out string sErrors);
    void IncludeSiteInParentSiteNavigation(string sSiteURL, string sWebID, bool bIncludeSite);
    void IncludeSubSitesInSiteNavigation(string sSiteURL, string sWebID, bool bIncludeSites);
    void IncrimentDocLibIDs(string sSiteURL, string sWebID, string sDocLibId, int IncCount, string sTempFileName);
    string AddListItem(string sSiteURL, string sWebID, string sXml, string sListGUID, int iRowsToSkip, int iExistingItemIDToUpdate, int iAttachmentCount, string[] fileAttachmentNames, byte[][] fileAttachments, string sCurrentUser);
    string GetAlertCollection(string sSiteURL, string sWebID);
    string AddAlerts(string sSiteURL, string sWebID, string xmlAlerts);
    string GetVersions(string sSiteURL, string sWebID, string sListGUID, string sFileRef);
    string GetItemVersions(string sSiteURL, string sWebID, string sListGUID, int iID);
    string BreakRoleInheritance(string sSiteURL, string sWebID, string sListGUID, bool bCopyRoleInheritance);
  }
}
