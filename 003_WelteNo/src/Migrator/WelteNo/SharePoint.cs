/*
 * Wraps a SharePoint client context and gives the migrator single-call helpers to find, create,
 * copy, download and delete files, folders, lists, items, users, groups, content types and
 * taxonomy terms, and to convert dates using the site's time zone. Almost every server round trip
 * goes through NewQuery, which builds a RetryableClientQuery around one action and forwards its
 * log messages to this instance's WriteToLog and WriteToServerLog events. Server "not found"
 * errors and null server objects are turned into HweItemNotFoundException, so callers can chain
 * lookups, for example user then group, or folder then parent folder of a file. The constructor
 * loads the current web and then the root web, and the instance owns the context and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;
using Folder = Microsoft.SharePoint.Client.Folder;
using TimeZone = Microsoft.SharePoint.Client.TimeZone;
using Web = Microsoft.SharePoint.Client.Web;
using System.Linq.Expressions;
using System.Globalization;
using System.IO;
using Microsoft.SharePoint.Client.Taxonomy;
using FenmeBex.Activities.Common;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using WelteNo.Common;

namespace WelteNo
{
    public partial class SharePoint : IDisposable, ICanWriteToLog
    {
        /// <summary>
        /// Shared client context; every query and proxy object in this class is bound to it, and
        /// Dispose releases it.
        /// </summary>
        public ClientContext cnt;
        /// <summary>
        /// The site collection's root web; it is the same object as the web field when the context
        /// already points at the root.
        /// </summary>
        public Web rootWeb;
        /// <summary>
        /// The context's current web, already loaded by the constructor, so its default properties
        /// such as Url can be read without another query.
        /// </summary>
        public Web web;

        /// <summary>
        /// Makes two or three server round trips: GetWeb must run before GetRootWeb, because
        /// GetRootWeb reads the web field to compare URLs.
        /// </summary>
        public SharePoint(ClientContext context)
        {
            cnt = context;
            web = GetWeb();
            rootWeb = GetRootWeb();
        }

        /// <summary>
        /// Receives progress messages from this class and from every query created by NewQuery.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        /// <summary>
        /// Receives diagnostic messages such as exception text, including those raised while
        /// queries run.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        /// <summary>
        /// Disposes the wrapped context, so this instance should not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (cnt != null) cnt.Dispose();
        }

		/// <summary>
		/// Uploads into a folder, reading the content from a factory and not from a fixed stream.
		/// The factory is called inside the query action, so whenever RetryableClientQuery runs the
		/// action it obtains the stream at that point.
		/// </summary>
		public Microsoft.SharePoint.Client.File AddFile(Microsoft.SharePoint.Client.Folder folder, string fileName, Func<Stream> streamFactory, bool overwrite = true)
		{
			if (folder == null) { throw new ArgumentNullException("folder"); }
			if (String.IsNullOrEmpty(fileName)) { throw new ArgumentException("Parameter 'fileName' cannot be null or empty.", "fileName"); }
			if (streamFactory == null) { throw new ArgumentNullException("streamFactory"); }

			Microsoft.SharePoint.Client.File targetFile = null;
			NewQuery().ExecuteQuery(() =>
			{
				// Calling the factory here and not before the query keeps stream creation inside
				// the action handed to RetryableClientQuery.
				Stream stream = streamFactory();
				targetFile = folder.Files.Add(new FileCreationInformation
				{
					Url = CreateTargetDocumentFileUrl(folder, fileName),
					ContentStream = stream,
					Overwrite = overwrite
				});
				// Loading the new file makes its default properties available to the caller once
				// the query has finished.
				cnt.Load(targetFile);
			});

			return targetFile;
		}

		/// <summary>
		/// Overload for callers that hold one stream: the stream is wrapped once, and the factory
		/// rewinds it to position 0 every time it is asked for it.
		/// </summary>
		public Microsoft.SharePoint.Client.File AddFile(Microsoft.SharePoint.Client.Folder folder, string fileName, Stream stream, bool overwrite = true)
		{
			if (folder == null) { throw new ArgumentNullException("folder"); }
			if (String.IsNullOrEmpty(fileName)) { throw new ArgumentException("Parameter 'fileName' cannot be null or empty.", "fileName"); }
			if (stream == null) { throw new ArgumentNullException("stream"); }

			// Setting Position in the factory below relies on this wrapper, so the caller's stream
			// does not need to be seekable itself.
			Stream seekableStream = new SeekableStreamDecorator(stream);
			return AddFile(folder, fileName, () =>
				{
					seekableStream.Position = 0;
					return seekableStream;
				}, overwrite);
		}

		/// <summary>
		/// Keeps only the leaf name of fileName and joins it to the folder URL with exactly one
		/// slash. Example: folder "/sites/a/Docs/" and "C:\tmp\report.docx" give
		/// "/sites/a/Docs/report.docx". The folder's ServerRelativeUrl must already be loaded.
		/// </summary>
		private string CreateTargetDocumentFileUrl(Microsoft.SharePoint.Client.Folder folder, string fileName)
		{
			return folder.ServerRelativeUrl.TrimEnd('/') + "/" + System.IO.Path.GetFileName(fileName);
		}

        /// <summary>
        /// Each download overload creates a new SharePointFileDownloader bound to this instance and
        /// returns its result unchanged.
        /// </summary>
        public IFileDownloadInfo DownloadFile(string serverRelativeUrl)
        {
            var downloader = new SharePointFileDownloader(this);
            return downloader.DownloadFile(serverRelativeUrl);
        }

        public async Task<IFileDownloadInfo> DownloadFileAsync(string serverRelativeUrl)
        {
            var downloader = new SharePointFileDownloader(this);
            return await downloader.DownloadFileAsync(serverRelativeUrl)
                .ConfigureAwait(false);
        }

        public IFileDownloadInfo DownloadFile(File file)
        {
            var downloader = new SharePointFileDownloader(this);
            return downloader.DownloadFile(file);
        }

        public async Task<IFileDownloadInfo> DownloadFileAsync(File file)
        {
            var downloader = new SharePointFileDownloader(this);
            return await downloader.DownloadFileAsync(file)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves a name to a user first and, only if that lookup reports not found, to a site
        /// group of that name. Any other exception from either lookup propagates as it is.
        /// </summary>
        public Microsoft.SharePoint.Client.Principal EnsurePrincipal(string value)
        {
            try
            {
                return EnsureUserByLogin(value);
            }
            catch (HweItemNotFoundException)
            {
                try
                {
                    return GetGroupByName(value);
                }
                catch (HweItemNotFoundException exc)
                {
                    // Both lookups failed, so the group's not-found exception becomes the inner
                    // exception of the combined message.
                    throw new HweItemNotFoundException(string.Format(@"The user or group '{0}' could not be found.", value), exc);
                }
            }
        }

        /// <summary>
        /// EnsureUser resolves the login, adding the user to the site if they are not on it yet,
        /// and the user is loaded in the same round trip.
        /// </summary>
        public Microsoft.SharePoint.Client.User EnsureUserByLogin(string login)
        {
            try
            {
                User newUsr = null;
                NewQuery().ExecuteQuery(() =>
                {
                    // Ensure that the user, by login, exists
                    newUsr = web.EnsureUser(login);
                    cnt.Load(newUsr);
                });
                return newUsr;
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2146232832) // The specified user cannot be found or does not exist.
                {
                    throw new HweItemNotFoundException(string.Format(@"The specified user '{0}' could not be found.", login), exc);
                }

                // Server errors other than this code are rethrown with their original stack.
                throw;
            }
        }

        /// <summary>
        /// Takes two round trips: one in GetSPTimeZone to load the web's regional time zone, and
        /// one to evaluate the conversion. results.Value can only be read after the second query
        /// has run.
        /// </summary>
        public DateTime FromLocalToUTC(DateTime InputDate)
        {
            // Always pass DateTimeKind.Unspecified to the SPTimeZone due to this quote from MSDN
            // "If the method is passed a DateTime object whose Kind property is DateTimeKind.Utc, the method does not do any time zone conversions."
            // About SPTimeZone.LocalTimeToUTC: https://msdn.microsoft.com/en-us/library/microsoft.sharepoint.client.timezone.localtimetoutc.aspx
            // About DateTime: https://msdn.microsoft.com/en-us/library/system.datetime.aspx
            InputDate = DateTime.SpecifyKind(InputDate, DateTimeKind.Unspecified);

            TimeZone tz = GetSPTimeZone();
            ClientResult<DateTime> results = null;
            NewQuery().ExecuteQuery(() =>
            {
                results = tz.LocalTimeToUTC(InputDate);
            });
            return results.Value;
        }

        /// <summary>
        /// Mirror of FromLocalToUTC: it loads the web's time zone, then asks the server to shift
        /// the UTC value into it.
        /// </summary>
        public DateTime FromUTCToLocal(DateTime InputDate)
        {
            // Always pass DateTimeKind.Unspecified to the SPTimeZone due to this quote from MSDN
            // "If the method is passed a DateTime object whose Kind property is DateTimeKind.Utc, the method does not do any time zone conversions."
            // About SPTimeZone.UTCToLocalTime: https://msdn.microsoft.com/en-us/library/microsoft.sharepoint.client.timezone.utctolocaltime.aspx
            // About DateTime: https://msdn.microsoft.com/en-us/library/system.datetime.aspx
            InputDate = DateTime.SpecifyKind(InputDate, DateTimeKind.Unspecified);

            TimeZone tz = GetSPTimeZone();
            ClientResult<DateTime> results = null;
            NewQuery().ExecuteQuery(() =>
            {
                results = tz.UTCToLocalTime(InputDate);
            });
            return results.Value;
        }

        /// <summary>
        /// The name-or-id filter is passed to Load, so only matching content types are retrieved. A
        /// match can be by display name or by the id string. If several match, the first returned
        /// is used.
        /// </summary>
        public ContentType GetContentTypeByNameOrId(string nameOrId)
        {
            var ctCollection = web.AvailableContentTypes;

            NewQuery().ExecuteQuery(() => cnt.Load(ctCollection
                                                   , ctCol =>
                                                     ctCol.Where(
                                                         ct =>
                                                         (ct.Name == nameOrId ||
                                                          ct.Id.StringValue == nameOrId))),
				string.Format("Error getting content type '{0}'.", nameOrId));

            if (!ctCollection.Any())
            {
                throw new HweItemNotFoundException(string.Format("Could not find content type '{0}' on the target site.", nameOrId));
            }

            var requiredContentType = ctCollection.First();
            return requiredContentType;
        }

        /// <summary>
        /// The web's regional LocaleId is an LCID, converted to int for CultureInfo.GetCultureInfo.
        /// The result is a read-only cached culture.
        /// </summary>
        public CultureInfo GetCultureInfo()
        {
            NewQuery().ExecuteQuery(() => cnt.Load(cnt.Web.RegionalSettings));
            CultureInfo info = CultureInfo.GetCultureInfo((Convert.ToInt32(cnt.Web.RegionalSettings.LocaleId)));
            return info;
        }

        public File GetFileByUrl(string url, params Expression<Func<File, object>>[] exprs)
        {
            File file = null;
            if (!url.StartsWith("/"))
            {
                // Query strings and fragments are dropped here, because AbsolutePath contains only
                // the path.
                url = new Uri(url).AbsolutePath;
            }
            try
            {
                NewQuery().ExecuteQuery(() =>
                {
                    file = web.GetFileByServerRelativeUrl(url);
                    cnt.Load(file, exprs);
                });
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2147024894) // the system cannot find the file specified
                {
                    throw new HweItemNotFoundException(string.Format("File not found at '{0}'.", url), exc);
                }

                // Any other server error is wrapped in HweException with the URL. Exceptions that
                // are not ServerException pass through unchanged.
                throw new HweException(string.Format("Could not get file by url '{0}'.", url), exc);
            }

            // Not found can also show up as a null server object with no exception, so that case
            // is checked separately.
            if (file.ServerObjectIsNull.Value)
            {
                throw new HweItemNotFoundException(string.Format("File not found at '{0}'.", url));
            }

            return file;
        }

        /// <summary>
        /// Async twin of GetFileByUrl with the same URL handling and the same error mapping.
        /// ConfigureAwait(false) keeps the continuation off the caller's synchronization context.
        /// </summary>
        public async Task<File> GetFileByUrlAsync(string url, params Expression<Func<File, object>>[] exprs)
        {
            File file = null;
            if (!url.StartsWith("/"))
            {
                url = new Uri(url).AbsolutePath;
            }
            try
            {
                await NewQuery().ExecuteQueryAsync(() =>
                {
                    file = web.GetFileByServerRelativeUrl(url);
                    cnt.Load(file, exprs);
                })
                    .ConfigureAwait(false);
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2147024894) // the system cannot find the file specified
                {
                    throw new HweItemNotFoundException(string.Format("File not found at '{0}'.", url), exc);
                }

                throw new HweException(string.Format("Could not get file by url '{0}'.", url), exc);
            }

            if (file.ServerObjectIsNull.Value)
            {
                throw new HweItemNotFoundException(string.Format("File not found at '{0}'.", url));
            }

            return file;
        }

        /// <summary>
        /// Same as GetFileFromSharePointOrHttp, but the file name is discarded.
        /// </summary>
        public Stream GetFileFromSPorNet(string url)
        {
            string filename;
            return GetFileFromSharePointOrHttp(url, out filename);
        }

        /// <summary>
        /// A URL outside this site collection, judged by a case-sensitive prefix match on the site
        /// URL, is first fetched over HTTP. If that throws, the error is logged and the URL is
        /// looked up in SharePoint anyway. The result is always a MemoryStream rewound to 0.
        /// </summary>
        public MemoryStream GetFileFromSharePointOrHttp(string url, out string filename)
        {
            filename = null;
            // cnt.Site has been loaded by EnsureSite in the constructor, so its Url is available
            // here.
            if (!url.StartsWith(cnt.Site.Url))
            {
                try
                {
                    return CommonHelper.GetFileFromHttp(url, out filename);
                }
                catch (Exception e)
                {
                    OnWriteToServerLog(e.ToString());
                    OnWriteToServerLog("Could not download file using http, url=" + url);
                }
            }

            // A URL that matches neither source ends here with HweItemNotFoundException or
            // HweException from GetFileByUrl.
            File file = GetFileByUrl(url);

            filename = file.Name;
            // Copying into memory lets the download stream be disposed before returning, while the
            // caller gets a seekable stream.
            MemoryStream ms = new MemoryStream();
            using (Stream s = DownloadFile(file).ToDownloadStream())
            {
                s.CopyTo(ms);
            }
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Reduces an absolute URL to its path, dropping host, query and fragment, then resolves it
        /// as a server-relative folder URL.
        /// </summary>
        public Folder GetFolderByAbsoluteUrl(string folderUrl, params Expression<Func<Folder, object>>[] exprs)
        {
            return GetFolderByServerRelativeUrl(new Uri(folderUrl).AbsolutePath, exprs);
        }

        /// <summary>
        /// If nothing exists at folderUrl, the URL is treated as a document URL and its parent
        /// folder is returned instead. Example: "/sites/a/Docs/f/x.docx" resolves to the folder
        /// "/sites/a/Docs/f".
        /// </summary>
        public Folder GetFolderByServerRelativeUrl(string folderUrl, params Expression<Func<Folder, object>>[] exprs)
        {
            try
            {
                return GetFolderByServerRelativeUrlInternal(folderUrl, exprs);
            }
            catch (HweItemNotFoundException)
            {
                try
                {
                    folderUrl = ConvertFileUrlToFolderServerRelativeUrl(folderUrl);
                    return GetFolderByServerRelativeUrlInternal(folderUrl, exprs);
                }
                catch (HweItemNotFoundException exc)
                {
                    OnWriteToServerLog(exc.ToString());
                    OnWriteToServerLog("Could not get folder by file url.");
                }

#pragma warning disable S2737 // "catch" clauses should do more than rethrow

                // Inside the outer catch, this bare throw rethrows the first not-found exception,
                // the one for the original URL, after the fallback's failure has been logged.
                // Other exception types from the fallback are not caught and escape directly.
                throw;

#pragma warning restore S2737 // "catch" clauses should do more than rethrow
            }
        }

        public string ConvertFileUrlToFolderAbsoluteUrl(string fileUrl)
        {
            return MakeAbsoluteUrlFromServerRelativeUrl(ConvertFileUrlToFolderServerRelativeUrl(fileUrl));
        }

        /// <summary>
        /// Reads the document's FileDirRef field, its parent folder's server-relative URL. The URL
        /// is made absolute first because GetListItemByDocumentUrl parses it with new Uri, which
        /// needs an absolute URI.
        /// </summary>
        public string ConvertFileUrlToFolderServerRelativeUrl(string fileUrl)
        {
            fileUrl = MakeAbsoluteUrlFromServerRelativeUrl(fileUrl);
            var item = GetListItemByDocumentUrl(fileUrl, i => i["FileDirRef"]);

            return (string) item["FileDirRef"];
        }

        public string MakeAbsoluteUrlFromServerRelativeUrl(string serverRelativeUrl)
        {
            string absoluteUrl = serverRelativeUrl;
            if (!serverRelativeUrl.Trim().StartsWith("http", StringComparison.Ordinal))
            {
                absoluteUrl = GetAuthorityPrefix().TrimEnd('/') + "/" + serverRelativeUrl.TrimStart('/');
            }
            
            return absoluteUrl;
        }

        protected string GetAuthorityPrefix()
        {
            Uri uri = new Uri(web.Url);
            return uri.Scheme + "://" + uri.Authority;
        }

        /// <summary>
        /// Shared lookup behind both folder methods: either case of not found becomes
        /// HweItemNotFoundException. Other server errors are rethrown unchanged, not wrapped.
        /// </summary>
        protected Folder GetFolderByServerRelativeUrlInternal(string folderUrl, params Expression<Func<Folder, object>>[] exprs)
        {
            if (folderUrl == null)
            {
                throw new ArgumentNullException("folderUrl");
            }

            Folder folder = null;

            try
            {
                NewQuery().ExecuteQuery(() =>
                {
                    folder = cnt.Web.GetFolderByServerRelativeUrl(folderUrl);
                    cnt.Load(folder, exprs);
                });
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2147024894) // the system cannot find the file specified
                {
                    throw new HweItemNotFoundException("Folder not found at " + folderUrl);
                }

#pragma warning disable S2737 // "catch" clauses should do more than rethrow

                throw;

#pragma warning restore S2737 // "catch" clauses should do more than rethrow
            }

            if (folder.ServerObjectIsNull.Value)
            {
                throw new HweItemNotFoundException("Folder not found at " + folderUrl);
            }

            return folder;
        }

        /// <summary>
        /// Looks the name up in the site collection's groups, not only in the current web. The same
        /// server error code as for missing users is mapped to not found.
        /// </summary>
        public Group GetGroupByName(string name)
        {
            try
            {
                Group group = null;
                NewQuery().ExecuteQuery(() =>
                {
                    group = cnt.Web.SiteGroups.GetByName(name);
                    cnt.Load(group);
                });
                return group;
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2146232832) // The specified user cannot be found or does not exist.
                {
                    throw new HweItemNotFoundException(string.Format(@"The specified group '" + name + @"' could not be found."), exc);
                }

                throw;
            }
        }

        /// <summary>
        /// Loads the given group's user collection in one round trip. That server error code is
        /// mapped to not found, with the group object formatted into the message.
        /// </summary>
        public UserCollection GetGroupUsers(Group group)
        {
            try
            {
                UserCollection users = null;
                NewQuery().ExecuteQuery(() =>
                {
                    users = group.Users;
                    cnt.Load(users);
                });
                return users;
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2146232832) // The specified user cannot be found or does not exist.
                {
                    throw new HweItemNotFoundException(string.Format(@"The specified group '" + group + @"' could not be found."), exc);
                }

                throw;
            }
        }

        /// <summary>
        /// Searches the default keyword term store's hashtag term set for terms labelled with the
        /// name. TrimUnavailable = false keeps terms that are not available for tagging. This
        /// method calls cnt.ExecuteQuery directly, so it bypasses RetryableClientQuery and its
        /// logging.
        /// </summary>
        public Guid GetHashTagGuidByName(string name)
        {
            LabelMatchInformation labelMatchInfo = new LabelMatchInformation(cnt);
            labelMatchInfo.TermLabel = name;
            labelMatchInfo.TrimUnavailable = false;
            TermCollection terms = TaxonomySession.GetTaxonomySession(cnt).GetDefaultKeywordsTermStore().HashTagsTermSet.GetTerms(labelMatchInfo);

            cnt.Load(terms);
            cnt.ExecuteQuery();

            // When several terms share the label, only the first is used.
            var term = terms[0];

            if (term != null)
            {
                return term.Id;
            }
            else
            {
                throw new Exception("Can't find tag with " + name + " name");
            }
        }

        /// <summary>
        /// The string is parsed outside the try, so a malformed GUID throws FormatException without
        /// any mapping. Only HasUniqueRoleAssignments, ItemCount and Title are loaded, which are
        /// enough for GetListItemByGuid's error message.
        /// </summary>
        public List GetListByGuid(string ListGuid)
        {
            Guid listguid = new Guid(ListGuid);
            try
            {
                List list = null;
                NewQuery().ExecuteQuery(() =>
                {
                    list = cnt.Web.Lists.GetById(listguid);
                    cnt.Load(list,
                             item => item.HasUniqueRoleAssignments,
                             item => item.ItemCount,
                             item => item.Title);
                });

                if (list.ServerObjectIsNull.Value)
                {
                    throw new HweItemNotFoundException(string.Format("List '{0}' does not exist.", listguid));
                }

                return list;
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2130575322) // list not found
                {
                    throw new HweItemNotFoundException(string.Format("List '{0}' does not exist.", listguid), exc);
                }

                throw;
            }
        }

        /// <summary>
        /// exprs choose which list properties are loaded. Server errors other than the not-found
        /// code, and exceptions of any other type, are wrapped in HweException with the URL and the
        /// original message.
        /// </summary>
        public List GetListByUrl(string listUrl, params Expression<Func<List, object>>[] exprs)
        {
            try
            {
                List list = null;
                NewQuery().ExecuteQuery(() =>
                {
                    list = cnt.Web.GetList(listUrl);
                    cnt.Load(list, exprs);
                });

                if (list.ServerObjectIsNull.Value)
                {
                    throw new HweItemNotFoundException(string.Format("List not found at {0}", listUrl));
                }

                return list;
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2147024894) // the system cannot find the file specified
                {
                    throw new HweItemNotFoundException(string.Format("List not found at {0}", listUrl), exc);
                }

                throw new HweException(string.Format("Could not get the list at '{0}'. {1}", listUrl, exc.Message), exc);
            }
            catch (Exception e)
            {
                throw new HweException(string.Format("Could not get the list at '{0}'. {1}", listUrl, e.Message), e);
            }
        }

        /// <summary>
        /// documentUrl must be absolute because it is parsed with new Uri. Only the path is sent,
        /// and the file's ListItemAllFields gives the list item behind the document. exprs choose
        /// which fields are loaded.
        /// </summary>
        public ListItem GetListItemByDocumentUrl(string documentUrl, params Expression<Func<ListItem, object>>[] exprs)
        {
            ListItem li = null;
            try
            {
                NewQuery().ExecuteQuery(() =>
                {
                    li = cnt.Web.GetFileByServerRelativeUrl(new Uri(documentUrl).AbsolutePath).ListItemAllFields;
                    cnt.Load(li, exprs);
                });

                if (li.ServerObjectIsNull.Value)
                {
                    throw new HweItemNotFoundException(string.Format("Item not found at '{0}'.", documentUrl));
                }

            }
            catch (ServerException exc)
            {
                // This is the same server code that GetFileByUrl maps to file not found.
                if (exc.ServerErrorCode == -2147024894)
                {
                    throw new HweItemNotFoundException(string.Format("Item not found at '{0}'.", documentUrl), exc);
                }

                throw new HweException(string.Format("Could not get list item by url '{0}'.", documentUrl), exc);
            }

            if (li.ServerObjectIsNull.Value)
            {
                throw new HweItemNotFoundException(string.Format("Item doesn't exist at the specified url '{0}'.", documentUrl));
            }

            return li;
        }

        public ListItem GetListItemByGuid(List list, string ItemGuid, params Expression<Func<ListItem, object>>[] exprs)
        {
            return GetListItemByGuid(list, new Guid(ItemGuid), exprs);
        }

        /// <summary>
        /// The CAML query matches the item's GUID field. Scope RecursiveAll also searches
        /// subfolders. Include(exprs) loads only the requested properties of each returned item.
        /// </summary>
        public ListItem GetListItemByGuid(List list, Guid itemGuid, params Expression<Func<ListItem, object>>[] exprs)
        {
            CamlQuery query = new CamlQuery();
            query.ViewXml = string.Format(@"<View Scope=""RecursiveAll""><Query><Where><Eq><FieldRef Name='GUID'/><Value Type='Guid'>{0}</Value></Eq></Where></Query></View>", itemGuid);
            ListItemCollection itemsCollection = null;

            NewQuery().ExecuteQuery(() =>
            {
                itemsCollection = list.GetItems(query);
                cnt.Load(itemsCollection,
                    items =>
                        items.Include(exprs));
            });

            // The message reads list.Title, so the list passed in should have Title loaded, as
            // GetListByGuid does.
            if (!itemsCollection.Any())
            {
                throw new HweItemNotFoundException(string.Format("Could not find list item with id '{0}' in the list '{1}'.", itemGuid, list.Title));
            }

            var requiredItem = itemsCollection.First();
            return requiredItem;
        }

        /// <summary>
        /// Resolves a URL to a factory, trying the current web, then a document's list item, then a
        /// list. The first match wins. Only the web is matched by exact string: spaces and slashes
        /// are trimmed from both ends and the result is compared case-sensitively with web.Url.
        /// </summary>
        public Func<SecurableObject> GetSecurableObjectFactory(string url)
        {
            if (url.Trim(' ', '/') == web.Url)
            {
                return () => web;
            }

            try
            {
                //item
                var item = GetListItemByDocumentUrl(url, i => i.Id);
                var list = item.ParentList;
                // Each call of the factory builds a new item proxy through the parent list.
                // Loading it, or using it in a query, is left to the caller.
                return () => list.GetItemById(item.Id);
            }
            catch (HweItemNotFoundException)
            {
            }

            try
            {
                //list
                var list = GetListByUrl(url);
                return () => list;
            }
            catch (HweItemNotFoundException)
            {
            }

            throw new HweItemNotFoundException("Could not find an object at " + url);
        }

        /// <summary>
        /// Each call costs a round trip; callers such as the date conversions do not cache the
        /// result.
        /// </summary>
        public TimeZone GetSPTimeZone()
        {
            TimeZone tz = null;
            NewQuery().ExecuteQuery(() =>
            {
                tz = cnt.Web.RegionalSettings.TimeZone;
                cnt.Load(tz);
            });
            return tz;
        }

        /// <summary>
        /// The lookup is limited to SiteUsers, users already known to the site collection. Both the
        /// null-object case and that server error code are reported as not found.
        /// </summary>
        public User GetUserByEmail(string email)
        {
            try
            {
                User user = null;
                NewQuery().ExecuteQuery(() =>
                {
                    user = web.SiteUsers.GetByEmail(email);
                    cnt.Load(user);
                });

                if (user.ServerObjectIsNull.Value)
                {
                    throw new HweItemNotFoundException(string.Format("User with e-mail address '{0}' not found.", email));
                }

                return user;
            }
            catch (ServerException exc)
            {
                if (exc.ServerErrorCode == -2146232832)
                {
                    throw new HweItemNotFoundException(string.Format("User with e-mail address '{0}' not found.", email), exc);
                }

                throw;
            }
        }

        /// <summary>
        /// Email lookup comes first. Only if it reports not found is the value treated as a login
        /// through EnsureUserByLogin, which can add that user to the site.
        /// </summary>
        public User GetUserByEmailOrLogin(string value)
        {
            try
            {
                return GetUserByEmail(value);
            }
            catch (HweItemNotFoundException)
            {
                return EnsureUserByLogin(value);
            }
        }

        /// <summary>
        /// Only HweItemNotFoundException means the file is absent; any other failure from
        /// GetFileByUrl propagates instead of returning false.
        /// </summary>
        public bool IsFileExist(string url)
        {
            try
            {
                GetFileByUrl(url);
                return true;
            }
            catch (HweItemNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Each call builds a fresh RetryableClientQuery and relays both of its log events through
        /// this instance's handlers. Lambdas handed to it should only queue work on the context.
        /// </summary>
        public RetryableClientQuery NewQuery()
        {
            var query = new RetryableClientQuery(cnt);
            query.WriteToLog += (e, a) => OnWriteToLog(a.Message);
            query.WriteToServerLog += (e, a) => OnWriteToServerLog(a.Message);
            return query;
        }

        public ListItem ThemeEntryExists(List themeList, string themeName)
        {
            CamlQuery query = new CamlQuery();
            string viewXml = @"
                <View>
                    <Query>                
                        <Where>
                            <Eq>
                                <FieldRef Name='Name' />
                                <Value Type='Text'>{0}</Value>
                            </Eq>
                        </Where>
                     </Query>
                </View>";
            // The theme name is XML-escaped before it is inserted into the CAML, so characters
            // such as & or < cannot break the view XML.
            viewXml = string.Format(viewXml, System.Security.SecurityElement.Escape(themeName));
            query.ViewXml = viewXml;
            ListItemCollection found = null;

            NewQuery().ExecuteQuery(() =>
            {
                found = themeList.GetItems(query);
                cnt.Load(found);
            });

            // Returns null when no item matches the name, and the first match when several do.
            return found.FirstOrDefault();
        }

        /// <summary>
        /// Raises the event only when something is subscribed; otherwise the message is dropped.
        /// </summary>
        public void OnWriteToLog(string message)
        {
            if (WriteToLog != null)
            {
                WriteToLog(this, new WriteToLogEventArgs(message));
            }
        }

        public void OnWriteToServerLog(string message)
        {
            if (WriteToServerLog != null)
            {
                WriteToServerLog(this, new WriteToLogEventArgs(message));
            }
        }

        /// <summary>
        /// The whole Site object is loaded only if the named property is not instantiated yet.
        /// Unlike NewQuery, the query here has no log forwarding, which suits the constructor,
        /// where no handlers can be attached yet.
        /// </summary>
        private Microsoft.SharePoint.Client.Site EnsureSite(string propertyToCheck)
        {
            if (!cnt.Site.IsObjectPropertyInstantiated(propertyToCheck))
            {
                new RetryableClientQuery(cnt).ExecuteQuery(() =>
                {
                    cnt.Load(cnt.Site);
                });
            }
            return cnt.Site;
        }

        /// <summary>
        /// Same lazy pattern as EnsureSite, applied to the web field.
        /// </summary>
        private Web EnsureWeb(string propertyToCheck)
        {
            if (!web.IsObjectPropertyInstantiated(propertyToCheck))
            {
                new RetryableClientQuery(cnt).ExecuteQuery(() =>
                {
                    cnt.Load(web);
                });
            }
            return web;
        }

        /// <summary>
        /// Compares the web's and the site's server-relative URLs without regard to case. Example:
        /// web "/sites/a/sub" and site "/sites/a" differ, so the site's RootWeb is loaded; for web
        /// "/sites/a" the current web is reused and no query runs.
        /// </summary>
        private Web GetRootWeb()
        {
            Web rootWeb = null;
            if (EnsureWeb("ServerRelativeUrl").ServerRelativeUrl.ToLowerInvariant() !=
                EnsureSite("ServerRelativeUrl").ServerRelativeUrl.ToLowerInvariant())
            {
                rootWeb = cnt.Site.RootWeb;
                new RetryableClientQuery(cnt).ExecuteQuery(() =>
                {
                    cnt.Load(rootWeb);
                });
            }
            else
            {
                rootWeb = web;
            }

            return rootWeb;
        }

        private Microsoft.SharePoint.Client.Web GetWeb()
        {
            Web web = cnt.Web;
            new RetryableClientQuery(cnt).ExecuteQuery(() =>
            {
                cnt.Load(web);
            });

            return web;
        }

        /// <summary>
        /// Delegates to SharePointFilenameHelper, passing the server's major version taken from the
        /// context.
        /// </summary>
        public string ReplaceInvalidFilenameChars(string filenameOrPath)
        {
            return SharePointFilenameHelper.ReplaceInvalidFolderNameChars(filenameOrPath, cnt.ServerVersion.Major);
        }

        /// <summary>
        /// By default the item is sent to the recycle bin. DeleteObject is used only when
        /// deletePermanently is true.
        /// </summary>
        public void RemoveListItem(ListItem item, bool deletePermanently = false)
        {
            NewQuery().ExecuteQuery(() =>
            {
                if (deletePermanently)
                {
                    item.DeleteObject();
                }
                else
                {
                    item.Recycle();
                }
            });
        }

        /// <summary>
        /// Copies by downloading the file's content and uploading it into the target folder under
        /// the same context as that folder, then recycles the source if isMove is set. The method
        /// returns true on success, and any failure throws.
        /// </summary>
        public bool CopyFile(File file, Folder folder, bool isMove, string documentName, bool overwrite)
        {
            var filename = file.Name;
            var extension = System.IO.Path.GetExtension(filename);

            // documentName replaces the original name. It keeps the source extension when it has
            // none of its own, and invalid characters, path separators included, become '_'.
            // Example: "a.docx" with documentName "Q1: Report" becomes "Q1_ Report.docx". The
            // original name is used as it is.
            if (!string.IsNullOrEmpty(documentName))
            {
                filename = documentName;
                if (System.IO.Path.GetExtension(filename) == "")
                {
                    filename += @extension;
                }

                foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                {
                    filename = filename.Replace(c, '_');
                }
            }

            var targetUrl = folder.ServerRelativeUrl.TrimEnd('/') + "/" + filename;

            OnWriteToLog(string.Format("{0} file to {1}", isMove ? "Moving" : "Copying", targetUrl));

            using (var sourceFile = DownloadFile(file))
            {
                try
                {
                    // The upload uses folder.Context, not this instance's context, and is wrapped
                    // in a RetryableClientQuery with no log forwarding.
                    new RetryableClientQuery(folder.Context).ExecuteQuery(() =>
                    {
                        var fileCreationInfo = new FileCreationInformation
                        {
                            ContentStream = sourceFile.ToDownloadStream(),
                            Url = targetUrl,
                            Overwrite = overwrite
                        };

                        File newFile = folder.Files.Add(fileCreationInfo);
                        folder.Context.Load(newFile);
                    });
                }
                catch (ServerException exc) when (exc.ServerErrorCode == -2130575257)
                {
                    throw new HweException(@"File already exists at " + targetUrl + ".");
                }
            }

            // The source is recycled only after the upload has finished without error, so a failed
            // copy never removes it.
            if (isMove)
            {
                NewQuery().ExecuteQuery(() => file.Recycle(), @"Could not delete file at " + file.ServerRelativeUrl);
            }

            OnWriteToLog(string.Format("Document has been {0} successfully.", isMove ? "moved" : "copied"));
            return true;
        }
    }
}
