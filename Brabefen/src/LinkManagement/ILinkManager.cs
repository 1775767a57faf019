using System;
using System.Web;

namespace Brabefen.LinkManagement
{
    /// <summary>
    /// Defines the required members and behaviors that link managers must have.
    /// </summary>
    public interface ILinkManager
    {
        /// <summary>
        /// Raised when link dictionaries have begun mapping links.
        /// </summary>
        event EventHandler LinkMappingStart;

        /// <summary>
        /// Raised when link dictionaries have reported a change in progress.
        /// </summary>
        /// <remarks>
        /// The newly reported completion percentage is passed as the dProgress parameter of the handler.
        /// </remarks>
        event ProgressHandler LinkMappingProgress;

        /// <summary>
        /// Raised when a link dictionary encounters a duplicate link while mapping.
        /// </summary>
        event LinkDuplicateHandler LinkDuplicateFound;

        /// <summary>
        /// Raised when a link dictionary begins mapping a different page.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler PageMapped;

        /// <summary>
        /// Raised when any dictionary has generated a new message about its progress.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler LinkMappingStatus;

        /// <summary>
        /// Raised when all link dictionaries have completed their mapping process.
        /// </summary>
        event EventHandler LinkMappingEnd;

        /// <summary>
        /// Raised when the LinkManager begins updating links.
        /// </summary>
        event EventHandler LinkUpdatingStart;

        /// <summary>
        /// Raised when the LinkManager reports a change in its estimated progress.
        /// </summary>
        /// <remarks>
        /// The newly reported completion percentage is passed as the dProgress parameter of the handler.
        /// </remarks>
        event ProgressHandler LinkUpdatingProgress;

        /// <summary>
        /// Raised when the LinkManager is in the process of updating links and generates a status message.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler LinkUpdatingStatus;


        /// <summary>
        /// Raised when a link source completes the update of an individual link.
        /// </summary>
        event LinkUpdateHandler LinkUpdated;

        /// <summary>
        /// Raised when the LinkManager has finished updating all links.
        /// </summary>
        event EventHandler LinkUpdatingEnd;

        /// <summary>
        /// Raised when the LinkManager is scanning a different content item.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler PageScanned;

        /// <summary>
        /// Begins the linking/mapping process according to the data provided at construction time.
        /// </summary>
        /// <returns>True, or false if there were any errors during the linking process.</returns>
        bool ManageLinks();
    }
}
