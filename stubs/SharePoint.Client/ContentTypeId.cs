// Stand-in for Microsoft.SharePoint.Client (CSOM): the id of a content type.
namespace Microsoft.SharePoint.Client
{
    public class ContentTypeId
    {
        internal ContentTypeId(string value)
        {
            StringValue = value;
        }

        public string StringValue { get; private set; }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
