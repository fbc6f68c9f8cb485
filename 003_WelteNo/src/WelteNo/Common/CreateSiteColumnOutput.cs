/*
 * Empty result type for site column creation; it carries no values.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CreateSiteColumnOutput : WFActionOutput
    {
    }
}
