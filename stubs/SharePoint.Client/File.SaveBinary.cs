// Stand-in for Microsoft.SharePoint.Client (CSOM): writing a file of the in-memory SharePoint at once, outside the
// context's batch.
using System.IO;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class File
    {
        /// <summary>
        /// Saves a stream as the file at a server-relative URL of the context's web; its folder must be there.
        /// </summary>
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var content = FileNode.Read(stream);
            lock (FarmStore.Sync)
                FileCollection.Save(context.Web.Node.RootFolder, UrlUtility.Normalize(serverRelativeUrl), content, overwriteIfExists, context.UserLogin);
        }
    }
}
