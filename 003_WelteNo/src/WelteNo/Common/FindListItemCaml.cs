/*
 * Runs a CAML query with a row limit against the list at Url and returns a string-to-string
 * dictionary taken from the wrapper after processing. No argument is validated before the wrapper
 * is built.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    [WFAction(ID = "{BF28F6D4-5CC6-4ED8-A97E-A4E380A870E1}")]
    public class FindListItemCaml : DirectActionWF<FindListItemCamlInput, FindListItemCamlOutput>, ISPWF
    {
        public string Url { get; protected set; }
        public string CamlQuery { get; protected set; }
        public int RowLimit { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public FindListItemCaml(FindListItemCamlInput input)
            : base(input)
        {
            Url = input.Url;
            CamlQuery = input.CamlQuery;
            RowLimit = input.RowLimit;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }
        protected override async Task<FindListItemCamlOutput> ActionBody()
        {

            SharePoint SP = new SharePoint(this, this.TokenOrLoginPass, this.Url);

            // CamlQuery and RowLimit go unchanged into CamlQueryParameter; their meaning is set by
            // the processing call.
            await SP.HandleItemCollectionProcessing(new CamlQueryParameter(CamlQuery, RowLimit));

            FindListItemCamlOutput output = new FindListItemCamlOutput();
            // Read after the processing call has finished; the dictionary reference itself is
            // returned, not a copy.
            output.Output = SP._cache_mapDict;

            return output;

        }
    }
}
