/*
 * Empty result type for content type creation; it carries no values.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CreateContentTypeOutput : WFActionOutput
    {
    }
}
