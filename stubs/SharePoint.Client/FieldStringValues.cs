// Stand-in for Microsoft.SharePoint.Client (CSOM): the values of a list item as text.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class FieldStringValues
    {
        internal FieldStringValues(Dictionary<string, string> values)
        {
            FieldValues = values;
        }

        public Dictionary<string, string> FieldValues { get; private set; }

        public string this[string fieldName]
        {
            get
            {
                string value;
                return FieldValues.TryGetValue(fieldName, out value) ? value : null;
            }
        }
    }
}
