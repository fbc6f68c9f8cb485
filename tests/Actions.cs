using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Util;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// Runs an action the way the actions web application does, for a licensed farm and a workflow started by a user.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// The TargetUrl that Run uses when the fields give none.
        /// </summary>
        public const string Site = "http://sp.test/sites/wf";
        public const string User = "i:0#.w|contoso\\alice";

        /// <summary>
        /// A JObject passed as fields is changed in place. Any other object is copied first. Each
        /// call gets a new InstanceWfId unless one is given, so a sign-in carries over only when
        /// the caller passes the same instance again.
        /// </summary>
        public static async Task<JObject> Run(string className, object fields, Guid? instance = null)
        {
            var body = fields as JObject ?? JObject.FromObject(fields);
            body["ClassName"] = "WelteNo." + className;
            body["TargetUrl"] = body["TargetUrl"] ?? Site;
            body["InstanceWfId"] = instance ?? Guid.NewGuid();
            ActionRequestContext.Licensed = true;
            // ActionRequestContext is static, so a user set earlier in this process is kept. The
            // default user applies only while none is set.
            ActionRequestContext.UserId = ActionRequestContext.UserId ?? User;
            var result = await ActionExecutor.RunDirectAction(body.ToString(), typeof(WelteNo.DirectActionWF<,>).Assembly);
            return JObject.Parse(result);
        }

        /// <summary>
        /// Runs an action that must succeed, and gives its output.
        /// </summary>
        public static async Task<JObject> Ok(string className, object fields, Guid? instance = null)
        {
            var output = await Run(className, fields, instance);
            Assert.True((bool)output["Succeded"], className + ": " + (string)output["Error"]);
            return output;
        }

        /// <summary>
        /// Runs an action that must fail, and gives its error.
        /// </summary>
        public static async Task<string> Fails(string className, object fields, Guid? instance = null)
        {
            var output = await Run(className, fields, instance);
            Assert.False((bool)output["Succeded"], className);
            return (string)output["Error"];
        }

        /// <summary>
        /// Signs a workflow instance (a new one unless given) in with SetAuthentication: a token or login of the
        /// container type, for the action group that authTarget names.
        /// </summary>
        public static async Task<Guid> SignIn(ContainerType type, string data, int authTarget, Guid? instance = null)
        {
            var signedIn = instance ?? Guid.NewGuid();
            await Ok("SetAuthentication", new { TokenOrLoginPass = Container(type, data), AuthTarget = authTarget }, signedIn);
            return signedIn;
        }

        /// <summary>
        /// A token or login as the actions take it: an HPContainer in base 64.
        /// </summary>
        public static string Container(ContainerType type, string data)
        {
            return new HPContainer { Type = type, Data = data }.ToBase64();
        }

        /// <summary>
        /// The content of a file of a site, read through the client object model.
        /// </summary>
        public static byte[] SiteFile(string serverRelativeUrl, string site = Site)
        {
            using (var context = new ClientContext(site))
            {
                var content = context.Web.GetFileByServerRelativeUrl(serverRelativeUrl).OpenBinaryStream();
                // The stream's Value is filled only once the query has run.
                context.ExecuteQuery();
                return ((MemoryStream)content.Value).ToArray();
            }
        }

        // Test classes set theirs from their static constructors, which xunit runs side by side.
        private static readonly object SettingsSync = new object();

        /// <summary>
        /// Sets an appSettings value of this process, as the host reads it from its App.config (Mono's configuration
        /// system keeps the loaded file, whose settings are changed in place). Mono's System.Web puts a configuration
        /// system of its own in place when it is first used, which in a test process has no appSettings: have it do so
        /// now, then put a client one back, as an exe has.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            lock (SettingsSync)
            {
                // Using System.Web here makes it install its own configuration system now, before
                // the swap below. If that happened later, it would replace the client system and
                // drop the settings made here.
                HttpEncoder.Current.ToString();
                var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
                // The swap happens only while System.Web's system is in place. A client system put
                // back by an earlier call is kept, together with the settings already made on it.
                if (field.GetValue(null).GetType().Namespace == "System.Web.Configuration")
                    field.SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
                var system = field.GetValue(null);
                var configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
                // Removing the key first leaves it holding only the new value.
                configuration.AppSettings.Settings.Remove(key);
                configuration.AppSettings.Settings.Add(key, value);
            }
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 has the system choose an unused loopback port. The listener is stopped again
            // so the caller can bind that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
