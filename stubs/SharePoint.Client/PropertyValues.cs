// Stand-in for Microsoft.SharePoint.Client (CSOM): the property bag of an in-memory folder.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class PropertyValues
    {
        internal PropertyValues(Dictionary<string, object> values)
        {
            FieldValues = values;
        }

        public Dictionary<string, object> FieldValues { get; private set; }
    }
}
