/*
 * Converts chosen columns of a SharePoint list into lookup or person columns and carries mapped
 * values into them. Configure fetches the list, shows SPChangeColumnsDialog and keeps the change
 * sets it returns; RunBatch must come after it, since it does nothing without change sets. For
 * each change set RunBatch backs the column up into a uniquely named temporary column, verifies
 * the copy, deletes the original, adds the new column under the same internal name, fills it from
 * the mapping entries and then deletes the backup. Versioning is switched off for the run and
 * switched back on in a finally block. A failed step calls AbortOperation, which rebuilds the
 * original column from the backup.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using Brabefen;
using Brabefen.SharePoint;
using Brabefen.ViewPoint;
using Brabefen.ViewPoint.Actions;
using Brabefen.Licensing;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// A list action that is bound to one list when it is constructed. Its state is the target
    /// list, the change sets collected by Configure and a flag that hides the status dialog once a
    /// batch has finished.
    /// </summary>
    public class SPChangeColumnsAction : ViewPointAction
    {
        /// <summary>
        /// Stays null when the constructor receives a node that is not an SPList. Configure and
        /// RunBatch use it through TargetList and do not check it for null.
        /// </summary>
        private SPList m_list = null;
        /// <summary>
        /// One SPFieldChangesCollection per column to convert. Each holds the source and target
        /// column labels, the mapping type and the per-item SPFieldChanges entries.
        /// </summary>
        private List<SPFieldChangesCollection> m_fieldChanges = null;
        /// <summary>
        /// Starts true and is set to false in RunBatch just before FireBatchFinished, so
        /// ShowStatusDialog reports false once the batch is done.
        /// </summary>
        private bool m_bShowStatusDialog = true;

        //* DELEGATES *//
        private delegate DialogResult ShowDelegate(string sMessage, MessageBoxButtons btn, MessageBoxIcon icon);

        //* STRUCTORS & OVERRIDES *//
        public SPChangeColumnsAction(SPNode target)
        {
            // The log directory sits under the application data path. m_logger is used later for
            // the log header, is closed after the batch and gives the file that can be opened from
            // the results dialog.
            this.InitializeLogger(ApplicationData.Path + "logs");
            // Any other node type is ignored and leaves the action without a target list.
            if (target is SPList)
                m_list = (SPList)target;
        }
        /// <summary>
        /// Shows a notice for a Partner license and returns at once without validating. For any
        /// other license type it calls Validate, and on failure it writes to the console and raises
        /// the batch-finished event.
        /// </summary>
        protected void CheckLicense()
        {
            // The license type is compared as an exact, case-sensitive string.
            if (MLLicenseProvider.LicenseType == "Partner")
            {
                MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@softwarevendor.example.", "Partner License Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Validation is reached only for non-Partner license types, because the Partner branch
            // returns before it.
            if (!MLLicenseProvider.Validate())
            {
                System.Console.WriteLine("License is invalid");
                // Raises the finished event without a matching started event, then returns
                // normally to the caller.
                FireBatchFinished();
                return;
            }
        }

        //* PROPERTIES *//
        public SPList TargetList{ get { return m_list; } }
        /// <summary>
        /// Configure sets this from the dialog result. RunBatch treats null or an empty list as
        /// having nothing to do.
        /// </summary>
        public List<SPFieldChangesCollection> FieldChanges
        {
            get { return m_fieldChanges; }
            set { m_fieldChanges = value; }
        }
        /// <summary>
        /// Registers the action under the Export category, even though it changes the list in
        /// place.
        /// </summary>
        public override ActionType Type { get { return ActionType.Export; } }
        public override string MenuText { get { return "Change Column Data..."; } }        
        public override ActionSettings Settings
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { }
        }
        public override string Name { get { return "Change Columns"; } }
        /// <summary>
        /// Returns the instance flag, so its value depends on whether RunBatch has already reached
        /// its end.
        /// </summary>
        public override bool ShowStatusDialog { get { return m_bShowStatusDialog; } }

        //* FUNCTIONS *//
        public override bool Initialize()
        {
            return base.Initialize();
        }
        /// <summary>
        /// Returns true only when the user confirms the dialog with at least one change set, which
        /// then becomes FieldChanges. A cancelled or empty dialog leaves FieldChanges as it was and
        /// returns false.
        /// </summary>
        public override bool Configure()
        {
			// Attempt to Fetch Children
			try
			{
				// Loads the list's children so the dialog has current data. A failure is only
				// reported, and the dialog still opens with whatever the list already holds.
				TargetList.FetchChildren();
			}
            catch (Exception exc)
            {
                MessageBox.Show("Failed to fetch list data: " + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The dialog gets both the field collection and the list itself, and its FieldChanges
            // is read only after ShowDialog returns.
            SPChangeColumnsDialog fieldsDialog = new SPChangeColumnsDialog();
            fieldsDialog.Columns = TargetList.Fields;
            fieldsDialog.SourceList = TargetList;
            DialogResult result = fieldsDialog.ShowDialog();

            // Cancelled, null and empty results are all treated the same way: nothing is stored
            // and the action is not configured.
            if (result != DialogResult.OK || fieldsDialog.FieldChanges == null || fieldsDialog.FieldChanges.Count == 0)
                return false;

            FieldChanges = fieldsDialog.FieldChanges;

            return true;
        }
        /// <summary>
        /// The order of steps for each change set matters. The backup must exist and be verified
        /// before the source column is deleted, because AbortOperation restores the source only
        /// from that backup. Failures inside a change set add to iNumFailures and move on to the
        /// next one, while exceptions from AbortOperation itself reach the outer catch and add to
        /// iNumErrors. A results dialog is shown at the end.
        /// </summary>
        public override void RunBatch()
        {
            // Returns before the batch-started event is raised, so no events fire when there are
            // no change sets.
            if (FieldChanges == null || FieldChanges.Count == 0)
                return;

            this.FireBatchStarted();

            // The header uses the parent web of the first change set's list, even though later
            // steps act on each change set's own SourceList.
            if (this.LogActions)
                ViewPointActionLogHeader.PrintHeader(m_logger, null, FieldChanges[0].SourceList.ParentWeb);

            // Success counts converted columns, failures count conversions that were rolled back,
            // leftovers count backup columns that could not be deleted after a success, and errors
            // count change sets whose rollback or other step threw.
            int iNumSuccess = 0, iNumFailures = 0, iNumLeftovers = 0, iNumErrors = 0;
            // Declared outside the try so the finally block and the final message can both see
            // whether versioning still has to be restored.
            bool bVersioningDisabled = false;
            try
            {
                bool bFailedToDisableVersioning = false;
                // Only lists that currently have versioning on are touched, so the finally block
                // never switches versioning on for a list that had it off.
                if (TargetList.Properties.EnableVersioning)
                {
                    // Set to true before the attempt, so an exception in the block below leaves it
                    // true and the whole batch is skipped.
                    bFailedToDisableVersioning = true;
                    try
                    {
                        // A modified clone of the properties is applied through SetListProperties,
                        // so only EnableVersioning changes.
                        ListProperties props = TargetList.Properties.Clone();
                        props.EnableVersioning = false;
                        TargetList.SetListProperties(props);
                        bVersioningDisabled = true;
                        bFailedToDisableVersioning = false;
                    }
                    catch (Exception exc)
                    {
                        this.FireActionStatus(0, 0, "Error: Failed to disable versioning on list: " + exc.Message);
                        this.FireActionStatus(0, 0, "Operation aborted to avoid creating new versions on list");
                    }
                }

                // When versioning could not be switched off, no change set is processed and every
                // counter stays at zero.
                if (bFailedToDisableVersioning == false)
                {
                    // Each change set is handled on its own. A continue or a caught exception
                    // moves on to the next set, and the finally still runs after the last one.
                    foreach (SPFieldChangesCollection fieldChanges in FieldChanges)
                    {
                        try
                        {
                            // Any MappingType other than "Lookup" is treated as a conversion to a
                            // person column, both here and when the new column is built.
                            this.FireActionStatus(0, 0, "Converting '" + fieldChanges.SourceColumn + "' to a " + (fieldChanges.MappingType == "Lookup" ? "lookup column" : "people picker column"));

                            // Get the source column
                            int iStart = fieldChanges.SourceColumn.LastIndexOf("(");
                            // Takes the text inside the last pair of parentheses, so the label
                            // must end with "(internalname)". For "Assigned To (AssignedTo)"
                            // LastIndexOf gives 12 and the length is 24, so Substring(13, 10)
                            // returns "AssignedTo".
                            string sColumnName = fieldChanges.SourceColumn.Substring(iStart + 1, fieldChanges.SourceColumn.Length - iStart - 2);
                            // Looks the column up by its internal name in the list's field
                            // collection, cast to PropertyDescriptorCollection.
                            SPPropertyDescriptor sourceColumn = (SPPropertyDescriptor)((PropertyDescriptorCollection)fieldChanges.SourceList.Fields)[sColumnName];
                            if (sourceColumn == null)
                                throw new Exception("Failed to locate source column");

                            // Backup the data in the source column into a temporary column
                            this.FireActionStatus(0, 0, "Backing up data in '" + fieldChanges.SourceColumn + "' to a temporary column");
                            // BackupColumn returns null after reporting and cleaning up its own
                            // failure, so in that case the change set only counts as a failure.
                            SPPropertyDescriptor tempColumn = this.BackupColumn(fieldChanges.SourceList, sourceColumn);
                            if (tempColumn == null)
                            {
                                iNumFailures++;
                                continue;
                            }
                            
                            // Verify that the data in the temporary column is accurate
                            this.FireActionStatus(0, 0, "Verifying that data in temporary column is correct");
                            // Runs before anything destructive. A mismatch removes only the
                            // temporary column, because the source column still exists.
                            if (VerifyColumnEquivelance(fieldChanges.SourceList, sourceColumn, tempColumn) == false)
                            {
                                this.FireActionStatus(0, 0, "ERROR: Data in temporary column is inaccurate. Aborting operation");
                                AbortOperation(fieldChanges.SourceList, sourceColumn, tempColumn, null, false);
                                iNumFailures++;
                                continue;
                            }

                            // Create the new column
                            SPPropertyDescriptor newColumn = null;
                            // Both branches serialise the source column's schema to read its
                            // Required attribute, then build a new field definition that reuses
                            // the source's internal name and escaped display name.
                            if (fieldChanges.MappingType == "Lookup")
                            {
                                // Get the column name
                                iStart = fieldChanges.TargetColumn.LastIndexOf("(");
                                // Same parenthesis extraction as for the source column, giving the
                                // name of the field the lookup shows in the target list.
                                string sShowField = fieldChanges.TargetColumn.Substring(iStart + 1, fieldChanges.TargetColumn.Length - iStart - 2);

                                string sXml = null;
                                StringBuilder theEntireString = new StringBuilder(512);
                                XmlTextWriter theWriter = new XmlTextWriter(new StringWriter(theEntireString));
                                // The source column writes its schema into the StringBuilder,
                                // which is then parsed so the first node's attributes can be read.
                                sourceColumn.ToXml(theWriter);
                                sXml = theEntireString.ToString();
                                XmlDocument temporaryDoc = new XmlDocument();
                                temporaryDoc.LoadXml(sXml);
                                
                                XmlNodeList SelectedNodesList = temporaryDoc.ChildNodes;
                                XmlNode desiredFirstNode = (XmlNode)SelectedNodesList[0];
                                // Attributes["Required"] returns null when the schema has no
                                // Required attribute, and that choice picks which definition is
                                // built below.
                                XmlNode requiredNode = desiredFirstNode.Attributes["Required"];

                                string newColumnXmlDef = "";
                                // The Required value is copied as it is, so the new column keeps
                                // the source's required setting. Without the attribute, the
                                // definition leaves the setting out.
                                if (requiredNode != null)
                                {
                                    // Name and StaticName both equal the source's internal name.
                                    // That works only because the source column is deleted before
                                    // this definition is added.
                                    newColumnXmlDef
                                    = "<Field Type=\"Lookup\" List=\""
                                    + fieldChanges.TargetLookupList.GUID
                                    + "\" ShowField=\""
                                    + sShowField
                                    + "\" DisplayName=\""
                                    + System.Security.SecurityElement.Escape(sourceColumn.SPField.DisplayName)
                                    + "\" Direction=\"None\" Name=\""
                                    + sourceColumn.SPField.Name
                                    + "\" RowOrdinal=\"0\" StaticName=\""
                                    + sourceColumn.SPField.Name
                                    + "\" SourceID=\""
                                    + fieldChanges.SourceList.GUID
                                    + "\" Required=\""
                                    + requiredNode.Value
                                    + "\" />";
                                }
                                else
                                {
                                    newColumnXmlDef
                                    = "<Field Type=\"Lookup\" List=\""
                                    + fieldChanges.TargetLookupList.GUID
                                    + "\" ShowField=\""
                                    + sShowField
                                    + "\" DisplayName=\""
                                    + System.Security.SecurityElement.Escape(sourceColumn.SPField.DisplayName)
                                    + "\" Direction=\"None\" Name=\""
                                    + sourceColumn.SPField.Name
                                    + "\" RowOrdinal=\"0\" StaticName=\""
                                    + sourceColumn.SPField.Name
                                    + "\" SourceID=\""
                                    + fieldChanges.SourceList.GUID
                                    + "\" />";
                                }
                                // Only the descriptor is built here. It is added to the list
                                // later, after the source column has been removed.
                                newColumn = new SPPropertyDescriptor(newColumnXmlDef);
                            }
                            else
                            {
                                // Person column branch, built the same way as the lookup branch
                                // but pointing at the site's UserInfo list and showing ImnName.
                                string sXml = null;
                                StringBuilder theEntireString = new StringBuilder(512);
                                XmlTextWriter theWriter = new XmlTextWriter(new StringWriter(theEntireString));
                                sourceColumn.ToXml(theWriter);
                                sXml = theEntireString.ToString();
                                XmlDocument temporaryDoc = new XmlDocument();
                                temporaryDoc.LoadXml(sXml);
                                
                                XmlNodeList SelectedNodesList = temporaryDoc.ChildNodes;
                                XmlNode desiredFirstNode = (XmlNode)SelectedNodesList[0];
                                XmlNode requiredNode = desiredFirstNode.Attributes["Required"];

                                string newColumnXmlDef = "";
                                if (requiredNode != null)
                                {
                                    // A User field that accepts people and groups. It carries no
                                    // target list GUID, unlike the lookup definition.
                                    newColumnXmlDef
                                    = "<Field Type=\"User\" List=\"UserInfo\" UserSelectionMode=\"PeopleAndGroups\" ShowField=\"ImnName\" DisplayName=\""
                                    + System.Security.SecurityElement.Escape(sourceColumn.SPField.DisplayName)
                                    + "\" Direction=\"None\" Name=\""
                                    + sourceColumn.SPField.Name
                                    + "\" RowOrdinal=\"0\" StaticName=\""
                                    + sourceColumn.SPField.Name
                                    + "\" SourceID=\""
                                    + fieldChanges.SourceList.GUID
                                    + "\" Required=\""
                                    + requiredNode.Value
                                    + "\" />";
                                }
                                else
                                {
                                    newColumnXmlDef
                                    = "<Field Type=\"User\" List=\"UserInfo\" UserSelectionMode=\"PeopleAndGroups\" ShowField=\"ImnName\" DisplayName=\""
                                    + System.Security.SecurityElement.Escape(sourceColumn.SPField.DisplayName)
                                    + "\" Direction=\"None\" Name=\""
                                    + sourceColumn.SPField.Name
                                    + "\" RowOrdinal=\"0\" StaticName=\""
                                    + sourceColumn.SPField.Name
                                    + "\" SourceID=\""
                                    + fieldChanges.SourceList.GUID
                                    + "\" />";
                                }
                                newColumn = new SPPropertyDescriptor(newColumnXmlDef);
                            }

                            // Delete the source column
                            try
                            {
                                this.FireActionStatus(0, 0, "Deleting source column");
                                // Deleting first frees the internal name that the new column
                                // reuses.
                                fieldChanges.SourceList.Fields.Remove(sourceColumn);
                                fieldChanges.SourceList.Fields.CommitChanges();
                            }
                            catch (Exception exc)
                            {
                                this.FireActionStatus(0, 0, "ERROR: Failed to delete source column: " + exc.Message);
                                // Passes false because the delete failed, so only the temporary
                                // column is removed. If AbortOperation throws, the outer catch
                                // counts an error instead of a failure.
                                AbortOperation(fieldChanges.SourceList, sourceColumn, tempColumn, null, false);
                                iNumFailures++;
                                continue;
                            }

                            // Create the new column
                            try
                            {
                                this.FireActionStatus(0, 0, "Creating new column");
                                // The new column is added under the source column's internal name.
                                fieldChanges.SourceList.Fields.Add(newColumn);
                                fieldChanges.SourceList.Fields.CommitChanges();
                            }
                            catch (Exception exc)
                            {
                                this.FireActionStatus(0, 0, "ERROR: Faield to create new column: " + exc.Message);
                                // Passes true so AbortOperation re-adds the source column and
                                // copies the backup into it. newColumn is passed as null because
                                // the add did not succeed.
                                AbortOperation(fieldChanges.SourceList, sourceColumn, tempColumn, null, true);
                                iNumFailures++;
                                continue;
                            }

                            // Fill the new column with the mapped data
                            this.FireActionStatus(0, 0, "Populating new column with mapped data");
                            // Set when an item fails, so that after the item loop the change set
                            // can skip the success count and the cleanup of the backup.
                            bool bAbortConversion = false;
                            // Takes items from the list and from every subfolder, collected before
                            // any change is made.
                            foreach (SPListItem item in GetAllItems(fieldChanges.SourceList))
                            {
                                try
                                {
                                    // Reports progress for every item, including items that have
                                    // no mapping entry.
                                    this.FireActionStatus(0, 0, "Adding mapped data to '" + newColumn.Name + "' for item with ID " + item.ID);

                                    // Linear search over the change set's mapping entries, and the
                                    // first entry whose SourceID equals the item ID wins. The
                                    // value is built as "TargetID;#MappingTo", for example 4 and
                                    // "Sales" give "4;#Sales".
                                    foreach (SPFieldChanges fieldChange in fieldChanges)
                                    {
                                        if (fieldChange.SourceID == item.ID)
                                        {
                                            object data = fieldChange.TargetID + ";#" + fieldChange.MappingTo;
                                            item.Properties[newColumn.Name].SetValue(data);
                                            break;
                                        }
                                    }

                                    // Commits every item, including items for which no mapping
                                    // entry matched and nothing was set.
                                    item.CommitChanges();
                                }
                                catch (Exception exc)
                                {
                                    this.FireActionStatus(0, 0, "Error: Failed to set mapped data: " + exc.Message);
                                    // Passes newColumn so AbortOperation removes it before
                                    // re-creating the source column. Items already written are
                                    // discarded together with the column.
                                    AbortOperation(fieldChanges.SourceList, sourceColumn, tempColumn, newColumn, true);
                                    iNumFailures++;
                                    bAbortConversion = true;
                                    break;
                                }
                            }

                            // Skips both the success count and the deletion of the temporary
                            // column, which AbortOperation has already handled.
                            if (bAbortConversion)
                                continue;

                            // Counted before the backup is deleted, so a backup that cannot be
                            // deleted still leaves the conversion counted as a success, plus one
                            // leftover.
                            iNumSuccess++;

                            // Delete the temporary column
                            try
                            {
                                this.FireActionStatus(0, 0, "Deleting temporary column");
                                // Failing here does not undo the conversion. The backup stays in
                                // the list and is reported as a leftover.
                                fieldChanges.SourceList.Fields.Remove(tempColumn);
                                fieldChanges.SourceList.Fields.CommitChanges();
                            }
                            catch (Exception exc)
                            {
                                this.FireActionStatus(0, 0, "Warning: Failed to delete temporary column: " + exc.Message);
                                iNumLeftovers++;
                            }
                        }
                        catch (Exception exc)
                        {
                            // Catches exceptions thrown outside the guarded steps, including ones
                            // from AbortOperation. The list may then be left between its old and
                            // new state, which the final message reports as a bad state.
                            this.FireActionStatus(0, 0, "ERROR: " + exc.Message);
                            iNumErrors++;
                        }
                    }

                }
            }
            finally
            {
                // Runs even if the loop throws, but only when this run was the one that switched
                // versioning off.
                if (bVersioningDisabled)
                {
                    try
                    {
                        ListProperties props = TargetList.Properties.Clone();
                        props.EnableVersioning = true;
                        TargetList.SetListProperties(props);
                        // Cleared only on success, so a failure here leaves the flag true and the
                        // results message adds a warning.
                        bVersioningDisabled = false;
                    }
                    catch (Exception exc)
                    {
                        this.FireActionStatus(0, 0, "ERROR: Failed to re-enable versioning: " + exc.Message);
                    }
                }
            }

            // Cleared before FireBatchFinished, so anything that reads ShowStatusDialog while
            // handling that event sees false.
            m_bShowStatusDialog = false;
            this.FireBatchFinished();
            
            // The logger is closed before the results dialog, so the log file is complete by the
            // time it may be opened.
            if (m_logger != null)
                m_logger.Close();

            // The error icon is chosen by failures alone. Errors and the versioning warning change
            // only the text.
            MessageBoxIcon icon = (iNumFailures > 0) ? MessageBoxIcon.Error : MessageBoxIcon.Information;
            // For example, 2 successes, 1 failure and 0 leftovers give "Columns Converted
            // Successfully: 2", "Failed Conversions: 1" and "Remaining Temporary Columns: 0" on
            // separate lines.
            string sMessage = "Results:\n\nColumns Converted Successfully: " + iNumSuccess + "\nFailed Conversions: " + iNumFailures + "\nRemaining Temporary Columns: " + iNumLeftovers;
            if (iNumErrors > 0)
                sMessage += "\n\nWARNING! " + iNumErrors + " columns were left in a bad state.";

            if (bVersioningDisabled)
                sMessage += "\n\nWARNING! Versioning could not be re-enabled after the operation.";
            
            // Show returns OK when there is no parent control, so in that case the log is never
            // opened.
            DialogResult result = this.Show(sMessage + "\n\nWould you like to view the log file?", MessageBoxButtons.YesNo, icon);
            if(result == DialogResult.Yes)
            {
                // UseShellExecute opens the log path with whatever program the shell associates
                // with that file type.
                Process process = new Process();
                process.StartInfo.FileName              = m_logger.LogFilePath;
                process.StartInfo.UseShellExecute       = true;
                process.Start();
            }			
        }
        /// <summary>
        /// Flattens the list and all nested folders into one list, depth first, with each level's
        /// own items before its subfolders. Every folder is cast to SPList.
        /// </summary>
        private List<SPListItem> GetAllItems(SPList list)
        {
            List<SPListItem> items = new List<SPListItem>();
            foreach (SPListItem item in list.ListItems)
                items.Add(item);
            foreach (IFolder folder in list.SubFolders)
                items.AddRange(GetAllItems((SPList)folder));
            return items;
        }
        /// <summary>
        /// Clones the column under a new internal name that no field in the list uses, adds the
        /// clone to the list, copies every item's value into it and returns the column as the list
        /// now holds it. On failure it reports the error, removes the partly built column if it can
        /// find it, and returns null.
        /// </summary>
        private SPPropertyDescriptor BackupColumn(SPList list, SPPropertyDescriptor column)
        {
            string sNewName = null;

            try
            {
                // Copying the source column into a new column
                SPPropertyDescriptor newColumn = column.Clone();
                // Every backup name starts with the prefix followed by the source's internal name,
                // and the loop below then adjusts it until it is unique.
                newColumn.SPField.Name = "ml_temp_" + column.SPField.Name;

                // Make sure the new name is unique
                int iInc = -1;
                sNewName = newColumn.SPField.Name;
                bool bUnique;
                // Each pass compares the candidate, ignoring case, against every field in the list
                // and changes it on each clash. The loop stops only after a full pass with no
                // clash.
                do
                {
                    bUnique = true;
                    foreach (SPPropertyDescriptor prop in (PropertyDescriptorCollection)list.Fields)
                    {
                        if (prop.SPField.Name.ToLower() == sNewName.ToLower())
                        {
                            if (iInc > 0)
                            {
                                iInc++;
                                sNewName += iInc.ToString();
                            }
                            else
                            {
                                sNewName = sNewName.Substring(0, sNewName.Length - iInc.ToString().Length);
                                iInc++;
                                sNewName += iInc;
                            }

                            bUnique = false;
                        }
                    }
                }
                while (bUnique == false);

                // The unique name is written into the clone's field, and " (Temporary Backup)" is
                // added to the display name so the backup column can be told apart in the list.
                newColumn.SPField.Name = sNewName;
                newColumn.SPField.DisplayName += " (Temporary Backup)";

                // Also stores sNewName in the clone's non-public instance field m_sfieldName
                // through reflection. If GetField finds no such field it returns null, and the
                // SetValue call then throws into the catch below.
                FieldInfo fi = newColumn.GetType().GetField("m_sfieldName", BindingFlags.Instance | BindingFlags.NonPublic);
                fi.SetValue(newColumn, sNewName);

                // Attempt to create the new column
                this.FireActionStatus(0, 0, "Creating temporary column: " + sNewName);
                // The column is committed before any data is copied, so a failed copy leaves a
                // column that the catch has to remove.
                list.Fields.Add(newColumn);
                list.Fields.CommitChanges();

                // Find the newly created column
                if(((PropertyDescriptorCollection)list.Fields)[sNewName] == null)
                    throw new Exception("Cannot find temporary column");

                SPPropertyDescriptor tempColumn = (SPPropertyDescriptor)(((PropertyDescriptorCollection)list.Fields)[sNewName]);

                // Go through each list item and fill in the data
                this.FireActionStatus(0, 0, "Copying data from source column into temporary column");
                // CopyItemValues throws on the first item it cannot copy, which sends control to
                // the catch and removes the backup.
                this.CopyItemValues(list, column, tempColumn);

                // Looks the column up again by its own Name after the copy, instead of returning
                // the descriptor that was fetched before the items were written.
                return (SPPropertyDescriptor)((PropertyDescriptorCollection)list.Fields)[tempColumn.Name];
            }
            catch (Exception exc)
            {
                // Try deleting the temporary column
                this.FireActionStatus(0, 0, "ERROR: Failed to create temporary column: " + exc.Message);
                // When sNewName is still null, the failure happened before naming and there is
                // nothing to remove. If the column is found, AbortOperation is called with false
                // so only the backup is deleted, and an exception from it leaves this method.
                SPPropertyDescriptor tempColumn = (SPPropertyDescriptor)((sNewName == null) ? null : ((PropertyDescriptorCollection)list.Fields)[sNewName]);
                if(tempColumn != null)
                    AbortOperation(list, column, tempColumn, null, false);

                return null;
            }
        }
        /// <summary>
        /// Writes each item's source value into the target column and commits item by item, then
        /// repeats for every subfolder. The first failing item stops the whole copy with an
        /// exception that names the item ID, and items already committed keep their new values.
        /// </summary>
        private void CopyItemValues(SPList list, SPPropertyDescriptor sourceField, SPPropertyDescriptor targetField)
        {
            int iItem = 0;
            foreach (SPListItem item in list.ListItems)
            {
                try
                {
                    iItem++;
                    // Progress counts only this folder level, so the numbers start again at 1 in
                    // each subfolder.
                    this.FireActionStatus(iItem, list.ListItems.Count, "Copying data from '" + sourceField.Name + "' to '" + targetField.Name + "' (" + iItem + "/" + list.ListItems.Count + ")");

                    object itemData = null;
                    // Items with no source value are skipped, and their target value is left as it
                    // was.
                    if (item[sourceField.Name] == null)
                        continue;

                    // Work with the data
                    if(sourceField.SPField.IsUserField == true)
                    {
                        // The raw ID value is split on ';', each trimmed piece must equal the ID
                        // of a user of the parent site, and the matches are joined with ";#". For
                        // users 5 and 9 the result is "5;#login5;#9;#login9", where login stands
                        // for each user's LoginName.
                        string sUserString = item.Properties[sourceField.Name].GetValue(SPValueType.IDRaw).ToString();
                        string[] userIDs = sUserString.Split(';');
                        string sUserStrings = "";
                        foreach (string sID in userIDs)
                        {
                            string sUser = sID.Trim();
                            string sNewUser = null;
                            foreach (SPUser user in list.ParentSite.Users)
                            {
                                if (user.ID == sUser)
                                {
                                    sNewUser = user.ID + ";#" + user.LoginName;
                                    break;
                                }
                            }
                            // A single ID that matches no site user fails the whole item, and with
                            // it the rest of the copy.
                            if (sNewUser != null)
                                sUserStrings += ((sUserStrings.Length > 0 ? ";#" : "") + sNewUser);
                            else
                                throw new Exception("User '" + item[sourceField.Name].ToString() + "' could not be found in this site");
                        }
                        itemData = sUserStrings;
                    }
                    else if (sourceField.SPType == "Lookup" || sourceField.SPType == "LookupMulti")
                    {
                        // Lookup values go into a Text target as their text form. For other target
                        // types the parser's default form is used.
                        if (targetField.SPType == "Text")
                            itemData = SPPropertyDescriptor.ParseValue(sourceField.SPField, item[sourceField.Name], SPValueType.Text);
                        else
                            itemData = SPPropertyDescriptor.ParseValue(sourceField.SPField, item[sourceField.Name]);
                    }
                    else
                    {
                        itemData = SPPropertyDescriptor.ParseValue(sourceField.SPField, item[sourceField.Name]);
                    }

                    // Set the new data
                    item.Properties[targetField.Name].SetValue(itemData);
                    // Each item is committed on its own, so there is no batch to roll back when a
                    // later item fails.
                    item.CommitChanges();
                }
                catch (Exception exc)
                {
                    // Wraps the original message with the item ID, so the caller sees which item
                    // stopped the copy.
                    throw new Exception("Could not copy data in item with ID '" + item.ID + "': " + exc.Message);
                }
            }

            // Passthrough
            foreach (IFolder folder in list.SubFolders)
            {
                // Each subfolder is cast to SPList and copied with the same two columns,
                // recursively.
                SPList subFolder = (SPList)folder;
                this.FireActionStatus(0, 0, "Copying data in sub folder: " + subFolder.Name);
                this.CopyItemValues(subFolder, sourceField, targetField);
            }
        }
        /// <summary>
        /// Compares two columns item by item and reports every mismatched item at this level. It
        /// then recurses into subfolders but stops at the first subfolder that fails, and returns
        /// true only when no mismatch was found.
        /// </summary>
        private bool VerifyColumnEquivelance(SPList list, SPPropertyDescriptor columnOne, SPPropertyDescriptor columnTwo)
        {
            bool bFailed = false;
            foreach (SPListItem item in list.ListItems)
            {
                bool bCheckData = false;
                // A value in only one of the two columns is a mismatch at once. When both are
                // null, the item matches.
                if (item[columnOne.Name] == null)
                {
                    if (item[columnTwo.Name] != null)
                        bCheckData = true;
                }
                else if (item[columnTwo.Name] == null)
                    bCheckData = true;

                // Reached only when both values are present. The values count as different only if
                // they are neither the same object nor equal as strings.
                if (bCheckData == false && item[columnOne.Name] != item[columnTwo.Name] && item[columnOne.Name].ToString() != item[columnTwo.Name].ToString())
                {
                    // Check if the column is a user column (doesn't work when comparing the item values
                    if (columnOne.SPField.IsUserField == true)
                    {
                        // For person columns the values are compared as raw ID strings, because
                        // the plain item values are not enough to compare them.
                        string sOne = item.Properties[columnOne.Name].GetValue(SPValueType.IDRaw).ToString();
                        string sTwo = item.Properties[columnTwo.Name].GetValue(SPValueType.IDRaw).ToString();
                        if (sOne != sTwo)
                            bCheckData = true;
                    }
                    else
                        bCheckData = true;
                }

                // Reports and records the mismatch but keeps checking the rest of the items, so
                // every mismatched ID at this level is logged.
                if (bCheckData == true)
                {
                    this.FireActionStatus(0, 0, "The data in the temporary column for item with ID " + item.ID + " did not match the source column");
                    bFailed = true;
                }
            }

            // Passthrough
            foreach (IFolder folder in list.SubFolders)
            {
                // The result of the recursive call is merged into this level's result, and the
                // remaining subfolders are skipped after the first failure.
                bool bSuccess = this.VerifyColumnEquivelance((SPList)folder, columnOne, columnTwo);
                if (bSuccess == false)
                {
                    bFailed = true;
                    break;
                }
            }

            return !bFailed;
        }
        /// <summary>
        /// Undoes a conversion in a fixed order. First it removes the new column, which frees the
        /// shared internal name. Then, if the source was deleted, it re-adds the source, copies the
        /// backup into it and verifies the copy. Last it deletes the backup. Any failure is
        /// rethrown with a prefix, and the backup is kept unless the last step was reached.
        /// </summary>
        private void AbortOperation(SPList list, SPPropertyDescriptor sourceColumn, SPPropertyDescriptor temporaryColumn, SPPropertyDescriptor newColumn, bool bSourceColumnDeleted)
        {
            this.FireActionStatus(0, 0, "Returning the list to it's original state");

            try
            {
                // Callers pass null when the new column was never added, which skips this step.
                if (newColumn != null)
                {
                    this.FireActionStatus(0, 0, "Deleting new column");
                    list.Fields.Remove(newColumn);
                    list.Fields.CommitChanges();
                }

                // When the flag is true, the source column must not exist, because it is re-added
                // under its original name here.
                if (bSourceColumnDeleted)
                {
                    this.FireActionStatus(0, 0, "Recreating original column");
                    list.Fields.Add(sourceColumn);
                    list.Fields.CommitChanges();

                    this.FireActionStatus(0, 0, "Copying data from temporary column into source column");
                    // The backup is the source of the copy here, the reverse of BackupColumn's
                    // direction.
                    this.CopyItemValues(list, temporaryColumn, sourceColumn);
                    
                    this.FireActionStatus(0, 0, "Verifying accuracy of data in source column");
                    // A mismatch throws before the backup is deleted, so the backup still holds
                    // the original data.
                    if (!VerifyColumnEquivelance(list, sourceColumn, temporaryColumn))
                        throw new Exception("Data copied to source column doesn't match the data in the temporary column");
                }

                this.FireActionStatus(0, 0, "Deleting temporary column");
                list.Fields.Remove(temporaryColumn);
                list.Fields.CommitChanges();
            }
            catch (Exception exc)
            {
                // All exceptions, including the mismatch above, reach the caller with this prefix.
                // In RunBatch they are counted as errors.
                throw new Exception("Failed to return list to it's original state: " + exc.Message);
            }
        }
        /// <summary>
        /// Shows a message box owned by ParentControl and returns the button the user chose. It
        /// returns OK without showing anything when there is no ParentControl.
        /// </summary>
        private DialogResult Show(string sMessage, MessageBoxButtons btn, MessageBoxIcon icon)
        {
            // Note: Invokes a call on the UI thread to prevent errors with Windows Forms
            if (base.ParentControl != null)
            {
                // Off the UI thread, the method invokes itself through the control. The second
                // call runs on the UI thread, where InvokeRequired is false.
                if (base.ParentControl.InvokeRequired)
                {
                    ShowDelegate showValue = new ShowDelegate(this.Show);
                    return (DialogResult)base.ParentControl.Invoke(showValue, sMessage, btn, icon);
                }
                
                return MessageBox.Show(ParentControl, sMessage, "Operation Complete", btn, icon);
            }
            
            return DialogResult.OK;
            
        }
    }
}
