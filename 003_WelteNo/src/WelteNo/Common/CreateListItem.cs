/*
 * Creates one list item from SpecifiedValues and returns its id. ActionBody validates the input,
 * builds a SharePoint wrapper for ListUrl and hands the whole creation to HandleNewItemCreation,
 * which returns the id through an out argument.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// This action creates an item on a list
    /// </summary>
    [WFAction(ID = "{0C4280B4-F570-40BC-8908-762FEDB84642}")]
    public class CreateListItem : DirectActionWF<CreateListItemInput, CreateListItemOutput>, ISPWF
    {
        /// <summary>
        /// Gets argument values as XML
        /// </summary>
        public string SpecifiedValues { get; protected set; }
        public string ListUrl { get; protected set; }
        /// <summary>
        /// Kept as a property and replaced on every run of ActionBody.
        /// </summary>
        private SharePoint SP { get; set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public CreateListItem(CreateListItemInput input)
            :base(input)
        {
            SpecifiedValues = input.SpecifiedValues;
            ListUrl = input.ListUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            // SpecifiedValues must hold non-whitespace text; its format is interpreted only by
            // HandleNewItemCreation.
            if (String.IsNullOrWhiteSpace(SpecifiedValues))
            {
                throw new ParameterEmptyException("SpecifiedValues");
            }
            // ListUrl may be blank; when it is set it must parse as an absolute URI, or the parse
            // error becomes a ParameterException.
            if (!String.IsNullOrWhiteSpace(ListUrl) )
            {
                try
                {
                    Uri tempUri = new Uri(ListUrl);
                }
                catch (Exception)
                {
                    throw new ParameterException("The specified ListUrl has invalid format.");
                }
            }
        }

        protected override async Task<CreateListItemOutput> ActionBody()
        {
            ValidateArguments();

            string id;
            SP = new SharePoint(this, TokenOrLoginPass, ListUrl);

            // The out argument fills id, which is copied unchanged into the output's Variable.
            await SP.HandleNewItemCreation(SpecifiedValues, out id);

            CreateListItemOutput output = new CreateListItemOutput();
            output.Variable = id;
            return output;
        }
    }
}
