using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Creates every missing folder along a server-relative path, from the topmost existing
    /// ancestor downwards.
    /// </summary>
    internal class SharePointFolderCreationService
    {
        private readonly SharePoint targetSite;
        /// <summary>
        /// Keys are compared case-insensitively using the current culture, so "/Docs/A" and
        /// "/docs/a" share one entry.
        /// </summary>
        private readonly Dictionary<string, Folder> folderCache = new Dictionary<string, Folder>(StringComparer.CurrentCultureIgnoreCase);

        public SharePointFolderCreationService(SharePoint targetSite)
        {
            this.targetSite = targetSite ?? throw new ArgumentNullException(nameof(targetSite));
        }
    
        public Folder GetOrCreateParentFolder(string folderServerRelativeUrl)
        {
            //  Приведенная ниже логика позволит избежать дополнительных обращений
            //  к SharePoint, если при рекурсивном обходе в процессе создании папки
            //  уже встречалась папка для родительской директории.
            folderCache.TryGetValue(folderServerRelativeUrl, out Folder folder);

            if (folder == null)
            {
                try
                {
                    //  При получении папки указываем пустой массив,
                    //  т. к. будем использовать папку только как контейнер.
                    folder = targetSite.GetFolderByServerRelativeUrl(folderServerRelativeUrl);
                }
                catch (HweItemNotFoundException)
                {
                    //  Если папка не найдена, то вычисляем родительскую и создаем ее.
                    
                    //  Тут не SplitStringToArray, так как нам нельзя в полном относительном URL-адресе отбрасывать пустые элементы.
                    //  Можно, конечно, было воспользоваться StringSplitOptions.RemoveEmptyEntries и делать уже обратное склеивание,
                    //  но та же фунция на UrlLib работает быстрее именно за счет отказа от сплитинга: для ее работы хватает вычисления
                    //  индекса последнего разделителя, который мы тоже вычислять умеем.
                    int parentUrlIndex = folderServerRelativeUrl.TrimEnd('/').LastIndexOf('/');
                    
                    // Without a slash after the first character there is no parent to create. For
                    // example, "/Docs" or "Docs" fail here.
                    if (parentUrlIndex <= 0) throw new InvalidOperationException();

                    // For "/sites/x/Docs/A/", the trailing slash is ignored when finding the
                    // separator, so the parent is "/sites/x/Docs".
                    var parentFolderUrl = folderServerRelativeUrl.Substring(0, parentUrlIndex);
                    // Recurses upwards until an existing or cached folder is found, making one
                    // call per missing level.
                    var parentFolder    = GetOrCreateParentFolder(parentFolderUrl);

                    //  Создаем папку. Ее потом добавим в кеш после загрузки в выходную переменную.
                    targetSite
                        .NewQuery()
                        .ExecuteQuery(() =>
                        {
                            folder = parentFolder.Folders.Add(folderServerRelativeUrl);
                            targetSite.cnt.Load(folder);
                        });
                }

                // Reached only on a cache miss, so Add never meets a duplicate key. Both found and
                // newly created folders are cached.
                folderCache.Add(folderServerRelativeUrl, folder);
            }

            return folder;
        }
    }
}
