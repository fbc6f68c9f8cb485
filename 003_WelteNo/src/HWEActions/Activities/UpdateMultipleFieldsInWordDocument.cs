/*
 * Fills named content controls of a Word document stored in SharePoint and saves the result over
 * the same file. The action downloads the file and turns InputValues into name=value lines: XML
 * input (beginning with "<?") is read element by element, anything else is read as INI-style
 * lines. It then edits the document in memory with the Open XML SDK and uploads the saved bytes
 * with overwrite. UpdateContentControl applies each line: it finds controls by alias, builds
 * either a plain-text run or HTML-derived elements, and rewrites the content differently for
 * inline, block and cell controls. A control that is missing or has no editable content raises an
 * exception, which ends the action.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using System.Xml.Linq;
using System.Xml;
using MetadataExtractor.Formats.Exif;
using WelteNo.Common;
using WelteNo.Common.Office;
using DocumentFormat.OpenXml.Office2010.Word;

namespace WelteNo
{
    /// <summary>
    /// Carries no values: the action signals success by returning an instance and failure by
    /// throwing.
    /// </summary>
    public class UpdateMultipleFieldsInWordDocumentOutput : WFActionOutput
    {
    }

    /// <summary>
    /// Workflow action that sets several content controls in one Word file in a single download,
    /// edit and upload round trip.
    /// </summary>
    [WFAction(ID = "{561D2CAF-103C-490F-83B6-EBF303F42D38}")]
    public class UpdateMultipleFieldsInWordDocument : DirectActionWF<UpdateMultipleFieldsInWordDocumentInput, UpdateMultipleFieldsInWordDocumentOutput>
    {
        public string ItemUrl { get; protected set; }
        public string InputValues { get; protected set; }
        public int InputValueFormat { get; protected set; }
        /// <summary>
        /// 1 makes UpdateContentControl stop after the first control whose alias matches. Any other
        /// value updates every matching control.
        /// </summary>
        public int SearchMode { get; set; }

        /// <summary>
        /// Set at the start of ActionBody and reused for the upload and by the HTML converter, so
        /// UpdateContentControl relies on ActionBody having run first.
        /// </summary>
        private SharePoint SP { get; set; }

        #region Input Parameters
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        #endregion

        /// <summary>
        /// Only copies the input. Checks for empty values happen later, in ValidateArguments, when
        /// the action runs.
        /// </summary>
        public UpdateMultipleFieldsInWordDocument(UpdateMultipleFieldsInWordDocumentInput input)
            : base(input)
        {
            ItemUrl = input.ItemUrl;
            InputValues = input.InputValues;
            InputValueFormat = input.InputValueFormat;
            SearchMode = input.SearchMode;
        }

        /// <summary>
        /// Runs in a fixed order: validate, connect, fetch the file reference, parse the input into
        /// lines, download, edit in memory, then upload. Content is applied line by line, so an
        /// exception on one line leaves the earlier edits only in memory, and nothing is uploaded.
        /// </summary>
        protected override async Task<UpdateMultipleFieldsInWordDocumentOutput> ActionBody()
        {
            string html, fieldName, fieldValue, delimiter;
            char[] delimiters;
            StringComparison comparison;
            List<string> lines = new List<string>();

            ValidateArguments();

            SP = EnsureSharePoint();
            var file = await SP.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
            // The first two non-blank characters choose the parser. For example, "<?xml
            // ...><fields>..." goes to GetLinesFromXML, while "Title=Report" goes to
            // GetLinesFromINI.
            delimiter = InputValues.Trim().Substring(0, 2);
            comparison = StringComparison.CurrentCultureIgnoreCase | StringComparison.InvariantCultureIgnoreCase;
            if (delimiter.Equals(@"<?", comparison))
            {
                lines = GetLinesFromXML(InputValues);
            }
            else
            {
                lines = GetLinesFromINI(InputValues);
            }

            IFileDownloadInfo downloadedFileInfo = await file.DownloadFile().ConfigureAwait(false);

            // The package is edited in place, so it is opened on a writable, seekable in-memory
            // copy rather than on the download stream.
            using (MemoryStream memStream = new MemoryStream())
            {
                downloadedFileInfo.Stream.CopyTo(memStream);

                // Disposing the editable document at the end of this using block writes the
                // changes back into memStream. The upload copy below must therefore come after
                // this block closes.
                using (WordprocessingDocument doc = WordprocessingDocument.Open(memStream, true))
                {
                    foreach (string currentLine in lines)
                    {
                        // An "@html(Name)" line starts an HTML block. Every line after it is taken
                        // as the HTML value of the control named Name.
                        if (currentLine.StartsWith("@html("))
                        {
                            html = currentLine;
                            // Drops the 6-character prefix and the final character. For example,
                            // "@html(Body)" has length 11, so Substring(6, 4) gives "Body".
                            fieldName = html.Substring(6, html.Length - 7);
                            fieldValue = "";

                            // IndexOf returns the first equal line, and all later lines are joined
                            // with newlines to form the HTML value.
                            for (int j = lines.IndexOf(html) + 1; j < lines.Count; j++)
                            {
                                fieldValue += lines[j] + Environment.NewLine;
                            }
                            if (string.IsNullOrWhiteSpace(fieldValue))
                            {
                                WriteToLog($"InputValues for content control with name '{fieldName}' is empty. No update is performed.");
                            }
                            else
                            {
                                UpdateContentControl(doc, fieldName, fieldValue, OfficeHelper.InputValueEnum.Html);
                            }
                            // The HTML block consumes the rest of the list, so no further
                            // name=value lines are processed after it. Lines before it have
                            // already been applied.
                            break;
                        }

                        delimiters = new char[] { '=' };
                        // Splitting into at most two parts keeps any later '=' in the value. For
                        // example, "Link=a=b" gives the name "Link" and the value "a=b".
                        fieldName = currentLine.Split(delimiters, 2)[0].Trim();
                        fieldValue = currentLine.Split(delimiters, 2)[1].Trim();

                        // A control named with an empty value is left untouched and does not count
                        // as an error.
                        if (string.IsNullOrWhiteSpace(fieldValue))
                        {
                            WriteToLog($"InputValues for content control with name '{fieldName}' is empty. No update is performed.");
                            continue;
                        }

                        OfficeHelper.InputValueEnum valueFormat;

                        switch (InputValueFormat)
                        {
                            case 0:
                                valueFormat= OfficeHelper.InputValueEnum.PlainText;
                                break;
                            case 1:
                                valueFormat = OfficeHelper.InputValueEnum.Html;
                                break;
                            default:
                                valueFormat = OfficeHelper.InputValueEnum.PlainText;
                                break;
                        }

                        // Exceptions from UpdateContentControl, such as a control that was not
                        // found, are not caught here and stop the action.
                        UpdateContentControl(doc, fieldName, fieldValue, valueFormat);
                    }
                    WriteToLog("Word save document");
                }


                // Copies the saved package bytes, from the start, into a fresh stream used only
                // for the upload.
                using (MemoryStream wordDocument = new MemoryStream())
                {
                    memStream.Position = 0;
                    memStream.CopyTo(wordDocument);
                    memStream.Close();
                    wordDocument.Flush();
                    wordDocument.Position = 0;
                    try
                    {

                        // ExecuteQuery is a blocking client call, so it is run on the thread pool
                        // and awaited.
                        await Task.Run(() =>
                        {
                            // Uses the server-relative URL of the downloaded file with Overwrite
                            // set, so the upload replaces that same file.
                            var fci = new FileCreationInformation()
                            {
                                Url = file.ServerRelativeUrl,
                                Overwrite = true,
                                ContentStream = new NoCloseStreamDecorator(wordDocument)
                            };
                            // Rewinds the stream right before the add, so the upload reads the
                            // whole document from its start.
                            wordDocument.Position = 0;
                            SP.Web.RootFolder.Files.Add(fci);
                            SP.cnt.ExecuteQuery();
                        }).ConfigureAwait(false);
                        WriteToLog("Document final save");
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged with its full text and then rethrown, so the
                        // workflow still sees the failure.
                        WriteToLog($"Exception explanations: '{ex}'");
                        throw;
                    }
                }

                return new UpdateMultipleFieldsInWordDocumentOutput();
            }
        }

        /// <summary>
        /// Values that are null, empty or only whitespace throw a ParameterEmptyException naming
        /// the parameter. InputValueFormat and SearchMode are not checked, because out-of-range
        /// values fall back to defaults elsewhere.
        /// </summary>
        void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemUrl)) throw new ParameterEmptyException("ItemUrl");
            if (string.IsNullOrWhiteSpace(InputValues)) throw new ParameterEmptyException("InputValues");
        }

        #region Helpers
        /// <summary>
        /// Turns each child element of the root into "attributeValue=innerXml". For example,
        /// &lt;field name="Title"&gt;Report&lt;/field&gt; under the root becomes "Title=Report".
        /// Inner markup is kept as written, so HTML stays as markup.
        /// </summary>
        List<string> GetLinesFromXML(string xml)
        {
            List<string> lines = new List<string>();

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external resources referenced by the input, such as DTDs, are
                // not fetched while parsing.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    // Only the first attribute is used for the name, whatever that attribute is
                    // called.
                    lines.Add(node.Attributes[0].Value + "=" + node.InnerXml);
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure is logged rather than thrown, and the lines gathered
                // so far are returned. With empty or partial input, ActionBody then updates fewer
                // controls or none.
                WriteToLog("Exception occured when parsing XML input");
                WriteToLog(ex);
            }

            return lines;
        }

        List<string> GetLinesFromINI(string ini)
        {
            List<string> strings = new List<string>();
            bool htmlBlock = false;
            // Splitting on each newline character separately, with empty entries removed, stops
            // CRLF input from producing blank lines. Blank lines inside an HTML block are dropped
            // as well.
            foreach (string line in ini.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrEmpty(line.Trim()))
                {
                    // htmlBlock is never reset, so one "@html(" header switches off syntax
                    // checking for the rest of the input.
                    if (line.Trim().StartsWith("@html("))
                    {
                        htmlBlock = true;
                    }
                    // IndexOf below 1 rejects lines with no '=' and lines starting with '=', such
                    // as "=value". This guarantees that ActionBody's split always yields a name
                    // part and a value part.
                    if (!htmlBlock && line.IndexOf('=') < 1)
                    {
                        WriteToLog($"Input line '{line}' had incorrect syntax and was skipped");
                    }
                    else
                    {
                        strings.Add(line.Trim());
                    }
                }
            }

            return strings;
        }



        /// <summary>
        /// Writes one value into every content control whose alias matches, or only the first match
        /// when SearchMode is 1. It throws if no control matches. It also throws when a match has
        /// no block, run or cell content element.
        /// </summary>
        void UpdateContentControl(
            WordprocessingDocument doc,
            string ContentControlName,
            string InputValue,
            OfficeHelper.InputValueEnum InputFormat)
        {
            bool updated = false;
            var preferFirst = (SearchMode == 1);

            // The controls are copied into a list first because their content is rewritten while
            // the loop runs.
            foreach (
                var element in
                    doc.ContentControls()
                        .OfType<SdtElement>()
                        .ToList())
            {
                // Only run-, block-, cell- and row-level structured document tags are considered,
                // and any other element is skipped.
                if (!(element is SdtRun
                    || element is SdtBlock
                    || element is SdtCell
                    || element is SdtRow))
                {
                    continue;
                }

                string fontName = null;

                var aliases = element.SdtProperties.Elements<SdtAlias>();
                // Matching uses the control's alias (its display title), compared
                // case-insensitively.
                if (aliases.FirstOrDefault(
                    a => (a as StringType).Val.Value.Equals(ContentControlName, StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    continue;
                }

                WriteToLog(
                    "Content control was found: {0}",
                    ContentControlName);
                updated = false;

                // Each flag is set when the control's properties hold that content-type element.
                // The flags decide both the format fallback and the checkbox handling.
                var isPlainText = (element.SdtProperties.Elements<SdtContentText>().Count() == 1);
                var isPicture = (element.SdtProperties.Elements<SdtContentPicture>().Count() == 1);
                var isComboBox = (element.SdtProperties.Elements<SdtContentComboBox>().Count() == 1);
                var isDropDownList = (element.SdtProperties.Elements<SdtContentDropDownList>().Count() == 1);
                var isCheckBox = element.SdtProperties.Elements<SdtContentCheckBox>().Any();
                

                // These control types can't hold formatted text, so HTML input is written as plain
                // text. The parameter is reassigned, so the change also applies to later matches
                // within this same call.
                if (InputFormat == OfficeHelper.InputValueEnum.Html
                    && (isPicture || isComboBox || isDropDownList || isPlainText || isCheckBox))
                {
                    WriteToLog("The specified content control can't contain formatted text and will be updated as plain text. Use Rich Text content control instead.");
                    InputFormat = OfficeHelper.InputValueEnum.PlainText;
                }

                if (isCheckBox)
                {
                    bool valueBool = false;
                    // TryParse accepts "true" or "false" in any case. Other text, such as "1" or
                    // "yes", leaves the box unchecked.
                    if (!bool.TryParse(InputValue, out valueBool))
                    {
                        valueBool = InputValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }

                    var sdtProperties = element.SdtProperties.Elements<SdtContentCheckBox>().First();

                    DocumentFormat.OpenXml.Office2010.Word.SdtContentCheckBox check = element.SdtProperties.Elements<DocumentFormat.OpenXml.Office2010.Word.SdtContentCheckBox>().First();

                    // with this line you can change checkbox state
                    sdtProperties.Checked = new DocumentFormat.OpenXml.Office2010.Word.Checked() { Val = valueBool ? DocumentFormat.OpenXml.Office2010.Word.OnOffValues.One : DocumentFormat.OpenXml.Office2010.Word.OnOffValues.Zero };

                    // When both state codes exist, the value shown is the symbol for the chosen
                    // state. Its font is kept in fontName so the plain-text run below draws it in
                    // that font.
                    if (check.CheckedState.Val.HasValue && check.UncheckedState.Val.HasValue)
                    {
                        string stateCode;

                        if (valueBool)
                        {
                            stateCode = check.CheckedState.Val;
                            fontName = check.CheckedState.Font.Value;
                        }
                        else
                        {
                            stateCode = check.UncheckedState.Val;
                            fontName = check.UncheckedState.Font.Value;
                        }

                        // The state code is read as hexadecimal and turned into one character. For
                        // example, "0041" becomes 65, which is "A".
                        InputValue = Convert.ToChar(Convert.ToInt32(stateCode, 16)).ToString();

                        WriteToLog($"Checkbox state code: 0x{stateCode}");

                    }
                    else
                    {
                        WriteToLog("Checkbox does not contain state codes.");
                    }
                }

                // Only SdtContentBlock, SdtContentRun and SdtContentCell are handled. A control
                // whose content element is none of these reaches the throw below, which ends the
                // action.
                var cc = element.Elements().Where(e =>
                    e is SdtContentBlock
                    || e is SdtContentRun
                    || e is SdtContentCell
                    ).FirstOrDefault();
                if (cc == null)
                {
                    WriteToLog("Cannot modify content control: " + ContentControlName);
                    throw new Exception("Cannot modify content control: " + ContentControlName);
                }

                OpenXmlElement[] newElements = null;
                switch (InputFormat)
                {
                    // Copies the formatting of the first existing run, so the new text keeps the
                    // control's look. The text goes into a single new run, and newlines in it are
                    // not turned into breaks.
                    case OfficeHelper.InputValueEnum.PlainText:
                        var r = cc.Descendants<Run>().FirstOrDefault();
                        RunProperties rProp = null;

                        if (r != null)
                        {
                            var p = r.Descendants<RunProperties>().FirstOrDefault();
                            if (p != null)
                            {
                                rProp = p.Clone() as RunProperties;
                            }
                        }

                        // For a checkbox, the symbol's font overrides the run's fonts, so the
                        // state character renders correctly.
                        if (rProp != null && !string.IsNullOrEmpty(fontName))                                  
                        {
                            rProp.RunFonts.Ascii = fontName;
                            rProp.RunFonts.EastAsia = fontName;
                            rProp.RunFonts.HighAnsi = fontName;
                            rProp.RunFonts.Hint = FontTypeHintValues.EastAsia;
                        }
                        
                        r = new Run();

                        if (rProp != null)
                        {
                            r.Append(rProp);
                        }

                        r.Append(new Text(InputValue));

                        newElements = new OpenXmlElement[] { r };
                        break;

                    // An empty conversion result becomes one empty paragraph, so the later steps
                    // always have at least one element to place.
                    case OfficeHelper.InputValueEnum.Html:
                        var paragraphs = HtmlToWordFactory.Create(SP, doc.MainDocumentPart).Parse(InputValue);
                        newElements = paragraphs.ToArray<OpenXmlElement>();
                        if (newElements.Length == 0)
                        {
                            newElements = new OpenXmlElement[] { new Paragraph() };
                        }
                        break;
                }

                // Only the direct Run children of the content element are removed. Other kinds of
                // direct children stay in place.
                cc.RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Run>();

                // An inline control can't hold paragraphs, so each paragraph is flattened: its
                // runs are moved into the control and a break run is placed between paragraphs.
                // For example, paragraphs "A" and "B" become run A, break, run B once the trailing
                // break is trimmed.
                if (cc is SdtContentRun)
                {
                    bool firstParagraph = false;
                    foreach (var newElement in newElements)
                    {
                        if (newElement is Paragraph)
                        {
                            if (!firstParagraph)
                            {
                                firstParagraph = true;
                                WriteToLog("Specified content control is inline control and cannot contain multiple paragraphs. All paragraph delimiters have been removed.");
                            }
                            // Each pass removes the paragraph's first child, so the loop ends once
                            // the paragraph is empty. Children that are not runs, such as
                            // paragraph properties, are discarded.
                            while (newElement.ChildElements.Count > 0)
                            {
                                var run = newElement.ChildElements[0];
                                run.Remove();
                                if (!(run is Run))
                                {
                                    continue;
                                }
                                cc.Append(run);
                            }
                            // A break run is added only if the last child is not already a run
                            // holding nothing but a Break, so empty paragraphs don't stack up
                            // breaks.
                            if (cc.LastChild != null
                                && (!(cc.LastChild is Run) || cc.LastChild.ChildElements.Count != 1 || !(cc.LastChild.LastChild is Break)))
                            {
                                cc.Append(new Run(new Break()));
                            }
                        }
                        else if (newElement is Run)
                        {
                            cc.Append(newElement);
                        }
                    }
                    // Removes trailing break-only runs, so the control does not end in an empty
                    // line.
                    while (cc.LastChild != null)
                    {
                        var lastChild = cc.LastChild;
                        if (lastChild is Run
                            && lastChild.ChildElements.Count == 1
                            && lastChild.FirstChild is Break)
                        {
                            lastChild.Remove();
                            continue;
                        }
                        break;
                    }
                }
                else if (cc is SdtContentBlock)
                {
                    // Keeps a copy of the first paragraph's properties, so a plain-text run placed
                    // in a new paragraph keeps the original paragraph formatting.
                    var paragraph = cc.Descendants<Paragraph>().FirstOrDefault();
                    ParagraphProperties pProp = null;
                    if (paragraph != null)
                    {
                        var p = paragraph.Descendants<ParagraphProperties>().FirstOrDefault();
                        if (p != null)
                        {
                            pProp = p.Clone() as ParagraphProperties;
                        }
                    }
                    cc.RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
                    foreach (var newElement in newElements)
                    {
                        if (newElement is Paragraph)
                        {
                            // HTML paragraphs are added as they are, apart from TrimParagraph
                            // dropping a trailing break run.
                            cc.Append(TrimParagraph(newElement as Paragraph));
                            continue;
                        }
                        else
                        {
                            var p = new Paragraph();
                            if (pProp != null)
                            {
                                p.Append(pProp);
                            }
                            p.Append(newElement);
                            cc.Append(p);
                        }
                    }
                    // Trailing paragraphs that contain only a single break run are removed. A
                    // paragraph that also has properties has two children and is kept.
                    while (cc.LastChild != null)
                    {
                        var lastChild = cc.LastChild;
                        if (lastChild is Paragraph
                            && lastChild.ChildElements.Count == 1
                            && lastChild.FirstChild is Run
                            && lastChild.FirstChild.ChildElements.Count == 1
                            && lastChild.FirstChild.FirstChild is Break)
                        {
                            lastChild.Remove();
                            continue;
                        }
                        break;
                    }
                }
                else if (cc is SdtContentCell)
                {
                    // For a cell control, content goes into the element that holds the cell's
                    // first paragraph, rather than directly into the content element.
                    var paragraph = cc.Descendants<Paragraph>().FirstOrDefault();
                    ParagraphProperties pProp = null;
                    if (paragraph != null)
                    {
                        var p = paragraph.Descendants<ParagraphProperties>().FirstOrDefault();
                        if (p != null)
                        {
                            pProp = p.Clone() as ParagraphProperties;
                        }
                    }
                    OpenXmlElement cell = paragraph.Parent;
                    cc.RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
                    // Clears the old paragraphs from that cell before the new ones are added, so
                    // the cell holds only the new value.
                    cell.RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();
                    foreach (var newElement in newElements)
                    {
                        if (newElement is Paragraph)
                        {
                            cell.Append(TrimParagraph(newElement as Paragraph));
                            continue;
                        }
                        else
                        {
                            var p = new Paragraph();
                            if (pProp != null)
                            {
                                p.Append(pProp);
                            }
                            p.Append(newElement);
                            cell.Append(p);
                        }
                    }
                    // Applies the same trailing-break cleanup as the block case, but to the cell.
                    while (cell.LastChild != null)
                    {
                        var lastChild = cell.LastChild;
                        if (lastChild is Paragraph
                            && lastChild.ChildElements.Count == 1
                            && lastChild.FirstChild is Run
                            && lastChild.FirstChild.ChildElements.Count == 1
                            && lastChild.FirstChild.FirstChild is Break)
                        {
                            lastChild.Remove();
                            continue;
                        }
                        break;
                    }
                }
                

                

                // Set only after a match has been fully rewritten, so the check after the loop
                // throws only when no alias matched.
                updated = true;

                if (preferFirst)
                {
                    break;
                }
            }

            if (!updated)
            {
                WriteToLog("Content control was not found in the document: " + ContentControlName);
                throw new Exception("Content control was not found in the document: " + ContentControlName);
            }
        }

        /// <summary>
        /// When a paragraph has more than one child and its last child is a run ending in a Break,
        /// the whole run is removed. A paragraph with a single child is left as it is, so this
        /// method never empties a paragraph.
        /// </summary>
        Paragraph TrimParagraph(Paragraph p)
        {
            if (p.LastChild == null)
            {
                return p;
            }
            if (p.ChildElements.Count > 1 && p.LastChild is Run
                && p.LastChild.LastChild != null && p.LastChild.LastChild is Break)
            {
                p.LastChild.Remove();
            }
            return p;
        }
        #endregion Helpers
    }
}
