// Stand-in for Microsoft.SharePoint.Client (CSOM): the lists of an in-memory web.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web web;

        internal ListCollection(ClientRuntimeContext context, Web web)
            : base(context, () => web.Node.Lists.Select(l => new List(context, () => l)).ToList())
        {
            this.web = web;
        }

        public List Add(ListCreationInformation parameters)
        {
            ListNode created = null;
            Context.AddQuery(() =>
            {
                if (web.Node.Lists.Any(l => string.Equals(l.Title, parameters.Title, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException(string.Format("A list, survey, discussion board, or document library with the specified title already exists in this Web site: {0}.", parameters.Title), "Microsoft.SharePoint.SPException", -2130575342);
                // Only the title and template are taken here; CSOM also applies the creation
                // information's URL and description to the new list.
                created = new ListNode(web.Node, parameters.Title, parameters.ListTemplate != null ? parameters.ListTemplate.ListTemplateTypeKind : parameters.TemplateType);
                web.Node.Lists.Add(created);
            });
            return new List(Context, () => created);
        }

        public List GetByTitle(string title)
        {
            return new List(Context, () =>
            {
                var list = web.Node.Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
                if (list == null) throw ServerErrors.Argument(string.Format("List '{0}' does not exist at site with URL '{1}'.", title, web.Node.Url));
                return list;
            });
        }

        public List GetById(Guid id)
        {
            return new List(Context, () =>
            {
                var list = web.Node.Lists.FirstOrDefault(l => l.Id == id);
                if (list == null) throw ServerErrors.ListNotFound(id.ToString());
                return list;
            });
        }
    }
}
