using System;
using System.Collections.Generic;
using System.IO;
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
            return Send(CreateRequest("POST", url, headers), body ?? "", acceptErrorStatus);
        }

        private HttpWebRequest CreateRequest(string method, string url, IEnumerable<string> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = (int)timeout.TotalMilliseconds;
            if (!string.IsNullOrEmpty(login))
            {
                request.Credentials = new NetworkCredential(login, password);
            }
            foreach (var header in headers ?? new string[0])
            {
                var separator = header.IndexOf(':');
                if (separator <= 0) throw new HweException(string.Format("Invalid HTTP header '{0}'.", header));
                var name = header.Substring(0, separator).Trim();
                var value = header.Substring(separator + 1).Trim();
                switch (name.ToLowerInvariant())
                {
                    case "content-type": request.ContentType = value; break;
                    case "accept": request.Accept = value; break;
                    case "user-agent": request.UserAgent = value; break;
                    default: request.Headers[name] = value; break;
                }
            }
            return request;
        }

        private HPHttpResponse Send(HttpWebRequest request, string body, bool acceptErrorStatus)
        {
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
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
