// Stand-in server for Graph (see README): not served yet.
namespace StandIns.WebServices
{
    public class Graph : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
