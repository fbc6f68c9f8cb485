/*
 * Result reporting the number of processed messages as an integer count.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ReceiveEmailToListItemImapOutput : WFActionOutput
    {
        public int MessagesProcessed { get; set; }
    }
}
