/*
 * Renames and updates a Yammer group found by its current name, using a Yammer token that is read
 * only after RestoreStoreProperties. The constructor copies the group fields from the input. A
 * single UpdateGroup call then sends the new name, the description and the privacy flag.
 */
namespace WelteNo {
	#region Using Directives

	using System;
	using System.Threading.Tasks;
	using FenmeBex.Activities.Common;
	using WelteNo.Common.Social;

	#endregion

	#region UpdateYammerGroupInput
	public class UpdateYammerGroupInput : WFActionInput {
		#region Input Parameters

		public string GroupDescription { get; set; }

		public string GroupName { get; set; }

		public string NewGroupName { get; set; }

		public int GroupPrivate { get; set; }

		#endregion
	}
	#endregion


	#region UpdateYammerGroupOutput
	public class UpdateYammerGroupOutput : WFActionOutput {

	}
	#endregion


	#region UpdateYammerGroup
	[WFAction(ID = "{831812D1-5229-409F-B49E-FF29C2CE1CC7}" )]
    public class UpdateYammerGroup : DirectActionWF<UpdateYammerGroupInput, UpdateYammerGroupOutput> {

	    public string GroupDescription { get; protected set; }
		public string GroupName { get; protected set; }
		public string NewGroupName { get; protected set; }
		public int GroupPrivate { get; protected set; }

		[WFStoreProperty]
		public string TokenYammer { get; protected set; }


	    public UpdateYammerGroup( UpdateYammerGroupInput input )
		    : base( input ) {
	        this.GroupDescription = input.GroupDescription;
		    this.GroupName = input.GroupName;
			this.NewGroupName = input.NewGroupName;
		    this.GroupPrivate = input.GroupPrivate;
	    }


		protected void ValidateArguments() {
			if( string.IsNullOrWhiteSpace( GroupName ) ) {
				throw new ParameterEmptyException( "GroupName" );
			}
			// The new name is required, while GroupDescription is not checked and may reach
			// UpdateGroup as null or empty.
			if( string.IsNullOrWhiteSpace( NewGroupName ) ) {
				throw new ParameterEmptyException( "NewGroupName" );
			}
			if( string.IsNullOrWhiteSpace( TokenYammer ) ) {
				WriteToLog( "You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl );
				throw new HweException( "You must specify a valid Yammer authentication token." );
			}
		}

		protected override async Task<UpdateYammerGroupOutput> ActionBody() {
			RestoreStoreProperties();
			ValidateArguments();

			try {
				var yammer = new YammerClient( TokenYammer, 1000 );
				// Privacy is passed as true only when GroupPrivate is exactly 1; 0, 2 or negative
				// values all pass false.
				yammer.UpdateGroup( GroupName, NewGroupName, GroupDescription, GroupPrivate == 1);
			} catch( InvalidYammerTokenException ) {
				// Only token errors get the authentication address logged. They and every other
				// exception propagate, so success is logged only after UpdateGroup returns.
				WriteToLog( YammerClient.OwnAuthenticationUrl );
				throw;
			}

			WriteToLog( "Group '" + GroupName + "' has been updated." );
			var result = new UpdateYammerGroupOutput() { Succeded = true };
			return await Task.FromResult( result );
		}
	}
	#endregion
}
