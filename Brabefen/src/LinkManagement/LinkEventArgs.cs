using System;

namespace Brabefen.LinkManagement
{
    /// <summary>
    /// Arguments of a LinkUpdated event.
    /// </summary>
    public class LinkUpdateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of a LinkDuplicateFound event.
    /// </summary>
    public class LinkDuplicateEventArgs : EventArgs
    {
    }
}
