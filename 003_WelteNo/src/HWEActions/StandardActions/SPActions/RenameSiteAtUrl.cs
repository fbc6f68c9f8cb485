/*
 * Renames a SharePoint web to a new title. The constructor copies the site URL, title and
 * credential value from the input. ActionBody checks that a title was given, opens a client
 * context for Url, and sets the web's Title in a single query. It then returns an empty output.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    [WFAction(ID = "{365A0554-8AEC-4DD8-B432-662C82AF8773}")]
    public class RenameSiteAtUrl : DirectActionWF<RenameSiteAtUrlInput, RenameSiteAtUrlOutput>, ISPWF
    {

        public string Url { get; protected set; }

        public string Title { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        #region Constructor for WF Activity Framework
        public RenameSiteAtUrl(RenameSiteAtUrlInput input)
            : base(input)
        {
            #region Initialize input parameters
            this.Url = input.Url;
            this.Title = input.Title;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
            #endregion
        }
        #endregion


        #region Input arguments validation

        /// <summary>
        /// Only Title is required here; whatever Url holds is passed to CreateSPContext as it is.
        /// </summary>
        protected void ValidateArguments()
        {
            #region Required arguments validation

            if (string.IsNullOrWhiteSpace(Title))
            {
                throw new ParameterEmptyException("Title");
            }
            #endregion
        }

        #endregion

        protected override async Task<RenameSiteAtUrlOutput> ActionBody()
        {
            ValidateArguments();
            // The using block disposes the context once the rename query has finished, including
            // when the query throws.
            using (var SP = await CreateSPContext(Url))
            {
                // Assigning Title and calling Update() share one query callback, so the rename
                // goes out as one request; without Update() the new title would not be persisted
                // on the web.
                await SP.NewQuery().ExecuteQueryAsync(() =>
                {
                    SP.web.Title = this.Title;
                    SP.web.Update();
                });
            }
            return new RenameSiteAtUrlOutput();
        }
    }
}
