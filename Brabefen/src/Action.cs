/*
 * Abstract base of the program's batch jobs. Run sets up a background STA thread that runs
 * RunWorker, which calls RunBatch: Initialize, then FireBatchStarted, then RunAction for each item
 * in Items, then FireBatchFinished and Finalize_. The worker and the controlling thread share two
 * volatile flags. Abort and the pause or resume requests set them from the controlling thread, and
 * the worker polls them in Aborting between items. Every event except UpdateGlobalStatus goes
 * through Raise, which moves it to ParentControl's thread. A static counter, shared by all
 * actions, tracks how many workers are running.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Brabefen.Logging;

namespace Brabefen
{
    /// <summary>
    /// Base of every job of the program. The caller configures the action, shows a status dialog
    /// that follows its events, then calls Run, which runs RunBatch on a worker thread. The worker
    /// stops where it calls Aborting(): that call waits while the action is paused and tells when
    /// it was aborted.
    /// </summary>
    public abstract class Action
    {
        /// <summary>
        /// The values are powers of two so that they can be combined; ALL is 1+2+4+8+16+32+64 =
        /// 127, every flag set.
        /// </summary>
        [Flags]
        public enum ActionType { Copy = 1, CopyAction = 2, Export = 4, Import = 8, SharePoint = 16, UpdateWorkflowStatus = 32, OTHER = 64, ALL = 127 }

        /// <summary>
        /// Initialize and FireBatchStarted set Running, pause and resume requests switch it between
        /// Running and Paused, and Finalize_ or RunWorker set Aborted or Finished.
        /// </summary>
        public enum ActionStatusType { NotStarted, Running, Paused, Aborted, Finished }

        public delegate void BatchStartedHandler(object sender);
        public delegate void BatchFinishedHandler(object sender);
        public delegate void ActionStartedHandler(object sender, object currentItem, string strMessage, int iCurrent, int iTotal);
        public delegate void ActionFinishedHandler(object sender, object currentItem, string strMessage, int iCurrent, int iTotal);
        public delegate void ActionStatusHandler(object sender, int iProgress, int iMax, string strMessage);
        public delegate void UpdateGlobalStatusHandler(string message);
        public delegate void ActionPauseRequestHandler();
        public delegate void ActionResumeRequestHandler();

        public event BatchStartedHandler BatchStarted;
        public event BatchFinishedHandler BatchFinished;
        public event ActionStartedHandler ActionStarted;
        public event ActionFinishedHandler ActionFinished;
        public event ActionStatusHandler ActionStatus;
        public event UpdateGlobalStatusHandler UpdateGlobalStatus;
        public event ActionPauseRequestHandler ActionPauseRequest;
        public event ActionResumeRequestHandler ActionResumeRequest;

        /// <summary>
        /// Not volatile, yet written both by the worker and by whoever calls FireActionPauseRequest
        /// or FireActionResumeRequest.
        /// </summary>
        protected ActionStatusType m_status = ActionStatusType.NotStarted;
        /// <summary>
        /// Written by the controlling thread and polled by the worker in Aborting; volatile, so
        /// that the worker sees each change without a lock.
        /// </summary>
        protected volatile bool m_bAbortRequested;
        protected volatile bool m_bPauseRequested;
        protected object[] m_items;
        protected ActionLogger m_logger;
        /// <summary>
        /// Subclasses update these. Initialize resets them, FireBatchFinished logs them, and
        /// RunWorker adds one failure when RunBatch throws.
        /// </summary>
        protected int m_iSuccesses, m_iFailures, m_iWarnings;
        protected string m_sMessage = "";
        protected string m_sResultsLink = "";

        private bool m_bLogActions = true;
        /// <summary>
        /// Keeps BatchFinished to one raise per batch; Run and FireBatchStarted reset it.
        /// </summary>
        private volatile bool m_bBatchFinishedRaised;
        /// <summary>
        /// Incremented in Run before the thread starts and decremented in RunWorker's finally
        /// block, so it counts workers from the moment Run returns until they end.
        /// </summary>
        private static int s_iRunning;

        protected Action()
        {
        }

        public abstract ActionType Type { get; }
        public abstract string Name { get; }
        public abstract string MenuText { get; }
        public abstract ActionSettings Settings { get; set; }

        public virtual bool ShowStatusDialog { get { return true; } }
        public virtual ActionCategory ActionCategory { get { return null; } }
        public virtual System.Drawing.Icon ActionIcon { get { return null; } }
        public virtual bool UseProgressBar { get; set; }

        public ActionStatusType Status { get { return m_status; } }
        public object[] Items { get { return m_items; } set { m_items = value; } }
        /// <summary>The result text of the last run.</summary>
        public string Message { get { return m_sMessage; } }
        /// <summary>Where the results of the last run are (e.g. an export folder); "" when none.</summary>
        public string ResultsLink { get { return m_sResultsLink; } }

        /// <summary>The control whose thread receives the events; null in console use.</summary>
        public Control ParentControl { get; set; }

        /// <summary>True when the action writes its messages to a log.</summary>
        public bool LogActions
        {
            // Both the flag and a logger are needed, so Log writes nothing until InitializeLogger
            // has been called, whatever the flag says.
            get { return m_bLogActions && m_logger != null; }
            set { m_bLogActions = value; }
        }

        /// <summary>True while an action started by Run has not finished.</summary>
        public static bool HasRunningProcesses { get { return Thread.VolatileRead(ref s_iRunning) > 0; } }

        /// <summary>Shows the action's own options; false when the user cancels.</summary>
        public virtual bool Configure()
        {
            return true;
        }

        public virtual bool Initialize()
        {
            // An override that returns false makes RunBatch raise BatchFinished without ever
            // raising BatchStarted.
            m_status = ActionStatusType.Running;
            m_iSuccesses = m_iFailures = m_iWarnings = 0;
            m_sMessage = "";
            return true;
        }

        /// <summary>Runs RunAction for every item, synchronously.</summary>
        public virtual void RunBatch()
        {
            if (!Initialize())
            {
                FireBatchFinished();
                return;
            }
            FireBatchStarted();
            try
            {
                // A null Items array is treated as empty: the batch still starts and finishes, but
                // no RunAction runs.
                int iCount = m_items == null ? 0 : m_items.Length;
                for (int i = 0; i < iCount; i++)
                {
                    // Checked before each item, so a pause takes effect only between items, and an
                    // abort leaves the remaining items unrun.
                    if (Aborting())
                        break;
                    RunAction(i);
                }
            }
            finally
            {
                // BatchFinished goes first so that its summary line is logged before Finalize_
                // closes the logger.
                FireBatchFinished();
                Finalize_();
            }
        }

        public virtual void RunAction(int iCurrent)
        {
        }

        public virtual void Finalize_()
        {
            // Aborted whenever an abort was requested, even if every item had already run.
            m_status = m_bAbortRequested ? ActionStatusType.Aborted : ActionStatusType.Finished;
            if (m_logger != null)
                m_logger.Close();
        }

        /// <summary>Asks the worker to stop at its next Aborting() and wakes it if paused.</summary>
        public virtual void Abort()
        {
            m_bAbortRequested = true;
            // Clearing the pause lets the wait loop in Aborting end at its next check, which then
            // returns true.
            m_bPauseRequested = false;
        }

        public virtual bool SupportsItemType(System.Type ItemType)
        {
            return false;
        }

        /// <summary>Starts RunBatch on a worker thread and returns at once.</summary>
        public void Run()
        {
            // Reset so that an abort or pause left over from a previous run cannot stop this one.
            m_bAbortRequested = false;
            m_bPauseRequested = false;
            m_bBatchFinishedRaised = false;
            Interlocked.Increment(ref s_iRunning);
            Thread thread = new Thread(RunWorker);
            // A background thread does not keep the process alive when the application exits.
            thread.IsBackground = true;
            thread.Name = Name;
            // RunBatch may show message boxes.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void RunWorker()
        {
            try
            {
                RunBatch();
            }
            catch (Exception ex)
            {
                // The exception is counted as a failure and reported as a status message, not
                // rethrown, so the thread ends normally and the finally block still runs.
                m_iFailures++;
                FireActionStatus(0, 0, "Error: " + ex.Message);
            }
            finally
            {
                // Covers a RunBatch override, or an exception, that left the status at Running or
                // Paused.
                if (m_status == ActionStatusType.Running || m_status == ActionStatusType.Paused)
                    m_status = m_bAbortRequested ? ActionStatusType.Aborted : ActionStatusType.Finished;
                // Some actions return without raising it, e.g. when aborted early.
                if (!m_bBatchFinishedRaised)
                    FireBatchFinished();
                // Closed here as well, for RunBatch overrides that never call Finalize_.
                if (m_logger != null)
                    m_logger.Close();
                Interlocked.Decrement(ref s_iRunning);
            }
        }

        public void FireActionPauseRequest()
        {
            // The flag is set before the handlers are raised, so the worker blocks at its next
            // Aborting call whatever the handlers do.
            m_bPauseRequested = true;
            // Only Running becomes Paused; NotStarted, Aborted and Finished stay as they are.
            if (m_status == ActionStatusType.Running)
                m_status = ActionStatusType.Paused;
            ActionPauseRequestHandler handler = ActionPauseRequest;
            if (handler != null)
                Raise(handler);
        }

        public void FireActionResumeRequest()
        {
            m_bPauseRequested = false;
            if (m_status == ActionStatusType.Paused)
                m_status = ActionStatusType.Running;
            ActionResumeRequestHandler handler = ActionResumeRequest;
            if (handler != null)
                Raise(handler);
        }

        /// <summary>Waits while the action is paused; true once it was asked to abort.</summary>
        protected bool Aborting()
        {
            // Polls every 100 ms. A pause with no abort blocks the worker for as long as it lasts,
            // and after Abort this returns true within about one poll.
            while (m_bPauseRequested && !m_bAbortRequested)
                Thread.Sleep(100);
            return m_bAbortRequested;
        }

        protected void InitializeLogger()
        {
            // ApplicationData.Path ends in a separator, so this names a "logs" folder inside the
            // product's application-data folder.
            InitializeLogger(ApplicationData.Path + "logs");
        }

        protected void InitializeLogger(string sLogDirectory)
        {
            m_logger = new ActionLogger(sLogDirectory);
        }

        protected void FireBatchStarted()
        {
            FireBatchStarted(false);
        }

        /// <param name="bCallerOpensLog">true when the action opens its own log files.</param>
        protected void FireBatchStarted(bool bCallerOpensLog)
        {
            // m_logger can be dereferenced safely here because LogActions is true only when
            // m_logger is non-null. Passing true skips the open so that the action can open its
            // own log files.
            if (!bCallerOpensLog && LogActions && !m_logger.IsOpen)
                m_logger.Open(Name);
            m_status = ActionStatusType.Running;
            // Reset here too, so that a RunBatch override that calls FireBatchStarted again gets
            // one more BatchFinished.
            m_bBatchFinishedRaised = false;
            Log("Batch started: " + Name);
            BatchStartedHandler handler = BatchStarted;
            if (handler != null)
                Raise(handler, this);
        }

        /// <summary>Raises BatchFinished once per batch; the log stays open.</summary>
        protected void FireBatchFinished()
        {
            if (m_bBatchFinishedRaised)
                return;
            m_bBatchFinishedRaised = true;
            // For example, 3 successes, 1 failure and no warnings log "Batch finished: 3
            // succeeded, 1 failed, 0 warnings".
            Log("Batch finished: " + m_iSuccesses + " succeeded, " + m_iFailures + " failed, " + m_iWarnings + " warnings");
            BatchFinishedHandler handler = BatchFinished;
            if (handler != null)
                Raise(handler, this);
        }

        protected void FireActionStarted(object currentItem, string sMessage, int iCurrent, int iTotal)
        {
            Log("[Started] " + sMessage);
            ActionStartedHandler handler = ActionStarted;
            if (handler != null)
                Raise(handler, this, currentItem, sMessage, iCurrent, iTotal);
        }

        protected void FireActionFinished(object currentItem, string sMessage, int iCurrent, int iTotal)
        {
            Log("[Finished] " + sMessage);
            // The message is stored on an ICopyOperation item before the handlers run, so they can
            // already read it there.
            Brabefen.Actions.ICopyOperation operation = currentItem as Brabefen.Actions.ICopyOperation;
            if (operation != null)
                operation.StatusMessage = sMessage;
            ActionFinishedHandler handler = ActionFinished;
            if (handler != null)
                Raise(handler, this, currentItem, sMessage, iCurrent, iTotal);
        }

        protected void FireActionStatus(int iProgress, int iMax, string sMessage)
        {
            Log(sMessage);
            RaiseActionStatus(iProgress, iMax, sMessage);
        }

        private void RaiseActionStatus(int iProgress, int iMax, string sMessage)
        {
            ActionStatusHandler handler = ActionStatus;
            if (handler != null)
                Raise(handler, this, iProgress, iMax, sMessage);
        }

        protected void FireActionStatus(int iProgress, int iMax, string sFormat, params object[] args)
        {
            // For example, the format "Copied {0} of {1}" with 3 and 10 reports "Copied 3 of 10".
            FireActionStatus(iProgress, iMax, string.Format(sFormat, args));
        }

        protected void FireActionStatus(ViewPointActionStatusArgs.ActionResult result, ViewPointActionStatusArgs.LogLevel level, string sMessage)
        {
            // result is not used. level only prefixes the log line, and handlers receive a
            // progress of 0 out of 0.
            Log("[" + level + "] " + sMessage);
            RaiseActionStatus(0, 0, sMessage);
        }

        protected void FireUpdateGlobalStatus(string sMessage)
        {
            UpdateGlobalStatusHandler handler = UpdateGlobalStatus;
            // Called directly on the current thread, not through Raise, so when called from the
            // worker its handlers run on the worker.
            if (handler != null)
                handler(sMessage);
        }

        private void Log(string sMessage)
        {
            if (LogActions)
                m_logger.WriteLine(sMessage);
        }

        /// <summary>
        /// Calls the handlers on the thread of ParentControl, so that they may touch its windows.
        /// </summary>
        private void Raise(Delegate handler, params object[] args)
        {
            Control parent = ParentControl;
            // Marshals only when the control's handle exists and belongs to another thread. If the
            // Invoke fails because the control is disposed or invalid, the handler runs directly
            // on the current thread instead.
            if (parent != null && parent.IsHandleCreated && parent.InvokeRequired)
            {
                try
                {
                    parent.Invoke(handler, args);
                    return;
                }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }
            try
            {
                // DynamicInvoke wraps a handler's exception in TargetInvocationException;
                // rethrowing the inner one gives the caller the handler's own exception type.
                handler.DynamicInvoke(args);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
