// Stand-in for Microsoft.SharePoint.Client (CSOM): a value the in-memory SharePoint fills at ExecuteQuery.
namespace Microsoft.SharePoint.Client
{
    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }
}
