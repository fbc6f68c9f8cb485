using System;
using System.IO;
using System.Net;

namespace WelteNo.Common.Social
{
    public partial class YammerClient
    {
        /// <summary>
        /// Posts a message to the user's feed or to a group, with the image at a URL attached.
        /// </summary>
        public void Post(string message, string groupName, string imageUrl)
        {
            YammerPost post = new YammerPost(message, groupName);
            if (!string.IsNullOrWhiteSpace(imageUrl))
            {
                using (WebClient wc = new WebClient { UseDefaultCredentials = true })
                {
                    byte[] image = wc.DownloadData(imageUrl);
                    post.Attachment = new YammerPost.FileAttachment(Path.GetFileName(new Uri(imageUrl).AbsolutePath), new MemoryStream(image));
                }
            }
            PostMessage(post);
        }
    }
}
