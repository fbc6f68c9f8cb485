/*
 * Updates one named property on a Yammer user's profile, chosen by email address, using a token
 * read after RestoreStoreProperties. Names starting with previous_companies[] or education[] are
 * list entries: the new comma-separated record is sent together with every existing record read
 * from the profile, in one multi-property update. work_telephone is split into a number and an
 * extension and sent as two updates. Any other name is sent as a single update with its value.
 */
using System.Runtime.Serialization.Json;
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using Newtonsoft.Json;

namespace WelteNo {
	#region Using Directives

	using System;
	using System.Net.Http;
	using System.Threading.Tasks;

	#endregion

	#region SetUserPropertyInYammerInput
	public class SetUserPropertyInYammerInput : WFActionInput {
		#region Input Parameters

		public string EmailAddress { get; set; }

		public string PropertyName { get; set; }

		public string PropertyValue { get; set; }

		#endregion
	}
	#endregion


	#region SetUserPropertyInYammerOutput
	public class SetUserPropertyInYammerOutput : WFActionOutput {

	}
	#endregion


	#region SetUserPropertyInYammer
	[WFAction( ID = "{3A9041AA-1ABB-41BE-8FF8-6DC8D2905DEA}" )]
	public class SetUserPropertyInYammer : DirectActionWF<SetUserPropertyInYammerInput, SetUserPropertyInYammerOutput> {

		public string EmailAddress { get; protected set; }
		public string PropertyName { get; protected set; }

		[WFStoreProperty]
		public string TokenYammer { get; protected set; }

		public string PropertyValue { get; protected set; }


		public SetUserPropertyInYammer( SetUserPropertyInYammerInput input )
			: base( input ) {
			EmailAddress = input.EmailAddress;
			PropertyName = input.PropertyName;
			PropertyValue = input.PropertyValue;
		}


		protected void ValidateArguments() {
			if( string.IsNullOrWhiteSpace( EmailAddress ) ) {
				throw new ParameterEmptyException( "EmailAddress" );
			}
			if( string.IsNullOrWhiteSpace( PropertyName ) ) {
				throw new ParameterEmptyException( "PropertyName" );
			}
			// A null value becomes empty so that the later Trim and Split calls do not throw on
			// null.
			if( PropertyValue == null ) {
				PropertyValue = string.Empty;
			}
			if( string.IsNullOrWhiteSpace( TokenYammer ) ) {
				WriteToLog( "You can generate a new Yammer authentication token at " + YammerClient.OwnAuthenticationUrl );
				throw new HweException( "You must specify a valid Yammer authentication token." );
			}
		}

		protected override async Task<SetUserPropertyInYammerOutput> ActionBody() {
			RestoreStoreProperties();
			ValidateArguments();

			try {
				var yammer = new YammerClient( TokenYammer, 1000 );

				// StartsWith accepts any suffix, so a name like previous_companies[]x also takes
				// this branch.
				if( PropertyName.StartsWith( "previous_companies[]" ) ) {
					SetLastEmployer( yammer, PropertyValue, EmailAddress );
				} else if( PropertyName.StartsWith( "education[]" ) ) {
					SetLastSchool( yammer, PropertyValue, EmailAddress );
				} else {
					switch( PropertyName ) {
						case "work_telephone":
							// Telephone and extenion stotred in a single property
							var phone = PropertyValue.Trim();
							var ext = string.Empty;
							// The last space separates the extension: " 555 1234 12 " trims to
							// "555 1234 12", which gives phone "555 1234" and extension "12". With
							// no space, num is -1, the whole value stays the phone, and the
							// extension is empty.
							var num = phone.LastIndexOf( ' ' );
							if( num > 0 ) {
								ext = phone.Substring( num + 1 );
								phone = phone.Substring( 0, num );
							}
							yammer.UpdateUserProperty( EmailAddress, PropertyName, phone );
							// The extension is written right after the number every time, even
							// when it is empty.
							yammer.UpdateUserProperty( EmailAddress, "work_extension", ext );
							break;
						default:
							yammer.UpdateUserProperty( EmailAddress, PropertyName, PropertyValue );
							break;
					}
				}
			} catch( InvalidYammerTokenException ) {
				WriteToLog( YammerClient.OwnAuthenticationUrl );
				throw;
			}

			WriteToLog( "Property '" + PropertyName + "' has been updated." );
			var result = new SetUserPropertyInYammerOutput() { Succeded = true };
			return await Task.FromResult( result );
		}

		protected void SetLastEmployer( YammerClient yammer, string PropertyValue, string EmailAddress ) {
			// Exactly five comma-separated fields are required, for example
			// "Acme,Dev,Tools,2010,2015". A field that itself contains a comma changes the count,
			// and the value is rejected.
			if( PropertyValue.Split( ',' ).Length != 5 ) {
				throw new ParameterException( "Property value must be a list of comma separated values. Example: employer,job title,job description,start year,end year" );
			}
			var p = new YammerClient.PropertyCollection();
			// The new record is added first and each existing employer is re-added after it, so
			// the update carries the full list, not only the new entry.
			p.Add( "previous_companies[]", PropertyValue );

			var user = yammer.RetrieveUserProfile( EmailAddress );
			// add place records to the property collection
			if( user.previous_companies != null ) {
				foreach( var employer in user.previous_companies ) {
					string[] data = { employer.employer, employer.position, employer.description, employer.start_year, employer.end_year };
					// Encode joins the five fields with commas, in the same order as the input
					// format, and null fields become empty text.
					p.Add( "previous_companies[]", Encode( data ) );
				}
			}

			yammer.UpdateMultipleUserProperties( EmailAddress, p );
		}

		/// <summary>
		/// Applies the same five-field rule and order as SetLastEmployer to education records taken
		/// from the profile's schools.
		/// </summary>
		protected void SetLastSchool( YammerClient yammer, string PropertyValue, string EmailAddress ) {
			if( PropertyValue.Split( ',' ).Length != 5 ) {
				throw new ParameterException( "Property value must be a list of comma separated values. Example: school name,degree/diploma,description,start year,end year" );
			}
			var p = new YammerClient.PropertyCollection();
			p.Add( "education[]", PropertyValue );

			var user = yammer.RetrieveUserProfile( EmailAddress );
			// add school records to the property collection
			if ( user.schools != null ) {
				foreach( var school in user.schools ) {
					string[] data = { school.school, school.degree, school.description, school.start_year, school.end_year };
					p.Add( "education[]", Encode( data ) );
				}
			}

			yammer.UpdateMultipleUserProperties( EmailAddress, p );
		}

        protected string Encode(string[] values)
        {
            return String.Join(",", values);
        }
	}
	#endregion
}
