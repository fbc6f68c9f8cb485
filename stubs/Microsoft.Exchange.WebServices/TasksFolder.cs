// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the tasks folder of a mailbox.
namespace Microsoft.Exchange.WebServices.Data
{
    public class TasksFolder : Folder
    {
        private TasksFolder(ExchangeService service, WellKnownFolderName name) : base(service, name)
        {
        }

        public static TasksFolder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet)
        {
            return new TasksFolder(service, name);
        }
    }
}
