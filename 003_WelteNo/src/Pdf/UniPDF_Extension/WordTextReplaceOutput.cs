using System.Activities;

using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Word text replacement output parameters
    /// </summary>
    public class WordTextReplaceOutput : WFActionOutput
    {

    }
}
