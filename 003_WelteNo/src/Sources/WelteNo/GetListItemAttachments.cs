/*
 * Collects information about every attachment of one SharePoint list item into a dictionary keyed
 * by file name. The requested kind arrives as an integer in the input and is cast to
 * InformationKind. It selects whether each entry holds a path built from the list root folder, an
 * absolute URL, or the file size. ActionBody loads the item's attachments, its Id and the list
 * root folder in one round trip, then fills the dictionary in one switch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.IO;
using Field = Microsoft.SharePoint.Client.Field;
using Folder = Microsoft.SharePoint.Client.Folder;

namespace WelteNo
{
    public class GetListItemAttachmentsInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public int InformationType { get; set; }
        public string TokenOrLoginPass { get; set; }
        public GetListItemAttachmentsInput()
            : base()
        { }
    }

    public class GetListItemAttachmentsOutput : WFActionOutput
    {
        public Dictionary<string, object> Variable { get; set; }
        public GetListItemAttachmentsOutput()
            : base()
        { }
    }

    [WFAction(ID = "{B5D9FA46-2CAE-4E63-B330-CD58B72D4589}")]
    public class GetListItemAttachments : DirectActionWF<GetListItemAttachmentsInput, GetListItemAttachmentsOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }
        public InformationKind InformationType { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        /// <summary>
        /// The order matters: input 0 maps to Names, 1 to Urls and 2 to Sizes. Any other integer
        /// matches no case and yields an empty dictionary.
        /// </summary>
        public enum InformationKind
        {
            Names,
            Urls,
            Sizes
        }

        public GetListItemAttachments(GetListItemAttachmentsInput input)
            : base(input)
        {
            ListItemUrl = input.ListItemUrl;
            InformationType = (InformationKind)input.InformationType;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListItemUrl))
                throw new ParameterEmptyException("ListItemUrl");
        }

        protected override async Task<GetListItemAttachmentsOutput> ActionBody()
        {
           var Variable = new Dictionary<string, object>();

           ValidateArguments();

           SharePoint SP = SharePoint.Create(ListItemUrl, TokenOrLoginPass);

           ListItem listItem = SP.web.GetListItemByUrl(ListItemUrl);

           // Id and the root folder URL are loaded together with the attachments because the Names
           // case builds its path from them.
           SP.Load(listItem, i => i.AttachmentFiles, i => i.Id);
           SP.Load(listItem.ParentList.RootFolder, f => f.ServerRelativeUrl);
           await SP.ExecuteQueryAsync();

           switch (InformationType)
           {
              case InformationKind.Names:
                 foreach (var attachmentFile in listItem.AttachmentFiles)
                 {
                    // Keys drop every space. For example, "My File.pdf" on item 7 under root
                    // "/sites/a/Lists/Tasks" gives key "MyFile.pdf" and value
                    // "/sites/a/Lists/Tasks/Attachments/7/My File.pdf". Two names that become
                    // equal after removing spaces make Add throw.
                    Variable.Add(attachmentFile.FileName.Replace(" ", ""), listItem.ParentList.RootFolder.ServerRelativeUrl + "/Attachments/"+listItem.Id+"/"+ attachmentFile.FileName);
                 }
                 break;
              case InformationKind.Urls:
                 foreach (var attachmentFile in listItem.AttachmentFiles)
                 {
                    Variable.Add(attachmentFile.FileName.Replace(" ", ""), SP.MakeAbsoluteUrlFromServerRelativeUrl(attachmentFile.ServerRelativeUrl));
                 }
                 break;
              case InformationKind.Sizes:
                 foreach (var attachmentFile in listItem.AttachmentFiles)
                 {
                    // Sizes need a separate load per file, so each attachment costs one extra
                    // server round trip; the value stored is the file Length.
                    var file = SP.web.GetFileByServerRelativeUrl(attachmentFile.ServerRelativeUrl);
                    SP.Load(file, f => f.Length);
                    await SP.ExecuteQueryAsync();
                    Variable.Add(attachmentFile.FileName.Replace(" ", ""), file.Length);
                 }
                 break;
           }


           return new GetListItemAttachmentsOutput()
           {
              Variable = Variable
           };
        }
    }
}
