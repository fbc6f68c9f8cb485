/*
 * Builds one kind of URL or path for a SharePoint list item, given the list GUID and the item id.
 * It connects with the stored TokenSharePoint rather than an input credential. It loads the list's
 * root folder URL, its forms and the whole item in one round trip. It then picks the result by the
 * UrlForm value cast from the input integer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.IO;
using Field = Microsoft.SharePoint.Client.Field;
using Folder = Microsoft.SharePoint.Client.Folder;

namespace WelteNo
{
    public class GetListItemUrlInput : WFActionInput
    {
        public Guid ItemGuid { get; set; }
        public int ItemId { get; set; }
        public string ListId { get; set; }
        public string ItemVersion { get; set; }
        public int DisplayForm { get; set; }
        public GetListItemUrlInput()
            : base()
        { }
    }

    public class GetListItemUrlOutput : WFActionOutput
    {
        public string Variable { get; set; }
        public GetListItemUrlOutput()
            : base()
        { }
    }

    [WFAction(ID = "{26E582D0-FC40-4726-9612-7BB4A53E4891}")]
    public class GetListItemUrl : DirectActionWF<GetListItemUrlInput, GetListItemUrlOutput>
    {
        public Guid ItemGuid { get; protected set; }
        public int ItemId { get; protected set; }
        public string ListId { get; protected set; }
        public string ItemVersion { get; protected set; }
        public UrlForm DisplayForm { get; protected set; }

        private SharePoint SP { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        /// <summary>
        /// Input integers map by position, 0 Display through 5 ParentFolderName; values outside
        /// that range match no case and return an empty string.
        /// </summary>
        public enum UrlForm
        {
            Display,
            Edit,
            Native,
            FullPath,
            PathWithoutFilename,
            ParentFolderName,
        }

        public GetListItemUrl(GetListItemUrlInput input)
            : base(input)
        {


            ItemGuid = input.ItemGuid;
            ItemId = input.ItemId;
            ListId = input.ListId;
            DisplayForm = (UrlForm)input.DisplayForm;
            ItemVersion = input.ItemVersion;
        }

        protected override async Task<GetListItemUrlOutput> ActionBody()
        {

            string Variable = string.Empty;

            SP = SharePoint.Create(null, TokenSharePoint, true, true);

            // No argument check runs before this line, so a missing or malformed ListId makes
            // Guid.Parse throw before any request.
            var list = SP.web.Lists.GetById(Guid.Parse(ListId));
            SP.Load(list, l => l.RootFolder.ServerRelativeUrl, f => f.Forms);

            ListItem item = list.GetItemById(ItemId);
            SP.Load(item);

            await SP.ExecuteQueryAsync();

            // Convert.ToString turns a null value into an empty string, so the path cases below
            // then return empty text instead of throwing.
            string fileRef = Convert.ToString(item["FileRef"]);
            string fileDirRef = Convert.ToString(item["FileDirRef"]);

            switch (DisplayForm)
            {
               case UrlForm.Display:
                  // The first form of the matching type is used. If the list has none,
                  // FirstOrDefault yields null and the result for item 5 is just "?ID=5".
                  Variable = list.Forms.Where(f => f.FormType == PageType.DisplayForm).Select(f => f.ServerRelativeUrl).FirstOrDefault() + "?ID=" + ItemId;
                  break;
               case UrlForm.Edit:
                  Variable = list.Forms.Where(f => f.FormType == PageType.EditForm).Select(f => f.ServerRelativeUrl).FirstOrDefault() + "?ID=" + ItemId;
                  break;
               case UrlForm.Native:
                  // For root "/sites/a/Lists/Tasks" and item 5 this gives
                  // "/sites/a/Lists/Tasks/5_.000".
                  Variable = list.RootFolder.ServerRelativeUrl + "/" + ItemId + "_.000";
                  break;
               case UrlForm.FullPath:
                  Variable = fileRef;
                  break;
               case UrlForm.PathWithoutFilename:
                  Variable = fileDirRef;
                  break;
               case UrlForm.ParentFolderName:
                  // Takes the text after the last slash, so "/sites/a/Docs/Sub" gives "Sub". With
                  // no slash, LastIndexOf returns -1, the start becomes 0 and the whole string is
                  // kept.
                  Variable = fileDirRef.Substring(fileDirRef.LastIndexOf('/') + 1);
                  break;
            }

            return new GetListItemUrlOutput()
            {
               Variable = Variable
            };
        }

    }
}
