/*
 * Workflow actions. GetWorkflowStatus resolves a workflow instance by its GUID and returns its
 * status text and last-update time. SetWorkflowOptions records whether to log to workflow history
 * and saves the store properties. StartWorkflowInput describes the inputs for starting a workflow
 * by name. GetWorkflowStatus validates and normalises its GUID and URL first, then loads the
 * instance through the workflow instance service before reading it.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client.WorkflowServices;

namespace WelteNo
{
	#region 2013

	public class GetWorkflowStatusInput : WFActionInput
	{
		public string WorkflowID { get; set; }
		public string URL { get; set; }
		public string TokenOrLoginPass { get; set; }
	}
	public class GetWorkflowStatusOutput : WFActionOutput
	{
		public string Status { get; set; }
		public DateTime LastModified { get; set; }
	}

	[WFActionAttribute(ID = "{313D3F5B-35B7-4591-BDB9-78FAEAD0F880}")]
	public class GetWorkflowStatus : DirectActionWF<GetWorkflowStatusInput, GetWorkflowStatusOutput>, ISPWF
	{
		public string TokenOrLoginPass { get; protected set; }
		/// <summary>
		/// Raw identifier text from the input, parsed into WorkflowID by ValidateArguments.
		/// </summary>
		private string WorkflowIDStr;
		/// <summary>
		/// Filled only by the TryParse in ValidateArguments, so ActionBody must call that method
		/// first.
		/// </summary>
		private Guid WorkflowID;
		/// <summary>
		/// Taken from the input, and replaced with TargetUri when blank.
		/// </summary>
		private string Url;

		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }
		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }
		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }


		public GetWorkflowStatus(GetWorkflowStatusInput input)
			: base(input)
		{
			this.WorkflowIDStr = input.WorkflowID;
			this.Url = input.URL;
			TokenOrLoginPass = input.TokenOrLoginPass;
		}

		public void ValidateArguments()
		{
			// Blank text and any text that is not a GUID both produce the same format error.
			if (string.IsNullOrWhiteSpace(WorkflowIDStr) || !Guid.TryParse(WorkflowIDStr, out WorkflowID))
			{
				throw new ParameterException("The specified WorkflowID has wrong format.");
			}
			if (string.IsNullOrWhiteSpace(Url))
			{
				// A missing URL falls back to the action's target URI before the format check
				// below.
				Url = TargetUri.ToString();
			}
			try
			{
				// The Uri(string) constructor accepts only absolute URIs. A value such as
				// "sites/hr" fails, and any exception becomes a ParameterException.
				new Uri(Url);
			}
			catch
			{
				throw new ParameterException("The specified Url has wrong format.");
			}
		}

		protected override async Task<GetWorkflowStatusOutput> ActionBody()
		{
			ValidateArguments();
			var SP = new SharePoint(this);
			WorkflowInstance instance = null;
			var wfInstanceService = new WorkflowInstanceService(SP.cnt);
			await SP.PExec(() =>
			{
				instance = wfInstanceService.GetInstance(WorkflowID);
				// The instance must be loaded inside PExec before its Status and LastUpdated can
				// be read below.
				SP.cnt.Load(instance);
			});

			// Status is the enum name of the instance status, and Succeded is set to true whenever
			// the lookup returns.
			return new GetWorkflowStatusOutput
			{
				Status = instance.Status.ToString(),
				LastModified = instance.LastUpdated,
				Succeded = true
			};
		}
	}

	public class SetWorkflowOptionsInput : WFActionInput
	{
		public bool LogToWorkflowHistory { get; set; }
	}
	public class SetWorkflowOptionsOutput : WFActionOutput
	{
	}

	[WFActionAttribute(ID = "{B6D6FD56-A550-42E7-B208-6FC8EC0D94A3}")]
	public class SetWorkflowOptions : DirectActionWF<SetWorkflowOptionsInput, SetWorkflowOptionsOutput>
	{
		public bool LogToWorkflowHistoryValue { get; set; }

		public SetWorkflowOptions(SetWorkflowOptionsInput input) : base(input)
		{
			LogToWorkflowHistoryValue = input.LogToWorkflowHistory;
		}

		protected override async Task<SetWorkflowOptionsOutput> ActionBody()
		{
			// The inherited flag is assigned before SaveStoreProperties so that the saved state
			// includes the new value.
			LogToWorkflowHistory = LogToWorkflowHistoryValue;
			SaveStoreProperties();
			return new SetWorkflowOptionsOutput { Succeded = true };
		}
	}
	public class StartWorkflowInput : WFActionInput
	{
		public string WorkflowName { get; set; }
		public string Url { get; set; }
		public WorkflowEngine Type { get; set; }
		/// <summary>
		/// Typed as object, so any shape of parameter set can be passed.
		/// </summary>
		public object WorkflowParameters { get; set; }
		public string TokenOrLoginPass { get; set; }
	}
	#endregion
}
