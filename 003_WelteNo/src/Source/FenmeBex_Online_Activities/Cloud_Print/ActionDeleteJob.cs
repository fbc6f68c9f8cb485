/*
 * Deletes a cloud print job as a workflow action. The constructor copies the job ID from the
 * input. ActionBody restores stored properties, builds a print client from TokenCloudPrint through
 * PrintFactory, deletes the job and reports success.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.CloudPrinting;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WelteNo
{
    [DisplayName("Delete Print Job")]
    [Description("")]
    public class DeleteJobInput : WFActionInput
    {
        [DisplayName("Job ID")]
        [Description("Specifies ID of print job. Can be site absolute URL or site identifier (GUID).")]
        [Category("Job settings")]
        [Mandatory]
        public String JobId { get; set; }
    }

    public class DeleteJobOutput : WFActionOutput
    {
        
    }

    [WFActionAttribute(ID = "{2FFFE50B-1DA2-4F61-8C84-0F8713516343}")]
    public class DeleteJob : DirectActionWF<DeleteJobInput, DeleteJobOutput>
    {
        public String JobId { get; protected set; }

        /// <summary>
        /// Not set from the input; it is read only after RestoreStoreProperties has run in
        /// ActionBody.
        /// </summary>
        [WFStoreProperty]
        public string TokenCloudPrint {get; protected set;  }
        
        public DeleteJob(DeleteJobInput input) : base(input)
        {
            JobId = input.JobId;
        }

        protected override async Task<DeleteJobOutput> ActionBody()
        {
            // Runs first because nothing else in this class assigns TokenCloudPrint, and the next
            // line reads it.
            RestoreStoreProperties();
            await PrintFactory.Create(TokenCloudPrint).DeleteJob(JobId);
            WriteToLog("Print job has been deleted.");
            // Succeded is true on every returned output; a failing delete call throws out of
            // ActionBody before this point.
            return new DeleteJobOutput
            {
                Succeded = true
            };
        }
    }
}
