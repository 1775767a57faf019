using System;
using System.ComponentModel;

namespace Brabefen.Data
{
	/// <summary>
	/// Tracks a single focused index separately from a set of selected indices. The two can differ.
	/// </summary>
	public interface ISelectableList
	{		
		/// <summary>
		/// Gets or sets the highlighted (focused) property.
		/// </summary>
		PropertyDescriptor SelectedProperty { get; set;	}
                        
		/// <summary>
		/// Gets or sets the highlighted (focused) index in the list.  This index can be outside the bounds of the 
		/// list and will not fire a property changed event.
		/// </summary>
		int CurrentIndex { get; set; }
			
		/// <summary>
		/// Returns the highlighted (focused) object in the list.  This object does not have to be checked or part 
		/// of the group actually selected.
		/// </summary>
		object CurrentObject { get; }

		/// <summary>
		/// Gets or Sets the selected indices in the list.
		/// </summary>
		int[] SelectedIndices { get; set; }

		/// <summary>
		/// Gets the list of selected objects in the list.
		/// </summary>
		object[] SelectedObjects { get;	}

		//Event handlers
		event EventHandler SelectedIndicesChanged;
		/// <summary>
		/// Raised when CurrentIndex changes, separately from changes to the selected indices.
		/// </summary>
		event EventHandler CurrentIndexChanged;
    }
}
