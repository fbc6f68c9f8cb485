// Stand-in for Rebex.Net.CertificateRequestHandler (Rebex is paid and not to be used): where a
// client certificate that a server asks for comes from.
namespace Rebex.Net
{
    public class CertificateRequestHandler
    {
        private CertificateRequestHandler()
        {
        }

        public static readonly CertificateRequestHandler StoreSearch = new CertificateRequestHandler();
    }
}
