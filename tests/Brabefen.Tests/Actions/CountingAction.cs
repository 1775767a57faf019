/*
 * A minimal Brabefen.Action used by the action tests. Its items are an array of nulls whose length
 * comes from the constructor, and each RunAction call for an index raises started, status and
 * finished events around an optional OnItem hook, then counts the item.
 */
using System;
using System.Threading;

namespace Brabefen.Tests.Actions
{
    /// <summary>The simplest action the base allows: the default RunBatch over its items.</summary>
    internal class CountingAction : Brabefen.Action
    {
        public System.Action<int> OnItem;
        public int ItemsRun;

        public CountingAction(string sLogDirectory, int iItems)
        {
            // The logger is set up before any Run, because LogFilePath and the tests' log checks
            // read m_logger.
            InitializeLogger(sLogDirectory);
            Items = new object[iItems];
        }

        public override ActionType Type { get { return ActionType.OTHER; } }
        public override string Name { get { return "Counting"; } }
        public override string MenuText { get { return "Count"; } }
        public override ActionSettings Settings { get { return null; } set { } }

        public string LogFilePath { get { return m_logger.LogFilePath; } }

        public override void RunAction(int iCurrent)
        {
            FireActionStarted(Items[iCurrent], "item " + iCurrent, iCurrent, Items.Length);
            // Status counts from 1, so with three items the progress runs 1/3, 2/3 and 3/3.
            FireActionStatus(iCurrent + 1, Items.Length, "working on item " + iCurrent);
            if (OnItem != null)
                OnItem(iCurrent);
            // Interlocked, because the worker writes the count while the test thread reads it.
            Interlocked.Increment(ref ItemsRun);
            FireActionFinished(Items[iCurrent], "done " + iCurrent, iCurrent, Items.Length);
        }

        /// <summary>Waits until the worker of Run has ended.</summary>
        public static void WaitUntilNoneRuns()
        {
            // Polls at most 200 times at 50 ms each, about ten seconds, and returns without error
            // if the flag is still set.
            for (int i = 0; i < 200 && HasRunningProcesses; i++)
                Thread.Sleep(50);
        }
    }
}
