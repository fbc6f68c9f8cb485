/*
 * Runs a CAML query against the SharePoint list addressed by a URL, as a workflow action. The
 * constructor copies the input values into the action. ActionBody validates them, opens a
 * SharePoint connection with the same URL and credential string, queues the item query and then
 * awaits the server round trip.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class FindListItemCamlInput : WFActionInput
    {
        public string Url { get; set; }
        public string CamlQuery { get; set; }
        public int RowLimit { get; set; }
        public string TokenOrLoginPass { get; set; }
        public FindListItemCamlInput()
            : base()
        { }
    }

    public class FindListItemCamlOutput : WFActionOutput
    {
        public FindListItemCamlOutput()
            : base()
        { }
    }

    [WFAction(ID = "{232406AF-7224-4F5B-9100-AEDB4A4EF618}")]
    public class FindListItemCaml : DirectActionWF<FindListItemCamlInput, FindListItemCamlOutput>, ISPWF
    {
        public string Url { get; protected set; }
        public string CamlQuery { get; protected set; }
        public int RowLimit { get; protected set; }

        private SharePoint SP { get; set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public FindListItemCaml(FindListItemCamlInput input)
            : base(input)
        {
            Url = input.Url;
            CamlQuery = input.CamlQuery;
            RowLimit = input.RowLimit;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Url))
                throw new ParameterEmptyException("Url");

            // A negative row limit is clamped to zero rather than rejected, so -5 becomes 0.
            if (RowLimit < 0)
                RowLimit = 0;
        }

        protected override async Task<FindListItemCamlOutput> ActionBody()
        {
           
           ValidateArguments();

           // The same Url is passed both to open the connection and, below, to find the list by
           // URL.
           SP = SharePoint.Create(Url, TokenOrLoginPass);

           var items = SP.web
               .GetListByUrl(Url)
               .GetItems(new CamlQuery() { ViewXml = CamlQuery });

           SP.Load(items);

           // The item collection queued by Load is only filled once this await completes.
           await SP.ExecuteQueryAsync();

           return new FindListItemCamlOutput() {



           };
        }
    }
}
