// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a term as the value of a managed metadata field.
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyFieldValue : ClientObject
    {
        internal TaxonomyFieldValue(ClientRuntimeContext context) : base(context)
        {
        }

        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; }
    }
}
