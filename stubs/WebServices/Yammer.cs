// Stand-in server for Yammer (see README): not served yet.
namespace StandIns.WebServices
{
    public class Yammer : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
