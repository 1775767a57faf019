namespace Brabefen.Utilities
{
	/// <summary>
	/// Utility classes. The namespace is imported by widgets and actions; none of them uses a type of
	/// it from this library.
	/// </summary>
	public static class NamespaceDoc
	{
	}
}
