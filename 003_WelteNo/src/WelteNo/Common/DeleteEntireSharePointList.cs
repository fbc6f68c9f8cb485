/*
 * Sends a SharePoint list, located from SpecifiedUrl, to the recycle bin. The URL is both the
 * wrapper's target and, after it passes through GetString, the argument to GetList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
	/// <summary>
	/// This action moves a SharePoint list to the Recycle Bin.
	/// </summary>
    [WFAction(ID = "{554EF757-3DF6-48E5-9BA4-1C84DBC95F26}")]
    public class DeleteEntireSharePointList : DirectActionWF<DeleteEntireSharePointListInput, DeleteEntireSharePointListOutput>, ISPWF
    {
        public string SpecifiedUrl { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public DeleteEntireSharePointList(DeleteEntireSharePointListInput input)
            : base(input)
        {
            SpecifiedUrl = input.SpecifiedUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            // Only presence is checked; no URI parse is attempted here.
            if (String.IsNullOrWhiteSpace(SpecifiedUrl))
            {
                throw new ParameterEmptyException("SpecifiedUrl");
            }
        }

        protected override async Task<DeleteEntireSharePointListOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(this, TokenOrLoginPass, SpecifiedUrl);
            // GetList only builds a client-side reference; no request is made until Recycle runs
            // through ExecuteQuery.
            List list = SP.cnt.Web.GetList(SP.GetString(SpecifiedUrl));

            DeleteEntireSharePointListOutput output = new DeleteEntireSharePointListOutput();
            // Recycle moves the list to the recycle bin instead of deleting it outright; the
            // output is empty either way.
            await SP.ExecuteQuery(() => list.Recycle());

            return output;
        }
    }
}
