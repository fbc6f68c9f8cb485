// Stand-in server for Twitter (see README): not served yet.
namespace StandIns.WebServices
{
    public class Twitter : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
