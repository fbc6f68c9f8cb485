/*
 * Declares only the data classes for a date-choice action. The input carries an integer choice, a
 * credential string and a site URL, and the output carries one DateTime.
 */
namespace WelteNo
{
	using System;
	using FenmeBex.Activities.Common;
	using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.UserProfiles;

	public class SetDateConstantInput : WFActionInput
	{
		public Int32 DateChoose { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class SetDateConstantOutput : WFActionOutput
	{
		public DateTime OutputDate { get; set; }
	}
}
