/*
 * Copies lists, folders and page-gallery files from a source SharePoint location to a target as
 * part of the SPCopyList action. CopyList is the main path: it checks whether a list must be
 * skipped, finds or creates the target list, adjusts shared copy settings for the duration of the
 * copy, then copies permissions, items, forms, views and the welcome page. CopyPageGalleryFolder
 * uploads master pages and page layouts folder by folder and recurses into matching subfolders.
 * GetItemIDList builds the CAML query used to fetch items, and GetSelectedIndices maps item IDs to
 * positions in a fetched collection. The methods share m_currentOperation's settings and the
 * m_iSuccesses, m_iWarnings and m_iFailures counters, and they poll Aborting() between steps.
 */
namespace Brabefen.ViewPoint.Actions
{
	#region Namespaces

	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Brabefen.Data;
	using Brabefen.Licensing;
	using Brabefen.SharePoint;
	using Brabefen.SharePoint.Service;
	#endregion

	#region Namespace aliases

	using RPC = Brabefen.SharePoint.RPC;

	#endregion

	public partial class SPCopyList: ViewPointAction
	{
		#region Methods
		/// <summary>
		/// Uploads every master page and page layout in sourceList into targetList, then repeats
		/// for each subfolder whose name also exists in the target. A failure on one file adds to
		/// m_iFailures and the loop moves on to the next file. Aborting() returns at once, leaving
		/// files that were already uploaded in place.
		/// </summary>
		void CopyPageGalleryFolder(Brabefen.SharePoint.SPList sourceList, Brabefen.SharePoint.SPList targetList, SPCopyPagesGalleryOperation operation)
		{
			// These stay null unless the source is an SPPageLayoutList or SPPageLayoutFolder; they
			// are only enumerated when the matching operation flag is set.
			SPMasterPageCollection masterPages = null;
			SPPageLayoutCollection pageLayouts = null;
			if (sourceList is SPPageLayoutList)
			{
				masterPages = ((SPPageLayoutList)sourceList).MasterPages;
				pageLayouts = ((SPPageLayoutList)sourceList).PageLayouts;
			}
			else if (sourceList is SPPageLayoutFolder)
			{
				masterPages = ((SPPageLayoutFolder)sourceList).MasterPages;
				pageLayouts = ((SPPageLayoutFolder)sourceList).PageLayouts;
			}

			if (targetList is SPPageLayoutList)
			{
				SPMasterPageCollection destMasterPages = ((SPPageLayoutList)targetList).MasterPages;
				SPPageLayoutCollection destPageLayouts = ((SPPageLayoutList)targetList).PageLayouts;
			}
			if (targetList is SPPageLayoutList)
			{
				SPMasterPageCollection destMasterPages = ((SPPageLayoutList)targetList).MasterPages;
				SPPageLayoutCollection destPageLayouts = ((SPPageLayoutList)targetList).PageLayouts;
			}

			// dbHelper is only fetched when the target site reports the extensions service as
			// running; when it is null, the approval-status step is skipped for every file at this
			// folder level.
			IMLSharePointService dbHelper = null;
			if (targetList.ParentSite.SPExtensionsServiceRunning)
				dbHelper = MLSharePointServiceProxy.GetService(targetList.SiteContext.Machine);

			if (operation.CopyMasterPages)
			{
				FireActionStatus(0, 0, "Copying master pages from " + sourceList.Address);
				foreach (SPListItem i in masterPages)
				{
					if (Aborting())
						return;

					SPMasterPage masterPage = (SPMasterPage)i;
					string fileName = masterPage.FileRefName;
					FireActionStatus(0, 0, "Copying master page: " + fileName);

					try
					{
						// The metadata and XML are read from the source item, with the XML built
						// against the target site, so that UpdateLinks can rewrite references in
						// both before the upload.
						string metaString = masterPage.ToMetaString();
						string xml = masterPage.ToXml(SPListItem.XmlFormat.SPListItemSourceFormat, targetList.ParentSite);

						RPC.Documents.DocumentEditInfo documentEditInfo = GetEditInfo(masterPage, sourceList, targetList);
						UpdateLinks(sourceList, targetList, ref xml, ref metaString);

						// fileName is passed by ref, so the upload can change it; the
						// site-relative path built for the moderation update uses the returned
						// name.
						RPC.UploadedData uploadedData = RPC.Documents.PutDocument(targetList.SiteContext, ((SPWeb)targetList.ParentSite).ID, null, targetList.RelativeAddress, ref fileName, metaString,
															  null, "", masterPage.PageData, documentEditInfo, true, xml);

						// A non-null ExtensionException is only reported. The file still counts as
						// a success, and m_iWarnings is not incremented here.
						if (uploadedData.ExtensionException != null)
							FireActionStatus(0, 0, "Warning: MLSPService could not upload master page: " + uploadedData.ExtensionException.Message + " (Frontpage RPC was used instead)");

						m_iSuccesses++;
						LogBytesUploaded(uploadedData.FileSize);

						// A failed moderation update is counted as a warning only; the file has
						// already been counted as a success and its bytes logged.
						if (dbHelper != null)
						{
							try
							{
								string masterPageSiteRelativeFilePath = targetList.RelativeAddress + "/" + fileName;
								dbHelper.UpdateModerationStatus(targetList.ParentSite.Address, null, masterPageSiteRelativeFilePath, xml);
							}
							catch (Exception Ex)
							{
								FireActionStatus(0, 0, "Warning: could not set 'Approval Status' on master page: " + Ex.Message);
								m_iWarnings++;
							}
						}

					}
					catch (Exception e)
					{
						// Any exception from reading the item, rewriting links or uploading costs
						// exactly one failure for that file.
						FireActionStatus(0, 0, string.Format("Error: Could not copy {0}: {1}", fileName, e.Message));
						m_iFailures++;
					}
				}
			}
			if (operation.CopyPageLayouts)
			{
				FireActionStatus(0, 0, "Copying page layouts from " + sourceList.Address);
				foreach (SPListItem i in pageLayouts)
				{
					if (Aborting())
						return;

					// This loop follows the master-page loop step for step; the local named
					// masterPage holds an SPPageLayout.
					SPPageLayout masterPage = (SPPageLayout)i;
					string fileName = masterPage.FileRefName;
					FireActionStatus(0, 0, "Copying page layout: " + fileName);
					try
					{
						string metaString = masterPage.ToMetaString();
						string xml = masterPage.ToXml(SPListItem.XmlFormat.SPListItemSourceFormat, targetList.ParentSite);

						RPC.Documents.DocumentEditInfo documentEditInfo = GetEditInfo(masterPage, sourceList, targetList);
						UpdateLinks(sourceList, targetList, ref xml, ref metaString);
						RPC.UploadedData uploadedData = RPC.Documents.PutDocument(targetList.SiteContext, ((SPWeb)targetList.ParentSite).ID, null, targetList.RelativeAddress, ref fileName, metaString,
															  null, "", masterPage.PageData, documentEditInfo, true, xml);

						if (uploadedData.ExtensionException != null)
							FireActionStatus(0, 0, "Warning: MLSPService could not upload page layout: " + uploadedData.ExtensionException.Message + " (Frontpage RPC was used instead)");

						m_iSuccesses++;
						LogBytesUploaded(uploadedData.FileSize);

						if (dbHelper != null)
						{
							try
							{
								string pageLayoutSiteRelativeFilePath = targetList.RelativeAddress + "/" + fileName;
								dbHelper.UpdateModerationStatus(targetList.ParentSite.Address, null, pageLayoutSiteRelativeFilePath, xml);
							}
							catch (Exception Ex)
							{
								FireActionStatus(0, 0, "Warning: could not set 'Approval Status' on page layout: " + Ex.Message);
								m_iWarnings++;
							}
						}
					}
					catch (Exception e)
					{
						FireActionStatus(0, 0, string.Format("Error: Could not copy {0}: {1}", fileName, e.Message));
						m_iFailures++;
					}
				}
			}

			// Target subfolders are matched by name and never created here. A missing one gives a
			// warning and its whole source subtree is skipped. Each recursive call applies the
			// same operation flags, so master pages and layouts are copied again at every level.
			foreach (Brabefen.SharePoint.IFolder sf in sourceList.SubFolders)
			{
				if (Aborting())
					return;

				Brabefen.SharePoint.IFolder destFolder = targetList.SubFolders[sf.Name];
				if (destFolder == null)
				{
					FireActionStatus(0, 0, "Warning: Could not find target folder: '" + sf.Name + "' in list: " + targetList.Address);
					m_iWarnings++;
					continue;
				}

				this.CopyPageGalleryFolder((Brabefen.SharePoint.SPList)sf.Node, (Brabefen.SharePoint.SPList)destFolder.Node, operation);
			}

		}

		/// <summary>
		/// Does nothing unless CopyContentTypes is set and both lists expose content types. Only
		/// types missing from the target list by name are handled: they are applied if the target's
		/// parent web defines them, and otherwise give a warning. A failure on one type is counted
		/// as a warning and the loop continues.
		/// </summary>
		void CopyContentTypes(Brabefen.SharePoint.SPList sourceList, Brabefen.SharePoint.SPList targetList)
		{
			if (this.m_currentOperation.CopyListSettings.CopyContentTypes)
			{
				if (targetList.ContentTypes != null && sourceList.ContentTypes != null)
				{
					FireActionStatus(0, 0, "Copying content types");
					foreach (SPContentType spCT in sourceList.ContentTypes)
					{
						try
						{
							if (targetList.ContentTypes[spCT.Name] == null)
							{
								if (targetList.ParentWeb.ContentTypes[spCT.Name] != null)
								{
									targetList.ApplyContentType(spCT.Name);

									FireActionStatus(0, 0, "	Applying content type \"" + spCT.Name + "\"");
								}
								else
								{
									FireActionStatus(0, 0, "	Warning: Could not find content type" + (char)34 + spCT.Name + (char)34 + ".");
									this.m_iWarnings++;
								}
							}
						}
						catch (Exception e)
						{
							this.m_iWarnings++;
							FireActionStatus(0, 0, "	Warning: Could not copy " + (char)34 + spCT.Name + (char)34 + ": " + e.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns 1 when the list is fully processed and 0 when it is skipped or aborted. The
		/// exceptions thrown for a folder copied onto a non-list, or for a missing target
		/// subfolder, go to the caller. It changes IgnoreColumnNames, CompareColumns and the
		/// PropertyMapper in the shared settings and restores them at set points later in the
		/// method.
		/// </summary>
		int CopyList(Brabefen.SharePoint.SPList sourceList, Brabefen.SharePoint.SPNode targetContainer)
		{
			// Discussion boards are skipped when the target lacks the extensions service. The
			// source version is matched by BaseType when its version string starts with "6." and
			// by ServerTemplate when it starts with "12.".
			if ((sourceList.BaseType == ListType.DiscussionBoard && sourceList.ParentSite.SharePointVersion.StartsWith("6.") && !targetContainer.ParentSite.SPExtensionsServiceRunning) ||
				(sourceList.ServerTemplate == ServerTemplate.DiscussionBoard && sourceList.ParentSite.SharePointVersion.StartsWith("12.") && !targetContainer.ParentSite.SPExtensionsServiceRunning))
			{
				FireActionStatus(0, 1, "Warning: Skipping list " + sourceList.Name + ". Cannot copy discussion forums without the extensions service running on the target server.");
				this.m_iWarnings++;
				return 0;
			}
			// add list to target web
			SPList targetList = null;
			// When renaming, NewListName becomes both the list name and its title.
			string targetListName = m_currentOperation.CopyListSettings.RenameList ?
				m_currentOperation.CopyListSettings.NewListName : sourceList.Name;
			string targetListTitle = m_currentOperation.CopyListSettings.RenameList ?
				m_currentOperation.CopyListSettings.NewListName : sourceList.ListTitle;
			string[] ignoreColumns = this.m_currentOperation.CopyListSettings.IgnoreColumnNames;

			// For an issue list going from a "6." source to a "12." target, "Comment" is appended
			// to the ignored columns unless it is already there. For example, null becomes
			// ["Comment"] and ["Title"] becomes ["Title","Comment"].
			if (sourceList.BaseType == ListType.Issue && sourceList.ParentSite.SharePointVersion.StartsWith("6.") && targetContainer.ParentSite.SharePointVersion.StartsWith("12."))
			{
				if (this.m_currentOperation.CopyListSettings.IgnoreColumnNames == null)
				{
					this.m_currentOperation.CopyListSettings.IgnoreColumnNames = new string[1];
					this.m_currentOperation.CopyListSettings.IgnoreColumnNames[0] = "Comment";
				}
				else
				{
					bool addIgnoreColumn = true;
					for (int i = 0; i < this.m_currentOperation.CopyListSettings.IgnoreColumnNames.Length; i++)
					{
						if (this.m_currentOperation.CopyListSettings.IgnoreColumnNames[i] == "Comment")
						{
							addIgnoreColumn = false;
							break;
						}
					}

					if (addIgnoreColumn)
					{
						string[] il = new string[this.m_currentOperation.CopyListSettings.IgnoreColumnNames.Length + 1];
						this.m_currentOperation.CopyListSettings.IgnoreColumnNames.CopyTo(il, 0);
						il[this.m_currentOperation.CopyListSettings.IgnoreColumnNames.Length] = "Comment";
						this.m_currentOperation.CopyListSettings.IgnoreColumnNames = il;
					}
				}
			}

			bool compareSetting = m_currentOperation.CopyListSettings.CompareColumns;

			// A folder source is copied into the target list itself, with no schema created, so
			// the container must already be a list.
			if (sourceList is IFolder)
			{
				if (!(targetContainer is SPList))
					throw new Exception("Folders can only be copied onto lists, libraries, or other folders");

				targetList = (SPList)targetContainer;
			}
			else
			{
				// An existing list is looked up by the target name only when the container is a
				// web; otherwise targetList stays null here.
				if (targetContainer is SPWeb)
					targetList = ((SPWeb)targetContainer).Lists[targetListName];

				// In new-and-updated mode, issue and discussion lists that already exist in the
				// target are skipped with a warning.
				if (sourceList.BaseType == ListType.Issue && m_currentOperation.CopyListSettings.CopyNewAndUpdated && targetList != null)
				{
					FireActionStatus(0, 1, "Warning: Skipping list " + sourceList.Name + ". Cannot copy only new and updated items for issues lists.");
					m_iWarnings++;
					return 0;
				}

				if (sourceList.ServerTemplate == ServerTemplate.DiscussionBoard && m_currentOperation.CopyListSettings.CopyNewAndUpdated && targetList != null)
				{
					FireActionStatus(0, 1, "Warning: Skipping list " + sourceList.Name + ". Cannot copy only new and updated items for discussion lists.");
					m_iWarnings++;
					return 0;
				}

				string schemaWarning = null;
				// With overwrite, a deletable existing list is deleted and then pasted again from
				// the source schema. An undeletable one is reused: its content types are topped up
				// and its columns are compared.
				if (m_currentOperation.CopyListSettings.OverWriteExisting)
				{
					// ok, if overwrite, we just delete the old list
					FireActionStatus(0, 1, "Creating List: " + targetListName + ", in: " + targetContainer.Address);

					if (targetList != null)
					{
						if (targetList.Properties.AllowDelete)
						{
							RPC.Lists.DeleteList(targetContainer.SiteContext, targetList);
							targetList = null;
						}
						else
						{
							FireActionStatus(0, 1, "Cannot overwrite existing list " + (char)34 + targetListName + (char)34 + ": Using existing list");
							this.m_currentOperation.CopyListSettings.CompareColumns = true;
						}
					}

					// schemaWarning comes back by ref from PasteListSchema and is reported as a
					// single warning below.
					if (targetList == null)
						targetList = RPC.Lists.PasteListSchema(sourceList, targetContainer, targetListName, m_currentOperation.CopyListSettings.ListTemplate, m_currentOperation.CopyListSettings.IgnoreColumnNames, ref schemaWarning);
					else
					{
						// ok, here we're going to falls thru to apply that content type
						this.CopyContentTypes(sourceList, targetList);
					}
				}
				else
				{
					// Without overwrite, an existing list is kept and only missing content types
					// are added.
					if (targetList == null)
					{
						FireActionStatus(0, 1, "Creating List: " + targetListName + ", in: " + targetContainer.Address);
						targetList = RPC.Lists.PasteListSchema(sourceList, targetContainer, targetListName, m_currentOperation.CopyListSettings.ListTemplate, m_currentOperation.CopyListSettings.IgnoreColumnNames, ref schemaWarning);
					}
					else
					{
						// ok, here we're going to falls thru to apply that content type
						this.CopyContentTypes(sourceList, targetList);
					}
				}

				if (schemaWarning != null)
				{
					m_iWarnings++;
					FireActionStatus(0, 1, "Warning: " + schemaWarning);
				}
			}

			// Restores the caller's ignore list, so CopyViews later receives the list without the
			// added "Comment".
			m_currentOperation.CopyListSettings.IgnoreColumnNames = ignoreColumns;
			PropertyMapping customUpdatePropertyMapping = null;

			if (sourceList.BaseType == ListType.Issue && sourceList.ParentSite.SharePointVersion.StartsWith("6.") && targetContainer.ParentSite.SharePointVersion.StartsWith("12.") &&
				((PropertyDescriptorCollection)sourceList.Fields)["Comment"] != null && ((PropertyDescriptorCollection)targetList.Fields)["V3Comments"] != null)
			{
				bool mapFields = true;

				if (m_currentOperation.CopyListSettings.PropertyMapper == null)
				{
					m_currentOperation.CopyListSettings.PropertyMapper = new PropertyMapperSP();
				}
				else
				{
					foreach (PropertyMapping m in m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
					{
						// Any existing mapping that writes V3Comments or reads Comment stops the
						// extra mapping from being added, so mappings that are already configured
						// take precedence.
						if ((m.DestProperty != null && m.DestProperty.Name == "V3Comments") || m.SourceProperty.Name == "Comment")
						{
							mapFields = false;
							break;
						}
					}
				}

				if (mapFields)
				{
					PropertyMapping m = new PropertyMapping();
					m.SourceProperty = ((PropertyDescriptorCollection)sourceList.Fields)["Comment"];
					m.DestProperty = ((PropertyDescriptorCollection)targetList.Fields)["V3Comments"];
					customUpdatePropertyMapping = m;
					m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties.Add(m);
				}
			}

			// Set the quick-launch setting
			if (!(targetList is IFolder) && (!(sourceList is IFolder) || !(this.m_currentOperation.DestinationContainer.Node is SPList)))
			{
				// The quick-launch flag is copied only when the target is not a folder and the
				// source is not a folder being copied into a list destination. A failure is only a
				// warning.
				try
				{
					FireActionStatus(0, 1, "Setting " + targetListName + " quick-launch setting to " + sourceList.IsOnQuickLaunch.ToString());
					targetList.IsOnQuickLaunch = sourceList.IsOnQuickLaunch;
				}
				catch
				{
					this.m_iWarnings++;
					FireActionStatus(0, 1, "Warning: could not preserve quick-launch setting");
				}
			}

			if (Aborting()) return 0;

			// Permissions are copied only when the target version string starts with "12". The
			// success counter is saved and restored in finally, so role-assignment copies never
			// change m_iSuccesses.
			if (this.m_currentOperation.CopyListSettings.CopyPermissions && targetList.ParentSite.SharePointVersion.StartsWith("12"))
			{
				int successes = this.m_iSuccesses;
				try
				{
					//Is inheritance enabled at the source list 
					var isInherited = true;
					// For a site copy, the source's "Inherited" attribute decides whether to copy;
					// the attribute is read only when the source version starts with "12" or the
					// source is not a portal, and otherwise the permissions are treated as
					// inherited and skipped. For any other operation, permissions are always
					// copied.
					if (this.m_currentOperation is SPCopySiteOperation)
					{

						if (sourceList.ParentSite.SharePointVersion.StartsWith("12") || !sourceList.ParentSite.IsPortal)
						{
							var inheritanceSource = RPC.MLPermissionsService.GetSitePermissions(sourceList);
							isInherited = Boolean.Parse(inheritanceSource.Attributes["Inherited"].Value);
						}

					}
					else if (this.m_currentOperation != null)
					{
						isInherited = false;
					}
					
					if (!isInherited)
					{
						FireActionStatus(0, 0, "Copying permissions");

						// The party mapping is built from the source before the role-membership
						// copy, which optionally deletes the target's existing assignments first.
						SPPartyMappingCollection mapping = new SPPartyMappingCollection(sourceList, targetList);
						mapping.BuildMappingFromSource();

						// create operation to copy all role assignment
						SPCopyRoleMembershipOperation copyRoleOp = new SPCopyRoleMembershipOperation(mapping);
						copyRoleOp.DeleteExisting = this.m_currentOperation.CopyListSettings.DeleteExistingPermissions;

						 CopyRoleMembership(sourceList, targetList, copyRoleOp);
					}
				}
				catch (Exception e)
				{
					FireActionStatus(0, 0, "Warning: Could not copy permissions: " + sourceList.Name + ": " + e.Message);
					this.m_iWarnings++;
				}
				finally
				{
					m_iSuccesses = successes;
				}
			}


			if (Aborting())
				return 0;

			// The comparison runs when the user asked for it or when an undeletable list was
			// reused during an overwrite.
			if (m_currentOperation.CopyListSettings.CompareColumns)
				CompareListColumns(sourceList, targetList);

			m_currentOperation.CopyListSettings.CompareColumns = compareSetting;

			// Item copying is chosen by list kind: discussion boards on a "12" target, then
			// surveys, then everything else. Every branch requires IncludeItems.
			if (targetList.ServerTemplate == ServerTemplate.DiscussionBoard && targetList.ParentSite.SharePointVersion.StartsWith("12"))
			{
				if (m_currentOperation.CopyListSettings.IncludeItems)
					CopyDiscussionBoardO12(sourceList, targetList);
			}
			else if (sourceList.BaseType == ListType.Survey)
			{
				if (m_currentOperation.CopyListSettings.IncludeItems)
					CopySurvey(sourceList, targetList);
			}
			else if (m_currentOperation.CopyListSettings.IncludeItems)
			{
				// For a folder source, a subfolder named targetListName is made in the target list
				// (with overwrite, an existing one is deleted first). targetList is then switched
				// to that folder, so items and all later steps apply to it.
				if (sourceList is IFolder)
				{
					string strSubFolder = targetListName;
					IFolder folder = (targetList.SubFolders[strSubFolder] == null) ? null : targetList.SubFolders[strSubFolder];
					if (m_currentOperation.CopyListSettings.OverWriteExisting) //folder exists, and is overwritable. Delete and replace it
					{
						FireActionStatus(0, 1, "Adding folder:" + strSubFolder);
						if (folder != null)
							RPC.Lists.DeleteFolder(targetList.SiteContext, folder);

						RPC.Documents.DocumentEditInfo destMD = null;
						// Folder metadata is preserved only when the extensions service runs. A
						// failure is reported without counting a warning, and the folder is still
						// created with null edit info.
						if (targetList.ParentSite.SPExtensionsServiceRunning)
						{
							try
							{
								destMD = GetEditInfo(((IFolder)sourceList).EditInfo, sourceList, targetList);
							}
							catch (Exception e)
							{
								FireActionStatus(0, 0, "Warning: metadata of folder " + sourceList.Name + " is not preserved because " + e.Message);
							}
						}

						RPC.Lists.AddFolder(targetList, strSubFolder, destMD);
						targetList.FetchChildren();
					}
					else if (folder == null) //just create a new folder if it doesnt exist
					{
						RPC.Documents.DocumentEditInfo destMD = null;
						if (targetList.ParentSite.SPExtensionsServiceRunning)
						{
							try
							{
								destMD = GetEditInfo(((IFolder)sourceList).EditInfo, sourceList, targetList);
							}
							catch (Exception e)
							{
								FireActionStatus(0, 0, "Warning: metadata of folder " + sourceList.Name + " is not preserved because " + e.Message);
							}
						}

						RPC.Lists.AddFolder(targetList, strSubFolder, destMD);
						targetList.FetchChildren();
					}
					IFolder newSubFolder = targetList.SubFolders[strSubFolder];

					if (newSubFolder == null)
						throw new Exception("Could not find target folder: '" + strSubFolder + "' in list: " + targetList.Address);

					//set target to be the specified subfolder
					targetList = (SPList)newSubFolder.Node;
				}
				ListProperties lp = targetList.Properties;

				bool moderationChanged = false;
				// For issue lists copied from "6" to "12", moderation is switched off before
				// CopyFolder and switched back on only after CopyFolder returns.
				if (targetList.BaseType == ListType.Issue && sourceList.ParentSite.SharePointVersion.StartsWith("6") && targetList.ParentSite.SharePointVersion.StartsWith("12")
					&& lp.EnableModeration)
				{
					lp.EnableModeration = false;
					targetList.SetListProperties(lp);
					moderationChanged = true;
				}
				
				this.CopyFolder(sourceList, targetList);

				if (moderationChanged)
				{
					lp.EnableModeration = true;
					targetList.SetListProperties(lp);
				}

				// Aborting here returns 0 before forms, views, the welcome page, cleanup and the
				// list counters.
				if (Aborting())
					return 0;
			}

			//copy library only stuff
			if (sourceList.ServerTemplate == ServerTemplate.FormLibrary)
			{
				// A missing "Forms" subfolder on the target throws inside this try and ends up as
				// a warning.
				try
				{
					FireActionStatus(0, 0, "Copying forms... ");
					CopyForms((SPLibrary)sourceList, (SPLibraryFolder)targetList.SubFolders["Forms"].Node);
				}
				catch (Exception ex)
				{
					this.m_iWarnings++;
					FireActionStatus(0, 0, "Warning: Could not copy forms: " + ex.Message);
				}

				if (targetList.ParentSite.SPExtensionsServiceRunning)
				{
					try
					{
						// Takes the source template name from the first occurrence of the list
						// title onward. For example, "a/MyForms/t.xsn" with the title "MyForms"
						// gives "MyForms/t.xsn". If the title is absent, IndexOf returns -1 and
						// Substring throws, which is counted as a warning.
						string originalTemplate = sourceList.Properties.TemplateName.Substring(sourceList.Properties.TemplateName.IndexOf(sourceList.Properties.Title));
						IMLSharePointService dbHelper = MLSharePointServiceProxy.GetService(((SPWeb)targetList.ParentWeb).SiteContext.Machine);
						dbHelper.SetFormLibraryTemplate(((SPWeb)targetList.ParentWeb).Address, ((SPWeb)targetList.ParentWeb).ID, targetList.Properties.GUID, sourceList.Properties.GUID, originalTemplate);
					}
					catch (Exception ex)
					{
						FireActionStatus(0, 0, "Warning: could not set original template to list: " + ex.Message);
						this.m_iWarnings++;
					}
				}
			}

			//copy views if selected
			if (this.m_currentOperation.CopyListSettings.ViewOptions != null &&
				this.m_currentOperation.CopyListSettings.ViewOptions.CopyViews)
				CopyViews(sourceList, targetList, this.m_currentOperation.CopyListSettings.IgnoreColumnNames);

			//copy welcome page
			if (sourceList.WelcomePage != string.Empty)
			{
				FireActionStatus(0, 0, "Copying welcome page setting");
				try { targetList.WelcomePage = sourceList.WelcomePage; }
				catch (Exception e)
				{
					this.m_iWarnings++;
					FireActionStatus(0, 0, "Warning: Failed to copy welcome page setting: " + e.Message);
				}
			}

			// Frees cached children on both sides; targetList may now be the subfolder chosen
			// above.
			sourceList.ReleaseChildren();
			targetList.ReleaseChildren();

			if (customUpdatePropertyMapping != null)
			{
				m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties.Remove(customUpdatePropertyMapping);
				customUpdatePropertyMapping = null;
			}

			// Both counters rise once per list that reaches the end of the method.
			this.m_iListsCopied++;
			this.m_iListsSuccessful++;
			return 1;
		}

		/// <summary>
		/// Copies only the form files whose full reference ends in ".xsn" or ".xml", compared in
		/// lower case. Each file is uploaded from its full URL with the source credentials and
		/// fresh edit info for the forms folder. An error string counts as a warning, and the file
		/// size is still logged.
		/// </summary>
		void CopyForms(SPLibrary listSrc, SPLibraryFolder formsFolder)
		{
			foreach (SPForm form in listSrc.Forms)
			{
				//eliminate views from the list (all non behind-the-scenes stuff)
				if (form.FullFileRef.ToLower().EndsWith(".xsn") || form.FullFileRef.ToLower().EndsWith(".xml"))
				{
					string error = null;
					FireActionStatus(0, 0, "Copying form: " + form.FileRef);

					RPC.UploadedData uploadedData = formsFolder.UploadDocument(new Uri(form.FullFileRef), null, listSrc.SiteContext.Credentials, listSrc.SiteContext, null,
                                                                   new RPC.Documents.DocumentEditInfo(formsFolder.SiteContext), true, null, out error, true);
					if (error != null)
					{
						FireActionStatus(0, 0, "Warning: " + error);
						m_iWarnings++;
					}

					LogBytesUploaded(uploadedData.FileSize);
				}
			}
		}

		/// <summary>
		/// Builds a CAML filter and ordering string for FetchItems by list kind. Page-gallery
		/// folders select items directly in the folder, excluding "aspx" and "master" file types.
		/// Issues return every ID above 0, ordered by IssueID, IsCurrent and ID. Discussion boards
		/// are only ordered. Document libraries select items directly in the folder. Other lists
		/// filter by folder only when subfolders exist and are ordered by ID.
		/// </summary>
		SPListItemCollection GetItemIDList(SPList listSrc, ListType type)
		{
			string strWhereClause = null;
			string additionalSortField = "";
			if (listSrc is SPPageLayoutList || listSrc is SPPageLayoutFolder)
			{
				//select all non-aspx, non-master pages
				strWhereClause = @"<Where><And><And><Eq><FieldRef Name=""FileDirRef"" /><Value Type=""Text"">" +
					   listSrc.SiteRelativeAddress + @"</Value></Eq><And><Neq><FieldRef Name=""File_x0020_Type""/><Value Type=""Text"">aspx</Value></Neq>" +
					   @"<Neq><FieldRef Name=""File_x0020_Type""/><Value Type=""Text"">master</Value></Neq></And></And>";
				// Closes the outer And and the Where opened in the preceding statement; the ID
				// above -1 condition matches every item.
				strWhereClause += @"<Gt><FieldRef Name=""ID"" /><Value Type=""Counter"">-1</Value></Gt></And></Where>";
			}
			else if (type == ListType.Issue)
			{
				strWhereClause = @"<Where><Gt><FieldRef Name=""ID"" /><Value Type=""Counter"">0</Value></Gt></Where>";
				strWhereClause += @"<OrderBy><FieldRef Name=""IssueID"" Ascending=""TRUE""/>" +
									@"<FieldRef Name=""IsCurrent"" Ascending=""TRUE""/>" +
									@"<FieldRef Name=""ID"" Ascending=""TRUE""/></OrderBy>";
				additionalSortField = @"<FieldRef Name=""IssueID"" />";
			}
			else if (type == ListType.DiscussionBoard)
				strWhereClause = @"<OrderBy><FieldRef Name=""Ordering"" Ascending=""TRUE""/></OrderBy>";
			else if (type == ListType.DocumentLibrary)
			{
				strWhereClause = @"<Where><And><Eq><FieldRef Name=""FileDirRef"" /><Value Type=""Text"">" +
									listSrc.SiteRelativeAddress + @"</Value></Eq>";
				strWhereClause += @"<Gt><FieldRef Name=""ID"" /><Value Type=""Counter"">-1</Value></Gt></And></Where>";
			}
			else
			{
				if (listSrc.SubFolders.Count != 0)
					strWhereClause = @"<Where><And><Gt><FieldRef Name=""ID"" /><Value Type=""Counter"">-1</Value></Gt>" +
										@"<Eq><FieldRef Name=""FileDirRef"" /><Value Type=""Lookup"">" +
										listSrc.SiteRelativeAddress + @"</Value></Eq></And></Where>";
				else
					strWhereClause = @"<Where><Gt><FieldRef Name=""ID"" /><Value Type=""Counter"">-1</Value></Gt></Where>";
				strWhereClause += @"<OrderBy><FieldRef Name=""ID"" Ascending=""TRUE""/></OrderBy>";
			}


			// The second argument lists the fields to fetch: ID always, plus IssueID for issue
			// lists.
			return listSrc.FetchItems(strWhereClause, @"<FieldRef Name=""ID"" />" + additionalSortField);
		}

		/// <summary>
		/// For each selected ID in turn, scans the whole collection and compares the item's ID
		/// string with the number's decimal text. Positions are collected in the order of
		/// selectedIDs, and IDs that are not found add nothing, so empty input gives an empty
		/// array.
		/// </summary>
		int[] GetSelectedIndices(int[] selectedIDs, SPListItemCollection listItems)
		{
			int j = 0;
			System.Collections.ArrayList selectedIndicesAl = new System.Collections.ArrayList();
			for (int i = 0; i < selectedIDs.Length; i++)
			{
				j = 0;
				foreach (SPListItem li in listItems)
				{
					if (li.ID.Equals(selectedIDs[i].ToString()))
					{
						selectedIndicesAl.Add(j);
					}
					else
						j++;
				}
			}
			int[] selectedIndices = new int[selectedIndicesAl.Count];
			for (int i = 0; i < selectedIndicesAl.Count; i++)
			{
				selectedIndices[i] = (int)selectedIndicesAl[i];
			}
			return selectedIndices;
		}
		#endregion
	}
}
