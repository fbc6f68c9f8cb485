/*
 * Holds the string inputs a workflow action receives: an email address, full name, job title and
 * department.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CreateUserInYammerInput : WFActionInput
    {
        public string EmailAddress { get; set; }
        public string FullName { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
    }
}
