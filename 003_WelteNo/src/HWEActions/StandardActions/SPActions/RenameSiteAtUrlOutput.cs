/*
 * Adds nothing to WFActionOutput, so only its inherited members are returned.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class RenameSiteAtUrlOutput : WFActionOutput
    {
    }
}
