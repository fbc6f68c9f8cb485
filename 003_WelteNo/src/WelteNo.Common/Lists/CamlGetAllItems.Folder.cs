using FenmeBex.Activities.Common;

namespace WelteNo.Common.Lists
{
    internal partial class CamlGetAllItems
    {
        /// <summary>
        /// Reads the items below a folder given by its absolute or server-relative URL.
        /// </summary>
        public void SetFolder(string folderUrl)
        {
            FolderServerRelativeUrl = HwActivityUtils.GetRelativeUrl(folderUrl);
        }
    }
}
