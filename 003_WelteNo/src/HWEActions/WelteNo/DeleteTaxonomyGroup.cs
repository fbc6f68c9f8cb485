/*
 * Holds the input, a term store name and a group name, and an output that adds no fields to
 * WFActionOutput.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
	public class DeleteTaxonomyGroupInput : WFActionInput
	{
		public string TermStoreName { get; set; }
		public string GroupName { get; set; }
	}

	public class DeleteTaxonomyGroupOutput : WFActionOutput
	{
	}
}
