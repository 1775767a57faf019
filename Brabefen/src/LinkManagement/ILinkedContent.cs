using System;
using System.Web;

namespace Brabefen.LinkManagement
{
    /// <summary>
    /// Defines the required members and behaviors that linked content need to perform in order to participate in the link
    /// management process.
    /// </summary>
    public interface ILinkedContent
    {
        /// <summary>
        /// Raised when this content begins updating links.
        /// </summary>
        event EventHandler LinkUpdatingStart;

        /// <summary>
        /// Raised when this content reports a change in estimated progress toward updating links.
        /// </summary>
        /// <remarks>
        /// The newly reported completion percentage is passed as the dProgress parameter of the handler.
        /// </remarks>
        event ProgressHandler LinkUpdatingProgress;

        /// <summary>
        /// Raised when this content completes the update of an individual link.
        /// </summary>
        event LinkUpdateHandler LinkUpdated;

        /// <summary>
        /// Raised when this content is scanning a different object.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler PageScanned;

        /// <summary>
        /// Raised when this content is generating a new status message
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler LinkUpdatingStatus;

        /// <summary>
        /// Raised when this content has completed the updating process.
        /// </summary>
        event EventHandler LinkUpdatingEnd;

        /// <summary>
        /// Scans this content for any known links and cross references them with their counterparts in the passed 
        /// link dictionary. (If a corresponding entry exists.)
        /// </summary>
        /// <param name="linkDitionary">The ILinkDictionary with which to cross reference links encountered in this 
        /// content.</param>
        void UpdateLinks(ILinkDictionary linkDitionary);

        /// <summary>
        /// Temporarily suspends the link updating process.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes a temporarily suspended link updating process.
        /// </summary>
        void Resume();

        /// <summary>
        /// Aborts the link updating process.
        /// </summary>
        void Abort();
    }
}
