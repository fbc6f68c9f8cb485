/*
 * Serves the actions over HTTP with an HttpListener. Start opens the listener and runs a loop that
 * hands each request to a task of its own. Handle sends POST …/api/actions/rundirect to RunDirect,
 * answers GET …/api/actions/status with a fixed Running reply and answers anything else with 404.
 * Any exception there becomes a 500 carrying the same JSON error shape. RunDirect checks the
 * licence header, may set the logging flag in the body, fills ActionRequestContext and has
 * ActionExecutor run the action. Every reply goes through Respond as UTF-8 JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenmeBex.Activities.Host
{
    /// <summary>
    /// The actions web application: runs the workflow calls that the SharePoint proxy (ProxyService) forwards.
    /// </summary>
    public class ActionsHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ActionsHost(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            // The accept loop runs on the thread pool and is not awaited, so Start returns at
            // once.
            Task.Run(() => Listen());
        }

        public void Dispose()
        {
            // Closing the listener ends IsListening and makes the pending GetContextAsync fail,
            // and Listen takes that as the end of its loop.
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Only a failure after the listener has stopped ends the loop quietly; any other
                // exception leaves Listen's task.
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                // Each request is handled on its own unawaited task, so several requests can run
                // at once.
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            // Trailing slashes are dropped and only the end of the path is compared, so
            // "/site/api/actions/status/" becomes "/site/api/actions/status" and matches.
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (context.Request.HttpMethod == "POST" && path.EndsWith("/api/actions/rundirect"))
                    await Respond(context, 200, await RunDirect(context.Request));
                else if (context.Request.HttpMethod == "GET" && path.EndsWith("/api/actions/status"))
                    await Respond(context, 200, "{\"Status\":\"Running\"}");
                else
                    await Respond(context, 404, ErrorOutput("Not found: " + context.Request.HttpMethod + " " + path));
            }
            catch (Exception ex)
            {
                // Any exception from routing, RunDirect or the action itself is answered with
                // status 500 and its message in the error output.
                await Respond(context, 500, ErrorOutput(ex.Message));
            }
        }

        /// <summary>
        /// Runs the action named by the body's ClassName, with the licence, user and logging the proxy sends.
        /// </summary>
        private static async Task<string> RunDirect(HttpListenerRequest request)
        {
            // The header must be exactly "True". Otherwise the error output goes back with status
            // 200, since Handle replies 200 for everything RunDirect returns.
            if (request.Headers["hp-licensed"] != "True")
                return ErrorOutput("HarePoint Workflow Extensions license is violated or expired. Check the license in Central Administration.");

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = await reader.ReadToEndAsync();

            bool logging;
            // The body is rewritten only when the header parses as a boolean (case-insensitive
            // "true" or "false"), and then its value overrides LoggingEnabledGlobal. A missing or
            // other header leaves the body as sent. A body that is not a JSON object makes
            // JObject.Parse throw, which Handle turns into a 500.
            if (bool.TryParse(request.Headers["hp-whl-logging"], out logging))
            {
                var json = JObject.Parse(body);
                json["LoggingEnabledGlobal"] = logging;
                body = json.ToString(Formatting.None);
            }

            // These are set before the action runs. A missing hp-userid header gives null.
            ActionRequestContext.Licensed = true;
            ActionRequestContext.UserId = request.Headers["hp-userid"];
            // The action is taken from the assembly that contains WelteNo.DirectActionWF.
            return await ActionExecutor.RunDirectAction(body, typeof(WelteNo.DirectActionWF<,>).Assembly);
        }

        private static string ErrorOutput(string message)
        {
            // Error replies keep the action output shape: Succeded is false, and the message is
            // both the Error and the only log line.
            return JsonConvert.SerializeObject(new WFActionOutput { Succeded = false, Error = message, Log = new List<string> { message } });
        }

        private static async Task Respond(HttpListenerContext context, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            // The length comes from the encoded bytes, not the string, because UTF-8 can use
            // several bytes for one character.
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            // Close sends the response and releases the context.
            context.Response.Close();
        }
    }
}
