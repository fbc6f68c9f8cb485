/*
 * Workflow action that writes Text to the workflow log and returns success with no output values.
 */
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{9708524B-36D1-4EED-B901-F71D21413BF2}")]
    public class LogToHistory : DirectActionWF<LogToHistoryInput, LogToHistoryOutput>
    {
        public string Text { get; protected set; }

        #region Inputs
        public LogToHistory(LogToHistoryInput input)
            : base(input)
        {
            Text = input.Text;
        }
        #endregion

        protected void ValidateArguments()
        {
            // Null or empty text is noted in the log and replaced with an empty string, so the
            // later WriteToLog call gets a non-null message.
            if (string.IsNullOrEmpty(Text))
            {
                WriteToLog("InputText is {0}.", Text == null ? "NULL" : "empty");
                Text = string.Empty;
            }
        }

        protected override async Task<LogToHistoryOutput> ActionBody()
        {
            ValidateArguments();
            WriteToLog(Text);

            return new LogToHistoryOutput() { Succeded = true };
        }
    }


}
