/*
 * Sets the owner of a SharePoint site group from a workflow action. ActionBody authenticates and
 * loads the group by name, then resolves Owner to a principal by one of three routes. If the text
 * contains "i:" it does a login-name lookup; otherwise it tries a people-picker REST call and,
 * failing that, AclTokenizer. A found principal is assigned as the group owner and saved; if none
 * is found, the action fails before the group is changed. Cookie headers are stored back into
 * TokenSharePoint and TokenSPAutoLogon for reuse by later steps.
 */
namespace WelteNo
{
    using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Principal;
    using System.Threading.Tasks;

    /// <summary>
    /// The ChangeGroupOwner class that implements the action's body. This class implements the default ALS workflow activity interface.
    /// </summary>
    [WFAction(ID = "{93B76023-E677-412B-B849-2E1CA2700363}")]
    public class ChangeGroupOwner : DirectActionWF<ChangeGroupOwnerInput, ChangeGroupOwnerOutput>, ISPWF
    {
        /// <summary>
        /// Url of the SharePoint site.
        /// </summary>
        public string Url { get; protected set; }

        /// <summary>
        /// Group Name.
        /// </summary>
        public string GroupName { get; protected set; }
        
        /// <summary>
        /// Owner
        /// </summary>
        public string Owner { get; protected set; }

        /// <summary>
        /// Token or login password.
        /// </summary>
        public string TokenOrLoginPass { get; protected set; }

        /// <summary>
        /// The global variable in the workflow from which to restore the SharePoint authentication cookie.
        /// </summary>
        [WFStorePropertyAttribute]
        public string TokenSharePoint { get; protected set; }

        /// <summary>
        /// The global variable in the workflow from which to restore the SharePoint authentication cookie.
        /// </summary>
        [WFStorePropertyAttribute]
        public string TokenSPAutoLogon { get; protected set; }

        /// <summary>
        /// The global variable in the workflow where to store the login password cookies.
        /// </summary>
        [WFStorePropertyAttribute]
        public string LoginPassSharePoint { get; protected set; }
        
        /// <summary>
        /// Initializes a new instance of the ChangeGroupOwner class.
        /// </summary>
        /// <param name="input">The input properties.</param>
        public ChangeGroupOwner(ChangeGroupOwnerInput input) : base(input)
        {
            this.Url = input.Url;
            this.GroupName = input.GroupName;
            // Owner may be a login name or any text that the people picker or AclTokenizer can
            // resolve.
            this.Owner = input.Owner;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Validate workflow arguments.
        /// </summary>
        protected void ValidateArguments()
        {
            // Only GroupName is checked; Owner is used unchecked later, and a null Owner throws at
            // the Contains call.
            if (string.IsNullOrWhiteSpace(this.GroupName))
            {
                throw new ParameterEmptyException("GroupName");
            }
        }

        /// <summary>
        /// The action body.
        /// </summary>
        /// <returns>An object that represents the action output properties.</returns>
        protected override async Task<ChangeGroupOwnerOutput> ActionBody()
        {
            this.ValidateArguments();

            using (SPAuthenticationResult authResult = await this.Authenticate(this.LoginPassSharePoint, this.TokenOrLoginPass, true, this.TokenSharePoint, this.TokenSPAutoLogon, this.Url, true))
            using (SharePoint sp = new SharePoint(authResult, "SPO"))
            {
                // group and principal are declared outside the query scopes because the final step
                // needs both.
                Group group = null;
                using (sp.NewQuery())
                {
                    // The group is loaded first, so a missing or inaccessible group ends the
                    // action before owner resolution; status 403 gets its own message.
                    group = sp.cnt.Web.SiteGroups.GetByName(this.GroupName);
                    sp.cnt.Load(group);
                    sp.ExecuteQueryAsync(
                    ).CatchOnExecute(
                        "Group '" + this.GroupName + "' cannot be found.",
                        403,
                        @"Current user cannot access group '" + this.GroupName + "'.");
                    // Saves the session cookie so the second authentication below can reuse it.
                    this.TokenSharePoint = authResult.CookieContainer.GetCookieHeader(new Uri(this.Url));
                }
                Principal principal = null;
                SPAuthenticationResult peoplePickerAuthResult = null;
                // Text containing "i:" is treated as a login name; anything else goes through the
                // people picker.
                if (this.Owner.Contains("i:"))
                {
                    //get sp user
                    principal = sp.cnt.Web.SiteUsers.GetByLoginName(this.Owner);
                    // Executing the query here makes an unknown login name fail with the not-found
                    // message rather than later at the owner update.
                    sp.ExecuteQueryAsync(
                        ).CatchOnExecute(
                            "SP User '" + this.Owner + "' cannot be found.",
                            403,
                            @"Current user cannot access user '" + this.Owner + "'.");
                }
                else
                {
                    //get AD user
                    peoplePickerAuthResult = await this.Authenticate(this.LoginPassSharePoint, this.TokenOrLoginPass, true, this.TokenSharePoint, this.TokenSPAutoLogon, this.Url, true);
                    // Posts a ResolvePrincipalInCurrentContext request to the site's REST API with
                    // Owner as the query text. The first lambda wraps an error message in the same
                    // JSON layout as a service error. The second returns the response body
                    // unchanged as Output.
                    Result<string> peopleResult = this.PostToApiJson<string>(
                        peoplePickerAuthResult,
                        this.Url + @"/_api/SP.UI.ApplicationPages.ClientPeoplePickerWebServiceInterface.ResolvePrincipalInCurrentContext",
                        new
                        {
                            queryParams = new
                            {
                                __metadata = new { type = "SP.UI.ApplicationPages.ClientPeoplePickerQueryParameters" },
                                MaximumEntitySuggestions = 10,
                                PrincipalSource = 1,
                                PrincipalType = 1,
                                QueryString = this.Owner
                            }
                        },
                        HttpMethod.Post,
                        (string msg) =>
                        {
                            return new
                            {
                                error = new
                                {
                                    message = new
                                    {
                                        value = msg
                                    }
                                }
                            };
                        },
                        async (string conntent) => { return conntent; });
                    // A failed call or an empty body skips straight to the AclTokenizer fallback.
                    if (peopleResult.IsSuccess && !string.IsNullOrWhiteSpace(peopleResult.Output))
                    {
                        // The anonymous object is the parsing template; UserInfoID defaults to -1,
                        // so a response without that value counts as not found.
                        dynamic resp = this.JsonToObject(peopleResult.Output, new
                        {
                            d = new
                            {
                                ResolvePrincipalInCurrentContext = new
                                {
                                    __metadata = new { type = "SP.PrincipalInfo" },
                                    PrincipalType = 0,
                                    UserInfoID = -1,
                                    AadObjectId = new
                                    {
                                        NameId = ""
                                    }
                                }
                            }
                        });
                        // A positive UserInfoID means the principal already exists as a site user.
                        // For example, 12 loads site user 12, while 0 or -1 falls through to the
                        // fallback.
                        if (resp.d.ResolvePrincipalInCurrentContext.UserInfoID > 0)
                        {
                            //SPUser
                            principal = sp.cnt.Web.SiteUsers.GetById(resp.d.ResolvePrincipalInCurrentContext.UserInfoID);
                            // Runs the lookup so the user is confirmed on the site before being
                            // used as owner.
                            sp.cnt.ExecuteQuery();
                        }
                    }

                    // Fallback when the people picker gave no site user: the first resolved token
                    // with a non-null Name is used, and if there is none, principal stays null.
                    if (principal == null)
                    {
                        AclTokenizer aclTokenizer = new AclTokenizer(sp.cnt);
                        var aclTokens = aclTokenizer.ResolveToken(this.Owner);
                        if (aclTokens.Count() > 0)
                        {
                            var principalTokens = aclTokens.Where(t => t.Name != null);
                            if (principalTokens.Count() > 0)
                            {
                                principal = principalTokens.First();
                            }
                        }
                    }
                }
                // Opens a fresh query scope for the owner change; a null principal throws
                // ActionFailedException before any update is queued.
                using (sp.NewQuery())
                {
                    if (principal != null)
                    {
                        group.Owner = principal;
                        group.Update();
                    }
                    else
                    {
                        throw new ActionFailedException("Could not find the group owner '" + this.Owner + "'.");
                    }
                    // Sends the owner change; failures go through CatchOnExecuteLog with this
                    // action's message.
                    sp.ExecuteQueryAsync(
                    ).CatchOnExecuteLog(
                        false,
                        "Error occured during Change Group Owner action.");
                    // Both cookie headers are read from the first authentication result and stored
                    // for later steps; the second is taken for the site's Authenticate.aspx page.
                    this.TokenSharePoint = authResult.CookieContainer.GetCookieHeader(new Uri(this.Url));
                    this.TokenSPAutoLogon = authResult.CookieContainer.GetCookieHeader(new Uri(this.Url + "/_layouts/15/Authenticate.aspx?Source=%2FSitePages%2FForms%2FAllItems%2Easpx&r=1"));
                }
            }

            return new ChangeGroupOwnerOutput() { };
        }
    }
}
