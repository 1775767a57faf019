using System;

namespace Brabefen
{
	/// <summary>
	/// Defines the status a row can be in.
	/// </summary>
	public enum MigrationStatus
	{
		/// <summary>Row has been added to a list and has not been imported.</summary>
		Added,
		/// <summary>Row has been imported from a source.</summary>
		Imported,
		/// <summary>Row has been imported and has been validated with a target server.</summary>
		MigrationReady,
		/// <summary>Row has been imported, validated and failed to move to target.</summary>
		MigrationFailed,
		/// <summary>Row has been imported and has been validated and moved to a target.</summary>
		MigrationSucceeded
	}

    /// <summary>
    /// This enumeration provides a set of button options with which to setup the FreeTextContainer.
    /// This will be loaded from the Utils.FTContainerInfo class for the property being represented.
    /// </summary>
    [Flags]
    public enum FreeTextButtonSet
    {
        /// <summary>No buttons</summary>
        None = 0,

        /// <summary>Add button.</summary>
        Add = 0x01,
        /// <summary>Edit button.</summary>
        Edit = 0x02,                
        /// <summary>Edit with regular expression button.</summary>
        RegEx = 0x03         
    }

	/// <summary>
	/// Defines the heigh textboxes in the FreeTextContainer can be.
	/// </summary>
    public enum TextBoxSize
    {
        /// <summary>Small text box containing a single line.</summary>
        Small,
         /// <summary>Medium text box containing approximatley 3 lines at a time.</summary>
        Medium,
         /// <summary>Large text box containing many lines at once.</summary>
        Large
    }

    /// <summary>
    /// Castable enumeration that declares the various types of text entry methods.
    /// This is used mainly with the UI objects like the MLTextBox and the SearchAndReplace option when setting rules.
    /// </summary>
    public enum TextEntryType
    {
        /// <summary>The text should be castable to a string.</summary>
        String,
        /// <summary>The text should be castable to an Integer.</summary>
        Integer,
        /// <summary>The text should be castable to a Boolean.</summary>
        Bool,        
        /// <summary>The text should be castable to an Float.</summary>
        Float
    }
}

namespace Brabefen.Data
{
    /// <summary>
	/// Defines the method a file or directory must be conform to in order to qualify for t
	/// the FileMapping.
	/// </summary>
    public enum FilterOperand
    {
        /// <summary>Located item must match filter value.</summary>
        Equals,
        /// <summary>Located item should start with the filter value.</summary>
        StartsWith,
        /// <summary>Located item should not contain the filter value.</summary>
        NotContains,
        /// <summary>Located item should contain the filter value.</summary>
        Contains,
        /// <summary>Located item should be contained by the specified value.</summary>
        ContainedBy,
        /// <summary>Located item should match the specified value based on regular expression.</summary>
        RegularExpression,
        /// <summary>Located item should end with the filter value.</summary>
        EndsWith,
        /// <summary>Located item must not match filter value.</summary>
        NotEquals
    }
}
