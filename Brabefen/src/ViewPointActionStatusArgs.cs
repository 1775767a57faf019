using System;

namespace Brabefen
{
    /// <summary>
    /// A status message of an action with its result and log level
    /// (Action.FireActionStatus(ActionResult, LogLevel, string)).
    /// </summary>
    public class ViewPointActionStatusArgs : EventArgs
    {
        public enum ActionResult { UNDETERMINED, SUCCESS, FAILURE }

        public enum LogLevel { MAIN, WARNING }
    }
}
