// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the calendar folder of a mailbox.
namespace Microsoft.Exchange.WebServices.Data
{
    public class CalendarFolder : Folder
    {
        private CalendarFolder(ExchangeService service, WellKnownFolderName name) : base(service, name)
        {
        }

        /// <summary>
        /// Here Bind contacts no server and ignores propertySet. In the EWS Managed API it fetches
        /// the folder and can throw.
        /// </summary>
        public static CalendarFolder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet)
        {
            return new CalendarFolder(service, name);
        }
    }
}
