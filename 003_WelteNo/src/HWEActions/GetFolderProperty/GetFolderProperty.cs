/*
 * Reads one entry from a SharePoint folder's property bag and returns it URL-decoded. ActionBody
 * validates ListItemUrl and PropertyName and opens a context with TokenOrLoginPass. It loads the
 * folder's Properties, copies them into a dictionary, looks PropertyName up there and writes the
 * decoded string to OutputText.
 */
using System;
using System.Threading.Tasks;
using PathIO = System.IO.Path;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using static FenmeBex.Activities.Common.SpExtensions;
using System.Collections.Generic;
using Microsoft.SharePoint.Client.WebParts;
using System.Web;

namespace WelteNo
{
    public class GetFolderPropertyInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string PropertyName { get; set; }
        public string TokenOrLoginPass { get; set; } 
    }

    public class GetFolderPropertyOutput : WFActionOutput
    {
        /// <summary>
        /// Holds the decoded property value, so a stored value of a%20b%2Bc comes back as a b+c.
        /// </summary>
        public string OutputText { get; set; }
    }

    [WFAction(ID = "{a5f09359-d428-4d2d-953f-133e1bd3e89e}")]
    public class GetFolderProperty: DirectActionWF<GetFolderPropertyInput, GetFolderPropertyOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }
        /// <summary>
        /// Key of the property-bag entry to read.
        /// </summary>
        public string PropertyName { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public GetFolderProperty(GetFolderPropertyInput input) : base(input)
        {
            ListItemUrl = input.ListItemUrl;
            PropertyName = input.PropertyName;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListItemUrl)) throw new ParameterEmptyException("ListItemUrl");
            if (string.IsNullOrWhiteSpace(PropertyName)) throw new ParameterEmptyException("PropertyName");
        
        }

        protected override async Task<GetFolderPropertyOutput> ActionBody()
        {
            ValidateArguments();
            var SP = await CreateContextAsyncEx(ListItemUrl, TokenOrLoginPass);
            var output = new GetFolderPropertyOutput();

            SP.NewQuery().ExecuteQuery(() => {
                var currentWeb = SP.cnt.Web;
                Folder folder = currentWeb.GetFolderByServerRelativeUrl(GetRelativeUrl(ListItemUrl));
                SP.cnt.Load(folder, x => x.Properties);
                // The inner ExecuteQuery loads Properties before FieldValues is enumerated below.
                SP.cnt.ExecuteQuery();

                // The copy uses the default case-sensitive comparer, so PropertyName must match
                // the case of the stored key exactly.
                Dictionary<string, object> AdditionalProperties = new Dictionary<string, object>();

                foreach(var property in folder.Properties.FieldValues)
                {
                    AdditionalProperties.Add(property.Key, property.Value);
                }

                // A missing key throws KeyNotFoundException and a value that is not a string
                // throws InvalidCastException, while a null value decodes to null.
                output.OutputText = HttpUtility.UrlDecode((string)AdditionalProperties[PropertyName]);

               
            });

            return output;
        }
    }
}
