/*
 * Edits the navigation settings of one target site and can push the same values up to its
 * ancestors and down to all its descendants. Setting TargetWeb captures the site's current values
 * into the fields. Configure then seeds a dialog from those fields and writes the answers back.
 * Initialize and Configure both refuse to proceed until TargetWeb is set. RunBatch checks the
 * licence and initializes, then applies the values to the target first. After that it walks up
 * through the parents and recursively down through the sub sites, counting every error in
 * m_iFailures. Every path through RunBatch ends with a summary box that offers to open the log.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.IO;
using Brabefen.SharePoint;
using Brabefen.SharePoint.Adapters;
using Brabefen.Actions;
using Brabefen.Licensing;
using System.Diagnostics;

namespace Brabefen.ViewPoint.Actions
{
    class SPNavSettingsChange : ViewPointAction
    {
        SPWeb m_targetWeb = null;
        SPWeb.SPCurrentNavigationSettings.CurrentNavigationTypes m_currentNavigationType;
        /// <summary>
        /// Ordering and sorting start at their NULL values until a target web supplies real ones.
        /// </summary>
        int m_currentNavigationOrderingMethod = SPWeb.SPCurrentNavigationSettings.NavigationOrderingMethods.NULL;
        int m_currentNavigationAutomaticSortingMethod = SPWeb.SPCurrentNavigationSettings.AutomaticSortingTypes.NULL;
        bool m_currentNavigationSortAscending;
        bool m_currentNavigationShowSubSites;
        bool m_currentNavigationShowPages;
        /// <summary>
        /// These three are read from the site only while the extensions service runs; otherwise
        /// they keep whatever value they already held.
        /// </summary>
        bool m_quicklaunchEnabled;
        bool m_treeviewEnabled;
        bool m_inheritTopNavBar;
        /// <summary>
        /// The change flags select which groups SetSettings writes; they start false and only
        /// Configure sets them.
        /// </summary>
        bool m_changeQuicklaunch;
        bool m_changeTopNavBar;
        /// <summary>
        /// The push flags choose whether the run also walks to sub sites and to parent sites.
        /// </summary>
        bool m_pushToSubWebs;
        bool m_pushToParentWebs;

        public SPNavSettingsChange()
        {
            // The logger writes under the application data "logs" folder.
            InitializeLogger(ApplicationData.Path + "logs");   
        }

        /// <summary>
        /// A partner licence only shows a notice and returns, so it skips validation; an invalid
        /// licence ends the batch, and false stops the run.
        /// </summary>
        protected bool CheckLicense()
        {
            if (MLLicenseProvider.LicenseType == "Partner")
            {
                System.Windows.Forms.MessageBox.Show("This version of Migration Manager is for demo building and presales purposes only. Migrated content cannot be used in a production system and no billable work may be performed with this license.  To obtain a commercial use license contact Brabefen Software at licensing@softwarevendor.example.", "Partner License Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return true;
            }

            if (!MLLicenseProvider.Validate())
            {
                System.Console.WriteLine("License is invalid");
                this.FireBatchFinished();
                return false;
            }
            return true;
        }

        public SPWeb TargetWeb
        {
            set
            {
                this.m_targetWeb = value;

                if (this.m_targetWeb != null)
                {
                    // Capturing the site's values here lets the dialog open showing the current
                    // configuration instead of blanks.
                    this.m_currentNavigationType = this.m_targetWeb.CurrentNavigationSettings.NavigationInheritance;
                    this.m_currentNavigationOrderingMethod = this.m_targetWeb.CurrentNavigationSettings.OrderingMethod;
                    this.m_currentNavigationAutomaticSortingMethod = this.m_targetWeb.CurrentNavigationSettings.AutomaticSortingMethod;
                    this.m_currentNavigationSortAscending = this.m_targetWeb.CurrentNavigationSettings.SortAscending;
                    this.m_currentNavigationShowSubSites = this.m_targetWeb.CurrentNavigationSettings.ShowSubSites;
                    this.m_currentNavigationShowPages = this.m_targetWeb.CurrentNavigationSettings.ShowPages;

                    if (this.m_targetWeb.ParentSite.SPExtensionsServiceRunning)
                    {
                        this.m_quicklaunchEnabled = this.m_targetWeb.QuickLaunchEnabled;
                        this.m_treeviewEnabled = this.m_targetWeb.TreeViewEnabled;
                        this.m_inheritTopNavBar = this.m_targetWeb.InheritsNavigation;
                    }
                }
            }
            get { return this.m_targetWeb; }
        }

        #region ViewPointAction Members

        public override ActionType Type
        {
            get { return ActionType.CopyAction; }
        }

        public override string MenuText
        {
            get { return "Edit navigation settings..."; }
        }

        public override ActionSettings Settings
        {
            get
            {
                // Reading Settings always throws, and assigning it does nothing.
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
            }
        }

        public override string Name
        {
            get
            {
                return "Edit Navigation";
            }
        }

        public override bool Initialize()
        {
            // Without a target web there is nothing to change, so initialization fails before the
            // base class runs.
            if (this.TargetWeb == null)
                return false;
            else
                return base.Initialize();
        }

        public override bool Configure()
        {
            if (this.TargetWeb == null)
                return false;

            SPNavSettingsChangeDialog dlg = new SPNavSettingsChangeDialog();
            // The dialog is told whether the extensions service is running on the target's site
            // collection.
            dlg.ExtensionsRunning = this.TargetWeb.ParentSite.SPExtensionsServiceRunning;
            dlg.ChangeQuicklaunch = this.m_changeQuicklaunch;
            dlg.ChangeTopNavBar = this.m_changeTopNavBar;
            dlg.CurrentNavigationType = this.m_currentNavigationType;
            dlg.OrderingMethod = this.m_currentNavigationOrderingMethod;
            dlg.AutomaticSortingMethod = this.m_currentNavigationAutomaticSortingMethod;
            dlg.SortAscending = this.m_currentNavigationSortAscending;
            dlg.ShowSubSites = this.m_currentNavigationShowSubSites;
            dlg.ShowPages = this.m_currentNavigationShowPages;
            dlg.QuickLaunchEnabled = this.m_quicklaunchEnabled;
            dlg.TreeViewEnabled = this.m_treeviewEnabled;
            dlg.InheritTopNavigation = this.m_inheritTopNavBar;
            dlg.PushToParentSites = this.m_pushToParentWebs;
            dlg.PushToSubSites = this.m_pushToSubWebs;
            
            // Cancelling returns false and keeps every field as it was, so an earlier
            // configuration survives.
            if (dlg.ShowDialog() != DialogResult.OK)
                return false;

            this.m_changeQuicklaunch = dlg.ChangeQuicklaunch;
            this.m_changeTopNavBar = dlg.ChangeTopNavBar;
            this.m_currentNavigationType = dlg.CurrentNavigationType;
            this.m_currentNavigationOrderingMethod = dlg.OrderingMethod;
            this.m_currentNavigationAutomaticSortingMethod = dlg.AutomaticSortingMethod;
            this.m_currentNavigationSortAscending = dlg.SortAscending;
            this.m_currentNavigationShowSubSites = dlg.ShowSubSites;
            this.m_currentNavigationShowPages = dlg.ShowPages;
            this.m_quicklaunchEnabled = dlg.QuickLaunchEnabled;
            this.m_treeviewEnabled = dlg.TreeViewEnabled;
            this.m_inheritTopNavBar = dlg.InheritTopNavigation;
            this.m_pushToParentWebs = dlg.PushToParentSites;
            this.m_pushToSubWebs = dlg.PushToSubSites;

            return true;
        }

        public override void RunBatch()
        {
            try
            {
                if (!this.CheckLicense())
                    return;

                // If initialization fails, the batch is reported finished without ever being
                // reported started.
                if (!this.Initialize())
                {
                    this.FireBatchFinished();
                    return;
                }
                this.FireBatchStarted();

                if (LogActions)
                {
                    ViewPointActionLogHeader.PrintHeader(m_logger, null, TargetWeb);
                }

                // An abort here returns before anything is changed, and the finally block still
                // shows the summary.
                if (this.Aborting())
                {
                    return;
                }

                // The target is always changed first; the pushes happen only after it has been
                // attempted.
                this.SetSettings(this.TargetWeb);

                // The climb starts only if the parent exists, is not the root site and is not a
                // server node. For example, with a target three levels below the root, the parent
                // and the grandparent are changed but the root is not.
                if (m_pushToParentWebs
                    && (this.TargetWeb).ParentWeb != null
                    && !(this.TargetWeb.ParentWeb as SPWeb).IsRootWeb
                    && !(this.TargetWeb.ParentWeb is SPServer)
                    && !base.Aborting())
                {
                    try
                    {
                        this.PushToParentSite(this.TargetWeb.ParentWeb as SPWeb);
                    }
                    catch(Exception e)
                    {
                        this.FireActionStatus(0, 0, "Error: Failed to push settings to parent site: " + e.Message);
                        this.m_iFailures++;
                    }
                }

                if (m_pushToSubWebs && !base.Aborting())
                {
                    try
                    {
                        // Each direct sub site is processed depth-first with its whole subtree,
                        // and an abort stops before the next sibling.
                        foreach(SPWeb web in this.TargetWeb.SubWebs)
                        {
                            this.PushToSubSite(web);
                            if (base.Aborting())
                            {
                                break;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // A failure while enumerating SubWebs stops the remaining siblings and is
                        // counted as one failure.
                        this.FireActionStatus(0, 0, "Error: Failed to push settings to sub sites: " + e.Message);
                        this.m_iFailures++;
                    }
                }
            }
            catch (Exception e)
            {
                this.FireActionStatus(0, 0, "Error: Failed to adjust navigation settings: " + e.Message);
                this.m_iFailures++;
            }
            finally
            {
                // Every exit from the try block, including the early licence, initialization and
                // abort returns, reaches this summary and the log prompt.
                this.FireBatchFinished();

                if (m_logger != null)
                {
                    m_logger.Close();
                }

                string message = "Operation completed successfully";
                string header = "Operation Completed";
                MessageBoxIcon icon = MessageBoxIcon.Information;
                // For example, two failures in an aborted run give "2 errors occurred" with an
                // error icon under "Operation Canceled". An aborted run with no failures shows "No
                // errors occured" with the information icon.
                if (m_iFailures > 0)
                {
                    message = m_iFailures.ToString() + " errors occurred";
                    icon = MessageBoxIcon.Error;
                }

                if (this.Aborting())
                {
                    header = "Operation Canceled";
                    if (m_iFailures == 0)
                    {
                        message = "No errors occured";
                    }
                }

                DialogResult result = MessageBox.Show(message + "\n\nWould you like to view the log file?", header, MessageBoxButtons.YesNo, icon); 
                if (result == DialogResult.Yes)
                {
                    // The log file is opened through the shell, so it opens in whatever program is
                    // associated with its file type.
                    Process p = new Process();
                    p.StartInfo.FileName = m_logger.LogFilePath;
                    p.StartInfo.UseShellExecute = true;
                    p.Start();                   
                }
            }
        }

        /// <summary>
        /// Applies the settings in pre-order: the site itself, then each child subtree. An error
        /// escaping for one site skips its remaining descendants and counts one failure, but the
        /// calling loop goes on with that site's siblings.
        /// </summary>
        private void PushToSubSite(SPWeb web)
        {
            try
            {
                this.SetSettings(web);

                if (base.Aborting())
                {
                    return;
                }

                foreach(SPWeb subWeb in web.SubWebs)
                {
                    this.PushToSubSite(subWeb);

                    if (base.Aborting())
                    {
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                this.FireActionStatus(0, 0, "Error: Failed to push settings to sub site: " + e.Message);
                this.m_iFailures++;
            }
        }

        /// <summary>
        /// Climbs one ancestor per call, using the same stop rules as RunBatch: no parent, a root
        /// parent or a server parent. An error ends the climb and counts one failure.
        /// </summary>
        private void PushToParentSite(SPWeb web)
        {
            try
            {
                this.SetSettings(web);

                if (base.Aborting())
                {
                    return;
                }

                if (web.ParentWeb != null
                    && !(web.ParentWeb as SPWeb).IsRootWeb
                    && !(web.ParentWeb is SPServer))
                {
                    this.PushToParentSite(web.ParentWeb as SPWeb);
                }
            }
            catch (Exception e)
            {
                this.FireActionStatus(0, 0, "Error: Failed to push settings to parent site: " + e.Message);
                this.m_iFailures++;
            }
        }

        /// <summary>
        /// Writes the configured values to one site in two independent groups: current navigation,
        /// and global navigation inheritance. Each write has its own try block, so one failure is
        /// counted and the remaining writes still run. Aborts are checked between steps.
        /// </summary>
        private void SetSettings(SPWeb web)
        {
            this.FireActionStatus(0, 0, "Changing settings for " + web.Address);
            // The quick-launch flag gates the whole current-navigation block, including the quick
            // launch and tree view toggles further down.
            if (this.m_changeQuicklaunch)
            {
                try
                {
                    FireActionStatus(0, 0, "Setting current navigation settings");
                    // The six current-navigation values are written first and then committed
                    // together, so a failure on any of them skips the commit and counts as a
                    // single failure.
                    web.CurrentNavigationSettings.NavigationInheritance = this.m_currentNavigationType;
                    web.CurrentNavigationSettings.OrderingMethod = this.m_currentNavigationOrderingMethod;
                    web.CurrentNavigationSettings.AutomaticSortingMethod = this.m_currentNavigationAutomaticSortingMethod;
                    web.CurrentNavigationSettings.SortAscending = this.m_currentNavigationSortAscending;
                    web.CurrentNavigationSettings.ShowSubSites = this.m_currentNavigationShowSubSites;
                    web.CurrentNavigationSettings.ShowPages = this.m_currentNavigationShowPages;
                    web.CurrentNavigationSettings.CommitChanges();
                }
                catch (Exception e)
                {
                    FireActionStatus(0, 0, "Error: " + e.Message);
                    m_iFailures++;
                }

                if (base.Aborting())
                {
                    return;
                }

                // Service availability is read from the target site, not from the site being
                // changed, so pushed sites follow the target's conditions.
                if (this.TargetWeb.ParentSite.SPExtensionsServiceRunning)
                {
                    try
                    {
                        FireActionStatus(0, 0, "Setting quick launch enabled setting");
                        web.QuickLaunchEnabled = this.m_quicklaunchEnabled;
                    }
                    catch (Exception e)
                    {
                        FireActionStatus(0, 0, "Error: " + e.Message);
                        m_iFailures++;
                    }

                    if (base.Aborting())
                    {
                        return;
                    }
                    
                    try
                    {
                        FireActionStatus(0, 0, "Setting tree view enabled setting");
                        web.TreeViewEnabled = this.m_treeviewEnabled;
                    }
                    catch (Exception e)
                    {
                        FireActionStatus(0, 0, "Error: " + e.Message);
                        m_iFailures++;
                    }

                    if (base.Aborting())
                    {
                        return;
                    }
                }
            }

            // Global navigation inheritance is skipped for the root site, which has no parent.
            if (this.m_changeTopNavBar && this.TargetWeb.ParentSite.SPExtensionsServiceRunning && !web.IsRootWeb)
            {
                try
                {
                    FireActionStatus(0, 0, "Setting global navigation setting");
                    // This group depends only on the top-navigation flag, so it runs even when the
                    // quick-launch group is switched off.
                    web.InheritsNavigation = this.m_inheritTopNavBar;
                }
                catch (Exception e)
                {
                    FireActionStatus(0, 0, "Error: " + e.Message);
                    m_iFailures++;
                }
            }
        }


        #endregion
    }
}
