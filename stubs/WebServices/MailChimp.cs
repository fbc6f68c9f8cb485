// Stand-in server for MailChimp (see README): not served yet.
namespace StandIns.WebServices
{
    public class MailChimp : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
