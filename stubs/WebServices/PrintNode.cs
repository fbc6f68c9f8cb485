// Stand-in server for PrintNode (see README): not served yet.
namespace StandIns.WebServices
{
    public class PrintNode : WebService
    {
        public override ServiceResponse Handle(ServiceRequest request)
        {
            return ServiceResponse.Empty(404);
        }
    }
}
