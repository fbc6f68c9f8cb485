// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a folder of a mailbox.
namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        internal Folder(ExchangeService service, WellKnownFolderName name)
        {
            TotalCount = service.Mailbox.Items(name).Count;
        }

        /// <summary>
        /// How many items the folder holds.
        /// </summary>
        public int TotalCount { get; private set; }
    }
}
