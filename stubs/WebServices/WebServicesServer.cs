// Stand-in servers for the web services the actions call, which these machines cannot reach: one HttpListener on a
// loopback prefix; the first path segment names the service, which keeps its objects in memory while this runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace StandIns.WebServices
{
    public class WebServicesServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly Dictionary<string, WebService> services = new Dictionary<string, WebService>(StringComparer.OrdinalIgnoreCase)
        {
            { "yammer", new Yammer() },
            { "twitter", new Twitter() },
            { "mailchimp", new MailChimp() },
            { "printnode", new PrintNode() },
            { "cloudprint", new GoogleCloudPrint() },
            { "auth", new TokenServices() },
            { "graph", new Graph() },
            { "login", new MicrosoftIdentityPlatform() },
        };

        public WebServicesServer(string prefix)
        {
            this.prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            listener.Prefixes.Add(this.prefix);
        }

        /// <summary>
        /// The address of a service: the prefix and the service's name, e.g. http://127.0.0.1:8090/yammer/.
        /// </summary>
        public string Url(string service)
        {
            return prefix + service + "/";
        }

        public void Start()
        {
            listener.Start();
            Task.Run(() => Listen());
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            ServiceResponse response;
            try
            {
                var request = new ServiceRequest(context.Request, new Uri(prefix).AbsolutePath);
                WebService service;
                if (request.Segments.Length > 0 && services.TryGetValue(request.Segments[0], out service))
                {
                    request.Segments = request.Segments.Skip(1).ToArray();
                    lock (service)
                        response = service.Handle(request);
                }
                else
                    response = ServiceResponse.Json(new { error = new { message = "No such service." } }, 404);
            }
            catch (Exception ex)
            {
                response = ServiceResponse.Json(new { error = new { message = ex.Message } }, 500);
            }
            context.Response.StatusCode = response.Status;
            context.Response.ContentType = response.ContentType;
            context.Response.ContentLength64 = response.Body.Length;
            await context.Response.OutputStream.WriteAsync(response.Body, 0, response.Body.Length);
            context.Response.Close();
        }
    }
}
