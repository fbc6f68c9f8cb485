/*
 * Declares the input and output for an action that gathers email addresses of an Active Directory
 * group's members. It takes a group account name and an integer ExpandGroups setting, and returns
 * the emails in a dictionary.
 */
using System;
using System.Collections.Generic;
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;

namespace WelteNo
{
	public class GetEmailsOfActiveDirectoryGroupMembersInput : WFActionInput
	{
		public string GroupAccountName { get; set; }
		public Int32 ExpandGroups { get; set; }
	}

	public class GetEmailsOfActiveDirectoryGroupMembersOutput : WFActionOutput
	{
		public Dictionary<string, object> OutputEmails { get; set; }
	}
}
