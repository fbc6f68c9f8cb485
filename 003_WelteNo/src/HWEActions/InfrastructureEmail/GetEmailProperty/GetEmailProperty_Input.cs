/*
 * Input pairing the raw MIME text with the integer index into the action's part enum.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetEmailPropertyInput : WFActionInput
    {
        public string MimeBody { get; set; }
        public int Header { get; set; }
    }
}
