/*
 * Changes settings of a SharePoint site group from a workflow action. The input class carries
 * integer choices, which the constructor casts into the nested enums. ActionBody authenticates,
 * loads the group by name, copies onto it only the settings whose choice is not KeepExisting, and
 * saves them in one request. Authentication cookies are written back to TokenSharePoint, a
 * property marked for storage in the workflow. When AboutMe is given, it is also written, after a
 * second authentication, to a field of the site's User Information List item whose id equals the
 * group's id.
 */
namespace WelteNo
{
    using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading.Tasks;

    public class ChangeSharePointGroupSettingsInput : WFActionInput
    {
        public string Url { get; set; }
        public string GroupName { get; set; }
        public string AboutMe { get; set; }
        /// <summary>
        /// Integer code that the constructor casts to ViewMembershipKind: 0 keeps the current
        /// value, and 1 and 2 follow the enum's member order; the next three ints use the same
        /// scheme with their own enums.
        /// </summary>
        public int ViewMembership { get; set; }
        public int EditMembership { get; set; }
        public int AllowJoinRequests { get; set; }
        public int AutoAcceptRequests { get; set; }
        /// <summary>
        /// Applied only when AllowJoinRequests is not KeepExisting; otherwise it is ignored.
        /// </summary>
        public string RequestEmail { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class ChangeSharePointGroupSettingsOutput : WFActionOutput
    {
    }

    /// <summary>
    /// The ChangeSharePointGroupSettings class that implements the action's body. This class implements the default ALS workflow activity interface.
    /// </summary>
    [WFAction(ID = "{8969EF78-E280-421E-ADE8-05ED7C17EA46}")]
    public class ChangeSharePointGroupSettings : DirectActionWF<ChangeSharePointGroupSettingsInput, ChangeSharePointGroupSettingsOutput>, ISPWF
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
        /// About me text.
        /// </summary>
        public string AboutMe { get; set; }

        public ViewMembershipKind ViewMembership { get; set; }

        public EditMembershipKind EditMembership { get; set; }

        public KeepYesNo AllowJoinRequests { get; set; }

        public KeepYesNo AutoAcceptRequests { get; set; }

        /// <summary>
        /// Request email.
        /// </summary>
        public string RequestEmail { get; set; }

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
        /// Value 0 means leave the setting untouched; ActionBody tests each choice with
        /// greater-than KeepExisting, so the order of the members matters.
        /// </summary>
        public enum ViewMembershipKind
        {
            KeepExisting,
            GroupMembers,
            Everyone,
        }

        public enum EditMembershipKind
        {
            KeepExisting,
            Owner,
            Members,
        }

        /// <summary>
        /// Shared by AllowJoinRequests and AutoAcceptRequests; Yes maps to true and No to false.
        /// </summary>
        public enum KeepYesNo
        {
            KeepExisting,
            Yes,
            No,
        }

        /// <summary>
        /// Initializes a new instance of the ChangeSharePointGroupSettings class.
        /// </summary>
        /// <param name="input">The input properties.</param>
        public ChangeSharePointGroupSettings(ChangeSharePointGroupSettingsInput input) : base(input)
        {
            this.Url = input.Url;
            this.GroupName = input.GroupName;
            this.AboutMe = input.AboutMe;
            // An enum cast does not check range, so an input of 5 is kept as 5; ActionBody then
            // treats it as greater than KeepExisting and not GroupMembers, which gives false.
            this.ViewMembership = (ViewMembershipKind)input.ViewMembership;
            this.EditMembership = (EditMembershipKind)input.EditMembership;
            this.AllowJoinRequests = (KeepYesNo)input.AllowJoinRequests;
            this.AutoAcceptRequests = (KeepYesNo)input.AutoAcceptRequests;
            this.RequestEmail = input.RequestEmail;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Validate workflow arguments.
        /// </summary>
        protected void ValidateArguments()
        {
            // Only GroupName is required, and whitespace counts as empty; Url, the credentials and
            // the settings are not checked here.
            if (string.IsNullOrWhiteSpace(this.GroupName))
            {
                throw new ParameterEmptyException("GroupName");
            }
        }

        /// <summary>
        /// The action body.
        /// </summary>
        /// <returns>An object that represents the action output properties.</returns>
        protected override async Task<ChangeSharePointGroupSettingsOutput> ActionBody()
        {
            this.ValidateArguments();

            // Authenticates with the stored cookie variables and the token or login/password, then
            // wraps the result in a client context; both are disposed when the using block ends.
            using (SPAuthenticationResult authResult = await this.Authenticate(this.LoginPassSharePoint, this.TokenOrLoginPass, true, this.TokenSharePoint, this.TokenSPAutoLogon, this.Url, true))
            using (SharePoint sp = new SharePoint(authResult, "SPO"))
            {
                Group group = null;
 
                using (sp.NewQuery())
                {
                    group = sp.cnt.Web.SiteGroups.GetByName(this.GroupName);
                    sp.cnt.Load(group);
                    // CatchOnExecute turns a failed group lookup into a readable message, with
                    // status 403 given its own access message.
                    sp.ExecuteQueryAsync(
                    ).CatchOnExecute(
                        "Group '" + this.GroupName + "' cannot be found.",
                        403,
                        @"Current user cannot access group '" + this.GroupName + "'.");

                    // needToUpdate makes group.Update() run only when at least one setting
                    // changed, so a call where every choice is KeepExisting queues no update.
                    bool needToUpdate = false;
                    bool isUpdateAboutMe = false;
                    if (!string.IsNullOrWhiteSpace(this.AboutMe))
                    {
                        group.Description = this.AboutMe;
                        isUpdateAboutMe = true;
                        needToUpdate = true;
                    }
                    // Example: ViewMembership = Everyone (2) sets OnlyAllowMembersViewMembership
                    // to false, and GroupMembers (1) sets it to true.
                    if (this.ViewMembership > ViewMembershipKind.KeepExisting)
                    {
                        group.OnlyAllowMembersViewMembership = (this.ViewMembership == ViewMembershipKind.GroupMembers);
                        needToUpdate = true;
                    }
                    // Owner sets AllowMembersEditMembership to false; Members sets it to true.
                    if (this.EditMembership > EditMembershipKind.KeepExisting)
                    {
                        group.AllowMembersEditMembership = (this.EditMembership == EditMembershipKind.Members);
                        needToUpdate = true;
                    }
                    if (this.AllowJoinRequests > KeepYesNo.KeepExisting)
                    {
                        group.AllowRequestToJoinLeave = (this.AllowJoinRequests == KeepYesNo.Yes);
                        needToUpdate = true;

                        // A blank RequestEmail leaves the existing request address unchanged.
                        if (!string.IsNullOrWhiteSpace(this.RequestEmail))
                        {
                            group.RequestToJoinLeaveEmailSetting = this.RequestEmail;
                        }
                    }
                    if (this.AutoAcceptRequests > KeepYesNo.KeepExisting)
                    {
                        group.AutoAcceptRequestToJoinLeave = (this.AutoAcceptRequests == KeepYesNo.Yes);
                        needToUpdate = true;
                    }

                    if (needToUpdate)
                    {
                        group.Update();
                    }
                    // Sends the queued group update; failures are handled through
                    // CatchOnExecuteLog with this action's own message.
                    sp.ExecuteQueryAsync(
                    ).CatchOnExecuteLog(
                        false,
                        "Error occured during Change SharePoint Group Settings action (part1).");

                    // Saves the current cookie header for the site URL into TokenSharePoint, so
                    // the next authentication and later workflow steps can reuse the session.
                    this.TokenSharePoint = authResult.CookieContainer.GetCookieHeader(new Uri(this.Url));
                
                }

                // Authenticates again, now passing the refreshed TokenSharePoint, before the User
                // Information List is touched.
                using (SPAuthenticationResult aboutMeAuthResult = await this.Authenticate(this.LoginPassSharePoint, this.TokenOrLoginPass, true, this.TokenSharePoint, this.TokenSPAutoLogon, this.Url, true))
                {
                    // The group description was already set above; this step also writes the same
                    // text to the list item.
                    if (!string.IsNullOrWhiteSpace(this.AboutMe))
                    {
                        this.UpdateAboutMeInUserInformationList(sp, group, this.AboutMe);
                        this.TokenSharePoint = authResult.CookieContainer.GetCookieHeader(new Uri(this.Url));
                    }
                }
            }

            return new ChangeSharePointGroupSettingsOutput() { };
        }

        /// <summary>
        /// Id of the User Information List field that the error messages call Notes.
        /// </summary>
        protected static readonly Guid NotesFieldId = new Guid("{E241F186-9B94-415C-9F66-255CE7F86235}");
        /// <summary>
        /// Runs three separate queries in order. The field must be loaded first so its InternalName
        /// is known, and the item must be loaded before it is changed. The item is looked up by the
        /// group's id, so the group must already have been loaded by ActionBody. Each step fails
        /// with its own message.
        /// </summary>
        private void UpdateAboutMeInUserInformationList(SharePoint sp, Group g, string about)
        {
            Field notesField = null;
            ListItem userInformationListItem = null;
            sp.NewQuery().ExecuteQuery(
                () =>
                {
                    notesField = sp.cnt.Web.SiteUserInfoList.Fields.GetById(ChangeSharePointGroupSettings.NotesFieldId);
                    sp.cnt.Load(notesField);
                },
                "Could not find field Notes in the User Information List."
            );
            sp.NewQuery().ExecuteQuery(
                () =>
                {
                    userInformationListItem = sp.cnt.Web.SiteUserInfoList.GetItemById(g.Id);
                    sp.cnt.Load(userInformationListItem);
                },
                "Could not find group '" + g.Title + "' in the User Information List."
            );
            sp.NewQuery().ExecuteQuery(
                () =>
                {
                    // Writes through the internal name that the first query loaded.
                    userInformationListItem[notesField.InternalName] = about;
                    userInformationListItem.Update();
                },
                "Could not update field Notes for group '" + g.Title + "'."
            );
        }
    }
}
