/*
 * Empty result type for list recycling; it carries no values.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class DeleteEntireSharePointListOutput : WFActionOutput
    {
    }
}
