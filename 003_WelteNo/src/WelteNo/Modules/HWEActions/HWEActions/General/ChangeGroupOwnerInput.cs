/*
 * Carries four text inputs of an action: the site URL, the group name, the owner and
 * TokenOrLoginPass.
 */
namespace WelteNo
{
    using FenmeBex.Activities.Common;

    public class ChangeGroupOwnerInput : WFActionInput
    {
        public string Url { get; set; }
        public string GroupName { get; set; }
        public string Owner { get; set; }
        public string TokenOrLoginPass { get; set; }
    }
}
