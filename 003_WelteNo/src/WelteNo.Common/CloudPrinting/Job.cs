using System.ComponentModel;
using System.Threading.Tasks;
using System;

namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// Represents a cloud print job.
    /// </summary>
    public class Job
    {
        public string Id { get; set; }

        public JobState State { get; set; }

        public string Description { get; set; }

        public GCP CloudPrint { get; set; }
        /// <summary>
        /// Refreshes current job with all changes.
        /// </summary>
        /// <returns>Job</returns>
        public async Task<Job> Update()
        {
            // Returns a newly fetched Job for the same Id; this instance and its State are left
            // unchanged, so callers must use the returned object.
            return await CloudPrint.GetJob(Id);
        }

        /// <summary>
        /// Returns a <see cref="bool"/> value indicating whether the print job 
        /// has finished.
        /// </summary>
        public bool IsEnded()
        {
            // These four states are terminal; every other JobState counts as still running.
            return State == JobState.Cancelled ||
                State == JobState.Done ||
                State == JobState.Error ||
                State == JobState.Expired;
        }
    }
}
