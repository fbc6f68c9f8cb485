using FenmeBex.Activities.Common;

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
            // Without an image URL no attachment is sent. The attachment's file name comes from
            // the download.
            if (!string.IsNullOrWhiteSpace(imageUrl))
            {
                string fileName;
                var image = CommonHelper.GetFileFromHttp(imageUrl, out fileName);
                post.Attachment = new YammerPost.FileAttachment(fileName, image);
            }
            PostMessage(post);
        }
    }
}
