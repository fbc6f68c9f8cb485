// Stand-in servers for the web services the actions call: the base of each service, answering one request at a time.
namespace StandIns.WebServices
{
    public abstract class WebService
    {
        public abstract ServiceResponse Handle(ServiceRequest request);
    }
}
