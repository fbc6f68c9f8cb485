using FenmeBex.Activities.Common;

namespace WelteNo
{
    public partial class PublishItemOutput : WFActionOutput
    {

    }
}
