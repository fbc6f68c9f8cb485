using System.Linq;
using PecuniaCommunication.Data;
using WelteNo.Common.Lists.RemoveDocuments;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// The files below the remote folder of an FTP client and, when recursive, its folders with their files, a page at
    /// a time; PageInfo keeps the folders and files still to go.
    /// </summary>
    internal class FtpRecursiveFolder : BaseRecursiveFilesAndFolders<FtpItem>
    {
        private readonly IFtpClient client;

        public FtpRecursiveFolder(IFtpClient client, bool isRecursive, int pageSize, string pageInfo)
            : base(isRecursive, pageSize, pageInfo)
        {
            this.client = client;
        }

        /// <summary>
        /// The mask the file names must match (e.g. *.txt); every file when none is set.
        /// </summary>
        public string FileMask { get; set; } = "*";

        protected override void QueueFilesFromCurrentFolder()
        {
            var mask = Pattern.MaskToRegex(FileMask, Pattern.RxOptions);
            itemQueue.EnqueueFile(client.GetFileNames(itemQueue.CurrentFolder).Where(n => mask.IsMatch(n)));
        }

        protected override void QueueSubfoldersFromCurrentFolder()
        {
            foreach (var name in client.GetDirectoryNames(itemQueue.CurrentFolder))
            {
                itemQueue.EnqueueFolder(string.IsNullOrEmpty(itemQueue.CurrentFolder) ? name : itemQueue.CurrentFolder + "/" + name);
            }
        }

        protected override void ReturnNextFileFromItemsQueue()
        {
            items.Add(new FtpFile(itemQueue.CurrentFolder, itemQueue.CurrentFile));
        }

        protected override void ReturnNextFolderFromQueue()
        {
            items.Add(new FtpFolder(itemQueue.CurrentFolder));
        }
    }
}
