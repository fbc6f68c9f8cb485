/*
 * Checks in a SharePoint file given by its server-relative URL, with a comment and a check-in kind
 * chosen by an integer code. ActionBody first validates that the URL is present, then loads the
 * file with its list item fields in one round trip. It issues the check-in in a second round trip.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.DocumentLibrary;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;

namespace WelteNo {
    public class CheckInItemInput : WFActionInput {
        public string ListItemUrl { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Integer code turned into the client check-in type by
        /// DocumentLibraryHelper.GetCheckInType.
        /// </summary>
        public int CheckinType { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class CheckInItemOutput : WFActionOutput {
    }

    /// <summary> Checks in specified file </summary>
    [WFAction(ID = "{A3C4BCB3-F195-40C3-B9CB-46DBBC588C13}")]
    public class CheckInItem : DirectActionWF<CheckInItemInput, CheckInItemOutput>, ISPWF {
        public string ListItemUrl { get; protected set; }
        public string Comments { get; protected set; }
        public int CheckinType { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public CheckInItem(CheckInItemInput input)
            : base(input) {
            ListItemUrl = input.ListItemUrl;
            Comments = input.Comments;
            CheckinType = input.CheckinType;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Only ListItemUrl is required: null, empty or whitespace throws ParameterEmptyException,
        /// while Comments may be empty.
        /// </summary>
        protected void ValidateArguments() {
            if (string.IsNullOrWhiteSpace(ListItemUrl)) {
                throw new ParameterEmptyException("ListItemUrl");
            }
        }

        protected override async Task<CheckInItemOutput> ActionBody() {
                ValidateArguments();
                using (var SP = new SharePoint()) {
                    File file = SP.cnt.Web.GetFileByServerRelativeUrl(ListItemUrl);
                    // The first ExecuteQuery fetches the file and its list item, so a wrong URL
                    // fails here before any check-in is sent.
                    SP.cnt.Load(file, f=>f.ListItemAllFields);
                    SP.cnt.ExecuteQuery();
                    file.CheckIn(Comments, DocumentLibraryHelper.GetCheckInType(CheckinType));
                    // CheckIn is only queued by the client object model; this second call sends it
                    // to the server.
                    SP.cnt.ExecuteQuery();
                }

            return new CheckInItemOutput() {
                Succeded = true
            };
        }
    }
}
