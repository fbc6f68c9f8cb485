/*
 * Holds the traversal state for a folder walk: a FIFO queue of file names, a LIFO stack of
 * folders, and the current file and folder. OptIn serialization writes only CurrentFolder and the
 * two collections to JSON, so CurrentFile returns empty after a ToPageInfo/FromPageInfo round
 * trip. Because folders come off a stack, the most recently pushed folder is processed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace WelteNo.Common.Lists.RemoveDocuments
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RecursiveItemQueue
    {
        /// <summary>
        /// This property is not serialized; it resets to empty whenever the state is restored from
        /// JSON.
        /// </summary>
        public string CurrentFile { get; private set; } = string.Empty;

        [JsonProperty]
        public string CurrentFolder { get; private set; } = string.Empty;

        [JsonProperty]
        protected Queue<string> FilesToProcess { get; private set; } = new Queue<string>();

        [JsonProperty]
        protected Stack<string> FoldersToProcess { get; private set; } = new Stack<string>();

        public bool HasMoreFiles
        {
            get { return FilesToProcess.Any(); }
        }

        public bool HasMoreFolders
        {
            get { return FoldersToProcess.Any(); }
        }

        public void EnqueueFile(string fileName)
        {
            // Blank names are rejected, so an empty CurrentFile reliably means that no file is
            // current.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException($"The '{nameof(fileName)}' cannot be null or whitespace.", nameof(fileName));

            FilesToProcess.Enqueue(fileName);
        }

        public void EnqueueFile(IEnumerable<string> fileNames)
        {
            if (fileNames == null)
                throw new ArgumentNullException(nameof(fileNames));

            foreach (var fileName in fileNames)
            {
                // Each name is validated on its own, so a blank entry throws after the earlier
                // names are already queued.
                EnqueueFile(fileName);
            }
        }

        public void EnqueueFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
                throw new ArgumentException($"The '{nameof(folder)}' cannot be null or whitespace.", nameof(folder));
            
            FoldersToProcess.Push(folder);
        }

        public bool MoveToNextFile()
        {
            // CurrentFile is cleared before the check, so it is empty after a false return.
            CurrentFile = string.Empty;

            if (!HasMoreFiles) return false;

            CurrentFile = FilesToProcess.Dequeue();
            return true;
        }

        public bool MoveToNextFolder()
        {
            // Both fields are cleared, because a current file belongs to the folder being left.
            CurrentFile = string.Empty;
            CurrentFolder = string.Empty;

            if (!HasMoreFolders) return false;

            CurrentFolder = FoldersToProcess.Pop();
            return true;
        }

        public string ToPageInfo()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RecursiveItemQueue FromNullablePageInfo(string pageInfo)
        {
            // Null or blank input yields a fresh empty queue, whereas FromPageInfo throws for the
            // same input.
            return string.IsNullOrWhiteSpace(pageInfo) ? FromEmptyPageInfo() : FromPageInfo(pageInfo);
        }

        public static RecursiveItemQueue FromEmptyPageInfo()
        {
            return new RecursiveItemQueue();
        }

        public static RecursiveItemQueue FromPageInfo(string pageInfo)
        {
            if (string.IsNullOrWhiteSpace(pageInfo))
                throw new ArgumentException($"The '{nameof(pageInfo)}' cannot be null or whitespace.", nameof(pageInfo));

            // The JSON text "null" deserializes to a null reference rather than an empty queue.
            return JsonConvert.DeserializeObject<RecursiveItemQueue>(pageInfo);
        }
    }
}
