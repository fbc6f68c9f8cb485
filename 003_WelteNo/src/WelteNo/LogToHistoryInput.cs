/*
 * Input model carrying the text to write to the log.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class LogToHistoryInput : WFActionInput
    {
        public string Text { get; set; }
    }
}
