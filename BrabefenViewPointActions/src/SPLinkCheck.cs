/*
 * Scans a SharePoint server, site, web or single list for hyperlinks held in list fields and web
 * parts, probes each link with a web request, and writes the outcome to an XML report file.
 * RunBatch checks the license, then walks the tree from TestServer to TestSite, TestLists,
 * TestFolders and TestListItems, with TestWebParts handling each web's page. At every leaf,
 * ExtractLinks pulls URLs out of a value and CheckUrl probes each one. Each result is written
 * inline to the XML and also stored as a semicolon-joined record in one of four lists, which
 * PrintSummary writes out and then sets to null. Configure copies the options dialog's choices
 * into the fields that this walk reads. When filtering is on, IsFiltered decides which links
 * ExtractLinks tags with m_sFlagTag, and callers strip that tag before probing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using System.ComponentModel;
using System.IO;

using Brabefen;
using Brabefen.Licensing;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// SPLinkCheck action is a migration action that will check for any broken or unreachable links in
    /// a SharePoint server node (SPServer, SPSite, SPWeb or SPList) and threw out an Hyperlink checking error report
    /// </summary>
    public class SPLinkCheck : ViewPointAction
    {
        //Flags
        private bool m_bIsEvaluation = false;
        /// <summary>
        /// When true, ExtractLinks runs IsFiltered on each link and tags matches, and tagged links
        /// go to the flagged lists rather than the main ones. RunBatch allocates the flagged lists
        /// only when this is set.
        /// </summary>
        private bool m_bIsFiltered = false;

        //--------User Options (passed from prompt window)
        private bool m_bIsRecursive = true;
        /// <summary>
        /// Decides whether successful links get Property elements and whether PrintSummary lists
        /// successful items one by one; failures are always written.
        /// </summary>
        private bool m_bShowSuccesses = false;
        /// <summary>
        /// Adds columns of SPType Text to the fields scanned in TestLists.
        /// </summary>
        private bool m_bIncludeText = false;
        /// <summary>
        /// TestSite checks a web's web part page only when this is set.
        /// </summary>
        private bool m_bIncludeWebParts = false;
        private string m_sSaveLocation = "";
        /// <summary>
        /// Request timeout in milliseconds, copied into WebRequest.Timeout by CheckUrl.
        /// </summary>
        private int m_iTimeout = 5000;
        /// <summary>
        /// IsFiltered splits each condition string on ';' and reads parts 1 and 2, so every entry
        /// needs at least three parts. Part 1 starting with "NOT " makes it an exclusion, and part
        /// 2 is the text matched without regard to case.
        /// </summary>
        private List<string> m_listStartsWithConditions = new List<string>();
        private List<string> m_listEndsWithConditions = new List<string>();
        /// <summary>
        /// Same layout as the other condition lists; here IsFiltered also reads part 0, treating
        /// entries that start with "O" differently from the rest.
        /// </summary>
        private List<string> m_listContainsConditions = new List<string>();
        //-------- End User Options

        //Hyperlinks list to write out
        private ArrayList m_FailedItemList = null;
        /// <summary>
        /// Each list holds records of the form "id;field;address;url;result". TestListItems and
        /// TestWebParts build them, and PrintSummary splits them back into five attributes.
        /// </summary>
        private ArrayList m_SuccessfulItemList = null;
        private ArrayList m_FlagedItemListSuccessful = null;
        private ArrayList m_FlagedItemListFailed = null;

        //Source to check links in
        private SPNode m_sourceNode = null;
        
        //Message of action status
        private string m_sFlagTag = "*flag*";
        /// <summary>
        /// Prefix and closing text for the progress messages passed to FireActionStarted and
        /// FireActionFinished.
        /// </summary>
        private string msgStart = "Searching for links in ";
        private string msgEnd = "Finished searching for links in ";

        /// <summary>
        /// Setting SaveLocation through its property creates the report folder, so it exists before
        /// RunBatch opens a file there.
        /// </summary>
        public SPLinkCheck()
        {
            InitializeLogger(Brabefen.ApplicationData.Path + "logs");
            SaveLocation = Brabefen.ApplicationData.Path + "linkchecks";            
        }
     
        /// <summary>
        /// The node whose subtree gets scanned. Initialize and Configure refuse to proceed while it
        /// is null.
        /// </summary>
        public SPNode SourceNode
        {
            get{ return m_sourceNode; }
            set{ m_sourceNode = value; }
        }

        public string SaveLocation
        {
            get{ return m_sSaveLocation; }
            // Creates the folder when it is missing before storing the path, so the report writer
            // in RunBatch can open a file inside it.
            set
            {
                if(!Directory.Exists(value))
                    Directory.CreateDirectory(value);

                m_sSaveLocation = value;
            }
        }

        /// <summary>
        /// Milliseconds; a request that gets no response within this time fails with status Timeout
        /// in CheckUrl.
        /// </summary>
        public int Timeout
        {
            get{ return m_iTimeout; }
            set{ m_iTimeout = value; }
        }

        /// <summary>
        /// Configure replaces these lists with whatever the options dialog returns.
        /// </summary>
        public List<string> StartsWithConditions
        {
            get{ return m_listStartsWithConditions; }
            set{ m_listStartsWithConditions = value; }
        }

        public List<string> EndsWithConditions
        {
            get{ return m_listEndsWithConditions; }
            set{ m_listEndsWithConditions = value; }
        }

        public List<string> ContainsConditions
        {
            get{ return m_listContainsConditions; }
            set{ m_listContainsConditions = value; }
        }

        /// <summary>
        /// Evaluation and Partner licenses return true after a message box, without calling
        /// Validate. Any other license type depends on Validate. On failure this method raises
        /// BatchFinished itself, so the caller only needs to return.
        /// </summary>
        protected bool CheckLicense()
        {
            if (MLLicenseProvider.LicenseType == "Evaluation")
            {
                MessageBox.Show("You are using an evaluation license. Recursive option is disabled using an evaluation license.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Configure reads this flag and forces a non-recursive scan.
                m_bIsEvaluation = true;
                return true;
            }
            if (MLLicenseProvider.LicenseType == "Partner")
            {
                MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@vendor.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return true;
            }
            if (!MLLicenseProvider.Validate())
            {
                Console.WriteLine("License is invalid");
                FireBatchFinished();
                return false;
            }
            return true;
        }

        #region ViewPointAction Members
        
        /// <summary>
        /// Reports ActionType.ALL as the kind of action this is.
        /// </summary>
        public override Brabefen.Action.ActionType Type
        {
            get{ return Brabefen.Action.ActionType.ALL; }
        }
        
        public override string MenuText
        {
            get{ return "Check for link connectivity..."; }
        }

        public override ActionSettings Settings
        {
            get{ throw new Exception("The method or operation is not implemented."); }
            set{ }
        }

        public override string Name
        {
            get{ return "Link Check"; }
        }
        
        /**************************************************
         * Begin
         * Overrides SPBatchAction:Initialize
         **************************************************/
        public override bool Initialize()
        {
            // RunBatch reacts to a false result by raising BatchFinished and stopping.
            if (SourceNode == null)
                return false;         

            return base.Initialize();
        }
        /**************************************************
         * End
         * Overrides SPBatchAction:Initialize
         **************************************************/


        /**************************************************
         * Begin
         * Overrides SPBatchAction:Configure
         **************************************************/
        public override bool Configure()
        {                        
            // Returning false here means no dialog is shown and no option changes.
            if(SourceNode == null)
                return false;

            // A list has no sub-webs to recurse into, and an evaluation license forbids recursion,
            // so the dialog starts with recursion off in both cases.
            if (SourceNode is SPList || m_bIsEvaluation)
                m_bIsRecursive = false;                   

            SPLinkCheckOption prompt = new SPLinkCheckOption();

            prompt.IsRecursive = m_bIsRecursive;
            prompt.IncludeText = m_bIncludeText;
            prompt.IncludeWebParts = m_bIncludeWebParts;
            prompt.ShowSuccesses = m_bShowSuccesses;
            prompt.Timeout = m_iTimeout;
            prompt.IsFiltered = m_bIsFiltered;
            // The dialog receives these list instances and may edit them in place; the assignments
            // after OK then take whatever lists it returns.
            prompt.StartsWithConditions = StartsWithConditions;
            prompt.EndsWithConditions = EndsWithConditions;
            prompt.ContainsConditions = ContainsConditions;

            DialogResult blnOk = prompt.ShowDialog();

            // Any result other than OK, such as Cancel, leaves every option field unchanged.
            if( blnOk != DialogResult.OK )
                return false;

            // These values persist in the fields, so the next time Configure runs the dialog opens
            // with them.
            m_bIsRecursive = prompt.IsRecursive;
            m_bIncludeText = prompt.IncludeText;
            m_bIncludeWebParts = prompt.IncludeWebParts;
            m_bShowSuccesses = prompt.ShowSuccesses;
            Timeout = prompt.Timeout;
            m_bIsFiltered = prompt.IsFiltered;
            StartsWithConditions = prompt.StartsWithConditions;
            EndsWithConditions = prompt.EndsWithConditions;
            ContainsConditions = prompt.ContainsConditions;
                     
            return true;
        }
        /**************************************************
         * End
         * Overrides SPBatchAction:Configure
         **************************************************/

        
        /**************************************************
         * Begin
         * Overrides SPBatchAction:RunBatch
         **************************************************/
        public override void RunBatch()
        {   
            // An evaluation license sets m_bIsEvaluation, which Configure reads. An invalid
            // license raises BatchFinished and ends the run.
            if (!CheckLicense())
                return;

            // A null SourceNode makes Initialize fail. BatchFinished is raised here because
            // BatchStarted has not been fired yet.
            if(!Initialize())
            {
                FireBatchFinished();
                return;
            }
			
            FireBatchStarted();

            // log header
            if(LogActions) ViewPointActionLogHeader.PrintHeader( m_logger, null, SourceNode);


            // Returns before any report file is created, so an abort at this point leaves no
            // output.
            if (Aborting())
            {
                return;
            }         

            //Init Writer for XML output
            XmlTextWriter writer = null;

            //Get filename
            string filename = "\\" + GenerateFilename();
                            
            // The finally block always closes a writer that is still open, raises BatchFinished
            // and closes the logger, whether the scan ends normally or by exception.
            try
            {                 
                if (SourceNode != null)
                {
                    // PrintSummary sets these lists to null at the end of each run, so every run
                    // starts with fresh, empty result lists.
                    if (m_FailedItemList == null)
                        m_FailedItemList = new ArrayList();
                    if (m_SuccessfulItemList == null)
                        m_SuccessfulItemList = new ArrayList();

                    // Only allocated when filtering. Links get the flag tag only when
                    // m_bIsFiltered is true, so code that adds to these lists runs only when they
                    // exist.
                    if (m_bIsFiltered)
                    {
                        m_FlagedItemListFailed = new ArrayList();
                        m_FlagedItemListSuccessful = new ArrayList();
                    }   

                    //Create database file                           
                    writer = new XmlTextWriter(SaveLocation + filename, Encoding.Unicode);
                    // Root element; every node element and the final Summary are written inside
                    // it.
                    writer.WriteStartElement("Result");

                    // Picks the entry point by node type, so the report's top element is Server,
                    // Web or List to match the chosen node.
                    if (SourceNode is SPServer)
                    {
                        TestServer((SPServer)SourceNode, writer);    
                    }
                    else if (SourceNode is SPSite || SourceNode is SPWeb)
                    {
                        TestSite((SPWeb)SourceNode, writer);
                    }
                    else if (SourceNode is SPList)
                    {
                        // Wraps the single list in a one-element collection so that TestLists can
                        // handle it like a web's list collection.
                        TestLists(new SPListCollection(new SPList[] { (SPList)SourceNode }), writer);
                    }

                    // Must run while the Result element is still open, so the summary nests inside
                    // it after the node tree.
                    PrintSummary(writer);

                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                    // Nulled after closing so the finally block does not close the writer a second
                    // time.
                    writer = null;

                    DialogResult result = MessageBox.Show("Do you wish to view the XML result?\n\nOutput location: " +
                        SaveLocation + filename, "Link Check Completed", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        // Opens the report with whatever program the shell associates with .xml
                        // files.
                        Process.Start(SaveLocation + filename);
                    }
                }               
            }
            catch (Exception e)
            {
                // An exception here leaves a partial report; the finally block still closes the
                // writer so the file is released.
                FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.MAIN, "Error: failed to run SPLinkCheck action: " + e.Message);
                MessageBox.Show( "Error: failed to check links: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );             
            }
            finally            
            {   
                // Reached with a non-null writer only when an exception cut the run short after
                // the file was opened.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }   

                FireBatchFinished();

                // The logger is closed at the end of each run.
                if (m_logger != null) m_logger.Close();
            }
        } 
        /**************************************************
         * End
         * Overrides SPBatchAction:RunBatch
         **************************************************/
        
        #endregion


        /// <summary>
        /// Traverse the whole server.
        /// </summary>
        /// <param name="server">Source server to check links</param>
        private void TestServer(SPServer server, XmlTextWriter writer)
        {
            // An abort at this point writes no Server element at all.
            if (Aborting()) return;

            FireActionStarted(server, msgStart + server.DisplayName, 0, 1);
        
            writer.WriteStartElement("Server");
            writer.WriteAttributeString("Name", server.DisplayName);
            writer.WriteAttributeString("Address", server.Address);

            // An exception from any one site stops the loop over the remaining sites. The Server
            // element is still closed afterwards, so the XML stays balanced.
            try
            {
                //Navidate through all sites in the server
                foreach (SPSite s in server.Sites)
                {
                    // Progress events go out for each site here, and TestSite raises its own
                    // events for the same node as well.
                    FireActionStarted(s, msgStart + s.DisplayName, 0, 1);
                    TestSite(s, writer);
                    FireActionFinished(s, msgEnd + s.DisplayName, 0, 1);
                }
            }
            catch(Exception e)
            {            
                FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.WARNING, "Failed to check links in server: " + e.Message);
            }

            writer.WriteEndElement();

            FireActionFinished(server, msgEnd + "server: " + server.DisplayName, 0, 1);
        }

        /// <summary>
        /// Check web level links.
        /// </summary>
        /// <param name="site">Site to check links in</param>
        /// <param name="writer"></param>
        private void TestSite(SPWeb site, XmlTextWriter writer)
        {
            // An abort at this point skips the web without writing a Web element.
            if (Aborting()) return;

            FireActionStarted(site, msgStart + "web: " + site.DisplayName, 0, 1);

            // Takes a snapshot of the shared counters so the Summary can show what this web added.
            // Sub-webs run first, so their links are included. Example: counters at 10 and 2 on
            // entry and 17 and 3 on exit give Successes 7 and Failures 1.
            int SuccessFlag = m_iSuccesses;
            int FailFlag = m_iFailures;

            writer.WriteStartElement("Web");
            writer.WriteAttributeString("Name", site.DisplayName);
            writer.WriteAttributeString("Address", site.Address);
            writer.WriteAttributeString("ID", site.ID);

            try
            {
                //Check all subwebs if site is recursive.
                if (site.SubWebs != null && site.SubWebs.Length > 0 && m_bIsRecursive)
                {
                    foreach (SPWeb web in site.SubWebs)
                    {
                        TestSite(web, writer);
                    }
                }

                //Check all lists under this site.
                if (site.Lists != null && site.Lists.Length > 0)
                {
                    TestLists(site.Lists, writer);
                }

                //Check all web parts under this site.
                if (site.WebPartPageUrl != null && site.WebPartPage != null
                    && site.WebPartPage.WebParts != null && m_bIncludeWebParts)
                {
                    TestWebParts(site.WebPartPage.WebParts, writer);
                }
            }
            catch (Exception e)
            {
                // An exception stops whatever parts of this web are still unchecked. The Summary
                // and the closing tag below are still written.
                FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.MAIN, "Fail to check links in site: " + e.Message);
            }

            // Turns the snapshots into per-web deltas.
            SuccessFlag = m_iSuccesses - SuccessFlag;
            FailFlag = m_iFailures - FailFlag;

            writer.WriteStartElement("Summary");
            writer.WriteAttributeString("Successes", SuccessFlag.ToString());
            writer.WriteAttributeString("Failures", FailFlag.ToString());
            writer.WriteEndElement();

            // Closes the Web element opened above, after the web's Summary.
            writer.WriteEndElement();

            FireActionFinished(site, msgEnd + "web: " + site.DisplayName, 0, 1);
        }

        #region Extract web relation fields

        /// <summary>
        /// Check all the list columns that contains hyperlinks or link to other resources.
        /// Check:
        ///     1.Hyperlink;
        ///     2.Picture;
        ///     3.Wikiformat text:     
        /// </summary>
        /// <param name="lists">Source lists that needs to be checked</param>
        /// <param name="writer">XMLText Writer</param>
        private void TestLists(SPListCollection lists, XmlTextWriter writer)
        {
            //Fields with hyperlink
            ArrayList FieldsWithLink = new ArrayList();

            // A single field list is reused for all lists and cleared after each one, so fields
            // from one list never carry over to the next.
            foreach (SPList list in lists)
            {
                // Returns before opening the next List element, so nothing is left half-written by
                // this method.
                if (Aborting()) return;

                writer.WriteStartElement("List");
                writer.WriteAttributeString("Name", list.Name);
                writer.WriteAttributeString("ID", list.GUID);

                try
                {                    
                    // Collects the names of columns that may hold links, based on each property
                    // descriptor's category, SharePoint type or name.
                    for (int i = 0; i < list.ListItems.Properties.Count; i++)
                    {
                        SPPropertyDescriptor s = (SPPropertyDescriptor)list.ListItems.Properties[i];
                        if (s != null)
                        {                            
                            // Picks link, URL, HTML, image, summary-links and wiki columns, since
                            // these store URLs or markup that can contain them.
                            if (s.Category == "URL" || s.Category == "Link" || s.SPType == "HTML"
                                || s.SPType == "Image" || s.Name == "WikiField" || s.SPType == "SummaryLinks")
                            {
                                FieldsWithLink.Add(s.Name);
                            }
                            // Plain text columns are only scanned when the user asked for it. A
                            // column matching both tests would be listed twice.
                            if (m_bIncludeText && s.SPType == "Text")
                            {                                
                                FieldsWithLink.Add(s.Name);
                            }
                        }
                    }

                    //Check links in any subfolders under the list
                    TestFolders(list.SubFolders, FieldsWithLink, writer);

                    //Check links in any list items under the list
                    if (list.ListItems != null && list.ListItems.Count > 0 && FieldsWithLink.Count > 0)
                    {
                        // Skipped when the list has no items or no link-bearing columns.
                        // TestFolders applies the same field-count check on its own.
                        TestListItems(list.Name, list.ListItems, FieldsWithLink, writer);
                    }
                }

                catch (Exception e)
                {                    
                    // An exception in one list is reported as a warning, and the loop goes on to
                    // the next list.
                    FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.WARNING, "Warning checking links: " + e.Message);
                }

                // Closed even after an exception, so each List element stays balanced.
                writer.WriteEndElement();

                // Runs after each list is written, which keeps only one list's children loaded at
                // a time.
                list.ReleaseChildren();

                FieldsWithLink.Clear();
            }

            FieldsWithLink = null;
        }
          
        /// <summary>
        /// Traverse subfolders under list and check links inside
        /// </summary>
        /// <param name="folders">Folders to check links in</param>
        /// <param name="FieldsWithLink">Type of fields containing links</param>
        /// <param name="writer">XML Writer</param>
        private void TestFolders(SPFolderCollection folders, ArrayList FieldsWithLink, XmlTextWriter writer)
        {
            // Does nothing when no column can hold links, so folders are not even written to the
            // report in that case.
            if (folders != null && folders.Count > 0 && FieldsWithLink.Count > 0)
            {  
                foreach (Brabefen.SharePoint.IFolder f in folders)
                {
                    // Returns without closing the caller's open elements. Those are closed as the
                    // enclosing methods unwind.
                    if (Aborting()) return;

                    writer.WriteStartElement("Folder");
                    writer.WriteAttributeString("Name", f.Name);
                    // The folder's ID attribute comes from the GUID of its node, cast to SPList.
                    writer.WriteAttributeString("ID", ((SPList)f.Node).GUID);

                    // Sub-folders are written nested inside this Folder element, ahead of its own
                    // items. An exception there does not stop the folder's items from being
                    // checked.
                    try
                    {
                        //check links in subfolders recursively
                        if (f.SubFolders != null && f.SubFolders.Count > 0)
                        {                            
                            TestFolders(f.SubFolders, FieldsWithLink, writer);
                        }
                    }
                    catch (Exception e)
                    {
                        FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.WARNING, "Failed to check folder links: " + e.Message);
                    }

                    //check links inside list item
                    TestListItems(f.Name, ((SPList)f).ListItems, FieldsWithLink, writer);

                    // Closes the Folder element after its sub-folders and items.
                    writer.WriteEndElement();
                }
            }
        }
              
        /// <summary>
        /// Check all specified fields in the item to find a list of hyperlinks then try to connect them.
        /// </summary>
        /// <param name="items">Source list items to check</param>
        /// <param name="FieldsWithLink">Contains type of fields having hyperlinks</param>
        /// <param name="writer">XML Writer</param>
        private void TestListItems(string sourceTitle, SPListItemCollection items, ArrayList FieldsWithLink, XmlTextWriter writer)
        {
            // 1-based count, used only in the progress message, for example "Checking 3/20 links
            // in Documents".
            int itemcount = 1;

            foreach (SPListItem item in items)
            {
                // Returns mid-list. Any Item element opened for an earlier item has already been
                // closed by then.
                if (Aborting()) return;

                //So users doesn't think windows has frozen
                FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.MAIN,
                    "Checking " + itemcount + "/" + items.Count + " links in " + sourceTitle
                    + "\n(Successes: " + m_iSuccesses + ", Failures: " + m_iFailures + ")");

                // The Item element is opened lazily, on the first link whose result will be
                // reported, so items with nothing to show write no element. A result of "Aborted"
                // also opens it, because that text does not contain "Succeeded".
                bool blnFlag = false;

                //Check body and summary links              

                foreach (String fieldname in FieldsWithLink)
                {
                    // A missing property or a null value becomes an empty string. ExtractLinks
                    // then finds nothing, and the field is skipped.
                    string value = "";

                    if (item.Properties[fieldname] != null)
                    {
                        value = item.Properties[fieldname].Value != null ? item.Properties[fieldname].Value.ToString() : "";
                    }
                    
                    // Trimmed so that the "/" test below sees the first real character.
                    value = value.Trim();
                
                    //Combine links in hyperlink
                    if (value.StartsWith("/") && value.Contains(","))
                    {
                        value = value.Substring(0, value.IndexOf(","));
                        value = new Uri(((SPNode)item.ParentList).Address).GetLeftPart(UriPartial.Authority) + value;
                    }

                    // Outside wiki and HTML columns, spaces are taken as part of the URL and
                    // encoded as %20, so ExtractLinks keeps the whole address as one match. In
                    // markup, spaces still separate words and tags.
                    if(fieldname != "WikiField" && fieldname != "HTML" && !IsHtmlField(items, fieldname))
                        value = value.Replace(" ", "%20");

                    //Extract links
                    string[] links = ExtractLinks(value);

                    // A field that contains no links writes nothing.
                    if (links.Length == 0)
                        continue; 

                    foreach (string l in links)
                    {
                        bool isFilteredUrl = false;
                        string result = "";
                        string url = l;
                                                
                        //Check whether the hyperlink should be flaged and excluded
                        if (m_bIsFiltered)
                        {
                            // Strips the tag that ExtractLinks appended, so CheckUrl gets the real
                            // address while isFilteredUrl remembers it was flagged.
                            if (url.EndsWith(m_sFlagTag))
                            {
                                url = url.Substring(0, url.IndexOf(m_sFlagTag));
                                isFilteredUrl = true;
                            }
                        }
                        // Each extracted link costs one network request, bounded by Timeout, and
                        // the method waits for it before going on.
                        result = CheckUrl(url);

                        //Write a field that contains hyperlink, wait for more items to be added
                        if (!blnFlag)
                        {
                            // Opens the element once per item; later links of the same item write
                            // into it.
                            if (m_bShowSuccesses || !result.Contains("Succeeded"))
                            {
                                writer.WriteStartElement("Item");
                                writer.WriteAttributeString("ID", item.ID);
                                blnFlag = true;
                            }
                        }						

						// Flagged links go only to the flagged lists and never to the main ones.
						// Any result without "Failed", including a success with a warning, counts
						// as successful.
						if(isFilteredUrl)
                        {
                            if (result.Contains("Failed"))
                            {
                                m_FlagedItemListFailed.Add(item.ID + ";" + fieldname + ";" + ((SPNode)item.ParentList).Address
                                + ";" + url + ";" + result);
                            }
                            else
                            {
                                m_FlagedItemListSuccessful.Add(item.ID + ";" + fieldname + ";" + ((SPNode)item.ParentList).Address
                                + ";" + url + ";" + result);
                            }
                        }
                        else if (result.Contains("Failed"))
                        {                            
                            m_FailedItemList.Add(item.ID + ";" + fieldname + ";" + ((SPNode)item.ParentList).Address
                                + ";" + url + ";" + result);
                        }
                        else
                        {                            
                            m_SuccessfulItemList.Add(item.ID + ";" + fieldname + ";" + ((SPNode)item.ParentList).Address
                                + ";" + url + ";" + result);
                        }

                        //Write all report stuff
                        if (result.Contains("Failed") || (result.Contains("Succeeded") && m_bShowSuccesses))
                        {
                            // Flagged links also get Property elements here, which uses the same
                            // reporting rule as unflagged ones.
                            writer.WriteStartElement("Property");
                            writer.WriteAttributeString("Name", fieldname);
                            writer.WriteAttributeString("TargetUrl", url);
                            writer.WriteAttributeString("Result", result);
                            writer.WriteEndElement();
                        }
                    }                    
                }
                //Close Item Tag
                if (blnFlag)
                {
                    // Closes the element only if this item opened one.
                    writer.WriteEndElement();
                }               

                // Incremented after every item, whether or not it wrote anything.
                itemcount++;
            }
        }
        
        /// <summary>
        /// Check whether the named column of the items is an HTML-type field.
        /// </summary>
        private bool IsHtmlField(SPListItemCollection items, string fieldname)
        {
            // A name with no descriptor, or a descriptor of another type, gives a false result.
            SPPropertyDescriptor field = items.Properties[fieldname] as SPPropertyDescriptor;
            return field != null && field.SPType == "HTML";
        }

        /// <summary>
        /// Check links in web parts fields.
        /// </summary>
        /// <param name="webparts">Target web part collection to check links in</param>
        /// <param name="writer">XML Writer for database </param>
        private void TestWebParts(SPWebPartCollection webparts, XmlTextWriter writer)
        {
            //If there is no webparts found
            if (webparts == null || webparts.Count == 0)
            {
                // No WebParts element is written when the collection is null or empty.
                return;     //Nothing to do
            }

            // Wraps every web part of this page in one element.
            writer.WriteStartElement("WebParts");

            foreach (SPWebPart webpart in webparts)
            {
                // Uses break rather than return so the WebParts element below still gets closed.
                if (Aborting()) break;

                // Web parts whose XML holds no text are skipped before any element is written for
                // them. ToXml is called again further down.
                if(webpart.ToXml().InnerText == string.Empty)
                    continue;

                writer.WriteStartElement("WebPart");
                writer.WriteAttributeString("Name", webpart.Title);
                writer.WriteAttributeString("ID", webpart.Guid);

                //Test webpart properties, skip the URL and sampledata
                try
                {
                    // Numbers the reported links within one web part and fills the first field of
                    // the records. It advances only when a Property element is written, so the
                    // progress message below always shows 1.
                    int iCount = 1;
                    FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.MAIN,
                        "Checking " + iCount + " links in web part: " + webpart.Title + " of "
                        + webpart.ParentPage.ParentWeb.Name + "\n(Successes: " + m_iSuccesses + ", Failures: " + m_iFailures + ")");

                    //Iterate nodes inside the xml document (Each xml doc represents a webpart)                  
                    foreach (XmlNode node in webpart.ToXml().ChildNodes)
                    {
                        //if its the url or sampledata, skip
                        if (node.Name.ToLower() == "webpart" || node.Name.ToLower() == "sampledata" || node.Name.ToLower() == "xls")
                            continue;

                        // Each child node's text is searched as a whole, including markup inside
                        // it.
                        string[] links = ExtractLinks(node.InnerText);

                        foreach (string l in links)
                        {
                            bool isFilteredUrl = false;
                            string result = "";
                            string url = l;

                            //Check whether the hyperlink should be flaged and excluded
                            if (m_bIsFiltered)
                            {
                                // The same flag-tag handling as in TestListItems: the tag is cut
                                // off before the request and remembered for the choice of list.
                                if (url.EndsWith(m_sFlagTag))
                                {
                                    url = url.Substring(0, url.IndexOf(m_sFlagTag));
                                    isFilteredUrl = true;
                                }
                            }
                            result = CheckUrl(url);

                            if (isFilteredUrl)
                            {
                                if (result.Contains("Failed"))
                                {
                                    // Web part records hold the counter, the part title and the
                                    // page URL in the fields that list items use for ID, field
                                    // name and list address.
                                    m_FlagedItemListFailed.Add(iCount + ";" + webpart.Title + ";" + webpart.ParentPage.Url + ";"
                                    + url + ";" + result);
                                }
                                else
                                {
                                    m_FlagedItemListSuccessful.Add(iCount + ";" + webpart.Title + ";" + webpart.ParentPage.Url + ";"
                                    + url + ";" + result);
                                }
                            }
                            else if (result.Contains("Failed"))
                            {
                                m_FailedItemList.Add(iCount + ";" + webpart.Title + ";" + webpart.ParentPage.Url + ";"
                                    + url + ";" + result);
                            }
                            else
                            {
                                m_SuccessfulItemList.Add(iCount + ";" + webpart.Title + ";" + webpart.ParentPage.Url + ";"
                                    + url + ";" + result);
                            }

                            if (result.Contains("Failed") || (result.Contains("Succeeded") && m_bShowSuccesses))
                            {                 
                                //Write result
                                writer.WriteStartElement("Property");
                                writer.WriteAttributeString("TargetUrl", url);
                                writer.WriteAttributeString("Result", result);
                                writer.WriteEndElement();

                                // Counts only the links written to the report.
                                iCount++;
                            }
                        }
                    }		
                }
                catch (Exception e)
                {
                    // An exception in one web part is reported as a warning, and its element is
                    // still closed below.
                    FireActionStatus(ViewPointActionStatusArgs.ActionResult.UNDETERMINED, ViewPointActionStatusArgs.LogLevel.WARNING, "Failed to check links in webpart: " + e.Message);
                }

                writer.WriteEndElement();
            }

            // Closes the WebParts element, which was opened once before the loop.
            writer.WriteEndElement();
        }

        #endregion  

        /// <summary>
        /// Traverse the property value and extract hyperlinks
        /// </summary>
        /// <param name="input">String vlaue from property</param>
        /// <returns>Array of hyperlinks extracted</returns>
        private string[] ExtractLinks(string input)
        {
            //New List to store extracted hyperlinks
            List<string> output = new List<string>();

            //Regular expression string
            string regexString = @"(((file|gopher|news|nntp|telnet|http|ftp|https|ftps|sftp)://)|(www\.))+" +
                @"(([\w\&amp;%_\./-~-]+)|([\w\&amp;%_\./-~-]+\.[a-zA-Z]{2,6})" +
                @"|([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}))(:[0-9]{1,5})?(/[\w\&amp;%_\./-~-]*)?";

            //Using regular expression to extract links
            MatchCollection matches = Regex.Matches(input, regexString, RegexOptions.IgnoreCase);

            // Holds the last link added, without its flag tag. The checks below use it to merge or
            // drop matches that are pieces of the same URL split around a percent escape. At the
            // start it is empty, and since every string contains the empty string, the first match
            // reaches the merge test; TrimStart with no characters trims only whitespace, so the
            // match does not start with "%" and falls through.
            string lastHyperlinkAdded = "";

            foreach (Match match in matches)
            {
                string link = match.Value;

                //Make sure we have a valid url to check
                if (link.StartsWith("www"))
                {
                    link = "http://" + link;
                }

                if (link.Contains(","))
                {
                    link = link.Substring(0, link.IndexOf(','));
                }

                if (link.Contains("\""))
                {
                    link = link.Substring(0, link.IndexOf('"'));
                }

                if (link.Contains("<"))
                {
                    link = link.Substring(0, link.IndexOf("<"));
                }                

                link = link.TrimEnd('/');

                // Compares against stored entries, which may carry the flag tag, so a flagged link
                // can pass this check untagged.
                if (output.Contains(link))
                    continue;

                // TrimStart removes any leading characters found in the set of link's characters,
                // not link as an exact prefix. If what remains of the previous link starts with
                // "%", this match counts as a piece of it and is dropped.
                if (lastHyperlinkAdded.Contains(link))
                {
                    if (lastHyperlinkAdded.TrimStart(link.ToCharArray()).StartsWith("%"))
                        continue;
                }

                // The reverse case: if this match extends the previous link past a "%", it
                // replaces the last output entry instead of being added.
                if (link.Contains(lastHyperlinkAdded))
                {
                    if (link.TrimStart(lastHyperlinkAdded.ToCharArray()).StartsWith("%"))
                    {
                        // The tag is re-applied because the merged link may match the filter
                        // conditions differently.
                        if (m_bIsFiltered && IsFiltered(link))
                        {
                            link += m_sFlagTag;
                        }
                        output[output.Count - 1] = link;
                        lastHyperlinkAdded = link.Contains(m_sFlagTag) ? link.Substring(0, link.IndexOf(m_sFlagTag)) : link;
                        continue;
                    } 
                }
                
                // Tagging happens before the duplicate check below, so a link that only matches
                // the filter is compared in its tagged form.
                if (m_bIsFiltered && IsFiltered(link))
                {
                    link += m_sFlagTag;
                }

                if(!output.Contains(link))
                    output.Add(link);

                // Stored without the tag so that later substring comparisons work on the bare URL.
                lastHyperlinkAdded = link.Contains(m_sFlagTag) ? link.Substring(0, link.IndexOf(m_sFlagTag)) : link;
            }

            return output.ToArray(); ;
        } // end of ExtractLinks

        /// <summary>
        /// Check whether a hyperlink is connectable
        /// </summary>
        /// <param name="url">URL string</param>
        /// <returns>Result for checking</returns>
        private string CheckUrl(string url)
        {
            // An aborted run probes nothing more and changes neither counter.
            if (Aborting())
            {
                return "Aborted";
            }

            HttpWebResponse res = null;
            try
            {
                // Create throws UriFormatException for a malformed address and
                // NotSupportedException for an unknown scheme; the catch blocks below handle both.
                WebRequest wrq = WebRequest.Create(url);

                // Credentials, and the forms cookie below, are attached only to URLs on the same
                // scheme, host and port as the source's parent site.
                bool isSiteUrl = IsSiteUrl(wrq.RequestUri);

                if (isSiteUrl)
                    wrq.Credentials = ((SPNode)SourceNode.ParentSite).SiteContext.Credentials;
                wrq.Timeout = Timeout;

                HttpWebRequest httpReq = (HttpWebRequest)wrq;

                if (isSiteUrl && ((SPNode)SourceNode.ParentSite).SiteContext.UsingFormsAuthentication)
                {
                    httpReq.CookieContainer = new CookieContainer();
                    httpReq.CookieContainer.Add(((SPNode)SourceNode.ParentSite).SiteContext.FormsAuthCookie);
                }

                // Any response without an exception counts as success, whatever its body holds.
                res = (HttpWebResponse)httpReq.GetResponse();

                m_iSuccesses++;
                return "Succeeded";
            }
            catch (WebException e)
            {
                // Keeping the response lets the finally block close it.
                res = e.Response as HttpWebResponse;
                //Most Succeeded protocol returned with an exception, still considered as successfully reachable.
                if (e.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)e.Response).StatusCode.ToString() != "NotFound")
                {
                    // An HTTP error status other than 404 still proves that the server is
                    // reachable. For example, 401 gives "Succeeded (Warning: Unauthorized)".
                    m_iSuccesses++;
                    return "Succeeded (Warning: " + ((HttpWebResponse)e.Response).StatusCode + ")";
                }

                //Else, url entered is mal formed or unreachable for other reason.
                m_iFailures++;
                // Includes 404, as "Failed (ProtocolError)", along with network statuses such as
                // "Failed (Timeout)" or "Failed (NameResolutionFailure)".
                return "Failed (" + e.Status + ")";
            }
            catch (UriFormatException)
            {
                m_iFailures++;
                return "Failed (Invalid Format)";
            }
            catch (Exception)
            {
                // Catches everything else, including the cast error for non-HTTP requests and the
                // unknown-scheme error from Create.
                m_iFailures++;
                return "Failed (Unsupported Protocol)";
            }
            finally
            {
                // Closes any response on every path so the connection is released.
                if (res != null)
                {
                    res.Close();
                }
            }
        }
        
        /// <summary>
        /// Check whether a URL points to the same scheme, host and port as the source site
        /// </summary>
        /// <param name="target">URL to check</param>
        /// <returns>True if the URL belongs to the source site's server</returns>
        private bool IsSiteUrl(Uri target)
        {
            Uri site;
            // Relative URIs, or a parent site address that does not parse as an absolute URI,
            // count as foreign, so no credentials are sent.
            if (target == null || !target.IsAbsoluteUri
                || !Uri.TryCreate(((SPNode)SourceNode.ParentSite).Address, UriKind.Absolute, out site))
                return false;

            return Uri.Compare(target, site, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Fill in test summary for the result
        /// </summary>
        /// <param name="writer">XML Writer</param>
        private void PrintSummary(XmlTextWriter writer)
        {
            // Totals come from the record lists rather than the counters, so flagged links are
            // counted only under Flagged.
            writer.WriteStartElement("Summary");
            writer.WriteStartElement("Successes");
            writer.WriteAttributeString("Total", m_SuccessfulItemList.Count.ToString());

            // Successful items are listed only when successes are shown; the total is always
            // written.
            if(m_bShowSuccesses)
            {
                foreach(string s in m_SuccessfulItemList)
                {
                    string[] fields = s.Split(';');
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("ID", fields[0]);
                    writer.WriteAttributeString("Property", fields[1]);
                    writer.WriteAttributeString("Address", fields[2]);
                    writer.WriteAttributeString("TargetUrl", fields[3]);
                    writer.WriteAttributeString("Result", fields[4]);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Failures");
            writer.WriteAttributeString("Total", m_FailedItemList.Count.ToString());

            // Failed items are always listed individually.
            foreach(string s in m_FailedItemList)
            {
                string[] fields = s.Split(';');
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("ID", fields[0]);
                writer.WriteAttributeString("Property", fields[1]);
                writer.WriteAttributeString("Address", fields[2]);
                writer.WriteAttributeString("TargetUrl", fields[3]);
                writer.WriteAttributeString("Result", fields[4]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();            

            // The Flagged element exists only when filtering is on, because only then are the
            // flagged lists allocated.
            if (m_bIsFiltered)
            {
                writer.WriteStartElement("Flagged");
                writer.WriteAttributeString("Total", (m_FlagedItemListFailed.Count + m_FlagedItemListSuccessful.Count).ToString());
                writer.WriteStartElement("Successes");
                writer.WriteAttributeString("Total", m_FlagedItemListSuccessful.Count.ToString());

                foreach (string s in m_FlagedItemListSuccessful)
                {
                    string[] fields = s.Split(';');
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("ID", fields[0]);
                    writer.WriteAttributeString("Property", fields[1]);
                    writer.WriteAttributeString("Address", fields[2]);
                    writer.WriteAttributeString("TargetUrl", fields[3]);
                    writer.WriteAttributeString("Result", fields[4]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Failures");
                writer.WriteAttributeString("Total", m_FlagedItemListFailed.Count.ToString());

                foreach (string s in m_FlagedItemListFailed)
                {
                    string[] fields = s.Split(';');
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("ID", fields[0]);
                    writer.WriteAttributeString("Property", fields[1]);
                    writer.WriteAttributeString("Address", fields[2]);
                    writer.WriteAttributeString("TargetUrl", fields[3]);
                    writer.WriteAttributeString("Result", fields[4]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            //Clear all the results
            m_FailedItemList = null;
            // Nulled so that RunBatch allocates fresh lists next run; nothing may read these lists
            // after this call.
            m_SuccessfulItemList = null;
            m_FlagedItemListFailed = null;
            m_FlagedItemListSuccessful = null;
        }

        /// <summary>
        /// Generate file name based on the current source and timestamp
        /// </summary>
        /// <returns>Sane filename</returns>
        private string GenerateFilename()
        {
            // With no source node the name is empty, and RunBatch would open a path ending in a
            // backslash.
            if(SourceNode == null)
                return "";

            // Adds a random number to source name, month and day, giving a name such as
            // "Docs.M.D.N.xml", so repeated runs on one day rarely collide.
            Random random = new Random();

            return FormatFilename(m_sourceNode.Name) + "." + DateTime.Today.Month + "." + DateTime.Today.Day + "."
                        + random.Next() + ".xml";
        }

        /// <summary>
        /// Format the file name to be safe.
        /// </summary>
        /// <param name="name">Previous filename</param>
        /// <returns>Safe file name</returns>
        private string FormatFilename(string name)
        {
            // Removes characters that Windows forbids in file names; the result can be empty if
            // the name had nothing else.
            return name.Replace("/", "").Replace(":", "").Replace("\\", "")
                .Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "")
                .Replace("|", "").Replace("*", "");
        }

        /// <summary>
        /// Check whether the hyperlink string is flaged
        /// </summary>
        /// <param name="url">Url string to check</param>
        /// <returns>True if filtered, false if not</returns>
        private bool IsFiltered(string url)
        {
            // Checks starts-with, then ends-with, then contains conditions in that order. In each
            // group, a matching "NOT" entry returns false at once, and a matching positive entry
            // returns true once its group ends. So a NOT entry in a later group cannot undo a
            // match from an earlier group.
            bool flagged = false;
            bool anyFlag = false;

            foreach (string prefix in StartsWithConditions)
            {
                string[] flag = prefix.Split(';');

                // An exclusion that matches rules the URL out right away. One that does not match
                // has no effect.
                if (flag[1].StartsWith("NOT "))
                {
                    if (url.ToUpper().StartsWith(flag[2].ToUpper()))
                        return false;
                    continue;
                }

                if (url.ToUpper().StartsWith(flag[2].ToUpper()))
                {
                    flagged = true;
                }
                // Set for every positive entry, matched or not; the group can return true only if
                // one of them matched.
                anyFlag = true;
            }

            if (anyFlag)
            {
                if (flagged)
                    return true;
            }

            // Resets the group marker. flagged is left as it is, but it is only true here if the
            // previous group already returned.
            anyFlag = false;

            foreach (string suffix in EndsWithConditions)
            {
                string[] flag = suffix.Split(';');

                if (flag[1].StartsWith("NOT "))
                {
                    if (url.ToUpper().EndsWith(flag[2].ToUpper()))
                        return false;
                    continue;
                }

                if (url.ToUpper().EndsWith(flag[2].ToUpper()))
                {
                    flagged = true;
                }
                anyFlag = true;
            }

            if (anyFlag)
            {
                if (flagged)
                    return true;
            }
			
			anyFlag = false;

            foreach (string word in ContainsConditions)
            {
                string[] flag = word.Split(';');

                if (flag[1].StartsWith("NOT "))
                {
                    if (url.ToUpper().Contains(flag[2].ToUpper()))
                        return false;
                    continue;
                }

                // Entries whose first part starts with "O" flag the URL when any one of them
                // matches.
                if (flag[0].StartsWith("O"))
                {
                    if (url.ToUpper().Contains(flag[2].ToUpper()))
                    {
                        flagged = true;
                    }
                    anyFlag = true;
                }
                else
                {
                    // Other entries only act as a veto: a missing text returns false, and a
                    // present one sets neither flagged nor anyFlag.
                    if (!url.ToUpper().Contains(flag[2].ToUpper()))
                        return false; 
                }
            }

            if (anyFlag)
            {
                if (flagged)
                    return true;
            }
            
            // Reached when no group had a matching positive entry; with no conditions at all a URL
            // is never flagged.
            return false;
        }
    } // end of SPLinkCheck

}
