// Stand-in for Microsoft.SharePoint.Client (CSOM): the User Information List of an in-memory web, one item for each
// user and group, with the principal's id.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Web
    {
        /// <summary>
        /// SharePoint's own id of the Notes (About me) field of the User Information List.
        /// </summary>
        private static readonly Guid NotesFieldId = new Guid("{E241F186-9B94-415C-9F66-255CE7F86235}");

        private const int UserInformationTemplate = 112;

        /// <summary>
        /// The list is made when first asked for; users and groups made since then get their items.
        /// </summary>
        public List SiteUserInfoList
        {
            get { return new List(Context, () => UserInformationList(Node)); }
        }

        private static ListNode UserInformationList(WebNode web)
        {
            var list = web.Lists.FirstOrDefault(l => l.TemplateType == UserInformationTemplate);
            if (list == null)
            {
                list = new ListNode(web, "User Information List", UserInformationTemplate, "_catalogs/users");
                list.Fields.Add(new FieldNode("Name", "Account", FieldType.Text));
                list.Fields.Add(new FieldNode("Notes", "About me", FieldType.Note) { Id = NotesFieldId });
                web.Lists.Add(list);
            }
            foreach (var principal in web.Principals.Where(p => list.Items.All(i => i.Id != p.Id)))
            {
                var item = new ItemNode(list, principal.Id, list.RootFolder, 0);
                item.Values["Title"] = principal.Title;
                item.Values["Name"] = principal.LoginName;
                list.Items.Add(item);
            }
            return list;
        }
    }
}
