namespace Brabefen.Licensing.LowLevel
{
    /// <summary>
    /// Low-level licensing classes. The namespace is imported by the copy settings dialogs; none of
    /// them uses a type of it.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
