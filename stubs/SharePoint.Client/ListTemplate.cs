// Stand-in for Microsoft.SharePoint.Client (CSOM): a list template of the in-memory SharePoint.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ListTemplate : ClientObject
    {
        internal ListTemplate(ClientRuntimeContext context, string name, int type) : base(context, null)
        {
            Name = name;
            ListTemplateTypeKind = type;
        }

        public string Name { get; private set; }
        public int ListTemplateTypeKind { get; private set; }

        internal static IEnumerable<ListTemplate> Standard(ClientRuntimeContext context)
        {
            // Gives a fixed eight templates, the same for every web; CSOM lists whatever templates
            // the web's features provide.
            var templates = new Dictionary<string, int>
            {
                { "Custom List", 100 }, { "Document Library", 101 }, { "Links", 103 }, { "Announcements", 104 },
                { "Contacts", 105 }, { "Calendar", 106 }, { "Tasks", 107 }, { "Picture Library", 109 },
            };
            return templates.Select(t => new ListTemplate(context, t.Key, t.Value)).ToList();
        }
    }
}
