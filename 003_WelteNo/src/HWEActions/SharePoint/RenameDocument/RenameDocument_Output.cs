/*
 * Result type with no fields of its own, so only the inherited success flag is set.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class RenameDocumentOutput : WFActionOutput
    {

    }
}
