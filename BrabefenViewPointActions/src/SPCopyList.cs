/*
 * Runs a batch of SharePoint copy operations held in an operation collection, one after another,
 * reporting progress through the action's events and a per-operation log. RunBatch checks the
 * batch and the license, resets every operation's status, then for each operation opens a log,
 * optionally checks the extensions service, prepares audience and link mapping, and dispatches on
 * the operation's runtime type to a copy routine. The copy routines share the counter fields: a
 * few are reset per operation and feed that operation's summary, the rest accumulate across the
 * batch for the closing message. CopyRoleMembership and CopyMySites are two of those routines;
 * CopyMySites temporarily repoints the current operation's SourceNode at each personal site and
 * restores it afterwards.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;


using System.Web.Services.Protocols;

using Brabefen;
using Brabefen.Actions;
using Brabefen.ContentDatabases;
using Brabefen.ContentDatabases.SharePoint20072010;
using Brabefen.ContentDatabases.ApplicationStates;
using Brabefen.Data;
using Brabefen.Explorer;
using Brabefen.Formatters;
using Brabefen.Search;
using Brabefen.Search.SharePoint;
using Brabefen.SharePoint;
using Brabefen.SharePoint.RPC;
using Brabefen.SharePoint.Service;
using Brabefen.Utilities;
using Brabefen.ViewPoint.UserControls.SPUserControls.Modeling;
using Brabefen.Web.Services;
using Brabefen.CodePlex.SharePoint.Solutions.Scanning;
using Brabefen.CodePlex.SharePoint.Solutions;
using Brabefen.CodePlex.SharePoint.Solutions.SPItems;
using Brabefen.Licensing;

namespace Brabefen.ViewPoint.Actions
{
    [LicenseProvider(typeof(MLLicenseProvider))]
    public partial class SPCopyList : ViewPointAction
    {
        #region Constructors
        /// <summary>
        /// The ListChanged handler is attached here, so every change made to the collection after
        /// construction raises it, and the logger is pointed at the global log directory before any
        /// operation opens a log file.
        /// </summary>
        public SPCopyList()
        {
            m_operations = new SPCopyListOperationCollection();
            m_operations.ListChanged += new ListChangedEventHandler(On_operations_ListChanged);
            InitializeLogger(ViewPointGlobalSettings.LogFileDirectory);
        }
        #endregion

        #region Fields (17)
        /// <summary>
        /// Operations run in index order; RunBatch reads them by index, so the order of the
        /// collection is the execution order.
        /// </summary>
        private SPCopyListOperationCollection m_operations;

        /// <summary>
        /// These counters are never reset inside RunBatch, so they total across all operations in
        /// the batch and are only reported by the multi-operation closing message; each failure
        /// counter is raised in the catch block according to the operation's type.
        /// </summary>
        private int m_iListsCopied;
        private int m_iListsFailed;
        private int m_iViewsCopied;
        private int m_iViewsFailed;
        private int m_iSitesCopied;
        private int m_iSitesFailed;
        private int m_iSiteCollectionsCopied;
        private int m_iSitecollectionsFailed;
        /// <summary>
        /// Reset at the start of every operation together with the success, failure and warning
        /// counts, so they describe only the operation currently running.
        /// </summary>
        private int m_iListsSuccessful;
        private int m_iSubSitesSuccessful;
        private int m_iPermissionsCopied;
        private int m_iPermissionsFailed;
        private int m_iWebPartsCopied;
        private int m_iWebPartsFailed;
        /// <summary>
        /// Incremented once per CopyRoleMembership call, not once per party.
        /// </summary>
        private int m_iTotalSuccesses;
        private int m_iTotalFailures;
        private int m_iAlertsCopied;
        private int m_iAlertsFailed;

        /// <summary>
        /// Starts as an empty operation so Abort has a non-null target even before RunBatch runs;
        /// during RunBatch it is the operation being run, and afterwards it stays on the last one
        /// reached, which the closing message and the ShowUI check read.
        /// </summary>
        private SPCopyListOperation m_currentOperation = new SPCopyListOperation();

        private bool m_bSubSiteCopy;

        /// <summary>
        /// Flushed by FlushViewPageTable right after each whole-list copy in RunBatch.
        /// </summary>
        private Hashtable ViewPageTable = new Hashtable();
        private bool m_bIsCopyBlogSite;

        private SPAudienceMapper m_audienceMapper;
        private bool m_bAudMapSourceNodeIs2007 = false;
        private bool m_bAudMapTargetNodeIs2007 = false;

        private SimpleURLCorrector m_urlCorrector;

        private string[] m_userProfilePropertiesToIgnore = { "UserProfile_GUID", "AccountName","PersonalSpace", "UserName", "SID", "ADGuid", "AccountName", "UserName"};
        #endregion

        #region Properties (9)

        public override bool ShowStatusDialog
        {
            get { return true; }
        }

        public override ActionCategory ActionCategory
        {
            get
            {
                return null;
            }
        }

        public override ActionType Type
        {
            get
            {
                return ActionType.Copy;
            }
        }

        public override ActionSettings Settings
        {
            get
            {
                // The getter always returns null and the setter discards its value, so settings
                // assigned to this action are not kept.
                return null;
            }
            set
            {
                // Nothing to do here
            }
        }

        /// <summary>
        /// Returns the live collection, so operations added through this property are the ones
        /// RunBatch will run.
        /// </summary>
        public SPCopyListOperationCollection CopyOperations
        {
            get { return m_operations; }
        }

        public override string MenuText
        {
            get { return "Copy to SharePoint"; }
        }

        public override string Name
        {
            get { return "SharePoint Copy"; }
        }
        #endregion

        #region Methods (16)
        /// <summary>
        /// An empty batch throws instead of returning false, so the exception leaves RunBatch
        /// before BatchStarted is fired; with at least one operation the status becomes Running.
        /// </summary>
        public override bool Initialize()
        {
            if (CopyOperations.Count == 0)
            {
                throw new Exception("No copy operations have been specified");
            }
            m_status = ActionStatusType.Running;
            return true;
        }

        /// <summary>
        /// Called by RunBatch after BatchFinished has been fired, marking the action Finished.
        /// </summary>
        public override void Finalize_()
        {
            m_status = ActionStatusType.Finished;
        }

        public override bool SupportsItemType(System.Type ItemType)
        {
            return true;
        }

        /// <summary>
        /// Sets the abort flag that the copy loops poll through Aborting, then marks the running
        /// operation as None with a cancellation summary; the failure and warning parts are dropped
        /// when zero, so 12 successes, 0 failures and 2 warnings give "Cancelled. Copied 12 items.
        /// 2 warnings.". BatchFinished is fired here immediately rather than waiting for RunBatch
        /// to unwind.
        /// </summary>
        public override void Abort()
        {
            m_bAbortRequested = true;
            if (m_currentOperation != null)
            {
                m_currentOperation.Status = SPCopyListOperation.OperationStatus.None;
                m_currentOperation.StatusMessage = "Cancelled. Copied " + m_iSuccesses + " items. " + (m_iFailures > 0 ? (m_iFailures + " items failed to copy.") : "") + (m_iWarnings > 0 ? (m_iWarnings + " warnings.") : "");
            }
            FireBatchFinished();
        }

        /// <summary>
        /// Order matters: Initialize and the license check must pass before BatchStarted fires, all
        /// statuses are reset before the first copy, and the closing message, Finalize_ and log
        /// close happen only when the loop finishes or halts on error.
        /// </summary>
        public override void RunBatch()
        {
            if (!Initialize())
            {
                FireBatchFinished();
                return;
            }

            if (!MLLicenseProvider.Validate())
            {
                Console.WriteLine("License is invalid");
                FireBatchFinished();
                return;
            }

            FireBatchStarted(true);

            // Every operation is set to None before any runs, so results left from an earlier run
            // are not shown while this batch is in progress.
            for (int index = 0; index < this.CopyOperations.Count; ++index)
            {
                this.m_currentOperation = this.CopyOperations[index];
                this.m_currentOperation.Status = SPCopyListOperation.OperationStatus.None;
            }
            for (int iOperation = 0; iOperation < this.CopyOperations.Count; ++iOperation)
            {
                try
                {
                    // Only these counters restart per operation; the type-specific copied and
                    // failed counters keep totalling for the batch.
                    this.m_iSuccesses = 0;
                    this.m_iListsSuccessful = 0;
                    this.m_iSubSitesSuccessful = 0;
                    this.m_iFailures = 0;
                    this.m_iWarnings = 0;
                    // The log is closed between operations so each operation writes its own file;
                    // for the first operation an already open log is kept.
                    if (this.m_logger.IsOpen && iOperation != 0)
                    {
                        this.m_logger.Close();
                    }
                    this.m_currentOperation = this.CopyOperations[iOperation];
                    if (!this.m_logger.IsOpen)
                    {
                        // The log name is the source node's name with "/" replaced by spaces; for
                        // a list or list view the parent's name is prefixed with a "/" separator,
                        // so a parent named "Sites/HR" and a list "Docs" give "Sites HR/Docs".
                        string sName = this.m_currentOperation.SourceNode.Node.Name;
                        string sLogName = sName.Replace("/", " ");
                        if (this.m_currentOperation.SourceNode.Node.Type == SPNodeType.List || this.m_currentOperation.SourceNode.Node.Type == SPNodeType.ListView)
                        {
                            sName = this.m_currentOperation.SourceNode.Node.ParentNode.Name;
                            sName = sName.Replace("/", " ");
                            sLogName = sName + "/" + sLogName;
                        }
                        this.m_logger.Open(sLogName);
                    }
                    this.m_currentOperation.Status = SPCopyListOperation.OperationStatus.Running;
                    this.m_currentOperation.TimeStarted = DateTime.Now;
                    this.m_currentOperation.LogFile = this.m_logger.LogFilePath;
                    // When the check is disabled, nothing is probed and the
                    // SPExtensionsServiceRunning test below sees whatever state the root site
                    // already holds.
                    if (ViewPointGlobalSettings.bExtensionsServiceCheck)
                    {
                        this.FireActionStarted((Brabefen.Explorer.ILogRecord)null, "Checking for the extensions service..", 0, 1);
                        this.m_currentOperation.SourceNode.Node.RootSite.CheckSPExtensionsService();
                        this.m_currentOperation.DestinationContainer.Node.RootSite.CheckSPExtensionsService();
                    }
                    else
                    {
                        this.FireActionStatus(0, 0, "Info: Extensions service check has been disabled for this operation.");
                    }
                    if (this.LogActions)
                    {
                        ViewPointActionLogHeader.PrintHeader(this.m_logger, this.m_currentOperation.SourceNode.Node, this.m_currentOperation.DestinationContainer.Node);
                    }
                    // Reset per operation, before any copy routine runs, so the upload size in
                    // this operation's summary covers only this operation.
                    this.ResetLogByteCounter();
                    SPNode sourceNode = this.m_currentOperation.SourceNode.Node;
                    if (sourceNode == null)
                    {
                        throw new Exception("Source node does not exist");
                    }
                    SPNode targetNode = this.m_currentOperation.DestinationContainer.Node;
                    if (targetNode == null)
                    {
                        throw new Exception("Target container does not exist");
                    }
                    Console.Write("\n");
                    Console.WriteLine("Operation " + (iOperation + 1) + " of " + this.CopyOperations.Count + ": " + this.m_currentOperation.GetType().ToString());
                    if (this.m_currentOperation is SPCopyUsersOperation)
                        this.FireActionStarted((Brabefen.Explorer.ILogRecord)sourceNode, "Copying Users from: " + sourceNode.Address, 0, 1);
                    else if (this.m_currentOperation is SPCopyAudiencesOperation)
                        this.FireActionStarted((Brabefen.Explorer.ILogRecord)sourceNode, "Copying Audiences from: " + sourceNode.Address, 0, 1);
                    else
                        this.FireActionStarted((Brabefen.Explorer.ILogRecord)sourceNode, "Copying: " + sourceNode.Address, 0, 1);
                    // Only a warning: the operation continues and the copy routines fall back to
                    // SharePoint Web services.
                    if (!targetNode.RootSite.SPExtensionsServiceRunning)
                    {
                        this.FireActionStatus(0, 1, "Warning: The Brabefen SharePoint Extensions service was not detected on the target server. All operations will use SharePoint Web services.");
                    }
                    // The audience map is prepared for every operation type except role
                    // membership, users, audiences, alerts, views and portal listings.
                    if (!(this.m_currentOperation is SPCopyRoleMembershipOperation) && !(this.m_currentOperation is SPCopyUsersOperation) && (!(this.m_currentOperation is SPCopyAudiencesOperation) && !(this.m_currentOperation is SPCopyAlertsOperation)) && (!(this.m_currentOperation is SPCopyViewsOperation) && !(this.m_currentOperation is SPCopyPortalListingsOperation)))
                    {
                        this.InitializeAudienceMap();
                    }
                    // An abort here returns from RunBatch at once, skipping the summary,
                    // Finalize_, the closing message and the log close; Abort has already fired
                    // BatchFinished.
                    if (!this.Aborting())
                    {
                        // MySites operations skip this because CopyMySites calls
                        // InitializeLinkCorrection itself for every personal site it copies.
                        if (!(this.m_currentOperation is SPCopyMySitesOperation))
                        {
                            this.InitializeLinkCorrection();
                            if (this.Aborting())
                                return;
                        }
                        int iCopied = 0;
                        // The type tests run in sequence and the first match wins, so an operation
                        // type that would also satisfy a later test is handled by the earlier
                        // branch. The casts of sourceNode and targetNode throw when the node is
                        // not of the expected type, which the catch below records as a failed
                        // operation. An operation matching no branch copies nothing yet is still
                        // reported as finished.
                        if (this.m_currentOperation is SPCopyRoleMembershipOperation)
                            this.CopyRoleMembership(sourceNode, targetNode, (SPCopyRoleMembershipOperation)this.m_currentOperation);
                        else if (this.m_currentOperation is SPCopyMySitesOperation)
                            this.CopyMySites((SPServer)sourceNode, (SPServer)targetNode);
                        else if (this.m_currentOperation is SPCopySiteCollectionOperation)
                            this.CopySiteCollection((SPWeb)sourceNode, (SPServer)targetNode);
                        else if (this.m_currentOperation is SPCopyNavigationOperation)
                            this.CopyNavigation((SPWeb)sourceNode, (SPWeb)targetNode);
                        else if (this.m_currentOperation is SPCopySiteOperation)
                            this.CopySite((SPWeb)sourceNode, (SPWeb)targetNode);
                        else if (this.m_currentOperation is SPCopyUsersOperation)
                            this.CopyUsers((SPWeb)sourceNode, (SPWeb)targetNode);
                        else if (this.m_currentOperation is SPCopyAudiencesOperation)
                            this.CopyAudiences((SPServer)sourceNode, (SPServer)targetNode);
                        else if (this.m_currentOperation is SPCopyAlertsOperation)
                        {
                            // Alerts are copied list to list or web to web; a web copy recurses
                            // into child webs according to the operation's alert options, and any
                            // other pairing of node types fails the operation.
                            if (sourceNode is SPList && targetNode is SPList)
                                this.CopyAlerts((SPList)sourceNode, (SPList)targetNode, true);
                            else if (sourceNode is SPWeb && targetNode is SPWeb)
                                this.CopyAlerts((SPWeb)sourceNode, (SPWeb)targetNode, this.m_currentOperation.CopyListSettings.AlertOptions.Recursive, true);
                            else
                                throw new ArgumentException("Cannot copy lists: Source is of type " + sourceNode.Type.ToString() + " but target is of type " + targetNode.Type.ToString());
                        }
                        else if (sourceNode is SPList)
                        {
                            // A list source is handled three ways: views into a list, selected
                            // items into a list, or otherwise the whole list into any target
                            // container. Only the item and list copies set iCopied.
                            if (this.m_currentOperation is SPCopyViewsOperation)
                            {
                                if (targetNode is SPList)
                                    this.CopyViews((SPList)sourceNode, (SPList)targetNode);
                                else
                                    throw new ArgumentException("Views may only be copied to a list");
                            }
                            else if (this.m_currentOperation is SPCopySelectedOperation)
                            {
                                if (targetNode is SPList)
                                    iCopied = this.CopySelected((SPList)sourceNode, (SPList)targetNode, (SPCopySelectedOperation)this.m_currentOperation);
                                else
                                    throw new ArgumentException("Items may only be copied to a list");
                            }
                            else
                            {
                                iCopied = this.CopyList((SPList)sourceNode, targetNode);
                                this.FlushViewPageTable();
                            }
                        }
                        else if (this.m_currentOperation is SPCopyWebPartPageOperation)
                        {
                            // A web part page operation copies the page, then the web parts in the
                            // web's "pages" folder.
                            this.CopyWebPartsPage((SPWeb)sourceNode, (SPWeb)targetNode, (SPCopyWebPartPageOperation)this.m_currentOperation);
                            this.CopyWebPartsInPagesFolder((SPWeb)sourceNode, (SPWeb)targetNode, (SPCopyWebPartPageOperation)this.m_currentOperation, "pages");
                        }
                        else if (this.m_currentOperation is SPCopyPortalListingsOperation)
                            this.CopyPortalListing((SPWeb)sourceNode, (SPWeb)targetNode);
                        else if (this.m_currentOperation is SPCopyPagesGalleryOperation)
                            this.CopyPageGallery(sourceNode.ParentSite, targetNode.ParentSite, (SPCopyPagesGalleryOperation)this.m_currentOperation);
                        // The summary counter depends on the operation type: views, portal listing
                        // items, web parts, permissions or alerts, with sites listing subsites
                        // only when CopyChildren is set and every other type reporting items. A
                        // non-zero failure count adds "N items failed to copy." and any warning
                        // adds a generic warning sentence.
                        string sSummary = (!(this.m_currentOperation is SPCopyViewsOperation) ? (!(this.m_currentOperation is SPCopyPortalListingsOperation) ? (!(this.m_currentOperation is SPCopySiteOperation) ? (!(this.m_currentOperation is SPCopyRoleMembershipOperation) ? (!(this.m_currentOperation is SPCopyWebPartPageOperation) ? (this.m_currentOperation is SPCopyAlertsOperation ? "Copied " + this.m_iAlertsCopied + " " + this.Plural("alert", this.m_iAlertsCopied) + ". " : "Copied " + this.m_iSuccesses + " " + this.Plural("item", this.m_iSuccesses) + ". ") : "Copied " + this.m_iWebPartsCopied + " " + this.Plural("web part", this.m_iWebPartsCopied) + ". ") : "Copied " + this.m_iSuccesses + " " + this.Plural("permission", this.m_iSuccesses) + ". ") : "Copied " + (((SPCopySiteOperation)this.m_currentOperation).CopyChildren ? (this.m_iSubSitesSuccessful + " " + this.Plural("subsite", this.m_iSubSitesSuccessful) + ", ") : "") + this.m_iListsSuccessful + " " + this.Plural("list", this.m_iListsSuccessful) + ", and " + this.m_iSuccesses + " " + this.Plural("item", this.m_iSuccesses) + ". ") : "Copied " + this.m_iSuccesses + " " + this.Plural("portal listing item", this.m_iSuccesses) + ". ") : "Copied " + this.m_iViewsCopied + " " + this.Plural("view", this.m_iViewsCopied) + ". ") + (this.m_iFailures > 0 ? (this.m_iFailures.ToString() + " items failed to copy. ") : "") + (this.m_iWarnings > 0 ? "There were warnings. " : "");
                        // The upload size is appended unless its text is exactly "0 Bytes".
                        string sMessage = sSummary + (this.m_sLogByteCountString != "0 Bytes" ? this.m_sLogByteCountString + " Uploaded." : "");
                        // Failures counted inside a routine mark the operation Warning; Error is
                        // only set when an exception escapes to the catch block below.
                        if (this.m_iFailures > 0)
                        {
                            this.m_currentOperation.Status = SPCopyListOperation.OperationStatus.Warning;
                        }
                        else
                        {
                            this.m_currentOperation.Status = SPCopyListOperation.OperationStatus.Finished;
                        }
                        this.m_currentOperation.TimeFinished = DateTime.Now;
                        this.FireActionFinished((ICopyOperation)this.m_currentOperation, sMessage, 0, 0);
                        // iCopied is non-zero only after a list or selected-items copy, so other
                        // operation types add nothing to the batch list total.
                        this.m_iListsCopied = this.m_iListsCopied + iCopied;
                    }
                    else
                        return;
                }
                catch (Exception ex)
                {
                    // Any exception escaping a routine fails the whole operation: a batch failure
                    // counter chosen by operation type is raised, the status becomes Error and the
                    // failure is reported.
                    if (this.m_currentOperation is SPCopyViewsOperation)
                        ++this.m_iViewsFailed;
                    if (this.m_currentOperation is SPCopySiteOperation)
                        ++this.m_iSitesFailed;
                    else if (this.m_currentOperation is SPCopyRoleMembershipOperation)
                        ++this.m_iPermissionsFailed;
                    else if (this.m_currentOperation is SPCopyWebPartPageOperation)
                        ++this.m_iWebPartsFailed;
                    else if (this.m_currentOperation is SPCopyAlertsOperation)
                        ++this.m_iAlertsFailed;
                    else
                        ++this.m_iListsFailed;
                    this.m_currentOperation.Status = SPCopyListOperation.OperationStatus.Error;
                    ++this.m_iFailures;
                    string sError = "Error performing copy: " + ex.Message;                   
                    this.m_currentOperation.TimeFinished = DateTime.Now;
                    this.FireActionFinished((ICopyOperation)this.m_currentOperation, sError, 0, 0);
                    // With HaltOnError the loop stops after this operation, leaving the remaining
                    // operations at None, after an optional error dialog.
                    if (m_currentOperation.CopyListSettings.HaltOnError)
                    {
                        if (this.m_currentOperation.CopyListSettings.ShowUI)
                            this.Show(sError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    }
                }
            }
            // A single operation reports the per-operation counters of the last operation run; for
            // one list operation with 4 lists, 120 items and no failures the message reads
            // "Finished copying.", then "Lists copied successfully: 4", "Items copied
            // successfully: 120" and "No Errors" on separate lines. Views and alerts operations
            // replace everything before the error line with their own count.
            string message = "";
            if (this.CopyOperations.Count == 1)
            {
                message = message + "Finished copying. \r\n" + (this.m_currentOperation is SPCopyMySitesOperation ? "MySites copied successfully: " + this.m_iSiteCollectionsCopied + "\r\n" : "") + (this.m_currentOperation is SPCopySiteOperation ? "Subsites copied successfully: " + this.m_iSubSitesSuccessful + "\r\n" : "") + (this.m_currentOperation != null ? "Lists copied successfully: " + this.m_iListsSuccessful + "\r\n" : "");
                message = this.m_currentOperation is SPCopyRoleMembershipOperation ? message + "Permissions " + "copied successfully: " + this.m_iSuccesses + "\r\n" : message + "Items " + "copied successfully: " + this.m_iSuccesses + "\r\n";
                message = this.m_currentOperation is SPCopyViewsOperation ? "Views copied successfully: " + this.m_iViewsCopied + "\r\n" : message;
                message = this.m_currentOperation is SPCopyAlertsOperation ? "Alerts copied successfully: " + this.m_iAlertsCopied + "\r\n" : message;
                message = message + (this.m_iFailures == 0 ? "No Errors" : "Errors: " + this.m_iFailures);
            }
            else
            {
                // A batch lists a category only when its copied plus failed total is above zero,
                // adding the failure count only when non-zero; message is still empty here, so
                // appending it adds nothing.
                message = message + "Finished batch copy. \r\n\n" + message + (this.m_iSiteCollectionsCopied + this.m_iSitecollectionsFailed > 0 ? "Site collections copied successfully: " + this.m_iSiteCollectionsCopied + (this.m_iSitecollectionsFailed > 0 ? ", Failures: " + this.m_iSitecollectionsFailed : "") + "\r\n" : "");
                message = message + (this.m_iAlertsCopied + this.m_iAlertsFailed > 0 ? "Alerts copied successfully: " + this.m_iAlertsCopied + (this.m_iAlertsFailed > 0 ? ", Failures: " + this.m_iAlertsFailed : "") + "\r\n" : "") + (this.m_iViewsCopied + this.m_iViewsFailed > 0 ? "Views copied successfully: " + this.m_iViewsCopied + (this.m_iViewsFailed > 0 ? ", Failures: " + this.m_iViewsFailed : "") + "\r\n" : "") + (this.m_iListsCopied + this.m_iListsFailed > 0 ? "Lists copied successfully: " + this.m_iListsCopied + (this.m_iListsFailed > 0 ? ", Failures: " + this.m_iListsFailed : "") + "\r\n" : "") + (this.m_iSitesCopied + this.m_iSitesFailed > 0 ? "Sites copied successfully: " + this.m_iSitesCopied + (this.m_iSitesFailed > 0 ? ", Failures: " + this.m_iSitesFailed : "") + "\r\n" : "") + (this.m_iPermissionsCopied + this.m_iPermissionsFailed > 0 ? "Site Permissions copied successfully: " + this.m_iPermissionsCopied + (this.m_iPermissionsFailed > 0 ? ", Failures: " + this.m_iPermissionsFailed : "") + "\r\n" : "") + (this.m_iWebPartsCopied + this.m_iWebPartsFailed > 0 ? "Web parts copied successfully: " + this.m_iWebPartsCopied + (this.m_iWebPartsFailed > 0 ? ", Failures: " + this.m_iWebPartsFailed : "") + "\r\n" : "");
            }
            this.FireBatchFinished();
            this.Finalize_();
            // ShowUI is read from the last operation reached, which after a halt is the failing
            // one.
            if (this.m_currentOperation.CopyListSettings.ShowUI)
                this.Show(message, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.m_logger.Close();
        }
 

        /// <summary>
        /// Called from the copy thread, so when the parent control requires it the call re-enters
        /// itself on the UI thread through Invoke; with no parent control nothing is shown.
        /// </summary>
        private void Show(string sMessage, MessageBoxButtons btn, MessageBoxIcon icon)
        {
            if (this.ParentControl != null)
            {
                if (this.ParentControl.InvokeRequired)
                {
                    this.ParentControl.Invoke(new SPCopyList.ShowDelegate(this.Show), sMessage, btn, icon);
                }
                else
                    MessageBox.Show(this.ParentControl, sMessage, "", btn, icon);
            }
        }

        /// <summary>
        /// Copies role assignments to the target by adding each mapped party to its mapped target
        /// role. If the target inherits permissions it must first break inheritance, which is done
        /// only through the remote service on version 12; otherwise the method throws and RunBatch
        /// records the whole operation as failed.
        /// </summary>
        private void CopyRoleMembership(SPNode sourceNode, SPNode targetNode, SPCopyRoleMembershipOperation operations)
        {
            string sMessage = "";
            string sNodeType = targetNode is SPList ? "list" : "site";
            int iParty = 0;
            int iParties = operations.PartyMap.Count;
            // The SharePoint 2003 portal permissions call is used only when the version does not
            // start with "12", the site is a portal and the target is not the parent site itself;
            // every other case uses the general call.
            XmlNode xml = !targetNode.ParentSite.SharePointVersion.StartsWith("12") && targetNode.ParentSite.IsPortal && (targetNode != targetNode.ParentSite) ? MLPermissionsService.GetSitePermissionsSPS2003(targetNode) : MLPermissionsService.GetSitePermissions(targetNode);
            if (bool.Parse(xml.Attributes["Inherited"].Value))
            {
                this.FireActionStatus(0, 0, "This " + sNodeType + " inherits permissions from its parent.");
                if (targetNode.ParentSite.SharePointVersion.StartsWith("12"))
                {
                    string sResult = null;
                    bool bConnected = false;
                    SiteContext siteContext = targetNode.SiteContext;
                    IMLSharePointService service = MLSharePointServiceProxy.GetService(siteContext.Machine);
                    try
                    {
                        // The bConnected records that TestConnection succeeded, so that a later failure
                        // is reported with its own message instead of as a missing service.
                        service.TestConnection();
                        bConnected = true;
                        sMessage = "Breaking role inheritance";
                        this.FireActionStatus(0, 1, sMessage);
                        string address = "";
                        string guid = "";
                        string listID = "";
                        if (targetNode is SPList)
                        {
                            address = targetNode.ParentWeb.Address;
                            guid = ((SPWeb)targetNode.ParentWeb).ID;
                            listID = ((SPList)targetNode).GUID;
                        }
                        else if (targetNode is SPWeb)
                        {
                            address = targetNode.Address;
                            guid = ((SPWeb)targetNode).ID;
                        }
                        // A list target passes its parent web's address and ID plus its own list
                        // GUID; a web target passes its own address and ID with an empty list ID.
                        sResult = service.BreakRoleInheritance(address, guid, listID, true);
                        // Any result containing "Success" is accepted; anything else is parsed as
                        // XML and its inner text becomes the error message.
                        if (sResult.Contains("Success"))
                        {
                            sMessage = "Role inheritance was successfully broken";
                        }
                        else
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.LoadXml(sResult);
                            string innerText = xmlDocument.InnerText;
                            throw new Exception("Breaking role inheritance was not successful: " + innerText);
                        }
                    }
                    catch (Exception ex)
                    {
                        sMessage = bConnected ? ex.Message : "MLService is not detected. Could not break role inheritance";
                        throw new Exception(sMessage, ex);
                    }
                }
                else
                {
                    throw new Exception("Remote inheritance breaking is only supported on MOSS 2007");
                }
            }
            // With DeleteExisting the existing memberships on the target are cleared before any
            // party is added.
            if (operations.DeleteExisting)
            {
                sMessage = "Deleting old role membership";
                this.FireActionStatus(0, 1, sMessage);
                targetNode.Roles.ClearMembership();
                sMessage = "Deleting old role membership successful";
                this.FireActionStatus(0, 1, sMessage);
            }
            // Mappings are looked up by login name for users and by name for other parties. A
            // target named "Do Not Migrate" skips that mapping, and an out-of-range error with
            // either of the two listed messages stops the remaining mappings for that party; any
            // other exception is counted as a failure and the next party is tried.
            foreach (SPParty key in operations.PartyMap.Keys)
            {
                try
                {
                    if (this.Aborting())
                        return;
                    ++iParty;
                    sMessage = "Copying user roles: " + iParty.ToString() + "/" + iParties.ToString() + " - " + key.Name;
                    this.FireActionStatus(0, 1, sMessage);
                    string Member = key is SPUser ? ((SPUser)key).LoginName : key.Name;
                    foreach (SPRoleMapping spRoleMapping in operations.PartyMap[Member])
                    {
                        try
                        {
                            if (!spRoleMapping.Target.Name.Equals("Do Not Migrate"))
                                spRoleMapping.Target.AddParty(key);
                            else
                                this.FireActionStatus(0, 0, "Party is not to be migrated. Skipping");
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            this.FireActionStatus(0, 0, "Info: " + ex.Message);
                            if (ex.Message.Equals("This user cannot be added.") || ex.Message.Equals("This user is unavailable to be granted permissions"))
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ++this.m_iFailures;
                    string sError = "Error: " + ex.Message;
                    this.FireActionStatus(0, 0, sError);
                }
                ++this.m_iSuccesses;
            }
            ++this.m_iTotalSuccesses;
            ++this.m_iPermissionsCopied;
        }

        /// <summary>
        /// Copies each personal site of the source server as a site collection on the target, then
        /// copies the owner's user profile. A failure on one site is counted and the loop moves on;
        /// an abort returns at once. The operation's SourceNode is overwritten for each site so
        /// CopySiteCollection reads it, and the finally block restores the original.
        /// </summary>
        private void CopyMySites(SPServer sourceServer, SPServer targetContainer)
        {
            SPCopyMySitesOperation currentOperation = (SPCopyMySitesOperation)this.m_currentOperation;
            SPLocation sourceNode = currentOperation.SourceNode;
            try
            {
                // Ensure the target server admin has the proper permissions on the MySites that will be created.
                currentOperation.SiteCollectionCreationSettings.SecondaryOwnerLogin = targetContainer.SiteContext.UserName;
                
                foreach (SPSite spSite in sourceServer.Sites)
                {
                    // Only sites built from the SPSPERS#0 template are treated as MySites; all
                    // other site collections are ignored without a message.
                    if (spSite.SiteTemplate.Name == "SPSPERS#0")
                    {
                        // The owner login is the last URL segment, so a site at
                        // ".../personal/jdoe" gives "jdoe", which is also checked against the
                        // exclusion list.
                        string sOwnerLogin = spSite.Location.URL.Substring(spSite.Location.URL.LastIndexOf('/') + 1);
                        if (!currentOperation.MySitesToExclude.Contains(sOwnerLogin))
                        {
                            // A "/" is prefixed only when Path lacks a trailing one, so Path
                            // "/personal/" gives the URL "jdoe" and a target of the web
                            // application URL plus "/personal/jdoe".
                            currentOperation.SiteCollectionCreationSettings.URL = (currentOperation.SiteCollectionCreationSettings.Path.EndsWith("/") ? "" : "/") + sOwnerLogin;
                            string sTargetUrl = currentOperation.SiteCollectionCreationSettings.WebApplication.URL + currentOperation.SiteCollectionCreationSettings.Path + currentOperation.SiteCollectionCreationSettings.URL;
                            // A MySite whose target address equals its source address is skipped
                            // rather than copied onto itself.
                            if (spSite.Location.URL == sTargetUrl)
                            {
                                FireActionStatus(0, 0, "Skipping MySite for " + sOwnerLogin + ": Destination is the same as the source");
                            }
                            else
                            {
                                // Find the MySite user name
                                string mysiteTitle = targetContainer.ValidateUser(sOwnerLogin);
                                try
                                {
                                    if (this.Aborting())
                                        return;
                                    // An owner not found in the target's user directories only
                                    // raises a warning; the copy continues with a null title.
                                    if (mysiteTitle == null)
                                    {
                                        m_iWarnings++;
                                        this.FireActionStatus(0, 0, "Warning: Could not locate MySite owner in the server's user directories");
                                    }
                                    currentOperation.SourceNode = spSite.Location;

                                    // Setup the new copy parameters
                                    currentOperation.TemplateMappings = new SPTemplateMappingCollection(spSite, (SPSite)targetContainer);
                                    currentOperation.TemplateMappings.LCID = currentOperation.Language.LCID.ToString();
                                    currentOperation.SiteCollectionCreationSettings.Title = mysiteTitle;
                                    currentOperation.SiteCollectionCreationSettings.OwnerLogin = sOwnerLogin;

                                    InitializeLinkCorrection();
                                    this.CopySiteCollection(spSite, targetContainer);

                                    // Access the MySite
                                    string mysiteUrl = currentOperation.SiteCollectionCreationSettings.WebApplication.URL + currentOperation.SiteCollectionCreationSettings.Path + currentOperation.SiteCollectionCreationSettings.URL;
                                    SPSite copiedSite = targetContainer.Sites[mysiteUrl];

                                    // We need to get the login name of the owner in order to copy the user profile
                                    string strUser = "";
                                    // The owner's full login is taken from the first copied-site
                                    // user whose login ends with the owner name; if none matches,
                                    // an empty login is passed to CopyUserProfile.
                                    foreach (SPUser user in copiedSite.Users)
                                    {
                                        if (user.LoginName.EndsWith(sOwnerLogin))
                                        {
                                            strUser = user.LoginName;
                                            break;
                                        }
                                    }

                                    CopyUserProfile(spSite, copiedSite, strUser);
                                 
                                    FireActionStatus(0, 0, "MySite for " + mysiteTitle + " copied successfully");
                                    m_iSuccesses++;
                                    m_iSiteCollectionsCopied++;
                                }
                                catch (Exception ex)
                                {
                                    m_iFailures++;
                                    m_iSitecollectionsFailed++;
                                    FireActionStatus(0, 0, "MySite for " + mysiteTitle + " failed: " + ex.Message);
                                }
                            }
                        }
                        else
                            FireActionStatus(0, 0, "Skipping MySite for " + sOwnerLogin + ": Excluded by configuration");
                    }
                }
            }
            finally
            {
                // Restores the operation's source node whether the loop ends normally, returns on
                // abort or throws.
                currentOperation.SourceNode = sourceNode;
            }
        }
        #endregion
    }
}
