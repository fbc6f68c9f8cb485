/*
 * Checks out a SharePoint file given by its server-relative URL. ActionBody requires a non-blank
 * URL, then queues CheckOut on the file reference without loading the file first. Both the lookup
 * and the checkout go to the server in a single ExecuteQuery, so any error surfaces from that one
 * call.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.DocumentLibrary;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;

namespace WelteNo {
    public class CheckOutItemInput : WFActionInput {
        public string ListItemUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class CheckOutItemOutput : WFActionOutput {
    }

    /// <summary> CheckOut specified file. </summary>
    [WFAction(ID = "{5687D5FE-CA22-43DA-BA3B-95CB36DE2F61}")]
    public class CheckOutItem : DirectActionWF<CheckOutItemInput, CheckOutItemOutput>, ISPWF {
        public string ListItemUrl { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }


        public CheckOutItem(CheckOutItemInput input)
            : base(input) {
            ListItemUrl = input.ListItemUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Throws ParameterEmptyException when ListItemUrl is null, empty or whitespace; the URL
        /// format itself is not checked.
        /// </summary>
        protected void ValidateArguments() {
            if (string.IsNullOrWhiteSpace(ListItemUrl)) {
                throw new ParameterEmptyException("ListItemUrl");
            }
        }

        protected override async Task<CheckOutItemOutput> ActionBody() {
                ValidateArguments();
                using (var SP = new SharePoint()) {
                    File file = SP.cnt.Web.GetFileByServerRelativeUrl(ListItemUrl);
                file.CheckOut();
                // This single round trip sends the file lookup and CheckOut together.
                SP.cnt.ExecuteQuery();
                }
            

            return new CheckOutItemOutput() {
                Succeded = true
            };
        }
    }
}
