/*
 * Posts a text message to Twitter using OAuth token values unpacked from a container resolved from
 * AccountAuthToken. The action first trims and validates the text, then shortens it to the length
 * limit. It then checks that the container is of the Twitter type, reads Token and TokenSecret
 * from the container's JSON data, and hands them to TwitterClient for the post.
 */
namespace WelteNo {
	#region Using Directives

	using System;
    using System.Security.Policy;
    using System.Threading.Tasks;
    using DevDefined.OAuth.Consumer;
    using DevDefined.OAuth.Framework;
    using FenmeBex.Activities.Common;
    using FenmeBex.Activities.DTO;
    using WelteNo.Common.Social;
    using Newtonsoft.Json;

    #endregion

    #region SendTwitterMessageInput
    public class SendTwitterMessageInput : WFActionInput {
		#region Input Parameters

		public string MessageText { get; set; }

		public string AccountAuthToken { get; set; }

		#endregion

	}
	#endregion

	#region SendTwitterMessageOutput
	public class SendTwitterMessageOutput : WFActionOutput {

	}
	#endregion


	#region SendTwitterMessage
	[WFAction( ID = "{BBCFFD2C-B8F0-4B06-8D6E-3851C1AAB5B8}" )]
    public class SendTwitterMessage : DirectActionWF<SendTwitterMessageInput, SendTwitterMessageOutput> {
        /// <summary>
        /// Upper bound on the posted length, counting the three-character ellipsis that is appended
        /// when the text is cut.
        /// </summary>
        private const int c_maxTwitterMessageLen = 140;

        public string MessageText { get; protected set; }

		public string AccountAuthToken { get; protected set; }


	    public SendTwitterMessage( SendTwitterMessageInput input )
		    : base( input ) {
			this.MessageText = input.MessageText;
			this.AccountAuthToken = input.AccountAuthToken;
		}


		protected void ValidateArguments() {
			if( string.IsNullOrWhiteSpace( MessageText ) ) {
				throw new ParameterEmptyException( "MessageText" );
			}
			if( string.IsNullOrWhiteSpace( AccountAuthToken ) ) {
				throw new ParameterEmptyException( "AccountAuthToken" );
			}

            // Trimming happens here, before the length check in ActionBody, so leading and
            // trailing whitespace never counts toward the limit.
            MessageText = MessageText.Trim();
		}

        protected override async Task<SendTwitterMessageOutput> ActionBody() {
			ValidateArguments();

            if( MessageText.Length > c_maxTwitterMessageLen ) {
                // Keeps 137 characters and appends "...", so a 150-character message is posted as
                // exactly 140 characters. A message of 140 characters or fewer is left as it is.
                MessageText = MessageText.Substring( 0, c_maxTwitterMessageLen - 3 ) + "...";
            }

		    string jsonData = ExtractTokenString();
            dynamic json = JsonConvert.DeserializeObject( jsonData );
		    string tok = json.Token;
		    string tokSecret = json.TokenSecret;

            var client = new TwitterClient( tok, tokSecret );
            client.PostMessage( MessageText );

            WriteToLog( "Message has been submitted." );

            var result = new SendTwitterMessageOutput() { Succeded = true };
            return result;
        }

        protected string ExtractTokenString() {
            ContainerType cType = GetContainerType( AccountAuthToken );
            HPContainer cContainer = ExtractContainer( AccountAuthToken, cType );

            // The type is checked after extraction, and any container that is not of the Twitter
            // type is rejected with ArgumentException before its data is read.
            if( cType != ContainerType.TWITTER ) {
                throw new ArgumentException( "The specified token is not valid Twitter authentication token." );
            }

            return cContainer.Data;
        }
    }
	#endregion
}
