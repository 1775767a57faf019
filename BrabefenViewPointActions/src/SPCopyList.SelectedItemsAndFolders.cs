using System;
using System.Collections;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FileDialog = System.Windows.Forms.FileDialog;
using System.Diagnostics;
using System.ComponentModel;
using System.Net.Mail;
using System.Security.Cryptography;

using Brabefen.SharePoint;
using Brabefen.Data;
using Brabefen.Licensing;
using Brabefen.SharePoint.RPC;
using static Brabefen.SharePoint.RPC.Documents;

using Attributes = System.ComponentModel.DescriptionAttribute;

namespace Brabefen.ViewPoint.Actions
{
	public partial class SPCopyList : ViewPointAction
	{
		# region List To List Copy Methods

		/// <summary>
		/// Copies the items in operation.SelectedItemIDs from sourceList to targetList. Returns 0
		/// when nothing is copied here (evaluation licence, abort, or a discussion board or survey
		/// handed to its own copier) and 1 when the per-item loop ran, even if some items failed.
		/// </summary>
		private int CopySelected(SPList sourceList, SPList targetList, SPCopySelectedOperation operation)
		{
			if (MLLicenseProvider.LicenseType == "Evaluation")
			{
				MessageBox.Show("Item level copying is not available in evaluation version", "Sorry", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return 0;
			}

			// Both lists must share a server template, otherwise field and item layouts cannot be
			// matched item by item.
			if (sourceList.ServerTemplate != targetList.ServerTemplate)
				throw new ArgumentException("Cannot copy items from source to target.\nSource and target list are not of the same type.");

			// Only call CompareListColumns when comparing columns
			if (m_currentOperation.CopyListSettings.CompareColumns)
			{
				CompareListColumns(sourceList, targetList);
			}

			// This collection is the source of IDs for "copy all" and the index space used by
			// GetSelectedIndices for document libraries.
			SPListItemCollection sliSrcItemCol = GetItemIDList(sourceList, targetList.BaseType);
			int[] iSelectedIds = operation.SelectedItemIDs;

			// -1 implies copy all
			if (iSelectedIds.Length == 1 && iSelectedIds[0] == -1)
			{
				// A single -1 entry is replaced by every ID in the source collection. An empty
				// source collection gives an empty array, so no item is copied.
				iSelectedIds = new int[sliSrcItemCol.Count];
				int i = 0;
				foreach (SPListItem sliCurrent in sliSrcItemCol)
				{
					iSelectedIds[i] = sliCurrent.IntegerID;
					i++;
				}
			}

			// Discussion boards on a version 12 target are copied separately
			if (targetList.ParentSite.SharePointVersion.StartsWith("12") && targetList.ServerTemplate == ServerTemplate.DiscussionBoard)
			{
				this.CopyDiscussionBoardO12(sourceList, targetList, iSelectedIds);
				return 0;
			}

			// When copying a Survey List
			if (sourceList.BaseType == ListType.XSurvey)
			{
				CopySurvey(sourceList, targetList, iSelectedIds);
				return 0;
			}

			// Mapping reconciliation below runs against the freshly fetched target fields, so the
			// mapper must be settled before any item is written.
			FireActionStatus(0, 0, "Fetching source list data");

			// Create columns if needed

			if (m_currentOperation.CopyListSettings.PropertyMapper != null)
			{
				// We don't want to add fields for mapped properties which are mapped to existing
				// ones, only those mapped to "New List Column"

				targetList.FetchChildren();

				bool bCreateColumns = false;

				foreach (PropertyMapping prmIter in m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
				{
					// A source property missing from the source list cannot be copied, so a
					// mapping without a destination is kept from creating a column.
					if (sourceList.Fields[prmIter.SourceProperty.Name] == null)
					{
						if ( prmIter.DestProperty == null )
							prmIter.CreateDestination = false;
					}
					// Special case for <PropertyName>.*
					else if ( prmIter.DestProperty == null )
					{
						// DestString ends with the wildcard character, which is stripped here. For
						// "Status*" the destination column looked up is "Status".
						string sDestName = prmIter.DestString.Substring( 0, prmIter.DestString.Length-1 );
						if (targetList.Fields[sDestName] == null)
						{
							prmIter.CreateDestination = true;
						}
						else
						{
							prmIter.DestProperty = targetList.Fields[sDestName];
							prmIter.CreateDestination = false;
						}
					}
					// Special cases for migration from UI
					else if (targetList.Fields[prmIter.DestProperty.Name] == null && prmIter.CreateDestination == false)
					{
						// A destination chosen in the UI that the target list lacks is turned into
						// a column to create under that name.
						prmIter.CreateDestination = true;
						prmIter.NewDestName = prmIter.DestProperty.Name;
						prmIter.DestProperty = null;
					}
					else if (targetList.Fields[prmIter.DestProperty.Name] != null)
					{
						// The destination is rebound to the target list's own descriptor so later
						// writes use the real field object rather than the mapper's copy.
						prmIter.DestProperty = targetList.Fields[prmIter.DestProperty.Name];
						prmIter.NewDestName = null;
						if (prmIter.CreateDestination)
							prmIter.CreateDestination = false;
					}

					if (prmIter.CreateDestination)
					{
						string sWarning = "";
						bool bAlreadyExists = false;
						foreach (SPPropertyDescriptor spdIter in targetList.Fields)
						{
							// A new column whose display name already exists is reused only when
							// the types match and no other mapping already targets it. Otherwise
							// the mapping is marked invalid.
							if ( spdIter.DisplayName == prmIter.NewDestName )
							{
								if (spdIter.SPType != ((SPPropertyDescriptor)prmIter.SourceProperty).SPType)
								{
									sWarning = "Warning: Could not create column " + prmIter.NewDestName +
										" for mapping. Column already exists. Existing column has different type, so no mapping will occur.";
									bAlreadyExists = true;
									break;
								}

								// ensure the column is not already accounted for in the property mappings
								bool bInUse = false;
								foreach (PropertyMapping prmItr in this.m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
								{
									// The reference comparison skips the current mapping itself
									// and detects a second mapping bound to the same descriptor
									// instance.
									if ((object)prmIter != (object)prmItr &&
										(object)prmItr.DestProperty == (object)spdIter)
									{
										sWarning = "Warning: Could not create column " + prmIter.NewDestName +
											" for mapping. Column already exists. Existing column is already mapped to, so no mapping will occur.";
										bInUse = true;
										break;
									}
								}

								// Only use the column if it isn't already being used...
								if (bInUse)
								{
									bAlreadyExists = true;
									break;
								}

								prmIter.DestProperty = spdIter;
								prmIter.CreateDestination = false;

								// Reusing an existing column still counts as a warning, so the
								// user sees that no new column was made.
								FireActionStatus(0, 0, "Warning: Could not create column " + prmIter.NewDestName +
										"for mapping. Column already exists. Existing column is of same type, so existing column will be used for map." );
								m_iWarnings++;
								break;
							}
						}

						if (bAlreadyExists)
						{
							prmIter.Valid = false;
							FireActionStatus (0, 0, sWarning);
							m_iWarnings++;
						}
						else if (prmIter.CreateDestination)
						{
                            SPField spFieldClone = ((SPPropertyDescriptor)prmIter.SourceProperty).SPField; ;
							// The source field is cloned so that renaming it below does not change
							// the source list's descriptor.
							SPField spFld = new SPPropertyDescriptor(spFieldClone).Clone().SPField;

							// We change ' ' for _x0020_
							string sName = "";
							foreach (char chIter in prmIter.NewDestName)
							{
								// Only ASCII letters and '_' pass through. Every other character
								// becomes _xHHHH_ with four lowercase hex digits, so "My Col"
								// becomes "My_x0020_Col" and a digit '1' becomes "_x0031_".
								if ((chIter >= 'a' && chIter <= 'z') ||
									(chIter >= 'A' && chIter <= 'Z') ||
									chIter == '_')
								{
									sName += chIter.ToString();
								}
								else
								{
									string sCode = "_x"+ string.Format("{0:x4}",(int)chIter)+"_";
									sName += sCode;
								}
							}

							spFld.Name = sName;
							spFld.DisplayName = prmIter.NewDestName;

							// Make sure it generates different names
							if (targetList.Fields[spFld.Name] != null)
							{
								int iCont = 2;
								// A numeric suffix starting at 2 is appended until the internal
								// name is free, so "Name" becomes "Name2", then "Name3".
								while (targetList.Fields[spFld.Name] != null)
								{
									spFld.Name = sName + iCont;
									iCont++;
								}
							}

							SPPropertyDescriptor spdCol = new SPPropertyDescriptor(spFld);
							targetList.Fields.Add(spdCol);
							prmIter.DestProperty = spdCol;
							prmIter.CreateDestination = false;
							bCreateColumns = true;
						}
					}
				}

				// Columns are committed in one batch after all mappings are processed. The refetch
				// gives later steps the server's view of the new fields.
				if (bCreateColumns)
				{
					targetList.Fields.CommitChanges();
					targetList.FetchChildren();
				}
			}//if ( m_currentOperation.CopyListSettings.PropertyMapper != null )


			// LOGICS:
			// New list item only added for all cases but Documents and Discussion lists
			// Documents, update last document version, when new version, add new.

			int iTotalCount = 0;
			int iSrcIndex = 0;

			// When copying a Document Library
			if (sourceList.BaseType == ListType.DocumentLibrary)
			{
				// Document copying works on positions in sliSrcItemCol, not on item IDs, so the
				// selected IDs are converted to indices first.
				int[] aiSelectedIndices = GetSelectedIndices(iSelectedIds, sliSrcItemCol);
				iTotalCount = aiSelectedIndices.Length;

				for (int ii = iSrcIndex; ii < iTotalCount; ii++)
				{
					if (Aborting())
						return 0;

					try
					{
						if (m_currentOperation.CopyListSettings.CopyContentTypes && sourceList.ContentTypes != null && targetList.ContentTypes != null)
						{
							// The content type name is read from a fresh fetch of the item, not
							// from the ID-only collection entry.
							string strCtName = sourceList.FetchItem(((SPListItem)sliSrcItemCol[aiSelectedIndices[ii]]).ID).Properties["ContentType"].Value.ToString();

							// A content type is attached to the target list only when the list
							// lacks it and the parent web defines it. Otherwise no content type is
							// applied.
							if (targetList.ContentTypes[strCtName] == null && targetList.ParentWeb.ContentTypes[strCtName] != null)
							{
								targetList.ApplyContentType(strCtName);
							}
						}
						CopyDocument(sourceList, targetList, aiSelectedIndices[ii], ii, aiSelectedIndices.Length, sliSrcItemCol);
					}
					catch (System.Exception)
					{
						// A failed document counts toward both the per-list and the overall
						// failure totals. With HaltOnError off, copying moves on to the next
						// document.
						m_iFailures++;
						m_iTotalFailures++;

						if (m_currentOperation.CopyListSettings.HaltOnError)
						{
							throw;
						}

						continue;
					}
				}

				return 1;
			}
			else if (sourceList.BaseType == ListType.Issue && sourceList.ParentSite.SharePointVersion.StartsWith("6.") && targetList.ParentSite.SharePointVersion.StartsWith("12.") && sourceList.Fields["Comment"] != null && targetList.Fields["V3Comments"] != null)
			{
				// When copying an issue list from a version 6 site to a version 12 site, Comment
				// is mapped to V3Comments automatically unless the user already mapped either
				// side.
				bool shouldMap = true;

				if (this.m_currentOperation.CopyListSettings.PropertyMapper == null)
				{
					this.m_currentOperation.CopyListSettings.PropertyMapper = new PropertyMapperSP();
				}
				else
				{
					foreach (PropertyMapping mapping in this.m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
					{
						// A mapping whose destination is still null is matched on its source
						// property only.
						if ((mapping.DestProperty != null && mapping.DestProperty.Name == "V3Comments") || mapping.SourceProperty.Name == "Comment")
						{
							shouldMap = false;
							break;
						}
					}
				}

				if (shouldMap)
				{
					PropertyMapping mapping = new PropertyMapping();
					mapping.SourceProperty = sourceList.Fields["Comment"];
					mapping.DestProperty = targetList.Fields["V3Comments"];
					this.m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties.Add(mapping);
				}
			}

			// All other lists lists
			int iCurrentId = 0;
			int iItemCount = 0;
			SPListItem sliCreated = null;
			SPListItem sliLastIssue = null;

			DiscussionItem dscRoot = new DiscussionItem(null, null);
			DiscussionItem dscLast = null;
			string sLastOrder = "";

			iTotalCount = iSelectedIds.Length;

			for (int ii = iSrcIndex; ii < iTotalCount; ii++)
			{
				try
				{
					// fetch this time, so we don't overwrite custom changes to item
					SPListItem sliCurrent = null;

					// Have to catch exception and RE-throw down here because if we leave it until where we preform CopyListItem
					// , it is just another exception happening, and we don't know which item it was on.
					try
					{
						sliCurrent = sourceList.FetchItem(iSelectedIds[ii].ToString());
					}
					catch (Exception fetchExcept)
					{
						// The item ID is added to the message because the outer catch would
						// otherwise not identify which item failed. The title is left blank
						// because the item was never fetched.
						throw new Exception(" (id: " + iSelectedIds[ii].ToString() + ", title: ): " + fetchExcept.Message);
					}

                    if (m_currentOperation.CopyListSettings.CopyContentTypes && sourceList.ContentTypes != null && targetList.ContentTypes != null)
                    {
                        // NOTE: we have to fetch the ContentType.Name here because the only value that is guaranteed to be present is the ContentType.Id
                        string strCtName = sliCurrent.Properties["ContentType"].Value.ToString();

                        if (targetList.ContentTypes[strCtName] == null && targetList.ParentWeb.ContentTypes[strCtName] != null)
                        {
                            targetList.ApplyContentType(strCtName);
                        }
                    }

					if (sliCurrent == null)
					{
						throw new Exception("Error fetching list item using SharePoint Web Service. ID: " + iSelectedIds[ii].ToString());
					}

					if (Aborting())
						return 0;

					if (targetList.BaseType == ListType.Issue)
					{
						// Issue IDs are expected in ascending order. A jump from 3 to 6 advances
						// the target counter by 2, so the next issue created is numbered 6.
						int newIssueId = Convert.ToInt32(sliCurrent.Properties["IssueID"].GetValue(SPValueType.Original));
						if (newIssueId != iCurrentId)
						{
							if (newIssueId != iCurrentId + 1)
							{
								int iIdGap = newIssueId - iCurrentId - 1;
								targetList.IncrementIDs(iIdGap);
							}

							// A new issue starts without a predecessor. Later rows with the same
							// IssueID are passed the previous created item, so they become
							// versions of that issue.
							sliLastIssue = null;
							iCurrentId = newIssueId;
						}
						else
						{
							sliLastIssue = sliCreated;
						}
					}

					if (targetList.BaseType == ListType.DiscussionBoard)
					{
						dscLast = dscRoot.AddChild(sliCurrent);
						// A reply's ordering is its parent's target Ordering with a unique suffix
						// added. Root posts use the suffix alone. This only works because parents
						// are copied before their replies.
						sLastOrder = dscLast.Parent.DestItem == null ? dscRoot.UniqueDate : dscLast.Parent.DestItem["Ordering"].ToString() + dscRoot.UniqueDate;
					}

					iItemCount ++;

					sliCreated = CopyListItem(sourceList, targetList, sliCurrent, ii, iSelectedIds.Length, sliLastIssue, sLastOrder);

					if (targetList.BaseType == ListType.DiscussionBoard)
					{
						// get the new ordering from the new discussion item pulled from the list
						targetList.FetchChildren();
						// The created item is reloaded from the target so the server-assigned
						// Ordering is used for its children.
						int iIndex = targetList.ListItems.Find(targetList.ListItems.Properties["ID"],sliCreated.ID);
						sliCreated = (SPListItem)targetList.ListItems[iIndex];

						sLastOrder = sliCreated["Ordering"].ToString();
						dscLast.DestItem = sliCreated;
					}
				}
				catch (System.Exception e)
				{
					// The position is counted from iSrcIndex, so 1/N refers to the first item
					// processed.
					string description = "Error copying list item: " + (ii + 1- iSrcIndex) + "/" + (iTotalCount - iSrcIndex) + " " + e.Message + ", Source: " + e.StackTrace;

					this.FireActionStatus(0, 1, description);
					this.m_iFailures++;
					this.m_iTotalFailures++;

					if (this.m_currentOperation.CopyListSettings.HaltOnError)
					{
						throw;
					}

					continue;
				}
			}

			return 1;
		}

		//Copy the folders and files from a given source to the target destination
		private void CopyFolder(SPList listSrc, SPList listDest)
		{
			FireActionStatus(0,0,"Fetching source list data");
			// Copies the items of listSrc into listDest and then recurses into each subfolder,
			// creating target folders and, where possible, their approval status first.
			SPListItemCollection tmpIdCol = GetItemIDList(listSrc, listDest.BaseType);
			if(m_currentOperation.CopyListSettings.IncludeItems == false)
			{
				// With IncludeItems off, the query asks for IDs below -1. No item has such an ID,
				// so only the folder structure is copied.
				tmpIdCol = listSrc.FetchItems("<Where><Lt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + (-1) + "</Value></Lt></Where>",  "<FieldRef Name=\"ID\" />");
			}

			// When not overwriting, the existing target items in this folder are loaded so that
			// later copy steps can compare them. Libraries also need the file name and URL for
			// that comparison.
			if(!m_currentOperation.CopyListSettings.OverWriteExisting)
			{
				string sFields = "<FieldRef Name=\"ID\" /><FieldRef Name=\"Modified\"/>";

				string sQuery = "<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>";

				if(listDest.BaseType == ListType.DocumentLibrary)
				{
					sFields += "<FieldRef Name=\"FileLeafRef\" />";
					sFields += "<FieldRef Name=\"EncodedAbsUrl\" />";
				}

				if (listDest is IFolder)
				{
					if (listDest is SPFolder)
					{
						// Folder paths are XML-escaped because they are inserted into CAML. The
						// value type is Lookup for list folders and Text for library folders.
						sQuery = "<Where><And><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt><Eq><FieldRef Name=\"FileDirRef\" /><Value Type=\"Lookup\">" + System.Security.SecurityElement.Escape(listDest.SiteRelativeAddress) + "</Value></Eq></And></Where>";
					}
					else if (listDest is SPLibraryFolder)
					{
						sQuery = "<Where><And><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt><Eq><FieldRef Name=\"FileDirRef\" /><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(listDest.SiteRelativeAddress) + "</Value></Eq></And></Where>";
					}
				}

				listDest.FetchData(sQuery, sFields);
			}

			int iTotalCount = tmpIdCol != null ? tmpIdCol.Count : 0;
			int iSrcIndex = 0;

			// The evaluation version copies only the second half of a list
			if (Licensing.MLLicenseProvider.LicenseType == "Evaluation")
			{
				// Evaluation starts at the midpoint. With 9 items, indices 4 to 8 are copied and
				// the first 4 are skipped.
				iSrcIndex = iTotalCount / 2;
			}

			// If it is a document library, use simpler document copy, no synchronize
			if( listDest.BaseType == ListType.DocumentLibrary )
			{
				for (int ii = iSrcIndex; ii < iTotalCount; ii++)
				{
					if (Aborting())
						return;

					try
					{
						CopyDocument(listSrc, listDest, ii, ii, iTotalCount, tmpIdCol);
					}
					catch (System.Exception)
					{
						m_iFailures++;
						m_iTotalFailures++;

						if (m_currentOperation.CopyListSettings.HaltOnError)
						{
							throw;
						}

						continue;
					}
				}
			}
			// Copy normal list
			else
			{
				int iCurrentId = 0;
				int iItemCount = 0;
				SPListItem sliCreated = null;
				SPListItem sliLastIssue = null;

				DiscussionItem dscRoot = new DiscussionItem(null, null);
				DiscussionItem dscLast = null;
				string sLastOrder = "";

				bool bCreate = true;			// provided an issue name, direct it to create or not

				// keeps a record of issues which did not meet the filter and throws away everything related to them (also the issues which have a record are not filtered again)
				Hashtable shouldCreateIssue = new Hashtable();

				for (int ii = iSrcIndex; ii < iTotalCount; ii++)
				{
					try
					{
						SPListItem sliCurrent = (SPListItem)tmpIdCol[ii];
						SPListItem sliFetched = null;

						// Have to catch exception and RE-throw down here because if we leave it until where we preform CopyListItem
						// , it is just another exception happening, and we don't know which item it was on.
						try
						{
							sliFetched = listSrc.FetchItem(sliCurrent.ID);
						}
						catch (Exception fetchExcept)
						{
							string author = sliCurrent["Title"] != null ? sliCurrent["Title"].ToString() : "";
							throw new Exception(" (id: " + sliCurrent.ID + ", title: " + author + "): " + fetchExcept.Message);
						}

						if (sliFetched == null)
						{
							throw new Exception("Error fetching list item using SharePoint Web Service. ID: " + sliCurrent.ID);
						}

						if (Aborting())
							return;

                        string author0 = sliFetched["Title"] != null ? sliFetched["Title"].ToString() : "";

						// Issue lists keep their issue numbering and filter whole issues
						if(listDest.BaseType == ListType.Issue)
						{
							int newIssueId = Convert.ToInt32(sliFetched.Properties["IssueID"].GetValue(SPValueType.Original));

							if (newIssueId != iCurrentId)
							{
								if (newIssueId != iCurrentId + 1)
								{
									int iIdGap = newIssueId - iCurrentId - 1;
									listDest.IncrementIDs(iIdGap);
								}

								sliLastIssue = null;
								iCurrentId = newIssueId;

								if (m_currentOperation.CopyListSettings.Filters.Count > 0)
								{
									if (shouldCreateIssue.ContainsKey(newIssueId))
									{
										bCreate = (bool)shouldCreateIssue[newIssueId];
									}
									else
									{
										// The filter is applied to the last consecutive row
										// sharing this IssueID, so the newest version decides for
										// the whole issue.
										int filterCount = ii;
										while (filterCount + 1 != iTotalCount && ((SPListItem)tmpIdCol[filterCount])["IssueID"].ToString() == ((SPListItem)tmpIdCol[filterCount + 1])["IssueID"].ToString()) filterCount++;
										bCreate = m_currentOperation.CopyListSettings.FilterItem(listSrc.FetchItem(((SPListItem)tmpIdCol[filterCount]).ID));
										shouldCreateIssue.Add(newIssueId, bCreate);
									}
								}
							}
							else
							{
								sliLastIssue = sliCreated;
							}

							// bCreate carries over while rows stay on the same issue. It starts
							// true, so with no filters every issue is copied.
							if (!bCreate)
							{
								FireActionStatus(0, 0, "Skipping List Item " + (ii + 1) + "/" + tmpIdCol.Count + " (id: " + sliFetched.ID + ", title: " + author0 + ")");
								continue;
							}
						}
						else if(listDest.BaseType == ListType.DiscussionBoard)
						{
							dscLast = dscRoot.AddChild(sliFetched);
							sLastOrder = dscLast.Parent.DestItem == null ? dscRoot.UniqueDate : dscLast.Parent.DestItem["Ordering"].ToString() + dscRoot.UniqueDate;
						}
						else
						{
							if(!m_currentOperation.CopyListSettings.FilterItem(sliFetched))
							{
								FireActionStatus(0, 0, "Skipping List Item " + (ii + 1) + "/" + tmpIdCol.Count + " (id: " + sliFetched.ID + ", title: " + author0 + ")");
								continue;
							}
						}

						iItemCount ++;

						sliCreated = CopyListItem(listSrc, listDest, sliFetched, ii, tmpIdCol.Count, sliLastIssue, sLastOrder);

						if (listDest.BaseType == ListType.DiscussionBoard)
						{
							// get the new ordering from the new discussion item pulled from the list
							string id = sliCreated.ID;
							listDest.FetchChildren();
							int iIndex = listDest.ListItems.Find(listDest.ListItems.Properties["ID"],id);
							sliCreated = (SPListItem)listDest.ListItems[iIndex];

							sLastOrder = sliCreated["Ordering"].ToString();
							dscLast.DestItem = sliCreated;
						}
					}
					catch (System.Exception e)
					{
						string description = "Error copying list item: " + (ii + 1- iSrcIndex) + "/" + (iTotalCount - iSrcIndex) + " " + e.Message + ", Source: " + e.StackTrace;

						this.FireActionStatus(0, 1, description);
						this.m_iFailures++;
						this.m_iTotalFailures++;

						if (m_currentOperation.CopyListSettings.HaltOnError)
						{
							throw;
						}

						continue;
					}
				}
			}// else

			//Iterate through subfolders
			foreach(IFolder fldrSrc in listSrc.SubFolders)
			{
				// Never copy forms folder, that can only make problems
				if (fldrSrc.ServerTemplate == ServerTemplate.XMLForm && fldrSrc.Name == "Forms")
				{
					continue;
				}

				// We could have copied the folder with CopyListItem (this special case is 
				// only encounter for list tree with folders and items on the same node)
				if (!(listSrc is SPLibraryFolder) && listSrc.BaseType == ListType.DocumentLibrary && listSrc.Properties.MultipleDataList && !listDest.Properties.MultipleDataList && iTotalCount == 0 && listSrc.SubFolders.Count == 1 && fldrSrc.Name == "1")
				{
					CopyFolder((SPList)fldrSrc.Node, listDest);
				}
				else
				{
					IFolder fldrDest = listDest.SubFolders[fldrSrc.Name];
					bool bCreatedInOverWrite = false;

					// if we have overwrite then delete the folder and start fresh.
					if (m_currentOperation.CopyListSettings.OverWriteExisting)
					{
						try
						{
							FireActionStatus(0, 1, "Creating folder: " + fldrSrc.FolderPath);

							// Check that folder exists
							if (fldrDest != null)
							{
								// Overwrite deletes the existing target folder so it can be
								// recreated empty.
								Lists.DeleteFolder(listDest.SiteContext, fldrDest);
							}

                            // if target server has SPExtensions, copy across the edit info for the folders
                            DocumentEditInfo deiMuFolder = null;
                            if (listDest.ParentSite.SPExtensionsServiceRunning == true)
                            {
                                try
                                {
                                    // Author and edit metadata are carried over only when the
                                    // target runs the extensions service. If fetching fails, the
                                    // folder is still created without that metadata.
                                    deiMuFolder = GetEditInfo(fldrSrc.EditInfo, listSrc, listDest);
                                }
                                catch (Exception fetchEditError)
                                {
                                    FireActionStatus(0, 0, "Info: metadata of folder " + fldrSrc.Name + " is not preserved because " + fetchEditError.Message);
                                }
                            }

							Lists.AddFolder(listDest, fldrSrc.Name, deiMuFolder);

							listDest.FetchChildren();
							fldrDest = listDest.SubFolders[fldrSrc.Name];
							bCreatedInOverWrite = true;

							// The folder is looked up again after creation. A missing folder
							// leaves fldrDest null, and the contents are then copied into the
							// parent list.
							if (fldrDest == null)
							{
								throw new Exception("Could not find target folder: '" + fldrSrc.Name + "' in list: " + listDest.Address);
							}
						}
						catch (Exception e)
						{
							FireActionStatus(0,0, "Warning: " + e.Message);
						}
					}
					else
					{
						// Create folder if it doesn't exist if we set 'Append' or 'Copy New' options
						try
						{
							// In append and copy-new modes, an existing folder is reused as it is
							// and its approval status is left unchanged.
							if (fldrDest == null)
							{
								FireActionStatus(0, 1, "Creating folder: " + fldrSrc.FolderPath);

	                            // if target server has SPExtensions, copy across the edit info for the folders
	                            DocumentEditInfo deiMuFolder = null;
	                            if (listDest.ParentSite.SPExtensionsServiceRunning == true)
	                            {
	                                try
	                                {
	                                    deiMuFolder = GetEditInfo(fldrSrc.EditInfo, listSrc, listDest);
	                                }
	                                catch (Exception fetchEditError)
	                                {
	                                    FireActionStatus(0, 0, "Warning: metadata of folder " + fldrSrc.Name + " is not preserved because " + fetchEditError.Message);
	                                }
	                            }

	                            Lists.AddFolder(listDest, fldrSrc.Name, deiMuFolder);

								listDest.FetchChildren();
								fldrDest = listDest.SubFolders[fldrSrc.Name];
								bCreatedInOverWrite = true;

								if (fldrDest == null)
								{
									throw new Exception("Could not find target folder: '" + fldrSrc.Name + "' in list: " + listDest.Address);
								}
							}
						}
						catch (Exception e)
						{
								FireActionStatus(0,0, "Warning: " + e.Message);
						}
					}

					// We need to copy the state of the folder we have copied before recursively copying the contents because
					// contents can modify the state of the folder and not the opposite, add contents before setting state.
					if(listSrc.Properties.EnableModeration && listDest.ParentSite.SPExtensionsServiceRunning && (bCreatedInOverWrite || (!m_currentOperation.CopyListSettings.Append && !m_currentOperation.CopyListSettings.CopyNewAndUpdated)))
					{
						if ( listDest is SPPageLayoutList || listDest is SPPageLayoutFolder )
						{
							// Approval status is not set on page layouts
						}
						else
						{
							try
							{
								// The moderation comment is XML-escaped before being placed in the
								// update payload.
								string xData = "<Fields>" +
									"<Field Name=\"_ModerationStatus\">" + fldrSrc.ModerationStatus + "</Field>" +
									"<Field Name=\"_ModerationComments\">" + System.Security.SecurityElement.Escape(fldrSrc.ModerationComment) + "</Field>" +
									"</Fields>";

								Brabefen.SharePoint.Service.IMLSharePointService cDestSPService;
								cDestSPService = Brabefen.SharePoint.Service.MLSharePointServiceProxy.GetService(listDest.SiteContext.Machine);
								cDestSPService.UpdateModerationStatus(listDest.ParentWeb.Address, null, listDest.Location.List + "/" + fldrDest.FolderPath, xData);
							}
							catch (Exception e)
							{
								FireActionStatus(0, 0, "Warning: could not set 'Approval Status' on folder: " + e.Message);
								m_iWarnings++;
							}
						}
					}

					if(m_bAbortRequested) return;
					if (fldrDest == null)
					{
						// If the target folder could not be obtained, its contents go into the
						// current destination instead.
						CopyFolder((SPList)fldrSrc.Node, listDest);
					}
					else
					{
						CopyFolder((SPList)fldrSrc.Node, (SPList)fldrDest.Node);
					}
				}
			}//foreach
		}//CopyFolder

		/// <summary>
		/// Records one warning and adds no items.
		/// </summary>
		private void CopyUnsupported()
		{
			m_iWarnings++;
			string description = "Warning: Copying this list type is not supported. No items will be copied";
			FireActionStatus(0,1, description);
		}

		private void CopyDiscussionBoardO12(SPList sourceList, SPList targetList)
		{
			// With overwrite, append and copy-new all off, every existing target post is deleted
			// before copying.
			if (!m_currentOperation.CopyListSettings.OverWriteExisting && !m_currentOperation.CopyListSettings.Append && !m_currentOperation.CopyListSettings.CopyNewAndUpdated)
			{
				SPListItem[] aItems = new SPListItem[targetList.ListItems.Count];
				int iItem = 0;
				foreach (SPListItem sliIter in targetList.ListItems)
				{
					aItems[iItem] = sliIter;
					iItem++;
				}
				targetList.ListItems.DeleteListItems(aItems);
			}

			// An empty ID array is passed on to the three-argument overload.
			CopyDiscussionBoardO12(sourceList, targetList, new int[0]);
		}
		#endregion //Internal List Copy Methods
	}//SPCopyList
}
