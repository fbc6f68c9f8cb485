namespace FenmeBex.Activities.Common.Exchange
{
    /// <summary>
    /// A value posted as JSON to a service of the maker (the Exchange token exchange).
    /// </summary>
    public class JsonRequest<T>
    {
        public JsonRequest(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
