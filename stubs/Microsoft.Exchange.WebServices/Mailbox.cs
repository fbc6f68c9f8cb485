// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the in-memory Exchange: a mailbox per user, its folders holding the items' properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal class Mailbox
    {
        private static readonly ConcurrentDictionary<string, Mailbox> Mailboxes = new ConcurrentDictionary<string, Mailbox>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<WellKnownFolderName, List<Dictionary<string, object>>> folders = new Dictionary<WellKnownFolderName, List<Dictionary<string, object>>>();

        public static Mailbox Of(string user)
        {
            return Mailboxes.GetOrAdd(user, u => new Mailbox());
        }

        public List<Dictionary<string, object>> Items(WellKnownFolderName folder)
        {
            lock (folders)
            {
                return Folder(folder).Select(Copy).ToList();
            }
        }

        public Dictionary<string, object> Find(string id)
        {
            lock (folders)
            {
                return Copy(Locate(id).Item2);
            }
        }

        public string Save(Dictionary<string, object> values, WellKnownFolderName folder)
        {
            var id = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var saved = Copy(values);
            saved["Id"] = id;
            lock (folders)
            {
                Folder(folder).Add(saved);
            }
            return id;
        }

        public void Update(string id, Dictionary<string, object> values)
        {
            lock (folders)
            {
                var found = Locate(id);
                found.Item1[found.Item1.IndexOf(found.Item2)] = Copy(values);
            }
        }

        /// <summary>
        /// HardDelete removes the item; the other modes move it to Deleted Items.
        /// </summary>
        public void Delete(string id, DeleteMode mode)
        {
            lock (folders)
            {
                var found = Locate(id);
                found.Item1.Remove(found.Item2);
                // SoftDelete here also puts the item in Deleted Items, whereas Exchange moves a
                // soft-deleted item to the dumpster (Recoverable Items) and only
                // MoveToDeletedItems puts it in Deleted Items.
                if (mode != DeleteMode.HardDelete)
                {
                    Folder(WellKnownFolderName.DeletedItems).Add(found.Item2);
                }
            }
        }

        private Tuple<List<Dictionary<string, object>>, Dictionary<string, object>> Locate(string id)
        {
            foreach (var folder in folders.Values)
            {
                var item = folder.FirstOrDefault(i => (string)i["Id"] == id);
                if (item != null)
                {
                    return Tuple.Create(folder, item);
                }
            }

            throw new InvalidOperationException("The specified object was not found in the store.");
        }

        private List<Dictionary<string, object>> Folder(WellKnownFolderName name)
        {
            List<Dictionary<string, object>> folder;
            if (!folders.TryGetValue(name, out folder))
            {
                folders[name] = folder = new List<Dictionary<string, object>>();
            }
            return folder;
        }

        private static Dictionary<string, object> Copy(Dictionary<string, object> values)
        {
            return values.ToDictionary(p => p.Key, p => p.Value is StringList ? new StringList((StringList)p.Value) : p.Value is AttendeeCollection ? new AttendeeCollection((AttendeeCollection)p.Value) : p.Value);
        }
    }
}
