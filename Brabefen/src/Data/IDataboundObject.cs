/*
 * Declares begin, end and commit edit calls for an object.
 */
namespace Brabefen.Data
{
	public interface IDataboundObject
	{
		void BeginEdit();
		void EndEdit();
		void CommitChanges();
	}
}
