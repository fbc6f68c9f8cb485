/*
 * Declares the input and empty output contracts for a list-settings workflow action: a site URL,
 * five integer-coded choices and a credential string, with no output properties.
 */
namespace WelteNo
{
    using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;

    public class ChangeSharePointListSettingsInput : WFActionInput
    {
        public string Url { get; set; }
        public int RequireApproval { get; set; }
        public int RequireCheckout { get; set; }
        public int CreateVersions { get; set; }
        public int AllowContentTypes { get; set; }
        public int Experience { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class ChangeSharePointListSettingsOutput : WFActionOutput
    {
    }
}
