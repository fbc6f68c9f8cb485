/*
 * Saves a SharePoint admin URL as a workflow store property. The constructor copies the input into
 * SPAdminUrlTMP, and ActionBody validates it, copies it into the WFStoreProperty-marked SPAdminUrl
 * and then calls SaveStoreProperties.
 */
namespace WelteNo
{
	using System;

	using FenmeBex.Activities.Common;
	using System.Threading.Tasks;

	public class SetSPAdminUrlInput : WFActionInput
	{
		public string SPAdminUrl { get; set; }
	}

	public class SetSPAdminUrlOutput : WFActionOutput
	{

    }

	[WFAction(ID = "{1E6BA232-72A0-4A87-A262-0794C36C2F36}")]
	public class SetSPAdminUrl : DirectActionWF<SetSPAdminUrlInput, SetSPAdminUrlOutput>
	{
		[WFStoreProperty]
		public string SPAdminUrl { get; set; }
		public string SPAdminUrlTMP { get; set; }		

		public SetSPAdminUrl(SetSPAdminUrlInput input) : base(input) 
		{
			this.SPAdminUrlTMP = input.SPAdminUrl;
		}

        protected void ValidateArguments() 
		{
			try
			{
				// Any exception from the Uri constructor, including one for a null or relative
				// URL, becomes the ParameterException.
				Uri testUri = new Uri(this.SPAdminUrlTMP);
			}
			catch (Exception)
			{
				throw new ParameterException("The specified Url is invalid.");
			}
		}

		protected override async Task<SetSPAdminUrlOutput> ActionBody()
		{
			ValidateArguments();
			this.SPAdminUrl = this.SPAdminUrlTMP;
			this.SaveStoreProperties();
			return new SetSPAdminUrlOutput { Succeded = true };
		}
	}
}
