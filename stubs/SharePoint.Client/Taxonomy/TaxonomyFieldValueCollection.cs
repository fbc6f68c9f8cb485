// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the terms of a managed metadata field value, from its
// text form "wssid;#label|term guid;#wssid;#label|term guid".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyFieldValueCollection : ClientObjectCollection<TaxonomyFieldValue>
    {
        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField)
            : base(context, () => Parse(context, fieldValue))
        {
        }

        private static IEnumerable<TaxonomyFieldValue> Parse(ClientRuntimeContext context, string fieldValue)
        {
            var parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            for (var i = 0; i + 1 < parts.Length; i += 2)
            {
                var term = parts[i + 1].Split('|');
                yield return new TaxonomyFieldValue(context) { WssId = int.Parse(parts[i]), Label = term[0], TermGuid = term.Length > 1 ? term[1] : null };
            }
        }
    }
}
