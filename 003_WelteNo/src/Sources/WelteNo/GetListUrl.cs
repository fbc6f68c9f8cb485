/*
 * Returns one of the standard URLs of a SharePoint list identified by its GUID. ActionBody first
 * checks that ListId is present and in GUID format. It then connects with the stored
 * TokenSharePoint and loads the list's default form and view URLs and its root folder URL in one
 * round trip. Finally it copies the one chosen by the UrlForm value cast from the input integer.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Web;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WelteNo
{
    public class GetListUrlInput : WFActionInput
    {
        public string ListId { get; set; }
        public int DisplayForm { get; set; }
        public GetListUrlInput()
            : base()
        { }
    }

    public class GetListUrlOutput : WFActionOutput
    {
        public string Variable { get; set; }
        public GetListUrlOutput()
            : base()
        { }
    }

    [WFAction(ID = "{64D64494-E267-497D-B0A4-2AAB9A91D035}")]
    public class GetListUrl : DirectActionWF<GetListUrlInput, GetListUrlOutput>
    {
        public string ListId { get; protected set; }
        public UrlForm DisplayForm { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        /// <summary>
        /// Input integers map by position, 0 Display to 4 Native; any other value matches no case
        /// and the action returns an empty string.
        /// </summary>
        public enum UrlForm
        {
            Display,
            Edit,
            New,
            DefaultView,
            Native
        }

        public GetListUrl(GetListUrlInput input)
            : base(input)
        {
            ListId = input.ListId;
            DisplayForm = (UrlForm)input.DisplayForm;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListId))
                throw new ParameterEmptyException("ListId");

            // Parsing up front turns a malformed id into a ParameterException that carries the
            // parser's message, rather than letting ActionBody throw the parser's own exception
            // later.
            try
            {
                Guid.Parse(ListId);
            }
            catch (Exception e)
            {
                throw new ParameterException("The specified ListId has invalid format. " + e.Message, e);
            }
        }

        protected override async Task<GetListUrlOutput> ActionBody()
        {
           string Variable = string.Empty;

           ValidateArguments();

           #region Открываем список
           SharePoint SP = SharePoint.Create(null, TokenSharePoint, true, true);

           var lst = SP.web.Lists.GetById(Guid.Parse(ListId));
           // All candidate URLs are requested in the same load, so whichever form is chosen needs
           // no second round trip.
           SP.Load(lst, list => list.Title,
                 list => list.DefaultEditFormUrl,
                 list => list.DefaultDisplayFormUrl,
                 list => list.DefaultNewFormUrl,
                 list => list.DefaultViewUrl,
                 list => list.RootFolder.ServerRelativeUrl
                 );

           await SP.ExecuteQueryAsync();
           #endregion

           switch (DisplayForm)
           {
              case UrlForm.Display:
                 Variable = lst.DefaultDisplayFormUrl;
                 break;
              case UrlForm.Edit:
                 Variable = lst.DefaultEditFormUrl;
                 break;
              case UrlForm.New:
                 Variable = lst.DefaultNewFormUrl;
                 break;
              case UrlForm.DefaultView:
                 Variable = lst.DefaultViewUrl;
                 break;
              case UrlForm.Native:
                 // Native returns the server-relative root folder URL, the only case that reads a
                 // nested property.
                 Variable = lst.RootFolder.ServerRelativeUrl;
                 break;
           }

           return new GetListUrlOutput()
           {
              Variable = Variable
           };
        }
    }
}
