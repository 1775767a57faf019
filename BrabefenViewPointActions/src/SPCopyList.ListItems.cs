/*
 * Copies SharePoint list items from a source list into a destination list and rewrites their field
 * metadata along the way. CopyListItem picks or creates the destination item. It then copies every
 * field that is not ignored, making one pass per source version when versions are copied. Each
 * value goes through ConvertListItemValue to remap users, lookups, URLs and audiences, and then
 * through the PropertyMapper's property and value mappings. MapXmlMetaData applies the same ignore
 * and mapping rules to an XML field description and its parallel semicolon-separated FP string.
 * The GetEditInfo overloads map author, editor and dates for the destination site, and all methods
 * share m_currentOperation settings and the warning and success counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Globalization;

using Brabefen.SharePoint;
using Brabefen.Data;
using Brabefen.SharePoint.Collections;
using Brabefen.Licensing;
using System.Web.Services.Protocols;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.RPC.ContentTypes;
using static Brabefen.SharePoint.RPC.Documents;

namespace Brabefen.ViewPoint.Actions
{
	public partial class SPCopyList : ViewPointAction
	{
		#region Private Methods

		//Remove all ignored Columns and maps fields defined in the PropertyMapper
		//sourceMetaInfo contains the FP-Encoded property-to-value mappings
		//sSourceXmlMetaData contains the plain-text version of the xml list item description
		private void MapXmlMetaData(ref string sSourceXmlMetaData, ref string sourceMetaInfo)
		{
			// The DOM is serialized into sb near the end, and sb becomes the new
			// sSourceXmlMetaData.
			StringBuilder sb = new StringBuilder();
			XmlWriter objXmlWriter = new XmlTextWriter(new StringWriter(sb));
			XmlDocument objXmlDocument = new XmlDocument();
			objXmlDocument.LoadXml(sSourceXmlMetaData);

			XmlNodeList lst = objXmlDocument.SelectNodes("//Field");
			string sDestinationFormPropertiesAndVariables = sourceMetaInfo;
			// Entries alternate as encoded key then value, so even indexes hold keys; for example
			// "k1;v1;k2;v2" gives [k1,v1,k2,v2], and clearing a pair sets both entries to "" so
			// the rejoin at the end drops them.
			string[] saSrcMetaInfo = sDestinationFormPropertiesAndVariables.Split(';');
			foreach (string sIgnoredColumn in m_currentOperation.CopyListSettings.IgnoreColumnNames)
			{
				for (int i = 0; i < saSrcMetaInfo.Length; i += 2)
				{
					// The FP string stores encoded names, so the ignored column is encoded before
					// comparing; the XML side below compares the plain Name attribute exactly,
					// with case significant.
					if (GetRPCEncodedKey(sIgnoredColumn) == saSrcMetaInfo[i])
					{
						saSrcMetaInfo[i] = "";
						saSrcMetaInfo[i + 1] = "";
					}
				}

				foreach (XmlNode xmlNode in lst)
				{
					XmlAttribute attr = xmlNode.Attributes["Name"] as XmlAttribute;
					if (attr.Value == sIgnoredColumn)
					{
						xmlNode.ParentNode.RemoveChild(xmlNode);
					}
				}
			}
			{
				// Gets an encoded destination key plus ";" for each Field cloned under a mapped
				// name, and is placed in front of the rejoined pairs in the final string.
				string mappedFP = "";
				if (m_currentOperation.CopyListSettings.PropertyMapper != null)
				{
					// Maps an even key index in saSrcMetaInfo to the encoded destination key that
					// will replace the source key there; replacements are applied only after all
					// mappings have run.
					Hashtable htFPsToUpdate = new Hashtable();

					foreach (PropertyMapping pm in m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
					{
						// Set as soon as any Field carries the source name, even if that Field was
						// detached above as an ignored column.
						bool bMatched = false;
						foreach (XmlNode xmlNode in lst)
						{
							XmlAttribute attr = xmlNode.Attributes["Name"] as XmlAttribute;
							if (attr != null)
							{
								string sName = attr.Value;
								if (sName == pm.SourceProperty.Name)
								{
									bMatched = true;
									// A Field removed as ignored has no parent, so no clone is
									// inserted for it.
									if (xmlNode.ParentNode == null)
										continue;
									string sValue = "";
									string sMappedValue = "";
									// The value is read only from a CDATA first child; otherwise
									// both sValue and sMappedValue stay "".
									if (xmlNode.FirstChild is XmlCDataSection)
									{
										XmlCDataSection xmlValue = xmlNode.FirstChild as XmlCDataSection;
										sValue = xmlValue.Value;
										sMappedValue = sValue;
									}

									// The default mapping is applied first, and the first value
									// mapping whose SourceValue equals the field value overrides
									// it; for example, with Open→1 and default 0, "Open" gives "1"
									// and "Closed" gives "0".
									if (pm.ValueMappings != null)
									{
										if (pm.ValueMappings.DefaultMapping != null)
											sMappedValue = pm.ValueMappings.DefaultMapping.TargetValue;

										foreach (ValueMapping vm in pm.ValueMappings)
										{
											// sValue is never null here, so this skips every
											// mapping whose SourceValue differs from the value; a
											// null SourceValue does not match "".
											if ((vm.SourceValue != null || sValue != null) && vm.SourceValue != (sValue == null ? "" : sValue.ToString()))
												continue;

											sMappedValue = vm.TargetValue;
											break;
										}
									}

									// The clone keeps all attributes and children of the source
									// Field and differs only in Name and value; it goes right
									// after the source, so both fields stay in the XML.
									XmlNode clone = xmlNode.Clone();
									clone.Attributes["Name"].Value = pm.DestProperty.Name;

									if (clone.FirstChild is XmlCDataSection)
									{
										XmlCDataSection mappedXmlValue = clone.FirstChild as XmlCDataSection;
										// The marker "<!--empty--!>" stands for an explicitly
										// empty target value.
										if (sMappedValue == "<!--empty--!>")
										{
											sMappedValue = "";
										}
										mappedXmlValue.Value = sMappedValue;
									}

									xmlNode.ParentNode.InsertAfter(clone, xmlNode);

									mappedFP += GetRPCEncodedKey(pm.DestProperty.Name) + ";";
								}
							}
						}

						// Only key positions are checked, stepping two at a time, so a value that
						// happens to equal the encoded name is never replaced.
						for (int i = 0; i < saSrcMetaInfo.Length; i += 2)
						{
							if (GetRPCEncodedKey(pm.SourceProperty.Name) == saSrcMetaInfo[i])
							{
								// If the same source index is mapped by two PropertyMappings, the
								// later mapping replaces the earlier one.
								htFPsToUpdate[i] = GetRPCEncodedKey(pm.DestProperty.Name);
							}
						}

						//If the value was empty we might still want to map it
						if (!bMatched && pm != null && pm.ValueMappings != null)
						{
							//Return an empty value if there isn't a mapping
							//First check if we're assigning a default mapping
							if ((pm.ValueMappings.EmptyMapping == null || pm.ValueMappings.EmptyMapping.TargetValue != "<!--empty--!>"))
							{
								// Reached when no Field carried the source name and no
								// EmptyMapping uses the empty marker; each attached Field with a
								// CDATA value gets a clone under the destination name.
								foreach (XmlNode xmlNode in lst)
								{
									if (xmlNode.FirstChild is XmlCDataSection && xmlNode.ParentNode != null)
									{
										XmlNode clone = xmlNode.Clone();
										clone.Attributes["Name"].Value = pm.DestProperty.Name;

										// If a value mapping exists for this property, determine how to handle the empty value.
										if (pm.ValueMappings != null)
										{
											XmlCDataSection mappedXmlValue = clone.FirstChild as XmlCDataSection;
											// Precedence for the clone's value: the EmptyMapping
											// target, otherwise the DefaultMapping target; with
											// neither usable the clone is not inserted.
											if (pm.ValueMappings.EmptyMapping != null)
											{
												if (pm.ValueMappings.EmptyMapping.TargetValue == "<!--empty--!>")
												{
													continue;
												}
												else
												{
													mappedXmlValue.Value = pm.ValueMappings.EmptyMapping.TargetValue;
												}
											}
											else
											{
												if (pm.ValueMappings.DefaultMapping == null || pm.ValueMappings.DefaultMapping.TargetValue == "<!--empty--!>")
												{
													continue;
												}
												else
												{
													mappedXmlValue.Value = pm.ValueMappings.DefaultMapping.TargetValue;
												}
											}
										}

										xmlNode.ParentNode.InsertAfter(clone, xmlNode);
									}
								}
							}
						}
					}

					// Keys are boxed ints, so the parse round-trips the original index.
					foreach (object key in htFPsToUpdate.Keys)
					{
						int iIndex = int.Parse(key.ToString());
						saSrcMetaInfo[iIndex] = htFPsToUpdate[key].ToString();
					}

					//clean up extra mappings
					foreach (object key in htFPsToUpdate.Keys)
					{
						// Clears every other pair whose key equals the new destination key, so
						// each destination key is kept once, at the mapped index; for example,
						// [A,1,B,2] with A mapped to B becomes [B,1,"",""] and rejoins as "B;1".
						int iIndex = int.Parse(key.ToString());
						string sValue = htFPsToUpdate[key].ToString();

						//check all values for this one
						for (int i = 0; i < saSrcMetaInfo.Length; i += 2)
						{
							if (saSrcMetaInfo[i] == sValue && i != iIndex)
							{
								//found one.  Clear
								saSrcMetaInfo[i] = "";
								saSrcMetaInfo[i + 1] = "";
							}
						}
					}

				}

				// Writes the DOM with its removals and inserted clones into sb.
				objXmlDocument.WriteTo(objXmlWriter);
				objXmlWriter.Flush();

				StringBuilder sb2 = new StringBuilder();
				// Empty entries are skipped, so cleared pairs disappear and so does any value that
				// was already empty.
				foreach (string s in saSrcMetaInfo)
				{
					if (s.Length > 0)
					{
						if (sb2.Length > 0)
							sb2.Append(";" + s);
						else
							sb2.Append(s);
					}
				}

				sourceMetaInfo = mappedFP + sb2.ToString();
				sSourceXmlMetaData = sb.ToString();
			}
		}

		/// <summary>
		/// Get Edit Date info from a list item
		/// </summary>
		private DocumentEditInfo GetEditInfo(SPListItem spListItemSrc, SPList listSrc, SPList listDst)
		{
			// Author and Editor are read in serialized form and mapped to destination users; each
			// failure is reported as an Info status, and failedUser is reset so the second report
			// does not repeat the first.
			DocumentEditInfo spRpcEditInfo = new DocumentEditInfo(listDst.ParentSite.SiteContext);
			string sCreatedBy = (string)spListItemSrc.Properties["Author"].GetValue(SPValueType.Serialized);
			string sModifiedBy = (string)spListItemSrc.Properties["Editor"].GetValue(SPValueType.Serialized);

			string failedUser = null;
			spRpcEditInfo.CreatedBy = RPCUtil.MapUser(sCreatedBy, listSrc.ParentSite, listDst.ParentSite, ref failedUser);
			if (failedUser != null)
			{
				FireActionStatus(0, 0, "Info: " + failedUser);
				failedUser = null;
			}
			spRpcEditInfo.ModifiedBy = RPCUtil.MapUser(sModifiedBy, listSrc.ParentSite, listDst.ParentSite, ref failedUser);
			if (failedUser != null)
			{
				FireActionStatus(0, 0, "Info: " + failedUser);
				failedUser = null;
			}

			// Casts throw if the field is missing or not a DateTime; the exception goes to the
			// caller.
			spRpcEditInfo.CreatedOn = (DateTime)spListItemSrc["Created_x0020_Date"];

			// A source site whose version string starts with "12" supplies "Modified"; any other
			// version supplies "Last_x0020_Modified".
			spRpcEditInfo.ModifiedOn = listSrc.ParentSite.SharePointVersion.StartsWith("12") ? (DateTime)spListItemSrc["Modified"] : (DateTime)spListItemSrc["Last_x0020_Modified"];

			return spRpcEditInfo;
		}

		/// <summary>
		///	Get Edit Date info from a SPFolder
		/// </summary>
		private DocumentEditInfo GetEditInfo(DocumentEditInfo spFolderSrcInfo, SPList listSrc, SPList listDst)
		{
			// Any exception, such as a null user string or date, becomes a Warning status and a
			// null result, so callers must accept null.
			try
			{
				DocumentEditInfo spRpcEditInfo = new DocumentEditInfo(listDst.ParentSite.SiteContext);
				string sCreatedBy = spFolderSrcInfo.CreatedBy;
				// Only the text before the first ';' is mapped; for example "a;b" gives "a".
				sCreatedBy = sCreatedBy.Split(';')[0];
				string sModifiedBy = spFolderSrcInfo.ModifiedBy;
				sModifiedBy = sModifiedBy.Split(';')[0];
				string failedUser = null;
				spRpcEditInfo.CreatedBy = RPCUtil.MapUser(sCreatedBy,
				listSrc.ParentSite, listDst.ParentSite, ref failedUser);

				if (failedUser != null)
				{
					FireActionStatus(0, 0, "Info: " + failedUser);
					failedUser = null;
				}
				spRpcEditInfo.ModifiedBy = RPCUtil.MapUser(sModifiedBy,
				listSrc.ParentSite, listDst.ParentSite, ref failedUser);

				if (failedUser != null)
				{
					FireActionStatus(0, 0, "Info: " + failedUser);
					failedUser = null;
				}

				spRpcEditInfo.CreatedOn = (DateTime)spFolderSrcInfo.CreatedOn;

				spRpcEditInfo.ModifiedOn = (DateTime)spFolderSrcInfo.ModifiedOn;

				return spRpcEditInfo;
			}
			catch (Exception ex)
			{
				FireActionStatus(0, 0, "Warning: cannot save metadata for folder because" + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Encodes the string as FP
		/// </summary>
		private string GetRPCEncodedKey(string sPlaintextKey)
		{
			// Encodes the key with an empty value and keeps the part before the first ';', giving
			// the key in the same form as the even entries of the FP string in MapXmlMetaData.
			string sKVP = RPCUtil.GetFPKeyValuePair(sPlaintextKey, "");

			return sKVP.Split(';')[0];
		}


		/// <summary>
		/// Returns the committed destination item, or null when the item is skipped as unchanged;
		/// any failure is rethrown as a plain Exception whose message starts with the item's id and
		/// title.
		/// </summary>
		private SPListItem CopyListItem(SPList listSrc, SPList listDst, SPListItem spListItemSrc, int itemIndex, int iNumOfItems, SPListItem spTargetItem, string sParentOrdering)
		{
			string strName = "";
			try
			{
				// Blog home mode applies when copying a blog site into its categories or posts
				// list.
				bool bIsCopyingBlogHome = m_bIsCopyBlogSite && (listDst.ServerTemplate == SPList.STemplate.BlogCategories || listDst.ServerTemplate == SPList.STemplate.BlogPosts) ? true : false;
				strName = spListItemSrc["Title"] != null ? spListItemSrc["Title"].ToString() : "";

				// The destination is scanned by item ID in blog home mode, or in incremental mode:
				// no overwrite, copy new and updated, a non-empty destination, and a source that
				// is not a survey.
				if (bIsCopyingBlogHome || (!m_currentOperation.CopyListSettings.OverWriteExisting && m_currentOperation.CopyListSettings.CopyNewAndUpdated && listDst.ListItems.Count > 0 && listSrc.BaseType != ListType.Survey))
				{
					foreach (SPListItem itmDst in listDst.ListItems)
					{
						DateTime dtSource = (DateTime)spListItemSrc["Modified"];
						DateTime dtTarget = (DateTime)itmDst["Modified"];

						// In blog home mode the ID match is taken before the date test, so blog
						// items are never skipped as unchanged.
						if (bIsCopyingBlogHome && itmDst.ID == spListItemSrc.ID)
						{
							spTargetItem = itmDst;
							break;
						}

						// A source item not modified after the matching destination item is
						// skipped, and no counters change.
						if (spListItemSrc.ID == itmDst.ID && dtSource <= dtTarget)
						{
							FireActionStatus(0, 1, "Skipping list item: " + (itemIndex + 1) + "/" + iNumOfItems + " (id: " + spListItemSrc.ID + ", title: " + strName + "). The item has not been changed.");
							return null;
						}
						else if (spListItemSrc.ID == itmDst.ID && !m_currentOperation.CopyListSettings.Append)
						{
							// An item with the same ID but a newer source is updated in place
							// unless Append is set; with Append a new item is added instead.
							spTargetItem = itmDst;
						}
					}
				}
				else if (!m_currentOperation.CopyListSettings.OverWriteExisting && !m_currentOperation.CopyListSettings.CopyNewAndUpdated && !m_currentOperation.CopyListSettings.Append)
				{
					// Without overwrite, incremental copy or append, an existing item with the
					// same ID is updated; in overwrite mode no scan runs here.
					foreach (SPListItem itmDst in listDst.ListItems)
					{
						if (spListItemSrc.ID == itmDst.ID)
						{
							spTargetItem = itmDst;
						}
					}
				}

				FireActionStatus(0, 1, "Copying list item: " + (itemIndex + 1) + "/" + iNumOfItems + " (id: " + spListItemSrc.ID + ", title: " + strName + ")");

				SPListItem spListItemDst = null;
				// Destination precedence: a target found or passed in, then for document libraries
				// an existing item with the same FileLeafRef, and otherwise a new item.
				if (spTargetItem != null)
				{
					spListItemDst = spTargetItem;
				}
				else if (listDst.BaseType == ListType.DocumentLibrary)
				{
					// Check by name
					string sName = (string)spListItemSrc.Properties["FileLeafRef"].GetValue(SPValueType.Native);

					PropertyDescriptor spField = listDst.Fields["FileLeafRef"];

					int iIndex = listDst.ListItems.Find(spField, sName);
					if (iIndex >= 0)
					{
						spListItemDst = (SPListItem)listDst.ListItems[iIndex];
					}
				}
				else
				{
					if (listDst.BaseType != ListType.Survey && (bIsCopyingBlogHome || m_currentOperation.CopyListSettings.PreserveIDs))
					{
						int iCurrentMaxId = listDst.MaxID;
						int iNewItemId = spListItemSrc.IntegerID;
						// Counts the IDs between the destination's current maximum and the source
						// ID; for example MaxID 10 and source ID 15 give 15-10-1 = 4, while a
						// source ID at or below MaxID+1 gives no increment.
						int iIDDiff = iNewItemId - iCurrentMaxId - 1;
						if (iIDDiff > 0)
						{
							listDst.IncrementIDs(iIDDiff);
						}
					}

					spListItemDst = (SPListItem)listDst.ListItems.AddNew();
				}

				// Holds destination names assigned through mappings in the current pass; a later
				// source field with one of those names is not copied over it.
				List<string> al = new List<string>();
				bool remove = false;
				XmlNode currentVersion = null;
				int iVersionIndex = 0;

				// Runs at least once; with CopyVersions and version labels it makes one pass per
				// version, otherwise a single pass with current values while currentVersion is
				// null.
				do
				{
					if (m_currentOperation.CopyListSettings.CopyVersions && spListItemSrc.VersionIndices != null && iVersionIndex < spListItemSrc.VersionIndices.Length)
					{
						currentVersion = spListItemSrc.GetVersionXmlByLabel(spListItemSrc.VersionIndices[iVersionIndex]);

						// In incremental updates of an existing item, a version whose Modified
						// attribute is not later than the destination's Modified is skipped;
						// continue jumps to the loop condition with the index already advanced.
						if (!m_currentOperation.CopyListSettings.OverWriteExisting && spTargetItem != null && m_currentOperation.CopyListSettings.CopyNewAndUpdated)
						{
							XmlAttribute versionDate = currentVersion.Attributes["Modified"];

							if (versionDate != null)
							{
								DateTime dtSource = DateTime.ParseExact(versionDate.Value, "yyyy-MM-dd HH:mm:ss", new CultureInfo("", false));
								DateTime dtTarget = (DateTime)spListItemDst["Modified"];
								if (dtSource <= dtTarget)
								{
									this.FireActionStatus(0, 1, "Skipping version " + spListItemSrc.VersionIndices[iVersionIndex] + ": This version has already been copied");
									iVersionIndex++;
									continue;
								}
							}
						}

						this.FireActionStatus(0, 1, "Copying list item: " + (itemIndex + 1) + "/" + iNumOfItems + " (id: " + spListItemSrc.ID + ", title: " + strName + ") version " + spListItemSrc.VersionIndices[iVersionIndex]);
					}
					else
					{
						currentVersion = null;
					}

					al.Clear();

					// Ignored columns match case-insensitively here, unlike the exact comparison
					// in MapXmlMetaData.
					foreach (SPPropertyDescriptor spSrcPropDescr in listSrc.Fields)
					{
						remove = false;
						foreach (string sIgnoredColumnName in m_currentOperation.CopyListSettings.IgnoreColumnNames)
						{
							if (spSrcPropDescr.Name.ToLower() == sIgnoredColumnName.ToLower())
							{
								remove = true;
								break;
							}
						}
						if (!remove)
						{
							try
							{
								SPPropertyValue spDestPropVal = spListItemDst.Properties[spSrcPropDescr.Name] as SPPropertyValue;
								SPValueType retVal = SPValueType.Raw;
								object oVal = null;
								// The value comes from the item's raw value, or from the version
								// XML attribute of the same name; it stays null when that
								// attribute is absent.
								if (currentVersion == null)
								{
									SPPropertyValue spSrcPropVal = spListItemSrc.Properties[spSrcPropDescr.Name] as SPPropertyValue;
									oVal = spSrcPropVal.GetValue(retVal);
								}
								else
								{
									XmlAttribute versionField = currentVersion.Attributes[spSrcPropDescr.Name];
									if (versionField != null)
									{
										oVal = versionField.Value;
									}
								}

								// Modify content value.
								oVal = ConvertListItemValue(listSrc, listDst, spListItemSrc, spSrcPropDescr, spDestPropVal, oVal);

								//Check if this property has already been mapped from an earlier version, or will be mapped later
								bool hasBeenHandled = false;
								foreach (string alItem in al)
								{
									if (alItem == spSrcPropDescr.Name)
									{
										hasBeenHandled = true;
									}
								}

								//workaround for ContentType translation
								//try to filter out the properties that will map to ContentType
								bool bWillBeMapped = false;
								// A field that is the source of any mapping is not copied
								// directly, so its value reaches the destination only through the
								// mapping loop below.
								if (m_currentOperation.CopyListSettings.PropertyMapper != null)
								{
									foreach (PropertyMapping pm in m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
									{
										if (pm.SourceProperty.Name == spSrcPropDescr.Name)
										{
											bWillBeMapped = true;
											break;
										}
									}
								}

								// Direct copy happens only when the destination has a property of
								// the same name.
								if (!hasBeenHandled && !bWillBeMapped && spListItemDst.Properties[spSrcPropDescr.Name] != null)
								{
									spListItemDst.Properties[spSrcPropDescr.Name].SetValue(oVal, true);
								}

								// Check for user-assigned property mappings
								if (m_currentOperation.CopyListSettings.PropertyMapper != null)
								{
									foreach (PropertyMapping pm in m_currentOperation.CopyListSettings.PropertyMapper.MappedProperties)
									{
										// If the mapping doesn't apply to the source, or isn't valid, ignore it.
										if (!pm.Valid || pm.SourceProperty.Name != spSrcPropDescr.Name)
											continue;

										// If there is a value mapping, replace the value with the default
										if (pm.ValueMappings != null)
										{
											// For a non-null value, the first value mapping with
											// an equal SourceValue wins, and the default is used
											// otherwise; for example, with High→1 and default 3,
											// "High" gives "1" and "Low" gives "3".
											object defaultValue = null;

											if (pm.ValueMappings.DefaultMapping != null)
												defaultValue = pm.ValueMappings.DefaultMapping.TargetValue;

											// For a null value, an EmptyMapping targeting "" keeps
											// null, another EmptyMapping supplies its target, and
											// with no EmptyMapping the default stays.
											if (oVal == null)
											{
												// If there's a default mapping for an empty value, assign that value
												if (pm.ValueMappings.EmptyMapping != null && pm.ValueMappings.EmptyMapping.TargetValue == string.Empty)
													defaultValue = oVal;

												//otherwise check for an empty mapping.  This is used for rolling up columns
												else if (pm.ValueMappings.EmptyMapping != null)
													defaultValue = pm.ValueMappings.EmptyMapping.TargetValue;
											}
											else
											{
												// Otherwise, Retrieve the value mapping
												foreach (ValueMapping vm in pm.ValueMappings)
												{
													if (vm.SourceValue == oVal.ToString())
													{
														defaultValue = vm.TargetValue;
														break;
													}
												}
											}
											// With no default or matching value mapping the
											// target value is null, so the field is emptied.
											oVal = defaultValue != null && defaultValue.ToString() == "<!--empty--!>" ? "" : defaultValue;

											// Non-empty results are parsed as serialized values of
											// the destination field before they are assigned.
											if (oVal != null && oVal.ToString() != "")
											{
												//in order to fix issues with blank user fields, we need to parse the values here.
												oVal = SPPropertyDescriptor.ParseValue(((SPPropertyDescriptor)pm.DestProperty).SPField, oVal, SPValueType.Serialized);
											}
										}

										// Assign the mapped property.
										spListItemDst.Properties[pm.DestProperty.Name].SetValue(oVal, true);
										//workaround for ContentType translation
										//Do not assign the source property if a mapping will later exist
										al.Add(pm.DestString);
									}
								}
							}
							catch (Exception ex)
							{
								// A failure on one field is counted as a warning, and the pass
								// continues with the next field.
								FireActionStatus(0, 0, "Warning: Failed to copy field " + spSrcPropDescr.Name + ": " + ex.Message);
								m_iWarnings++;
							}
						}
					}

					// Also advances after the single non-version pass, where the null
					// currentVersion then ends the loop.
					++iVersionIndex;

					// Every version except the last is committed here so each one is saved
					// separately; the last is committed after attachments and ordering below.
					if (currentVersion != null && iVersionIndex < spListItemSrc.VersionIndices.Length)
					{
						//Commit changes if we are going to copy another version
						spListItemDst.CommitChanges();
					}

				} while (currentVersion != null && iVersionIndex < spListItemSrc.VersionIndices.Length);

				try
				{
					if (listSrc.ParentSite.SPExtensionsServiceRunning && listDst.ParentSite.SPExtensionsServiceRunning)
					{
						// Audiences are mapped only when both sites run the extensions service,
						// the copy goes from a "6." site to a "12." site, the source is a portal,
						// the item has a ServerUrl, and an audience mapper exists; the ServerUrl
						// is looked up in the source web's dictionary.
						if (listSrc.ParentSite.SharePointVersion.StartsWith("6.") && listDst.ParentSite.SharePointVersion.StartsWith("12.") && listSrc.ParentWeb.ParentSite.IsPortal && spListItemSrc.Properties["ServerUrl"] != null && spListItemSrc.Properties["ServerUrl"].Value != null && this.m_audienceMapper != null)
						{
							SPWeb w = (SPWeb)listSrc.ParentWeb;
							if (w.ListingToAudienceDictionary != null && w.ListingToAudienceDictionary.ContainsKey(spListItemSrc.Properties["ServerUrl"].Value.ToString()))
							{
								string audieneceString = w.ListingToAudienceDictionary[spListItemSrc.Properties["ServerUrl"].Value.ToString()];

								if (!listDst.AudienceTargetingEnabled)
								{
									// Targeting is switched on for the destination list before the
									// audience field is written.
									listDst.AudienceTargetingEnabled = true;
								}
								audieneceString = MapAudienceString(audieneceString);
								spListItemDst.Properties[listDst.AudienceField.Name].SetValue(audieneceString);
							}
						}
					}
				}
				catch (Exception aex)
				{
					FireActionStatus(0, 0, "Warning: Failed to map audiences: " + aex.Message);
					m_iWarnings++;
				}

				for (int i = 0; i < spListItemSrc.Attachments.Count; i++)
				{
					SPAttachment attachment = spListItemSrc.Attachments[i];
					spListItemDst.Attachments.AddAttachment(attachment);
				}

				if (listDst.BaseType == ListType.DiscussionBoard)
				{
					// Discussion board items get Ordering from sParentOrdering rather than from
					// the source item.
					spListItemDst.Properties["Ordering"].SetValue(sParentOrdering);
				}
				spListItemDst.CommitChanges();
				// The success counters change only after the final commit succeeds.
				m_iSuccesses++;
				m_iTotalSuccesses++;

				return spListItemDst;
			}
			catch (Exception ex)
			{
				throw new Exception(" (id: " + spListItemSrc.ID + ", title: " + strName + "): " + ex.Message);
			}
		}

		private object ConvertListItemValue(SPList listSrc, SPList listDst, SPListItem spListItemSrc, SPPropertyDescriptor sppdSrc, SPPropertyValue dstPropVal, object oValue)
		{
			// The conversion is chosen by the source field's type; every branch returns the
			// possibly replaced value.
			if (sppdSrc.SPField.IsUserField)
			{
				string sFailedUser = null;
				// The serialized user value is split on ';', and each trimmed part is mapped to a
				// destination user; users that map to null are left out, and the rest are joined
				// with ";#".
				string sOldValue = SPPropertyDescriptor.ParseValue(sppdSrc.SPField, oValue, SPValueType.Serialized).ToString();
				string[] saFailedUsers = sOldValue.Split(';');
				string sNewValue = "";
				foreach (string sOldUser in saFailedUsers)
				{
					string sNewUser = RPCUtil.MapUser(sOldUser.Trim(), spListItemSrc.ParentList.ParentSite, listDst.ParentSite, ref sFailedUser);

					if (sNewUser != null)
					{
						sNewValue = sNewValue + (sNewValue.Length > 0 ? ";#" : "") + sNewUser;
					}
					if (sFailedUser != null)
					{
						FireActionStatus(0, 0, "Info: " + sFailedUser);
					}
				}

				oValue = sNewValue;
			}
			else if ((sppdSrc.SPType == "Lookup" || sppdSrc.SPType == "LookupMulti") && dstPropVal != null && dstPropVal.SPType == "Text")
			{
				//target field is text
				oValue = SPPropertyDescriptor.ParseValue(sppdSrc.SPField, oValue, SPValueType.Text);
			}
			else if (sppdSrc.SPType == "URL")
			{
				// Need to handle relative URLs here, mapping them FROM the source TO the Destination site.
				string[] urlParts = oValue.ToString().Split(new string[] { ", " }, 2, StringSplitOptions.None);
				string url = urlParts[0].ToLower();
				string desc = null;
				if (urlParts.Length == 2)
				{
					desc = urlParts[1];
				}

				string correctedUrl = this.CorrectUrl(url, ((SPWeb)listSrc.ParentWeb), ((SPWeb)listDst.ParentWeb));

				// A description equal to the URL, ignoring case, is replaced by the corrected URL;
				// for example "U, U" becomes "U', U'".
				if (desc != null && desc.ToLower() == url.ToLower())
				{
					desc = correctedUrl;
				}
				oValue = correctedUrl + (desc != null ? ", " + desc : "");
			}
			else if (sppdSrc.SPType == "TargetTo")
			{
				if (oValue != null)
				{
					try
					{
						// On failure the original audience string is kept and a warning is
						// counted.
						oValue = MapAudienceString(oValue.ToString());
					}
					catch (Exception aex)
					{
						this.FireActionStatus(0, 0, "Warning: Failed to map audiences: " + aex.Message);
						this.m_iWarnings++;
					}
				}
			}
			else
			{
				// Any other type is parsed into its native value for the source field.
				oValue = SPPropertyDescriptor.ParseValue(sppdSrc.SPField, oValue, SPValueType.Native);
			}
			return oValue;
		}


		/// <summary>
		/// Sets each Field under targetNode from the attribute of the same name on versionNode;
		/// PublishingPageLayout keeps its existing text, and Fields with no such attribute are
		/// collected and removed after the loop so the enumeration is not changed during iteration.
		/// </summary>
		private void SetPagesLibraryVersionXmlSettings(SPList sourceList, SPList targetList, ref XmlNode targetNode, XmlNode versionNode)
		{
			//Resolves User fields and PublishingPageLayout fields
			XmlNodeList toBeModified = targetNode.SelectNodes(".//Field");
			List<XmlNode> toBeRemoved = new List<XmlNode>();

			foreach (XmlNode innerNode in toBeModified)
			{
				string strName = innerNode.Attributes["Name"].Value;
				XmlAttribute versionAttr = versionNode.Attributes[strName];

				if (versionAttr != null && strName != "PublishingPageLayout")
				{
					string strValue = versionAttr.Value;
					SPPropertyDescriptor pd = (SPPropertyDescriptor)targetList.Fields[strName];

					//Resolve User values
					if (pd != null && pd.SPField.IsUserField)
					{
						//Some users might have the "email;Name" format, some just have the "first;last"
						//Try to split by ;# first since that needs a separate search string in RPC
						string[] userParts = strValue.Split(new string[] { ";#" }, StringSplitOptions.None);
						// With exactly two ";#" parts, the first part is mapped as a user; a
						// reported failure is turned into an exception so both failure paths fall
						// through to the ",#" split.
						if (userParts.Length == 2)
						{
							bool success = false;
							try
							{
								string failedUser = null;
								string realName = RPCUtil.MapUser(userParts[0], sourceList.ParentSite, targetList.ParentSite, ref failedUser);
								if (failedUser != null)
								{
									//Failed the first try (e.g. an e-mail address followed by ;# and a display name)
									throw new Exception();
								}

								//Success
								strValue = realName;
								success = true;
							}
							catch { }

							if (!success)
							{
								//Try splitting again with the comma
								string[] userPartsSecondary = userParts[1].Split(new string[] { ",#" }, StringSplitOptions.RemoveEmptyEntries);
								// Three ",#" pieces give the first part, ";#", and then the middle
								// piece; for example "x;#a,#b,#c" becomes "x;#b", and otherwise
								// the version's value is kept unchanged.
								if (userPartsSecondary.Length == 3)
								{
									//Success
									strValue = userParts[0] + ";#" + userPartsSecondary[1];
								}
							}
						}
					}

					//Set value
					//Null values are insignificant, but empty values are not
					innerNode.InnerText = strValue;
				}
				else if (versionAttr == null)
				{
					toBeRemoved.Add(innerNode);
				}
			}

			foreach (XmlNode versionNodeToRemove in toBeRemoved)
			{

				versionNodeToRemove.ParentNode.RemoveChild(versionNodeToRemove);

			}
		}

		#endregion
	}
}
