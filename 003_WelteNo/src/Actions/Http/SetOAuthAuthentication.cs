/*
 * Copies the activity's OAuth input into one OAuthAuthenticationOptions object held as the
 * OAuthOptions store property, saves the store properties, logs and reports success. The input
 * class carries the same seven settings as the options class, field for field. A setting added to
 * one class must therefore also be added to the other and to the copy in ActionBody.
 */
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    public class SetOAuthAuthenticationInput : WFActionInput
    {
        public OAuthAuthenticationOptions.OAuthProviderKind OAuthProvider { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public OAuthAuthenticationOptions.SignatureMethodKind SignatureMethod { get; set; }
        public string RsaKey { get; set; }
        public string RequestTokenUrl { get; set; }
        public string AccessTokenUrl { get; set; }
    }

    public class SetOAuthAuthenticationOutput : WFActionOutput
    {
    }

    /// <summary>
    /// The 'Set OAuth Authentication' activity: saves the OAuth options SendHttpOAuthRequest signs with (store property
    /// OAuthOptions).
    /// </summary>
    [WFAction(ID = "{A6DB43B3-A6F9-44A9-9798-2F129CE26E71}")]
    public class SetOAuthAuthentication : DirectActionWF<SetOAuthAuthenticationInput, SetOAuthAuthenticationOutput>
    {
        [WFStoreProperty]
        public OAuthAuthenticationOptions OAuthOptions { get; protected set; }
        public SetOAuthAuthenticationInput input { get; protected set; }

        public SetOAuthAuthentication(SetOAuthAuthenticationInput input)
           : base(input)
        {
            this.input = input;
        }

        protected override async Task<SetOAuthAuthenticationOutput> ActionBody()
        {
            // Values are copied unchanged and unchecked. Each run builds a new object, so the
            // property holds only this run's settings.
            OAuthOptions = new OAuthAuthenticationOptions
            {
                OAuthProvider = input.OAuthProvider,
                AppId = input.AppId,
                AppSecret = input.AppSecret,
                SignatureMethod = input.SignatureMethod,
                RsaKey = input.RsaKey,
                RequestTokenUrl = input.RequestTokenUrl,
                AccessTokenUrl = input.AccessTokenUrl
            };

            // Called after the assignment, so the new options are what gets saved.
            SaveStoreProperties();

            WriteToLog("OAuth authentication options have been saved.");
            return new SetOAuthAuthenticationOutput() { Succeded = true };
        }
    }
}
