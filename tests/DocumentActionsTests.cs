/*
 * Runs the document, folder, list item and attachment actions through the Actions helper against
 * one site, every request going through AtSite, which adds the site URL and sets the acting user.
 * Each test makes its own lists with distinct titles, builds folders and documents with the
 * actions, and reads results back with further actions or with CSOM directly. Refused returns the
 * failure message so exact errors can be asserted.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FenmeBex.Activities.Common.HWE2013;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// The document, folder, attachment, copy/move, check-in/out and publishing actions, on libraries, folders and
    /// documents that the actions themselves make in the workflow's site.
    /// </summary>
    public class DocumentActionsTests
    {
        private const string Site = "http://docs.test/sites/docs";

        /// <summary>
        /// The action's fields for this site, run by this file's user.
        /// </summary>
        private static JObject AtSite(object fields)
        {
            // The user id goes into the static ActionRequestContext, so it is shared by all calls
            // and is the user named in check-out errors.
            var body = JObject.FromObject(fields);
            body["TargetUrl"] = Site;
            ActionRequestContext.UserId = "i:0#.w|contoso\\docs";
            return body;
        }

        private static Task<JObject> Ok(string className, object fields)
        {
            return Actions.Ok(className, AtSite(fields));
        }

        private static Task<string> Refused(string className, object fields)
        {
            return Actions.Fails(className, AtSite(fields));
        }

        private static async Task<string> NewList(string title, string template = "Document Library")
        {
            // Document libraries sit directly under the site, custom lists under /Lists/, as the
            // URLs asserted below show.
            return (string)(await Ok("CreateList", new { Title = title, TemplateName = template, SiteUrl = Site }))["ListUrl"];
        }

        private static async Task<string> Text(string url)
        {
            return (string)(await Ok("GetDocumentContents", new { Url = url }))["Output"];
        }

        private static async Task<bool> IsLocked(string url)
        {
            return (bool)(await Ok("GetDocumentLockStatus", new { ListItemUrl = url }))["IsLocked"];
        }

        [Fact]
        public async Task DocumentGoesThroughFoldersCheckOutCopyRenameAndDelete()
        {
            var library = await NewList("Lifecycle");
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Inbox" });
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Archive" });
            // The non-ASCII text must round-trip unchanged; the third call, with Overwrite 2, must
            // succeed although greeting.txt already exists.
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Inbox/note.txt", Text = "Hello", Overwrite = 1 });
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Inbox/greeting.txt", Text = "Grüße, café", Overwrite = 1 });
            Assert.Equal("Grüße, café", await Text(library + "/Inbox/greeting.txt"));
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Inbox/greeting.txt", Text = "Again", Overwrite = 2 });

            // Check-out and check-in take the server-relative path while the lock check takes the
            // absolute URL.
            await Ok("CheckOutItem", new { ListItemUrl = "/sites/docs/Lifecycle/Inbox/note.txt" });
            Assert.True(await IsLocked(library + "/Inbox/note.txt"));
            await Ok("CheckInItem", new { ListItemUrl = "/sites/docs/Lifecycle/Inbox/note.txt", Comments = "done", CheckinType = 1 });
            Assert.False(await IsLocked(library + "/Inbox/note.txt"));

            // Copying into the empty Archive keeps the name; with DocumentName the copy is stored
            // as named.txt.
            await Ok("CopyMove", new { Url = library + "/Inbox/note.txt", FolderUrl = library + "/Archive", OverwriteMode = "DoNotOverwrite", CopyMode = "Copy" });
            Assert.Equal("Hello", await Text(library + "/Archive/note.txt"));
            await Ok("CopyMove", new { Url = library + "/Inbox/note.txt", FolderUrl = library + "/Archive", DocumentName = "named.txt", OverwriteMode = "DoNotOverwrite", CopyMode = "Copy" });
            Assert.Equal("Hello", await Text(library + "/Archive/named.txt"));
            await Ok("RenameDocument", new { ListItemUrl = library + "/Archive/note.txt", NewFileName = "kept.txt" });
            Assert.Equal("Hello", await Text(library + "/Archive/kept.txt"));

            // Deleting the folder deletes the renamed copy inside it; the error names the
            // server-relative path asked for.
            await Ok("DeleteFolderByUrl", new { FolderUrl = library, FolderName = "Archive" });
            Assert.Equal("File Not Found. (/sites/docs/Lifecycle/Archive/kept.txt)", await Refused("GetDocumentContents", new { Url = library + "/Archive/kept.txt" }));
        }

        [Fact]
        public async Task CopyMoveFollowsItsOverwriteMode()
        {
            var library = await NewList("Overwrite");
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/a.txt", Text = "new", Overwrite = 0 });
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Target" });
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Target/a.txt", Text = "old", Overwrite = 0 });
            Func<string, string, object> copy = (overwrite, mode) => new { Url = library + "/a.txt", FolderUrl = library + "/Target", OverwriteMode = overwrite, CopyMode = mode };

            // DoNotOverwrite passes "false" and fails on the existing a.txt, leaving "old"; Rename
            // passes null, so a.txt is taken and a (1).txt is used; Overwrite with Move passes
            // "true", replaces Target/a.txt with "new" and removes the source.
            Assert.Equal("File already exists at /sites/docs/Overwrite/Target/a.txt.", await Refused("CopyMove", copy("DoNotOverwrite", "Copy")));
            Assert.Equal("old", await Text(library + "/Target/a.txt"));
            await Ok("CopyMove", copy("Rename", "Copy"));
            Assert.Equal("new", await Text(library + "/Target/a (1).txt"));
            await Ok("CopyMove", copy("Overwrite", "Move"));
            Assert.Equal("new", await Text(library + "/Target/a.txt"));
            Assert.StartsWith("File Not Found.", await Refused("GetDocumentContents", new { Url = library + "/a.txt" }));
        }

        [Fact]
        public async Task CheckOutAndPublishingKeepTheirOrder()
        {
            var library = await NewList("Publishing");
            var url = library + "/draft.txt";
            const string path = "/sites/docs/Publishing/draft.txt";
            await Ok("CreateDocumentFromText", new { FileUrl = url, Text = "v1", Overwrite = 0 });

            // A second check-out is refused naming the user AtSite set, publishing is refused
            // while checked out, and after the discard a second discard is refused.
            await Ok("CheckOutItem", new { ListItemUrl = path });
            Assert.Equal("The file \"/sites/docs/Publishing/draft.txt\" is checked out for editing by i:0#.w|contoso\\docs.", await Refused("CheckOutItem", new { ListItemUrl = path }));
            Assert.Contains("is checked out for editing", await Refused("PublishItem", new { ListItemUrl = url }));
            await Ok("DiscardCheckOut", new { ListItemUrl = url });
            Assert.Equal("The file \"/sites/docs/Publishing/draft.txt\" is not checked out.", await Refused("DiscardCheckOut", new { ListItemUrl = url }));

            // The document starts published at 1.0, so there is nothing to publish; check-out and
            // a type 0 check-in leave draft 1.1, PublishItem makes it 2.0, DiscardPublishItem
            // returns to 1.1, and a second unpublish is refused.
            Assert.Contains("has no draft to publish: its current version 1.0 is published", await Refused("PublishItem", new { ListItemUrl = url }));
            await Ok("CheckOutItem", new { ListItemUrl = path });
            await Ok("CheckInItem", new { ListItemUrl = path, Comments = "minor", CheckinType = 0 });
            await Ok("PublishItem", new { ListItemUrl = url, Comments = "2.0" });
            await Ok("DiscardPublishItem", new { ListItemUrl = url, Comments = "back to 1.1" });
            Assert.Contains("is not published: its current version 1.1 is a draft", await Refused("DiscardPublishItem", new { ListItemUrl = url }));

            Assert.Equal("File Not Found. (/sites/docs/Publishing/missing.txt)", await Refused("CheckOutItem", new { ListItemUrl = "/sites/docs/Publishing/missing.txt" }));
        }

        [Fact]
        public async Task AttachmentsGoFromDocumentsToItemsAndBack()
        {
            var library = await NewList("AttachmentDocs");
            var list = await NewList("AttachmentItems", "Custom List");
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/report.txt", Text = "Report", Overwrite = 0 });
            // Creates items 1 and 2, which the attachment actions address through
            // DispForm.aspx?ID=n.
            for (var i = 1; i <= 2; i++)
                await Ok("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values><Value Name='Title'>Task " + i + "</Value></Values>" });

            // The second copy, with OverwriteType 1, must succeed although item 1 already has
            // report.txt attached.
            await Ok("CopyDocumentToListItemAttachment", new { DocumentUrl = "/sites/docs/AttachmentDocs/report.txt", ListItemUrl = list + "/DispForm.aspx?ID=1", OverwriteType = 0 });
            await Ok("CopyDocumentToListItemAttachment", new { DocumentUrl = "/sites/docs/AttachmentDocs/report.txt", ListItemUrl = list + "/DispForm.aspx?ID=1", OverwriteType = 1 });
            await Ok("CopyListItemAttachmentsToListItem", new { ListItemUrl = list + "/DispForm.aspx?ID=1", Url = list + "/DispForm.aspx?ID=2", OverwriteType = "DoNotOverwrite" });
            // InformationType picks what each attachment name maps to: 0 the server-relative URL,
            // 1 the absolute URL, 2 the size, here 6, the byte length of "Report".
            var attachments = await Ok("GetListItemAttachments", new { ListItemUrl = list + "/DispForm.aspx?ID=2", InformationType = 0 });
            Assert.Equal("/sites/docs/Lists/AttachmentItems/Attachments/2/report.txt", (string)attachments["Variable"]["report.txt"]);
            attachments = await Ok("GetListItemAttachments", new { ListItemUrl = list + "/DispForm.aspx?ID=2", InformationType = 1 });
            Assert.Equal(Site + "/Lists/AttachmentItems/Attachments/2/report.txt", (string)attachments["Variable"]["report.txt"]);
            attachments = await Ok("GetListItemAttachments", new { ListItemUrl = list + "/DispForm.aspx?ID=2", InformationType = 2 });
            Assert.Equal(6, (int)attachments["Variable"]["report.txt"]);

            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "FromItems" });
            // The text thus passes from document to item 1 to item 2 and back into a library
            // folder.
            await Ok("CopyListAttachmentsToDocLib", new { ListItemUrl = list + "/DispForm.aspx?ID=2", Url = "/sites/docs/AttachmentDocs/FromItems", OverwriteType = "DoNotOverwrite" });
            Assert.Equal("Report", await Text(library + "/FromItems/report.txt"));
        }

        [Fact]
        public async Task FolderCopiesTakeTheStructureOrEverythingBelow()
        {
            var library = await NewList("Projects");
            var target = await NewList("ProjectCopies");
            // One call creates both folder levels of "Alpha/Plans".
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Alpha/Plans" });
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Alpha/Plans/plan.txt", Text = "Plan", Overwrite = 0 });
            var fileInNet = Path.GetTempFileName();
            System.IO.File.WriteAllText(fileInNet, "From the network");
            // The document keeps the temp file's name; the second call, with Overwrite 2, must
            // succeed on that same name.
            await Ok("CreateDocFromFileInNet", new { FilePath = fileInNet, ParentFolderUrl = library + "/Alpha", Overwrite = 0 });
            await Ok("CreateDocFromFileInNet", new { FilePath = fileInNet, ParentFolderUrl = library + "/Alpha", Overwrite = 2 });

            // Only folders are copied: the folder property of the copied Alpha/Plans reads as a
            // braced GUID, while plan.txt is not found.
            await Ok("CopyFolderStructure", new { SourceFolderUrl = library, TargetFolderUrl = target });
            Assert.Matches("^\\{[0-9A-F-]{36}\\}$", (string)(await Ok("GetFolderProperty", new { ListItemUrl = target + "/Alpha/Plans", PropertyName = "vti_listname" }))["OutputText"]);
            Assert.StartsWith("File Not Found.", await Refused("GetDocumentContents", new { Url = target + "/Alpha/Plans/plan.txt" }));

            // RootFolderAndAllItems copies Alpha with its subfolder and both documents;
            // RootFolderAndAllDocuments with Move then puts Plans directly under the target root
            // and removes it from the source.
            await Ok("CopyMoveFolder", new { Url = library + "/Alpha", FolderUrl = target, OverwriteMode = "Overwrite", CopyMode = "Copy", RootFolderCopyMode = "RootFolderAndAllItems" });
            Assert.Equal("Plan", await Text(target + "/Alpha/Plans/plan.txt"));
            Assert.Equal("From the network", await Text(target + "/Alpha/" + Path.GetFileName(fileInNet)));

            await Ok("CopyMoveFolder", new { Url = library + "/Alpha/Plans", FolderUrl = target, OverwriteMode = "Overwrite", CopyMode = "Move", RootFolderCopyMode = "RootFolderAndAllDocuments" });
            Assert.Equal("Plan", await Text(target + "/Plans/plan.txt"));
            Assert.StartsWith("File Not Found.", await Refused("GetFolderProperty", new { ListItemUrl = library + "/Alpha/Plans", PropertyName = "vti_listname" }));
        }

        [Fact]
        public async Task AFolderMoveTakesThatFolderOnly()
        {
            var library = await NewList("Proj");
            var target = await NewList("ProjMoved");
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Alpha/Plans" });
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Beta" });
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Alpha/Plans/plan.txt", Text = "Plan", Overwrite = 0 });
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/Beta/b.txt", Text = "Beta", Overwrite = 0 });

            // Moving Alpha leaves its sibling Beta and Beta's document in place.
            await Ok("CopyMoveFolder", new { Url = library + "/Alpha", FolderUrl = target, OverwriteMode = "Overwrite", CopyMode = "Move", RootFolderCopyMode = "RootFolderAndAllItems" });
            Assert.Equal("Plan", await Text(target + "/Alpha/Plans/plan.txt"));
            Assert.Equal("Beta", await Text(library + "/Beta/b.txt"));
            Assert.StartsWith("File Not Found.", await Refused("GetFolderProperty", new { ListItemUrl = library + "/Alpha", PropertyName = "vti_listname" }));
            // A relative FolderUrl fails URI validation with the wrong-format message.
            Assert.Equal("FolderUrl has wrong format.", await Refused("CopyMoveFolder", new { Url = library + "/Beta", FolderUrl = "Archive" }));
        }

        [Fact]
        public async Task ALinkToADocumentPointsAtIt()
        {
            var library = await NewList("Links");
            await Ok("CreateFolderByUrl", new { FolderUrl = library, FolderName = "Shortcuts" });
            await Ok("CreateDocumentFromText", new { FileUrl = library + "/a.txt", Text = "a", Overwrite = 0 });

            // The link is a file named after the document plus .aspx; its URL field, read through
            // CSOM, must hold the document's server-relative URL.
            await Ok("CreateLinkToDocument", new { FileUrl = library + "/a.txt", FolderUrl = library + "/Shortcuts" });
            using (var context = new ClientContext(Site))
            {
                var link = context.Web.GetFileByServerRelativeUrl("/sites/docs/Links/Shortcuts/a.txt.aspx").ListItemAllFields;
                context.Load(link);
                context.ExecuteQuery();
                Assert.Equal("/sites/docs/Links/a.txt", ((FieldUrlValue)link["URL"]).Url);
            }
            Assert.Equal("Parameter 'FolderUrl' is empty.", await Refused("CreateLinkToDocument", new { FileUrl = library + "/a.txt" }));
        }

        [Fact]
        public async Task AnItemMovesIntoASubfolder()
        {
            var list = await NewList("Tickets", "Custom List");
            await Ok("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values><Value Name='Title'>Printer</Value></Values>" });
            await Ok("CreateFolderByUrl", new { FolderUrl = list, FolderName = "Closed" });

            // The output URL ends with 1_.000, item 1's name inside Closed, and FileDirRef
            // confirms the item's new folder.
            var moved = await Ok("MoveListItemToSubfolder", new { ListItemUrl = list + "/DispForm.aspx?ID=1", SubfolderName = "Closed" });
            Assert.Equal("http://docs.test/sites/docs/Lists/Tickets/Closed/1_.000", (string)moved["OutputUrl"]);
            Assert.Equal("/sites/docs/Lists/Tickets/Closed", (string)(await Ok("GetFieldValue", new { ListItemUrl = list + "/DispForm.aspx?ID=1", Field = "FileDirRef" }))["Variable"]);
            Assert.Equal("Parameter 'SubfolderName' is empty.", await Refused("MoveListItemToSubfolder", new { ListItemUrl = list + "/DispForm.aspx?ID=1" }));
        }
    }
}
