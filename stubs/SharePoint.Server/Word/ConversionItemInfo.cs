// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): one file of a job.
namespace Microsoft.Office.Word.Server.Conversions
{
    public class ConversionItemInfo
    {
        internal ConversionItemInfo(string inputFile)
        {
            InputFile = inputFile;
            State = ItemTypes.NotStarted;
        }

        internal ItemTypes State { get; private set; }

        public string InputFile { get; private set; }

        /// <summary>
        /// This and ErrorMessage stay null in this stub; Word Automation Services sets them for
        /// failed items.
        /// </summary>
        public int? ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
