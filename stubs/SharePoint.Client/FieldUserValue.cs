// Stand-in for Microsoft.SharePoint.Client (CSOM): the value of a person field.
namespace Microsoft.SharePoint.Client
{
    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; internal set; }
    }
}
