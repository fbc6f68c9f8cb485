/*
 * Adds a site column to a web from a CAML field definition. ActionBody checks that FieldCaml is
 * present and that any SiteUrl parses, then queues AddFieldAsXml through the SharePoint wrapper.
 * Nothing is read back.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
	/// <summary>
	/// This is a direct action that creates a site column on the specified site.
	/// </summary>
    [WFAction(ID = "{538C4351-9C39-4A09-AA3B-4EB8E199CD04}")]
    public class CreateSiteColumn : DirectActionWF<CreateSiteColumnInput, CreateSiteColumnOutput>, ISPWF
    {
        public string FieldCaml { get; protected set; }
        /// <summary>
        /// Gets or sets specified site URL
        /// </summary>
        public string SiteUrl { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public CreateSiteColumn(CreateSiteColumnInput input)
            : base(input)
        {
            FieldCaml = input.FieldCaml;
            SiteUrl = input.SiteUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(FieldCaml))
            {
                throw new ParameterEmptyException("FieldCaml");
            }
            // A blank SiteUrl skips the check and goes to the wrapper unchanged; otherwise a
            // string that does not parse as an absolute URI becomes a ParameterException.
            if (!String.IsNullOrWhiteSpace(SiteUrl))
            {
                try
                {
                    Uri tempUri = new Uri(SiteUrl);
                }
                catch (Exception)
                {
                    throw new ParameterException("The specified SiteUrl has invalid format.");
                }
            }
        }

        protected override async Task<CreateSiteColumnOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl);

            // AddFieldInternalNameHint makes the Name in the CAML the internal name instead of one
            // derived from the display name; the second argument adds the field to the default
            // view.
            await SP.ExecuteQuery(() => SP.cnt.Web.Fields.AddFieldAsXml(FieldCaml, true, AddFieldOptions.AddFieldInternalNameHint));

            CreateSiteColumnOutput output = new CreateSiteColumnOutput();
            return output;
        }
    }
}
