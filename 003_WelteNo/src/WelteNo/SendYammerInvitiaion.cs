/*
 * Sends a Yammer invitation to one email address using a Yammer token. The constructor copies the
 * address from the input but never sets the token. The token is read only after
 * RestoreStoreProperties, so ActionBody must restore before ValidateArguments checks it.
 */
namespace WelteNo {
	#region Using Directives

	using System;
	using System.Net.Http;
	using System.Runtime.Serialization.Json;
	using System.Threading.Tasks;
	using FenmeBex.Activities.Common;
	using WelteNo.Common.Social;

	#endregion

	#region SendYammerInvitiaionInput
	public class SendYammerInvitiaionInput : WFActionInput {
		#region Input Parameters

		public string EmailAddress { get; set; }

		#endregion
	}
	#endregion


	#region SendYammerInvitiaionOutput
	public class SendYammerInvitiaionOutput : WFActionOutput {

	}
	#endregion


	#region SendYammerInvitiaion
	[WFAction( ID = "{3FE293BC-6D5F-4B64-8ABB-A38EB822E734}" )]
	public class SendYammerInvitiaion : DirectActionWF<SendYammerInvitiaionInput, SendYammerInvitiaionOutput> {

		public string EmailAddress { get; protected set; }

		[WFStoreProperty]
		public string TokenYammer { get; protected set; }


		public SendYammerInvitiaion( SendYammerInvitiaionInput input )
			: base( input ) {
			EmailAddress = input.EmailAddress;
		}


		protected void ValidateArguments() {
			if( string.IsNullOrWhiteSpace( EmailAddress ) ) {
				throw new ParameterEmptyException( "EmailAddress" );
			}
			// When the token is missing, the action writes where a new token can be generated to
			// the log before it fails, so the log shows how to recover.
			if( string.IsNullOrWhiteSpace( TokenYammer ) ) {
				WriteToLog( "You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl );
				throw new HweException( "You must specify a valid Yammer authentication token." );
			}
		}

		protected override async Task<SendYammerInvitiaionOutput> ActionBody() {
			RestoreStoreProperties();
			ValidateArguments();

			try {
				var yammer = new YammerClient( TokenYammer, 1000 );
				yammer.SendInvitation( EmailAddress );
			} catch( InvalidYammerTokenException ex ) {
				// A rejected token logs the authentication address again and is rethrown. Success
				// is logged only if SendInvitation returns without error.
				WriteToLog( YammerClient.OwnAuthenticationUrl );
				throw ex;
			} catch( Exception ex ) {
				throw ex;
			}

			WriteToLog( "Invitation has been sent to " + EmailAddress );
			var result = new SendYammerInvitiaionOutput() { Succeded = true };
			return await Task.FromResult( result );
		}
	}
	#endregion
}
