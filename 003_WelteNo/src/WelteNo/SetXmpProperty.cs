/*
 * Writes one XMP metadata value into a SharePoint file and uploads the result over the same URL.
 * The file is checked, downloaded and copied into a rewound memory stream, as in the read action.
 * XmpPropertiesManager, built over that stream, applies Value under MetadataSchema. When it
 * reports success, the stream is copied again, rewound and sent with FileCreationInformation at
 * FileUrl with overwrite on. A false result returns Succeded false and uploads nothing.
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
    public class SetXmpPropertyInput : WFActionInput
    {
        /// <summary>
        /// <para>Example - http://www.iptc.org/std/Iptc4xmpExt/2008-02-29/</para>
        /// </summary>
        public string MetadataSchema { get; set; }
        /// <summary>
        /// <para>Example - http://mysite/sites/hwe/Shared Documents/Document.jpg</para>
        /// </summary>
        public string FileUrl { get; set; }
        public string Value { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class SetXmpPropertyOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{2F337D1D-ABFE-42B9-9D80-3D065F9D7874}")]
    public class SetXmpProperty : DirectActionWF<SetXmpPropertyInput, SetXmpPropertyOutput>, ISPWF
    {
        /// <summary>
        /// <para>Example - http://www.iptc.org/std/Iptc4xmpExt/2008-02-29/</para>
        /// </summary>
        public string MetadataSchema { get; protected set; }
        /// <summary>
        /// <para>Example - http://mysite/sites/hwe/Shared Documents/Document.jpg</para>
        /// </summary>
        public string FileUrl { get; protected set; }
        /// <summary>
        /// Not validated, so an empty or null value is passed straight to SetPropertyValueAsync.
        /// </summary>
        public string Value { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public SetXmpProperty(SetXmpPropertyInput input) : base(input)
        {
            FileUrl = input.FileUrl;
            MetadataSchema = input.MetadataSchema;
            Value = input.Value;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Only the schema and URL are required; Value is allowed to be empty.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(MetadataSchema))
                throw new ParameterEmptyException(nameof(MetadataSchema));

            if (string.IsNullOrWhiteSpace(FileUrl))
                throw new ParameterEmptyException(nameof(FileUrl));
        }

        protected override async Task<SetXmpPropertyOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(GetClientContextByTokenOrLoginPass(new Uri(FileUrl), this, TokenOrLoginPass));

            Microsoft.SharePoint.Client.File file = await SP.GetFileByUrlAsync(FileUrl).ConfigureAwait(false);
            // Existence is checked before download so a missing file gives a clear error and
            // nothing is uploaded.
            if (file.ServerObjectIsNull == true || !file.Exists)
                throw new HweException($"The source file doesn't exist at {FileUrl}");
            IFileDownloadInfo dwnFIleInfo = await SP.DownloadFileAsync(FileUrl).ConfigureAwait(false);

            using (NoCloseStreamDecorator stream = new NoCloseStreamDecorator(dwnFIleInfo.Content))
            {
                using (MemoryStream memStream = await CloneStreamAsync(stream).ConfigureAwait(false))
                {
                    // Rewound so the manager reads the image from its first byte.
                    memStream.Position = 0;
                    XmpPropertiesManager xmpPropertyManager = new XmpPropertiesManager(memStream);
                    bool isSaveSucceded = await xmpPropertyManager.SetPropertyValueAsync(MetadataSchema, Value).ConfigureAwait(false);
                    if (isSaveSucceded)
                    {
                        // The upload reads from this second copy, rewound to the start, so the
                        // upload stream begins at the first byte regardless of where the manager
                        // left memStream.
                        using (Stream s = await CloneStreamAsync(memStream).ConfigureAwait(false))
                        {
                            s.Position = 0;
                            FileCreationInformation fileInfo = new FileCreationInformation
                            {
                                Url = FileUrl,
                                Overwrite = true,
                                ContentStream = s
                            };

                            // Files.Add only queues the upload in the client context; nothing is
                            // sent until ExecuteQuery runs.
                            Microsoft.SharePoint.Client.File newFile = SP.cnt.Web.RootFolder.Files.Add(fileInfo);
                            SP.cnt.Load(newFile, f => f.Name);
                            // Synchronous round trip that performs the queued upload and the Name
                            // load, and throws if the server rejects them.
                            SP.cnt.ExecuteQuery();
                        }

                        return new SetXmpPropertyOutput() { Succeded = true };
                    }

                    // Reached when the manager reports the value was not set; the stored file is
                    // left untouched.
                    return new SetXmpPropertyOutput() { Succeded = false };
                }
            }
        }
    }
}
