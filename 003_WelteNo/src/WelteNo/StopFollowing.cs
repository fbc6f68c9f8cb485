/*
 * Stops following a site, a document or a list item through SharePoint's SocialFollowingManager.
 * FollowSubject and FollowType from the input decide which kind of actor is built. A SharePoint
 * helper is created from the site URL and the token or login pair, and the stop call runs inside
 * the helper's Execute wrapper. SP.Throw comes after that, before the success log.
 */
namespace WelteNo {
	#region Using Directives

	using System;
	using System.Threading.Tasks;
	using FenmeBex.Activities.Common;
	using WelteNo.Common;
	using Microsoft.SharePoint.Client.Social;

	#endregion

	#region StopFollowingInput
	public class StopFollowingInput : WFActionInput {
		#region Input Parameters

		public string FollowSubject { get; set; }

		public int FollowType { get; set; }
		
		public string TokenOrLoginPass { get; set; }

        public string SiteUrl { get; set; }

		#endregion
	}
	#endregion


	#region StopFollowingOutput
	public class StopFollowingOutput : WFActionOutput {

	}
	#endregion


	#region StopFollowing
	[WFAction( ID = "{C4FCE8E4-68A6-47A8-8619-68E9A86B8F5F}" )]
	public class StopFollowing : DirectActionWF<StopFollowingInput, StopFollowingOutput>, ISPWF {

		public string FollowSubject { get; protected set; }
		public int FollowType { get; protected set; }
		public string TokenOrLoginPass { get; protected set; }
		public string SiteUrl { get; protected set; }

		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }


		public StopFollowing( StopFollowingInput input )
			: base( input ) {
			FollowSubject = input.FollowSubject;
			FollowType = input.FollowType;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}


		protected void ValidateArguments() {
			if( String.IsNullOrWhiteSpace( FollowSubject ) ) {
				throw new ParameterEmptyException( "FollowSubject" );
			}
		}

		protected override async Task<StopFollowingOutput> ActionBody() {
			RestoreStoreProperties();
			ValidateArguments();

            SharePoint SP = new SharePoint(this, SiteUrl, TokenOrLoginPass, hardFail: true);

            // prepare info for the URI to stop following
            SocialActorInfo info;
            // Type 2 targets a site and type 1 a document by URI. Any other value, including 0 and
            // negatives, falls to the list-item case, which needs FollowSubject to hold a number
            // because StringToInt turns it into the actor Id.
            switch (FollowType) {
                case 2: // site
                    info = new SocialActorInfo {
                        ActorType = SocialActorType.Site,
                        ContentUri = FollowSubject,
                    };
                    break;
                case 1: // Document, User or Tag
                    info = new SocialActorInfo {
                        ActorType = SocialActorType.Document,
                        ContentUri = FollowSubject,
                    };
                    break;
                default: // ListItem is stopped being followed for
                    info = new SocialActorInfo {
                        ActorType = SocialActorType.ListItem,
                        Id = SharePointUtility.StringToInt(FollowSubject)
                    };
                    break;
            }

			// stop following the URI
            SP.Execute(() => {
				// The stop call uses the helper's client context. The success log and result
				// follow SP.Throw, so they are reached only if that call returns normally.
				new SocialFollowingManager(SP.Context).StopFollowing(info);
			});
            SP.Throw();

			WriteToLog( "Following has been stopped." );
			var result = new StopFollowingOutput() { Succeded = true };
			return await Task.FromResult( result );
		}
	}
	#endregion
}
