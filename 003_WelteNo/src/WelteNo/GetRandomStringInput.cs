/*
 * Input model with the allowed characters and the desired string length.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetRandomStringInput : WFActionInput
    {
        public string Characters { get; set; }
        public int Length { get; set; }

    }
}
