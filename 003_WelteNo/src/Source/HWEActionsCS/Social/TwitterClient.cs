/*
 * Posts status updates to Twitter using OAuth 1.0 requests signed with HMAC-SHA1. PostMessage
 * opens one WebClient, checks the credentials with a GET and then POSTs the status, with both
 * requests going through Get or Upload. Before each request, AddAuthHeader builds the oauth_*
 * parameters, signs them together with the request parameters via GetSignature and HmacEncode, and
 * replaces the Authorization header. ParametersSet keeps parameters sorted case-insensitively, so
 * the signature base string and the header come out in a deterministic order. HTTP error responses
 * are rethrown as an Exception that carries the method, the full URL and the response body.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace WelteNo.Common.Social
{
    public class TwitterClient
    {
        #region .ctor

        /// <summary>
        /// Both values must be non-blank; they become the oauth_token and the second half of the
        /// signing key.
        /// </summary>
        public TwitterClient(string token, string tokenSecret)
        {
            if (string.IsNullOrWhiteSpace(token))
                throw new ArgumentNullException("token");

            if (string.IsNullOrWhiteSpace(tokenSecret))
                throw new ArgumentNullException("tokenSecret");

            this._authToken = token;
            this._authTokenSecret = tokenSecret;
        }
        #endregion .ctor

        #region Public methods

        public void PostMessage(string message)
        {
            using (var wc = CreateWebClient())
            {
                // A failed credential check throws here, so the status is never posted with bad
                // tokens.
                this.Get(wc, "account/verify_credentials.json");

                var uploadData = new ParametersSet();
                uploadData.Add("status", message);

                this.Upload(wc, "statuses/update.json", uploadData);
            }
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Parameters travel in the query string with an empty body; AddAuthHeader includes them in
        /// the signature, which is why the server can verify them.
        /// </summary>
        protected string Upload(WebClient wc, string url, ParametersSet data, ParametersSet authorizationParameters = null)
        {
            if (wc == null)
                throw new ArgumentNullException("wc");

            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            if (data == null)
                throw new ArgumentNullException("data");

            this.AddAuthHeader(wc, "POST", url, data, authorizationParameters);

            try
            {
                // The query string is built with the same ParametersSet encoding that was signed,
                // so the sent and the signed values match.
                var response = wc.UploadString(url + "?" + data.ToUrlEncoded(), string.Empty);
                return response;
            }
            catch (WebException wex)
            {
                // Only errors that carry an HTTP response are wrapped with their body text;
                // timeouts or DNS failures rethrow unchanged.
                var response = wex.Response as HttpWebResponse;
                if (response != null)
                {
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        var exText = sr.ReadToEnd();

                        throw new Exception(string.Format("POST {0}, {1}", wc.BaseAddress + url, exText), wex);
                    }
                }
                else
                    throw;
            }
        }

        protected string Get(WebClient wc, string url)
        {
            if (wc == null)
                throw new ArgumentNullException("wc");

            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            // A GET here carries no parameters, so only the oauth_* values are signed.
            this.AddAuthHeader(wc, "GET", url, new ParametersSet());

            try
            {
                var response = wc.DownloadString(url);
                return response;
            }
            catch (WebException wex)
            {
                var response = wex.Response as HttpWebResponse;
                if (response != null)
                {
                    using (var sr = new StreamReader(response.GetResponseStream()))
                    {
                        var exText = sr.ReadToEnd();

                        throw new Exception(string.Format("GET {0}, {1}", wc.BaseAddress + url, exText), wex);
                    }
                }
                else
                    throw;
            }
        }

        protected WebClient CreateWebClient()
        {
            // BaseAddress lets Get and Upload take relative paths such as "statuses/update.json".
            var wc = new WebClient
            {
                Headers = { { HttpRequestHeader.ContentType, "application/x-www-form-urlencoded" } },
                Encoding = Encoding.UTF8,
                BaseAddress = ApiEndpoint
            };

            return wc;
        }

        /// <summary>
        /// Extra authorizationParameters are added first; if one of them shares a name with a
        /// standard oauth_* key, the later Add throws on the duplicate.
        /// </summary>
        protected void AddAuthHeader(WebClient wc, string method, string url, ParametersSet parameters, ParametersSet authorizationParameters = null)
        {
            var authorization = new ParametersSet();
            if (authorizationParameters != null)
                authorization.AddRange(authorizationParameters);

            authorization.Add("oauth_consumer_key", this.ConsumerKey);
            authorization.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            authorization.Add("oauth_signature_method", "HMAC-SHA1");
            authorization.Add("oauth_timestamp", GetTimestamp().ToString());
            if (!string.IsNullOrEmpty(this._authToken))
                authorization.Add("oauth_token", this._authToken);

            authorization.Add("oauth_version", "1.0");

            // The signed set is the request parameters plus every oauth_* value except the
            // signature itself, merged in one sorted set.
            var authData = parameters.MakeClone();

            foreach (var item in authorization)
                authData.Add(item.Key, item.Value);

            // The signed URL is a plain string concatenation, while WebClient resolves url against
            // BaseAddress, so the two agree only when the configured endpoint ends with '/'.
            authorization.Add("oauth_signature", GetSignature(method, wc.BaseAddress + url, authData));

            // The WebClient is reused across requests, so the previous request's header is removed
            // before the new one is added.
            wc.Headers.Remove("Authorization");
            wc.Headers.Add("Authorization", authorization.ToAuthorizationHeader());
        }

        protected string GetSignature(string method, string fullUrl, ParametersSet data)
        {
            // Builds the OAuth base string as METHOD&encoded URL&encoded sorted parameters; the
            // parameter string is percent-encoded a second time as a whole.
            var signatureBase = method.ToUpper() + "&" + UrlEncode(fullUrl) + "&" + UrlEncode(data.ToUrlEncoded());

            // The key joins the encoded consumer secret and token secret with '&'.
            var key = UrlEncode(this.ConsumerSecret) + "&" + UrlEncode(this._authTokenSecret);
            return HmacEncode(signatureBase, key);
        }

        #region Static crypto methods

        public static string HmacEncode(string input, string key)
        {
            // ASCII encoding is enough because the base string and the key are fully
            // percent-encoded before they reach this method; the result is the Base64 text of the
            // 20-byte SHA-1 digest.
            var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key));
            using (var ms = new MemoryStream(Encoding.ASCII.GetBytes(input)))
            {
                var hash = hmac.ComputeHash(ms);
                return Convert.ToBase64String(hash);
            }
        }
        #endregion Static crypto methods
        #endregion Protected methods

        #region Static methods

        /// <summary>
        /// Null or empty input yields an empty string, so an empty value still produces "key=" in
        /// encoded output.
        /// </summary>
        protected static string UrlEncode(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            var sb = new StringBuilder();

            var data = Uri.EscapeDataString(s);
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                // After EscapeDataString, any character from this set that is still present
                // becomes %XX with uppercase hex; for example, a remaining '!' becomes "%21". '%'
                // is not in the set, so escapes already made are preserved.
                if ("`!@#$^&*()+=,:;'?/|\\[] ".IndexOf(c) != -1)
                    sb.Append("%" + string.Format("{0:X2}", (int)c).ToUpper());
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }

        protected static int GetTimestamp()
        {
            // Whole seconds since the Unix epoch in UTC, truncated by the int cast.
            var tsDate = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            var timestamp = (int)tsDate.TotalSeconds;

            return timestamp;
        }
        #endregion Static methods

        #region ParametersSet class

        /// <summary>
        /// Ordering and key lookup ignore case, so "Status" and "status" count as the same key and
        /// Add throws on the second one.
        /// </summary>
        protected class ParametersSet : SortedDictionary<string, string>
        {
            public ParametersSet() : base(StringComparer.OrdinalIgnoreCase)
            { }

            /// <summary>
            /// Parses a&amp;b form text; empty pieces are dropped, so "a=" gives key "a" with an
            /// empty value, "=b" gives key "b" with an empty value, and "a=b=c" keeps only "b" as
            /// the value.
            /// </summary>
            public ParametersSet(string formUrlEncodedText)
                : base(StringComparer.OrdinalIgnoreCase)
            {
                if (!string.IsNullOrEmpty(formUrlEncodedText))
                {
                    var headers = formUrlEncodedText.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var header in headers)
                    {
                        var key = string.Empty;
                        var value = string.Empty;

                        var pair = header.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                        if (pair.Length > 0)
                            key = HttpUtility.UrlDecode(pair[0]);

                        if (pair.Length > 1)
                            value = HttpUtility.UrlDecode(pair[1]);

                        if (ContainsKey(key))
                            throw new Exception(string.Format("The dictionary already has an item with the key '{0}'.", key));

                        this.Add(key, value);
                    }
                }
            }

            public ParametersSet(IDictionary<string, string> dictionary)
                : base(dictionary, StringComparer.OrdinalIgnoreCase)
            { }

            /// <summary>
            /// Uses Add, so a key already present throws rather than being overwritten.
            /// </summary>
            public void AddRange(ParametersSet data)
            {
                foreach(var item in data)
                    this.Add(item.Key, item.Value);
            }

            public ParametersSet MakeClone()
            {
                return new ParametersSet(this);
            }

            /// <summary>
            /// Keys and values are encoded with the outer UrlEncode and joined in sorted key order,
            /// e.g. status=hi%20there.
            /// </summary>
            public string ToUrlEncoded()
            {
                var sb = new StringBuilder();
                foreach (var item in this)
                {
                    if (sb.Length > 0)
                        sb.Append("&");

                    sb.Append(UrlEncode(item.Key));
                    sb.Append("=");
                    sb.Append(UrlEncode(item.Value));
                }

                return sb.ToString();
            }

            public string ToAuthorizationHeader()
            {
                var sb = new StringBuilder("OAuth ");
                foreach (var item in this)
                {
                    // "OAuth " is 6 characters long, so a length above 6 means a pair has already
                    // been written and a ", " separator is needed.
                    if (sb.Length > 6)
                        sb.Append(", ");

                    sb.Append(UrlEncode(item.Key));
                    sb.Append("=\"");
                    sb.Append(UrlEncode(item.Value));
                    sb.Append("\"");
                }

                return sb.ToString();
            }
        }
        #endregion ParametersSet class

        #region Fields

        /// <summary>
        /// Read from app settings on every access, falling back to the built-in endpoint when the
        /// setting is absent.
        /// </summary>
        protected static string ApiEndpoint => ConfigurationManager.AppSettings["TwitterApiEndpoint"] ?? @"https://api.twitter.com/1.1/";
        protected string _authToken;
        protected string _authTokenSecret;

        /// <summary>
        /// Sent as oauth_consumer_key; ConsumerSecret forms the first half of the HMAC key.
        /// </summary>
        protected readonly string ConsumerKey = @"YOUR_CONSUMER_KEY";
        protected readonly string ConsumerSecret = @"YOUR_CONSUMER_SECRET";
        protected readonly string TokenSeparator = @"33882FAD-C5D0-44ED-AED0-29DC48257E9D";
        #endregion Fields
    }
}
