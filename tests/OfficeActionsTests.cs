/*
 * Tests the Word, Excel, Office property, PDF and image actions on a document library that is
 * created once, on a fixed site, for the whole class. Helpers build each test document in memory
 * with the Open XML SDK, PdfSharp or System.Drawing and upload it with CSOM. Each action is then
 * run through Actions, with the site URL and user filled in by AtSite, and the result is
 * downloaded and inspected with the same libraries. Every Upload first awaits the shared library
 * creation, and uploads overwrite, so file names can be reused. Error cases compare the exact
 * message that Refused returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common.HWE2013;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;
using Ap = DocumentFormat.OpenXml.ExtendedProperties;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using S = DocumentFormat.OpenXml.Spreadsheet;
using V = DocumentFormat.OpenXml.Vml;

namespace FenmeBex.Tests
{
    /// <summary>
    /// The Word, Excel, Office document, PDF and image actions, on documents the tests make with the same packages
    /// and put into a library of the workflow's site.
    /// </summary>
    public class OfficeActionsTests
    {
        /// <summary>
        /// The site URL, sent as TargetUrl with every action and used for the CSOM calls.
        /// </summary>
        private const string Site = "http://office.test/sites/office";
        /// <summary>
        /// Server-relative path of the library that LibraryCreated makes under Site.
        /// </summary>
        private const string Library = "/sites/office/Docs";
        /// <summary>
        /// Lazy runs the CreateList call a single time for all tests in the class; each Upload
        /// awaits the same task and checks its result.
        /// </summary>
        private static readonly Lazy<Task<JObject>> LibraryCreated = new Lazy<Task<JObject>>(() =>
            Actions.Run("CreateList", AtSite(new { Title = "Docs", TemplateName = "Document Library", SiteUrl = Site })));

        /// <summary>
        /// The action's fields for this site, run by this file's user.
        /// </summary>
        private static JObject AtSite(object fields)
        {
            // The anonymous object's properties become the action's JSON fields, and TargetUrl is
            // then added or replaced with Site.
            var body = JObject.FromObject(fields);
            body["TargetUrl"] = Site;
            // Sets the user the action runs as. It is assigned each time a body is built, before
            // the action call that uses it, and the sign-in token in the refusal test carries the
            // same value.
            ActionRequestContext.UserId = "i:0#.w|contoso\\office";
            return body;
        }

        private static Task<JObject> Ok(string className, object fields)
        {
            return Actions.Ok(className, AtSite(fields));
        }

        private static Task<string> Refused(string className, object fields, Guid? instance = null)
        {
            // Returns the error text of a failing action; instance is passed when an earlier
            // sign-in is needed, as for ConvertWordDocument.
            return Actions.Fails(className, AtSite(fields), instance);
        }

        private static async Task<string> Upload(string name, byte[] content)
        {
            // Stops the test early if the shared CreateList call did not succeed, reading its
            // result under the key Succeded.
            Assert.True((bool)(await LibraryCreated.Value)["Succeded"]);
            using (var context = new ClientContext(Site))
            {
                // Overwrite lets a name uploaded by an earlier run or test be replaced.
                context.Web.GetFolderByServerRelativeUrl(Library).Files.Add(new FileCreationInformation { Url = name, Content = content, Overwrite = true });
                context.ExecuteQuery();
            }
            // Returns the server-relative path; several tests pass Site + "/Docs/" + name instead,
            // which is the absolute form of the same file.
            return Library + "/" + name;
        }

        private static byte[] Docx(Action<MainDocumentPart> build)
        {
            using (var stream = new MemoryStream())
            {
                // The package is written into the stream when the document is disposed, so ToArray
                // runs only after this inner using has ended.
                using (var document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                {
                    build(document.AddMainDocumentPart());
                }
                return stream.ToArray();
            }
        }

        private static byte[] Docx(params OpenXmlElement[] body)
        {
            // Wraps the elements in a body and appends an empty SectionProperties as its last
            // child.
            return Docx(main => main.Document = new Document(new Body(body.Concat(new[] { new SectionProperties() }))));
        }

        private static Paragraph P(string text)
        {
            // Preserve keeps leading and trailing spaces of the text in the saved XML.
            return new Paragraph(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        private static SdtBlock ContentControl(string name, string text)
        {
            // A block content control whose alias is the name the actions look up, holding one
            // paragraph of text.
            return new SdtBlock(new SdtProperties(new SdtAlias { Val = name }), new SdtContentBlock(P(text)));
        }

        private static T ReadDocx<T>(string url, Func<WordprocessingDocument, T> read)
        {
            // Opens the downloaded bytes read-only; read runs while the document is open, so it
            // must copy out anything it returns.
            using (var document = WordprocessingDocument.Open(new MemoryStream(Actions.SiteFile(url, Site)), false))
            {
                return read(document);
            }
        }

        private static byte[] Xlsx(string a1)
        {
            using (var stream = new MemoryStream())
            {
                // As with Docx, the workbook bytes are complete only after the SpreadsheetDocument
                // has been disposed.
                using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                {
                    var workbook = document.AddWorkbookPart();
                    workbook.Workbook = new S.Workbook();
                    var sheet = workbook.AddNewPart<WorksheetPart>();
                    // One worksheet whose only cell is A1 in row 1; the cell holds the text
                    // directly in its value, typed as String.
                    sheet.Worksheet = new S.Worksheet(new S.SheetData(new S.Row(new S.Cell { CellReference = "A1", DataType = S.CellValues.String, CellValue = new S.CellValue(a1) }) { RowIndex = 1 }));
                    // The sheet is registered under the name Data with the part's relationship id.
                    workbook.Workbook.AppendChild(new S.Sheets(new S.Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Data" }));
                }
                return stream.ToArray();
            }
        }

        private static byte[] Pdf(int pages)
        {
            using (var stream = new MemoryStream())
            {
                // Blank pages; the position checks below rely on them measuring 595 by 842 points.
                var document = new PdfDocument();
                for (var i = 0; i < pages; i++)
                    document.AddPage();
                // false leaves the MemoryStream open, so ToArray can still read it.
                document.Save(stream, false);
                return stream.ToArray();
            }
        }

        private static PdfDocument ReadPdf(string url)
        {
            // Import mode opens the downloaded copy for counting pages and reading page content.
            return PdfReader.Open(new MemoryStream(Actions.SiteFile(url, Site)), PdfDocumentOpenMode.Import);
        }

        private static byte[] Png(int width, int height)
        {
            // An empty bitmap of the given size; only its dimensions matter to the tests.
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        #region Word

        [Fact]
        public async Task WordTextReplaceReplacesAllFirstOrLastMatch()
        {
            // Expected text for SearchMode 0, 1 and 2: every match replaced, only the first, only
            // the last.
            var expected = new[] { "dog dog dog", "dog cat cat", "cat cat dog" };
            for (var mode = 0; mode < 3; mode++)
            {
                // The word is split across two runs, "ca" and "t cat cat", so the first match
                // crosses a run boundary; each mode gets its own file.
                var url = await Upload("replace" + mode + ".docx", Docx(new Paragraph(new Run(new Text("ca")), new Run(new Text("t cat cat") { Space = SpaceProcessingModeValues.Preserve }))));
                // Here the item is named by its absolute URL, while ReadDocx uses the
                // server-relative one.
                await Ok("WordTextReplace", new { ItemUrl = Site + "/Docs/replace" + mode + ".docx", ReplacePattern = "cat", ReplaceText = "dog", SearchMode = mode });
                Assert.Equal(expected[mode], ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));
            }
        }

        [Fact]
        public async Task WordTextReplaceIgnoresCaseUnlessMatchCase()
        {
            var url = await Upload("case.docx", Docx(P("Cat cat")));
            // With MatchCase 1 the upper-case pattern matches neither word, so the text stays
            // unchanged.
            await Ok("WordTextReplace", new { ItemUrl = url, ReplacePattern = "CAT", ReplaceText = "dog", MatchCase = 1 });
            Assert.Equal("Cat cat", ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));
            // Without MatchCase the same pattern replaces both words.
            await Ok("WordTextReplace", new { ItemUrl = url, ReplacePattern = "CAT", ReplaceText = "dog" });
            Assert.Equal("dog dog", ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));
        }

        [Fact]
        public async Task WordFindTextFindsThePattern()
        {
            var url = await Upload("find.docx", Docx(P("Hello World")));
            // Result is 1 when the pattern is found and 0 when it is not; case is ignored while
            // MatchCase is 0.
            Assert.Equal(1, (int)(await Ok("WordFindText", new { ItemUrl = url, Pattern = "World", MatchCase = 0 }))["Result"]);
            Assert.Equal(1, (int)(await Ok("WordFindText", new { ItemUrl = url, Pattern = "world", MatchCase = 0 }))["Result"]);
            Assert.Equal(0, (int)(await Ok("WordFindText", new { ItemUrl = url, Pattern = "world", MatchCase = 1 }))["Result"]);
        }

        [Fact]
        public async Task WordHyperlinkReplaceChangesTheLinkAndItsText()
        {
            var url = await Upload("links.docx", Docx(main =>
            {
                // An external hyperlink relationship, which the Hyperlink element references by
                // Id.
                var link = main.AddHyperlinkRelationship(new Uri("http://old.example/page"), true);
                main.Document = new Document(new Body(new Paragraph(new Hyperlink(new Run(new Text("old page") { Space = SpaceProcessingModeValues.Preserve })) { Id = link.Id })));
            }));
            // ApplyTo 2 changes both the displayed text and the link address in one call.
            await Ok("WordHyperlinkReplace", new { ItemUrl = url, ReplacePattern = "old", ReplaceText = "new", ApplyTo = 2 });
            ReadDocx(url, d =>
            {
                var link = d.MainDocumentPart.Document.Descendants<Hyperlink>().Single();
                Assert.Equal("new page", link.InnerText);
                // The relationship keeps the hyperlink's Id while its URI now reads new.example;
                // returning the Single result gives the lambda the value ReadDocx needs.
                return Assert.Single(d.MainDocumentPart.HyperlinkRelationships, r => r.Id == link.Id && r.Uri.OriginalString == "http://new.example/page");
            });
        }

        [Fact]
        public async Task WordRevisionAcceptHidesFormattingRevisions()
        {
            var url = await Upload("revisions.docx", Docx(main =>
            {
                main.Document = new Document(new Body(P("Text")));
                // A settings part whose revision view shows formatting revisions.
                main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new RevisionView { Formatting = true });
            }));
            await Ok("WordRevisionAccept", new { Url = url });
            // Accepting revisions turns that view flag off.
            Assert.False(ReadDocx(url, d => d.MainDocumentPart.DocumentSettingsPart.Settings.GetFirstChild<RevisionView>().Formatting.Value));
        }

        [Fact]
        public async Task WordRevisionAcceptAcceptsInsertionsAndDeletions()
        {
            // Accepting keeps "new ", drops "old " and leaves no revision wrapper, which gives
            // "new text".
            var url = await Upload("tracked.docx", Docx(new Paragraph(
                new InsertedRun(new Run(new Text("new ") { Space = SpaceProcessingModeValues.Preserve })) { Id = "1", Author = "bob" },
                new DeletedRun(new Run(new DeletedText("old ") { Space = SpaceProcessingModeValues.Preserve })) { Id = "2", Author = "bob" },
                new Run(new Text("text")))));
            await Ok("WordRevisionAccept", new { Url = url });
            Assert.Equal("new text", ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));
            Assert.Empty(ReadDocx(url, d => d.MainDocumentPart.Document.Body.Descendants().Where(e => e is InsertedRun || e is DeletedRun).ToList()));
        }

        [Fact]
        public async Task ReadWordDocumentReadsAContentControl()
        {
            var url = await Upload("read.docx", Docx(P("Intro"), ContentControl("Customer", "Contoso")));
            // The lookup name is lower case while the alias is capitalised, so content controls
            // are matched ignoring case.
            Assert.Equal("Contoso", (string)(await Ok("ReadWordDocument", new { ItemUrl = url, ContentControlName = "customer" }))["OutputValue"]);
        }

        [Fact]
        public async Task ReadWordDocumentToTextReadsTheParagraphs()
        {
            var url = await Upload("text.docx", Docx(P("Hello"), P("World")));
            var text = (string)(await Ok("ReadWordDocumentToText", new { ItemUrl = url }))["OutputValue"];
            // Each paragraph is preceded by a newline, so the output starts with one.
            Assert.Equal(Environment.NewLine + "Hello" + Environment.NewLine + "World", text);
        }

        [Fact]
        public async Task UpdateMultipleFieldsInWordDocumentWritesItsContentControls()
        {
            var url = await Upload("fields.docx", Docx(ContentControl("Customer", "Contoso")));
            // InputValues in Name=value form sets the control's text.
            await Ok("UpdateMultipleFieldsInWordDocument", new { ItemUrl = url, InputValues = "Customer=Fabrikam" });
            Assert.Equal("Fabrikam", ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));
            // A name with no matching control makes the action fail with this message.
            Assert.Equal("Content control was not found in the document: Supplier",
                await Refused("UpdateMultipleFieldsInWordDocument", new { ItemUrl = url, InputValues = "Supplier=Fabrikam" }));
        }

        [Fact]
        public async Task UpdateMultipleFieldsInWordDocumentTakesXmlAndHtmlInput()
        {
            var url = await Upload("fieldsxml.docx", Docx(ContentControl("Customer", "Contoso")));
            // The same update, given as an XML Fields document.
            await Ok("UpdateMultipleFieldsInWordDocument", new { ItemUrl = url, InputValues = "<?xml version=\"1.0\"?><Fields><Field Name=\"Customer\">Northwind</Field></Fields>" });
            Assert.Equal("Northwind", ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));
            // The @html(Name) form takes the HTML on the following lines and writes its text into
            // the control.
            await Ok("UpdateMultipleFieldsInWordDocument", new { ItemUrl = url, InputValues = "@html(Customer)\n<p>Litware</p>" });
            Assert.Equal("Litware", ReadDocx(url, d => d.MainDocumentPart.Document.Body.InnerText));

            var twice = await Upload("fieldstwice.docx", Docx(ContentControl("Customer", "A"), ContentControl("Customer", "B")));
            // With SearchMode 1 and two controls of the same name, only the first is rewritten, so
            // the body reads the new value followed by B.
            await Ok("UpdateMultipleFieldsInWordDocument", new { ItemUrl = twice, InputValues = "Customer=Fabrikam", SearchMode = 1 });
            Assert.Equal("FabrikamB", ReadDocx(twice, d => d.MainDocumentPart.Document.Body.InnerText));
        }

        [Fact]
        public async Task UpdatePictureInWordDocumentReplacesThePicture()
        {
            var picture = Png(8, 8);
            var url = await Upload("picture.docx", Docx(main =>
            {
                // A 2x2 PNG in an image part, shown through a VML image inside a picture content
                // control named Logo.
                var image = main.AddImagePart(ImagePartType.Png);
                image.FeedData(new MemoryStream(Png(2, 2)));
                var control = new SdtRun(new SdtProperties(new SdtAlias { Val = "Logo" }, new SdtContentPicture()),
                    new SdtContentRun(new Run(new Picture(new V.Shape(new V.ImageData { RelationshipId = main.GetIdOfPart(image) })))));
                main.Document = new Document(new Body(new Paragraph(control)));
            }));
            var pictureUrl = await Upload("logo.png", picture);
            // Url names the replacement image in the library.
            await Ok("UpdatePictureInWordDocument", new { ItemUrl = url, Url = pictureUrl, ContentControlName = "Logo" });
            // The document still has a single image part, which now holds exactly the 8x8 PNG
            // bytes, so the picture was replaced rather than added.
            Assert.Equal(picture, ReadDocx(url, d =>
            {
                var copy = new MemoryStream();
                d.MainDocumentPart.ImageParts.Single().GetStream().CopyTo(copy);
                return copy.ToArray();
            }));
        }

        [Fact]
        public async Task AddWatermarkWordDocumentPutsTheImageIntoAHeader()
        {
            var url = await Upload("watermark.docx", Docx(P("Body")));
            var image = await Upload("watermark.png", Png(4, 4));
            var result = await Ok("AddWatermarkWordDocument", new { ItemUrl = url, ImageUrl = image });
            // The action returns the item URL it was given.
            Assert.Equal(url, (string)result["ItemUrl"]);
            // The body's only header reference leads to a header part that holds one image.
            Assert.Equal(1, ReadDocx(url, d => ((HeaderPart)d.MainDocumentPart.GetPartById(d.MainDocumentPart.Document.Body.Descendants<HeaderReference>().Single().Id)).ImageParts.Count()));
        }

        [Fact]
        public async Task AddWatermarkWordDocumentKeepsTheDocumentsHeader()
        {
            var url = await Upload("watermark3.docx", Docx(main =>
            {
                var header = main.AddNewPart<HeaderPart>();
                header.Header = new Header(P("Contoso Ltd"));
                // A default header that references the existing header part, next to an A4 page
                // size given in twentieths of a point (11906 by 16838).
                main.Document = new Document(new Body(P("Body"), new SectionProperties(new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(header) }, new PageSize { Width = 11906U, Height = 16838U })));
            }));
            var image = await Upload("watermark3.png", Png(4, 4));
            await Ok("AddWatermarkWordDocument", new { ItemUrl = url, ImageUrl = image });
            ReadDocx(url, d =>
            {
                // There is still one header reference: the watermark goes into the existing
                // header, and that header's text is kept.
                var reference = Assert.Single(d.MainDocumentPart.Document.Body.Descendants<HeaderReference>());
                var header = (HeaderPart)d.MainDocumentPart.GetPartById(reference.Id);
                Assert.Equal("Contoso Ltd", header.Header.InnerText);
                return Assert.Single(header.ImageParts);
            });
        }

        [Fact]
        public async Task AddSignatureImageSignsTheChosenPages()
        {
            // The page break splits the body into two pages.
            var url = await Upload("contract.docx", Docx(P("Page one"), new Paragraph(new Run(new Break { Type = BreakValues.Page })), P("Page two")));
            await Upload("signature.png", Png(10, 5));
            // StartPage 2 adds a single anchored image, on the second page.
            await Ok("AddSignatureImage", new { DocumentUrl = url, ImageUrl = Site + "/Docs/signature.png", ImagePosition = 8, Scale = 100, StartPage = 2 });
            Assert.Equal(1, ReadDocx(url, d => d.MainDocumentPart.Document.Descendants<DW.Anchor>().Count()));
            // Without StartPage the image goes on both pages, which makes three anchors together
            // with the first call's one.
            await Ok("AddSignatureImage", new { DocumentUrl = url, ImageUrl = Site + "/Docs/signature.png", ImagePosition = 0, Scale = 50 });
            Assert.Equal(3, ReadDocx(url, d => d.MainDocumentPart.Document.Descendants<DW.Anchor>().Count()));
        }

        [Fact]
        public async Task GetWordDocumentPageCountReadsThePagesProperty()
        {
            var url = await Upload("pages.docx", Docx(main =>
            {
                main.Document = new Document(new Body(P("Text")));
                ((WordprocessingDocument)main.OpenXmlPackage).AddExtendedFilePropertiesPart().Properties = new Ap.Properties(new Ap.Pages("3"));
            }));
            // The extended properties say 3 pages while the body holds a single line, so the
            // action reads the property rather than counting pages.
            Assert.Equal(3, (int)(await Ok("GetWordDocumentPageCount", new { ItemUrl = url }))["OutputVariable"]);
        }

        [Fact]
        public async Task DocumentsOfAnotherKindAreRefused()
        {
            var text = await Upload("note.txt", System.Text.Encoding.UTF8.GetBytes("Hello"));
            // The Word replace action must refuse a text file; its message is not checked here.
            await Refused("WordTextReplace", new { ItemUrl = Site + "/Docs/note.txt", ReplacePattern = "Hello", ReplaceText = "Bye" });
            Assert.Equal("Error: The document format is not supported. Use a Word document (.docx).", await Refused("GetWordDocumentPageCount", new { ItemUrl = text }));
            Assert.StartsWith("The file is not an image", await Refused("GetXmpProperty", new { FileUrl = Site + "/Docs/note.txt", MetadataSchema = "http://ns.example.com/photo/1.0/Place" }));

            // The sign-in token is Base64-encoded JSON whose Subject is the same user that AtSite
            // sets.
            var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Subject = "i:0#.w|contoso\\office" })));
            // ConvertWordDocument runs under the instance that this SPAccess sign-in returns.
            var instance = await Actions.SignIn(ContainerType.SPAccess, token, 0);
            Assert.Equal("The file format '.txt' is not supported.",
                await Refused("ConvertWordDocument", new { Url = Site + "/Docs/note.txt", OutputFileFormat = "pdf", FolderUrl = Site + "/Docs" }, instance));
        }

        [Fact]
        public async Task TheConversionClientCallsTheFarmServiceByItsMethodPaths()
        {
            // A loopback server on a free port stands in for the farm service.
            var url = "http://127.0.0.1:" + Actions.FreePort() + "/";
            var job = Guid.NewGuid();
            using (var server = new System.Net.HttpListener { Prefixes = { url } })
            {
                server.Start();
                // Serves exactly one request: it answers with a JSON object carrying the job Guid
                // and reports the raw URL that was requested.
                var served = Task.Run(async () =>
                {
                    var request = await server.GetContextAsync();
                    var answer = System.Text.Encoding.UTF8.GetBytes("{\"StartConversionJobResult\":\"" + job + "\"}");
                    request.Response.OutputStream.Write(answer, 0, answer.Length);
                    request.Response.Close();
                    return request.Request.RawUrl;
                });
                // The client is built from the site URL and a token; the method path must be
                // appended below the site.
                var client = new WelteNo.Common.OnPremise.Client(new Uri(url + "sites/demo"), "token");
                // The Guid parsed from StartConversionJobResult is the job the listener sent.
                Assert.Equal(job, await client.StartConversionJob(new WelteNo.Common.DocumentConversion.StartConversionSettings()));
                // The request went to the ConversionJob path below the site's _vti_bin folder.
                Assert.Equal("/sites/demo/_vti_bin/HWE2013/sharepoint.svc/ConversionJob", await served);
            }
        }

        #endregion

        #region Office documents

        [Fact]
        public async Task ExcelSetCellThenGetCellRoundTripsAValue()
        {
            var url = await Upload("book.xlsx", Xlsx("Total"));
            // Sheet Data has no row 3 yet, so setting C3 must create it.
            await Ok("ExcelSetCell", new { ItemUrl = url, SheetName = "Data", CellName = "C3", Variable = "42" });
            Assert.Equal("42", (string)(await Ok("ExcelGetCell", new { ItemUrl = url, SheetName = "Data", CellName = "C3" }))["OutputVariable"]);
            // A1, written by Xlsx, can still be read after the set.
            Assert.Equal("Total", (string)(await Ok("ExcelGetCell", new { ItemUrl = url, SheetName = "Data", CellName = "A1" }))["OutputVariable"]);
        }

        [Fact]
        public async Task CellsAreAddressedByColumnLettersAndRowNumber()
        {
            var url = await Upload("cells.xlsx", Xlsx("first"));
            // A lower-case sheet name and a lower-case cell address still match Data and AB12.
            await Ok("ExcelSetCell", new { ItemUrl = url, SheetName = "data", CellName = "ab12", Variable = "far" });
            await Ok("ExcelSetCell", new { ItemUrl = url, SheetName = "Data", CellName = "B2", Variable = "near" });
            // Each entry is address:expected; Z9 was never written and reads as an empty string.
            foreach (var cell in new[] { "A1:first", "B2:near", "AB12:far", "Z9:" })
                Assert.Equal(cell.Split(':')[1], (string)(await Ok("ExcelGetCell", new { ItemUrl = url, SheetName = "Data", CellName = cell.Split(':')[0] }))["OutputVariable"]);
            // Letters must come before digits, so 2B is rejected.
            Assert.Equal("'2B' is not a cell address such as A1.", await Refused("ExcelGetCell", new { ItemUrl = url, SheetName = "Data", CellName = "2B" }));
            // A missing sheet is reported by its name in the message.
            Assert.Equal("Error: Worksheet, referred in Sums could not be found", await Refused("ExcelSetCell", new { ItemUrl = url, SheetName = "Sums", CellName = "A1", Variable = "x" }));
        }

        [Fact]
        public async Task OfficeDocumentPropertyIsSetAndRead()
        {
            // Starts with the core Title Old and a Company value in the extended properties part.
            var url = await Upload("properties.docx", Docx(main =>
            {
                main.Document = new Document(new Body(P("Text")));
                ((WordprocessingDocument)main.OpenXmlPackage).PackageProperties.Title = "Old";
                ((WordprocessingDocument)main.OpenXmlPackage).AddExtendedFilePropertiesPart().Properties = new Ap.Properties(new Ap.Company("Contoso"));
            }));
            // Property names are matched ignoring case: title sets Title.
            await Ok("SetOfficeDocumentProperty", new { ItemUrl = url, PropertyId = "title", Value = "Plan 2025" });
            Assert.Equal("Plan 2025", (string)(await Ok("GetOfficeDocumentProperty", new { ItemUrl = url, PropertyId = "Title" }))["OutputVariable"]);
            // Company is read from the extended properties part.
            Assert.Equal("Contoso", (string)(await Ok("GetOfficeDocumentProperty", new { ItemUrl = url, PropertyId = "Company" }))["OutputVariable"]);
            var bare = await Upload("bare.docx", Docx(P("Text")));
            // bare.docx has no property values set; setting Subject still works and reads back.
            await Ok("SetOfficeDocumentProperty", new { ItemUrl = bare, PropertyId = "Subject", Value = "Budget" });
            Assert.Equal("Budget", (string)(await Ok("GetOfficeDocumentProperty", new { ItemUrl = bare, PropertyId = "subject" }))["OutputVariable"]);
            // An unknown property fails with a message naming it and the file URL.
            Assert.Equal("Error: Property Colour could not be found in file " + url + ".", await Refused("SetOfficeDocumentProperty", new { ItemUrl = url, PropertyId = "Colour", Value = "red" }));
        }

        #endregion

        #region PDF

        [Fact]
        public async Task MergePdfJoinsThePagesOfBoth()
        {
            var first = await Upload("first.pdf", Pdf(2));
            var second = await Upload("second.pdf", Pdf(1));
            // InputFiles is an object whose property values are the files to join, here of two and
            // one pages, which gives 3.
            await Ok("MergePdf", new { InputFiles = new { a = first, b = second }, OutputFile = Library + "/merged.pdf" });
            Assert.Equal(3, ReadPdf(Library + "/merged.pdf").PageCount);
        }

        [Fact]
        public async Task MergePdfKeepsBookmarksWithoutAPage()
        {
            var marked = new PdfDocument();
            var page = marked.AddPage();
            // A bookmark with a child, both pointing at the page, plus a top-level bookmark with
            // no page at all.
            var chapter = marked.Outlines.Add("Chapter", page);
            chapter.Outlines.Add("Section", page);
            marked.Outlines.Add(new PdfOutline { Title = "Heading" });
            var content = new MemoryStream();
            marked.Save(content, false);
            var first = await Upload("marked.pdf", content.ToArray());
            // The pageless bookmark must not stop the merge: 1 + 1 pages come out.
            await Ok("MergePdf", new { InputFiles = new { a = first, b = await Upload("plain.pdf", Pdf(1)) }, OutputFile = Library + "/merged2.pdf" });
            Assert.Equal(2, ReadPdf(Library + "/merged2.pdf").PageCount);
        }

        [Fact]
        public async Task AddTextWatermarkWritesRotatedTextBehindThePage()
        {
            var draft = new PdfDocument();
            // Each page gets a gray square, drawn with the re operator, so the layer order can be
            // checked.
            for (var i = 0; i < 2; i++)
                using (var graphics = XGraphics.FromPdfPage(draft.AddPage()))
                    graphics.DrawRectangle(XBrushes.Gray, 0, 0, 10, 10);
            var content = new MemoryStream();
            draft.Save(content, false);
            var url = await Upload("draft.pdf", content.ToArray());
            // Layer 1 puts the text behind the page content; Rotation 45 is checked through the
            // transformation matrix.
            await Ok("AddTextWatermark", new { DocumentUrl = url, WatermarkText = "DRAFT", FontFamily = "DejaVu Sans", FontSize = 40, FontColor = "#FF0000", Position = 5, Opacity = 50, Layer = 1, Rotation = 45 });
            var document = ReadPdf(url);
            Assert.Equal(2, document.PageCount);
            Assert.All(document.Pages.Cast<PdfPage>(), page =>
            {
                var names = Operators(page).Select(o => o.Name).ToList();
                // Tj must be present and come no later than the first re, meaning the text is
                // painted before the square.
                Assert.InRange(names.IndexOf("Tj"), 0, names.IndexOf("re"));
                // A cm whose second number has magnitude sqrt(0.5), about 0.7071, the sine of 45
                // degrees, shows the rotation.
                Assert.Contains(Operators(page), o => o.Name == "cm" && Math.Abs(Math.Abs(Numbers(o)[1]) - Math.Sqrt(0.5)) < 0.001);
            });
        }

        [Fact]
        public async Task AddPdfLetterheadDrawsOnThePagesOfItsRange()
        {
            var letterhead = await Upload("letterhead.pdf", Pdf(1));
            var url = await Upload("letter.pdf", Pdf(4));
            // From page 2 to 4, every second page: pages 2 and 4, counted from 1.
            await Ok("AddPdfLetterhead", new { LetterheadUrl = letterhead, PdfFileUrl = url, StartPage = 2, EndPage = 4, IntervalPage = 2 });
            // A page carries the letterhead when its content draws an XObject with Do.
            var drawn = ReadPdf(url).Pages.Cast<PdfPage>().Select(page => Operators(page).Any(o => o.Name == "Do")).ToArray();
            Assert.Equal(new[] { false, true, false, true }, drawn);
        }

        [Fact]
        public async Task AddPdfLetterheadTakesItsPositionAndScale()
        {
            var letterhead = await Upload("letterhead2.pdf", Pdf(1));
            var url = await Upload("letter2.pdf", Pdf(1));
            // Position 7 at 50 percent scale.
            await Ok("AddPdfLetterhead", new { LetterheadUrl = letterhead, PdfFileUrl = url, Position = 7, Scale = 50 });
            var box = ImageBox(ReadPdf(url).Pages[0]);
            // a page form's unit is a point: at half scale, its bottom right corner on the page's
            Assert.Equal(new double[] { 595 - 595 / 2.0, 0, 595 - 595 / 2.0 + 0.5, 0.5 }, box.Select(c => Math.Round(c, 2)));
        }

        [Fact]
        public async Task AddImageWatermarkPlacesTheImageAtItsPosition()
        {
            // A 100 by 50 image, checked at positions 0 and 7 with the same scale.
            var image = await Upload("stamp.png", Png(100, 50));
            var corners = new Dictionary<int, double[]>();
            foreach (var position in new[] { 0, 7 })
            {
                var url = await Upload("stamp" + position + ".pdf", Pdf(1));
                await Ok("AddImageWatermark", new { DocumentUrl = url, ImageFileUrl = Site + "/Docs/stamp.png", Position = position, Scale = 100 });
                corners[position] = ImageBox(ReadPdf(url).Pages[0]);
            }
            // Position 0 puts the image at the top left: x from 0 to 100 and y from 792 to 842,
            // measured from the bottom.
            Assert.Equal(new double[] { 0, 842 - 50, 100, 842 }, corners[0].Select(c => Math.Round(c, 1)));
            // Position 7 puts it at the bottom right: x from 495 to 595 and y from 0 to 50.
            Assert.Equal(new double[] { 595 - 100, 0, 595, 50 }, corners[7].Select(c => Math.Round(c, 1)));
            var absolute = await Upload("stamp9.pdf", Pdf(1));
            await Ok("AddImageWatermark", new { DocumentUrl = absolute, ImageFileUrl = Site + "/Docs/stamp.png", Position = 9, XCoordinate = 300, YCoordinate = 400, Scale = 100 });
            // Position 9 centres the image on the coordinates, measured from the top left. x 300 ±
            // 50 gives 250 to 350, and y 400 ± 25 from the top gives 417 to 467 from the bottom.
            Assert.Equal(new double[] { 250, 842 - 425, 350, 842 - 375 }, ImageBox(ReadPdf(absolute).Pages[0]).Select(c => Math.Round(c, 1)));
        }

        private static List<COperator> Operators(PdfPage page)
        {
            // Parses the page's content streams and keeps only the operators, each with its
            // operands.
            return ContentReader.ReadContent(page).OfType<COperator>().ToList();
        }

        private static double[] Numbers(COperator op)
        {
            // Operands are expected to be integers or reals; any other kind fails the cast.
            return op.Operands.Cast<CObject>().Select(o => o is CInteger ? ((CInteger)o).Value : ((CReal)o).Value).ToArray();
        }

        /// <summary>
        /// Where the page's image lies, in PDF points from the bottom left: left, bottom, right, top.
        /// </summary>
        private static double[] ImageBox(PdfPage page)
        {
            // The current transformation matrix as a b c d e f, starting at identity.
            var matrix = new[] { 1.0, 0, 0, 1, 0, 0 };
            var saved = new Stack<double[]>();
            foreach (var op in Operators(page))
            {
                // q saves and Q restores the matrix, mirroring the graphics state stack, so
                // transforms inside a closed q…Q block do not affect later drawing.
                if (op.Name == "q") saved.Push(matrix);
                if (op.Name == "Q") matrix = saved.Pop();
                if (op.Name == "cm")
                {
                    var m = Numbers(op);
                    // cm multiplies its matrix in front of the current one; for example, cm 100 0
                    // 0 50 0 792 applied to the identity gives a=100, d=50, f=792.
                    matrix = new[] { m[0] * matrix[0] + m[1] * matrix[2], m[0] * matrix[1] + m[1] * matrix[3], m[2] * matrix[0] + m[3] * matrix[2],
                        m[2] * matrix[1] + m[3] * matrix[3], m[4] * matrix[0] + m[5] * matrix[2] + matrix[4], m[4] * matrix[1] + m[5] * matrix[3] + matrix[5] };
                }
                if (op.Name == "Do")
                {
                    // Images are drawn into the unit square, so its four corners pass through the
                    // matrix. With the example above they become (0,792), (0,842), (100,792) and
                    // (100,842), which gives the box 0, 792, 100, 842.
                    var corners = new[] { 0, 1 }.SelectMany(u => new[] { 0, 1 }.Select(v => new[] { matrix[0] * u + matrix[2] * v + matrix[4], matrix[1] * u + matrix[3] * v + matrix[5] })).ToList();
                    return new[] { corners.Min(c => c[0]), corners.Min(c => c[1]), corners.Max(c => c[0]), corners.Max(c => c[1]) };
                }
            }
            // Null when the page draws no XObject.
            return null;
        }

        #endregion

        #region Images

        [Fact]
        public async Task XmpPropertyIsWrittenIntoAPngAndReadBack()
        {
            await Upload("photo.png", Png(4, 4));
            var fields = new { FileUrl = Site + "/Docs/photo.png", MetadataSchema = "http://ns.example.com/photo/1.0/Place" };
            // Before any write, the property reads as null.
            Assert.Null((string)(await Ok("GetXmpProperty", fields))["Output"]);
            // Writing twice shows that the second value replaces the first.
            foreach (var place in new[] { "Lisbon", "Porto" })
            {
                await Ok("SetXmpProperty", new { fields.FileUrl, fields.MetadataSchema, Value = place });
                Assert.Equal(place, (string)(await Ok("GetXmpProperty", fields))["Output"]);
            }
            // The PNG still decodes with its original width after the metadata has been written.
            using (var image = Image.FromStream(new MemoryStream(Actions.SiteFile(Library + "/photo.png", Site))))
                Assert.Equal(4, image.Width);
        }

        #endregion
    }
}
