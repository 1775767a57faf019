/*
 * Mirrors IDataboundObject's edit calls for a list and adds batch delete and single-property batch
 * update.
 */
using System.ComponentModel;

namespace Brabefen.Data
{
	public interface IDataboundList
	{
		//IDatabounObject
		void BeginEdit();
		void EndEdit();
		void CommitChanges();

		//Batch methods
		void BatchDelete( object[] arrObjects );
		void BatchUpdate( object[] arrObjects, PropertyDescriptor property, object oValue );		
	}
}
