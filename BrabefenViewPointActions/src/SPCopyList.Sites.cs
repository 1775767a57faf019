/*
 * Copies SharePoint sites from a source to a target, including permissions, root files, lists, web
 * parts, master page, theme, navigation, child sites and associated groups. CopySiteCollection
 * finds or creates the target site collection and then hands off to CopySite, which calls itself
 * for each child site. CopyUserProfile separately pushes one user's profile through the extensions
 * service. The methods share state on the action: the current operation in m_currentOperation,
 * which is cast to the matching operation type, the m_bSubSiteCopy flag, and the success, warning
 * and failure counters. Most failures are reported through FireActionStatus and a counter instead
 * of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using Brabefen.SharePoint;
using Brabefen.SharePoint.BrabefenWebServiceWraps;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Service;
namespace Brabefen.ViewPoint.Actions{
	public partial class SPCopyList : ViewPointAction
	{
		/// <summary>
		/// Both servers must run the extensions service, and the user must exist on both sites. Any
		/// failed check, service error or exception becomes a warning and increments m_iWarnings,
		/// so the caller never sees an exception from here.
		/// </summary>
		private void CopyUserProfile(SPWeb sourceWeb, SPWeb targetWeb, string sUserName)
		{
			try
			{
				base.FireActionStatus(0, 0, "Copying user profile: " + sUserName);
				if (!sourceWeb.ParentSite.SPExtensionsServiceRunning)
				{
					throw new Exception("Extensions Service is not detected on source server");
				}
				if (!targetWeb.ParentSite.SPExtensionsServiceRunning)
				{
					throw new Exception("Extensions Service is not detected on target server");
				}
				SPUser sourceUser = sourceWeb.Users[sUserName];
				if (sourceUser == null)
				{
					throw new Exception("The specified user does not exist on the source site");
				}
				SPUser targetUser = targetWeb.Users[sUserName];
				if (targetUser == null)
				{
					throw new Exception("The specified user does not exist on the target site");
				}
				Brabefen.SharePoint.Service.IMLSharePointService imlsharePointService = MLSharePointServiceProxy.GetService(targetWeb.SiteContext.Machine);
				// XmlNode.Clone is a deep copy, so removing the ignored properties below changes
				// only the copy and not the source user's profile node.
				XmlNode profile = sourceUser.Profile.Clone();
				int index = 0;
				while (index < this.m_userProfilePropertiesToIgnore.Length)
				{
					// Each ignored name is used as a relative XPath to a direct child element.
					// Names that are not present give null and are skipped.
					XmlNode property = profile.SelectSingleNode("./" + this.m_userProfilePropertiesToIgnore[index]);
					if (property != null)
					{
						profile.RemoveChild(property);
					}
					index++;
				}
				string error;
				imlsharePointService.SetUserProfileProperties(targetWeb.Address, targetWeb.ID, sUserName, profile.OuterXml, true, out error);
				// A non-null error string counts as failure. It is rethrown so the catch below
				// logs it as a warning, and the target profile is then not invalidated.
				if (error != null)
				{
					throw new Exception(error);
				}
				targetUser.InvalidateProfile();
			}
			catch (Exception ex)
			{
				base.FireActionStatus(0, 0, "WARNING: Failed to copy user profile: " + ex.Message);
				this.m_iWarnings++;
			}
		}

		/// <summary>
		/// Exceptions here are not caught, so a failed creation, or a site collection that cannot
		/// be found afterwards, stops the copy before CopySite runs. The address is the web
		/// application URL followed by Path and then URL, while the creation call receives "/" +
		/// Path + URL.
		/// </summary>
		private void CopySiteCollection(SPWeb sourceWeb, SPServer targetContainer)
		{
			Brabefen.SharePoint.Service.IMLSharePointService imlsharePointService = MLSharePointServiceProxy.GetService(targetContainer.SiteContext.Machine);
			SPCreateSiteCollectionSettings siteCollectionCreationSettings = ((SPCopySiteCollectionOperation)this.m_currentOperation).SiteCollectionCreationSettings;
			string address = siteCollectionCreationSettings.WebApplication.URL + siteCollectionCreationSettings.Path + siteCollectionCreationSettings.URL;
			// Refreshes the target's site list without recursion, so a site collection created
			// since the last fetch can be found by address.
			targetContainer.FetchChildren(false);
			SPWeb spweb = targetContainer.Sites[address];
			if (spweb == null)
			{
				base.FireActionStatus(0, 1, "Creating new site collection: " + siteCollectionCreationSettings.Title);
				string result = imlsharePointService.CreateSiteCollection("/" + siteCollectionCreationSettings.Path + siteCollectionCreationSettings.URL, siteCollectionCreationSettings.Title, siteCollectionCreationSettings.Description, siteCollectionCreationSettings.WebApplication.Name, siteCollectionCreationSettings.Language.LCID.ToString(), siteCollectionCreationSettings.Template.Name, siteCollectionCreationSettings.OwnersXml);
				if (result != "Success")
				{
					throw new Exception(result);
				}
				base.FireActionStatus(0, 1, "Creating site collection successful");
				// The list fetched earlier was taken before the creation, so it is fetched again
				// before looking up the new site collection.
				targetContainer.FetchChildren(false);
				spweb = targetContainer.Sites[address];
				if (spweb == null)
				{
					throw new Exception("Could not find site collection at " + address);
				}
				spweb.SiteContext.CheckConnection(true);
			}
			else
			{
				base.FireActionStatus(0, 1, "Using existing site collection at " + address);
			}
			// The pages gallery is copied only when requested and when both the source and target
			// report a SharePoint version beginning with "12".
			if (((SPCopySiteCollectionOperation)this.m_currentOperation).CopyPagesGallery && sourceWeb.ParentSite.SharePointVersion.StartsWith("12") && spweb.ParentSite.SharePointVersion.StartsWith("12"))
			{
				this.CopyPageGallery(sourceWeb.ParentSite, spweb.ParentSite, ((SPCopySiteCollectionOperation)this.m_currentOperation).PagesGallerySettings);
			}
			this.CopySite(sourceWeb, spweb);
		}

		/// <summary>
		/// Copies one source web into or under targetContainer, then calls itself for each child
		/// that passes the filter. The steps run in a fixed order: connection check, template and
		/// target web, permissions, request access, root files, lists, web parts, master page,
		/// theme, navigation, children, and then the associated group quick launch. Most steps
		/// catch and report their own errors. A null target web throws, and so does the template
		/// lookup, to the caller.
		/// </summary>
		private void CopySite(SPWeb sourceWeb, SPWeb targetContainer)
		{
			try
			{
				sourceWeb.SiteContext.CheckConnection(true);
				targetContainer.SiteContext.CheckConnection(true);
			}
			catch (Exception ex)
			{
				// The side is chosen from the exception text. Only the exact "Unable to connect to
				// the remote server" message is blamed on the target. Any other message is
				// reported as the source. Either case counts a failure and returns without
				// touching the success counters.
				if (ex.Message == "Unable to connect to the remote server")
				{
					base.FireActionStatus(0, 0, "ERROR: The connection to the target server was lost.");
					this.m_iFailures++;
					this.m_iTotalFailures++;
				}
				else
				{
					base.FireActionStatus(0, 0, "ERROR: The connection to the source server was lost.");
					this.m_iFailures++;
					this.m_iTotalFailures++;
				}
				return;
			}
			SPCopySiteOperation spcopySiteOperation = (SPCopySiteOperation)this.m_currentOperation;
			base.FireActionStatus(0, 1, "Copying site: " + sourceWeb.Address + ", to: " + targetContainer.Address);
			// Reference equality with the operation's source node is true only for the top call of
			// the recursion. Child webs reached from SubWebs compare unequal.
			bool isRootSite = sourceWeb == spcopySiteOperation.SourceNode.Node;
			// Reset on every call so a blog template chosen for an earlier site does not carry
			// over.
			this.m_bIsCopyBlogSite = false;
			SPTemplate sptemplate = null;
			if (isRootSite)
			{
				sptemplate = spcopySiteOperation.SelectedTemplate;
			}
			else if (spcopySiteOperation.MapTemplates)
			{
				// A source web with no template is looked up as "STS#0". When no mapping exists
				// for the key, sptemplate stays null and falls back to STS#0 below. For example, a
				// child whose template name has no mapping entry is created from STS#0.
				string key = "STS#0";
				if (sourceWeb.SiteTemplate != null)
				{
					key = sourceWeb.SiteTemplate.Name;
				}
				SPTemplateMapping sptemplateMapping = spcopySiteOperation.TemplateMappings[key];
				if (sptemplateMapping != null)
				{
					sptemplate = sptemplateMapping.Target;
				}
			}
			else
			{
				sptemplate = spcopySiteOperation.SelectedSubSiteTemplate;
			}
			if (sptemplate == null)
			{
				sptemplate = new SPTemplate("STS#0");
			}
			else if (sptemplate.Name.StartsWith("BLOG"))
			{
				this.m_bIsCopyBlogSite = true;
			}
			SPWeb spweb;
			// The root site is copied straight into targetContainer unless the operation asks for
			// a new subsite. Every child site always gets a subsite.
			if (isRootSite && !spcopySiteOperation.CreateNewSubSite)
			{
				spweb = targetContainer;
			}
			else
			{
				string urlName = sourceWeb.URLName;
				string title = sourceWeb.Name;
				// Before the flag is set at the end of the first call, the top site uses the
				// operation's single RenameValues. After that, child sites are renamed only if
				// their source URL name is a key in SubSiteNameMappings.
				if (!this.m_bSubSiteCopy)
				{
					if (spcopySiteOperation.RenameSite)
					{
						urlName = spcopySiteOperation.RenameValues.NewSiteUrlName;
						title = spcopySiteOperation.RenameValues.NewSiteTitle;
					}
				}
				else if (spcopySiteOperation.SubSiteNameMappings.ContainsKey(urlName))
				{
					SPCopySiteOperation.SiteRenameValues siteRenameValues = spcopySiteOperation.SubSiteNameMappings[urlName];
					urlName = siteRenameValues.NewSiteUrlName;
					title = siteRenameValues.NewSiteTitle;
				}
				spweb = targetContainer.GetSubWebByName(urlName, title, sourceWeb.MetaData.Description, true, sptemplate);
			}
			if (spweb == null)
			{
				throw new Exception("Error: You have insufficient permissions to copy sites to this location");
			}
			if (spcopySiteOperation.CopyPermissions)
			{
				// Work inside CopyRoleMembership can change the base success count. Restoring it
				// in finally keeps permission copying out of the reported successes, whether it
				// succeeds or fails.
				int savedSuccesses = base.m_iSuccesses;
				try
				{
					try
					{
						// For the root site, inherited stays false, so its permissions are always
						// copied. For a child, the Inherited attribute decides, and bool.Parse
						// throws on a missing or invalid value, which is caught as a warning.
						bool inherited = false;
						if (!isRootSite)
						{
							XmlNode permissions;
							// The SPS2003 variant is used only for a non-version-12 portal web
							// that is not the parent site itself.
							if (sourceWeb.ParentSite.SharePointVersion.StartsWith("12") || !sourceWeb.ParentSite.IsPortal || sourceWeb == sourceWeb.ParentSite)
							{
								permissions = MLPermissionsService.GetSitePermissions(sourceWeb);
							}
							else
							{
								permissions = MLPermissionsService.GetSitePermissionsSPS2003(sourceWeb);
							}
							inherited = bool.Parse(permissions.Attributes["Inherited"].Value);
						}
						if (!inherited)
						{
							SPPartyMappingCollection mappingCollection = new SPPartyMappingCollection(sourceWeb, spweb);
							mappingCollection.BuildMappingFromSource();
							this.CopyRoleMembership(sourceWeb, spweb, new SPCopyRoleMembershipOperation(mappingCollection)
							{
								DeleteExisting = spcopySiteOperation.DeleteExistingPermissions
							});
						}
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "Warning: Could not copy permissions: " + sourceWeb.Name + ": " + ex.Message);
						this.m_iWarnings++;
					}
				}
				finally
				{
					base.m_iSuccesses = savedSuccesses;
				}
			}
			// The pages list is held here during the list loop and copied after every other list.
			SPPagesList sppagesList = null;
			try
			{
				// Request access settings are read from the source service and written through the
				// target service, only when both sides run the extensions service. Any error is
				// ignored without a warning.
				if (sourceWeb.ParentSite.SPExtensionsServiceRunning && spweb.ParentSite.SPExtensionsServiceRunning)
				{
					Brabefen.SharePoint.Service.IMLSharePointService sourceService = MLSharePointServiceProxy.GetService(sourceWeb.SiteContext.Machine);
					Brabefen.SharePoint.Service.IMLSharePointService targetService = MLSharePointServiceProxy.GetService(spweb.SiteContext.Machine);
					string requestAccessSettings = sourceService.GetRequestAccessSettings(sourceWeb.Address);
					targetService.SetRequestAccessSettings(spweb.Address, requestAccessSettings);
				}
			}
			catch (Exception)
			{
			}
			try
			{
				// Skipped when the root has no files, or when its only file is default.aspx.
				if (sourceWeb.Files.Count > 0 && (sourceWeb.Files.Count != 1 || !(sourceWeb.Files[0].Name == "default.aspx")))
				{
					base.FireActionStatus(0, 0, "Copying files on site root");
					base.FireActionStatus(0, 0, "Info: Metadata of files on the site root cannot be preserved");
					foreach (SPFile spfile in sourceWeb.Files)
					{
						try
						{
							// default.aspx and other web part pages are never uploaded. Only web
							// part pages other than default.aspx get a skip message.
							if (!(spfile.Name == "default.aspx") && !spfile.IsWebPartPage)
							{
								if (spweb.Files[spfile.Name] != null)
								{
									base.FireActionStatus(0, 0, "Skipping '" + spfile.Name + "': File already exists");
								}
								else
								{
									base.FireActionStatus(0, 0, "Copying " + spfile.Name);
									string docName = spfile.Name;
									// Uploads from the source file's URL using the source
									// credentials and passes the file's edit info. A non-null
									// ExtensionException does not stop the upload. It is reported
									// as a warning that FrontPage RPC was used.
									UploadedData uploadedData = Documents.PutDocument(spweb.SiteContext, spweb.ID, spfile.SourceURL, "", ref docName, "", sourceWeb.SiteContext.Credentials, sourceWeb.SiteContext, "", null, spfile.GetEditInfo(), true, null);
									if (uploadedData.ExtensionException != null)
									{
										base.FireActionStatus(0, 0, "Warning: " + uploadedData.ExtensionException.Message + " (Frontpage RPC used instead)");
									}
									base.LogBytesUploaded(uploadedData.FileSize);
								}
							}
							else
							{
								if (spfile.Name != "default.aspx")
								{
									base.FireActionStatus(0, 0, "Skipping \"" + spfile.Name + "\": Cannot copy web part pages on site root other than \"default.aspx\".");
								}
							}
						}
						catch (Exception ex)
						{
							// A failure on one file is logged but not counted, and the loop goes
							// on to the next file.
							base.FireActionStatus(0, 0, "Error: Failed to copy " + spfile.Name + " : " + ex.Message);
						}
					}
					// Refreshes the target's file collection after uploads, so later lookups by
					// name see the new files.
					spweb.Files.Refresh();
				}
			}
			catch (Exception ex)
			{
				base.FireActionStatus(0, 0, "Error: Failed to preserve files on the site's root: " + ex.Message);
				this.m_iFailures++;
				this.m_iTotalFailures++;
			}
			if (spcopySiteOperation.CopyListContent)
			{
				bool renameList = spcopySiteOperation.CopyListSettings.RenameList;
				string newListName = spcopySiteOperation.CopyListSettings.NewListName;
				foreach (object listObject in sourceWeb.Lists)
				{
					SPList splist = (SPList)listObject;
					// Aborting returns at once, so the list rename settings are not restored and
					// the site is not counted as copied.
					if (base.Aborting())
					{
						return;
					}
					// With FilterExcludes set, filtered lists are skipped. Without it, the filter
					// acts as an include list and unfiltered lists are skipped.
					if (spcopySiteOperation.ListIsFiltered(splist) && spcopySiteOperation.FilterExcludes)
					{
						base.FireActionStatus(0, 0, "Skipping List " + splist.Name);
					}
					else if (!spcopySiteOperation.ListIsFiltered(splist) && !spcopySiteOperation.FilterExcludes)
					{
						base.FireActionStatus(0, 0, "Skipping List " + splist.Name);
					}
					else if (splist is SPPagesList)
					{
						sppagesList = (SPPagesList)splist;
					}
					else
					{
						try
						{
							base.FireActionStatus(0, 0, "Copying list " + splist.Name);
							// CopyListSettings belongs to the shared operation and is read by
							// CopyList, so it is rewritten before each list. A non-empty mapped
							// name turns renaming on, and anything else turns it off. The original
							// values are restored after the loop.
							if (spcopySiteOperation.ListNameMappings.ContainsKey(splist.Name) && spcopySiteOperation.ListNameMappings[splist.Name].Length > 0)
							{
								spcopySiteOperation.CopyListSettings.RenameList = true;
								spcopySiteOperation.CopyListSettings.NewListName = spcopySiteOperation.ListNameMappings[splist.Name];
							}
							else
							{
								spcopySiteOperation.CopyListSettings.RenameList = false;
							}
							this.CopyList(splist, spweb);
						}
						catch (Exception ex)
						{
							base.FireActionStatus(0, 0, "Warning: Could not copy list: " + splist.Name + ": " + ex.Message);
							this.m_iWarnings++;
						}
					}
				}
				if (sppagesList != null)
				{
					try
					{
						base.FireActionStatus(0, 0, "Copying list " + sppagesList.Name);
						if (spcopySiteOperation.ListNameMappings.ContainsKey(sppagesList.Name) && spcopySiteOperation.ListNameMappings[sppagesList.Name].Length > 0)
						{
							spcopySiteOperation.CopyListSettings.RenameList = true;
							spcopySiteOperation.CopyListSettings.NewListName = spcopySiteOperation.ListNameMappings[sppagesList.Name];
						}
						else
						{
							spcopySiteOperation.CopyListSettings.RenameList = false;
						}
						this.CopyList(sppagesList, spweb);
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "Warning: Could not copy list: " + sppagesList.Name + ": " + ex.Message);
						this.m_iWarnings++;
					}
				}
				spcopySiteOperation.CopyListSettings.RenameList = renameList;
				spcopySiteOperation.CopyListSettings.NewListName = newListName;
			}
			// Errors in this block are logged without changing any counter.
			if (spcopySiteOperation.CopyWebPartPage)
			{
				try
				{
					base.FireActionStatus(0, 0, "Copying web parts");
					this.CopyWebPartsPage(sourceWeb, spweb, spcopySiteOperation.CopyWebPartPageOperation);
					bool convertTabs = false;
					try
					{
						convertTabs = this.ShouldConvertMultipageTabsToNavigationItems(sourceWeb, spweb);
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "ERROR: An error occured while determining whether multipage tabs should be converted to navigation items: " + ex.Message);
						// An error while deciding is treated as "do not convert", so the pages
						// folder is copied instead.
						convertTabs = false;
					}
					if (convertTabs)
					{
						this.ConvertMultipageTabsToNavigationItems(sourceWeb, spweb, spcopySiteOperation.CopyWebPartPageOperation);
					}
					else
					{
						this.CopyWebPartsInPagesFolder(sourceWeb, spweb, spcopySiteOperation.CopyWebPartPageOperation, "pages");
					}
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "Error: Could not copy web parts: " + ex.Message);
				}
			}
			// Runs after list and web part copying, whether or not either was requested.
			this.FlushViewPageTable();
			try
			{
				if (spcopySiteOperation.ApplyMasterPage && sourceWeb.ParentSite.SharePointVersion.StartsWith("12") && spweb.ParentSite.SharePointVersion.StartsWith("12"))
				{
					base.FireActionStatus(0, 0, "Setting master page");
					// Keeps only the text after the last '/'. For
					// "/_catalogs/masterpage/default.master" this gives "default.master". A name
					// with no '/' gives -1 + 1 = 0 and is kept whole.
					string defaultMasterName = sourceWeb.DefaultMasterPageName.Substring(sourceWeb.DefaultMasterPageName.LastIndexOf('/') + 1);
					string customMasterName = sourceWeb.CustomMasterPageName.Substring(sourceWeb.CustomMasterPageName.LastIndexOf('/') + 1);
					SPMasterPage defaultMasterPage = spweb.ParentSite.PageLayouts.MasterPages[defaultMasterName];
					SPMasterPage customMasterPage = spweb.ParentSite.PageLayouts.MasterPages[customMasterName];
					// Both the default and custom master pages must already exist in the target's
					// master page gallery. If either one is missing, only a warning is reported.
					if (defaultMasterPage == null)
					{
						base.FireActionStatus(0, 0, "Warning: Could not set master page. The master page " + defaultMasterName + " is not available on the target");
						this.m_iWarnings++;
					}
					else
					{
						if (customMasterPage == null)
						{
							base.FireActionStatus(0, 0, "Warning: Could not set master page. The master page " + customMasterName + " is not available on the target");
							this.m_iWarnings++;
						}
						else
						{
							// Strips the host name and one more character from the site collection
							// URL to get the path passed to the meta info call.
							string metaPath = spweb.SiteCollectionURL.Substring(spweb.SiteContext.HostName.Length + 1);
							string metaInfo = sourceWeb.GetMasterPageMetaString();
							// Points the source's page layouts address at the target's
							// host-relative address, then appends the "__InheritsMasterUrl" entry
							// set to False.
							metaInfo = metaInfo.Replace(sourceWeb.ParentSite.PageLayouts.Address, spweb.ParentSite.PageLayouts.Address.Substring(spweb.SiteContext.HostName.Length));
							metaInfo += ";__InheritsMasterUrl;SW|False";
							Brabefen.SharePoint.RPC.RPCUtil2.SetMetaInfoRPC(spweb.SiteContext, spweb.SiteContext.Address, null, metaPath, metaInfo);
							base.FireActionStatus(0, 0, "Master page set successfully");
						}
					}
				}
			}
			catch (Exception ex)
			{
				base.FireActionStatus(0, 0, "Warning: Could not set master page: " + ex.Message);
			}
			try
			{
				// The theme is written only when it differs and the target runs the extensions
				// service. An empty source theme stands for the default theme, as the status
				// message shows.
				if (spcopySiteOperation.ApplySiteTheme && spweb.ParentSite.SPExtensionsServiceRunning && sourceWeb.Theme != spweb.Theme)
				{
					if (sourceWeb.Theme == "")
					{
						base.FireActionStatus(0, 0, "Setting site to default theme");
					}
					else
					{
						base.FireActionStatus(0, 0, "Setting Site Theme: " + sourceWeb.Theme);
					}
					spweb.Theme = sourceWeb.Theme;
				}
			}
			catch (Exception ex)
			{
				base.FireActionStatus(0, 0, "WARNING: Failed to preserve site theme: " + ex.Message);
				this.m_iWarnings++;
			}
			// Navigation is copied only between root sites whose versions both begin with "12.".
			// Tree view and quick launch also need the extensions service on both sides, while
			// navigation inheritance needs it only on the target. Each setting fails on its own as
			// a separate warning.
			if (spcopySiteOperation.CopyNavigationSettings && sourceWeb.RootSite.SharePointVersion.StartsWith("12.") && spweb.RootSite.SharePointVersion.StartsWith("12."))
			{
				if (sourceWeb.ParentSite.SPExtensionsServiceRunning && spweb.ParentSite.SPExtensionsServiceRunning)
				{
					try
					{
						if (sourceWeb.TreeViewEnabled != spweb.TreeViewEnabled)
						{
							base.FireActionStatus(0, 0, "Setting Tree View Enabled to " + sourceWeb.TreeViewEnabled.ToString());
							spweb.TreeViewEnabled = sourceWeb.TreeViewEnabled;
						}
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "WARNING: Failed to preserve Tree View Enabled setting: " + ex.Message);
						this.m_iWarnings++;
					}
					try
					{
						if (sourceWeb.QuickLaunchEnabled != spweb.QuickLaunchEnabled)
						{
							base.FireActionStatus(0, 0, "Setting Quick Launch Enabled to " + sourceWeb.QuickLaunchEnabled.ToString());
							spweb.QuickLaunchEnabled = sourceWeb.QuickLaunchEnabled;
						}
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "WARNING: Failed to preserve Quick Launch Enabled setting: " + ex.Message);
						this.m_iWarnings++;
					}
				}
				try
				{
					base.FireActionStatus(0, 0, "Copying Current Navigation Settings");
					Brabefen.SharePoint.RPC.RPCUtil.CopyCurrentNavigation(sourceWeb, spweb);
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "WARNING: Failed to preserve Current Navigation settings: " + ex.Message);
					this.m_iWarnings++;
				}
				base.FireActionStatus(0, 0, "Copying Navigation Bar");
				try
				{
					if (spweb.ParentSite.SPExtensionsServiceRunning && sourceWeb.InheritsNavigation != spweb.InheritsNavigation)
					{
						base.FireActionStatus(0, 0, "Setting Navigation Inheritance to " + sourceWeb.InheritsNavigation.ToString());
						spweb.InheritsNavigation = sourceWeb.InheritsNavigation;
					}
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "WARNING: Failed to preserve Global Navigation setting: " + ex.Message);
					this.m_iWarnings++;
				}
				try
				{
					// Target top bar URLs are collected first, so source items whose URL already
					// exists on the target are not added again.
					List<string> existingUrls = new List<string>();
					foreach (SPWebStructureNode targetNode in spweb.Navigation.TopNavigationBarNode.ChildNodes)
					{
						existingUrls.Add(targetNode.Url);
					}
					foreach (SPWebStructureNode sourceNode in sourceWeb.Navigation.TopNavigationBarNode.ChildNodes)
					{
						if (!existingUrls.Contains(sourceNode.Url))
						{
							string audience = "";
							// Keeps the text after the first '|', maps it, and prefixes "SW|". For
							// example, "SW|x" becomes "x", then the mapped value m, then "SW|m".
							// Without a source audience, the value stays empty.
							if (sourceNode.MetaInfo["Audience"] != null)
							{
								audience = sourceNode.MetaInfo["Audience"];
								if (audience.Contains("|"))
								{
									audience = audience.Substring(audience.IndexOf("|") + 1);
								}
								audience = this.MapAudienceString(audience);
								audience = "SW|" + audience;
							}
							try
							{
								base.FireActionStatus(0, 0, "Copying Navigation Item: " + sourceNode.Name);
								SPWebStructureNode addedNode = spweb.Navigation.TopNavigationBarNode.ChildNodes.Add(sourceNode);
								if (addedNode.MetaInfo["Audience"] != null)
								{
									addedNode.MetaInfo["Audience"] = audience;
								}
								spweb.Navigation.Commit();
							}
							catch (Exception ex)
							{
								try
								{
									// If adding the node fails, a plain "link" node is added
									// instead. Its URL is made absolute: a root-relative URL gets
									// the source root site address as a prefix, and any other URL
									// gets the source web address plus "/". If this fallback also
									// fails, the warning shows the first exception.
									SPWebStructureNode linkNode = new SPWebStructureNode(sourceNode.Name, (sourceNode.Url.StartsWith("/") ? sourceWeb.RootSite.Address : (sourceWeb.Address + "/")) + sourceNode.Url, "link", sourceNode.ChildNodes.ToArray(), sourceNode.MetaInfo.ToHashTable());
									if (linkNode.MetaInfo["Audience"] != null)
									{
										linkNode.MetaInfo["Audience"] = audience;
									}
									spweb.Navigation.TopNavigationBarNode.ChildNodes.Add(linkNode);
									spweb.Navigation.Commit();
									base.FireActionStatus(0, 0, "INFO: '" + sourceNode.Name + "' was added as a link");
								}
								catch
								{
									base.FireActionStatus(0, 0, "WARNING: Failed to copy Navigation Bar Item '" + sourceNode.Name + "': " + ex.Message);
									this.m_iWarnings++;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					base.FireActionStatus(0, 0, "WARNING: Failed to copy Navigation Bar items: " + ex.Message);
					this.m_iWarnings++;
				}
			}
			// Set before recursing, so every later call renames through SubSiteNameMappings
			// instead of RenameValues.
			this.m_bSubSiteCopy = true;
			if (spcopySiteOperation.CopyChildren)
			{
				foreach (SPWeb childWeb in sourceWeb.SubWebs)
				{
					if (base.Aborting())
					{
						return;
					}
					try
					{
						// Same include or exclude logic as the list filter, driven by
						// SFilterExcludes. An exception from a recursive copy, such as the
						// permission error for a null target web, becomes a warning for that child
						// only.
						if (spcopySiteOperation.SiteIsFiltered(childWeb) && spcopySiteOperation.SFilterExcludes)
						{
							base.FireActionStatus(0, 0, "Skipping child site " + childWeb.Name + " (" + childWeb.URLName + ")");
						}
						else if (!spcopySiteOperation.SiteIsFiltered(childWeb) && !spcopySiteOperation.SFilterExcludes)
						{
							base.FireActionStatus(0, 0, "Skipping child site " + childWeb.Name + " (" + childWeb.URLName + ")");
						}
						else
						{
							this.CopySite(childWeb, spweb);
							this.m_iSubSitesSuccessful++;
						}
					}
					catch (Exception ex)
					{
						base.FireActionStatus(0, 0, "Warning: Could not copy site: " + childWeb.Name + ": " + ex.Message);
						this.m_iWarnings++;
					}
				}
			}
			try
			{
				// Turns the source's "associategroups" property into target group IDs. The value
				// is HTML-decoded and split on ';' into source IDs. Each ID is resolved to a name
				// through the source group collection, then to an SPGroup in sourceWeb.Groups, and
				// then mapped into targetContainer's groups. Target IDs are looked up by the
				// mapped names and joined with ';'. For example, source IDs "3;5" could become
				// "7;9". Any failure is ignored.
				string associatedGroups = sourceWeb.RPCProperties["associategroups"].ToString();
				string decodedGroups = HttpUtility.HtmlDecode(associatedGroups);
				UserGroupService sourceGroupService = new UserGroupService(sourceWeb.SiteContext);
				XmlNode sourceGroupCollection = sourceGroupService.GetGroupCollectionFromSite();
				XmlNode sourceGroups = sourceGroupCollection.FirstChild;
				string[] groupIds = decodedGroups.Split(new char[]
				{
					';'
				});
				ArrayList groupNames = new ArrayList();
				ArrayList groups = new ArrayList();
				foreach (string groupId in groupIds)
				{
					foreach (XmlNode groupNode in sourceGroups)
					{
						if (groupNode.Attributes["ID"].Value == groupId)
						{
							groupNames.Add(groupNode.Attributes["Name"].Value);
							break;
						}
					}
				}
				foreach (SPGroup spgroup in sourceWeb.Groups)
				{
					foreach (string groupName in groupNames)
					{
						if (spgroup.Name == groupName)
						{
							groups.Add(spgroup);
							break;
						}
					}
				}
				groupNames.Clear();
				foreach (object group in groups)
				{
					SPGroup mappedGroup = targetContainer.Groups.MapGroup((SPGroup)group);
					if (mappedGroup != null)
					{
						groupNames.Add(mappedGroup.Name.ToString());
					}
				}
				UserGroupService targetGroupService = new UserGroupService(targetContainer.SiteContext);
				XmlNode targetGroupCollection = targetGroupService.GetGroupCollectionFromSite();
				XmlNode targetGroups = targetGroupCollection.FirstChild;
				string targetGroupIds = "";
				// Tracks whether an ID was already added, so the separator goes only between IDs
				// and never leads.
				bool hasGroupId = false;
				foreach (object mappedName in groupNames)
				{
					foreach (XmlNode groupNode in targetGroups)
					{
						if (groupNode.Attributes["Name"].Value == (string)mappedName)
						{
							if (hasGroupId)
							{
								targetGroupIds = targetGroupIds + ";" + groupNode.Attributes["ID"].Value;
							}
							else
							{
								targetGroupIds += groupNode.Attributes["ID"].Value;
								hasGroupId = true;
							}
							break;
						}
					}
				}
				Brabefen.SharePoint.RPC.RPCUtil.GetGroupQuickLaunch(targetGroupIds, spweb);
			}
			catch (Exception)
			{
			}
			// Reached only when the copy was not aborted and no exception escaped above. Child
			// sites that were skipped or failed do not prevent this count.
			this.m_iTotalSuccesses++;
			this.m_iSitesCopied++;
		}

		/// <summary>
		/// Both webs need a web part page URL. If either is null, one failure is counted and
		/// nothing is copied. Otherwise each web is wrapped in an SPWebPartPage and passed to the
		/// page-level overload.
		/// </summary>
		private void CopyWebPartsPage(SPWeb sourceWeb, SPWeb targetWeb, SPCopyWebPartPageOperation operation)
		{
			if (sourceWeb.WebPartPageUrl == null)
			{
				base.FireActionStatus(0, 0, "ERROR: Failed to find default.aspx page on source web. This may be a result of you not having enough permissions.");
				this.m_iFailures++;
				this.m_iTotalFailures++;
				return;
			}
			if (targetWeb.WebPartPageUrl == null)
			{
				base.FireActionStatus(0, 0, "ERROR: Failed to find default.aspx page on target web. This may be a result of you not having enough permissions.");
				this.m_iFailures++;
				this.m_iTotalFailures++;
				return;
			}
			SPWebPartPage sourcePage = new SPWebPartPage(sourceWeb);
			SPWebPartPage targetPage = new SPWebPartPage(targetWeb);
			this.CopyWebPartsPage(sourcePage, targetPage, operation);
		}
	}
}
