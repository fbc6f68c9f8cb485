// Stand-in for Rebex.Security.Certificates.CertificateRequestHandler (Rebex is paid and not to be used): where a
// client certificate that a server asks for comes from.
namespace Rebex.Security.Certificates
{
    public class CertificateRequestHandler
    {
        private CertificateRequestHandler()
        {
        }

        public static readonly CertificateRequestHandler StoreSearch = new CertificateRequestHandler();
    }
}
