/*
 * Turns a user name entered in a form into an Active Directory logon name of the form
 * NETBIOS\sAMAccountName. ActionBody first restores the stored credentials and options, then
 * validates the input, then chooses a search based on ADOptions. The choices are the entire
 * forest, the Global Catalog, or the forest first with the Global Catalog as a fallback when the
 * forest search leaves LogonName empty. Both search methods write their result into LogonName, and
 * GetDomainName supplies the domain prefix. If LogonName is still empty after searching, the
 * action throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;

namespace WelteNo
{
	[WFAction(ID = "{E281FB20-4990-45C0-B4F1-A7D70B2FE9E7}")]
	public class FindUserInActiveDirectory : DirectActionWF<FindUserInActiveDirectoryInput, FindUserInActiveDirectoryOutput>
	{
		/// <summary>
		/// Set from the form input. FindUserInEntireForest overwrites it with the cleaned name
		/// whose domain part has been extracted, so a later Global Catalog search uses that shorter
		/// form.
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// sAMAccountName of a user
		/// </summary>
		public string LogonName { get; set; }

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

		public FindUserInActiveDirectory(FindUserInActiveDirectoryInput input)
			: base(input)
		{
			//Filled in Form
			UserName = input.UserName;
		}

		protected void ValidateArguments()
		{
			if (!ADUtils.IsLocalMachineInDomain())
			{
				throw new HweException("The local machine is not on the domain.");
			}

			if (String.IsNullOrWhiteSpace(UserName))
				throw new ParameterEmptyException("UserName");

		}

		protected async override Task<FindUserInActiveDirectoryOutput> ActionBody()
		{
			RestoreStoreProperties();
			ValidateArguments();

			// The searches must run inside this block because the directory connection is disposed
			// when it ends.
			using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
			{
				if (ADOptions.ShouldSearchInEntireForest())
					FindUserInEntireForest(activeDirectory);
				else if (ADOptions.ShouldSearchInGC())
					FindUserInGlobalCatalog(activeDirectory);
				else
				{
					FindUserInEntireForest(activeDirectory);
					// A blank LogonName here means the forest search found nothing, so the Global
					// Catalog is tried as a fallback.
					if (String.IsNullOrWhiteSpace(this.LogonName))
					{
						FindUserInGlobalCatalog(activeDirectory);
					}
				}
			}
			if (!string.IsNullOrEmpty(LogonName))
			{
				WriteToLog($"User was found in Active Directory with logon name {LogonName}.");
				return new FindUserInActiveDirectoryOutput(true, LogonName);
			}
			else
			{
				throw new Exception($"Could not find user with name {UserName} in entire forest.");
			}
		}

		/// <summary>
		/// Finds the user in entire forest.
		/// </summary>
		private void FindUserInEntireForest(ActiveDirectory activeDirectory)
		{
			WriteToServerLog("Searching in the entire forest.");
			string domainName = null;
			// Any domain part is split off into domainName and passed separately to the lookup.
			UserName = UserName.CleanupSharePointUsername()
				.ExtractLogonName(out domainName);

			using (var user = activeDirectory.GetEntryByAccountName(domainName, UserName, AdObjectClass.User))
			{
				if (user != null)
				{
					// Loads only these two attributes, which supply the account name and let
					// GetDomainName try its UPN-based match.
					user.RefreshCache(new string[] { "sAMAccountName", "userPrincipalName" });
					this.LogonName = Convert.ToString(user.Properties["sAMAccountName"].Value);
					domainName = GetDomainName(activeDirectory, user);
					// If no domain can be resolved, LogonName stays as the bare sAMAccountName.
					if (!string.IsNullOrWhiteSpace(domainName))
						this.LogonName = domainName + "\\" + this.LogonName;
				}
			}
		}

		/// <summary>
		/// Finds the user in the Global Catalog.
		/// </summary>
		private void FindUserInGlobalCatalog(ActiveDirectory activeDirectory)
		{
			WriteToServerLog("Searching in the Global Catalog.");

			var acc = activeDirectory.PerformGcAccountSearch(UserName, AdObjectClass.User);
			if (acc != null)
			{
				using (var user = activeDirectory.GetEntryBySearchResult(acc))
				{
					user.RefreshCache(new string[] { "sAMAccountName", "userPrincipalName" });
					this.LogonName = Convert.ToString(user.Properties["sAMAccountName"].Value);
					var domainName = GetDomainName(activeDirectory, user);
					if (!string.IsNullOrWhiteSpace(domainName))
						this.LogonName = domainName + "\\" + this.LogonName;
				}
			}
		}

		protected string GetDomainName(ActiveDirectory ad, DirectoryEntry e)
		{
			// The host part of the entry's LDAP path selects where the list of domains is read
			// from.
			var uri = new Uri(e.Path);
			var domains = Domain.GetDomains(ad, uri.Host);

			if (e.Properties.Contains("userPrincipalName") &&
				e.Properties["userPrincipalName"].Value != null)
			{
				var upn = e.Properties["userPrincipalName"].Value.ToString();
				var result = domains
					.Where(d => upn.EndsWith("@" + d.DnsName, StringComparison.CurrentCultureIgnoreCase))
					.Select(d => d.NetbiosName)
					.FirstOrDefault();
				if (!string.IsNullOrWhiteSpace(result))
					return result;
			}

			// Without a UPN match, the code walks up parent entries to the enclosing domainDNS
			// object and matches its distinguishedName against the known domains.
			var current = e;
			while (current.SchemaClassName != "domainDNS" && current != null)
				current = current.Parent;
			if (current != null && current.SchemaClassName == "domainDNS")
			{
				var dn = current.Properties["distinguishedName"].Value.ToString();
				var result = domains
					.Where(d => dn == d.DistinguishedName)
					.Select(d => d.NetbiosName)
					.FirstOrDefault();
				if (!string.IsNullOrWhiteSpace(result))
					return result;

				// If no known domain has that DN, the domain object's dc value is used instead;
				// for "DC=dom,DC=lan" that value is "dom".
				return current.Properties["dc"].Value.ToString();
			}

			// An empty result makes callers leave the logon name without a domain prefix.
			return string.Empty;
		}
	}
}
