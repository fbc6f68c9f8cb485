namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Execution state of an action; Waiting means "not finished yet" to the executor.
    /// </summary>
    public enum State
    {
        Success = 0,
        Error = 1,
        Waiting = 2,
    }
}
