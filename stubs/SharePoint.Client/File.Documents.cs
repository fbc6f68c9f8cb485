// Stand-in for Microsoft.SharePoint.Client (CSOM): check-out, check-in, publishing and moves of an in-memory file.
// Versions count as SharePoint counts them: a minor check-in makes a draft (1.1), a major check-in or a publish the
// next major version (2.0), an unpublish turns the published version back into a draft (1.1). The farm keeps no copy
// of a checked-out file's earlier content: undoing a check-out releases the file.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class File
    {
        /// <summary>
        /// The user who has the file checked out; null where nobody has.
        /// </summary>
        public User LockedByUser
        {
            get
            {
                var user = Node.CheckedOutBy;
                return user == null ? null : new User(Context, () => user);
            }
        }

        public void CheckOut()
        {
            Context.AddQuery(() =>
            {
                var node = Node;
                if (node.CheckedOutBy != null) throw DocumentErrors.CheckedOut(node);
                node.CheckedOutBy = node.Folder.Web.EnsureUser(Context.UserLogin);
            });
        }

        public void CheckIn(string comment, CheckinType checkInType)
        {
            Context.AddQuery(() =>
            {
                var node = Node;
                if (node.CheckedOutBy == null) throw DocumentErrors.NotCheckedOut(node);
                if (checkInType == CheckinType.MajorCheckIn) NextMajorVersion(node);
                else if (checkInType == CheckinType.MinorCheckIn)
                {
                    node.MinorVersion++;
                    node.Published = false;
                }
                node.CheckedOutBy = null;
            });
        }

        public void UndoCheckOut()
        {
            Context.AddQuery(() =>
            {
                var node = Node;
                if (node.CheckedOutBy == null) throw DocumentErrors.NotCheckedOut(node);
                node.CheckedOutBy = null;
            });
        }

        public void Publish(string comment)
        {
            Context.AddQuery(() =>
            {
                var node = Node;
                if (node.CheckedOutBy != null) throw DocumentErrors.CheckedOut(node);
                if (node.Published) throw DocumentErrors.NotDraft(node);
                NextMajorVersion(node);
            });
        }

        public void UnPublish(string comment)
        {
            Context.AddQuery(() =>
            {
                var node = Node;
                if (node.CheckedOutBy != null) throw DocumentErrors.CheckedOut(node);
                if (!node.Published) throw DocumentErrors.NotPublished(node);
                node.MajorVersion--;
                node.MinorVersion = 1;
                node.Published = false;
            });
        }

        /// <summary>
        /// Moves the file to a server-relative URL of the same web (with a new name where the URL names one).
        /// </summary>
        public void MoveTo(string newUrl, MoveOperations flags)
        {
            Context.AddQuery(() =>
            {
                var node = Node;
                var url = UrlUtility.Normalize(newUrl);
                var folder = node.Folder.Web.FindFolder(url.Substring(0, url.LastIndexOf('/')));
                if (folder == null) throw ServerErrors.NotFound(newUrl);
                var name = url.Substring(url.LastIndexOf('/') + 1);
                var existing = folder.Files.FirstOrDefault(f => f != node && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    if ((flags & MoveOperations.Overwrite) == 0) throw ServerErrors.FileExists(existing.ServerRelativeUrl);
                    existing.Delete();
                }
                if (folder.List != node.Folder.List) throw ServerErrors.Argument("A file can only be moved within its library.");
                node.Folder.Files.Remove(node);
                node.Folder = folder;
                node.Name = name;
                folder.Files.Add(node);
                if (node.Item != null) node.Item.Folder = folder;
            });
        }

        private static void NextMajorVersion(FileNode node)
        {
            node.MajorVersion++;
            node.MinorVersion = 0;
            node.Published = true;
        }
    }
}
