/*
 * Replaces text in a Word document stored in SharePoint and writes the edited file back to the
 * same server-relative URL. The file is downloaded into a memory stream and opened as an editable
 * Open XML package. The main part's runs go through cleanSmartTags and CleanWordMl, and the
 * resulting XML text is searched with ReplacePattern. The evaluator uses the count field and
 * SearchMode to replace every match, only the first, or only the last. The edited XML is parsed,
 * written back into the document, saved into the stream, and uploaded with overwrite.
 */
using System;
using System.Activities;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Presentation;
using System.Text.RegularExpressions;
using System.Xml;

using FenmeBex.Activities.Common;
using WelteNo.Common;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;


namespace WelteNo
{
  /// <summary>
  /// "Replaces the specified text pattern within a WORD document"
  /// </summary>
  [WFAction(ID = "{9D5965D8-DCB4-455C-BB2D-AF0D28318DAC}")]
  public class WordTextReplace : DirectActionWF<WordTextReplaceInput, WordTextReplaceOutput>
  {
    #region Properties

    /// <summary>
    /// Gets or sets the item url.
    /// </summary>
    /// <value>
    /// The item URL.
    /// </value>
    public string ItemUrl { get; protected set; }
    /// <summary>
    /// Gets or sets the old value. This value has to be configured with MatchCase and FindOccurrence.
    /// </summary>
    /// <value>
    /// The old text.
    /// </value>
    public string ReplacePattern { get; protected set; }

    public string ReplaceText { get; protected set; }

    public int MatchCase { get; protected set; }

    /// <summary>
    /// Any nonzero MatchCase makes matching case-sensitive; 0 adds RegexOptions.IgnoreCase.
    /// </summary>
    private bool IsMatchCase { get { return MatchCase == 0 ? false : true; } }

    public int SearchMode { get; protected set; }

    /// <summary>
    /// SearchMode 0, 1 and 2 map to all, first and last. Any other value matches no branch in the
    /// evaluator, so every match is returned unchanged.
    /// </summary>
    private SearchModeEnum FindOccurrence { get { return (SearchModeEnum)SearchMode; } set { SearchMode = (int)value; } }


    public int InputValueFormat { get; protected set; }


    #region Authentication

    /// <summary>
    /// Gets the token sharepoint.
    /// </summary>
    /// <value>The token sharepoint.</value>
    [WFStoreProperty]
    public string TokenSharePoint { get; protected set; }

    /// <summary>
    /// Gets the token SPAutoLogon.
    /// </summary>
    /// <value>The token SPAutoLogon.</value>
    [WFStoreProperty]
    public string TokenSPAutoLogon { get; protected set; }


    /// <summary>
    /// Gets the login and password for the SharePoint.
    /// </summary>
    /// <value>The login pass SharePoint.</value>
    [WFStoreProperty]
    public string LoginPassSharePoint { get; protected set; }
    #endregion
    #endregion

    #region Construction

    public WordTextReplace(WordTextReplaceInput input)
      : base(input)
    {
      ItemUrl = input.ItemUrl;
      ReplacePattern = input.ReplacePattern;
      ReplaceText = input.ReplaceText;
      MatchCase = input.MatchCase;
      SearchMode = input.SearchMode;
      InputValueFormat = input.InputValueFormat;

    }
    #endregion

    #region Execution
    /// <summary>
    /// Bodies this instance.
    /// </summary>
    /// <returns></returns>
    protected override async Task<WordTextReplaceOutput> ActionBody()
    {
      ValidateArguments();

      using (SharePoint SP = GetSharePointContext(null))
      {


        File file = await SP.cnt.Web.GetFileByUrlAsyncCached(ItemUrl); 

        base.WriteToLog("File ServerRelativeUrl: " + file.ServerRelativeUrl);

        
        IFileDownloadInfo documentFile = await SP.DownloadFileByServerRelativeUrlAsync(file.ServerRelativeUrl);
        WriteToLog($"The source document file is downloaded. {documentFile.Content.Length} bytes in length.");
        {
          // The package is opened for editing, so it needs a writable, seekable copy of the
          // download. Close later saves the edits into this same stream.
          using (MemoryStream wordDocument = await documentFile.Content.ToMemoryStreamAsync())
          {

            using (WordprocessingDocument doc = WordprocessingDocument.Open(wordDocument, true))
            {
              // The pattern runs against XML markup text, not plain text, so it can also match
              // tags and attribute values.
              var cleanDocumentXml = CleanWordMl(cleanSmartTags(doc.MainDocumentPart.Document.Descendants<Run>().ToList()));
              // The count field lives on the instance, so it must be reset before each Replace
              // pass.
              count = 0;
              var result = Regex.Replace(cleanDocumentXml.ToString(), ReplacePattern, m =>
              {
                  ++count;
                  // In last mode, the full text is re-matched with the same options to get the
                  // total. For example, with 3 matches only the one where count reaches 3 is
                  // replaced.
                  return FindOccurrence == SearchModeEnum.all ? ReplaceText : (FindOccurrence == SearchModeEnum.first && count == 1) ? ReplaceText : FindOccurrence == SearchModeEnum.last && count == Regex.Matches(cleanDocumentXml.ToString(), ReplacePattern, IsMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase).Count ? ReplaceText : m.ToString();

              }
              , IsMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);

              XmlDocument xmlDoc = new XmlDocument();
              // With a null resolver, no external DTDs or entities are fetched while parsing.
              xmlDoc.XmlResolver = null;
              // The replacement text is inserted raw, so the result must still be well-formed XML
              // or LoadXml throws here.
              xmlDoc.LoadXml(result);
              doc.MainDocumentPart.Document.InnerXml = xmlDoc.InnerXml;
              // Closing writes the modified parts into wordDocument before it is uploaded.
              doc.Close();

              FileCreationInformation newFile = new FileCreationInformation()
              {
                Url = file.ServerRelativeUrl,
                Overwrite = true,
                ContentStream = new NoCloseStreamDecorator(wordDocument)
              };

              // The stream must be rewound before ExecuteQuery sends it, or the upload would start
              // at its end.
              wordDocument.Position = 0;

              SP.cnt.Web.RootFolder.Files.Add(newFile);
              SP.cnt.ExecuteQuery();
            }

          }
        }


     
      }
 
      return await Task.Run(() => { return new WordTextReplaceOutput() { Succeded = true }; });
    }

    /// <summary>
    /// Validates the arguments.
    /// </summary>
    /// <exception cref="HarePoint.Activities.Common.ParameterEmptyException">
    /// ItemUrl
    /// </exception>
    private void ValidateArguments()
    {
      // A blank or whitespace ItemUrl fails here, before any SharePoint call.
      if (string.IsNullOrWhiteSpace(ItemUrl))
        throw new ParameterEmptyException("ItemUrl");


    }

    private enum SearchModeEnum
    {
      all,
      first,
      last
    }

    /// <summary>
    /// Counts the matches visited so far in the current Replace pass; the evaluator lambda
    /// increments it.
    /// </summary>
    private int count;
    #endregion

  }

}
