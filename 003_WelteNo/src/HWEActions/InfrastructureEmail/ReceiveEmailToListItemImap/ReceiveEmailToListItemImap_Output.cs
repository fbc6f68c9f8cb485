using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ReceiveEmailToListItemImapOutput : WFActionOutput
    {

    }
}
