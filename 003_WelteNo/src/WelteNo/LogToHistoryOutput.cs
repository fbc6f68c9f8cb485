/*
 * Output model with no fields beyond the base action output.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class LogToHistoryOutput : WFActionOutput
    {
        
    }
}
