namespace Brabefen.Data
{
    /// <summary>
    /// Which member of a property descriptor is used when comparing
    /// </summary>
    public enum PropertyDescriptorCompareMethod
    {
        /// <summary>
        /// Explicit values keep stored or serialized choices stable if members are reordered.
        /// </summary>
        Name = 0,
        DisplayName = 1
    }
}
