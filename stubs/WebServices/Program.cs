// Stand-in servers for the web services the actions call (Yammer, Twitter, MailChimp, PrintNode, Google Cloud Print,
// Azure AD's Graph, the maker's token services and Microsoft's sign-in), which these machines cannot reach: the start.
using System;
using System.Threading;

namespace StandIns.WebServices
{
    public static class Program
    {
        public const string DefaultPrefix = "http://127.0.0.1:8090/";

        /// <summary>
        /// Serves every stand-in under the prefix given as the first argument (default http://127.0.0.1:8090/).
        /// </summary>
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (var server = new WebServicesServer(prefix))
            {
                server.Start();
                Console.WriteLine("Web service stand-ins listening on {0}", prefix);
                stop.WaitOne();
            }
        }
    }
}
