/*
 * Empty result type for item deletion; it carries no values.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class DeleteListItemAtUrlOutput : WFActionOutput
    {
    }
}
