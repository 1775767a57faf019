/*
 * Runs a batch that asks the Brabefen SharePoint Extensions Service on the target library's
 * machine to check in, publish and/or approve the items of one library. The constructor accepts
 * only a library node. Configure shows a dialog that all instances share through a static field,
 * and that dialog's settings object is what each item update uses. RunBatch checks that the
 * service is present, fetches each item's ID and encoded absolute URL, then calls RunAction for
 * each index. RunAction builds an UpdateWorkflow instruction document and sends it to the service,
 * and the success and failure counts feed the final message.
 */
using System;
using System.Windows.Forms;

using Brabefen.SharePoint;
using Brabefen.SharePoint.Service;




namespace Brabefen.ViewPoint.Actions
{
    public class SPUpdateWorkflowAction : Action
    {
        /// <summary>
        /// The library the batch runs against; only the constructor sets it.
        /// </summary>
        SPLibrary m_library;
        /// <summary>
        /// Items fetched by RunBatch. RunAction indexes into this collection, so it must be filled
        /// before RunAction is called.
        /// </summary>
        Brabefen.SharePoint.SPListItemCollection m_listItems;

        /// <summary>
        /// Any node that is not an SPLibrary throws, so every constructed action holds a library.
        /// </summary>
        public SPUpdateWorkflowAction(SPNode target)
        {
            if (target is SPLibrary)
            {
                m_library = (SPLibrary)target;
            }
            else
                throw new Exception("Invalid target: Target node is not a library");

            InitializeLogger();
        }

        public override string ToString()
        {
            return "Publish SharePoint Documents";
        }


        public override string MenuText
        {
            get
            {
                return ToString() + "...";
            }
        }

        public override string Name
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// This property exposes no settings: the getter returns null and assignments are ignored.
        /// The workflow settings are kept on the shared configuration dialog instead.
        /// </summary>
        public override ActionSettings Settings
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public override Brabefen.Action.ActionType Type
        {
            get { return ActionType.UpdateWorkflowStatus; }
        }

        public override bool ShowStatusDialog
        {
            get { return true; }
        }

        #region Private Methods

        public SPLibrary TargetLibrary
        {
            get { return m_library; }
        }

        public override bool Configure()
        {
            // A missing library only produces a warning; the dialog is still shown. Configure
            // returns true only when the dialog closes with OK.
            SPUpdateWorkflowDialog dlg = this.ConfigDialog;
            if (this.TargetLibrary == null)
            {
                MessageBox.Show("No library was selected.","", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            DialogResult results = dlg.ShowDialog();
            if (results != DialogResult.OK)
            { return false; }

            return true;
        }

        public override void RunBatch()
        {
            this.Initialize();

            string error = "";

            this.FireBatchStarted();

            if (LogActions)
                ViewPointActionLogHeader.PrintHeader(m_logger, null, TargetLibrary);

            try
            {
                // The service is checked once per batch, before any items are fetched. A version
                // of "Unknown" is treated as the service being absent, and the outer catch then
                // ends the whole batch.
                SharePoint.Service.IMLSharePointService proxy = SharePoint.Service.MLSharePointServiceProxy.GetService(TargetLibrary.SiteContext.Machine);
                if (proxy.GetServiceVersion() == "Unknown")
                {
                    throw new Exception("The Brabefen SharePoint Extensions Service is not installed on the target machine");
                }

                try
                {
                    // Only the ID and EncodedAbsUrl fields are requested; UpdateDocumentWorkflow
                    // reads EncodedAbsUrl to address each item. If the fetch fails, the exception
                    // is rethrown with its message prefixed.
                    m_listItems = TargetLibrary.FetchItems("", "<FieldRef Name=\"ID\" /><FieldRef Name=\"EncodedAbsUrl\"/>");
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not get list items: " + ex.Message);
                }

                // Once Aborting returns true, the remaining indexes are skipped but the loop still
                // runs to its end, so the summary below is still built.
                for (int i = 0; i < m_listItems.Count; i++)
                {
                    if (!Aborting())
                        RunAction(i);
                }

                // The warning and failure lines are added only when their counters are above zero.
                // For example, 5 successes and 1 failure give "Publishing complete", "Items
                // published: 5" and "Failures: 1" on separate lines.
                m_sMessage = "Publishing complete\nItems published: " + m_iSuccesses;
                m_sMessage = (m_iWarnings > 0) ? m_sMessage += "\nWarnings: " + m_iWarnings : m_sMessage;
                m_sMessage = (m_iFailures > 0) ? m_sMessage += "\nFailures: " + m_iFailures : m_sMessage;

            }
            catch (Exception ex)
            {
                // A batch-level error replaces the summary message and counts as one failure.
                // FireBatchFinished runs in the finally block in either case, and Finalize_ runs
                // after it.
                error = "Error: " + ex.Message;
                this.m_sMessage = error;
                this.FireActionStatus(0, 0, error);
                m_iFailures++;
            }
            finally
            {
                this.FireBatchFinished();
            }

            this.Finalize_();

        }

        /// <summary>
        /// Because this field is static, one dialog and its SPUpdateWorkflowSettings are created on
        /// first use and shared by every instance. Choices made in an earlier configuration carry
        /// into later ones.
        /// </summary>
        private static SPUpdateWorkflowDialog s_configDialog;
        private SPUpdateWorkflowDialog ConfigDialog
        {
            get
            {
                if (s_configDialog == null)
                {
                    s_configDialog = new SPUpdateWorkflowDialog();
                    s_configDialog.Settings = new SPUpdateWorkflowSettings();
                }
                return s_configDialog;
            }
        }        

        public override void RunAction(int iCurrent)
        {
            SPListItem currItem = (SPListItem)m_listItems[iCurrent];

            // The progress text counts from 1: index 0 of 12 items reports "Updating item (1/12)".
            string action = "Updating item (" + (iCurrent + 1) + "/" + m_listItems.Count + ")";

            this.FireActionStarted(currItem, action, iCurrent, m_listItems.Count);

            // An exception for one item is counted as a failure and reported, but not rethrown, so
            // the batch moves on to the next item.
            try
            {
                UpdateDocumentWorkflow(currItem, this.ConfigDialog.Settings);
                this.FireActionFinished(currItem, "Publishing successful", iCurrent, m_listItems.Count);
                m_iSuccesses++;
            }
            catch (Exception ex)
            {
                this.FireActionStatus(0, 0, "Error: " + ex.Message);
                m_iFailures++;
                this.FireActionFinished(currItem, "Publishing failed: " + ex.Message, iCurrent, m_listItems.Count);
            }
        }

        /// <summary>
        /// Reads the item's encoded absolute URL and its parent list, then passes both to the URL
        /// overload.
        /// </summary>
        public static void UpdateDocumentWorkflow(SPListItem spItem, SPUpdateWorkflowSettings settings)
        {
            string spItemURL = spItem["EncodedAbsUrl"].ToString();

            UpdateDocumentWorkflow(spItemURL, spItem.ParentList, settings);
        }

        /// <summary>
        /// The service is checked again on every call to this method, including once for each item
        /// during a batch.
        /// </summary>
        public static void UpdateDocumentWorkflow(string sItemURL, SPList targetList, SPUpdateWorkflowSettings settings)
        {
            SharePoint.Service.IMLSharePointService proxy = SharePoint.Service.MLSharePointServiceProxy.GetService(targetList.SiteContext.Machine);
            if (proxy.GetServiceVersion() == "Unknown")
            {
                throw new Exception("The Brabefen SharePoint Extensions Service is not installed on the target machine");
            }
            
            // Builds an UpdateWorkflow element with a Checkin, Publish or Approve child only for
            // each option that is enabled. With only Publish enabled and the comment "a<b", the
            // result is <UpdateWorkflow><Publish>a&lt;b</Publish></UpdateWorkflow>.
            string extraInfo = "<UpdateWorkflow>";

            // Comments are XML-escaped before they are inserted into the instruction document.
            extraInfo += (settings.CheckIn) ? "<Checkin>" + System.Security.SecurityElement.Escape(settings.CheckInComment) + "</Checkin>" : "";
            extraInfo += (settings.Publish) ? "<Publish>" + System.Security.SecurityElement.Escape(settings.PublishComment) + "</Publish>" : "";
            extraInfo += (settings.Approve) ? "<Approve>" + System.Security.SecurityElement.Escape(settings.ApproveComment) + "</Approve>" : "";

            extraInfo += "</UpdateWorkflow>";

            proxy.UpdateWorkflowStatus(sItemURL, null, sItemURL, extraInfo);
        }

#endregion

    }
}
