using FenmeBex.Activities.Common;

namespace WelteNo
{
    public partial class PublishItemInput : WFActionInput
    {

    }
}
