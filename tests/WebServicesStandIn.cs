using StandIns.WebServices;

namespace FenmeBex.Tests
{
    /// <summary>
    /// The web service stand-ins, started once in this process on a free loopback port.
    /// </summary>
    public static class WebServicesStandIn
    {
        /// <summary>
        /// Initialized once, on first use of this class, so every test shares one server and port.
        /// </summary>
        public static readonly WebServicesServer Server = Start();

        private static WebServicesServer Start()
        {
            var server = new WebServicesServer("http://127.0.0.1:" + Actions.FreePort() + "/");
            server.Start();
            return server;
        }
    }
}
