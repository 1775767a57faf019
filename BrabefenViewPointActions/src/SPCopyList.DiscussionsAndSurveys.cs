/*
 * Copies SharePoint discussion boards and surveys from a source list to a target list, one
 * discussion thread or one survey response at a time. For discussions, the source items are split
 * into thread starters and replies, and each thread is turned into a nested XML tree by
 * BuildDiscussionXml. That XML is sent with the attachment bytes to the extensions service on the
 * target machine. Surveys are rebuilt item by item as SurveyItem XML and added through the same
 * service. Both copiers count results in the shared success, failure and warning counters and
 * report progress through FireActionStatus or FireActionFinished.
 */
using System;
using System.Text;
using Brabefen.Licensing;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Service;
using System.Collections.Generic;
using System.Security.Principal;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace Brabefen.ViewPoint.Actions
{
    public partial class SPCopyList : ViewPointAction
    {
        #region Copy Discussion Board

        /// <summary>
        /// Copies each selected discussion thread from sourceList to targetList, or every thread
        /// when subjectIDs is empty. Threads are matched to replies by the version-specific thread
        /// key: Threading on version 12, Ordering plus ThreadID on version 6. A failure on one
        /// thread is counted and reported, and the loop moves on to the next.
        /// </summary>
        private void CopyDiscussionBoardO12(SPList sourceList, SPList targetList, int[] subjectIDs)
        {
            String strSort = null;
            String strFilter = "";
            String strOrder = null;
            List<SPListItem> lstParents = new List<SPListItem>();
            List<SPListItem> lstChildren = new List<SPListItem>();
            SPListItemCollection parentItems, childItems;

            if (sourceList.ParentSite.SharePointVersion.StartsWith("12") && sourceList.ServerTemplate == ServerTemplate.DiscussionBoard)
            {
                //SP 2007
                strOrder = "<OrderBy><FieldRef Name=\"Threading\" Ascending=\"TRUE\"/><FieldRef Name=\"ID\" Ascending=\"TRUE\"/></OrderBy>";
                // strSort is reused later as the field whose value prefix ties a reply to its
                // thread starter.
                strSort = "Threading";
                strFilter = "<FieldRef Name='ID'/><FieldRef Name='Threading'/>";

                // The first query fills the thread starters and the second query, prefixed with
                // the Rec marker, fills the candidate replies. Both are sorted by Threading then
                // ID.
                parentItems = sourceList.FetchItems(strOrder, strFilter);
                foreach (SPListItem item in parentItems)
                {
                    lstParents.Add(item);
                }

                //Try to fetch items with rec nodes to support large lists
                childItems = sourceList.FetchItems(strOrder, "<Rec>" + strFilter);
                foreach (SPListItem item in childItems)
                {
                    lstChildren.Add(item);
                }

            }

            else if (sourceList.ParentSite.SharePointVersion.StartsWith("6") && sourceList.ServerTemplate == ServerTemplate.DiscussionBoard)
            {
                //SP2003
                strOrder = "<OrderBy><FieldRef Name=\"Ordering\" Ascending=\"TRUE\"/><FieldRef Name=\"ID\" Ascending=\"TRUE\"/><FieldRef Name=\"ThreadID\" Ascending=\"TRUE\"/></OrderBy>";
                strSort = "Ordering";
                strFilter = "<FieldRef Name='ID'/><FieldRef Name='Ordering'/><FieldRef Name='ThreadID'/>";

                // On version 6 both starters and replies come from one query sorted by Ordering,
                // so they are separated below by comparing Ordering prefixes.
                childItems = sourceList.FetchItems(strOrder, strFilter);
                foreach (SPListItem item in childItems)
                {
                    String strOrderItem = item["Ordering"].ToString();
                    bool bDependent = true;

                    // An item is a reply when some already collected starter's Ordering is a
                    // strict prefix of its own. For example, with a starter "A", "AB" becomes a
                    // reply while a second "A" or "C" becomes a new starter. This relies on the
                    // ascending sort putting each starter before its replies.
                    foreach (SPListItem parentItem in lstParents)
                    {
                        if (strOrderItem.StartsWith(parentItem["Ordering"].ToString()) && (strOrderItem != parentItem["Ordering"].ToString()))
                        {
                            bDependent = false;
                            break;
                        }
                    }

                    if (bDependent)
                    {
                        lstParents.Add(item);
                    }
                    else
                    {
                        lstChildren.Add(item);
                    }
                }
            }

            // Stays 0 when neither version branch matched, so both lists are empty and nothing is
            // copied.
            int iCount = 0;

            List<int> selectedSubjectIds = new List<int>(subjectIDs);

            //Copy half the subjects in an evaluation copy

            int q = 0;
            // In evaluation mode the first half of the starters is skipped. For example, 7
            // starters give q = 3, so only indices 3 through 6 are copied.
            if (MLLicenseProvider.LicenseType == "Evaluation")
            {
                q = lstParents.Count / 2;
            }

            // The reported total is the number of selected IDs when a selection exists, otherwise
            // the full starter count, including any skipped in evaluation mode.
            int total = subjectIDs.Length > 0 ? subjectIDs.Length : lstParents.Count;
            // Progress numbering starts after the skipped half, so the first copied thread of 7 in
            // evaluation mode is reported as 4 of 7.
            iCount = q;
            for (int j = q; j < lstParents.Count; j++)
            {

                try
                {
                    SPListItem parentItem = lstParents[j];

                    int iParentPostID = -1;
                    // The list item ID is a string, and it must parse as an integer to be matched
                    // against subjectIDs.
                    bool bValid = int.TryParse(parentItem.ID, out iParentPostID);
                    if (!bValid)
                        throw new Exception("A discussion item has an invalid ID.");

                    // if there are selected items and this one was not selected, go to the next one.
                    if (selectedSubjectIds.Count > 0 && !selectedSubjectIds.Contains(iParentPostID))
                        continue;

                    // Incremented only for threads that pass the selection filter, so the progress
                    // count matches the selected total.
                    iCount++;
                    // Fetch the object at hand.
                    try
                    {
                        // Fetch parent item properly.
                        SPListItem properlyFetchedItem = parentItem.ParentList.FetchItem(parentItem.ID);
                        // The starter items came from a query limited to a few fields, so the item
                        // is fetched again in full before copying.
                        parentItem = (SPListItem)properlyFetchedItem;
                    }
                    catch (Exception e)
                    {
                        //Try to fetch only the fields needed and get past position, wtih and without rec node
                        SPListItemCollection targetItems = null;

                        // As a fallback, only ID, the thread key and Title are requested. A
                        // failure here leaves targetItems null and is handled by the count check
                        // below.
                        try
                        {
                            string filter = "<Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + parentItem.ID + "</Value></Eq></Where>";
                            string orderby = "<FieldRef Name='ID'/><FieldRef Name='" + strSort + "'/><FieldRef Name='Title'/>";
                            targetItems = parentItem.ParentList.FetchItems(filter, orderby);
                        }
                        catch { }

                        //Verify that only one item was fetched.
                        if (null != targetItems && targetItems.Count == 1)
                        {
                            parentItem = (SPListItem)targetItems[0];
                            // A partial item is still copied, but it is counted as a warning
                            // because its other metadata will be empty.
                            m_iWarnings++;
                            FireActionStatus(0, 0, "Warning: Could not fetch complete discussion item " + parentItem.ID + ": " + e.Message + " - Metadata will be empty");
                        }
                        //If not, throw an exception
                        else
                        {
                            m_iFailures++;
                            FireActionStatus(0, 0, "Error: Could not fetch minimal data for discussion item " + parentItem.ID + ": " + e.Message + " - Discussion cannot be copied");
                            // Without even the minimal fields the thread is skipped. It is counted
                            // as a failure without reaching the outer catch, so m_iTotalFailures
                            // is not incremented.
                            continue;
                        }
                    }

                    FireActionStatus(0, 1, "Copying discussion " + iCount + " of " + total + ".");

                    // Each reply is listed in the same sorted order as lstChildren, which
                    // BuildDiscussionXml needs to nest replies by prefix.
                    List<SPListItem> lstReplies = new List<SPListItem>();

                    // Need to fetch replies performantly.
                    foreach (SPListItem item in lstChildren)
                    {
                        // Fetch correct values.
                        if (sourceList.ParentSite.SharePointVersion.StartsWith("6") && sourceList.ServerTemplate == ServerTemplate.DiscussionBoard)
                        {
                            // On version 6 a reply belongs to this starter only when its Ordering
                            // begins with the starter's Ordering and both share the same ThreadID.
                            if (item[strSort].ToString().StartsWith(parentItem[strSort].ToString()) && item["ThreadID"].ToString() == parentItem["ThreadID"].ToString())
                            {
                                // has to be in same thread.
                                SPListItem curChildItem = item;
                                try
                                {
                                    // Fetch with all necessary pieces for copy.
                                    string FilterString = "<Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + item.ID + "</Value></Eq></Where>";
                                    string rec = item.ParentList.ParentSite.SharePointVersion.StartsWith("12") ? "<Rec>" : "";
                                    SPListItemCollection targetItems = item.ParentList.FetchItems(FilterString, rec);

                                    // If the query returns no rows, indexing throws. The catch
                                    // then keeps the lightweight item from the first query, so the
                                    // reply is still copied with a warning.
                                    curChildItem = targetItems[0];
                                }
                                catch (Exception e)
                                {
                                    m_iWarnings++;
                                    FireActionStatus(0, 0, "Warning: Could not fetch discussion item " + parentItem.ID + ": " + e.Message + " - Metadata will be empty");
                                }

                                lstReplies.Add(curChildItem);
                            }
                        }
                        else
                        {
                            // On version 12 a Threading prefix match alone decides that the item
                            // is in this thread.
                            if (item[strSort].ToString().StartsWith(parentItem[strSort].ToString()))
                            {
                                SPListItem curChildItem = item;
                                try
                                {
                                    // Fetch with all necessary pieces for copy.
                                    string FilterString = "<Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">" + item.ID + "</Value></Eq></Where>";
                                    string rec = item.ParentList.ParentSite.SharePointVersion.StartsWith("12") ? "<Rec>" : "";
                                    SPListItemCollection targetItems = item.ParentList.FetchItems(FilterString, rec);

                                    curChildItem = targetItems[0];
                                }
                                catch (Exception e)
                                {
                                    m_iWarnings++;
                                    FireActionStatus(0, 0, "Warning: Could not fetch discussion item " + parentItem.ID + ": " + e.Message + " - Metadata will be empty");
                                }
                                lstReplies.Add(curChildItem);
                            }
                        }
                    }

                    List<string> lstAttachmentNames = new List<string>();
                    List<SPAttachment> lstAttachments = new List<SPAttachment>();

                    // BuildDiscussionXml appends every attachment of the thread and its replies to
                    // the two lists in the same order, and the Indices attributes refer to
                    // positions in those lists.
                    XmlNode discussionNode = BuildDiscussionXml(parentItem, lstReplies, targetList.ParentSite, ref lstAttachmentNames, ref lstAttachments);
                    // attachContents runs parallel to lstAttachmentNames, so entry i holds the
                    // bytes of the file named at index i.
                    byte[][] attachContents = new byte[lstAttachments.Count][];
                    for (int i = 0; i < attachContents.Length; i++)
                    {
                        attachContents[i] = lstAttachments[i].FileContents;
                    }

                    SiteContext siteContext = targetList.SiteContext;
                    IMLSharePointService mlservice = MLSharePointServiceProxy.GetService(siteContext.Machine);

                    string strWebID = ((SPWeb)targetList.ParentWeb).ID;

                    // The whole thread is sent as one XML document together with the attachment
                    // names and bytes, and then added to the target list through the extensions
                    // service.
                    mlservice.AddDiscussionItem(targetList.ParentWeb.Address, strWebID, targetList.GUID, null, discussionNode.OuterXml, lstAttachmentNames.ToArray(), attachContents);

                    try
                    {
                        // Runs after the add, using the same XML. Any exception here is ignored,
                        // so it never turns a copied thread into a failure.
                        mlservice.UpdateDiscussionLastUpdated(targetList.ParentWeb.Address, strWebID, targetList.GUID, discussionNode.OuterXml);
                    }
                    catch (Exception)
                    {
                        //Handles un-upgraded Discussions copied from an upgraded SharePoint 2007 Farm.
                    }

                    // Reached only when AddDiscussionItem returned without throwing.
                    m_iSuccesses++;
                    m_iTotalSuccesses++;
                }
                catch (Exception e)
                {
                    FireActionStatus(0, 1, "Failed to copy discussion " + iCount + " of " + total + ". " + e.Message);
                    m_iFailures++;
                    m_iTotalFailures++;
                }
            }
        }

        /// <summary>
        /// Builds the XML tree for one item and its descendants: the item's RPC XML, an Attachments
        /// node, and a Replies node holding one recursively built Discussion node per direct reply.
        /// descendants must be sorted by thread key so that each reply's own replies follow it
        /// contiguously. The two list parameters are shared across the recursion, so attachment
        /// indices are numbered across the whole thread.
        /// </summary>
        private XmlNode BuildDiscussionXml(SPListItem parent, List<SPListItem> descendants, SPSite mapUsersTargetSite, ref List<String> lstAttachmentNames, ref List<SPAttachment> lstAttachments)
        {
            string strThreadKey = null;

            if (parent.ParentList.ParentSite.SharePointVersion.StartsWith("12"))
            {
                strThreadKey = "Threading";
            }
            else if (parent.ParentList.ParentSite.SharePointVersion.StartsWith("6"))
            {
                strThreadKey = "Ordering";
            }
            else
            {
                // Any other version is rejected. The caller's per-thread catch counts this as a
                // failed discussion.
                throw new Exception("Cannot copy Discussion lists for this version of SharePoint.");
            }

            CultureInfo cultureInfo = new CultureInfo(1033, true);
            XmlDocument doc = new XmlDocument();

            //Create Discussion Node
            XmlNode discussionNode = doc.CreateElement("Discussion");

            //Write All Attributes to Discussion Node
            string strDiscussionItemXml = parent.ToXml(SPListItem.XmlFormat.RPC, mapUsersTargetSite);
            XmlDocument discussionXmlDocument = new XmlDocument();
            discussionXmlDocument.LoadXml(strDiscussionItemXml);
            // The item XML is parsed in its own document, so it must be imported into doc before
            // it can be appended.
            XmlNode DiscussionNode = doc.ImportNode(discussionXmlDocument.DocumentElement, true);
            discussionNode.AppendChild(DiscussionNode);

            //Create attachments node
            if (lstAttachmentNames != null && lstAttachments != null)
            {
                XmlNode attachmentsNode = doc.CreateElement("Attachments");
                // Each attachment index is the global position in lstAttachments at the moment it
                // is added. For example, if the starter has 2 attachments and its first reply has
                // 1, the starter's Indices is "0,1" and the reply's is "2".
                for (int i = 0; i < parent.Attachments.Count; i++)
                {
                    XmlAttribute indicesAttribute = attachmentsNode.Attributes["Indices"];
                    if (indicesAttribute == null)
                    {
                        indicesAttribute = doc.CreateAttribute("Indices");
                        indicesAttribute.Value = lstAttachments.Count.ToString();
                        attachmentsNode.Attributes.Append(indicesAttribute);
                    }
                    else
                    {
                        indicesAttribute.Value += "," + lstAttachments.Count;
                    }

                    lstAttachmentNames.Add(parent.Attachments[i].FileName);
                    lstAttachments.Add(parent.Attachments[i]);
                }

                // An Attachments element is appended even when the item has no attachments. In
                // that case it carries no Indices attribute.
                discussionNode.AppendChild(attachmentsNode);
            }

            //Create and append Replies
            XmlNode replies = doc.CreateElement("Replies");
            // The index advances inside the loop body. Each pass consumes one direct reply plus
            // the run of following items whose key starts with that reply's key.
            for (int i = 0; i < descendants.Count; )
            {
                //Get the ordering of the current child
                SPListItem child = descendants[i];
                String strOrdering = (String)child[strThreadKey];
                i++;

                //Find all children and their children of the current child
                List<SPListItem> lstCurChildren = new List<SPListItem>();
                // For example, with replies keyed "AB", "ABC", "ABD" and "AE", the first pass
                // takes "AB" with children "ABC" and "ABD", stopping at "AE". The next pass takes
                // "AE" with no children.
                while (i < descendants.Count)
                {
                    // Using strThreadKey is okay here, since the key should never be null (it would throw).
                    if (((String)descendants[i][strThreadKey]).StartsWith(strOrdering))
                        lstCurChildren.Add(descendants[i++]);
                    else
                        break;
                }

                //Get xml for children recursively
                XmlNode childXml = BuildDiscussionXml(child, lstCurChildren, mapUsersTargetSite, ref lstAttachmentNames,
                                                      ref lstAttachments);
                // The recursive call builds its node in a separate XmlDocument, so the node is
                // imported into doc before being appended.
                childXml = doc.ImportNode(childXml, true);
                replies.AppendChild(childXml);
            }

            //Append the replies node to the given element
            discussionNode.AppendChild(replies);
            return discussionNode;
        }

        #endregion

        #region Survey

        /// <summary>
        /// Copies every survey response by ID, skipping the first half of the collection in
        /// evaluation mode. For example, 7 items give q = 3, so the four items at positions 3 to 6
        /// are passed on.
        /// </summary>
        private void CopySurvey(SPList sourceList, SPList targetList)
        {
            SPListItemCollection items = sourceList.ListItems;

            int q = 0;
            if (MLLicenseProvider.LicenseType == "Evaluation")
            {
                q = items.Count / 2;
            }

            int[] ids = new int[items.Count - q];
            int k = 0;
            for (int i = q; i < items.Count; i++)
            {
                ids[k] = int.Parse(((SPListItem)items[i]).ID);
                k++;
            }

            CopySurvey(sourceList, targetList, ids);
        }

        /// <summary>
        /// Adds each listed survey response to targetList through the extensions service. Depending
        /// on the copy settings, this can update a matching target item, skip an unchanged one, or
        /// pad the target so the copied item keeps its source ID.
        /// </summary>
        private void CopySurvey(SPList sourceList, SPList targetList, int[] itemIds)
        {
            SiteContext siteContext = targetList.SiteContext;
            // Survey items can only be added through the extensions service, so the copy stops
            // early if the service is not available on the target.
            if (!targetList.ParentSite.CheckSPExtensionsService())
                throw new Exception("Copying surveys requires the Brabefen SharePoint Extensions service to be running on the target");

            IMLSharePointService mlservice = MLSharePointServiceProxy.GetService(siteContext.Machine);
            string strWebID = ((SPWeb)targetList.ParentWeb).ID;

            String strTitle = "Copying survey";

            int total = itemIds.Length;
            FireActionStatus(0, 0, strTitle);

            for (int i = 0; i < total; i++)
            {
                // Reloads the target items before each response so that MaxID and ListItems
                // reflect the items added in earlier iterations. Both are needed for the existence
                // check and for preserving IDs.
                if (!m_currentOperation.CopyListSettings.OverWriteExisting || m_currentOperation.CopyListSettings.PreserveIDs)
                {
                    // check max ID of target list - DO NOT ADD items to the dst list in the loop, its value depending in fetching process
                    targetList.FetchData("<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>",
                        "<FieldRef Name=\"ID\" /><FieldRef Name=\"Modified\"/>");
                }

                // The full item is fetched so that its RPC XML contains every field to be copied.
                SPListItem item = sourceList.FetchItem(itemIds[i].ToString());

                StringBuilder xml = new StringBuilder();
                XmlDocument doc = new XmlDocument();

                doc.LoadXml(item.ToXml(SPListItem.XmlFormat.RPC, targetList.ParentSite));
                XmlNode nodeAuthor = doc.SelectSingleNode("//Field[@Name=\"Author\"]");

                bool bOverwrite = m_currentOperation.CopyListSettings.OverWriteExisting;
                int iID = 0;
                bool bCopyItem = true;

                // When not overwriting, the response is looked up in the target by its source ID.
                // With CopyNewAndUpdated it is skipped unless the source Modified date is later;
                // otherwise, unless Append is set, the matching target ID is reused.
                if (!bOverwrite && targetList.ListItems.Count > 0)
                {
                    SPListItem existItem = targetList.FetchItem(item.ID);
                    if (existItem != null)
                    {
                        if (m_currentOperation.CopyListSettings.CopyNewAndUpdated)
                        {
                            DateTime srcDate = (DateTime)item["Modified"];
                            DateTime dstDate = (DateTime)existItem["Modified"];
                            if (srcDate <= dstDate)
                            {
                                FireActionFinished(item, "Skipping survey item: " + (i + 1) + "/" + total + ". The item is has not been changed.", i + 1, total);
                                bCopyItem = false;
                            }

                            else
                                iID = existItem.IntegerID;
                        }
                        else if (!m_currentOperation.CopyListSettings.Append)
                            iID = existItem.IntegerID;
                    }
                }

                // Skipped items are reported through FireActionFinished but are not counted as
                // successes or failures.
                if (bCopyItem)
                {
                    string strAuthor;

                    if (nodeAuthor == null)
                    {
                        strAuthor = targetList.SiteContext.FullUserName;
                        m_iWarnings++;
                        FireActionStatus(0, 0, strTitle + ": Warning: Could not determine survey respondent - Responding as the service user");
                    }
                    else
                    {
                        strAuthor = nodeAuthor.InnerText;
                        // Lookup values have the form "id;#name", so the part after the first ";#"
                        // is kept. For example, "7;#Some User" becomes "Some User".
                        if (strAuthor.IndexOf(";#") >= 0)
                            strAuthor = strAuthor.Substring(strAuthor.IndexOf(";#") + 2);

                        FireActionStatus(0, 0, strTitle + ": " + (i + 1) + "\\" + total + ": Response By " + strAuthor);
                    }

                    // map user
                    string ssid;
                    string output = null;
                    strAuthor = RPCUtil.MapUser(strAuthor, sourceList.ParentSite, targetList.ParentSite, ref output);

                    // Any message from MapUser is reported as a warning, and the author is cleared
                    // instead of being used.
                    if (output != null && output.Length != 0)
                    {
                        m_iWarnings++;
                        FireActionStatus(0, 0, output);
                        strAuthor = "";
                    }

                    // The opening tag carries the source ID and the mapped author. Field elements
                    // are appended to it further down.
                    xml.Append("<SurveyItem ID=\"");
                    xml.Append(item.ID);
                    xml.Append("\" Author=\"");
                    xml.Append(strAuthor);
                    xml.Append("\" >");

                    // if preserve IDs
                    if (m_currentOperation.CopyListSettings.PreserveIDs && iID == 0)
                    {
                        // fill holes if needed
                        int mxID = targetList.MaxID;
                        int itmID = item.IntegerID;

                        // This is the number of IDs missing between the target's highest ID and
                        // the source ID. For example, MaxID 5 and source ID 9 give q = 2 filler
                        // items; q is zero or negative when no gap exists.
                        int q = itmID - mxID - 1;

                        for (int k = q; k > 0; k--)
                        {
                            // Filler items use only the opening tag, since no Field elements have
                            // been appended yet. Each one consumes one ID in the target list's
                            // counter.
                            ssid = mlservice.AddSurveyItem(targetList.ParentWeb.Address, strWebID, targetList.GUID, xml.ToString() + "</SurveyItem>", iID);
                        }

                        // Reloads the target list so that the filler items appear in ListItems and
                        // can be removed.
                        targetList.FetchData("<Where><Gt><FieldRef Name=\"ID\" /><Value Type=\"Counter\">0</Value></Gt></Where>",
                            "<FieldRef Name=\"ID\" />");

                        SPListItemCollection listItems = targetList.ListItems;

                        // Removes the last q rows, which are taken to be the fillers added above.
                        // Committing the removal leaves the ID counter advanced, so the next add
                        // can receive the source ID.
                        for (int k = 0; k < q; k++)
                        {
                            // DANGER: Assuming that the last row in targetlist.items is the last added one, who else have accessed while we are here
                            targetList.ListItems.RemoveAt(targetList.ListItems.Count - 1);
                        }

                        targetList.ListItems.CommitChanges();
                    }
                    // Every Field element from the source item's RPC XML is copied into the
                    // request unchanged.
                    foreach (XmlNode node in doc.SelectNodes("//Field"))
                    {
                        xml.Append(node.OuterXml);
                    }

                    xml.Append("</SurveyItem>");

                    ssid = mlservice.AddSurveyItem(targetList.ParentWeb.Address, strWebID, targetList.GUID, xml.ToString(), iID);

                    // The service reports success only with the exact string "Success". Any other
                    // value is treated as a failure message.
                    if (ssid == "Success")
                    {
                        FireActionFinished(item, strTitle + ": " + (i + 1) + "\\" + total + ": Completed", i + 1, total);
                        m_iSuccesses++;
                        m_iTotalSuccesses++;
                    }
                    else
                    {
                        FireActionFinished(item, strTitle + ": " + (i + 1) + "\\" + total + ": Failed: " + ssid, i + 1, total);
                        m_iFailures++;
                        m_iTotalFailures++;
                    }
                }

            }
        }

        #endregion

    }
}
