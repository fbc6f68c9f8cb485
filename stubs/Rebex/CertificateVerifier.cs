// Stand-in for Rebex.Net.CertificateVerifier (Rebex is paid and not to be used): whether a server's
// certificate is checked (Default) or taken as it is (AcceptAll).
namespace Rebex.Net
{
    public class CertificateVerifier
    {
        private CertificateVerifier()
        {
        }

        public static readonly CertificateVerifier Default = new CertificateVerifier();

        public static readonly CertificateVerifier AcceptAll = new CertificateVerifier();
    }
}
