// Stand-in for Microsoft.SharePoint.Client (CSOM): the web-relative URL of an in-memory folder (Folder.Url is not in
// the published CSOM, but callers read it).
namespace Microsoft.SharePoint.Client
{
    public partial class Folder
    {
        /// <summary>
        /// The folder's URL relative to its web (Shared Documents/Reports).
        /// </summary>
        public string Url
        {
            get { return Node.ServerRelativeUrl.Substring(Node.Web.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); }
        }
    }
}
