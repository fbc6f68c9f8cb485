using System.IO;

namespace WelteNo.Common.Email
{
    public partial class EmailSender
    {
        /// <summary>
        /// A file to attach: its content, name and MIME type (none: from the name); with a ContentId it is an inline
        /// image that the HTML body shows as "cid:ContentId".
        /// </summary>
        public class AttachmentForEmail
        {
            public AttachmentForEmail(Stream content, string fileName, string contentType = null)
            {
                Content = content;
                FileName = fileName;
                ContentType = contentType;
            }

            public Stream Content { get; private set; }
            public string FileName { get; private set; }
            public string ContentType { get; private set; }
            public string ContentId { get; set; }
        }
    }
}
