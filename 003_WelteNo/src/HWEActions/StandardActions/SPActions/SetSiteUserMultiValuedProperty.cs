/*
 * Writes a multi-valued user profile property for one user. The constructor copies the raw inputs.
 * ValidateArguments resolves the property name, turns the untyped Values object into a list of
 * strings, requires User, and defaults and format-checks SiteUrl. ActionBody opens an admin
 * context and, in a first query, ensures the user to obtain its login name. A second query then
 * calls PeopleManager.SetMultiValuedProfileProperty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using FenmeBex.Activities.Common;
using HWE2013Common.EscCommon.SharepointCore.AD;
using HWE2013Common.Utils;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;

namespace WelteNo
{

    #region Input/Output Common Arguments Sets
    public class SetSiteUserMultiValuedPropertyInput : WFActionInput
    {
        public string Property { get; set; }
        public Object Values { get; set; }
        public string User { get; set; }
        public string WellKnownField { get; set; }
        public string SiteUrl { get; set; }

    }

    public class SetSiteUserMultiValuedPropertyOutput : WFActionOutput
    {
    }
    #endregion

    #region Action Implementation (SetSiteUserMultiValuedProperty)

    [WFAction(ID = "{7938D277-5B5A-4417-93DF-0BA2C7C9674E}")]
    public class SetSiteUserMultiValuedProperty : DirectActionWF<SetSiteUserMultiValuedPropertyInput, SetSiteUserMultiValuedPropertyOutput>

    {
        /// <summary>
        /// User's profile property name (aka. "AboutMe")
        /// </summary>
        public string Property { get; set; }

        public string WellKnownField { get; set; }

        /// <summary>
        /// Set only by ValidateArguments, from either WellKnownField or Property.
        /// </summary>
        public string PropertyName{get;protected set;}
        /// <summary>
        /// profile properties values (aka. some data to replace existing one)
        /// </summary>
        public Object ValuesTmp{get;set;}

        /// <summary>
        /// Filled by ValidateArguments from ValuesTmp; it stays null until that method runs.
        /// </summary>
        public IList<string> Values { get; set; }


        public string User { get; set; }

        public string SiteUrl { get; set; }


        #region WfStore arguments
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }

        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        #endregion

        #region Constructor for WF Activity Framework
        public SetSiteUserMultiValuedProperty(SetSiteUserMultiValuedPropertyInput input)
            : base(input)
        {
            #region Initialize input parameters
            this.Property = input.Property;
            this.ValuesTmp = input.Values;
            this.User = input.User;
            this.WellKnownField = input.WellKnownField;
            this.SiteUrl = input.SiteUrl;
            #endregion
        }
        #endregion


        #region "Activity stuff"
        public void ValidateArguments()
        {
            // With WellKnownField "!Custom" and Property "AboutMe" the result is "AboutMe". Any
            // other WellKnownField, including null, is used as it is, so a null WellKnownField
            // makes the check below throw.
            PropertyName = WellKnownField != "!Custom" ? WellKnownField : Property;

            if (string.IsNullOrWhiteSpace(PropertyName))
            {
                throw new ParameterEmptyException("PropertyName");
            }

            // application/json
            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                // The dynamic cast defers overload resolution of TryGetDictionary to the runtime
                // type of ValuesTmp.
                if (TryGetDictionary((dynamic)ValuesTmp, out values))
                {
                    // Only the dictionary values are kept, and a null value becomes an empty
                    // string: {"a":"x","b":null} gives ["x",""].
                    Values = new List<string>((from value in values select (value.Value ?? "").ToString()));
                }
                else
                {
                    // A false result is rethrown below with the "Can't parse property values."
                    // prefix followed by an empty message.
                    throw new Exception("");
                }
            }
            catch (Exception err)
            {
                throw new Exception("Can't parse property values. " + err.Message);
            }
            if (string.IsNullOrWhiteSpace(User))
            {
                throw new ParameterEmptyException("User");
            }

            if (string.IsNullOrWhiteSpace(SiteUrl))
            {
                // A blank SiteUrl falls back to the action's TargetUri.
                this.SiteUrl = TargetUri.ToString();
            }

            Uri spSite;
            try
            {
                // The constructor accepts only absolute URIs, so a relative or malformed SiteUrl
                // is reported as a ParameterException.
                spSite = new Uri(SiteUrl);
            }
            catch
            {
                throw new ParameterException("The specified SiteUrl has wrong format.");
            }
        }

        protected override async Task<SetSiteUserMultiValuedPropertyOutput> ActionBody()
        {
            ValidateArguments();
            using (var adminSP = await CreateAdminSPContext())
            {
                Microsoft.SharePoint.Client.User user = null;
                var manager = new PeopleManager(adminSP.cnt);

                // The first query must finish before the second callback reads user.LoginName,
                // because EnsureUser's result is loaded only by this query.
                await adminSP.NewQuery().ExecuteQueryAsync(() =>
                {
                    user = adminSP.cnt.Web.EnsureUser(User);
                    adminSP.cnt.Load(user);
                });

                await adminSP.NewQuery().ExecuteQueryAsync(() =>
                {
                    // Values replaces the property's contents with the parsed list for the named
                    // property.
                    manager.SetMultiValuedProfileProperty(user.LoginName, PropertyName, Values);
                });
            }

            return new SetSiteUserMultiValuedPropertyOutput();
        }
        #endregion
    }
    #endregion
}
