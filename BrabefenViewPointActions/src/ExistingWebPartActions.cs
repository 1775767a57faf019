/*
 * Three values naming what to do with existing web parts: preserve, close or delete.
 */
using Brabefen.ViewPoint.Actions.Properties;

namespace Brabefen.ViewPoint.Actions
{
	public enum ExistingWebPartActions
	{
		Preserve,
		Close,
		Delete
	}
}
