/*
 * Writes a string as a UTF-8 file to a SharePoint location given by one full file URL. The
 * constructor copies the input and casts the overwrite code to OverwriteKind. ActionBody validates
 * only FileUrl, connects through it and splits the URL at its last slash into folder and file
 * name. It applies the same naming and overwrite rules as the upload-from-file action and adds the
 * file within one query execution.
 */
using System;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class CreateDocumentFromTextInput : WFActionInput
    {
        public string Text { get; set; }
        public string FileUrl { get; set; }
        public int Overwrite { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class CreateDocumentFromTextOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{7C3255A9-8C79-4B24-9E92-E4A1182B4C92}")]
    public class CreateDocumentFromText : DirectActionWF<CreateDocumentFromTextInput, CreateDocumentFromTextOutput>, ISPWF
    {
        public string Text { get; protected set; }
        public string FileUrl { get; protected set; }
        public OverwriteKind Overwrite { get; protected set; }

        public enum OverwriteKind
        {
            Overwrite,
            NotOverwrite,
            AppendUniqueIdentifier
        }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public CreateDocumentFromText(CreateDocumentFromTextInput input) : base(input)
        {
            Text = input.Text;
            FileUrl = input.FileUrl;
            Overwrite = (OverwriteKind)input.Overwrite;
            TokenOrLoginPass = input.TokenOrLoginPass;

        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(FileUrl))
            {
                throw new ParameterEmptyException(nameof(FileUrl));
            }
        }

        protected override async Task<CreateDocumentFromTextOutput> ActionBody()
        {
            ValidateArguments();
            var context = new SharePoint(this);
            context.Connect(FileUrl, AuthFromWF);

            context.TokenOrLoginPass = TokenOrLoginPass;

            var parsedUrl = new FenmeBex.Activities.DTO.Url(FileUrl);

            var name = parsedUrl.AbsoluteUrl.Substring(
                      parsedUrl.AbsoluteUrl.LastIndexOf("/") + 1);
            var info = new FileCreationInformation();

            info.Url = Overwrite == OverwriteKind.AppendUniqueIdentifier
                ? System.IO.Path.GetFileNameWithoutExtension(name) + "_" + Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(name)
                : name;
            // Only the Overwrite mode lets an existing file be replaced; NotOverwrite,
            // AppendUniqueIdentifier and out-of-range codes all send false.
            info.Overwrite = (Overwrite == OverwriteKind.Overwrite);
            // Text is not validated, so a null value throws here, while an empty string yields a
            // zero-byte file.
            info.Content = System.Text.Encoding.UTF8.GetBytes(Text);

            var folderUrl = parsedUrl.AbsoluteUrl.Substring(0, parsedUrl.AbsoluteUrl.Length - name.Length - 1);


            var folder = context.GetFolderByAbsoluteUrl(folderUrl);

            await context.NewQuery().ExecuteQueryAsync(() =>
            {
                folder.Files.Add(info);
            });


            return new CreateDocumentFromTextOutput();
        }
    }
}
