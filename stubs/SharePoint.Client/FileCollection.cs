// Stand-in for Microsoft.SharePoint.Client (CSOM): the files of an in-memory folder.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class FileCollection : ClientObjectCollection<File>
    {
        private readonly Folder folder;

        internal FileCollection(ClientRuntimeContext context, Folder folder)
            : base(context, () => folder.Node.Files.Select(f => new File(context, () => f)).ToList())
        {
            this.folder = folder;
        }

        /// <summary>
        /// Adds a file by its name, or its URL in this folder; in a library it gets its list item.
        /// </summary>
        public File Add(FileCreationInformation parameters)
        {
            var content = parameters.Content ?? (parameters.ContentStream == null ? null : FileNode.Read(parameters.ContentStream));
            FileNode created = null;
            Context.AddQuery(() => created = Save(folder.Node, parameters.Url, content ?? new byte[0], parameters.Overwrite, Context.UserLogin));
            return new File(Context, () => created);
        }

        internal static FileNode Save(FolderNode folder, string url, byte[] content, bool overwrite, string user)
        {
            var target = url.Contains("/") ? folder.Web.FindFolder(url.Substring(0, url.LastIndexOf('/'))) : folder;
            if (target == null) throw ServerErrors.NotFound(url);
            var name = url.Substring(url.LastIndexOf('/') + 1);
            var file = target.Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (file != null && !overwrite) throw ServerErrors.FileExists(file.ServerRelativeUrl);
            if (file == null)
            {
                file = new FileNode(target, name, content);
                target.Files.Add(file);
                if (target.List != null) file.Item = target.List.NewItem(target, 0, user, null, file);
            }
            else
            {
                // Overwriting here ignores a check-out by another user, whereas SharePoint refuses
                // to overwrite a file that someone else has checked out.
                file.Content = content;
                if (file.Item != null) file.Item.Values["Modified"] = DateTime.UtcNow;
            }
            return file;
        }
    }
}
