/*
 * Looks up a user account by name through the Global Catalog and collects the cn of each group
 * listed in the account's memberOf attribute. Groups are returned in a dictionary keyed by their
 * zero-based position as a string ("0", "1", ...), with group names as values. OutputUserFound
 * records whether the account was found. When no account matches, the action still reports
 * success, with OutputUserFound false and an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;
using System.Collections;

namespace WelteNo
{
	public class GetActiveDirectoryGroupsWhereUserIsMemberInput : WFActionInput
	{
		public string UserAccountName { get; set; }
	}

	public class GetActiveDirectoryGroupsWhereUserIsMemberOutput : WFActionOutput
	{
		public Dictionary<string, object> OutputGroups { get; set; }
		public bool OutputUserFound { get; set; }
	}

	[WFAction(ID = "{4FEB40EB-8DDE-4EA4-BAD9-6FE5EC3648A9}")]
	public class GetActiveDirectoryGroupsWhereUserIsMember
		: DirectActionWF<GetActiveDirectoryGroupsWhereUserIsMemberInput, GetActiveDirectoryGroupsWhereUserIsMemberOutput>
	{
		public string UserAccountName { get; set; }
		public Dictionary<string, object> OutputGroups { get; set; }
		public bool OutputUserFound { get; set; }
		/// <summary>
		/// Gets or sets the login pass for AD.
		/// </summary>
		/// <value>
		/// The login pass for AD.
		/// </value>
		[WFStoreProperty]
		public string LoginPassAD { get; set; }
		[WFStoreProperty]
		public ADOptions ADOptions { get; set; }

		public GetActiveDirectoryGroupsWhereUserIsMember(GetActiveDirectoryGroupsWhereUserIsMemberInput input)
			: base(input)
		{
			//Filled in Form
			UserAccountName = input.UserAccountName;

			// These defaults keep the output well formed when no account is found.
			OutputUserFound = false;
			OutputGroups = new Dictionary<string, object>();
		}

		private void ValidateArguments()
		{
			if (!ADUtils.IsLocalMachineInDomain())
			{
				throw new HweException("The local machine is not on the domain.");
			}
			if (String.IsNullOrWhiteSpace(UserAccountName))
				throw new ParameterEmptyException("UserAccountName");
		}

		private ArrayList ReadGroups(SearchResult account, ActiveDirectory activeDirectory)
		{
			var groups = new ArrayList();

			// memberOf holds group DNs. Each DN is opened to read its cn, and groups that fail to
			// open or have no cn are logged and skipped, so the result can be shorter than
			// memberOf.
			var memberOf = account.GetAttributeValue("memberOf", activeDirectory);
			if (memberOf != null)
			{
				foreach (Object item in memberOf)
				{
					var groupdn = item.ToString();
					try
					{
						using (var group = activeDirectory.GetEntryByCnDn(groupdn))
						{
							string groupName;
							if (group.TryGetProperty("cn", out groupName))
							{
								groups.Add(groupName);
							}
							else
							{
								WriteToLog("Object's name is empty, DN={0}", groupdn);
							}
						}
					}
					catch (Exception ex)
					{
						WriteToLog(string.Format("Could not get object's name: {0} - {1}", groupdn, ex.Message));
					}
				}
			}
			else
			{
				WriteToLog("No membership information.");
			}

			return groups;
		}

		protected async override Task<GetActiveDirectoryGroupsWhereUserIsMemberOutput> ActionBody()
		{
			RestoreStoreProperties();
			ValidateArguments();

			using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
			{
				WriteToServerLog(string.Format("Find user by account name '{0}'.", UserAccountName));
				// The account is searched through the Global Catalog by its account name.
				var account = activeDirectory.PerformGcAccountSearch(UserAccountName, AdObjectClass.User);
				if (account == null)
				{
					WriteToServerLog("No account could be found.");
				}
				else
				{
					var user = activeDirectory.GetEntryBySearchResult(account);
					OutputUserFound = true;
					var groups = ReadGroups(account, activeDirectory);

					if (groups != null)
					{
						if (groups.Count != 0)
						{
							WriteToLog("Groups for user '{0}':", this.UserAccountName);

							// Keys are zero-based while log numbering is one-based, so the first
							// group is stored under "0" and logged as "1. name".
							var i = 0;
							foreach (var group in groups)
							{
								OutputGroups.Add(i.ToString(), group);
								WriteToLog("{0}. {1}", i + 1, group);
								i++;
							}
						}
						else
						{
							WriteToLog("The local machine is not in the specified domain: '{0}'", ADOptions.AuthDomainFqdn);
						}
						user.Dispose();
					}
				}
			}

			// Succeded is true on every path that reaches this return, including when the user was
			// not found.
			return new GetActiveDirectoryGroupsWhereUserIsMemberOutput() { OutputUserFound = this.OutputUserFound, OutputGroups = this.OutputGroups, Succeded = true };
		}
	}
}
