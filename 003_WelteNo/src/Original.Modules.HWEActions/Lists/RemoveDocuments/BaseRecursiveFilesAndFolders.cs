/*
 * Pages through the files of a folder tree in batches of at most PageSize. It uses a
 * RecursiveItemQueue whose state round-trips through PageInfo, so a later instance can resume
 * where this one stopped. Derived classes fill the queue from the current folder and turn the
 * current entry into items. DownloadNextPage drains queued files first. In recursive mode it then
 * pops a folder and queues that folder's contents.
 */
using System;
using System.Collections.Generic;

namespace WelteNo.Common.Lists.RemoveDocuments
{
    internal abstract class BaseRecursiveFilesAndFolders<TItem> : IRecursiveFolder<TItem>
    {
        /// <summary>
        /// Stays null until a non-blank pageInfo is supplied or HasMoreItems first runs. Reading
        /// PageInfo before either of these dereferences null.
        /// </summary>
        protected RecursiveItemQueue itemQueue;

        protected BaseRecursiveFilesAndFolders(bool isRecursive, int pageSize, string pageInfo)
        {
            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(pageSize));

            IsRecursive = isRecursive;
            PageSize    = pageSize;

            // A blank pageInfo leaves the queue null, so the first HasMoreItems call seeds it from
            // the starting folder.
            if (!string.IsNullOrWhiteSpace(pageInfo))
            {
                PageInfo = pageInfo;
            }
        }

        protected abstract void QueueFilesFromCurrentFolder();
        protected abstract void QueueSubfoldersFromCurrentFolder();
        protected abstract void ReturnNextFileFromItemsQueue();
        protected abstract void ReturnNextFolderFromQueue();

        /// <inheritdoc />
        public bool IsRecursive { get; }

        /// <inheritdoc />
        public int PageSize { get; }

        /// <inheritdoc />
        public virtual bool HasMoreItems
        {
            get
            {
                // This getter has a side effect: its first call creates and fills the queue.
                InitializeNewQueue();
                // In non-recursive mode, pending folders never count as remaining work.
                return itemQueue.HasMoreFiles || (IsRecursive && itemQueue.HasMoreFolders);
            }
        }

        /// <inheritdoc />
        public virtual string PageInfo
        {
            get { return itemQueue.ToPageInfo(); }
            protected set { itemQueue = RecursiveItemQueue.FromPageInfo(value); }
        }

        protected readonly List<TItem> items = new List<TItem>();

        public IEnumerable<TItem> Items
        {
            get { return items.ToArray(); }
        }

        /// <inheritdoc />
        public void DownloadNextPage()
        {
            items.Clear();

            // Each pass drains queued files and then opens at most one folder. For example, with
            // PageSize 2, if each file adds one item, one queued file plus a subfolder of three
            // files yields that file and one subfolder file. The rest stay queued for the next
            // page.
            while (HasMoreItems && IsNeedMoreItems())
            {
                while (IsNeedMoreItems() && itemQueue.MoveToNextFile())
                {
                    ReturnNextFileFromItemsQueue();
                }

                if (IsRecursive && IsNeedMoreItems() && itemQueue.MoveToNextFolder())
                {
                    ReturnNextFolderFromQueue();
                    // The folder's contents are queued only after the folder itself has been
                    // handed to ReturnNextFolderFromQueue.
                    QueueFilesAndSubfoldersFromCurrentFolder();
                }
            }
        }

        protected virtual void QueueFilesAndSubfoldersFromCurrentFolder()
        {
            QueueFilesFromCurrentFolder();

            if (IsRecursive)
            {
                QueueSubfoldersFromCurrentFolder();
            }
        }

        protected virtual bool IsNeedMoreItems()
        {
            return items.Count < PageSize;
        }

        protected virtual void InitializeNewQueue()
        {
            // A queue restored from PageInfo is kept, so resuming does not re-queue the starting
            // folder.
            if (itemQueue != null) return;

            itemQueue = new RecursiveItemQueue();
            QueueFilesAndSubfoldersFromCurrentFolder();
        }
    }
}
