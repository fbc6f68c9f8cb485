/*
 * Holds a workflow action's three string inputs: Url, Title and TokenOrLoginPass.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class RenameSiteAtUrlInput : WFActionInput
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string TokenOrLoginPass { get; set; }
    }
}
