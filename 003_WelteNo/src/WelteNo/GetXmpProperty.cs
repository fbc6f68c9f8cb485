/*
 * Reads one XMP metadata value from a SharePoint file and returns it as Output. ActionBody
 * validates the schema and file URL, then opens a client context from the file URL and
 * TokenOrLoginPass. It checks that the file exists, downloads it and copies the content into a
 * rewound memory stream. XmpPropertiesManager then looks up the value for MetadataSchema on that
 * copy.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.Images;
using Microsoft.SharePoint.Client;
using System;
using System.IO;
using System.Threading.Tasks;

namespace WelteNo
{
    /// <summary>
    /// Values the constructor copies onto the action's properties.
    /// </summary>
    public class GetXmpPropertyInput : WFActionInput
    {
        /// <summary>
        /// <para>Example - http://www.iptc.org/std/Iptc4xmpExt/2008-02-29/</para>
        /// </summary>
        public string MetadataSchema { get; set; }
        /// <summary>
        /// <para>Example - http://mysite/sites/hwe/Shared Documents/Document.jpg</para>
        /// </summary>
        public string FileUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class GetXmpPropertyOutput : WFActionOutput
    {
        public string Output { get; set; }
    }

    [WFAction(ID = "{81113B08-E9A1-4749-A40E-9D7052BFE765}")]
    public class GetXmpProperty : DirectActionWF<GetXmpPropertyInput, GetXmpPropertyOutput>, ISPWF
    {
        /// <summary>
        /// <para>Example - http://www.iptc.org/std/Iptc4xmpExt/2008-02-29/</para>
        /// </summary>
        public string MetadataSchema { get; protected set; }
        /// <summary>
        /// <para>Example - http://mysite/sites/hwe/Shared Documents/Document.jpg</para>
        /// </summary>
        public string FileUrl { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public GetXmpProperty(GetXmpPropertyInput input) : base(input)
        {
            MetadataSchema = input.MetadataSchema;
            FileUrl = input.FileUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Requires a schema and a file URL; the URL's format is not checked here, so a malformed
        /// one fails when new Uri is called in ActionBody.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(MetadataSchema))
                throw new ParameterEmptyException(nameof(MetadataSchema));

            if (string.IsNullOrWhiteSpace(FileUrl))
                throw new ParameterEmptyException(nameof(FileUrl));
        }

        protected override async Task<GetXmpPropertyOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(GetClientContextByTokenOrLoginPass(new Uri(FileUrl), this, TokenOrLoginPass));

            Microsoft.SharePoint.Client.File file = await SP.GetFileByUrlAsync(FileUrl).ConfigureAwait(false);
            // Checks existence first so a missing file yields a clear message rather than a failed
            // download.
            if (file.ServerObjectIsNull == true || !file.Exists)
                throw new HweException($"The source file doesn't exist at {FileUrl}");
            IFileDownloadInfo dwnFIleInfo = await SP.DownloadFileAsync(FileUrl).ConfigureAwait(false);

            using (NoCloseStreamDecorator stream = new NoCloseStreamDecorator(dwnFIleInfo.Content))
            {
                // The content is copied into memory, and the copy is rewound because the manager
                // must read from the first byte whatever position the copy left.
                using (MemoryStream memStream = await CloneStreamAsync(stream).ConfigureAwait(false))
                {
                    memStream.Position = 0;
                    XmpPropertiesManager xmpPropertyManager = new XmpPropertiesManager(memStream);
                    // The value is returned as the manager gives it, with Succeded set to true.
                    string propertyValue = await xmpPropertyManager.GetPropertyValueAsync(MetadataSchema);
                    
                    return new GetXmpPropertyOutput() { Succeded = true, Output = propertyValue };
                }
            }
        }
    }
}
