namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// An action run directly by ActionExecutor.
    /// </summary>
    public interface IDirectActionWF
    {
    }
}
