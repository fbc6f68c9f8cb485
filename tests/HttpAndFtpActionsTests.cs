/*
 * Runs the HTTP, OAuth and FTP workflow actions against local servers, then checks what the
 * actions return and what the servers received or stored. The HTTP tests use an in-process
 * HttpListener that records each request and answers through a supplied function. The OAuth tests
 * make a SetOAuthAuthentication call and a send call under one instance Guid, so the send finds
 * the saved options, and they check signatures by computing them again. The FTP tests start a
 * pyftpdlib process over a temporary folder and sign a new instance in. They then move files
 * between SharePoint lists or libraries and that folder, and inspect the folder directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class HttpAndFtpActionsTests
    {
        /// <summary>
        /// Answers each request on 127.0.0.1 with the text the answer function gives, and keeps what it was sent.
        /// </summary>
        private class Listener : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// The port comes from Actions.FreePort when the Listener is built, so each Listener
            /// gets its own prefix; HttpListener prefixes must end with '/', which the trailing
            /// slash provides.
            /// </summary>
            public readonly string Url = "http://127.0.0.1:" + Actions.FreePort() + "/";
            /// <summary>
            /// Written by the background loop and read by the tests after the action call returns;
            /// each entry holds the method, the absolute URL with its query, the header collection
            /// and the whole body as text.
            /// </summary>
            public readonly List<(string Method, string Url, NameValueCollection Headers, string Body)> Requests = new List<(string, string, NameValueCollection, string)>();

            /// <summary>
            /// Starts listening before the constructor returns, so an action run right after
            /// construction finds the port open; answer is called once per request to produce the
            /// reply body.
            /// </summary>
            public Listener(Func<HttpListenerRequest, string> answer)
            {
                listener.Prefixes.Add(Url);
                listener.Start();
                // The accept loop runs on a pool thread and serves one request at a time until the
                // listener is closed.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        // The request body is read to its end before the answer is written, so
                        // Requests holds it even when the answer function ignores it.
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // Locked because this loop's thread writes the list while a test thread
                        // may read it.
                        lock (Requests) Requests.Add((context.Request.HttpMethod, context.Request.Url.AbsoluteUri, context.Request.Headers, body));
                        // The answer function receives the request, so a test can reply
                        // differently per path, as the OAuth test does for /request and /access;
                        // the reply is sent as UTF-8.
                        var bytes = Encoding.UTF8.GetBytes(answer(context.Request));
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Closing the response sends it with the default status 200, which the GET
                        // test expects.
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                // Closing the listener ends the accept loop above and frees the port.
                listener.Close();
            }
        }

        [Fact]
        public async Task SendHTTPGetRequestSendsTheHeadersAndReturnsTheAnswer()
        {
            using (var listener = new Listener(r => "pong"))
            {
                // Headers are one string of Name: value lines separated by CRLF; each of the three
                // is checked on the server side, along with the query string kept in the URL.
                var output = await Actions.Run("SendHTTPGetRequest", new { Url = listener.Url + "ping?x=1", Headers = "Accept: text/plain\r\nX-Trace: 42\r\nReferer: http://intranet.test/orders" });
                // Response carries the answer body as text and StatusCode the HTTP status as a
                // number.
                Assert.Equal("pong", (string)output["Response"]);
                Assert.Equal(200, (int)output["StatusCode"]);
                var request = listener.Requests.Single();
                // One tuple comparison checks the method, the full URL and all three headers in a
                // single assertion.
                Assert.Equal(("GET", listener.Url + "ping?x=1", "text/plain", "42", "http://intranet.test/orders"), (request.Method, request.Url, request.Headers["Accept"], request.Headers["X-Trace"], request.Headers["Referer"]));
            }
        }

        [Fact]
        public async Task SendHTTPPostRequestDeliversTheBodyAndReturnsTheAnswer()
        {
            using (var listener = new Listener(r => "{\"ok\":true}"))
            {
                // Request is sent as the POST body, and the Content-Type line in Headers becomes
                // the request's content type.
                var output = await Actions.Run("SendHTTPPostRequest", new { Url = listener.Url + "orders", Headers = "Content-Type: application/json", Request = "{\"id\":7}" });
                Assert.Equal("{\"ok\":true}", (string)output["Response"]);
                var request = listener.Requests.Single();
                Assert.Equal(("POST", "application/json", "{\"id\":7}"), (request.Method, request.Headers["Content-Type"], request.Body));
            }
        }

        /// <summary>
        /// The OAuth parameters of an Authorization header, and whether its HMAC-SHA1 signature is right for the secrets.
        /// </summary>
        private static bool HmacSignatureHolds(string method, string url, string authorization, string consumerSecret, string tokenSecret)
        {
            // Strips the "OAuth " prefix, splits the header at commas, and splits each pair at its
            // first '=' only; names and quote-trimmed values are percent-decoded, so
            // oauth_token="rt" becomes the entry oauth_token → rt.
            var parameters = authorization.Substring("OAuth ".Length).Split(',')
                .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1].Trim('"')));
            var uri = new Uri(url);
            // The base parameters are every OAuth parameter except the signature, plus every query
            // parameter of the URL. Each is decoded, re-encoded with EscapeDataString, written as
            // key=value and sorted in ordinal order; the query q=a%20b&n=1 adds n=1 and q=a%20b.
            var all = parameters.Where(p => p.Key != "oauth_signature")
                .Concat(uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')).Select(p => new KeyValuePair<string, string>(p[0], Uri.UnescapeDataString(p[1]))))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)).OrderBy(p => p, StringComparer.Ordinal);
            // The base string joins three parts with '&': the method, the encoded URL without its
            // query, and the encoded parameter string. GetLeftPart(UriPartial.Path) keeps the
            // scheme, host, port and path.
            var baseString = method + "&" + Uri.EscapeDataString(uri.GetLeftPart(UriPartial.Path)) + "&" + Uri.EscapeDataString(string.Join("&", all));
            // The HMAC key is the consumer secret and the token secret joined by '&', used as
            // given; the Base64 digest must equal the oauth_signature value exactly.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(consumerSecret + "&" + tokenSecret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) == parameters["oauth_signature"];
        }

        [Fact]
        public async Task SendHttpOAuthRequestGetsTheTokensAndSignsTheRequestWithTheAccessToken()
        {
            // Answers by path to play the three endpoints. /request hands out request token rt
            // with secret rts, /access hands out access token at with secret ats, and any other
            // path returns the resource text.
            using (var listener = new Listener(r => r.Url.AbsolutePath == "/request" ? "oauth_token=rt&oauth_token_secret=rts"
                : r.Url.AbsolutePath == "/access" ? "oauth_token=at&oauth_token_secret=ats" : "the resource"))
            {
                // Both action calls share this Guid, so the send call finds the options that the
                // set call saved for this instance.
                var instance = Guid.NewGuid();
                // The token URLs point at the listener; the HMAC-SHA1 checks below pass with
                // SignatureMethod 1.
                await Actions.Ok("SetOAuthAuthentication", new
                {
                    AppId = "app", AppSecret = "s3cret", SignatureMethod = 1, RequestTokenUrl = listener.Url + "request", AccessTokenUrl = listener.Url + "access"
                }, instance);

                // Verb 0 produces a GET, so Request's form text goes into the query rather than
                // into a body.
                var output = await Actions.Ok("SendHttpOAuthRequest", new { Url = listener.Url + "data", Verb = 0, Request = "q=a b&n=1", Headers = "X-Trace: 42" }, instance);

                Assert.Equal("the resource", (string)output["Response"]);
                var requests = listener.Requests;
                // The action POSTs for a request token, then POSTs for an access token, then sends
                // the GET, in that order.
                Assert.Equal(new[] { "POST /request", "POST /access", "GET /data" }, requests.Select(r => r.Method + " " + new Uri(r.Url).AbsolutePath));
                Assert.Contains("oauth_callback=\"oob\"", requests[0].Headers["Authorization"]);
                // The access step presents the request token, and its signature uses the request
                // token secret rts as the second half of the HMAC key.
                Assert.Contains("oauth_token=\"rt\"", requests[1].Headers["Authorization"]);
                Assert.True(HmacSignatureHolds("POST", requests[1].Url, requests[1].Headers["Authorization"], "s3cret", "rts"));
                // The space in Request is encoded as %20 in the final query, and the X-Trace
                // header is passed through.
                Assert.Equal(("q=a%20b&n=1", "42"), (new Uri(requests[2].Url).Query.TrimStart('?'), requests[2].Headers["X-Trace"]));
                // The resource request is signed with the access token secret ats that came from
                // /access.
                Assert.True(HmacSignatureHolds("GET", requests[2].Url, requests[2].Headers["Authorization"], "s3cret", "ats"));
            }
        }

        [Fact]
        public async Task OAuthRequestsNeedSavedOptionsAndXeroSignsWithTheAppAsToken()
        {
            // No instance is passed, so no OAuth options exist for this run and the action reports
            // them as missing.
            var missing = await Actions.Run("SendHttpOAuthRequest", new { Url = "http://127.0.0.1:1/", Verb = 0 });
            Assert.Equal("You must use 'Set OAuth Authentication' activity to set OAuth authentication options before sending request.", (string)missing["Error"]);

            using (var listener = new Listener(r => "done"))
            {
                var instance = Guid.NewGuid();
                // Uses OAuthProvider 1 with SignatureMethod 0 and no token URLs; the secret
                // contains '&' so that its encoding inside the signature can be checked.
                await Actions.Ok("SetOAuthAuthentication", new { OAuthProvider = 1, AppId = "key", AppSecret = "a&b", SignatureMethod = 0 }, instance);
                // Verb 1 sends a POST with Request as the body.
                var output = await Actions.Run("SendHttpOAuthRequest", new { Url = listener.Url + "invoices", Verb = 1, Request = "<Invoice/>", Headers = "Content-Type: text/xml" }, instance);

                Assert.Equal("done", (string)output["Response"]);
                // Single shows that no token round trip happens with these options: the resource
                // POST is the only request.
                var request = listener.Requests.Single();
                Assert.Equal(("POST", "<Invoice/>", "text/xml"), (request.Method, request.Body, request.Headers["Content-Type"]));
                // The app id itself is sent as oauth_token.
                Assert.Contains("oauth_token=\"key\"", request.Headers["Authorization"]);
                // The expected signature is the secret percent-encoded (a%26b), joined by '&' to
                // the same encoded secret as token secret, then percent-encoded again for the
                // header. The second encoding turns each % into %25 and the '&' into %26.
                Assert.Contains("oauth_signature=\"a%2526b%26a%2526b\"", request.Headers["Authorization"]);
            }
        }

        /// <summary>
        /// An FTP server (pyftpdlib, the Debian package python3-pyftpdlib) on a loopback port, serving a new folder.
        /// </summary>
        private class FtpServer : IDisposable
        {
            /// <summary>
            /// Each server gets a free loopback port and a fresh folder under the temp path, so
            /// tests share no files.
            /// </summary>
            public readonly int Port = Actions.FreePort();
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            private readonly Process process;

            public FtpServer()
            {
                Directory.CreateDirectory(Folder);
                process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"{1}\" -u ftpuser -P secret", Port, Folder))
                {
                    UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
                });
                // Both redirected streams are read asynchronously, so the server cannot block on a
                // full output pipe.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                // Polls the port every 100 ms until a TCP connect succeeds. The exception filter
                // lets the SocketException escape after 100 retries, about ten seconds, or as soon
                // as the process has exited, so a server that never starts fails the test instead
                // of hanging it.
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        // A successful connection means the server is accepting, so the
                        // constructor returns; the probe connection is closed at once.
                        using (new TcpClient("127.0.0.1", Port)) return;
                    }
                    catch (SocketException) when (attempt < 100 && !process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            /// <summary>
            /// Signs a new workflow instance in to this server: SetAuthentication, then SetFtpServerOptions.
            /// </summary>
            public async Task<Guid> SignIn()
            {
                // The credentials are the account given to pyftpdlib on its command line.
                var instance = await Actions.SignIn(ContainerType.LoginPass, "{\"Login\":\"ftpuser\",\"Password\":\"secret\"}", 4);
                // ServerAddress carries the host and the port together as host:port.
                await Actions.Ok("SetFtpServerOptions", new { ServerAddress = "127.0.0.1:" + Port, IsEnableSsl = 1 }, instance);
                return instance;
            }

            public void Dispose()
            {
                // The process is killed and awaited before the folder is deleted, so the server no
                // longer holds any file in it.
                process.Kill();
                process.WaitForExit();
                // Deletes recursively, including everything the actions uploaded.
                Directory.Delete(Folder, true);
            }
        }

        [Fact]
        public async Task FtpUploadDocumentFtpDownloadDocumentAndFtpDeleteFileMoveADocumentThroughTheServer()
        {
            using (var ftp = new FtpServer())
            {
                var instance = await ftp.SignIn();
                // CreateList returns the new library's absolute URL in ListUrl; its path part is
                // used for server-relative CSOM calls.
                var library = (string)(await Actions.Ok("CreateList", new { Title = "FtpDocs", TemplateName = "Document Library" }, instance))["ListUrl"];
                var libraryPath = new Uri(library).AbsolutePath;
                using (var context = new ClientContext(Actions.Site))
                {
                    // The source document is put into the library directly with CSOM, so that only
                    // the FTP actions are under test.
                    context.Web.GetFolderByServerRelativeUrl(libraryPath).Files.Add(new FileCreationInformation { Url = "report.txt", Content = Encoding.UTF8.GetBytes("Quarterly report") });
                    context.ExecuteQuery();
                }

                // With FileExistsOption 0 and no file at the remote path, the document is uploaded
                // under its own name into the root folder.
                await Actions.Ok("FtpUploadDocument", new { ItemUrl = library + "/report.txt", RemotePath = "/", FileExistsOption = 0 }, instance);
                Assert.Equal("Quarterly report", System.IO.File.ReadAllText(Path.Combine(ftp.Folder, "report.txt")));
                // Uploading the same file again with option 0 does not overwrite it; the action
                // returns an error naming the remote path.
                var again = await Actions.Run("FtpUploadDocument", new { ItemUrl = library + "/report.txt", RemotePath = "/", FileExistsOption = 0 }, instance);
                Assert.Equal("The file '/report.txt' already exists on the FTP server.", (string)again["Error"]);

                // The downloaded copy is stored in the library under FileName, not under the
                // remote name.
                await Actions.Ok("FtpDownloadDocument", new { FtpServerRelativeUrl = "/report.txt", DocumentLibraryUrl = library, FileName = "copy.txt", FileExistsOption = 0 }, instance);
                Assert.Equal("Quarterly report", Encoding.UTF8.GetString(Actions.SiteFile(libraryPath + "/copy.txt")));

                // An empty file whose name has a digit where the mask below has '#'.
                System.IO.File.WriteAllText(Path.Combine(ftp.Folder, "q4.txt"), "");
                // Here '#' matched the single digit 4, so q4.txt is deleted.
                await Actions.Ok("FtpDeleteFile", new { FileMask = "q#.txt", RemotePath = "/" }, instance);
                Assert.False(System.IO.File.Exists(Path.Combine(ftp.Folder, "q4.txt")));
                // The upper-case extension in the mask still matches the lower-case names on the
                // server, which leaves the folder empty.
                await Actions.Ok("FtpDeleteFile", new { FileMask = "*.TXT", RemotePath = "/" }, instance);
                Assert.Empty(Directory.GetFiles(ftp.Folder));
            }
        }

        [Fact]
        public async Task FtpUploadListItemAttachmentPutsTheItemsAttachmentsOnTheServer()
        {
            using (var ftp = new FtpServer())
            {
                var instance = await ftp.SignIn();
                var list = (string)(await Actions.Ok("CreateList", new { Title = "FtpRequests", TemplateName = "Custom List" }, instance))["ListUrl"];
                // CreateListItem returns the new item's id in Variable; the item URL is the list's
                // display form with that ID.
                var item = list + "/DispForm.aspx?ID=" + (await Actions.Ok("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values><Value Name='Title'>Order</Value></Values>" }, instance))["Variable"];
                using (var context = new ClientContext(Actions.Site))
                {
                    // Two text attachments are added and sent in one ExecuteQuery batch.
                    var attachments = context.Web.GetListItem(item).AttachmentFiles;
                    attachments.Add(new AttachmentCreationInformation { FileName = "order.txt", ContentStream = new MemoryStream(Encoding.UTF8.GetBytes("2 chairs")) });
                    attachments.Add(new AttachmentCreationInformation { FileName = "note.txt", ContentStream = new MemoryStream(Encoding.UTF8.GetBytes("deliver friday")) });
                    context.ExecuteQuery();
                }

                // Each attachment of the item is uploaded to the remote path under its own file
                // name.
                await Actions.Ok("FtpUploadListItemAttachment", new { ItemUrl = item, RemotePath = "/", FileExistsOption = 0 }, instance);

                Assert.Equal(("2 chairs", "deliver friday"), (System.IO.File.ReadAllText(Path.Combine(ftp.Folder, "order.txt")), System.IO.File.ReadAllText(Path.Combine(ftp.Folder, "note.txt"))));
            }
        }

        [Fact]
        public async Task UploadDocumentsToFtpFolderAndDownloadDocumentsFromFtpFolderCopyTheMatchingDocumentsWithTheirFolders()
        {
            using (var ftp = new FtpServer())
            {
                var instance = await ftp.SignIn();
                // The source library gets a.txt and b.pdf at its root and c.txt in the sub folder.
                var source = new Uri((string)(await Actions.Ok("CreateList", new { Title = "FtpOut", TemplateName = "Document Library" }, instance))["ListUrl"]).AbsolutePath;
                using (var context = new ClientContext(Actions.Site))
                {
                    var root = context.Web.GetFolderByServerRelativeUrl(source);
                    root.Files.Add(new FileCreationInformation { Url = "a.txt", Content = Encoding.UTF8.GetBytes("alpha") });
                    root.Files.Add(new FileCreationInformation { Url = "b.pdf", Content = Encoding.UTF8.GetBytes("beta") });
                    root.Folders.Add("sub").Files.Add(new FileCreationInformation { Url = "c.txt", Content = Encoding.UTF8.GetBytes("gamma") });
                    context.ExecuteQuery();
                }

                // With mask *.txt and Recursive 1, b.pdf is skipped and c.txt is found in sub.
                // That makes 2 files and 5 + 5 = 10 bytes, for alpha and gamma.
                var uploaded = await Actions.Ok("UploadDocumentsToFtpFolder", new { FilesMask = "*.txt", FtpFolder = "/out", FolderUrlForDownload = source, Recursive = 1, Overwrite = 0 }, instance);
                Assert.Equal((2, 10L), ((int)uploaded["FilesAffected"], (long)uploaded["TotalBytesAffected"]));
                // Paths are made relative to the server folder; the sub folder is recreated under
                // /out rather than flattened.
                Assert.Equal(new[] { "out/a.txt", "out/sub/c.txt" }, Directory.GetFiles(ftp.Folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(ftp.Folder.Length + 1)).OrderBy(f => f));

                var target = (string)(await Actions.Ok("CreateList", new { Title = "FtpIn", TemplateName = "Document Library" }, instance))["ListUrl"];
                // Copies the same two files back into a new library, again keeping the sub folder.
                await Actions.Ok("DownloadDocumentsFromFtpFolder", new { FilesMask = "*.txt", FtpFolder = "/out", FolderUrlToUpload = target, Recursive = 1, Overwrite = 0 }, instance);
                Assert.Equal(("alpha", "gamma"), (Encoding.UTF8.GetString(Actions.SiteFile(new Uri(target).AbsolutePath + "/a.txt")), Encoding.UTF8.GetString(Actions.SiteFile(new Uri(target).AbsolutePath + "/sub/c.txt"))));
            }
        }

        [Fact]
        public async Task FtpCreateDirectoryAndFtpDeleteFolderWorkInTheRemotePath()
        {
            using (var ftp = new FtpServer())
            {
                var instance = await ftp.SignIn();
                await Actions.Ok("FtpCreateDirectory", new { DirectoryName = "inbox", RemotePath = "/" }, instance);
                // The second directory is created inside the first by giving /inbox as its remote
                // path.
                await Actions.Ok("FtpCreateDirectory", new { DirectoryName = "2024", RemotePath = "/inbox" }, instance);
                Assert.True(Directory.Exists(Path.Combine(ftp.Folder, "inbox", "2024")));

                // DirectoryNotEmptyOption 0 refuses to delete /inbox while 2024 is inside it.
                var notEmpty = await Actions.Run("FtpDeleteFolder", new { RemotePath = "/inbox", DirectoryNotEmptyOption = 0 }, instance);
                Assert.Equal("The directory '/inbox' is not empty.", (string)notEmpty["Error"]);
                // Option 1 removes the folder together with its content.
                await Actions.Ok("FtpDeleteFolder", new { RemotePath = "/inbox", DirectoryNotEmptyOption = 1 }, instance);
                Assert.False(Directory.Exists(Path.Combine(ftp.Folder, "inbox")));
            }
        }
    }
}
