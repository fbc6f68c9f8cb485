// Stand-in server for TokenServices (see README): not served yet.
namespace StandIns.WebServices
{
    public class TokenServices : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
