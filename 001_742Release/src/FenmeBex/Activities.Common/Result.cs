namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// The outcome of a call: its output, or the error it ended with.
    /// </summary>
    public class Result<T>
    {
        public bool IsSuccess { get; private set; }
        public T Output { get; private set; }
        public string Error { get; private set; }

        public static Result<T> Success(T output)
        {
            return new Result<T> { IsSuccess = true, Output = output };
        }

        public static Result<T> Failure(string error)
        {
            return new Result<T> { Error = error };
        }
    }
}
