// Stand-in servers for the web services the actions call: a request as a service reads it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class ServiceRequest
    {
        public ServiceRequest(HttpListenerRequest request, string basePath)
        {
            Method = request.HttpMethod;
            var path = request.Url.AbsolutePath.Substring(Math.Min(basePath.Length, request.Url.AbsolutePath.Length));
            Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            Query = HttpUtility.ParseQueryString(request.Url.Query);
            Headers = request.Headers;
            ContentType = request.ContentType ?? "";
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                Body = body.ToArray();
            }
        }

        public string Method { get; }

        /// <summary>
        /// The path after the service's name, each segment unescaped.
        /// </summary>
        public string[] Segments { get; set; }

        public NameValueCollection Query { get; }

        public NameValueCollection Headers { get; }

        public string ContentType { get; }

        public byte[] Body { get; }

        public string Text
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        /// <summary>
        /// A form body (application/x-www-form-urlencoded).
        /// </summary>
        public NameValueCollection Form
        {
            get { return HttpUtility.ParseQueryString(Text); }
        }

        /// <summary>
        /// A JSON body, or null when there is none.
        /// </summary>
        public JToken Json
        {
            get { return Body.Length == 0 ? null : JToken.Parse(Text); }
        }
    }
}
