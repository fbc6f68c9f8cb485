/*
 * Moves the file behind a SharePoint list item into a named subfolder of its list's root folder
 * and returns the new absolute URL. ActionBody validates the inputs, and returns an empty output
 * early when CheckSharePointTokenIncludedAsync reports true. It then queues loads for the web, the
 * item's list and the item, and runs them in one CSOM round trip. From the item's FileRef and
 * FileDirRef it computes the target URL, then issues MoveTo in a second round trip.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{6A3DC5E1-2303-48E1-8B9C-AAE4916925D2}")]
    public class MoveListItemToSubfolder : DirectActionWF<MoveListItemToSubfolderInput, MoveListItemToSubfolderOutput>, ISPWF
    {
        #region ActionProperties
        public string ListItemUrl { get; protected set; }
        public string SubfolderName { get; protected set; }
        #endregion
        #region StoredProperties
        SharePoint targetSP { get; set; }
        public string SourceTokenOrLoginPass { get; protected set; }
        public string TargetTokenOrLoginPass { get; protected set; }
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }
        #endregion


        public MoveListItemToSubfolder(MoveListItemToSubfolderInput input) : base(input)
        {
            SubfolderName = input.SubfolderName;
            ListItemUrl = input.ListItemUrl;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }

        /// <summary>
        /// Both the item URL and the subfolder name must be non-blank; either missing throws
        /// ParameterEmptyException.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListItemUrl))
                throw new ParameterEmptyException(nameof(ListItemUrl));
            if (string.IsNullOrWhiteSpace(SubfolderName))
                throw new ParameterEmptyException(nameof(SubfolderName));
        }

        protected override async Task<MoveListItemToSubfolderOutput> ActionBody()
        {
            ValidateArguments();
            if (await CheckSharePointTokenIncludedAsync())
                return new MoveListItemToSubfolderOutput();

            var web = sourceSP.Web;

            sourceSP.cnt.Load(web,
                        w => w.ServerRelativeUrl,
                        w => w.Url);

            // The view searches all folders, returns FileRef, filters on the ID parsed from
            // ListItemUrl and limits the result to one row.
            var query = @"<View Scope='RecursiveAll'>
    <ViewFields>
        <FieldRef Name='FileRef' />
    </ViewFields>
        <Query> <Where><Eq><FieldRef Name='ID' /> <Value Type='Integer'>" + sourceSP.GetItemId(ListItemUrl) + @"</Value></Eq></Where> </Query>
            <RowLimit> 1 </RowLimit></View>";

            var list = sourceSP.lists.GetByItemUrlIdIncluded(ListItemUrl);

            CamlQuery camlQuery = new CamlQuery
            {
                ViewXml = query
            };
            ListItem listItem = null;
            // The query is scoped to the list's root folder and the item is picked by the same ID,
            // but only when the list resolves.
            if (list != null)
            {
                camlQuery.FolderServerRelativeUrl = list.RootFolder.ServerRelativeUrl;
                listItem = list.GetItems(camlQuery).GetById(sourceSP.GetItemId(ListItemUrl).ToString());
            }

            // These Load calls only queue requests, so FileRef and FileDirRef become readable only
            // after the round trip below.
            sourceSP.cnt.Load(list,
                     l => l.RootFolder.ServerRelativeUrl);

            sourceSP.cnt.Load(listItem,
                     item => item.Id,
                     item => item["FileRef"],
                     item => item["FileDirRef"]);

            // This first round trip must finish before listItem["FileRef"] is read.
            await ExceptionHandlingScope.TryCatchCSOMAsync(sourceSP.cnt, this, sourceSP.webUrl, "ActionBody.ExecuteQueryAsync");

            var file = web.GetFileByServerRelativeUrl(listItem["FileRef"].ToString());

            // Example: a root of "/sites/a/Docs" with SubfolderName "Done", FileRef
            // "/sites/a/Docs/In/x.docx" and FileDirRef "/sites/a/Docs/In" gives
            // "/sites/a/Docs/Done/x.docx". Replace swaps every occurrence of the FileDirRef text.
            var folder = list.RootFolder.ServerRelativeUrl + "/" + SubfolderName;
            var fileTargetUrl = listItem["FileRef"].ToString().Replace(listItem["FileDirRef"].ToString(), folder);

            // No MoveOperations flags are set, so the Overwrite flag is absent; the move is sent
            // only by the next round trip.
            file.MoveTo(fileTargetUrl, MoveOperations.None);

            await ExceptionHandlingScope.TryCatchCSOMAsync(sourceSP.cnt, this, sourceSP.webUrl, "ActionBody.ExecuteQueryAsync");

            // The target is a rooted server-relative path, so combining it with the context URL
            // keeps only the scheme and host and replaces the path.
            return new MoveListItemToSubfolderOutput
            {
                OutputUrl = new Uri(new Uri(sourceSP.cnt.Url), fileTargetUrl).ToString()
            };
        }
    }
}
