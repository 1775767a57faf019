namespace Brabefen.Explorer
{
	/// <summary>
	/// Marks an object that an action's log can name as the item it worked on.
	/// </summary>
	public interface ILogRecord
	{
	}
}
