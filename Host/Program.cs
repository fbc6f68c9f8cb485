/*
 * Runs the actions host as a console program. It listens on the prefix from the first argument, or
 * on the default, and blocks until Ctrl+C. Disposing the host then closes its listener.
 */
using System;
using System.Threading;

namespace FenmeBex.Activities.Host
{
    public static class Program
    {
        public const string DefaultPrefix = "http://127.0.0.1:8080/";

        /// <summary>
        /// Serves the actions on the prefix given as the first argument (default http://127.0.0.1:8080/).
        /// </summary>
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            var stop = new ManualResetEvent(false);
            // Setting Cancel keeps the process from being killed, so Main leaves the using block
            // and the host is disposed.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (var host = new ActionsHost(prefix))
            {
                host.Start();
                Console.WriteLine("FenmeBex.Activities.Host listening on {0}", prefix);
                stop.WaitOne();
            }
        }
    }
}
