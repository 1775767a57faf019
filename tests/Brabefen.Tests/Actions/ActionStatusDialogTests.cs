/*
 * Runs a three-item CountingAction under an ActionStatusWithProgressBarDialog on its own STA
 * thread, and checks from inside each item what the dialog shows: its caption, its progress label
 * and the progress bar value against its maximum. The OnItem hook runs on the action's worker, so
 * it marshals onto the dialog's thread with Invoke before reading the controls. On item 1 the
 * pause button is clicked twice, and the action status and button caption are recorded after each
 * click. The dialog closes itself when the batch finishes, which ends Application.Run and lets the
 * thread be joined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Brabefen.Widgets;
using Xunit;

namespace Brabefen.Tests.Actions
{
    [Collection("Actions")]
    public class ActionStatusDialogTests
    {
        [Fact]
        public void StatusDialog_FollowsTheRunningActionAndItsButtonsReachIt()
        {
            string sLogDirectory = Path.Combine(Path.GetTempPath(), "actiondialogtests-" + Guid.NewGuid().ToString("N"));
            CountingAction action = new CountingAction(sLogDirectory, 3);
            action.UseProgressBar = true;
            List<string> seen = new List<string>();
            ActionStatusWithProgressBarDialog dialog = null;
            Exception error = null;

            // dialog is assigned on the UI thread, and Run is only called from Shown after that,
            // so dialog is set before any item reaches this hook.
            action.OnItem = i =>
            {
                // Read on the window's thread, as the user sees it after the status event.
                dialog.Invoke(new MethodInvoker(() =>
                {
                    ProgressBar bar = (ProgressBar)dialog.Controls["w_ProgressBar"];
                    seen.Add(dialog.Text + " | " + dialog.Controls["w_lblProgress"].Text + " | " + bar.Value + "/" + bar.Maximum);
                    // The first click pauses the action and turns the caption to Continue, and the
                    // second click reverses both; the recorded pair is "Paused Continue" and then
                    // "Running Pause".
                    if (i == 1)
                    {
                        Button pause = (Button)dialog.Controls["w_btnPause"];
                        pause.PerformClick();
                        seen.Add(action.Status + " " + pause.Text);
                        pause.PerformClick();
                        seen.Add(action.Status + " " + pause.Text);
                    }
                }));
            };

            // Windows Forms needs a single-threaded apartment and a message loop of its own; an
            // exception here is stored in error so that Assert.Null reports it on the test thread.
            Thread ui = new Thread(() =>
            {
                try
                {
                    dialog = new ActionStatusWithProgressBarDialog(action);
                    action.ParentControl = dialog;
                    dialog.Shown += (s, e) => action.Run();
                    Application.Run(dialog); // ends when the dialog closes on BatchFinished
                }
                catch (Exception ex) { error = ex; }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // A false result after 20 seconds means the dialog never closed.
            Assert.True(ui.Join(20000));
            // Join only shows that the UI thread ended; the action's worker is polled until it
            // stops before its log directory is deleted.
            CountingAction.WaitUntilNoneRuns();
            Directory.Delete(sLogDirectory, true);

            Assert.Null(error);
            Assert.Equal(new[] {
                "Counting Status (Running) | working on item 0 | 1/3",
                "Counting Status (Running) | working on item 1 | 2/3",
                "Paused Continue",
                "Running Pause",
                "Counting Status (Running) | working on item 2 | 3/3" }, seen);
            Assert.True(dialog.IsDisposed);
        }
    }
}
