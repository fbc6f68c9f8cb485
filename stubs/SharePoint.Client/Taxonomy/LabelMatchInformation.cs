// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): which terms a label search finds.
namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class LabelMatchInformation : ClientObject
    {
        public LabelMatchInformation(ClientRuntimeContext context) : base(context)
        {
        }

        public string TermLabel { get; set; }
        public bool TrimUnavailable { get; set; }
    }
}
