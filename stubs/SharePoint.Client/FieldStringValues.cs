// Stand-in for Microsoft.SharePoint.Client (CSOM): the values of a list item as text.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class FieldStringValues : ClientObject
    {
        internal FieldStringValues(ClientRuntimeContext context, Dictionary<string, string> values) : base(context)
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
