// Stand-in for Microsoft.SharePoint.Client (CSOM): the value of a lookup field.
namespace Microsoft.SharePoint.Client
{
    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; internal set; }
    }
}
