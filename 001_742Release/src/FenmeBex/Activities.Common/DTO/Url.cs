using System;

namespace FenmeBex.Activities.DTO
{
    /// <summary>
    /// An absolute SharePoint URL.
    /// </summary>
    public class Url
    {
        private readonly Uri uri;

        public Url(string url)
        {
            uri = new Uri(url, UriKind.Absolute);
        }

        public string AbsoluteUrl
        {
            get { return uri.AbsoluteUri; }
        }

        /// <summary>
        /// The server-relative path, ending with a slash so that a name can follow it.
        /// </summary>
        public string MakeRelative()
        {
            return Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/') + "/";
        }
    }
}
