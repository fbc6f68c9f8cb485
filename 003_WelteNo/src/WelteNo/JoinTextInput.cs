/*
 * Input model with delimiter, start index, item count and a JSON container holding the values to
 * join.
 */
using FenmeBex.Activities.Common;
using Newtonsoft.Json.Linq;

namespace WelteNo
{
    public class JoinTextInput : WFActionInput
    {
        public string Delimiter { get; set; }
        public int StartIndex { get; set; }
        public int ItemsCount { get; set; }
        public JContainer Input { get; set; }
    }
}
