/*
 * Sets a static switch on SPCopyUsersDialog when a recognised command-line flag is present, then
 * shows the main dialog modally and disposes it.
 */
using System;
using System.Windows.Forms;

using Brabefen.ViewPoint.Widgets;
using Brabefen.ViewPoint.Actions;

namespace Brabefen.ViewPoint
{
    public class Startup
    {
        [STAThread]
        static void Main(string[] sArgs)
        {
            foreach (string sArg in sArgs)
            {
                // Matching ignores case, and unrecognised arguments are skipped.
                switch (sArg.ToLower())
                {
                    case "-accessuserdbwrite":
                        SPCopyUsersDialog.WritingToSharePointDatabaseAccessible = true;
                        break;
                }
            }


            ViewPointDialog oMainForm = new ViewPointDialog();
            // If construction left the form disposed, exit without showing it.
            if (oMainForm.IsDisposed)
                return;

            oMainForm.StartPosition = FormStartPosition.CenterScreen;
            oMainForm.ShowDialog();
            oMainForm.Dispose();
        }
    }
}
