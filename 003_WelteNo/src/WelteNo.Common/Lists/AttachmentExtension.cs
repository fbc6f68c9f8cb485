using System;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Provides extesion methods related to working with Microsoft.SharePoint.Client.
    /// </summary>
    public static class AttachmentExtension
    {
        private static readonly Version minimumSharePointOnlineVersion = new Version(16, 0, 5312);

        /// <summary>
        /// Moves the specified attachment to the recycle bin
        /// (instead of permanently removing it) if the ServerLibraryVersion is suffcient.
        /// </summary>
        /// <param name="attachment">The Attachment object on which this method will be invoked</param>
        public static void RecycleOrDelete(this Attachment attachment)
        {
            if (attachment == null)
            {
                throw new ArgumentNullException(nameof(attachment));
            }

            // Only Major, Minor and Build are copied, so any revision number the server reports
            // plays no part in the comparison.
            var sharePointOnlineVersion = new Version(
                attachment.Context.ServerLibraryVersion.Major,
                attachment.Context.ServerLibraryVersion.Minor,
                attachment.Context.ServerLibraryVersion.Build);

            // RecycleObject is only used from 16.0.5312 on. Older servers get DeleteObject, which
            // removes the attachment permanently instead of recycling it.
            bool methodIsSupported = sharePointOnlineVersion >= minimumSharePointOnlineVersion;
            if (methodIsSupported)
            {
                attachment.RecycleObject();
            }
            else
            {
                attachment.DeleteObject();
            }
        }
    }
}
