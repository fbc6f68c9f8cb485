/*
 * Holds one message for YammerClient.PostMessage: body text, an optional group name and an
 * optional file attachment.
 */
using System.IO;

namespace WelteNo.Common.Social
{
    public class YammerPost
    {
        #region Constructors

        public YammerPost(string body)
            : this(body, string.Empty)
        {
        }

        /// <summary>
        /// An empty group makes PostMessage leave out group_id, so the post is not sent to a group.
        /// </summary>
        public YammerPost(string body, string group)
        {
            Body = body;
            Group = group;
        }

        #endregion

        #region Properties

        public string Body { get; set; }

        public string Group { get; set; }

        public FileAttachment Attachment { get; set; }

        #endregion

        /// <summary>
        /// The content stream stays owned by the caller and is read from its current position
        /// during the upload.
        /// </summary>
        public class FileAttachment
        {
            public FileAttachment(string filename, Stream content)
            {
                Filename = filename;
                Content = content;
            }

            public string Filename { get; set; }

            public Stream Content { get; set; }
        }
    }
}
