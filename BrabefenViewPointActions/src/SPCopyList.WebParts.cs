using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Brabefen.ComponentModel;
using Brabefen.Data;
using Brabefen.DataMappings.Logical;
using Brabefen.DataStructures;
using Brabefen.Licensing;
using Brabefen.Migration;
using Brabefen.Options;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Events;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.RPC.SOAP;
using Brabefen.SharePoint.RPC.SPDataTransferService;
using Brabefen.SharePoint.RPC.Users;
using Brabefen.SharePoint.RPC.WebServices.UserProfileService;
using Brabefen.SharePoint.RPC.WebServices.WebPartPages;
using Brabefen.SharePoint.RPC.WebServices.WebPartPages.Faults;
using Brabefen.SharePoint.RPC.WebServices.WPListView;
using Brabefen.SharePoint.User101;
using Brabefen.Transfer;
using Brabefen.Utilities;
using Brabefen.Validations;
using Brabefen.ViewPoint.Actions.Modules;
using Brabefen.ViewPoint.Actions.Options;
using Brabefen.Web;
using Brabefen.ViewPoint.Actions;
using Brabefen.SharePoint.BrabefenWebServiceWraps;

namespace Brabefen.ViewPoint.Actions
{
	public partial class SPCopyList : ViewPointAction
	{
		#region Methods
		#region Private Methods
		private void CopyWebPartsInPagesFolder(SPWeb sourceWeb, SPWeb targetWeb, SPCopyWebPartPageOperation operation, string targetFolder)
		{
			// Lists the source "pages" folder. Each first li under the nested ul holds a
			// "document_name=pages/<name>" entry.
			XmlNode webPartPageFolder = Lists.ListDocuments(sourceWeb.SiteContext, sourceWeb.RelativePath, "pages");			
			XmlNodeList pageNodes = webPartPageFolder.SelectNodes("/html/ul/ul/li[1]");

			if (pageNodes.Count > 0)
			{
				//generate list of web part pages in page folder
				List<string> pageNames = new List<string>(pageNodes.Count);
				foreach (XmlNode currentPageNode in pageNodes)
				{
					// Entries that do not match this pattern are skipped. The name keeps any
					// subpath after "pages/".
					Regex webPartPageRegex = new Regex(@"document_name=pages/(?<Name>.*)");
					Match webPartPageMatch = webPartPageRegex.Match(currentPageNode.InnerText.Trim());
					if (webPartPageMatch.Success)
					{
						pageNames.Add(webPartPageMatch.Groups["Name"].Value);
					}
				}

				foreach (string currentPageName in pageNames)
				{
					//get source and target pages for copying
					try
					{
						// A page is created on the target by moving "default.aspx" to the page
						// path. Status 589826 is treated as meaning the page already exists. Any
						// other status means creation failed, and that page is skipped with a
						// warning.
						XmlNode createPageResult = Documents.MoveDocument(targetWeb.SiteContext, "default.aspx", targetFolder + "/" + currentPageName, true, false);
						XmlNode webPartPageStatusNode = createPageResult.SelectSingleNode("/html/ul[1]/li[1]");
						bool shareGuid = false;
						if (webPartPageStatusNode != null && webPartPageStatusNode.InnerText.Trim() == "status=589826")
						{
							//need to use share guid argument to mess with the file contents via moves
							shareGuid = true;
						}
						else if (webPartPageStatusNode != null)
						{
							FireActionStatus(ActionStatus.Success, Retry.Allow, "Warning: Creating web part page " + currentPageName + " on the target failed.");
							m_iWarnings++;
							continue;
						}
						SPWebPartPage sourcePage = new SPWebPartPage(sourceWeb, sourceWeb.Address + "/pages/" + currentPageName);
						SPWebPartPage targetPage = new SPWebPartPage(targetWeb, targetWeb.Address + "/" + targetFolder + "/" + currentPageName);

						// Existing target web parts are cleared here, before copying rather than
						// after. As the next comment says, the target may be the same page as the
						// source.
						if (!shareGuid)
						{
							//delete all web parts an existing web part pages
							//not doing once copy operation is successful in case we are copying from the target,
							//which could mean that all web parts would be deleted on the source web part page
							//(even if the source web part page something else entirely different)
							targetPage.DeleteAllWebParts();
						}

						//call copy web parts helper method
						CopyWebPartsPage(sourcePage, targetPage, operation);
					}
					catch (Exception ex)
					{
						// A page-level failure increments both the per-action and the total
						// failure counters, and processing moves on to the next page.
						FireActionStatus(ActionStatus.Success, Retry.Deny, "ERROR: Failed to copy " + currentPageName + " from 'pages' folder: " + ex.Message);
						m_iFailures++;
						m_iTotalFailures++;
					}
				}
			}
		}

		/// <summary>
		/// Copies every eligible web part from sourcePage to targetPage. Per-part failures are
		/// counted and reported without stopping the loop, and m_iTotalSuccesses is incremented
		/// once the page has been processed, even if some parts failed.
		/// </summary>
		private void CopyWebPartsPage(SPWebPartPage sourcePage, SPWebPartPage targetPage, SPCopyWebPartPageOperation operation)
		{
			//get source and target webs
			SPWeb sourceWeb = sourcePage.ParentWeb;
			SPWeb targetWeb = targetPage.ParentWeb;

			//web part types to be ignored
			List<string> ignoreWebPartTypes = new List<string>(2);
			ignoreWebPartTypes.Add("Microsoft.SharePoint.Portal.WebControls.RightBodySectionSearchBox");
			ignoreWebPartTypes.Add("Microsoft.SharePoint.Portal.WebControls.BreadCrumbTrail");
			ignoreWebPartTypes.Add("Microsoft.SharePoint.Meetings.PageTabsWebPart");
			ignoreWebPartTypes.Add("Microsoft.SharePoint.Meetings.CustomToolPaneManager");
			ignoreWebPartTypes.Add("Microsoft.SharePoint.WebPartPages.TitleBarWebPart");

			//check out target page if it uses change control (SP2007)
			//the contents are checked in once the copy is done.
			if (targetPage.UsesChangeControl)
				targetPage.CheckOut();

			#region Existing web part handling
			// Close hides parts in place by setting IsIncluded to false. Delete removes every
			// part. Preserve, and any unknown value, leaves the page as it is. The ignored system
			// part types are never closed.
			switch (operation.ExistingWebPartsAction)
			{
				case ExistingWebPartActions.Close:
					foreach (SPWebPart webPartToClose in targetPage.WebParts)
					{
						if (!ignoreWebPartTypes.Contains(webPartToClose.Type))
						{
							//mark to be closed
							webPartToClose.IsIncluded = false;

							//close web part
							try
							{
								FireActionStatus(ActionStatus.Success, Retry.Allow, "Closing existing web parts on target page.");
								try
								{
									targetPage.UpdateWebPart(webPartToClose.Guid, webPartToClose);
								}
								catch (Exception ex) 
								{
									// A WarningException is only reported here. Any other
									// exception is rethrown to the outer catch, which logs a close
									// warning.
									if (ex is System.ComponentModel.WarningException)
									{
										FireActionStatus(ActionStatus.Success, Retry.Deny, "Warning: " + ex.Message);
										m_iWarnings++;
									}
									else
										throw ex;
								}
							}
							catch (Exception ex)
							{
								FireActionStatus(ActionStatus.Success, Retry.Allow, "Warning: Failed to close web part " + webPartToClose.Title + " on target page: " + ex.Message);
								m_iWarnings++;
							}
						}
					}
					break;
				case ExistingWebPartActions.Delete:
					try
					{
						FireActionStatus(ActionStatus.Success, Retry.Allow, "Deleting existing web parts on target page.");
						try { targetPage.DeleteAllWebParts(); }
						catch (Exception ex)
						{
							if (ex is System.ComponentModel.WarningException)
								FireActionStatus(ActionStatus.Success, Retry.Deny, "WARNING: " + ex.Message);
							else
								throw ex;
						}
					}
					catch (Exception ex)
					{
						FireActionStatus(ActionStatus.Success, Retry.Allow, "Warning: Failed to delete web parts on target page: " + ex.Message);
						m_iWarnings++;
					}
					break;
				case ExistingWebPartActions.Preserve:
				default:
					break;
			}
			#endregion

			//sort source web part ordering
			sourcePage.WebParts.PartOrderSort();

			//generate web part zone mapping and remember mapping for subsequent webparts
			SPWebPartZoneMapping mapping = new SPWebPartZoneMapping();
			Dictionary<string, List<string>> copiedZoneOrder = new Dictionary<string, List<string>>();
			Dictionary<string, List<int>> copiedPartOrders = new Dictionary<string, List<int>>();
			foreach (SPWebPart webPart in sourcePage.WebParts)
			{
				// This filter must stay identical to the one in the copy loop below. Otherwise
				// copiedZoneOrder has no entry for a zone the copy loop looks up, and the indexer
				// throws.
				if (!ignoreWebPartTypes.Contains(webPart.Type) && webPart.IsIncluded && webPart.ZoneId != "MeetingSummary" && webPart.ZoneId != "MeetingNavigator" && !webPart.IsViewWebPart)
				{
					string sourceZoneId = webPart.ZoneId;
					// A part with no zone is grouped under "Left", in this pass and in the copy
					// loop alike.
					if (sourceZoneId == null)
						sourceZoneId = "Left";
					string bestZoneId = null;
					if (null != targetPage.Zones)
						bestZoneId = mapping.DetermineBestZone(sourceZoneId, targetPage.Zones);
					else
						bestZoneId = "Left";
					if (copiedZoneOrder.ContainsKey(bestZoneId))
					{
						List<string> zoneIdsInOrder = copiedZoneOrder[bestZoneId];
						int zoneCount = 0;
						foreach (string zoneId in zoneIdsInOrder)
						{
							//order zones in terms of their ordering index
							int zoneOrderIndex = 0;
							int iterZoneIDIndex = 0;
							mapping.OrderingIndex.TryGetValue(sourceZoneId, out zoneOrderIndex);
							mapping.OrderingIndex.TryGetValue(zoneId, out iterZoneIDIndex);

							if (zoneOrderIndex >= iterZoneIDIndex)
								zoneCount++;
						}
						// Insertion keeps the list sorted by ordering index. Zones missing from
						// OrderingIndex count as 0, and ties go after the existing entries.
						zoneIdsInOrder.Insert(zoneCount, sourceZoneId);
					}
					else
					{
						List<string> zoneIdsInOrder = new List<string>();
						zoneIdsInOrder.Add(sourceZoneId);
						copiedZoneOrder.Add(bestZoneId, zoneIdsInOrder);
					}

					if (copiedPartOrders.ContainsKey(sourceZoneId))
					{
						List<int> ordersInZone = copiedPartOrders[sourceZoneId];
						int ordersCount = 0;
						foreach (int order in ordersInZone)
						{
							if (webPart.PartOrder >= order)
								ordersCount++;
						}
						// This keeps ordersInZone ascending, with duplicates placed after equal
						// values, so that IndexOf gives a part's rank within its source zone.
						ordersInZone.Insert(ordersCount, webPart.PartOrder);
					}
					else
					{
						List<int> ordersInZone = new List<int>();
						ordersInZone.Add(webPart.PartOrder);
						copiedPartOrders.Add(sourceZoneId, ordersInZone);
					}
				}
			}
			WebPartPagesService webPartPagesService = new WebPartPagesService(targetWeb.SiteContext);
			webPartPagesService.Url = targetWeb.Address + "/_vti_bin/WebPartPages.asmx";

			foreach (SPWebPart webPart in sourcePage.WebParts)
			{
				try
				{
					if (!ignoreWebPartTypes.Contains(webPart.Type) && webPart.IsIncluded && webPart.ZoneId != "MeetingSummary" && webPart.ZoneId != "MeetingNavigator" && !webPart.IsViewWebPart)
					{
						FireActionStatus(ActionStatus.Success, Retry.Allow, "Copying web part " + webPart.Title);

						XmlNode oldListViewXml = null;
						if (webPart.Type == "Microsoft.SharePoint.WebPartPages.ListViewWebPart")
							oldListViewXml = webPart.GetListViewXml();

						//determine zone mapping
						string newZoneId = null;
						string sourceZoneId = webPart.ZoneId == null ? "Left" : webPart.ZoneId;
						if (null != targetPage.Zones)
							newZoneId = mapping.DetermineBestZone(sourceZoneId, targetPage.Zones);
						else
							newZoneId = "Left";

						//fallback on first zone
						if (newZoneId == null)
							newZoneId = targetPage.Zones[0];

						// copiedZoneOrder holds, for each target zone, the source zones that map
						// to it, sorted by ordering index. copiedPartOrders holds the sorted
						// source part orders within each source zone. Example: source zones A
						// (part orders 1, 3) and B (part order 2) both map to target zone Left,
						// with A ordered before B. The part with order 3 in A gets 0 + (1 + 1) =
						// 2, and the part in B gets 1 + (0 + 1) = 2. The resulting orders can
						// therefore coincide.
						int currentZoneIndex = copiedZoneOrder[newZoneId].IndexOf(sourceZoneId);
						int currentPartIndex = copiedPartOrders[sourceZoneId].IndexOf(webPart.PartOrder);
						// If either lookup fails, the source PartOrder is kept unchanged.
						if(currentZoneIndex >=0 && currentPartIndex >=0)
							webPart.PartOrder = currentZoneIndex + (currentPartIndex+1);
						// The zone is reassigned only after both index lookups, because they are
						// keyed on the source ZoneId.
						webPart.ZoneId = newZoneId;

						string sourceDomain = null;
						string targetDomain = null;
						// For version 6 portals the links are rebuilt by CorrectUrl. Everywhere
						// else, only the host and path text after "://" is swapped. A link that
						// merely contains the source address as a substring is rewritten as well.
						if (sourceWeb.ParentSite.SharePointVersion.StartsWith("6") && sourceWeb.ParentSite.IsPortal)
						{
							//fix up links and references (SP using absolute paths means that anything pointing in the web will need to be changed)
							webPart.DetailLink = CorrectUrl(webPart.DetailLink, sourceWeb, targetWeb);
							webPart.HelpLink = CorrectUrl(webPart.HelpLink, sourceWeb, targetWeb);
						}
						else
						{
							// Split with a limit of 2 keeps everything after the first "://". An
							// address without a scheme gives a one-element array, and [1] then
							// throws.
							sourceDomain = sourceWeb.Address.Split(new string[] { "://" }, 2, System.StringSplitOptions.None)[1];
							targetDomain = targetWeb.Address.Split(new string[] { "://" }, 2, System.StringSplitOptions.None)[1];
							webPart.DetailLink = webPart.DetailLink.Replace(sourceDomain, targetDomain);
							webPart.HelpLink = webPart.HelpLink.Replace(sourceDomain, targetDomain);
						}

						if (webPart.Type == "Microsoft.SharePoint.WebPartPages.ListViewWebPart" ||
								webPart.Type == "Microsoft.SharePoint.WebPartPages.DataViewWebPart")
						{
							//list id and view id needs to be changed
							string oldListId = webPart.ListName;
							// If the referenced list is absent on the source, the part is silently
							// skipped. It is not counted as a failure.
							SPList oldList = sourceWeb.Lists.GetListByGuid(oldListId);
							if (null == oldList) //not found
							{
								//cancel copying of this web part
								continue;
							}
							string newListName = null;
							//check for horribly overwritten list name mappings
							if (m_currentOperation is SPCopySiteOperation && ((SPCopySiteOperation)m_currentOperation).ListNameMappings.ContainsKey(oldList.Name))
								newListName = ((SPCopySiteOperation)m_currentOperation).ListNameMappings[oldList.Name];
							else if (m_currentOperation is SPCopySiteCollectionOperation && ((SPCopySiteCollectionOperation)m_currentOperation).ListNameMappings.ContainsKey(oldList.Name))
								newListName = ((SPCopySiteCollectionOperation)m_currentOperation).ListNameMappings[oldList.Name];

							if (newListName == null)
								newListName = oldList.Name;
							SPList newList = targetWeb.Lists[newListName];

							if (null == newList)
							{
								m_iFailures++;
								m_iWebPartsFailed++;
								FireActionStatus(ActionStatus.Success, Retry.Allow, "Error copying web part " + webPart.Title + ": The list referenced by the web part does not exist on the destination site.");
								continue;
							}
							//fix list and view mapping
							//workaround for view stuff
							if (newList.DefaultView == null)
								webPart.DetailLink = newList.Address;
							else
								webPart.DetailLink = newList.DefaultView.Url;
							// ListName is stored with braces. The view maintenance step below
							// strips the first and last characters to recover the bare GUID.
							webPart.ListName = "{" + newList.GUID + "}";

							//now rename list view webpart if it is NOT customized
							if (webPart.Title == oldList.Name && oldList.Name != newListName)
							{
								webPart["Title"] = newListName;
							}
						}
						else if (webPart.Type == "Microsoft.SharePoint.WebPartPages.ImageWebPart")
						{
							webPart.ImageLink = CorrectUrl(webPart.ImageLink, sourceWeb, targetWeb);
						}
						else if (webPart is SPWebPartV3)
						{
							//2007 Only Web Part Cleanup
							if (webPart.Type == "Microsoft.SharePoint.Portal.WebControls.IndicatorWebpart" && webPart.HasProperty("ListURL"))
							{
								//indicator web part (fix list url)
								string link = webPart["ListURL"];
								string orig = link;
								link = CorrectUrl(link, sourceWeb, targetWeb);
								// A non-empty URL that CorrectUrl reduces to "" becomes "/", so
								// the property does not end up blank.
								if (orig != "" && link == "")
									link = "/";
								webPart["ListURL"] = link;
							}
							else if (webPart.Type == "Microsoft.SharePoint.Publishing.WebControls.ContentByQueryWebPart")
							{
								//fix routing
								if (webPart.HasProperty("WebUrl"))
								{
									string link = webPart["WebUrl"];
									string orig = link;
									link = CorrectUrl(link, sourceWeb, targetWeb);
									if (orig != "" && link == "")
										link = "/";
									webPart["WebUrl"] = link;
								}
								//fix list guid
								if (webPart.HasProperty("ListGuid"))
								{
									SPList oldTargetList = sourceWeb.Lists.GetListByGuid(webPart["ListGuid"]);
									if (null != oldTargetList)
									{
										//try finding named list
										SPList newTargetList = targetWeb.Lists[oldTargetList.Name];
										if (null != newTargetList)
										{
											webPart["ListGuid"] = newTargetList.GUID;
										}
										//if no list, leave guid unchanged.  If site is migrated after this operation,
										//guid stuff will be corrected post target site migration since list ids will be the same
									}
								}
							}
							else if (webPart.Type == "Microsoft.SharePoint.Publishing.WebControls.TableOfContentsWebPart")
							{
								//fix routing
								if (webPart.HasProperty("AnchorLocation"))
								{
									string link = webPart["AnchorLocation"];
									string orig = link;
									link = CorrectUrl(link, sourceWeb, targetWeb);
									if (orig != "" && link == "")
										link = "/";
									webPart["AnchorLocation"] = link;
								}
								//fix list guid
								if (webPart.HasProperty("ListName"))
								{
									SPList oldTargetList = sourceWeb.Lists.GetListByGuid(webPart.ListName);
									if (null != oldTargetList)
									{
										//try finding named list
										SPList newTargetList = targetWeb.Lists[oldTargetList.Name];
										if (null != newTargetList)
										{
											webPart.ListName = "{" + newTargetList.GUID + "}";
										}
										//if no list, leave guid unchanged.  If site is migrated after this operation,
										//guid stuff will be corrected post target site migration since list ids will be the same
									}
								}
								//fix css stylesheet
								if (webPart.HasProperty("Xsl"))
								{
									// The Xsl property is removed outright rather than remapped.
									webPart.DeleteProperty("Xsl");
								}
							}
						}
						try
						{
							//fix up audiences in 2007 if needed
							if ((webPart is SPWebPartV3 && webPart.IsIncludedFilter != null) ||
								(webPart is SPWebPartV2 && webPart.HasProperty("IsIncludedFilter")))
							{
								// An audience mapping failure is only a warning, and the part is
								// still added with its unmapped filter.
								webPart.IsIncludedFilter = MapAudienceString(webPart.IsIncludedFilter);
							}
						}
						catch (Exception ex)
						{
							FireActionStatus(ActionStatus.Success, Retry.Deny, "Warning: Failed to map audiences: " + ex.Message);
							m_iWarnings++;
						}

						//add webpart to target page
						Guid newWebPartGuid = Guid.Empty;
						// WarningException from the service is reported and the copy continues.
						// Any other exception aborts this part and goes to the outer catch. If
						// adding fails with only a warning, newWebPartGuid may remain Guid.Empty.
						try { targetPage.AddWebPart(webPart, ref newWebPartGuid); }
						catch (Exception ex)
						{
							if (ex is System.ComponentModel.WarningException)
								FireActionStatus(ActionStatus.Success, Retry.Deny, "WARNING: " + ex.Message);
							else
								throw ex;
						}

						//update webpart (fix ordering weirdness)
						try { targetPage.UpdateWebPart(newWebPartGuid.ToString(), webPart); }
						catch (Exception ex)
						{
							if (ex is System.ComponentModel.WarningException)
							{
								FireActionStatus(ActionStatus.Success, Retry.Deny, "Warning: " + ex.Message);
								m_iWarnings++;
							}
							else
								throw ex;
						}

						//increment webparts copied count
						m_iWebPartsCopied++;

						//2007-11-23 check for view issues
						if (webPart.Type == "Microsoft.SharePoint.WebPartPages.ListViewWebPart")
						{
							try
							{
								//database maintenance
								//2007-11-23 just update the view xml	
								string viewWebPartXml = null;
								try
								{
									viewWebPartXml = webPartPagesService.GetWebPart(targetPage.Url, new Guid(newWebPartGuid.ToString()), Brabefen.SharePoint.RPC.WebServices.WebPartPages.Storage.Shared);
								}
								catch (Exception ex)
								{
									throw ex;
								}
								// Everything before the first "<WebPart" element in the response
								// is dropped. If that element is missing, IndexOf returns -1 and
								// Substring throws.
								viewWebPartXml = viewWebPartXml.Substring(viewWebPartXml.IndexOf("<WebPart"));
								XmlDocument doc = new XmlDocument();
								XmlElement ele = doc.CreateElement("Webpart");
								ele.InnerXml = viewWebPartXml;
								SPWebPart newWebPart = SPWebPart.CreateWebPart(ele.ChildNodes[0], null);

								//target list
								SPList targetList = targetWeb.Lists[webPart.ListName.Substring(1, webPart.ListName.Length - 2)];
								if (null == targetList)
									throw new Exception("Failed to locate target list");
								//target view
								XmlNode listViewNode = newWebPart.GetListViewXml();
								// The view is matched by its Name attribute as returned by the
								// target, which is expected to be a view ID that the Views indexer
								// accepts.
								string viewName = listViewNode.Attributes["Name"].Value;
								SPView targetView = targetList.Views[viewName];
								if (null == targetView)
									throw new Exception("Failed to locate target view");

								//clone view
								XmlNode sanitizedViewXml = oldListViewXml.Clone();
								sanitizedViewXml.Attributes["Name"].Value = targetView.ID;
								sanitizedViewXml.Attributes["Url"].Value = targetView.Url;
								XmlNodeList viewFieldNodes = sanitizedViewXml.SelectNodes("./ViewFields/FieldRef");
								bool hasCalculatedFields = false;
								foreach (XmlNode viewFieldNode in viewFieldNodes)
								{
									// An explicit FieldRef in a view with BaseViewID "0" marks a
									// calculated view. Its field references are left untouched,
									// and the view is not written back.
									if (viewFieldNode.Attributes["Explicit"] != null && viewFieldNode.Attributes["Explicit"].Value.ToLower() == "true"
										&& sanitizedViewXml.Attributes["BaseViewID"] != null && sanitizedViewXml.Attributes["BaseViewID"].Value == "0")
									{
										//indicates a calculated view type (do not attempt to delete fieldref nodes)
										hasCalculatedFields = true;
										break;
									}
								}
								if (!hasCalculatedFields)
								{
									// FieldRefs whose names are not fields of the target list are
									// removed from everywhere in the view, not only from
									// ViewFields.
									XmlNodeList fieldRefNodes = sanitizedViewXml.SelectNodes(".//FieldRef");
									foreach (XmlNode fieldRefNode in fieldRefNodes)
									{
										//cleanse non-existent fields from view
										if (targetList.Fields[fieldRefNode.Attributes["Name"].Value] == null)
											fieldRefNode.ParentNode.RemoveChild(fieldRefNode);
									}

									// When the product versions match, the view HTML is written
									// directly. Otherwise the view is updated the general way.
									if (sourceWeb.ParentSite.SharePointVersion == targetWeb.ParentSite.SharePointVersion)
									{
										//just set old WPLV xml to the target view
										Lists.UpdateViewHtml(targetView.ParentList, sanitizedViewXml, targetView);
									}
									else
									{
										//revert to default (then this web part update technique as per old method)
										Lists.UpdateView(targetView.ParentList, sanitizedViewXml, targetView);
									}
								}
								// This clears the cached views so that later lookups read the
								// updated definition.
								targetView.ParentList.InvalidateViews(); //invalidate view cache
							}
							catch (Exception ex)
							{
								FireActionStatus(ActionStatus.Success, Retry.Deny, "Warning: Failed to maintain List View Web Part XML: " + ex.Message);
								m_iWarnings++;
							}
						}
					}
				}
				catch (Exception ex)
				{
					m_iFailures++;
					m_iWebPartsFailed++;
					FireActionStatus(ActionStatus.Success, Retry.Deny, "Error copying web part " + webPart.Title + ": " + ex.Message);
				}
			}
			// A page that was checked out at the start is released here. Version 6 sites get a
			// check-in, and later versions a publish. If an exception escapes earlier in this
			// method, the page stays checked out.
			if (targetPage.UsesChangeControl)
			{
				if (targetPage.ParentWeb.ParentSite.SharePointVersion.StartsWith("6."))
					targetPage.CheckIn("Checked in by Migration Manager during Web Part Copying");
				else
				{
					//this will publish the item, making it available to web part containers results
					targetPage.Publish("Checked in by Migration Manager during Web Part Copying");
				}
			}
			m_iTotalSuccesses++;
		}
		#endregion
		#endregion
	}
}
