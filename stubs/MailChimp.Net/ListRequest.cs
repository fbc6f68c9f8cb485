// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): a filter for listing audiences (none is applied).
namespace MailChimp.Net.Core
{
    public class ListRequest
    {
    }
}
