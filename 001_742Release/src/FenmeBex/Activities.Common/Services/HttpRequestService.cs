/*
 * Builds an HttpWebRequest from a method, a URL and raw "Name: value" header lines, sends it with
 * an optional UTF-8 body, and wraps the response with HPHttpResponse.Create. The timeout, response
 * length limit and optional network login are fixed per instance and used for every request. Get
 * and Post both go through CreateRequest and then Send. Get writes no body, while Post always
 * writes one. With acceptErrorStatus, an HTTP error status comes back as a response instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Net;
using System.Text;

namespace FenmeBex.Activities.Common.Services
{
    /// <summary>
    /// Sends HTTP requests for the actions; headers are raw "Name: value" lines.
    /// </summary>
    public class HttpRequestService
    {
        private readonly TimeSpan timeout;
        private readonly int maxResponseLength;
        private readonly string login;
        private readonly string password;

        public HttpRequestService(TimeSpan timeout, int maxResponseLength, string login, string password)
        {
            this.timeout = timeout;
            this.maxResponseLength = maxResponseLength;
            this.login = login;
            this.password = password;
        }

        public HPHttpResponse Get(string url, IEnumerable<string> headers, bool acceptErrorStatus)
        {
            return Send(CreateRequest("GET", url, headers), null, acceptErrorStatus);
        }

        public HPHttpResponse Post(string url, IEnumerable<string> headers, string body, bool acceptErrorStatus)
        {
            // A null body becomes an empty one, so a POST still writes a request stream with
            // Content-Length 0, whereas a GET writes none.
            return Send(CreateRequest("POST", url, headers), body ?? "", acceptErrorStatus);
        }

        private HttpWebRequest CreateRequest(string method, string url, IEnumerable<string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // TotalMilliseconds is cut to an int, e.g. 90 seconds gives 90000.
            request.Timeout = (int)timeout.TotalMilliseconds;
            // Credentials are attached only with a non-empty login, and the password is passed as
            // given.
            if (!string.IsNullOrEmpty(login))
            {
                request.Credentials = new NetworkCredential(login, password);
            }
            foreach (var header in headers ?? new string[0])
            {
                var separator = header.IndexOf(':');
                // A line with no colon, or one starting with a colon, has no name and fails the
                // call. Only the first colon splits, so "Host: a:8080" gives the name Host and the
                // value a:8080.
                if (separator <= 0) throw new HweException(string.Format("Invalid HTTP header '{0}'.", header));
                var name = header.Substring(0, separator).Trim();
                var value = header.Substring(separator + 1).Trim();
                // Headers that HttpWebRequest reserves must be set through its properties, because
                // putting them into Headers throws. Names match without regard to case.
                switch (name.ToLowerInvariant())
                {
                    case "content-type": request.ContentType = value; break;
                    case "accept": request.Accept = value; break;
                    case "user-agent": request.UserAgent = value; break;
                    case "referer": request.Referer = value; break;
                    case "host": request.Host = value; break;
                    case "date": request.Date = DateTime.Parse(value, CultureInfo.InvariantCulture); break;
                    case "if-modified-since": request.IfModifiedSince = DateTime.Parse(value, CultureInfo.InvariantCulture); break;
                    case "range": AddRange(request, value); break;
                    // Connection may not be set to close or keep-alive directly. Close turns
                    // KeepAlive off, keep-alive is already the default and is dropped, and any
                    // other token goes to Connection.
                    case "connection":
                        if (value.Equals("close", StringComparison.OrdinalIgnoreCase)) request.KeepAlive = false;
                        else if (!value.Equals("keep-alive", StringComparison.OrdinalIgnoreCase)) request.Connection = value;
                        break;
                    default: request.Headers[name] = value; break;
                }
            }
            return request;
        }

        /// <summary>
        /// Turns a value such as "bytes=0-499,-500,1000-" into one AddRange call per part: 0 to
        /// 499, the last 500 units (a negative start), and 1000 to the end.
        /// </summary>
        private static void AddRange(HttpWebRequest request, string value)
        {
            var equals = value.IndexOf('=');
            var unit = value.Substring(0, equals).Trim();
            foreach (var part in value.Substring(equals + 1).Split(','))
            {
                var dash = part.IndexOf('-');
                var from = part.Substring(0, dash).Trim();
                var to = part.Substring(dash + 1).Trim();
                if (from.Length == 0) request.AddRange(unit, -long.Parse(to, CultureInfo.InvariantCulture));
                else if (to.Length == 0) request.AddRange(unit, long.Parse(from, CultureInfo.InvariantCulture));
                else request.AddRange(unit, long.Parse(from, CultureInfo.InvariantCulture), long.Parse(to, CultureInfo.InvariantCulture));
            }
        }

        private HPHttpResponse Send(HttpWebRequest request, string body, bool acceptErrorStatus)
        {
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                // The length is the UTF-8 byte count, not the character count, so "é" counts 2.
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return HPHttpResponse.Create(response, maxResponseLength);
                }
            }
            catch (WebException ex) when (acceptErrorStatus && ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    return HPHttpResponse.Create(response, maxResponseLength);
                }
            }
        }
    }
}
