namespace Brabefen.Explorer.Dialogs
{
	/// <summary>
	/// The explorer's dialogs. The namespace is imported by the property mapping widgets; none of its
	/// dialogs is part of this library.
	/// </summary>
	public static class NamespaceDoc
	{
	}
}
