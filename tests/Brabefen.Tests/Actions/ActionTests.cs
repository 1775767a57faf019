/*
 * Drives CountingAction through the base Run and checks the order of batch and per-item events. It
 * also checks that items run on a worker thread other than the test's while the static
 * HasRunningProcesses flag is set, and it checks the final status and the log file written under a
 * per-test temporary directory. A second test pauses during the first item and shows that the
 * batch holds in Paused until Abort ends it. Tests in the Actions collection run one at a time in
 * xUnit, which matters because HasRunningProcesses is static and is asserted false afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace Brabefen.Tests.Actions
{
    [Collection("Actions")]
    public class ActionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test logs into its own directory and
        /// Dispose removes that directory.
        /// </summary>
        private readonly string m_sLogDirectory = Path.Combine(Path.GetTempPath(), "actiontests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_sLogDirectory))
                Directory.Delete(m_sLogDirectory, true);
        }

        [Fact]
        public void Run_RaisesEventsInOrderOnAWorkerAndLogsThem()
        {
            CountingAction action = new CountingAction(m_sLogDirectory, 2);
            List<string> events = new List<string>();
            // Starts true and is ANDed on every item, so one item seen on the test thread or
            // without the running flag turns it false for good.
            bool bRunningSeen = true;
            ManualResetEvent finished = new ManualResetEvent(false);
            int iTestThread = Thread.CurrentThread.ManagedThreadId;
            action.BatchStarted += s => events.Add("BatchStarted");
            action.ActionStarted += (s, item, msg, i, n) => events.Add("Started " + i + "/" + n);
            action.ActionStatus += (s, i, n, msg) => events.Add("Status " + i + "/" + n);
            action.ActionFinished += (s, item, msg, i, n) => events.Add("Finished " + i + "/" + n);
            action.BatchFinished += s => { events.Add("BatchFinished"); finished.Set(); };
            action.OnItem = i => bRunningSeen &= Action.HasRunningProcesses && Thread.CurrentThread.ManagedThreadId != iTestThread;

            action.Run();
            // The event only marks the end of the batch; HasRunningProcesses is then polled
            // separately before it is asserted false.
            Assert.True(finished.WaitOne(10000));
            CountingAction.WaitUntilNoneRuns();

            // Status reports iCurrent + 1 while Started and Finished carry the zero-based index,
            // so item 0 yields Started 0/2, Status 1/2, Finished 0/2.
            Assert.Equal(new[] { "BatchStarted", "Started 0/2", "Status 1/2", "Finished 0/2",
                "Started 1/2", "Status 2/2", "Finished 1/2", "BatchFinished" }, events);
            Assert.True(bRunningSeen);
            Assert.False(Action.HasRunningProcesses);
            Assert.Equal(Action.ActionStatusType.Finished, action.Status);
            Assert.StartsWith(m_sLogDirectory, action.LogFilePath);
            string sLog = File.ReadAllText(action.LogFilePath);
            Assert.Contains("[Started] item 0", sLog);
            Assert.Contains("working on item 1", sLog);
            Assert.Contains("[Finished] done 1", sLog);
            Assert.Contains("Batch finished", sLog);
        }

        [Fact]
        public void Aborting_HoldsWhilePausedAndEndsOnAbort()
        {
            CountingAction action = new CountingAction(m_sLogDirectory, 5);
            ManualResetEvent firstItem = new ManualResetEvent(false), proceed = new ManualResetEvent(false), finished = new ManualResetEvent(false);
            // The worker blocks inside item 0 until proceed is set, which lets the test request
            // the pause before the item ends.
            action.OnItem = i => { if (i == 0) { firstItem.Set(); proceed.WaitOne(); } };
            action.BatchFinished += s => finished.Set();

            action.Run();
            Assert.True(firstItem.WaitOne(10000));
            // The pause is requested while item 0 is still running, so item 0 completes but no
            // later item of the five starts.
            action.FireActionPauseRequest();
            proceed.Set();
            // Gives the worker time to finish item 0 and settle; ItemsRun of 1 and the unsignalled
            // finished event show that the pause holds between items.
            Thread.Sleep(600);

            Assert.Equal(1, action.ItemsRun);
            Assert.Equal(Action.ActionStatusType.Paused, action.Status);
            Assert.False(finished.WaitOne(0));
            Assert.True(Action.HasRunningProcesses);

            // Abort while paused ends the batch without running another item, so ItemsRun stays 1
            // and the status becomes Aborted.
            action.Abort();
            Assert.True(finished.WaitOne(10000));
            CountingAction.WaitUntilNoneRuns();
            Assert.Equal(1, action.ItemsRun);
            Assert.Equal(Action.ActionStatusType.Aborted, action.Status);
        }
    }
}
