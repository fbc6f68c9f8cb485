/*
 * Gives credential-based access to Active Directory over LDAP and the Global Catalog: binding
 * entries by path, DN or canonical name, finding accounts by sAMAccountName, and reading naming
 * contexts and the Exchange default SMTP domain. Credentials come from a JSON string given to the
 * constructor, and most binds go through GetEntryByPath. Lookups that can span forests take their
 * list from GetForestNames, driven by ADOptions.Forest, where an empty name means the current
 * forest and the LDAP path then has no server part. Failures in one forest are caught and the next
 * is tried. Messages go out through two events: WriteToLog for failures and misses,
 * WriteToServerLog for successes.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.ActiveDirectory
{
    public class ActiveDirectory : ICanWriteToLog, IDisposable
    {
        /// <summary>
        /// May hold DOMAIN\name or name@domain; GetEntryByCnDn splits it with ExtractLogonName
        /// because the name translator takes user and domain separately.
        /// </summary>
        protected string _adUsername;
        protected string _adPassword;
        /// <summary>
        /// May be null, in which case GetForestNames yields only the current forest.
        /// </summary>
        protected ADOptions _options;

        /// <summary>
        /// loginPass must be a JSON object whose Login and Password members supply the credentials
        /// for later binds; malformed JSON throws here.
        /// </summary>
        public ActiveDirectory(string loginPass, ADOptions options)
        {
            dynamic login = Newtonsoft.Json.JsonConvert.DeserializeObject(loginPass);
            _adUsername = login.Login;
            _adPassword = login.Password;
            _options = options;
        }

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        /// <summary>
        /// Binds to the <see cref="DirectoryEntry"/> with specified <see paramref="path"/>
        /// </summary>
        /// <param name="path">The LDAP path.</param>
        public DirectoryEntry GetEntryByPath(string path)
        {
            // The entry is not bound until something reads it, so callers that must detect a bad
            // path call RefreshCache inside their own try block. Secure makes the bind
            // authenticate with the stored credentials, and Delegation lets that security context
            // be used toward further servers.
            return new DirectoryEntry(path, _adUsername, _adPassword, AuthenticationTypes.Secure | AuthenticationTypes.Delegation);
        }

        /// <summary>
        /// Binds to the <see cref="DirectoryEntry"/> with specified <see paramref="objectName"/> as DN or Canonical Name across specified DNS <see param="domainDnsNames"/>
        /// </summary>
        /// <param name="objectName">The object <c>DN</c> or <c>Canonical Name</c></param>
        /// <param name="domainDnsNames">The DNS Domain</param>
        /// <returns>The instance of <see cref="DirectoryEntry"/></returns>
        public DirectoryEntry GetEntryByCnDn(string objectName, IEnumerable<string> domainDnsNames = null)
        {
            // A null list means the configured forests from GetForestNames. For each forest a DN
            // bind is tried first and then a canonical-name translation, and the first entry that
            // binds is returned.
            if (domainDnsNames == null)
            {
                domainDnsNames = GetForestNames();
            }

            StringBuilder builder = new StringBuilder();
            foreach (string domainDnsName in domainDnsNames)
            {
                #region Bind to DN
                Exception bindToDnFaultException = new Exception();
                try
                {
                    if (objectName.StartsWith("LDAP://", StringComparison.CurrentCultureIgnoreCase))
                    {
                        objectName = objectName.Substring(7);
                    }

                    StringBuilder pathBuilder = new StringBuilder();
                    pathBuilder.Append("LDAP://");
                    if (!string.IsNullOrWhiteSpace(domainDnsName))
                    {
                        pathBuilder.Append(domainDnsName);
                        pathBuilder.Append("/");
                    }

                    pathBuilder.Append(objectName);
                    DirectoryEntry de = GetEntryByPath(pathBuilder.ToString());
                    // Forces the bind now, so a missing object or rejected credentials throw
                    // inside this try and fall through to the canonical-name attempt.
                    de.RefreshCache(new string[] { "distinguishedName" });
                    return de;
                }
                catch (Exception bindToDnEx)
                {
                    bindToDnFaultException = bindToDnEx;
                }
                #endregion

                // For a bare logon name with no domain part, the forest DNS name is used as the
                // domain, and that name is empty for the current forest.
                string logonName = _adUsername.ExtractLogonName(out string domainName);
                if (string.IsNullOrWhiteSpace(domainName))
                {
                    domainName = domainDnsName;
                }

                #region Convert CN to DN
                Exception bindToCNException = new Exception();
                try
                {
                    // ADSI NameTranslate resolves the canonical name through a Global Catalog,
                    // chasing external and subordinate referrals, and returns it in RFC 1779
                    // distinguished name form, which is then bound and verified like the direct
                    // DN.
                    var converter = new ActiveDs.NameTranslateClass();
                    converter.InitEx((int)ActiveDs.ADS_NAME_INITTYPE_ENUM.ADS_NAME_INITTYPE_GC, "dc001", logonName, domainName, _adPassword);
                    converter.ChaseReferral = (int)ActiveDs.ADS_CHASE_REFERRALS_ENUM.ADS_CHASE_REFERRALS_EXTERNAL |
                                              (int)ActiveDs.ADS_CHASE_REFERRALS_ENUM.ADS_CHASE_REFERRALS_SUBORDINATE;

                    converter.Set((int)ActiveDs.ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_CANONICAL, objectName);
                    var dn = converter.Get((int)ActiveDs.ADS_NAME_TYPE_ENUM.ADS_NAME_TYPE_1779);
                    DirectoryEntry ded = GetEntryByPath("LDAP://" + dn);
                    ded.RefreshCache(new string[] { "distinguishedName" });
                    return ded;
                }
                catch (Exception ex)
                {
                    bindToCNException = ex;
                }
                #endregion

                // Both attempts failed for this forest, so both messages are added to the report
                // and the loop moves on to the next forest.
                builder.AppendFormat("Path: {0}, forest: {1}", objectName, (!string.IsNullOrWhiteSpace(domainDnsName) ? domainDnsName : "default"));
                builder.AppendLine();
                builder.AppendFormat("Could not bind to DN. {0}", bindToDnFaultException.Message);
                builder.AppendLine();
                builder.Append("Could not convert canonical name to DN. " + bindToCNException.Message);
            }

            // Thrown only after every forest has failed; if the forest list is empty the loop
            // never runs and the exception carries an empty message.
            throw new Exception(builder.ToString());
        }

        /// <summary>
        /// Gets the <see cref="DirectoryEntry"/> instance for a specified <see cref="SearchResult"/>
        /// </summary>
        /// <param name="searchResult">The <see cref="SearchResult"/> instance</param>
        /// <returns>The <see cref="DirectoryEntry"/> instance</returns>
        public DirectoryEntry GetEntryBySearchResult(SearchResult searchResult)
        {
            string path = searchResult.Path;
            if (path.StartsWith("GC:", StringComparison.OrdinalIgnoreCase))
            {
                path = "LDAP:" + path.Substring(3);
            }

            return GetEntryByPath(path);
        }

        /// <summary>
        /// Finds the account with specified <see paramref="samAccountName"/> in specified <see paramref="domainName"/> across specified <see paramref="forestDnsNames"/>
        /// </summary>
        /// <param name="domainName">The domain name</param>
        /// <param name="samAccountName">Pre-Windows 2000 username.</param>
        /// <param name="objectClass">The object class to search by.</param>
        /// <param name="forestDnsNames">The domain names of forests to search within.</param>
        /// <returns>The instance of <see cref="DirectoryEntry"/> if the account has been found</returns>
        public DirectoryEntry GetEntryByAccountName(string domainName, string samAccountName, string objectClass, IEnumerable<string> forestDnsNames = null)
        {
            // A null list means the configured forests; the first forest with a matching account
            // wins, and null means none had it.
            if (forestDnsNames == null)
            {
                forestDnsNames = GetForestNames();
            }

            foreach (string forest in forestDnsNames)
            {
                // Any failure in this forest is swallowed by the empty catch, and the next forest
                // is tried.
                try
                {
                    // The search root defaults to the forest's default naming context and is used
                    // when no domain is given or none matches.
                    string path = "LDAP://" + (!string.IsNullOrWhiteSpace(forest) ? forest + "/" : string.Empty) + GetDefaultNamingContextDN(forest);
                    DirectoryEntry entry = null;
                    if (string.IsNullOrEmpty(domainName))
                    {
                        entry = GetEntryByPath(path);
                    }
                    else
                    {
                        // try to find the domain in the Configuration Naming Context
                        Domain[] searchResults = Domain.GetDomains(this, forest)
                            .Where(domain => domain.DnsName.Equals(domainName, StringComparison.InvariantCultureIgnoreCase) ||
                                             domain.NetbiosName.Equals(domainName, StringComparison.InvariantCultureIgnoreCase))
                            .ToArray();

                        // No crossRef matched the given DNS or NetBIOS name, so the search falls
                        // back to the default naming context.
                        if (searchResults == null || searchResults.Length == 0)
                        {
                            entry = GetEntryByPath(path);
                        }
                        else
                        {
                            // From here on domainName holds the matched NetBIOS name, and later
                            // forests are compared against that value.
                            domainName = searchResults[0].NetbiosName;
                            entry = GetEntryByPath("LDAP://" + (!string.IsNullOrWhiteSpace(forest) ? forest + "/" : string.Empty) + searchResults[0].DistinguishedName);
                        }
                    }

                    // objectClass is inserted unescaped into an OR group, so
                    // AdObjectClass.UserOrGroup expands to
                    // (|(objectClass=user)(objectClass=group)); only the account name is escaped.
                    // The first match in the subtree is returned.
                    using (DirectorySearcher searcher = new DirectorySearcher(entry,
                        filter: $"(&(|(objectClass={objectClass}))(sAMAccountName={samAccountName.EscapeSearchFilter()}))",
                        propertiesToLoad: new string[] { "sAMAccountName" },
                        scope: SearchScope.Subtree))
                    {
                        var searchResult = searcher.FindOne();
                        if (searchResult != null)
                        {
                            return searchResult.GetDirectoryEntry();
                        }
                    }
                }
                catch (Exception) { }
            }

            return null;
        }

        /// <summary>
        /// Gets the path to the current instance of the Active Directory Service
        /// </summary>
        /// <param name="forestDnsName">The forest DNS name</param>
        /// <returns>The path as a string</returns>  
        public string GetConfigurationNamingContextDN(string forestDnsName)
        {
            // RootDSE is read without knowing any DN. Convert.ToString turns a missing value into
            // an empty string instead of null.
            string result = null;
            StringBuilder pathBuilder = new StringBuilder();
            pathBuilder.Append("LDAP://");
            if (!string.IsNullOrWhiteSpace(forestDnsName))
            {
                pathBuilder.Append(forestDnsName);
                pathBuilder.Append("/");
            }
            pathBuilder.Append("RootDSE");
            using (DirectoryEntry rootDSE = GetEntryByPath(pathBuilder.ToString()))
            {
                result = Convert.ToString(rootDSE.Properties["configurationNamingContext"].Value);
            }
            return result;
        }

        /// <summary>
        /// Same RootDSE read as GetConfigurationNamingContextDN, but returns defaultNamingContext,
        /// the DN that GetEntryByAccountName searches under when no domain matches.
        /// </summary>
        public string GetDefaultNamingContextDN(string forestDnsName)
        {
            string result = null;
            StringBuilder pathBuilder = new StringBuilder();
            pathBuilder.Append("LDAP://");
            if (!string.IsNullOrWhiteSpace(forestDnsName))
            {
                pathBuilder.Append(forestDnsName);
                pathBuilder.Append("/");
            }
            pathBuilder.Append("RootDSE");
            using (DirectoryEntry rootDSE = GetEntryByPath(pathBuilder.ToString()))
            {
                result = Convert.ToString(rootDSE.Properties["defaultNamingContext"].Value);
            }
            return result;
        }

        /// <summary>
        /// Returns the primary SMTP domain of the Exchange default recipient policy. Without a
        /// primary entry it returns the last lowercase smtp: domain, an empty string if
        /// gatewayProxy has no smtp: entries, and null if the attribute cannot be read.
        /// </summary>
        public string GetDefaultSmtpDomain()
        {
            // get default SMTP email address from Microsoft Exchange
            using (var policiesEntry = GetEntryByPath($"LDAP://CN=Default Policy,CN=Recipient Policies,{GetExchangeOrganizationDN()}"))
            {
                if (policiesEntry != null)
                {
                    policiesEntry.RefreshCache(new string[] { "gatewayProxy" });
                    // TryGetProperty accepts both a single string and a multi-valued array here,
                    // wrapping a single value into a one-element array.
                    if (policiesEntry.TryGetProperty<string[]>("gatewayProxy", out var gatewayProxyAttrValue))
                    {
                        string smtpDomain = string.Empty;
                        foreach (var gatewayProxyValue in gatewayProxyAttrValue)
                        {
                            if (gatewayProxyValue.StartsWith("smtp:", StringComparison.InvariantCultureIgnoreCase))
                            {
                                smtpDomain = GetDefaultSmtpDomainPart(gatewayProxyValue.Substring(5)); // remove "smtp:" prefix

                                // the "smtp" prefix indicates that the e-mail address type is SMTP, but it is not the default SMTP 
                                // primary is the default SMTP type. It is indicated by the "SMTP" prefix in uppercase.
                                if (gatewayProxyValue.StartsWith("SMTP:"))
                                {
                                    return smtpDomain;
                                }
                            }
                        }

                        return smtpDomain;
                    } 
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the e-mail domain portion from the specified SMTP address.
        /// </summary>
        /// <param name="smtpDomain">The default SMTP domain.</param>
        /// <returns>The e-mail domain</returns>
        public static string GetDefaultSmtpDomainPart(string smtpDomain)
        {
            if (!string.IsNullOrWhiteSpace(smtpDomain))
            {
                int atSymbolPos = smtpDomain.LastIndexOf('@');
                if (atSymbolPos >= 0 && atSymbolPos < smtpDomain.Length - 1)
                {
                    smtpDomain = smtpDomain.Substring(atSymbolPos + 1);
                }
            }

            return smtpDomain;
        }

        public string GetExchangeOrganizationDN()
        {
            // Searches one level below CN=Microsoft Exchange,CN=Services in the current forest's
            // configuration partition for organization containers and returns the DN of the first
            // one found, or an empty string if none is found.
            using (var searcher = new DirectorySearcher(GetEntryByPath($"LDAP://CN=Microsoft Exchange,CN=Services,{GetConfigurationNamingContextDN(string.Empty)}"),
                    "(objectClass=msExchOrganizationContainer)", new string[] { "distinguishedName" })
            {
                SearchScope = SearchScope.OneLevel
            })
            {
                using (var result = searcher.FindAll())
                {
                    foreach (SearchResult found in result)
                    {
                        return found.Properties["distinguishedName"][0].ToString();
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// An iterator, so names are produced lazily and trust discovery in GetForestDnsNames runs
        /// only when a CurrentAndTrused caller enumerates past the first name. The empty string
        /// stands for the current forest and makes callers build paths with no server part.
        /// </summary>
        public IEnumerable<string> GetForestNames()
        {
            if (_options != null)
            {
                switch (_options.Forest)
                {
                    case ForestOptionKind.Current:
                        yield return string.Empty;
                        break;
                    case ForestOptionKind.CurrentAndTrused:
                        yield return string.Empty;

                        foreach (var forestDnsName in GetForestDnsNames())
                        {
                            yield return forestDnsName;
                        }

                        break;
                    case ForestOptionKind.Custom:
                        // Custom yields only the configured name; the current forest is not
                        // searched.
                        yield return _options.ForestName;
                        break;
                    default:
                        throw new ArgumentException("The Forest enumeration value is invalid."); // never happens
                }
            }
            else
            {
                yield return string.Empty;
            }
        }

        public DirectorySearcher CreateGcSearcher(string forestDnsName)
        {
            string path = "GC:";
            if (!string.IsNullOrWhiteSpace(forestDnsName))
            {
                path += "//" + forestDnsName;
            }

            var gc = string.IsNullOrWhiteSpace(_adUsername) ? new DirectoryEntry(path) : new DirectoryEntry(path, _adUsername, _adPassword);
            if (gc == null)
            {
                OnWriteToLog("Cannot connect to Global Catalog by " + path);
                return null;
            }

            // accessing GC
            if (gc.SchemaClassName == "Namespace")
            {
                // Binding the bare GC: namespace gives its catalog roots as children. The first
                // one is searched, and an empty enumeration is reported as no access.
                var children = gc.Children.GetEnumerator();
                if (!children.MoveNext())
                {
                    OnWriteToLog("Cannot access to Global Catalog.");
                    return null;
                }

                // forest-specific GC
                var globalCatalog = (DirectoryEntry)children.Current;
                return new DirectorySearcher(globalCatalog);
            }
            else
            {
                // domain-specific GC
                return new DirectorySearcher(gc);
            }
        }

        public SearchResult PerformGcAccountSearch(string accountToSearch, string classToSearch)
        {
            string originAccountToSearch = accountToSearch;
            accountToSearch = accountToSearch.CleanupSharePointUsername();
            if (accountToSearch.Contains("\\"))
            {
                accountToSearch = accountToSearch.Substring(accountToSearch.IndexOf("\\") + 1);
            }

            var forests = GetForestNames();
            foreach (var fdn in forests)
            {
                string forestName = !string.IsNullOrWhiteSpace(fdn) ? fdn : "current";
                try
                {
                    var searcher = CreateGcSearcher(fdn);
                    if (searcher == null)
                    {
                        // A forest whose catalog cannot be opened ends the whole search with null,
                        // without trying the remaining forests.
                        return null;
                    }

                    // classToSearch goes into an OR group unescaped, as in GetEntryByAccountName,
                    // so AdObjectClass.UserOrGroup works here too.
                    string query = $"(&(samAccountName={accountToSearch.EscapeSearchFilter()})(|(objectClass={classToSearch})))";
                    searcher.Filter = query;
                    SearchResult result = null;
                    try
                    {
                        result = searcher.FindOne();
                    }
                    catch (Exception queryEx)
                    {
                        OnWriteToLog(string.Format("Cannot execute search query in the GC:{0}. {1}", fdn, queryEx));
                        continue;
                    }
                    finally
                    {
                        // The finally disposes the searcher on every path, including the continue
                        // after a failed query.
                        searcher.Dispose();
                    }

                    if (result == null)
                    {
                        OnWriteToLog(string.Format("Could not find account {0} in the Global Catalog of the {1} forest.", originAccountToSearch, forestName));
                        continue;
                    }

                    OnWriteToServerLog(string.Format("Account {0} has been found in the Global Catalog of the {1} forest.", originAccountToSearch, forestName));
                    return result;
                }
                catch (Exception ex)
                {
                    OnWriteToLog(string.Format("Error searching account in {0} forest, {1}", forestName, ex.Message));
                }
            }

            return null;
        }

        /// <summary>
        /// Collects forest trust targets and the current domain's external trusts, de-duplicated
        /// case-insensitively. GetCurrentForest and GetCurrentDomain run in the process's security
        /// context, not with the stored credentials.
        /// </summary>
        protected static IEnumerable<string> GetForestDnsNames()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (System.DirectoryServices.ActiveDirectory.ForestTrustRelationshipInformation forestTrust in System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().GetAllTrustRelationships())
            {
                if (!names.Contains(forestTrust.TargetName))
                {
                    names.Add(forestTrust.TargetName);
                }
            }

            foreach (System.DirectoryServices.ActiveDirectory.TrustRelationshipInformation trust in System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().GetAllTrustRelationships())
            {
                if (!names.Contains(trust.TargetName) && trust.TrustType == System.DirectoryServices.ActiveDirectory.TrustType.External)
                {
                    names.Add(trust.TargetName);
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// True only when the Global Catalog search finds a user object. Errors are logged and
        /// reported as false, so false does not tell "not found" apart from "could not search".
        /// </summary>
        public bool IsDomainUser(string accountToSearch)
        {
            try
            {
                if (PerformGcAccountSearch(accountToSearch, "user")  != null)
                {
                    return true;
                }
            }
            catch (Exception error)
            {
                OnWriteToLog(string.Format("Error checking if the user {0} is a domain user. {1}", accountToSearch, error.Message));
            }

            return false;
        }

        /// <summary>
        /// Gets Active Directory property value as a sting/
        /// </summary>
        /// <param name="property">The AD property</param>
        /// <param name="count">The maximum number of property items to display.</param>
        /// <returns>The string representing the AD property value.</returns>
        protected string GetAdPropertyValue(System.Collections.IEnumerable property, int count)
        {
            // Joins at most count items with "; ", so count 2 over a, b, c gives "a; b", and count
            // 0 or less gives an empty string. The final TrimEnd also strips any ';' or space at
            // the end of the last item itself.
            StringBuilder sb = new StringBuilder();
            int itemCount = 0;
            foreach (var item in property)
            {
                if (++itemCount > count)
                {
                    break;
                }

                sb.AppendFormat("{0}; ", GetAdPropertyItemString(item));
            }

            return sb.ToString().TrimEnd(';', ' ');
        }

        /// <summary>
        /// Gets Active Directory property item value as a sting/
        /// </summary>
        /// <param name="propertyItem">The AD property item</param>
        /// <returns>The string representing the AD property item value.</returns>
        protected string GetAdPropertyItemString(object propertyItem)
        {
            // A long is read as a Windows FILETIME and shown as a date only when its year is after
            // 1752. A value of 0 maps to 1601, and out-of-range values such as long.MaxValue throw
            // inside the try; both fall back to the plain number.
            if (propertyItem.GetType() == typeof(long))
            {
                try
                {
                    var dateTime = DateTime.FromFileTimeUtc((long)propertyItem);
                    if (dateTime.Year > 1752)
                    {
                        return dateTime.ToString();
                    }
                }
                catch { }
            }
            else if (propertyItem.GetType() == typeof(byte[]))
            {
                try
                {
                    byte[] bytes = (byte[])propertyItem;
                    // A 16-byte value is shown as a GUID; other byte arrays become a hex list
                    // without zero padding, so {1, 171} gives "0x1, 0xab".
                    if (bytes.Length == 16)
                    {
                        try
                        {
                            var g = new Guid(bytes);
                            return g.ToString();
                        }
                        catch { }
                    }

                    StringBuilder sb = new StringBuilder();
                    foreach (var b in bytes)
                    {
                        sb.Append("0x" + b.ToString("x") + ", ");
                    }

                    return sb.ToString().TrimEnd(',',' ');
                }
                catch { }
            }

            return propertyItem.ToString();
        }

        /// <summary>
        /// Gets Active Directory property value as a sting/
        /// </summary>
        /// <param name="property">The AD property</param>
        /// <returns>The string representing the AD property value.</returns>
        protected string GetAdPropertyValue(System.Collections.IEnumerable property)
        {
            // Unlike the limited overload, each item goes on its own line, and the trailing
            // newline is kept.
            StringBuilder sb = new StringBuilder();
            foreach (var item in property)
            {
                sb.AppendLine(GetAdPropertyItemString(item));
            }

            return sb.ToString();
        }

        public void OnWriteToLog(string message)
        {
            // With no subscriber the message is dropped.
            WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        public void OnWriteToServerLog(string message)
        {
            WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        /// <summary>
        /// Holds no resources itself; it is virtual so derived types can release theirs.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// These values are spliced unescaped into (|(objectClass=...)) filters; UserOrGroup closes and
    /// reopens the clause, so the filter becomes (|(objectClass=user)(objectClass=group)).
    /// </summary>
    internal static class AdObjectClass
    {
        public static readonly string User = "user";
        public static readonly string Group = "group";
        public static readonly string UserOrGroup = "user)(objectClass=group";
    }
}
