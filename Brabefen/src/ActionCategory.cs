namespace Brabefen
{
    /// <summary>
    /// The menu group an action is listed under (Action.ActionCategory); the actions of this
    /// program name none.
    /// </summary>
    public class ActionCategory
    {
    }
}
