/*
 * Adds nothing to the base action output, so only its fields are returned.
 */
namespace WelteNo
{
    using FenmeBex.Activities.Common;

    public class ChangeGroupOwnerOutput : WFActionOutput
    {
    }
}
