using Microsoft.SharePoint.Client;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class ApproveItemInput : WFActionInput
    {
        /// <summary>
        /// List Item URL
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "List Item URL", Description = "List Item URL")]
        public string ListItemUrl { get; set; }

        /// <summary>
        /// SpecifiedComment
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Specified Comment", Description = "Specified Comment")]
        public string SpecifiedComment { get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Token Or LoginPass")]
        public string TokenOrLoginPass { get; set; }
    }

    /// <summary>
    /// Designer output
    /// </summary>
    public class ApproveItemOutput : WFActionOutput
    {
    }
    /// <summary>
    /// Approve Item
    /// </summary>
    [WFAction(ID = "{D31C43DA-E938-4E66-B143-703C7F372C7D}")]
    public class ApproveItem : DirectActionWF<ApproveItemInput, ApproveItemOutput>, ISPWF
    {
        /// <summary>
        /// List Item URL
        /// </summary>
        public string ListItemUrl {  get; protected set; }

        /// <summary>
        /// SpecifiedComment
        /// </summary>
        private string SpecifiedComment {  get; set; }
        
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string TokenOrLoginPass {  get; set; }
        
        /// <summary>
        /// Token to communicate with SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string TokenSharePoint {  get; protected set; }

        /// <summary>
        /// Token to communicate with SPAutoLogon.
        /// </summary>
        [WFStoreProperty]
        public string TokenSPAutoLogon {  get; protected set; }
        
        /// <summary>
        /// LoginPass to communicate with SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassSharePoint {  get; protected set; }
        
        /// <summary>
        /// designer constructor
        /// </summary>
        public ApproveItem(ApproveItemInput input) : base(input)
        {
            // SpecifiedComment may be empty. It is written to the item as given.
            this.ListItemUrl = input.ListItemUrl;
			this.SpecifiedComment = input.SpecifiedComment;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
        }
        
        /// <summary>
        /// activity validations
        /// </summary>
        protected void ValidateArguments()
        {
            // Only the item URL is required.
            if (string.IsNullOrWhiteSpace(ListItemUrl))
            {
                throw new ParameterEmptyException(nameof(this.ListItemUrl));
            }
        }
        
		 /// <summary>
        /// Approve Item action execution
        /// </summary>
        protected override async Task<ApproveItemOutput> ActionBody()
        {
            ValidateArguments();
            using (var SP = this.EnsureSharePoint())
            {
                var item = SP.web.GetItemByUrl(ListItemUrl);
                // Status and comment are sent in one batch, so either both fields are written or
                // the update fails as a whole.
                SP.NewQuery().ExecuteQuery(() =>
                {
                    item["_ModerationStatus"] = 0; // Approved;
                    item["_ModerationComments"] = SpecifiedComment;
                    item.Update(); 
                });
            }
            return new ApproveItemOutput ();
        }
    }
}
