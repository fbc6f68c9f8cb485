using System.Collections.Generic;
using System.Security;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Field values as text, and CAML to find items by a value.
    /// </summary>
    public static class ListHelper
    {
        /// <summary>
        /// A field value as text, with the parts some types carry beside it (a link's Description).
        /// </summary>
        public class FieldValue
        {
            public FieldValue(string value)
            {
                Value = value;
                AdditionalValues = new Dictionary<string, string>();
            }

            public string Value { get; private set; }

            public Dictionary<string, string> AdditionalValues { get; private set; }
        }

        /// <summary>
        /// A view of the items, in all folders, whose field has this text value.
        /// </summary>
        public static string BuildCamlQuery(string fieldName, string value)
        {
            return string.Format("<View Scope='RecursiveAll'><Query><Where><Eq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Eq></Where></Query></View>",
                SecurityElement.Escape(fieldName), SecurityElement.Escape(value));
        }
    }
}
