namespace Brabefen
{
    /// <summary>
    /// Options of an action (Action.Settings). The actions of this program keep their options in
    /// their own classes and return none.
    /// </summary>
    public class ActionSettings
    {
    }
}
