/*
 * Collects the e-mail addresses of an Active Directory group's members as a workflow action,
 * optionally following nested groups. ActionBody validates the inputs, resolves the group account
 * through a worker built from ADOptions, and hands it to GetActiveGroupMembers, which walks groups
 * breadth-first from a queue. EnumerateGroupMembers reads each group in two ways: through its
 * member attribute in ranged chunks, and through a global catalog search for objects whose
 * primaryGroupID equals the group's RID. Members are kept only when they have a mail value or are
 * groups, and addresses are de-duplicated case-insensitively before they become the output
 * dictionary.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{3B87E99D-B7D5-4DAB-90EE-2B53B9EDFC44}")]
    public class GetEmailsOfActiveDirectoryGroupMembers : DirectActionWF<GetEmailsOfActiveDirectoryGroupMembersInput,
        GetEmailsOfActiveDirectoryGroupMembersOutput>
    {
        /// <summary>
        /// Account name of the group to read; resolved through
        /// ADUtils.FindAccountFromActiveDirectoryOrGC and required to be non-blank.
        /// </summary>
        public string GroupAccountName { get; set; }
        /// <summary>
        /// Nested groups are queued for expansion only when this equals 0; any other value limits
        /// the result to the group's direct members.
        /// </summary>
        public int ExpandGroups { get; set; }

        /// <summary>
        /// Starts empty in the constructor and stays empty when the group account is not found;
        /// otherwise it maps each address to itself.
        /// </summary>
        public Dictionary<string, object> OutputEmails { get; set; }

        [WFStoreProperty] 
        public string LoginPassAD { get; set; }

        /// <summary>
        /// Passed to ADUtils.CreateADWorker to build the worker that every directory call in this
        /// action goes through.
        /// </summary>
        [WFStoreProperty] 
        public ADOptions ADOptions { get; set; }

        public GetEmailsOfActiveDirectoryGroupMembers(GetEmailsOfActiveDirectoryGroupMembersInput input)
            : base(input)
        {
            GroupAccountName = input.GroupAccountName;
            ExpandGroups = input.ExpandGroups;
            OutputEmails = new Dictionary<string, object>();
        }

        /// <summary>
        /// Runs before any directory access: it throws if the local machine is not joined to a
        /// domain or if GroupAccountName is null, empty or whitespace.
        /// </summary>
        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }
            if (string.IsNullOrWhiteSpace(GroupAccountName))
            {
                throw new ParameterEmptyException(nameof(GroupAccountName));
            }
        }

        /// <summary>
        /// Copies each member's Mail, in enumeration order, into a non-generic list; null addresses
        /// are copied too.
        /// </summary>
        private ArrayList ExtractEmails(IEnumerable<MemberInfo> users)
        {
            var result = new ArrayList();
            foreach (var user in users)
            {
                result.Add(user.Mail);
            }
            return result;
        }

        /// <summary>
        /// One member found by either search; Mail may be null for groups, and DistinguishedName is
        /// what gets queued when a nested group is expanded.
        /// </summary>
        class MemberInfo
        {
            public string DistinguishedName;
            public string Mail;
            public bool IsGroup;

            public MemberInfo(string distinguishedName, string mail, bool isGroup)
            {
                this.DistinguishedName = distinguishedName;
                this.Mail = mail;
                this.IsGroup = isGroup;
            }
        }

        /// <summary>
        /// A named list type for members; it adds nothing to List and may hold the same member
        /// twice when both searches return it.
        /// </summary>
        class MemberInfoCollection : List<MemberInfo>
        {
        }

        /// <summary>
        /// Search safely all the members questioning the group using LDAP Query. Range is used allow more than 1500 members.
        /// </summary>
        private void SearchGroupMembersUsingLdap(string groupDN, MemberInfoCollection members, ActiveDirectory activeDirectory)
        {
            // Accepts a bare distinguished name or a full LDAP path, so callers can pass either.
            if (!groupDN.StartsWith("LDAP://"))
            {
                groupDN = "LDAP://" + groupDN;
            }
            using (DirectoryEntry group = activeDirectory.GetEntryByPath(groupDN))
            using (DirectorySearcher groupSearcher = new DirectorySearcher(group))
            {
                // A filter must be set for the ranged attribute request, and this one matches the
                // group entry itself.
                groupSearcher.Filter = "(objectClass=*)"; // need valid filter to search range
                const uint rangeStep = 1000;
                uint start = 0;
                // The first window is 0-999; each further window moves forward 1000 values, for
                // example 1000-1999 and then 2000-2999.
                uint end = start + (rangeStep - 1);
                bool retrieveAll = false;
                while (true)
                {
                    string attributeName;
                    // Bounded windows are requested until one is missing; the next request asks
                    // for the same start with an open upper bound.
                    if (!retrieveAll)
                        attributeName = $"member;range={start}-{end}";
                    else
                        attributeName = $"member;range={start}-*";

                    groupSearcher.PropertiesToLoad.Clear();
                    groupSearcher.PropertiesToLoad.Add(attributeName);

                    // Only the group entry itself is searched, so a single result carries the
                    // requested slice of the member attribute.
                    SearchResult result = groupSearcher.FindOne();
                    // A missing bounded slice switches to the open-ended form for the same start;
                    // a missing open-ended slice ends the loop with nothing more added.
                    if (!result.Properties.Contains(attributeName))
                    {
                        if (retrieveAll)
                        {
                            break;
                        }
                        else
                        {
                            retrieveAll = true;
                            continue;
                        }
                    }

                    // Values that are not strings are skipped; each string is bound as its own
                    // entry to read its mail and class.
                    foreach (var attr in result.Properties[attributeName])
                    {
                        // Should be string is of distinguished name of user or group
                        if (attr is string)
                        {
                            string distinguishedName = attr.ToString();
                            using (DirectoryEntry userOrGroup = activeDirectory.GetEntryByPath("LDAP://" + distinguishedName))
                            {
                                string mail = null;
                                if (userOrGroup.Properties.Contains("mail"))
                                {
                                    // Only the first mail value is used when the attribute holds
                                    // several.
                                    mail = userOrGroup.Properties["mail"][0].ToString();
                                }

                                bool isGroup = false;
                                // An entry counts as a group when its objectClass values include
                                // "group".
                                if (userOrGroup.Properties.Contains("objectClass") && userOrGroup.Properties["objectClass"].Contains("group"))
                                {
                                    isGroup = true;
                                }

                                // Members with neither a usable address nor group class are
                                // dropped here, so plain objects without mail never reach the
                                // caller.
                                if (!string.IsNullOrWhiteSpace(mail) || isGroup)
                                {
                                    members.Add(new MemberInfo(distinguishedName, mail, isGroup));
                                }
                            }
                        }
                    }

                    // The open-ended slice is the final one, so the loop stops after processing
                    // it.
                    if (retrieveAll)
                    {
                        // The last item is processed, so break from the loop
                        break;
                    }

                    // Advances to the next window only after a bounded slice was read in full.
                    start = end + 1;
                    end = start + (rangeStep - 1);
                }
            }
        }

        /// <summary>
        /// Parsing groups' sids into its RID in DOTNET is quite hard. So here I extract
        /// RID from SID string.
        /// </summary>
        private static Regex parseSid = new Regex(@"^S\-\d-\d-(?<domain>(\d|\-)*)\-(?<rid>(\d)+)$", RegexOptions.Compiled);

        /// <summary>
        /// Extract RID from Security Identifier.
        /// </summary>
        private int GetGroupRid(string groupDN, ActiveDirectory activeDirectory)
        {
            // The group's objectSid value is read, then turned into a SecurityIdentifier from
            // offset 0.
            object sidObject = null;
            if (!groupDN.StartsWith("LDAP://"))
            {
                groupDN = "LDAP://" + groupDN;
            }
            using (DirectoryEntry group = activeDirectory.GetEntryByPath(groupDN))
            {
                // Only the first objectSid value is used.
                sidObject = group.Properties["objectSid"][0];
            }
            SecurityIdentifier groupSid = new SecurityIdentifier((byte[])sidObject, 0);
            // The regex captures the digits after the last dash of the SID string, for example
            // "S-1-5-21-1-2-3-1105" gives 1105; if the string does not match, the captured text is
            // empty and Convert.ToInt32 throws.
            return Convert.ToInt32(parseSid.Match(groupSid.Value).Groups["rid"].ToString());
        }

        /// <summary>
        /// Search members in the same method as searching "Domain Users" group.
        /// </summary>
        private void SearchMembersUsingPrimaryId(string groupDN, MemberInfoCollection members, ActiveDirectory activeDirectory)
        {
            // Members that hold this group as their primary group are not in its member attribute,
            // so they are found by RID instead.
            int groupRid = GetGroupRid(groupDN, activeDirectory);
            // Each name from GetForestNames gets its own global catalog search; a null searcher
            // skips that domain.
            foreach (string domainName in activeDirectory.GetForestNames())
            {
                using (DirectorySearcher searcher = activeDirectory.CreateGcSearcher(domainName))
                {
                    if (searcher == null)
                        continue;
                    // Matches every object whose primaryGroupID equals the RID from GetGroupRid.
                    searcher.Filter = $"(primaryGroupID={groupRid})";
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.AddRange(new string[] { "distinguishedName", "mail", "objectClass" });
                    // A page size makes FindAll return results in pages, so large sets are not cut
                    // off at a single-response limit.
                    searcher.PageSize = 1000;
                    using (SearchResultCollection results = searcher.FindAll())
                    {
                        foreach (SearchResult result in results)
                        {
                            // Results without a distinguishedName are skipped because the name is
                            // what a nested group would be queued by.
                            if (result.Properties.Contains("distinguishedName"))
                            {
                                string distinguishedName = result.Properties["distinguishedName"][0].ToString();

                                string mail = null;
                                if (result.Properties.Contains("mail"))
                                {
                                    mail = result.Properties["mail"][0].ToString();
                                }

                                bool isGroup = false;
                                if (result.Properties.Contains("objectClass") && result.Properties["objectClass"].Contains("group"))
                                {
                                    isGroup = true;
                                }

                                // Same keep rule as the ranged search: an address or group class
                                // is needed.
                                if (!string.IsNullOrWhiteSpace(mail) || isGroup)
                                {
                                    members.Add(new MemberInfo(distinguishedName, mail, isGroup));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike what you think searching a group members cannot be done in one round. First, extract all direct members.
        /// You may find "Domain Users" group in the members but somehow the member count property of that group shows lower
        /// value to include all users within the group. This time you have to search users in the group relationship. If 
        /// you open ADSIEDIT.exe tool, you can see that some group can have a property called "primaryGroupID".
        /// </summary>
        private MemberInfoCollection EnumerateGroupMembers(string groupDN, ActiveDirectory activeDirectory)
        {
            // Both searches append to one list, ranged member values first and primary-group
            // matches second, with no de-duplication here.
            MemberInfoCollection members = new MemberInfoCollection();
            SearchGroupMembersUsingLdap(groupDN, members, activeDirectory);
            SearchMembersUsingPrimaryId(groupDN, members, activeDirectory);
            return members;
        }

        private Dictionary<string, MemberInfo> GetActiveGroupMembers(SearchResult account, ActiveDirectory activeDirectory)
        {
            // Keyed by address with current-culture case-insensitive comparison, so the same
            // address in different casing is kept once, first occurrence winning.
            Dictionary<string, MemberInfo> mails = new Dictionary<string, MemberInfo>(StringComparer.CurrentCultureIgnoreCase);
            // The walk starts from the first distinguishedName value of the resolved account.
            string groupDN = account.GetAttributeValue("distinguishedName", activeDirectory).Cast<string>().First();

            // Distinguished names are compared ordinal case-insensitive, so a group reached again
            // through another path or a membership cycle is enumerated once.
            HashSet<string> visitedDistringuishedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Queue<string> todo = new Queue<string>();
            todo.Enqueue(groupDN);
            while (todo.Count > 0)
            {
                // Breadth-first: direct members of the starting group are recorded before any
                // nested group is read.
                groupDN = todo.Dequeue();
                if (!visitedDistringuishedNames.Contains(groupDN))
                {
                    // Get group member information that has mail.
                    MemberInfoCollection members = EnumerateGroupMembers(groupDN, activeDirectory);
                    foreach (var member in members)
                    {
                        // Blank addresses are ignored, and a repeated address keeps the member
                        // seen first.
                        if (!string.IsNullOrWhiteSpace(member.Mail) && !mails.ContainsKey(member.Mail))
                        {
                            mails.Add(member.Mail, member);
                        }

                        // Add nested group
                        if (ExpandGroups == 0 && member.IsGroup)
                        {
                            // Queued even if already visited; the visited check on dequeue skips
                            // it later.
                            todo.Enqueue(member.DistinguishedName);
                        }
                    }
                    // Marked only after enumeration, so a group queued several times before this
                    // point is still read just once.
                    visitedDistringuishedNames.Add(groupDN);
                }
            }
            return mails;
        }

        protected override async Task<GetEmailsOfActiveDirectoryGroupMembersOutput> ActionBody()
        {
            ValidateArguments();
            using (var ad = ADUtils.CreateADWorker(ADOptions))
            {
                // A null result means the account was not found, and the action then returns an
                // empty dictionary with success set.
                SearchResult account = await ADUtils.FindAccountFromActiveDirectoryOrGC(GroupAccountName, ad);
                if (account != null)
                {
                    // Called on the worker's search helper before any member enumeration runs.
                    ad.AD_Search.ConfigGroupSearcher();
                    var members = GetActiveGroupMembers(account, ad);
                    // Both key and value are the address; the value is boxed to object to fit the
                    // output type.
                    OutputEmails = members.ToDictionary(x => x.Key, x => (object)x.Value.Mail);
                }
            }

            // Success is reported whenever no exception was thrown, including when the account was
            // not found.
            return new GetEmailsOfActiveDirectoryGroupMembersOutput() { OutputEmails = OutputEmails, Succeded = true };
        }
    }

}
