namespace Brabefen.Actions
{
    /// <summary>
    /// One operation of a copy batch. Action.FireActionFinished stores the message it reports for
    /// the operation in StatusMessage.
    /// </summary>
    public interface ICopyOperation
    {
        string StatusMessage { get; set; }
    }
}
