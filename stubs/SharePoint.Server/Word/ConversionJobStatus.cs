// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): counts the items of a
// queued job by state.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Office.Word.Server.Service;

namespace Microsoft.Office.Word.Server.Conversions
{
    public class ConversionJobStatus
    {
        private readonly ConversionJob job;

        /// <summary>
        /// This stub ignores subscriptionId, which the service uses to pick a tenant's jobs, and
        /// finds the job only among those started through this proxy.
        /// </summary>
        public ConversionJobStatus(WordServiceApplicationProxy serviceApplicationProxy, Guid jobId, Guid? subscriptionId)
        {
            job = serviceApplicationProxy.Jobs.FirstOrDefault(j => j.JobId == jobId);
            if (job == null)
            {
                throw new ArgumentException("No conversion job " + jobId);
            }
        }

        public int NotStarted
        {
            get { return GetItems(ItemTypes.NotStarted).Count; }
        }

        public int InProgress
        {
            get { return GetItems(ItemTypes.InProgress).Count; }
        }

        public int Failed
        {
            get { return GetItems(ItemTypes.Failed).Count; }
        }

        public int Canceled
        {
            get { return GetItems(ItemTypes.Canceled).Count; }
        }

        public ReadOnlyCollection<ConversionItemInfo> GetItems(ItemTypes type)
        {
            return job.Items.Where(i => i.State == type).ToList().AsReadOnly();
        }
    }
}
