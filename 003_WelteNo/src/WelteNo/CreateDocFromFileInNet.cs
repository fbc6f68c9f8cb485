/*
 * Uploads a file from the local file system into a SharePoint folder given by absolute URL. The
 * constructor copies the workflow input into properties and turns the integer overwrite code into
 * OverwriteKind. ActionBody checks the two required paths, connects using the folder URL, and
 * picks the target file name from the overwrite mode. It then reads the bytes and adds the file to
 * the folder inside one query execution, returning an empty output.
 */
using System;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using System.Threading.Tasks;
using System.IO;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class CreateDocFromFileInNetInput : WFActionInput
    {
        public string FilePath { get; set; }
        public string ParentFolderUrl { get; set; }
        public int Overwrite { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class CreateDocFromFileInNetOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{1A9C0D9E-0FC5-4B91-AA0D-22A43033CADE}")]
    public class CreateDocFromFileInNet : DirectActionWF<CreateDocFromFileInNetInput, CreateDocFromFileInNetOutput>, ISPWF
    {
        public string FilePath { get; protected set; }
        public string ParentFolderUrl { get; protected set; }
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

        public CreateDocFromFileInNet(CreateDocFromFileInNetInput input) : base(input)
        {
            FilePath = input.FilePath;
            ParentFolderUrl = input.ParentFolderUrl;
            // The cast does not check the range: 0, 1 and 2 map to the members in order, and any
            // other number behaves like NotOverwrite below, since it is neither
            // AppendUniqueIdentifier nor Overwrite.
            Overwrite = (OverwriteKind)input.Overwrite;
            TokenOrLoginPass = input.TokenOrLoginPass;

        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(FilePath))
            {
                throw new ParameterEmptyException(nameof(FilePath));
            }

            if (string.IsNullOrWhiteSpace(ParentFolderUrl))
            {
                throw new ParameterEmptyException(nameof(ParentFolderUrl));
            }
        }

        protected override async Task<CreateDocFromFileInNetOutput> ActionBody()
        {
            ValidateArguments();
            var context = new SharePoint(this);
            context.Connect(ParentFolderUrl, AuthFromWF);

            context.TokenOrLoginPass = TokenOrLoginPass;

            var parsedUrl = new FenmeBex.Activities.DTO.Url(ParentFolderUrl);

            var info = new FileCreationInformation();

            // Only AppendUniqueIdentifier changes the name, inserting an underscore and a 32-digit
            // hex GUID before the extension, so C:\in\report.pdf becomes report_<guid>.pdf; the
            // other modes keep report.pdf.
            info.Url = Overwrite == OverwriteKind.AppendUniqueIdentifier
                ? Path.GetFileNameWithoutExtension(FilePath) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(FilePath)
                : Path.GetFileName(FilePath);
            info.Overwrite = (Overwrite == OverwriteKind.Overwrite);
            // The whole file is loaded into memory, and a missing or unreadable file throws here
            // before any SharePoint request is made.
            info.Content = System.IO.File.ReadAllBytes(FilePath);

            var folder = context.GetFolderByAbsoluteUrl(parsedUrl.AbsoluteUrl);

            await context.NewQuery().ExecuteQueryAsync(() =>
            {
                folder.Files.Add(info);
            });


            return new CreateDocFromFileInNetOutput();
        }
    }
}
