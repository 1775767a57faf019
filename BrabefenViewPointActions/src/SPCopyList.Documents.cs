using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using System.Linq;

using Brabefen.Actions;
using Brabefen.Data;
using Brabefen.Explorer;
using Brabefen.Licensing;
using Brabefen.Metabase;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Service;

namespace Brabefen.ViewPoint.Actions
{
#if SPCOPYLIST_REPEATED // the attribute stands in SPCopyList.cs
	[LicenseProvider(typeof(MLLicenseProvider))]
#endif
	public partial class SPCopyList : ViewPointAction
	{
		/// <summary>
		/// Copies the item at iDocNum of listItems into listDst. The item is either uploaded as a
		/// plain document, optionally once per source version, or rebuilt as a web part or wiki
		/// page, and any "_files"/"_file" companion folder of an .htm/.html file is copied after
		/// it. iItemNumber and iNumOfItems are used only in progress text, shown 1-based. Any
		/// failure is reported and rethrown as a new exception carrying the URL and stack trace, so
		/// the caller decides whether to go on.
		/// </summary>
		private void CopyDocument(SPList listSrc, SPList listDst, int iDocNum, int iItemNumber, int iNumOfItems, IList listItems)
		{
			string strFileOnlyUrl = "";
			SPListItem item = null;
			// Set to false only when copying web parts fails, so the companion folder is not
			// copied for a page that failed.
			bool bCorrectLinks = true;
			try
			{
				int iNumberOfDocs = listItems.Count;
				SPListItem docToCopy = (SPListItem)listItems[iDocNum];
				// This value is only a fallback for the error message if fetching fails. It is
				// replaced by the fetched item's ServerUrl below.
				strFileOnlyUrl = docToCopy.Properties["FileRef"].GetValue(SPValueType.Url).ToString();

				// The entry in listItems is re-read from the source before its properties are
				// used. A null result aborts this document through the outer catch.
				SPListItem sourceItem = listSrc.FetchItem(docToCopy.ID);
				if (null == sourceItem)
					throw new Exception("Error fetching document. ID:" + docToCopy.ID + " from source");

				strFileOnlyUrl = (string)sourceItem.Properties["ServerUrl"].GetValue(SPValueType.String);
				String fileName = (string)sourceItem.Properties["FileLeafRef"].GetValue(SPValueType.String);

				// Items the operation filter rejects are reported and skipped. They count neither
				// as a success nor as a failure.
				if (!m_currentOperation.CopyListSettings.FilterItem(sourceItem))
				{
					FireActionStatus(0, 0, "Skipping document (" + (iItemNumber + 1) + "/" + iNumOfItems + "): " + strFileOnlyUrl);
					return;
				}

				String strRelFileOnlyUrl = null;
				String strFullDstFileOnlyUrl = listDst.RelativeAddress + "/" + fileName;
				//handle overwrite existing
				if (!m_currentOperation.CopyListSettings.OverWriteExisting && listDst.ListItems.Count > 0)
				{
					foreach (SPListItem onDstFile in listDst.ListItems)
					{
						String onDstFileName = (String)onDstFile.Properties["FileLeafRef"].GetValue(SPValueType.String);
						// Both casts throw if either item lacks Last_x0020_Modified, and they are
						// evaluated for every target item, not only for the matching name.
						DateTime srcLastMod = (DateTime)sourceItem["Last_x0020_Modified"];
						DateTime dstLastMod = (DateTime)onDstFile["Last_x0020_Modified"];
						if (fileName == onDstFileName && m_currentOperation.CopyListSettings.CopyNewAndUpdated && srcLastMod <= dstLastMod)
						{
							FireActionStatus(0, 1, "Skipping document (" + (iItemNumber + 1) + "/" + iNumOfItems + "): " + strFullDstFileOnlyUrl
								+ ". The document has not been changed.");
							return;
						}
						else if (fileName == onDstFileName)
						{
							item = onDstFile;
							string temp = (string)item.Properties["ServerUrl"].GetValue(SPValueType.String);
							break;
						}
					}
				}

				string document = null;
				string strXml = null;
				Brabefen.SharePoint.RPC.Documents.DocumentEditInfo spFormat = null;
				spFormat = GetEditInfo(sourceItem, listSrc, listDst);
				// ToMetaString is the encoded meta-info string later sent with the upload. Passing
				// the target site is what makes the library rewrite links inside it.
				strRelFileOnlyUrl = sourceItem.ToMetaString(listDst.ParentSite);  //If we don't pass an SPSite in, we won't get the link correction
				strXml = sourceItem.ToXml(Brabefen.SharePoint.SPListItem.XmlFormat.Versions, (IBrabefenName)listDst.ParentSite);
				System.Uri target = new System.Uri(((SPNode)listSrc.ParentSite).Address);

				// The port is added only when it is not 80. An https site on 443 therefore gets an
				// explicit ":443".
				String strPort = target.Port != 80 ? ":" + target.Port : "";
				string strSourceHref = target.Scheme + "://" + target.Host + strPort + strFileOnlyUrl; //a combination of the make doc reqest & read doc http get

				if (m_currentOperation.CopyListSettings.PreserveDocLibIDs && listDst.ParentSite.SPExtensionsServiceRunning)
				{
					try
					{
						IMLSharePointService mlDestService = MLSharePointServiceProxy.GetService(listDst.SiteContext.Machine);
						int iMaxID = listDst.MaxID;
						int iSrcID = sourceItem.IntegerID;
						// iDiff is how many IDs the target must skip so that the next new item
						// gets the source ID. For example, MaxID 10 and source ID 15 give 4, which
						// uses IDs 11 to 14 so the upload becomes 15. When iDiff is zero or less,
						// nothing is done and the ID is not preserved.
						int iDiff = iSrcID - iMaxID - 1;

						// for some reason the service needs at least 2 items to increment IDs
						// so add a dummy item to the list that the service will send and we will remove
						if (iDiff > 0)
						{
							FireActionStatus(0, 0, "Incrementing IDs for document (" + (iItemNumber + 1) + "/" + iNumOfItems + "): " + strFullDstFileOnlyUrl);
							string strTempName = "tempFileNameXYZQ";
							bool bOKName;
							// A "Z" is appended until the placeholder name matches no existing
							// target file. The name after the first ";#" is compared, so the
							// service's placeholder item cannot collide with a real document.
							do
							{
								bOKName = true;
								foreach (SPListItem spli in listDst.ListItems)
								{
									if (spli["FileLeafRef"] != null)
									{
										string strFileName = spli["FileLeafRef"].ToString();
										strFileName = strFileName.Substring(strFileName.IndexOf(";#") + 2);
										if (strFileName == strTempName)
										{
											strTempName += "Z";
											bOKName = false;
											break;
										}
									}
								}
							} while (!bOKName);

							mlDestService.IncrimentDocLibIDs(((SPNode)listDst).ParentWeb.Address, ((SPWeb)((SPNode)listDst).ParentWeb).ID, listDst.GUID, iDiff, strTempName);
						}
					}
					catch (Exception e)
					{
						FireActionStatus(0, 0, "WARNING: An error occured while incrementing document library IDs: " + (e.Message));
						m_iWarnings++;
					}
				}

				FireActionStatus(iItemNumber, iNumberOfDocs, "Copying document (" + (iItemNumber + 1) + "/" + iNumOfItems + "): " + strFullDstFileOnlyUrl);

				// if mapping audience, map the target audience into source
				try
				{
					if (sourceItem.ParentList.AudienceTargetingEnabled)
					{
						string name = listSrc.AudienceField.Name;
						// The meta string stores field names URL-encoded and with XML name escapes
						// decoded. The audience field is searched for in that form.
						string escapedAudienceName = HttpUtility.UrlEncode(XmlConvert.DecodeName(name));
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(strXml);
						string newAudienceLabel = null;
						XmlNode audienceNode = doc.DocumentElement.SelectSingleNode(($"./Field[@Name=\"{name}\"]"));
						if (audienceNode != null)
						{
							string sourceAudience = audienceNode.InnerText;
							//get the new audience string
							newAudienceLabel = MapAudienceString(sourceAudience);
							//Set the node to map to the proper new audience properties. 
							audienceNode.InnerXml = $"<![CDATA[{newAudienceLabel}]]>";
							strXml = doc.DocumentElement.OuterXml;
							if (newAudienceLabel != null)
							{
								// Backslash is escaped first so the escapes added for ; | [ ] are
								// not doubled. These characters delimit entries in the meta
								// string.
								newAudienceLabel = newAudienceLabel.Replace(@"\", @"\\").Replace(";", @"\;").Replace("|", @"\|").Replace("[", @"\[").Replace("]", @"\]");
								newAudienceLabel = HttpUtility.UrlEncode(newAudienceLabel);
							}

							int index = strRelFileOnlyUrl.IndexOf(escapedAudienceName);
							if (index >= 0)
							{
								// A meta entry looks like "name;SW|value;next". start points just
								// after "|", and end is the ";" ending the value, or -1 for the
								// last entry. A null label deletes the whole entry from the field
								// name onward instead of replacing only the value.
								int start = strRelFileOnlyUrl.IndexOf("|", index) + 1;
								int end = strRelFileOnlyUrl.IndexOf(";", start);

								//this is the last one
								if (end < 0)
								{
									//if it isnt removed replace
									if (newAudienceLabel != null)
									{
										strRelFileOnlyUrl = strRelFileOnlyUrl.Substring(0, start);
										strRelFileOnlyUrl += newAudienceLabel;
									}
									//if it is remove, remove it.
									else
									{
										strRelFileOnlyUrl = strRelFileOnlyUrl.Substring(0, index);
									}
								}
								else
								{
									if (newAudienceLabel != null)
									{
										strRelFileOnlyUrl = strRelFileOnlyUrl.Remove(start, (end - start));
										strRelFileOnlyUrl = strRelFileOnlyUrl.Insert(start, newAudienceLabel);
									}
									else
									{
										strRelFileOnlyUrl = strRelFileOnlyUrl.Remove(index, (end - index));
									}
								}
							}
						}
					}
					else if (
						listSrc.ParentSite.SPExtensionsServiceRunning
						&& listDst.ParentSite.SPExtensionsServiceRunning
						&& listSrc.ParentSite.SharePointVersion.StartsWith("6.")
						&& listDst.ParentSite.SharePointVersion.StartsWith("12.")
						&& ((SPWeb)listSrc.ParentWeb).ParentSite.IsPortal
						&& sourceItem.Properties["ServerUrl"] != null && sourceItem.Properties["ServerUrl"].Value != null
						&& m_audienceMapper != null
						)
					{

						SPWeb sourceWeb = (SPWeb)listSrc.ParentWeb;
						if (sourceWeb.ListingToAudienceDictionary != null && sourceWeb.ListingToAudienceDictionary.ContainsKey(sourceItem.Properties["ServerUrl"].Value.ToString()))
						{
							string sourceVersion = sourceWeb.ListingToAudienceDictionary[sourceItem.Properties["ServerUrl"].Value.ToString()];
							if (!listDst.AudienceTargetingEnabled)
							{
								// Audience targeting is switched on for the whole target list so
								// the audience field exists to receive the mapped value.
								listDst.AudienceTargetingEnabled = true;
							}
							string newAudienceLabel = MapAudienceString(sourceVersion);
							if (newAudienceLabel != null)
							{
								string name = listDst.AudienceField.Name;
								string escapedAudienceName = HttpUtility.UrlEncode(XmlConvert.DecodeName(name));

								//Here we will modify the the metadata. The SPExtensions Migration routine  which will check the Target-Audience property instead of the 
								//audience field 
								XmlDocument doc = new XmlDocument();
								doc.LoadXml(strXml);
								XmlAttribute att = doc.CreateAttribute("Name");
								att.Value = name;
								XmlElement node = doc.CreateElement("Field");
								node.Attributes.Append(att);
								node.InnerXml = $"<![CDATA[{newAudienceLabel}]]>";
								doc.DocumentElement.AppendChild(node);
								strXml = doc.DocumentElement.OuterXml;

								//Here we modify the metabackup string that controls the unmodified values saved in the field.
								newAudienceLabel = newAudienceLabel.Replace(@"\", @"\\").Replace(";", @"\;").Replace("|", @"\|").Replace("[", @"\[").Replace("]", @"\]");
								newAudienceLabel = HttpUtility.UrlEncode(newAudienceLabel);
								// The audience entry is appended with a ";" separator only when
								// the meta string is not empty.
								strRelFileOnlyUrl = (strRelFileOnlyUrl == null || strRelFileOnlyUrl == "" ? "" : strRelFileOnlyUrl + ";") + escapedAudienceName + ";SW|" + newAudienceLabel;
							}
						}
					}
				}
				catch (Exception e)
				{
					FireActionStatus(0, 0, "Warning: Failed to map audiences: " + e.Message);
					m_iWarnings++;
				}
				bool bWebPartPage = Brabefen.SharePoint.SPWebPartPage.IsWebPartPage((IBrabefenName)listSrc.ParentSite, ((SPNode)listSrc.ParentSite).Address + strFileOnlyUrl);
				if (!bWebPartPage)
				{
					// bNoMod is handed to the upload in the single-upload path. It is true when
					// versions are not copied.
					bool bNoMod = !m_currentOperation.CopyListSettings.CopyVersions;
					MapXmlMetaData(ref strXml, ref strRelFileOnlyUrl);
					if (m_currentOperation.CopyListSettings.CopyVersions && listSrc.Properties.EnableVersioning)
					{
						SPVersionCollection versions = Brabefen.SharePoint.RPC.Versions.GetVersions(listSrc, strFileOnlyUrl);

						// Versions are sorted before upload so the target history is built in
						// order and the last entry is the current version.
						versions.Sort();

						String uploadedFileName = "";
						// if neither overwriting, copying only new and updated documents nor appending, the existing document is removed first
						if (!m_currentOperation.CopyListSettings.OverWriteExisting && !m_currentOperation.CopyListSettings.CopyNewAndUpdated && !m_currentOperation.CopyListSettings.Append && item != null)
						{
							listDst.ListItems.DeleteListItems(new SPListItem[] { item });
							item = null;
						}
						// DateTime.MinValue means "no existing target", so the version-skip check
						// below never skips.
						DateTime dstItemLastModified = item != null ? (DateTime)item["Last_x0020_Modified"] : DateTime.MinValue;
						XmlDocument modDoc = new XmlDocument();
						modDoc.LoadXml(strXml);

						XmlElement newElem = modDoc.CreateElement("SetVar");
						XmlAttribute nameAtt = modDoc.CreateAttribute("Name");
						nameAtt.Value = "Version";
						newElem.Attributes.Append(nameAtt);
						XmlNode fileRefAtt = modDoc.SelectSingleNode("//SetVar[@Name=\"FileRef\"]");
						XmlNode methodNode = modDoc.SelectSingleNode("//Method");
						// The Version SetVar is placed right after the FileRef SetVar. Its text is
						// changed for each version and modDoc is re-serialized for every upload.
						methodNode.InsertAfter(newElem, fileRefAtt);

						int count = 0;
						for (int n = 0; n < versions.Count; n++)
						{
							SPVersion spVersion = (SPVersion)versions[n];
							// upload the doc with this version string
							strRelFileOnlyUrl = strRelFileOnlyUrl + (strRelFileOnlyUrl.Length > 0 ? ";" : "") + "vti_sourcecontrolversion;SX|V" + spVersion.Version;
							string versNum = spVersion.Version;

							newElem.InnerText = versNum;
							FireActionStatus(iItemNumber, iNumberOfDocs, "Copying document (" + (iItemNumber + 1) + "/" + iNumOfItems + "): " + strFullDstFileOnlyUrl + " (version: " + versNum + ")");

							string mapUser = spVersion.CreatedBy;
							try
							{
								SPUser sourceUser = listSrc.ParentSite.Users[mapUser];
								if (sourceUser != null)
								{
									string sourceId = sourceUser.ID;
									string strOutComment = null;
									string mappedUserId = RPCUtil.MapUser(sourceId, (SPSite)listSrc.ParentSite, (SPSite)listDst.ParentSite, ref strOutComment);
									// A non-null comment from MapUser means mapping failed. The
									// source login is then kept. Lookup errors are swallowed for
									// the same reason.
									if (strOutComment == null)
									{
										mapUser = mappedUserId;
									}
								}
							}
							catch { }
							spFormat.VersionCreatedBy = mapUser;
							// Every version but the last keeps its own creation date. The last one
							// takes the item's Modified date so the target item ends up with the
							// source modification time.
							if (n != versions.Count - 1)
							{
								spFormat.VerionDateCreated = spVersion.DateCreated;
							}
							else
							{
								spFormat.VerionDateCreated = spFormat.ModifiedOn;
							}

							//Check to see if this version has been updated, if not skip.
							if (spFormat.VerionDateCreated <= dstItemLastModified && !m_currentOperation.CopyListSettings.OverWriteExisting && m_currentOperation.CopyListSettings.CopyNewAndUpdated)
							{
								FireActionStatus(0, 1, "Skipping version " + versNum + ": This version has already been copied");
								continue;
							}

							document = null;
							UploadedData uploadedData = default(UploadedData);
							// count counts uploads, not versions, so skipped versions do not shift
							// which one is first. The first upload may rename the file, for
							// example when appending, and later versions must go to that returned
							// name.
							if (count == 0)
							{
								// if first version upload, let uploadDocument generate what it thinks the doc name should be
								uploadedData = ((SPLibrary)listDst).UploadDocument(new System.Uri(spVersion.URL), strRelFileOnlyUrl,
									listSrc.ParentSite.SiteContext.Credentials, listSrc.ParentSite.SiteContext,
									spVersion.Comments, spFormat, true, modDoc.InnerXml, out document, !m_currentOperation.CopyListSettings.OverWriteExisting && m_currentOperation.CopyListSettings.Append);
								uploadedFileName = uploadedData.FileName;
							}
							else
							{
								// otherwise upload the document to the actual file name and not the new checked out base name
								uploadedData = ((SPLibrary)listDst).UploadDocument(new System.Uri(spVersion.URL).ToString(), uploadedFileName,
									strRelFileOnlyUrl, listSrc.ParentSite.SiteContext.Credentials, listSrc.ParentSite.SiteContext,
									spVersion.Comments, spFormat, true, modDoc.InnerXml, out document);
							}
							count++;
							// document carries a non-fatal message from the upload. It is shown as
							// a warning and cleared so it is not reported twice.
							if (document != null)
							{
								FireActionStatus(0, 0, "Warning: " + document);
								m_iWarnings++;
								document = null;
							}
							LogBytesUploaded(uploadedData.FileSize);
						}
					}
					else
					{
						document = null;
						UploadedData uploadedData = default(UploadedData);

						// For 12.x form libraries the file is fetched through download.aspx
						// instead of by direct URL.
						if (listSrc.ParentSite.SharePointVersion.StartsWith("12") && listDst.ServerTemplate == Brabefen.SharePoint.ServerTemplate.XMLForm)
						{
							string value = $"{listSrc.ParentWeb}/_layouts/download.aspx?SourceUrl={strSourceHref}";
							uploadedData = ((SPLibrary)listDst).UploadDocument(new Uri(value),
								strRelFileOnlyUrl,
								listSrc.ParentSite.SiteContext.Credentials, listSrc.ParentSite.SiteContext,
								null, spFormat, bNoMod, strXml, out document, !m_currentOperation.CopyListSettings.OverWriteExisting && m_currentOperation.CopyListSettings.Append);
						}
						else
						{
							uploadedData = ((SPLibrary)listDst).UploadDocument(new System.Uri(strSourceHref),
								strRelFileOnlyUrl,
								listSrc.ParentSite.SiteContext.Credentials, listSrc.ParentSite.SiteContext,
								null, spFormat, bNoMod, strXml, out document, !m_currentOperation.CopyListSettings.OverWriteExisting && m_currentOperation.CopyListSettings.Append);
						}
						if (document != null)
						{
							FireActionStatus(0, 0, "Warning: " + document);
							m_iWarnings++;
							document = null;
						}
						LogBytesUploaded(uploadedData.FileSize);
					}

					// update the moderation status of the document
					if (listSrc.Properties.EnableModeration && listDst.ParentSite.SPExtensionsServiceRunning)
					{
						try
						{
							// also need to update the moderation status of the document to the
							// value specified in RPS
							IMLSharePointService mlDestService = MLSharePointServiceProxy.GetService(listDst.SiteContext.Machine);
							mlDestService.UpdateModerationStatus(listDst.ParentWeb.Address, null, strFullDstFileOnlyUrl, strXml);
						}
						catch (Exception e)
						{
							FireActionStatus(0, 0,
								"Warning: could not set 'Approval Status' on document: " + e.Message);
							m_iWarnings++;
						}
					}
				}

				// if it is a web part page, treat it as a web page
				if (bWebPartPage)
				{
					SPWebPartPage sourcePage = new SPWebPartPage(sourceItem);
					String fileName2 = fileName;
					// When appending, " (2)", " (3)" and so on are inserted before the extension
					// until the name is free. For example, "Home.aspx" becomes "Home (2).aspx".
					if (!m_currentOperation.CopyListSettings.OverWriteExisting && m_currentOperation.CopyListSettings.Append)
					{
						int duplicateNumber = 1;
						String modifiedName = fileName2;
						PropertyDescriptor fileLead = listDst.Fields["FileLeafRef"];
						int sameNameIndex = listDst.ListItems.Find(fileLead, modifiedName, false);
						while (sameNameIndex >= 0)
						{
							duplicateNumber++;
							string beforeExt = Path.GetFileNameWithoutExtension(fileName2);
							string ext = Path.GetExtension(fileName2);
							modifiedName = beforeExt + " (" + duplicateNumber + ")" + ext;
							sameNameIndex = listDst.ListItems.Find(fileLead, modifiedName, false);
						}
						fileName2 = modifiedName;
					}
					string strFileOnlyUrl2 = Path.GetFileNameWithoutExtension(fileName2);

					// Link items are downloaded raw and their URL field is rewritten from the
					// source path to the target path. This is done in both the XML and the meta
					// string before a direct PutDocument.
					if (sourceItem.Properties["ProgId"] != null && sourceItem["ProgId"].ToString().Contains("SharePoint.Link"))
					{
						string strUrl = ((SPNode)listSrc).Address.Substring(0, ((SPNode)listSrc).Address.LastIndexOf("/") + 1);
						strUrl += "_layouts/download.aspx?SourceUrl=";
						strUrl += "/" + listSrc.SiteRelativeAddress + "/" + fileName;
						strUrl += "&Source=";
						strUrl += ((SPNode)listSrc).Address + "/Forms/AllPages.aspx&FldUrl=";

						//update the forms auth cookie because we are going to be making a request
						if (((SPNode)listSrc).SiteContext.UsingFormsAuthentication)
						{
							((SPNode)listSrc).SiteContext.UpdateFormsAuthCookie();
						}

						byte[] fileData = Brabefen.Web.InternetExplorer.WebClient.DownloadURLToByteArray(((SPNode)listSrc).SiteContext.Credentials, strUrl, ((SPNode)listSrc).SiteContext.FormsAuthCookie);

						string sourceRelativeUrl = m_currentOperation.SourceNode.URL.Contains("%") ? m_currentOperation.SourceNode.URL : Uri.EscapeUriString(m_currentOperation.SourceNode.URL);
						string targetRelativeUrl = this.GetTargetURLForLinkCorrection();

						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.LoadXml(strXml);


						XmlNode method = xmlDoc.DocumentElement;

						XmlNode xURL = method.SelectSingleNode(@"./*[local-name() = 'Field'][@Name='URL']");
						if (xURL != null)
						{
							string prevURL = xURL.InnerText;
							int iCommaIndex = prevURL.IndexOf(",");
							// Only the part before the first comma is the address. Any text after
							// the comma is a description and is kept as it is.
							if (iCommaIndex >= 0) prevURL = prevURL.Substring(0, iCommaIndex);

							string newURL = UpdateURL(prevURL, sourceRelativeUrl, targetRelativeUrl);

							xURL.InnerText = xURL.InnerText.Replace(prevURL, newURL);

							strXml = method.OuterXml;
						}

						int trunkURL_Index = strRelFileOnlyUrl.IndexOf("URL;SW|");
						// 7 is the length of "URL;SW|". With no entry, trunkURL_Index is -1 and
						// the search starts at index 6.
						int trunkURL_Index_End = strRelFileOnlyUrl.IndexOf(";", trunkURL_Index + 7);
						string value = "";
						if (trunkURL_Index >= 0)
						{
							if (trunkURL_Index_End > (trunkURL_Index + 7))
							{
								value = strRelFileOnlyUrl.Substring(trunkURL_Index + 7, trunkURL_Index_End - trunkURL_Index - 7);
							}
							else
							{
								value = strRelFileOnlyUrl.Substring(trunkURL_Index + 7);
							}
						}
						string urlDecodedValue = HttpUtility.UrlDecode(value);

						//the first part of the URL to fix is before the first comma, if there is one

						string toFix = urlDecodedValue;
						int firstPos = toFix.IndexOf(",");
						if (firstPos >= 0)
						{
							toFix = toFix.Substring(0, firstPos);
						}

						string fixedValue = UpdateURL(toFix, sourceRelativeUrl, targetRelativeUrl);

						urlDecodedValue = urlDecodedValue.Replace(toFix, fixedValue);
						urlDecodedValue = HttpUtility.UrlEncode(urlDecodedValue);

						if (trunkURL_Index_End > (trunkURL_Index + 7))
						{
							strRelFileOnlyUrl = strRelFileOnlyUrl.Remove(trunkURL_Index + 7, trunkURL_Index_End - trunkURL_Index - 7);
							strRelFileOnlyUrl = strRelFileOnlyUrl.Insert(trunkURL_Index + 7, urlDecodedValue);

						}
						else
						{
							// Reached also when no "URL;SW|" entry exists. In that case
							// trunkURL_Index + 7 is 6.
							strRelFileOnlyUrl = strRelFileOnlyUrl.Remove(trunkURL_Index + 7);
							strRelFileOnlyUrl += urlDecodedValue;
						}


						UploadedData uploadData = SharePoint.RPC.Documents.PutDocument(listDst.SiteContext, ((SPWeb)listDst.ParentWeb).ID, null, listDst.RelativeAddress, ref fileName2, strRelFileOnlyUrl, (ICredentials)null, "", fileData, spFormat, true, strXml);
						if (uploadData.ExtensionException != null)
							FireActionStatus(0, 0, "WARNING: MLSPService could not upload document: " + uploadData.ExtensionException.Message + " (Frontpage RPC was used instead)");
						LogBytesUploaded(uploadData.FileSize);
					}
					else if (listDst is SPPagesList || listDst is SPPagesFolder)
					{
						// correct links
						UpdateLinks(listSrc, listDst, ref strXml, ref strRelFileOnlyUrl);

						string fixedDestMeta = strRelFileOnlyUrl;
						string fixedDestMod = strXml;
						// The first copied version is checked in as minor when its label has a dot
						// but no ".0". For example, "1.2" is minor and "2.0" is major.
						String checkInType = "major";  //Should be checkin in a draft or major?

						if (m_currentOperation.CopyListSettings.CopyVersions && sourceItem.VersionIndices != null)
						{
							//Detect whether or not the version we are about to create on the target is a minor version
							if (sourceItem.VersionIndices[0].Contains("."))
							{
								if (!sourceItem.VersionIndices[0].Contains(".0"))
								{
									checkInType = "minor";
								}
							}

							// With versions on, the page is first built from the oldest label,
							// VersionIndices[0]. The later labels are replayed onto the same item
							// in the loop below.
							fixedDestMeta = sourceItem.VersionToMetaString(sourceItem.VersionIndices[0], (SPSite)listDst.ParentSite);
							XmlDocument docFixedMod = new XmlDocument();
							docFixedMod.LoadXml(fixedDestMod);
							XmlNode wxmNode = docFixedMod.DocumentElement;
							SetPagesLibraryVersionXmlSettings(listSrc, listDst, ref wxmNode, sourceItem.GetVersionXmlByLabel(sourceItem.VersionIndices[0]));
							fixedDestMod = wxmNode.OuterXml;

							//format the date for the version
							XmlNode node = wxmNode.SelectSingleNode("./Field[@Name=\"Modified\"]");
							if (node != null)
							{
								// The date is parsed with invariant culture in the fixed list
								// format. If it does not parse, spFormat keeps its earlier
								// Modified date.
								try { spFormat.ModifiedOn = DateTime.ParseExact(node.InnerText, "yyyy-MM-dd HH:mm:ss", new CultureInfo("", false)); }
								catch { }
							}

							//map the Editor
							node = wxmNode.SelectSingleNode("./Field[@Name=\"Editor\"]");
							if (node != null)
							{
								try
								{
									string sourceUser, mappedUser;
									sourceUser = null;
									mappedUser = node.InnerText;
									// Editor values look like "id;#name", and only the id is
									// mapped. A value without exactly one ";#" is passed whole.
									string[] split = mappedUser.Split(new string[] { ";#" }, StringSplitOptions.None);
									if (split.Length == 2)
									{
										mappedUser = split[0];
									}
									mappedUser = RPCUtil.MapUser(mappedUser, (SPSite)listSrc.ParentSite, (SPSite)listDst.ParentSite, ref sourceUser);
									if (sourceUser == null) //No Error
									{
										spFormat.ModifiedBy = mappedUser;
									}
								}
								catch { }
							}
						}

						//Handle the previous method of checking out a new draft every time while working with pages
						string name = null;
						// A new page is built unless the same-named target page exists and was not
						// renamed. Otherwise the existing page is reused under fileName.
						if (item == null || fileName2 != fileName)
						{

							if (listSrc.Properties.ServerTemplate == Brabefen.SharePoint.ServerTemplate.WikiPageLibrary)
							{
								name = ((ISPPagesTarget)(listDst as SPList)).BuildWikiPage(fileName2, spFormat, listSrc, fixedDestMeta, fixedDestMod, out document, checkInType);
							}
							else
							{
								if (sourcePage.IsUnghosted == true)
								{
									name = ((ISPPagesTarget)(listDst as SPList)).CreateCustomizedWebPage(fileName2, spFormat, fixedDestMeta, fixedDestMod, sourcePage.PageString, out document, checkInType);
								}
								else
								{
									name = ((ISPPagesTarget)(listDst as SPList)).BuildWebPage(fileName2, spFormat, fixedDestMeta, fixedDestMod, out document, checkInType);
								}
							}
						}
						else
						{
							name = fileName;
						}

						string fileRef = listDst.SiteRelativeAddress + "/" + name;
						// The FileRef query uses the lowercased site-relative path.
						fileRef = fileRef.ToLower();
						var page = listDst.GetItems("<Where><Eq><FieldRef Name=\"FileRef\" /><Value Type=\"Text\">" + fileRef + "</Value></Eq></Where>");
						if (m_currentOperation.CopyListSettings.CopyVersions && sourceItem.VersionIndices != null)
						{
							// enumerate the versions and check in each version for the the new page
							SPListItem wxpItem = (SPListItem)page[0];
							for (int i = 1; i < sourceItem.VersionIndices.Length; i++)
							{
								try
								{
									FireActionStatus(0, 0, "Copying document (" + (iItemNumber + 1) + "/" + iNumOfItems + "): " + strFullDstFileOnlyUrl + " (Version: " + sourceItem.VersionIndices[i] + ")");
									XmlNode node = sourceItem.GetVersionXmlByLabel(sourceItem.VersionIndices[i]);
									SetPagesLibraryItemValues(listSrc, listDst, ref wxpItem, node);
									wxpItem.CommitChanges();
									//If the current version is a major version, check in.
									if (!sourceItem.VersionIndices[i].Contains(".") || sourceItem.VersionIndices[i].Contains(".0"))
									{
										//Needed for all methods
										string versionUrl = null;
										if (null != wxpItem["EncodedAbsUrl"])
										{
											versionUrl = wxpItem["EncodedAbsUrl"].ToString();
										}
										else
										{
											versionUrl = ((SPSite)listDst.ParentSite).SiteContext.HostName + (string)wxpItem.Properties["ServerUrl"].GetValue(SPValueType.String);
										}

										string comment = "";
										if (node.Attributes["_CheckinComment"] != null)
										{
											comment = node.Attributes["_CheckinComment"].Value;
											// The stored comment may be prefixed "id;#". Only the
											// text after the first ";#" is used.
											int lastIndex = comment.IndexOf(";#");
											if (lastIndex >= 0)
											{
												comment = comment.Substring(lastIndex + 2);
											}
										}
										RPCUtil.PublishDocument(listDst.SiteContext, listDst, versionUrl, comment, wxpItem["Editor"].ToString());
									}
								}
								catch (Exception checkInEx)
								{
									FireActionStatus(0, 0, "ERROR: Failed to copy document version: " + checkInEx.Message);
									m_iFailures++;
									m_iTotalFailures++;
								}
							}
						}

						try
						{
							if (page.Count == 1)
							{
								item = (SPListItem)page[0];
								SPWebPartPage targetPage = new SPWebPartPage(item);
								String strPortalPageString = targetPage.PageString;
								// Web parts, authors and dates are restored only for pages that
								// have zones. The counters are saved first because copying web
								// parts changes them. Restoring them afterwards makes the page
								// count as the single success below.
								if (targetPage.Zones != null && targetPage.Zones.Count > 0)//don't copy the Web Parts if this page has none
								{
									int iSuccCount = m_iSuccesses;
									int iSuccTotCount = m_iTotalSuccesses;
									int iFailCount = m_iFailures;
									int iFailTotCount = m_iTotalFailures;

									//BRABEFEN-975
									SPCopyWebPartPageOperation operation = null;
									if (m_currentOperation is SPCopySiteOperation)
									{
										operation = ((SPCopySiteOperation)m_currentOperation).CopyListSettings.CopyWebPartPageOperation;
									}
									else if (m_currentOperation is SPCopySiteCollectionOperation)
									{
										operation = ((SPCopySiteCollectionOperation)m_currentOperation).CopyListSettings.CopyWebPartPageOperation;
									}
									else if (m_currentOperation != null)
									{
										operation = m_currentOperation.CopyListSettings.CopyWebPartPageOperation;
									}
									else
									{
										operation = new SPCopyWebPartPageOperation();
									}

									if (operation.CopyWebPart)
									{
										CopyWebPartsPage(sourcePage, targetPage, operation);
									}

									//restore the original creation and modification date from the source (check both values need to refetch list)
									item.Properties["Author"].SetValue(spFormat.CreatedBy, true);
									item.Properties["Editor"].SetValue(spFormat.ModifiedBy, true);
									item.Properties["Created"].SetValue(spFormat.CreatedOn, true);
									item.Properties["Modified"].SetValue(spFormat.ModifiedOn, true);
									if (item.Properties["_CheckinComment"] != null)
									{
										item.Properties["_CheckinComment"].SetValue("Checked in by Migration Manager during Web Part Copying", true);
									}
									item.CommitChanges();
									m_iSuccesses = iSuccCount;
									m_iTotalSuccesses = iSuccTotCount;
									m_iFailures = iFailCount;
									m_iTotalFailures = iFailTotCount;
								}
							}
						}
						catch (Exception e)
						{
							String fMsg = "Error: Could not copy web parts on page " + fileName2 + ": " + e.Message;
							FireActionStatus(0, 0, fMsg);
							bCorrectLinks = false;
							throw new Exception(fMsg, e);
						}
						
						if (m_currentOperation.CopyListSettings.Publish && listDst.ParentSite.SPExtensionsServiceRunning)
						{
							String docURL = ((SPList)listDst).Address + "/" + name;
							FireActionStatus(0, 0, "Publishing " + name);
							SPUpdateWorkflowAction.UpdateDocumentWorkflow(docURL, listDst, m_currentOperation.CopyListSettings.WorkflowSettings);
						}
					}
					else
					{
						// Plain web part page libraries need a template. 2 is used as the basic
						// page when guessing fails, and this adds a warning.
						int iTemplateIndex = sourcePage.GuessTemplateID();
						if (iTemplateIndex < 0)
						{
							FireActionStatus(0, 0, "WARNING: Could not guess template ID. Using default template.");
							m_iWarnings++;
							iTemplateIndex = 2;	//Basic Page
						}
						SPWebPartPage targetPage = new SPWebPartPage(listDst, strFileOnlyUrl2, iTemplateIndex, true);
						listDst.ListItems.FetchData();
						int targetItemIndex = -1;
						string sitelistRef = listDst.SiteRelativeAddress + "/" + fileName2;
						sitelistRef = sitelistRef.ToLower();
						// The list is searched from the end, since the newly created page is most
						// likely last. FileRef is compared after the "id;#" prefix, ignoring case.
						for (int i = listDst.ListItems.Count - 1; i >= 0; i--)
						{
							SPListItem sourceItem2 = (SPListItem)listDst.ListItems[i];
							string compareFileRef = sourceItem2.Properties["FileRef"].Value.ToString();
							compareFileRef = compareFileRef.Substring(compareFileRef.IndexOf(";#") + 2);
							if (compareFileRef.ToLower() == sitelistRef)
							{
								targetItemIndex = i;
								break;
							}
						}
						if (targetItemIndex == -1)
						{
							throw new Exception("Failed to find list on target");
						}
						item = (SPListItem)listDst.ListItems[targetItemIndex];

						try
						{
							int iSuccCount = m_iSuccesses;
							int iSuccTotCount = m_iTotalSuccesses;
							int iFailCount = m_iFailures;
							int iFailTotCount = m_iTotalFailures;

							//BRABEFEN-975
							SPCopyWebPartPageOperation operation = null;
							if (m_currentOperation is SPCopySiteOperation)
							{
								operation = ((SPCopySiteOperation)m_currentOperation).CopyListSettings.CopyWebPartPageOperation;
							}
							else if (m_currentOperation is SPCopySiteCollectionOperation)
							{
								operation = ((SPCopySiteCollectionOperation)m_currentOperation).CopyListSettings.CopyWebPartPageOperation;
							}
							else if (m_currentOperation != null)
							{
								operation = m_currentOperation.CopyListSettings.CopyWebPartPageOperation;
							}
							else
							{
								operation = new SPCopyWebPartPageOperation();
							}

							if (operation.CopyWebPart)
							{
								CopyWebPartsPage(sourcePage, targetPage, operation);
							}

							// set the meta info for the page
							try { Brabefen.SharePoint.RPC.Documents.SetDocsMetaInfo(listDst.SiteContext, targetPage.Url, strRelFileOnlyUrl); }
							catch (Exception e) { throw new Exception("Failed to set meta info: " + e.Message); }

							//restore the original creation and modification date from the source (check both values need to refetch list)
							item.Properties["Author"].SetValue(spFormat.CreatedBy, true);
							item.Properties["Editor"].SetValue(spFormat.ModifiedBy, true);
							item.Properties["Created"].SetValue(spFormat.CreatedOn, true);
							item.Properties["Modified"].SetValue(spFormat.ModifiedOn, true);
							item.CommitChanges();
							m_iSuccesses = iSuccCount;
							m_iTotalSuccesses = iSuccTotCount;
							m_iFailures = iFailCount;
							m_iTotalFailures = iFailTotCount;
						}
						catch (Exception e)
						{
							String fMsg = "Error: Could not copy web part page document: " + e.Message;
							FireActionStatus(0, 0, fMsg);
							bCorrectLinks = false;
							throw new Exception(fMsg, e);
						}
					}
				}
				// if its a html document, check the source for thicket directories
				if (bCorrectLinks && listSrc is SPLibrary && listDst is SPLibrary)
				{
					try
					{
						// if its a htmlFile
						int dotPos = fileName.LastIndexOf('.');
						// A name ending in "." or without a dot has no extension and is not
						// checked for a companion folder.
						if (dotPos >= 0 && dotPos != (fileName.Length - 1))
						{
							string ext = fileName.Substring(dotPos + 1).ToLower();
							if (ext == "htm" || ext == "html")
							{
								string fileNameNoExt = fileName.Substring(0, dotPos);
								// check for thicket directory
								SPThicketDirectory thicketDir = ((SPLibrary)listSrc).ThicketDirectories[fileNameNoExt + "_files"];
								if (thicketDir == null)
									thicketDir = ((SPLibrary)listSrc).ThicketDirectories[fileNameNoExt + "_file"];

								// if the source directory exists, copy it
								if (thicketDir != null && thicketDir.Files.Count > 0)
								{
									FireActionStatus(0, 0, "Copying thicket directory '" + thicketDir.Name + "'");

									// crate dest directory if it doesn't exist
									SPThicketDirectory thicketDirectory = ((SPLibrary)listDst).ThicketDirectories[thicketDir.Name];
									if (thicketDirectory == null)
									{
										FireActionStatus(0, 0, "Creating new thicket directory");
										thicketDirectory = ((SPLibrary)listDst).ThicketDirectories.CreateDirectory(thicketDir.Name);
									}
									// copy each file in the thicket to the new directory
									foreach (SPFile file in thicketDir.Files)
									{
										try
										{
											FireActionStatus(0, 0, "Copying thicket file: '" + file.Name + "'");
											thicketDirectory.Files.AddFile(file);
											LogBytesUploaded(file.FileSize);
										}
										catch (Exception fileex)
										{
											FireActionStatus(0, 0, "Warning: Failed to copy thicket file: " + fileex.Message);
											m_iWarnings++;
										}
									}
								}
							}
						}
					}
					catch (Exception thicketex)
					{
						FireActionStatus(0, 0, "Warning: Failed to copy documents's thicket directory: " + thicketex.Message);
						m_iWarnings++;
					}
				}//end if source is library and destination is library

				// if enabled and need to increment ids, re-query
				if (m_currentOperation.CopyListSettings.PreserveDocLibIDs)
				{
					// for some reason you have to reload all items to get this added item
					// can force it by using the count field in the query
					string mlItemQuery = "<FieldRef Name=\"ID\" /><FieldRef Name=\"Modified\"/>" +
							"<FieldRef Name=\"FileLeafRef\" /><FieldRef Name=\"EncodedAbsUrl\" />";
					// The target items are reloaded so the next document's MaxID and name checks
					// see this upload. The ID > 0 condition forces a full reload.
					listDst.FetchData("<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>", mlItemQuery);
				}
				m_iSuccesses++;
				m_iTotalSuccesses++;
			}
			catch (Exception e)
			{
				string strError = "Error copying document: '" + strFileOnlyUrl + "'. " + e.Message + ", Source: " + e.StackTrace;
				FireActionStatus(iItemNumber, listItems.Count, strError);
				throw new Exception(strError);
			}
		}
	}
}
