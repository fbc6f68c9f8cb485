// Stand-in for Rebex.Net.Pop3Settings (Rebex is paid and not to be used): the TLS settings of a POP3 connection.

namespace Rebex.Net
{
    public class Pop3Settings
    {
        /// <summary>
        /// The name the server's certificate must carry.
        /// </summary>
        public string SslServerName { get; set; }

        public CertificateVerifier SslServerCertificateVerifier { get; set; }

        /// <summary>
        /// How a client certificate the server asks for is found; MailKit offers none unless given.
        /// </summary>
        public CertificateRequestHandler SslClientCertificateRequestHandler { get; set; }
    }
}
