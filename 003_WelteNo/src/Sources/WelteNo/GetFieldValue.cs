/*
 * Reads one field of a single SharePoint list item, found by its URL, and returns the value as
 * text. The constructor copies the input. ActionBody rejects a blank field name or item URL, looks
 * up the field on the item's parent list and loads it in one round trip. It then reads the item's
 * value under the field's internal name.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.IO;
using Field = Microsoft.SharePoint.Client.Field;
using Folder = Microsoft.SharePoint.Client.Folder;

namespace WelteNo
{
    public class GetFieldValueInput : WFActionInput
    {
        public string Field { get; set; }
        public string ListItemUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
        public GetFieldValueInput()
            : base()
        { }
    }

    public class GetFieldValueOutput : WFActionOutput
    {
        public string Variable { get; set; }
        public GetFieldValueOutput()
            : base()
        { }
    }

    [WFAction(ID = "{7BDCFBC0-65B0-4D8A-BE58-4805FC13B9AF}")]
    public class GetFieldValue : DirectActionWF<GetFieldValueInput, GetFieldValueOutput>, ISPWF
    {
        public string Field { get; protected set; }
        public string ListItemUrl { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public GetFieldValue(GetFieldValueInput input)
            : base(input)
        {
            Field = input.Field;
            ListItemUrl = input.ListItemUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            // Whitespace-only names count as empty, so " " fails here before any connection is
            // opened.
            if (string.IsNullOrWhiteSpace(Field))
                throw new ParameterEmptyException("Field");

            if (string.IsNullOrWhiteSpace(ListItemUrl))
                throw new ParameterEmptyException("ListItemUrl");
        }

        protected override async Task<GetFieldValueOutput> ActionBody()
        {
           string Variable = string.Empty;

           ValidateArguments();

           SharePoint SP = SharePoint.Create(ListItemUrl, TokenOrLoginPass);

           ListItem item = SP.web.GetListItemByUrl(ListItemUrl);

           // GetByInternalNameOrTitle accepts either form, so a caller may pass the display title.
           // The value is then read by the resolved InternalName: a title "Due Date" whose
           // internal name is "DueDate" reads item["DueDate"].
           Field field = item.ParentList.Fields.GetByInternalNameOrTitle(Field);
           SP.Load(field);

           await SP.ExecuteQueryAsync();

           // A null value and one whose text is blank both leave Variable as the empty string;
           // otherwise the value's ToString result is returned.
           if (!string.IsNullOrWhiteSpace(item[field.InternalName]?.ToString()))
           {
              Variable = item[field.InternalName].ToString();
           }


           return new GetFieldValueOutput()
           {
              Variable = Variable
           };
        }
    }
}
