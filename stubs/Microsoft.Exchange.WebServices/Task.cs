// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a task of the Tasks folder.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Task : Item
    {
        public Task(ExchangeService service) : base(service, "IPM.Task")
        {
        }

        /// <summary>
        /// An unset property here reads as its default (null, NotStarted, 0). The EWS Managed API
        /// throws ServiceObjectPropertyException when a property that was neither loaded nor
        /// assigned is read.
        /// </summary>
        public DateTime? StartDate { get { return Get<DateTime?>("StartDate"); } set { Values["StartDate"] = value; } }
        public DateTime? DueDate { get { return Get<DateTime?>("DueDate"); } set { Values["DueDate"] = value; } }
        public DateTime? CompleteDate { get { return Get<DateTime?>("CompleteDate"); } set { Values["CompleteDate"] = value; } }
        public TaskStatus Status { get { return Get<TaskStatus>("Status"); } set { Values["Status"] = value; } }
        public double PercentComplete { get { return Get<double>("PercentComplete"); } set { Values["PercentComplete"] = value; } }
        public string Owner { get { return Get<string>("Owner"); } }
        public int? TotalWork { get { return Get<int?>("TotalWork"); } set { Values["TotalWork"] = value; } }
        public int? ActualWork { get { return Get<int?>("ActualWork"); } set { Values["ActualWork"] = value; } }
        public string Mileage { get { return Get<string>("Mileage"); } set { Values["Mileage"] = value; } }
        public string BillingInformation { get { return Get<string>("BillingInformation"); } set { Values["BillingInformation"] = value; } }
        public StringList Companies { get { return List<StringList>("Companies"); } }
    }
}
