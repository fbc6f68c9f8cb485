/*
 * Deletes the list item identified by one URL. The same SpecifiedUrl locates the list through
 * GetList and yields the item id through the wrapper's GetItemId, and the delete is sent through
 * ExecuteQuery.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
	/// <summary>
	/// This action deletes an item at a given list item URL.
	/// </summary>
    [WFAction(ID = "{A9DDF871-455B-4D10-A5C7-37A3D214EA01}")]
    public class DeleteListItemAtUrl : DirectActionWF<DeleteListItemAtUrlInput, DeleteListItemAtUrlOutput>, ISPWF
    {
        public string SpecifiedUrl { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public DeleteListItemAtUrl(DeleteListItemAtUrlInput input)
            : base(input)
        {
            SpecifiedUrl = input.SpecifiedUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(SpecifiedUrl))
            {
                throw new ParameterEmptyException("SpecifiedUrl");
            }
        }

        protected override async Task<DeleteListItemAtUrlOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(this, TokenOrLoginPass, SpecifiedUrl);

            // Unlike the list action, the raw URL goes to GetList without GetString; the item
            // reference is only built here and needs the id from GetItemId.
            ListItem item = SP.cnt.Web.GetList(SpecifiedUrl).GetItemById(SP.GetItemId(SpecifiedUrl));

            DeleteListItemAtUrlOutput output = new DeleteListItemAtUrlOutput();

            // DeleteObject removes the item outright rather than recycling it.
            await SP.ExecuteQuery(() => item.DeleteObject());

            return output;
        }
    }
}
