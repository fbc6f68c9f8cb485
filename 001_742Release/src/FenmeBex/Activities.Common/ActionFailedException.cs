namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// The action could not do what it was asked to.
    /// </summary>
    public class ActionFailedException : HweException
    {
        public ActionFailedException(string message) : base(message)
        {
        }
    }
}
