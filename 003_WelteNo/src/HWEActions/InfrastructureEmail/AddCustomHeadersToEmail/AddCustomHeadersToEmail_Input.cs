/*
 * Input holding the raw headers string that the constructor copies into Headers.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class AddCustomHeadersToEmailInput : WFActionInput
    {
        public string Headers { get; set; }
    }
}
