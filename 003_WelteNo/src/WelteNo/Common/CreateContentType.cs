/*
 * Creates a site content type from workflow input. The constructor copies the input fields into
 * properties, and ActionBody checks them. It then builds a ContentTypeCreationInformation whose
 * parent is looked up by id, and adds it to the web's content types through the SharePoint
 * wrapper. Nothing is read back, so the output is empty.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// This is a direct action that creates a new site content type.
    /// </summary>
    [WFAction(ID = "{F63BCF9C-3877-4D52-A018-8BCCD0ABB66D}")]
    public class CreateContentType : DirectActionWF<CreateContentTypeInput, CreateContentTypeOutput>, ISPWF
    {
        public string GroupName { get; protected set; }
        /// <summary>
        /// Required. 
        /// </summary>
        public string Title { get; protected set; }
        /// <summary>
        /// Required
        /// </summary>
        public string ParentName { get; protected set; }
        public string Description { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }
        public string SiteUrl { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public CreateContentType(CreateContentTypeInput input)
            : base(input)
        {
            // Values are copied as given; they are checked only later in ValidateArguments, when
            // the action runs.
            GroupName = input.GroupName;
            Title = input.Title;
            ParentName = input.ParentName;
            Description = input.Description;
            TokenOrLoginPass = input.TokenOrLoginPass;
            SiteUrl = input.SiteUrl;
        }

        protected void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(Title))
            {
                throw new ParameterEmptyException("Title");
            }
            if (String.IsNullOrWhiteSpace(ParentName))
            {
                throw new ParameterEmptyException("ParentName");
            }
            // A blank SiteUrl skips the format check and goes to the wrapper unchanged; a
            // non-blank one must parse as an absolute URI, so a relative path such as sites/team
            // is rejected.
            if (!String.IsNullOrWhiteSpace(SiteUrl))
            {
                try
                {
                    Uri tempUri = new Uri(SiteUrl);
                }
                catch (Exception)
                {
                    // Any parse failure, not only UriFormatException, is replaced by this one
                    // ParameterException, and the original exception is dropped.
                    throw new ParameterException("The specified SiteUrl has invalid format.");
                }
            }
        }

        protected override async Task<CreateContentTypeOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl);
            // ParentName is passed to GetById as a content type id, not as a display name; the
            // lookup is only queued here and resolves when the query runs.
            ContentTypeCreationInformation info =
                new ContentTypeCreationInformation
                {
                    Description = Description,
                    Group = GroupName,
                    Name = Title,
                    ParentContentType = SP.cnt.Web.ContentTypes.GetById(ParentName)
                };

            // Load is queued on the context before ExecuteQuery is given the Add delegate, so the
            // collection load is already pending ahead of the Add.
            SP.cnt.Load(SP.web.ContentTypes);
            await SP.ExecuteQuery(() => SP.web.ContentTypes.Add(info));

            CreateContentTypeOutput output = new CreateContentTypeOutput();
            return output;
        }
    }
}
