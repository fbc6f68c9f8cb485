/*
 * Attaches an existing site content type to a list as a workflow action. The constructor copies
 * the list URL, the content type name and the credentials from the designer input. ActionBody
 * validates the two required values, opens a SharePoint connection, resolves the site content type
 * and the list, and adds the content type only when the list has none with the same name. If
 * content types are turned off on the list, they are switched on in the same query before the add.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class AddListContentTypeInput : WFActionInput
    {
        /// <summary>
        /// ListUrl
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "List URL", Description = "List URL")]
        public string ListUrl { get; set; }

        /// <summary>
        /// ContentTypeName
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Content Type Name", Description = "Content Type Name")]
        public string ContentTypeName { get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Token Or LoginPass")]
        public string TokenOrLoginPass { get; set; }
    }

    /// <summary>
    /// Designer output
    /// </summary>
    public class AddListContentTypeOutput : WFActionOutput
    {
    }
    /// <summary>
    /// Add List content Type
    /// </summary>
    [WFAction(ID = "{A5A811C4-768E-4820-ADEB-FE572B139188}")]
    public class AddListContentType : DirectActionWF<AddListContentTypeInput, AddListContentTypeOutput>, ISPWF
    {
        /// <summary>
        /// ListUrl
        /// </summary>
        public string ListUrl {  get; protected set; }

        /// <summary>
        /// ContentTypeName
        /// </summary>
        public string ContentTypeName {  get; protected set; }
        
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string TokenOrLoginPass {  get; protected set; }
        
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
        public AddListContentType(AddListContentTypeInput input) : base(input)
        {
            // Values are copied from the input here and checked only when ActionBody calls
            // ValidateArguments.
            this.ListUrl = input.ListUrl;
			this.ContentTypeName = input.ContentTypeName;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
        }
        
        /// <summary>
        /// activity validations
        /// </summary>
        protected void ValidateArguments()
        {
            // Null, empty or whitespace values fail with a ParameterEmptyException that names the
            // property; ListUrl is checked first, so when both are blank only ListUrl is reported.
            if (string.IsNullOrWhiteSpace(ListUrl))
            {
                throw new ParameterEmptyException(nameof(this.ListUrl));
            }
            if (string.IsNullOrWhiteSpace(ContentTypeName))
            {
                throw new ParameterEmptyException(nameof(this.ContentTypeName));
            }
        }
        
		 /// <summary>
        /// Add list content type action execution
        /// </summary>
        protected override async Task<AddListContentTypeOutput> ActionBody()
        {
            ValidateArguments();
            using (var SP = this.EnsureSharePoint())
            {
                // The content type comes from the web's own collection, and the duplicate check
                // below compares its Name.
                var siteContentType = SP.web.ContentTypes.GetByNameOrId(ContentTypeName);
                var list = SP.web.GetListByUrlOrTitle(ListUrl);
                // Matching is by name only, so a list content type with the same name blocks the
                // add, and repeated runs leave the list unchanged.
                if (!list.ContentTypes.Any(p => p.Name == siteContentType.Name))
                {
                    SP.NewQuery().ExecuteQuery(() =>
                    {
                        // The flag is written only when it is off, so a list that already allows
                        // content types gets no extra update before the add.
                        if (!list.ContentTypesEnabled)
                        {
                            list.ContentTypesEnabled = true;
                            list.Update();
                        }
                        // The add and the list updates run in one query, so the enablement and the
                        // new content type are sent together.
                        list.ContentTypes.AddExistingContentType(siteContentType);
                        list.Update();
                    });
                }
            }
            // The output carries no data.
            return new AddListContentTypeOutput ();
        }
    }
}
