/*
 * Reads the status of a cloud print job as a workflow action. The job ID comes from the input
 * through the constructor. ActionBody restores stored properties so TokenCloudPrint is available,
 * asks a PrintFactory-built client for the status, logs it and returns it as JobStatus.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.CloudPrinting;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WelteNo
{
    [DisplayName("Get Print Job Status")]
    [Description("")]
    public class GetJobStatusInput : WFActionInput
    {
        [DisplayName("Job ID")]
        [Description("Specifies ID of print job. Can be site absolute URL or site identifier (GUID).")]
        [Category("Job settings")]
        [Mandatory]
        public String JobId { get; set; }
    }

    public class GetJobStatusOutput : WFActionOutput
    {
        [DisplayName("Status")]
        [Description("")]
        [Mandatory]
        public String JobStatus { get; set; }
    }

    [WFActionAttribute(ID = "{76300710-227C-4C5F-8273-9887AB86CF64}")]
    public class GetJobStatus : DirectActionWF<GetJobStatusInput, GetJobStatusOutput>
    {
        public String JobId { get; protected set; }

        [WFStoreProperty]
        public string TokenCloudPrint {get; protected set;  }
        
        public GetJobStatus(GetJobStatusInput input) : base(input)
        {
            JobId = input.JobId;
        }

        protected override async Task<GetJobStatusOutput> ActionBody()
        {
            // Must come before the next line, since TokenCloudPrint is filled here and not by the
            // constructor.
            RestoreStoreProperties();
            var result = await PrintFactory.Create(TokenCloudPrint).GetJobStatus(JobId);
            WriteToLog("Print job status has been obtained: {0}", result);
            // Succeded is true on every returned output; a failing client call throws out of
            // ActionBody before this point.
            return new GetJobStatusOutput
            {
                Succeded = true,
                JobStatus = result
            };
        }
    }
}
