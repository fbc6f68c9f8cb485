/*
 * Finds a user from a query and returns that user's logon name as NETBIOS\sAMAccountName. The
 * query is either a simple query, made of attr=value lines that are ANDed into an LDAP filter, or
 * a raw LDAP filter. FindUserByFilter walks every forest, searching the forest's
 * default-naming-context domain first, and returns the first account it finds. Errors in one
 * domain are logged and the search moves on to the next. An empty result makes ActionBody throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;
using System.Text;

namespace WelteNo
{

	public class FindUserInActiveDirectoryByQueryInput : WFActionInput
	{
		public int QueryType { get; set; }
		public string Query { get; set; }
	}

	public class FindUserInActiveDirectoryByQueryOutput : WFActionOutput
	{
		public string OutputLogonName { get; set; }
	}

	[WFAction(ID = "{AC096A51-FD8E-442B-B1BE-F48A52D77F71}")]
	public class FindUserInActiveDirectoryByQuery
		: DirectActionWF<FindUserInActiveDirectoryByQueryInput, FindUserInActiveDirectoryByQueryOutput>
	{
		/// <summary>
		/// Values 0 and 1 correspond to the integer QueryType received from the input.
		/// </summary>
		protected enum QueryTypeEnum
		{
			SimpleQuery,
			LdapFilter
		}

		public int QueryType { get; set; }
		public string Query { get; set; }
		public string OutputLogonName { get; set; }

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

		/// <summary>
		/// This is an unchecked cast; ValidateArguments ensures QueryType is a defined value before
		/// ActionBody switches on it.
		/// </summary>
		protected QueryTypeEnum QType
		{
			get { return (QueryTypeEnum)QueryType; }
		}

		public FindUserInActiveDirectoryByQuery(FindUserInActiveDirectoryByQueryInput input)
			: base(input)
		{
			//Filled in Form
			QueryType = input.QueryType;
			Query = input.Query;
		}

		private void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(Query))
				throw new ParameterEmptyException("Query");

			bool isQueryTypeValid = false;
			// Accepts QueryType only if it equals one of the enum's defined integer values.
			foreach (var i in Enum.GetValues(typeof(QueryTypeEnum)))
			{
				if ((int)(QueryTypeEnum)i == QueryType)
				{
					isQueryTypeValid = true;
					break;
				}
			}
			if (!isQueryTypeValid)
				throw new ParameterException("QueryType is invalid.");

			if (!ADUtils.IsLocalMachineInDomain())
			{
				throw new HweException("The local machine is not on the domain.");
			}
		}

		protected string ConvertSimpleQueryToLdapFilter(string simpleQuery)
		{
			var builder = new StringBuilder();

			builder.Append("(&");
			// The text is split on each newline character with empty entries removed, so both "\n"
			// and "\r\n" line endings yield one condition per non-empty line.
			var nameValues = simpleQuery.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			foreach (var nameValue in nameValues)
			{
				int equalSignIndex = nameValue.IndexOf('=');
				// Rejects lines with no '=', with an empty attribute ("=x") or with an empty value
				// ("x="). IndexOf finds the first '=', so the value part may itself contain '='.
				if (equalSignIndex <= 0 || equalSignIndex == nameValue.Length - 1)
					throw new HweException("Invalid simple query format: " + nameValue);

				var attr = nameValue.Substring(0, equalSignIndex);
				var value = nameValue.Substring(equalSignIndex + 1);
				if (attr.Length > 256)
					throw new HweException("Invalid simple query format, attribute length cannot be more than 256 symbols: " + nameValue);

				// A bare "*" is kept unescaped so it works as a presence test. For example, "sn=*"
				// and "mail=*" on two lines become "(&(sn=*)(mail=*))".
				if (value != "*")
				{
					value = value.EscapeLdapPath();
				}
				builder.AppendFormat("({0}={1})", attr, value);
			}
			builder.Append(")");

			// A length of 3 means the builder holds only "(&)", so no condition was added.
			if (builder.Length == 3)
				throw new ArgumentException("The specified simple query is invalid. The query cannot be empty.");

			return builder.ToString();
		}

		private string FindUserByFilter(string ldapFilter)
		{
			var ad = new ActiveDirectory(LoginPassAD, ADOptions);
			// Routes the directory helper's log events into this action's logs.
			ad.WriteToLog += WriteToLog;
			ad.WriteToServerLog += WriteToServerLog;

			foreach (var forestName in ad.GetForestNames())
			{
				var domains = Domain.GetDomains(ad, forestName)
					.Select(domain => domain)
					.ToList();

				// The domain whose DN equals the default naming context is moved to the front of
				// the list so it is searched first.
				var defaultNamingContextDN = ad.GetDefaultNamingContextDN(forestName);
				Domain defaultDomain = null;
				foreach (var domain in domains)
				{
					if (domain.DistinguishedName == defaultNamingContextDN)
					{
						defaultDomain = domain;
						break;
					}
				}
				if (defaultDomain != null)
				{
					domains.Remove(defaultDomain);
					domains.Insert(0, defaultDomain);
				}
				foreach (var domain in domains)
				{
					try
					{
						using (var domainServerEntry = ad.GetEntryByPath(string.Concat("LDAP://", !String.IsNullOrWhiteSpace(forestName) ? string.Concat(forestName, "/") : string.Empty, domain.DistinguishedName)))
						using (var searcher = new DirectorySearcher(domainServerEntry, string.Format("(&(sAMAccountName=*){0})", ldapFilter.TrimStart().StartsWith("(") ? ldapFilter : "(" + ldapFilter + ")"), new[] { "sAMAccountName" }, SearchScope.Subtree))
						{
							// Only the first match in each domain is read, and the first domain
							// that returns a usable sAMAccountName ends the whole search.
							var result = searcher.FindOne();
							if (result != null && result.Properties.Contains("sAMAccountName"))
							{
								var sAMAccountName = result.Properties["sAMAccountName"][0] as string;
								if (!String.IsNullOrWhiteSpace(sAMAccountName))
								{
									return domain.NetbiosName + "\\" + sAMAccountName;
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure in one domain is logged and the loop continues with the next
						// domain.
						WriteToLog(ex.Message);
						WriteToLog("Could not find user in the domain '{0}'.", domain.DnsName);
					}
				}
			}
			// Reached only when no domain in any forest produced a match.
			return String.Empty;
		}

		protected async override Task<FindUserInActiveDirectoryByQueryOutput> ActionBody()
		{
			RestoreStoreProperties();
			ValidateArguments();

			string ldapFilter = string.Empty;
			switch (QType)
			{
				case QueryTypeEnum.SimpleQuery:
					ldapFilter = ConvertSimpleQueryToLdapFilter(Query);
					break;

				case QueryTypeEnum.LdapFilter:
					ldapFilter = Query;
					break;
			}

			if (string.IsNullOrWhiteSpace(ldapFilter))
				throw new ParameterException("The specified query is invalid.");

			// The final filter is written to the server log before the search runs.
			WriteToServerLog(ldapFilter);

			OutputLogonName = FindUserByFilter(ldapFilter);

			if (!string.IsNullOrWhiteSpace(OutputLogonName))
			{
				WriteToLog($"User was found in Active Directory with logon name {OutputLogonName}.");
				return new FindUserInActiveDirectoryByQueryOutput() { Succeded = true, OutputLogonName = OutputLogonName };
			}
			else
			{
				throw new Exception("Could not find any user by your query.");
			}
		}
	}
}
