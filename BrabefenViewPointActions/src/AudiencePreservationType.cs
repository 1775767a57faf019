namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// Audience operation properties
    /// </summary>
    public enum AudiencePreservationType
    {
        /// <summary>
        /// Preserve existing audiences
        /// </summary>
        PreserveExisting,
        /// <summary>
        /// Overwrite existing Audiences that have the same name
        /// </summary>
        UpdateExisting,
        /// <summary>
        /// Remove all existing Audiences before applying copied audiences
        /// </summary>
        OverwriteExisting
    }
}
