using System;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// The host and port of a server address written "host", "host:port" or "scheme://host[:port]".
    /// </summary>
    public class FtpServerAddress
    {
        public FtpServerAddress(string serverAddress, int defaultPort)
        {
            var address = serverAddress.Trim();
            var scheme = address.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                address = address.Substring(scheme + 3);
            }
            address = address.Split('/')[0];
            var colon = address.LastIndexOf(':');
            int port;
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
            {
                Host = address.Substring(0, colon);
                Port = port;
            }
            else
            {
                Host = address;
                Port = defaultPort;
            }
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// A path below the remote folder, or the path itself when it starts at the root.
        /// </summary>
        public static string Combine(string remotePath, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return remotePath;
            }
            if (path.StartsWith("/"))
            {
                return path;
            }
            return remotePath.TrimEnd('/') + "/" + path;
        }
    }
}
