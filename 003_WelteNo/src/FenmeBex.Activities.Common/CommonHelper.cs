/*
 * Shared helpers for the workflow actions: splitting ';'-, line- and '~'-separated text into
 * entries, downloading a file over HTTP into a MemoryStream, cleaning file names, finding a
 * SharePoint content type by name, reading field pairs from XML and formatting e-mail recipients.
 * GetFileFromHttp picks how to download: for a URL with '@', ParseUrl splits it into address, user
 * and password for a NetworkCredential, and any other URL uses the process's default network
 * credentials. Both mail helpers go through GetMailAddressTexts, so recipients given as text, as a
 * JSON object or as a list are read the same way for parsing and for logging. The class holds no
 * state.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace FenmeBex.Activities.Common
{
    public static class CommonHelper
    {
        public const string _sPOProfilePrefix = "i:0#.f|membership|";

        public static string[] GetStrings(object obj)
        {
            // obj must be a string, because any other value makes the 'as' cast yield null and
            // Split then throws. Empty entries are dropped, so "a;;b;" gives ["a", "b"].
            return (obj as string).Split(new char[]
            {
                ';'
            }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string GetAuthority(string SiteUrl)
        {
            Uri url = new Uri(SiteUrl);
            return string.Format("{0}://{1}", url.Scheme, url.Authority);
        }

        private static byte[] GetHttpFileUsingDefaultCredentials(string url)
        {
            return GetHttpFileWithCredentials(url, CredentialCache.DefaultNetworkCredentials);
        }

        private static byte[] GetHttpFileWithCredentials(string url, ICredentials credentials)
        {
            byte[] httpFileWithCredentials;
            try
            {
                // Each call builds a new WebClient with the given credentials and reads the whole
                // response body into memory. HTTP or network errors reach the caller unchanged.
                httpFileWithCredentials = new WebClient { Credentials = credentials }.DownloadData(url);
            }
            catch
            {
                throw;
            }
            return httpFileWithCredentials;
        }

        private static string[] ParseUrl(string url)
        {
            string[] urlArr = new string[3];
            try
            {
                string[] credentialsAndAddress = url.Split('@');
                string[] schemeAndCredentials = credentialsAndAddress[0].Split('/');
                string[] userAndPassword = schemeAndCredentials[2].Split(':');
                urlArr[0] = schemeAndCredentials[0] + "//" + credentialsAndAddress[1];
                urlArr[1] = userAndPassword[0];
                urlArr[2] = userAndPassword[1];
            }
            catch
            {
                return urlArr;
            }
            return urlArr;
        }

        public static string RemoveInvalidFileNameChars(string filename)
        {
            char[] invalidChars = BuildInvalidFilenameCharsArray();
            // Decoding comes first so that encoded characters such as %3A or %2F become ':' or '/'
            // and are then replaced as well: "a%3Ab.txt" becomes "a_b.txt".
            filename = System.Web.HttpUtility.UrlDecode(filename);
            foreach (char character in invalidChars)
            {
                filename = filename.Replace(character, '_');
            }
            return filename;
        }

        /// <summary>
        /// Returns Path.GetInvalidPathChars plus the five characters ':', '*', '?', '\\' and '/',
        /// adding each only if it isn't already present. The array is rebuilt on every call.
        /// </summary>
        private static char[] BuildInvalidFilenameCharsArray()
        {
            var charList = new List<char>();
            charList.AddRange(Path.GetInvalidPathChars());

            var invalidFilenameChars = new[] {':', '*', '?', '\\', '/'};
            foreach (var invalidFilenameChar in invalidFilenameChars)
            {
                if (!charList.Contains(invalidFilenameChar))
                {
                    charList.Add(invalidFilenameChar);
                }
            }

            var chars = new char[charList.Count];
            charList.CopyTo(chars);
            return chars;
        }

        public static MemoryStream GetFileFromHttp(string url, out string filename)
        {
            byte[] inputBytes = null;
            Uri uri = new Uri(url);
            filename = uri.LocalPath;
            if (uri.Segments != null && uri.Segments.Length > 0)
            {
                filename = uri.Segments[uri.Segments.Length - 1].Trim('/');
            }
            // Any '@' anywhere in the URL sends it down the credential path, where ParseUrl
            // removes the user and password from the address before the download.
            if (!url.Contains("@"))
            {
                inputBytes = GetHttpFileUsingDefaultCredentials(url);
            }
            else
            {
                string[] urlArr;
                urlArr = ParseUrl(url);
                inputBytes = GetHttpFileWithCredentials(urlArr[0], new NetworkCredential(urlArr[1], urlArr[2]));
            }

            return new MemoryStream(inputBytes);
        }

        /// <summary>
        /// Returns the first content type in col whose Name equals name exactly (case-sensitive).
        /// Returns null when none matches or when enumerating col throws.
        /// </summary>
        public static ContentType GetContentTypeByName(ContentTypeCollection col, string name)
        {
            try
            {
                foreach (ContentType ct in col)
                {
                    if (ct.Name == name)
                    {
                        return ct;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static List<string> ParseString(string input)
        {
            List<string> retList = new List<string>();
            string[] users = input.Split(new char[] { '\r', '\n', '~' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string user in users)
            {
                if (string.IsNullOrWhiteSpace(user))
                {
                    continue;
                }
                if (!user.Contains('@'))
                {
                    continue;
                }
                retList.Add(user.Trim());
            }
            return retList;
        }

        /// <summary>
        /// Expects a root element whose children each carry an attribute. Every child of the
        /// document's first node becomes "firstAttributeValue=innerText", so
        /// &lt;Fields&gt;&lt;Field Name="Title"&gt;Hi&lt;/Field&gt;&lt;/Fields&gt; gives
        /// ["Title=Hi"]. A load or attribute failure is rethrown as a plain Exception, with the
        /// line breaks in its message turned into spaces.
        /// </summary>
        public static List<string> GetListItemFieldsFromXML(string xml)
        {
            List<string> fieldsList = new List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                foreach (XmlNode node in doc.FirstChild.ChildNodes)
                {
                    fieldsList.Add(node.Attributes[0].Value + "=" + node.InnerText);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception occurs during xml reading: " + ex.Message.Replace("\r\n", " "));
            }
            return fieldsList;
        }

        /// <summary>
        /// Splits on "\r\n", "\r", "\n" and '~' and returns the trimmed non-blank lines. empty
        /// becomes true when the whole input is blank or any piece between separators is blank.
        /// "a~~b" gives ["a", "b"] with empty true. "a\r\nb" gives ["a", "b"] with empty false,
        /// because "\r\n" is listed first and so matches before "\r" alone.
        /// </summary>
        public static List<string> GetListOfLines(string Values, out bool empty)
        {
            empty = false;
            List<string> res = new List<string>();
            if (string.IsNullOrWhiteSpace(Values))
            {
                empty = true;
                return res;
            }
            string[] lines = Values.Split(new string[] { "\r\n", "\r", "\n", "~" }, StringSplitOptions.None);
            foreach (string val in lines)
            {
                if (string.IsNullOrWhiteSpace(val))
                {
                    empty = true;
                    continue;
                }
                res.Add(val.Trim());
            }
            return res;
        }

        public static List<string> GetListOfLines(string Values)
        {
            bool empty = false;
            // Returns the same lines and discards the blank-line flag.
            return GetListOfLines(Values, out empty);
        }

        /// <summary>
        /// Only checks that xml parses; the parsed document is thrown away. A parse error becomes
        /// an HweException about a CAML query, with the line breaks in the parser message flattened
        /// to spaces.
        /// </summary>
        public static void ValidateXml(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                throw new HweException("CAML query contains invalid XML. " + ex.Message.Replace("\r\n", " "));
            }
        }

        public delegate void LogToHistory(string message);

        public delegate void LogToHistoryException(Exception message);

        /// <summary>
        /// The e-mail addresses of a recipients input: a list, a dictionary (its values), or text; each entry may hold
        /// several addresses separated by ';'.
        /// </summary>
        public static List<System.Net.Mail.MailAddress> ParseMailAddresses(object addresses, WelteNo.Common.Email.EmailSender sender)
        {
            // Each text from GetMailAddressTexts goes through sender.CreateMailAddress in input
            // order. Whatever that method throws for a bad address propagates out of ToList.
            return GetMailAddressTexts(addresses).Select(sender.CreateMailAddress).ToList();
        }

        /// <summary>
        /// How the send actions name a message in the log: its subject, body length and recipients.
        /// </summary>
        public static string LogMessageSubject(string subject, string body, IEnumerable<string> to, IEnumerable<string> cc, object bcc)
        {
            return string.Format("'{0}' ({1} characters) to {2}; cc: {3}; bcc: {4}", subject, (body ?? string.Empty).Length,
                string.Join(", ", GetMailAddressTexts(to)), string.Join(", ", GetMailAddressTexts(cc)), string.Join(", ", GetMailAddressTexts(bcc)));
        }

        /// <summary>
        /// Returns a deferred query, so addresses is read only when the result is enumerated.
        /// </summary>
        private static IEnumerable<string> GetMailAddressTexts(object addresses)
        {
            if (addresses == null)
            {
                return Enumerable.Empty<string>();
            }

            // A string is tested first because it is itself enumerable and would otherwise be
            // split into single characters. A JObject contributes its property values, and any
            // other value must be IEnumerable or the cast throws.
            var entries = addresses is string ? new[] { addresses }
                : addresses is Newtonsoft.Json.Linq.JObject ? ((Newtonsoft.Json.Linq.JObject)addresses).Properties().Select(p => (object)p.Value)
                : ((System.Collections.IEnumerable)addresses).Cast<object>();
            return entries
                .SelectMany(e => e.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(a => !string.IsNullOrWhiteSpace(a))
                .Select(a => a.Trim());
        }
    }
}
