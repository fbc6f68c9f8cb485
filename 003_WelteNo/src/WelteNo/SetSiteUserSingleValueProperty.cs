/*
 * Sets a single-value user profile property through a SharePoint client context opened on the
 * stored admin URL. The property name comes from WellKnownField, or from the free-text Property
 * input when that field is "!Custom". ActionBody opens the admin context, validates, and ensures
 * the user on the admin web. It then passes the user's LoginName to PeopleManager, running
 * ExecuteQuery once per step.
 */
namespace WelteNo
{
	using System;

	using Microsoft.SharePoint.Client;
	using Microsoft.SharePoint.Client.UserProfiles;

	using Microsoft.Online.SharePoint.TenantAdministration;
	using Microsoft.Online.SharePoint.TenantManagement;

	using System.Threading.Tasks;

	using FenmeBex.Activities.Common;

	using Newtonsoft.Json;

	using ExifUtils;

	[WFAction(ID = "{AD2369EA-2AAE-419C-B276-61C393C07735}")]
	public class SetSiteUserSingleValueProperty : DirectActionWF<SetSiteUserSingleValuePropertyInput, SetSiteUserSingleValuePropertyOutput>
	{
		public string Property { get; set; }
		public string WellKnownField { get; set; }
		public string PropertyName { get; protected set; }
		public string Value { get; set; }
		public string User { get; set; }
		public string SiteUrl { get; set; }

        [WFStoreProperty]
        public string SPAdminUrl { get; set; }

        [WFStoreProperty]
		public string LoginPassSharePointAdmin { get; protected set; }

		public SetSiteUserSingleValueProperty(SetSiteUserSingleValuePropertyInput input)
			: base(input)
		{
			this.Property = input.Property;
			this.Value = input.Value;
			this.User = input.User;
			this.WellKnownField = input.WellKnownField;
			this.SiteUrl = input.SiteUrl;
		}

		public void ValidateArguments()
		{
			// WellKnownField "!Custom" with Property "Department" gives "Department". Any other
			// WellKnownField is used itself, and a null one leaves PropertyName null, so the next
			// check throws.
			this.PropertyName = this.WellKnownField != "!Custom" ? this.WellKnownField : this.Property;

			if (String.IsNullOrWhiteSpace(this.PropertyName))
			{
				throw new ParameterEmptyException("PropertyName");
			}
			if (String.IsNullOrWhiteSpace(this.User))
			{
				throw new ParameterEmptyException("User");
			}
			if (String.IsNullOrWhiteSpace(this.SiteUrl))
			{
				// An empty SiteUrl falls back to TargetUri, so the Uri check below then tests the
				// target's address.
				this.SiteUrl = TargetUri.ToString();
			}
			try
			{
				var test = new Uri(this.SiteUrl);
			}
			catch
			{
				throw new ParameterException("The specified SiteUrl has wrong format.");
			}
		}

		protected override async Task<SetSiteUserSingleValuePropertyOutput> ActionBody()
		{
            using (SharePoint adminSP = new SharePoint(this.GetClientContextByTokenOrLoginPass(new Uri(this.SPAdminUrl), this)))
			{
				adminSP.WriteToLog += WriteToLog;
				adminSP.WriteToServerLog += WriteToServerLog;

				ValidateArguments();

				User user = adminSP.cnt.Web.EnsureUser(this.User);
				adminSP.cnt.Load(user);
				// The user has to be loaded here before LoginName can be read for the profile
				// call.
				adminSP.cnt.ExecuteQuery();

				PeopleManager manager = new PeopleManager(adminSP.cnt);
				manager.SetSingleValueProfileProperty(user.LoginName, this.PropertyName, this.Value);
				adminSP.cnt.ExecuteQuery();
			}
			return new SetSiteUserSingleValuePropertyOutput { Succeded = true };
		}
	}
}
