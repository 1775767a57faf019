namespace Brabefen.Licensing.Office365
{
    /// <summary>
    /// Office 365 licensing classes. The namespace is imported by the copy settings dialogs; none of
    /// them uses a type of it.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
