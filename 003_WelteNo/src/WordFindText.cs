/*
 * Checks whether a Word document stored in SharePoint contains a given piece of text, reporting 1
 * when it does and 0 otherwise. ActionBody validates ItemUrl, opens the file through the
 * SharePoint session, and searches the concatenated text of the document body. The document is
 * opened for editing but is never saved or uploaded.
 */
using System;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
    [WFAction(ID = "{BE504FEC-100E-431B-A214-E63B91F45BC5}")]
    public class WordFindText : DirectActionWF<WordFindTextInput, WordFindTextOutput>
    {
        public string ItemUrl { get; protected set; }
        public int MatchCase { get; protected set; }
        public string Pattern { get; protected set; }
        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }
        
        public WordFindText(WordFindTextInput input)
            : base(input) {
            ItemUrl = input.ItemUrl;
            MatchCase = input.MatchCase;
            Pattern = input.Pattern;
        }
        
        protected override async Task<WordFindTextOutput> ActionBody() {
            ValidateArguments();

            using (var SP = new SharePoint(SharePointSession))
            {
                Microsoft.SharePoint.Client.File file = await SP.Web.GetFileByServerRelativeUrlAsync(ItemUrl);

                var fileDownloadInfo = await ActivityFunctions.OpenFileAsync(file, await CreateCredentialsAsync());

                using (var wordDocumentStream = await fileDownloadInfo.GetStream())
                {
                    using (var wordDocument = WordprocessingDocument.Open(wordDocumentStream, true))
                    {
                        var body = wordDocument.MainDocumentPart?.Document?.Body;
                        // MatchCase 0 selects an ordinal case-insensitive search; any other value
                        // makes the search case-sensitive.
                        var comparison = MatchCase == 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

                        // InnerText joins the text of every run, so a match split across runs
                        // still counts: runs "Hel" and "lo" yield "Hello", which matches "hello"
                        // when MatchCase is 0. An empty Pattern returns index 0 and reports a
                        // match. A document without a body yields 0.
                        if (body != null && body.InnerText.IndexOf(Pattern, comparison) >= 0)
                        {
                            return new WordFindTextOutput { Result = 1 };
                        }
                    }//using wordDocument
                }//using
            }

            return new WordFindTextOutput { Result = 0 };


        }
        
        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemUrl))
                throw new ParameterEmptyException("ItemUrl");
        }
    }
}
