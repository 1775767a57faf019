using System;
using System.Collections.Generic;
using System.Web;

namespace Brabefen.LinkManagement
{
    /// <summary>
    /// Defines the required members and behaviors that link dictionaries must have
    /// </summary>
    public interface ILinkDictionary
    {
        /// <summary>
        /// Raised when the dictionary has begun mapping links.
        /// </summary>
        event EventHandler LinkMappingStart;

        /// <summary>
        /// Raised when the % complete of the dictionary mapping process changes.
        /// </summary>
        /// <remarks>
        /// The newly reported completion percentage is passed as the dProgress parameter of the handler.
        /// </remarks>
        event ProgressHandler LinkMappingProgress;

        /// <summary>
        /// Raised when the dictionary encounters a duplicate link while mapping.
        /// </summary>
        event LinkDuplicateHandler LinkDuplicateFound;

        /// <summary>
        /// Raised when the dictionary begins mapping links on a different page.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler PageMapped;

        /// <summary>
        /// Raised when a dictionary has generated a new message about its progress.
        /// </summary>
        /// <remarks>
        /// The status message is passed as the sMessage parameter of the handler.
        /// </remarks>
        event StatusHandler LinkMappingStatus;

        /// <summary>
        /// Raised when the dictionary has completed its mapping process.
        /// </summary>
        event EventHandler LinkMappingEnd;

        /// <summary>
        /// Maps a collection of relevant links and their representations in content created by a previous migration.
        /// </summary>
        void MapContentSourceURLs();

        /// <summary>
        /// Temporarily suspends the linking process.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes a temporarily suspended linking process.
        /// </summary>
        void Resume();

        /// <summary>
        /// Aborts the linking/mapping process.
        /// </summary>
        void Abort();

        /// <summary>
        /// Retrieves the new link that has a mapping for this link, or null if no mapping exists.
        /// </summary>
        /// <param name="oOldLink">An object that represents the old link.</param>
        /// <returns>An object representing the new link, or null.</returns>
        object LookUp(object oOldLink);

        /// <summary>
        /// Determines whether or not this dictionary should be used during link updating process.
        /// </summary>
        bool IncludeInUpdate { get; }

        /// <summary>
        /// Determines whether or not the query string components of links should be considered during the matching process.
        /// </summary>
        bool IgnoreQueryString { get; set; }

        /// <summary>
        /// Gets the name of the relevant lookup property or table that will be used to resolve links.
        /// </summary>
        string LookupProperty { get; }

        /// <summary>
        /// Gets the list of relevant tags to be considered when scanning for links during the mapping process.
        /// </summary>
        System.Collections.ICollection LinkTagNames { get; }
    }
}
