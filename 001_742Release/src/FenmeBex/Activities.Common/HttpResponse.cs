/*
 * Snapshots an HttpWebResponse into an immutable object holding the status, the headers, a text
 * description and the body bytes, read up to a size limit. Create picks the text encoding from the
 * response charset and falls back to UTF-8 when the charset is missing or unknown.
 * GetContentAsString decodes the body with that encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Класс ответа на HTTP запрос
    /// </summary>
    public class HPHttpResponse
    {
		public HttpStatusCode StatusCode { get; private set; }
		public Dictionary<string, string> Headers { get; private set; }
		public byte[] Content { get; private set; }
		public long ContentLength { get; private set; }
		public long ContentLengthLimit { get; private set; }

		private Encoding Encoding { get; set; }
		/// <summary>
		/// Compares the current ContentLength: first the declared header value, then the number of
		/// bytes actually buffered.
		/// </summary>
		public bool ContentLimitExceded { get { return ContentLength > ContentLengthLimit; } }
        public IEnumerable<string> Description { get; private set; }

        private HPHttpResponse()
        { }

        /// <summary>
        /// The body is skipped entirely when the declared length exceeds the limit. Content then
        /// stays null, and GetContentAsString would throw ArgumentNullException, so check
        /// ContentLimitExceded first.
        /// </summary>
        public static HPHttpResponse Create(System.Net.HttpWebResponse response, long maxResponseLength = long.MaxValue)
        {
            HPHttpResponse httpResponse = null;

            if (response == null) throw new ArgumentNullException("response");

            httpResponse = new HPHttpResponse();

			var encoding = Encoding.UTF8;
			if (!string.IsNullOrEmpty(response.CharacterSet))
			{
				try
				{
					encoding = Encoding.GetEncoding(response.CharacterSet);
				}
				catch { }
			}
			httpResponse.Encoding = encoding;
            httpResponse.StatusCode = response.StatusCode;
            httpResponse.Headers = new Dictionary<string, string>();
            httpResponse.Description = GetDescription(response);

            foreach (var key in response.Headers.AllKeys)
            {
                httpResponse.Headers.Add(key, response.Headers[key]);
            }

            // ContentLength is -1 when the server sends no length. That never exceeds the limit,
            // so the body is read.
            httpResponse.ContentLength = response.ContentLength;
            httpResponse.ContentLengthLimit = maxResponseLength;

            if (!httpResponse.ContentLimitExceded)
            {
                using (var stream = response.GetResponseStream())
                using (var memStream = new MemoryStream())
                {
                    var buffer = new byte[32 * 1024]; // 32K buffer 

                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memStream.Write(buffer, 0, read);
                        // Reading stops once the buffer passes the limit, so up to one chunk
                        // beyond the limit is kept. ContentLength then exceeds the limit and
                        // ContentLimitExceded reports true. Example: with a 40,000-byte limit and
                        // full 32,768-byte reads, reading stops at 65,536 bytes.
                        if (memStream.Length > httpResponse.ContentLengthLimit) break;                         
                    }
                    httpResponse.Content = memStream.ToArray();
                    httpResponse.ContentLength = memStream.Length;
                }
            }

            return httpResponse;
        }

        public string GetContentAsString()
        {
            return this.Encoding.GetString(this.Content);
        }

        /// <summary>
        /// 301 and 302 add a line with the Location header when it is present. Every response adds
        /// its URI and a line such as "Response code = 404 (NotFound), description = &lt;status
        /// description&gt;".
        /// </summary>
        private static IEnumerable<string> GetDescription(HttpWebResponse response)
        {
            List<string> description = new List<string>();

            if (response != null)
            {
                switch (response.StatusCode)
                {
                    // Частые простые причины - ошибка в сценарии или конструкции URL - начало
                    case HttpStatusCode.MovedPermanently: 
                    case HttpStatusCode.Redirect:
                        {
                            string newLocation = response.Headers["Location"];
                            if (!String.IsNullOrEmpty(newLocation))
                            {
                                description.Add(String.Format("Page was moved permanently. New location: {0}", newLocation));
                            }
                        }
                        break;
                    // Частые простые причины - ошибка в сценарии или конструкции URL - конец
                    
                    default:
                        break;
                }

                description.Add(string.Format("Response uri = {0}", response.ResponseUri.ToString()));
                description.Add(string.Format("Response code = {1} ({0}), description = {2}", response.StatusCode, (int)response.StatusCode, response.StatusDescription));
            }

            return description;
        }
    }
}
