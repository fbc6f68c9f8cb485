/*
 * Points a SharePoint web at a given master page. ValidateArguments must run before the context is
 * created: it rejects a blank PageUrl and, when SiteUrl is blank, fills it in from TargetUri.
 * ActionBody then opens the site and assigns the same URL to both master page properties in one
 * query.
 */
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
namespace WelteNo
{
    /// <summary>
    /// Input arguments: PageUrl is the master page to apply, SiteUrl is the web to change
    /// (optional), and TokenOrLoginPass is the credential value.
    /// </summary>
    public class SetMasterPageInput : WFActionInput
    {
        public string PageUrl { get; set; }
        public string SiteUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    /// <summary>
    /// Output carries no data; finishing without an exception is the result.
    /// </summary>
    public class SetMasterPageOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{3FBD49E3-2F51-447D-AB69-56F535228070}")]
    public class SetMasterPage : DirectActionWF<SetMasterPageInput, SetMasterPageOutput>, ISPWF
    {

        public string PageUrl { get; protected set; }

        public string SiteUrl { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        #region Constructor for WF Activity Framework
        public SetMasterPage(SetMasterPageInput input)
            : base(input)
        {
            #region Initialize input parameters
            this.PageUrl = input.PageUrl;
            this.SiteUrl = input.SiteUrl;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
            #endregion
        }
        #endregion


        #region Input arguments validation

        /// <summary>
        /// Besides checking the arguments, this method changes state: SiteUrl may be overwritten,
        /// so ActionBody calls it before using SiteUrl.
        /// </summary>
        protected void ValidateArguments()
        {
            #region Required arguments validation

            if (string.IsNullOrWhiteSpace(PageUrl))
            {
                throw new ParameterEmptyException("PageUrl");
            }
            #endregion

            // The site falls back to the action's target, so a blank SiteUrl becomes
            // TargetUri.ToString().
            if (string.IsNullOrWhiteSpace(this.SiteUrl))
            {
                SiteUrl = TargetUri.ToString();
            }
        }

        #endregion

        protected override async Task<SetMasterPageOutput> ActionBody()
        {
            ValidateArguments();
            using (var SP = await CreateSPContext(SiteUrl))
            {
                await SP.NewQuery().ExecuteQueryAsync(() =>
                {
                    // MasterUrl and CustomMasterUrl both receive PageUrl, so the web's system and
                    // custom master page become the same file.
                    SP.web.MasterUrl = PageUrl;
                    SP.web.CustomMasterUrl = PageUrl;
                    // Update() commits both property changes in the same request.
                    SP.web.Update();
                });
            }
            return new SetMasterPageOutput();
        }
    }
}
