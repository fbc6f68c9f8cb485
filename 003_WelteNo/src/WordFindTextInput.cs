/*
 * Carries an item URL, a text pattern and MatchCase, which is an int here and not a bool.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class WordFindTextInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public int MatchCase { get; set; }
        public string Pattern { get; set; }
    }
}
