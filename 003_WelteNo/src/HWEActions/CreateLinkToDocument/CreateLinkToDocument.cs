using System;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using Microsoft.SharePoint.Client;
using PathIO = System.IO.Path;
using static FenmeBex.Activities.Common.SpExtensions;
using Org.BouncyCastle.Asn1.Ocsp;
using ActiveDs;
using ListItem = Microsoft.SharePoint.Client.ListItem;


namespace WelteNo
{
    /// <summary>
    /// Places a link page (.aspx) to a file into a target folder. The folder and the file can sit
    /// on different contexts, each with its own credentials.
    /// </summary>
    [WFAction(ID = "{af47b04c-8bd5-4d42-b026-3c115f6b3f6f}")]
    public class CreateLinkToDocument : DirectActionWF<CreateLinkToDocumentInput, CreateLinkToDocumentOutput>, ISPWF
    {
        public string FileUrl { get; protected set; }
        public string FolderUrl { get; protected set; }

        public string SourceTokenOrLoginPass { get; protected set; }
        public string TargetTokenOrLoginPass { get; protected set; }

        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        
        public CreateLinkToDocument(CreateLinkToDocumentInput input) : base(input)
        {

            FileUrl = input.FileUrl;            
            FolderUrl = input.FolderUrl;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
            
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(FileUrl)) throw new ParameterEmptyException("FileUrl");
            if (string.IsNullOrWhiteSpace(FolderUrl)) throw new ParameterEmptyException("FolderUrl");

        }

        private SharePoint folderSP { get; set; }
        private SharePoint fileSP { get; set; }

        protected override async Task<CreateLinkToDocumentOutput> ActionBody()
        {
            ValidateArguments();

            // Two contexts are opened because the folder and the file may need different
            // credentials. All writes go through folderSP.
            folderSP = await CreateContextAsyncEx(FolderUrl, TargetTokenOrLoginPass);
            fileSP = await CreateContextAsyncEx(FileUrl, SourceTokenOrLoginPass);

            #region General Actions
            // Example: ".../sites/a/Docs/Reports" gives folderName "Reports". A URL without any
            // '/' throws.
            string[] arr = FolderUrl.Split('/');
            if (arr.Length == 1) throw new HweException("Что то пошло не так, проверьте ссылку на папку с List- типом");
            string folderName = arr[arr.Length - 1];
            string folderRelativeUrl = GetRelativeUrl(FolderUrl);


            string fileName = FileUrl.Split('/').Last();
            string fileRelativeUrl = GetRelativeUrl(FileUrl);


            // Example: "/sites/a/Docs/Reports" with folderName "Reports" gives "/sites/a/Docs".
            // The target folder is therefore expected to sit directly under the list root.
            string listUrl = folderRelativeUrl.Replace($"/{folderName}", "");
            WriteToLog($"List: {listUrl}");

            List list = null;

            // Loads only the properties logged below and those CreateDocumentLink reads. Reading
            // any other list property would fail as not initialized.
            folderSP.NewQuery().ExecuteQuery(() => {
                list = folderSP.cnt.Web.GetList(listUrl);
                folderSP.cnt.Load(list, l => l.Title, l => l.BaseType, l => l.ContentTypesEnabled, l => l.RootFolder);
            }, "cant get list");


            WriteToLog($"[+] List Title  {list.Title}");
            WriteToLog($"[+] List BaseType  {list.BaseType}");
            WriteToLog($"[+] List RootFolder  {list.RootFolder}");
            WriteToLog($"[+] List RootFolder.ServerRelativeUrl  {list.RootFolder.ServerRelativeUrl}");
            WriteToLog($"[+] List RootFolder.Url  {list.RootFolder.Url}");
            WriteToLog($"[+] List RootFolder.UlrEncode  {System.Web.HttpUtility.UrlEncode(list.RootFolder.Url)}");
            WriteToLog($"[+] List RootFolder.UlrEncode(ServerRelativeUrl)  {System.Web.HttpUtility.UrlEncode(list.RootFolder.ServerRelativeUrl)}");
            WriteToLog($"[+] List RootFolder.Name  {list.RootFolder.Name}");


            // Index 0 is the target folder, resolved through the target context. Index 1 is the
            // source file, resolved through the source context.
            RemoteItem[] remoteItems = new RemoteItem[] { await folderSP.GetItemByUrl(FolderUrl), await fileSP.GetItemByUrl(FileUrl) };

            string rootLink = FolderUrl.Split('/').Take(3).JoinStrings("/");


            // The link keeps the file name with its extension. ".aspx" is appended later, giving
            // e.g. "report.docx.aspx".
            CreateDocumentLink(list, FileUrl.Split('/').Last(), rootLink + fileRelativeUrl, remoteItems[0].Folder);

            return new CreateLinkToDocumentOutput();

            #endregion




        }

        /// <summary>
        /// Creates a link to a document object in the specified folder of a document library.
        /// </summary>
        /// <param name="list">The list in the document library to create the link to the document object in.</param>
        /// <param name="documentName">The name to use for the link to the document object.</param>
        /// <param name="documentUrl">The URL that the new link should point to.</param>
        /// <param name="folder">The target folder object</param>
        public void CreateDocumentLink(List list, string documentName, string documentUrl, Folder folder)
        {
            // Make sure the list is a document library list.
            if (list.BaseType != BaseType.DocumentLibrary)
            {
                throw new Exception("The specified folder does not belong to a document library.");
            }

            // Locate the list's ContentType for links to documents.
            // The list ContentType Name has a fixed English value but is also localizable.
            // However, we can use the parent site's AvailableContentTypes property and its GetById() method to find the base ContentType
            // by its ID, which does not vary by language or culture - so we can use that regardless of the site language settings.
            ContentType parentContentType = null;

            folderSP.NewQuery().ExecuteQuery(() => {
                parentContentType = list.ParentWeb.AvailableContentTypes.GetById("0x01010A");
                folderSP.cnt.Load(parentContentType);
                folderSP.cnt.Load(list.ContentTypes);
            }, "Could not find content type 'Link to a Document' on the current site.");

            // The list copy of the type shares this localized name, so the list lookup below
            // matches by name.
            string linkToADocumentLocalizedName = parentContentType.Name;


            var myCType = list.ContentTypes.Where(l => l.Name == linkToADocumentLocalizedName).FirstOrDefault();

            if (myCType == null)
            {
                WriteToLog($"Adding content type '{linkToADocumentLocalizedName}' (Link to a Document) to the document library.");
                // Runs as one batch. The list content types are reloaded so that the lookup below
                // sees the newly added type.
                folderSP.NewQuery().ExecuteQuery(() => {
                    // First ensure the list Has ContentTypesEnabled, otherwise exception occurs.
                    if (!list.ContentTypesEnabled)
                    {
                        list.ContentTypesEnabled = true;
                        list.Update();
                    }
                    list.ContentTypes.AddExistingContentType(parentContentType);
                    list.Update();
                    folderSP.cnt.Load(list.ContentTypes);
                }); ;

                myCType = list.ContentTypes.Where(l => l.Name == linkToADocumentLocalizedName).FirstOrDefault();
                if (myCType == null)
                {
                    throw new HweException($"Could not find content type '{linkToADocumentLocalizedName}' (Link to a Document) among the current list content types.");
                }
            }


            // Determine whether the specified URL contains a file extension.
            string extension = string.Empty;
            // Example: ".../Docs/report.docx" gives "docx". With no period, or with a trailing
            // period, the extension stays empty and the page gets no icon overlay.
            int periodIndex = documentUrl.LastIndexOf('.');
            if (periodIndex > 0 && !documentUrl.EndsWith("."))
            {
                extension = documentUrl.Substring(periodIndex + 1);
            }

            documentUrl = new Uri(documentUrl).AbsolutePath;

            // Create the APX content that will be used to redirect to the document.
            string content = RedirectAspxPage(documentUrl, extension, myCType.Id.ToString());

            // Create the new file to contain the link.
            FileCreationInformation newFile = new FileCreationInformation();
          
            // Overwrite is left unset, so adding fails if a link of this name already exists in
            // the folder.
            newFile.Url = documentName + ".aspx";
            newFile.Content = System.Text.Encoding.UTF8.GetBytes(content);

            // The new item gets the list's link content type and a URL field holding the same path
            // as the page, with the document name as description.
            folderSP.NewQuery().ExecuteQuery(() => {
                // Add the file to the specified folder.
                ListItem listItem = folder.Files.Add(newFile).ListItemAllFields;
                // Set the file's managed properties.
                listItem["ContentTypeId"] = myCType.Id;
                FieldUrlValue url = new FieldUrlValue() { Description = documentName, Url = documentUrl };
                listItem["URL"] = url;
                listItem.Update();
            }); ;
        }

        /// <summary>
        /// Generates the AAPX used to redirect a link to a document object to the actual document.
        /// </summary>
        /// <param name="url">The URL that the new link should point to.</param>
        /// <param name="extension">The file extension of the document object.</param>
        /// <returns>Returns the text content of the APX page.</returns>
        private string RedirectAspxPage(string url, string extension, string contentTypeId)
        {
            StringBuilder sb = new StringBuilder(); 
            sb.AppendFormat("<%@ Assembly Name='Microsoft.SharePoint, Version={0}.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>", folderSP.cnt.ServerVersion.Major);
            sb.AppendLine();
            sb.AppendLine("<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>");
            sb.AppendLine("<%@ Import Namespace='System.IO' %>");
            sb.AppendLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
            sb.AppendLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
            sb.AppendLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
            sb.AppendLine("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
            sb.AppendLine("<Head> <META Name='progid' Content='SharePoint.Link'>");
            sb.AppendLine("<!--[if gte mso 9]><xml>");
            sb.AppendLine("<mso:CustomDocumentProperties>");
            // Writes the ID of the list's copy of the content type, not the site-level type.
            sb.AppendFormat("<mso:ContentTypeId msdt:dt=\"string\">{0}</mso:ContentTypeId>",contentTypeId);
            sb.AppendLine(); 
            if (!string.IsNullOrEmpty(extension))
            {
                // Value format is "|ext|linkoverlay.gif", e.g. "|docx|linkoverlay.gif".
                sb.AppendFormat("<mso:IconOverlay msdt:dt=\"string\">|{0}|linkoverlay.gif</mso:IconOverlay>", extension);
                sb.AppendLine();
            }
            // URL field values take the form "url, description". Here the path fills both parts.
            sb.AppendFormat("<mso:URL msdt:dt=\"string\">{0}, {0}</mso:URL>", url);
            sb.AppendLine();
            sb.AppendLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");
            sb.AppendLine("</mso:CustomDocumentProperties>");
            sb.AppendLine("</xml><![endif]-->");
            sb.AppendLine("</head>");
            sb.AppendLine("    <body>");
            sb.AppendLine("        <form id='Form1' runat='server'>");
            // Sends the browser on to the URL stored with the item.
            sb.AppendLine("            <SharePoint:UrlRedirector id='Redirector1' runat='server' />");
            sb.AppendLine("        </form>");
            sb.AppendLine("    </body>");
            sb.AppendLine("</html>");
            return sb.ToString();
        }
    }
}
