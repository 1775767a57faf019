using System.Web;

namespace Brabefen.LinkManagement
{
    /// <summary>
    /// Definition for a progress event handler
    /// </summary>
    public delegate void ProgressHandler(object sender, double dProgress);

    /// <summary>
    /// Definition for a status event handler
    /// </summary>
    public delegate void StatusHandler(object sender, string sMessage);

    /// <summary>
    /// Definition for an event handler that raises when a LinkUpdated alert is generated
    /// </summary>
    public delegate void LinkUpdateHandler(object sender, LinkUpdateEventArgs linkUpdateArgs);

    /// <summary>
    /// Definition for an event handler that raises when a LinkDuplicateFound alert is generated
    /// </summary>
    public delegate void LinkDuplicateHandler(object sender, LinkDuplicateEventArgs duplicateArgs);
}
