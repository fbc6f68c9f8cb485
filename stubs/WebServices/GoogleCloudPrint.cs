// Stand-in server for GoogleCloudPrint (see README): not served yet.
namespace StandIns.WebServices
{
    public class GoogleCloudPrint : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
