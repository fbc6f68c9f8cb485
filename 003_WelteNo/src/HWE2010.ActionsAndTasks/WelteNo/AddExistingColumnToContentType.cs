/*
 * Adds an existing site column to a site content type as a workflow action. The designer input
 * carries the column title or internal name, the content type name, the credentials and the site
 * URL, and the constructor copies them onto the action. ActionBody validates them, opens a
 * SharePoint connection, resolves the column through GetField, loads the content type's field
 * links, and adds a link only when no existing link has the column's internal name. The output
 * carries no data, so success shows only as the absence of an exception.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class AddExistingColumnToContentTypeInput : WFActionInput
    {
        /// <summary>
        /// The name of site column
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Title", Description = "Title")]
        public string Title { get; set; }

        /// <summary>
        /// Content Type Name
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Content Type Name", Description = "Content Type Name")]
        public string ContentTypeName { get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Token Or LoginPass")]
        public string TokenOrLoginPass { get; set; }
        
        /// <summary>
        /// Site URL
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Site URL", Description = "The URL of targeted site. Enter 'current' for the current site.")]
        public string SiteUrl { get; set; }
    }

    /// <summary>
    /// Designer output
    /// </summary>
    public class AddExistingColumnToContentTypeOutput : WFActionOutput
    {
    }
    /// <summary>
    /// Add existing column to content type
    /// </summary>
    [WFAction(ID = "{3FAFCAFB-950F-4EB1-85BE-49F3275DFA05}")]
    public class AddExistingColumnToContentType : DirectActionWF<AddExistingColumnToContentTypeInput, AddExistingColumnToContentTypeOutput>, ISPWF
    {
		/// <summary>
        /// The name of site column
        /// </summary>
        public string Title {  get; protected set; }

        /// <summary>
        /// Content Type Name
        /// </summary>
        public string ContentTypeName {  get; protected set; }
        
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string TokenOrLoginPass {  get; protected set; }
        
        /// <summary>
        /// Site URL
        /// </summary>
        public string SiteUrl {  get; protected set; }
        
        /// <summary>
        /// Token to communicate with SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string TokenSharePoint {  get; protected set; }

        /// <summary>
        /// Token to communicate with SPAutoLogon.
        /// </summary>
        [WFStoreProperty]
        public string TokenSPAutoLogon {  get; protected set; }
        
        /// <summary>
        /// LoginPass to communicate with SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassSharePoint {  get; protected set; }
        
        /// <summary>
        /// designer constructor
        /// </summary>
        public AddExistingColumnToContentType(AddExistingColumnToContentTypeInput input) : base(input)
        {
            // Input values are copied once here, and ValidateArguments later checks these copies
            // rather than the input object.
            this.Title = input.Title;
			this.ContentTypeName = input.ContentTypeName;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
			this.SiteUrl = input.SiteUrl;
        }
        
        /// <summary>
        /// activity validations
        /// </summary>
        protected void ValidateArguments()
        {
           // Title and ContentTypeName are required, and null, empty or whitespace-only values
           // fail before any SharePoint call is made; Title is checked first, so when both are
           // blank only Title is reported.
           if (string.IsNullOrWhiteSpace(Title))
            {
                throw new ParameterEmptyException(nameof(this.Title));
            }
            if (string.IsNullOrWhiteSpace(ContentTypeName))
            {
                throw new ParameterEmptyException(nameof(this.ContentTypeName));
            }

            if (!string.IsNullOrWhiteSpace(SiteUrl))
            {
                try
                {
                    if (SiteUrl != "current")
                        new Uri(SiteUrl);
                }
                catch (Exception)
                {
                    // Any parse failure is rethrown as a ParameterException with a fixed message,
                    // whatever its exception type, so the original detail is not passed on.
                    throw new ParameterException("The specified SiteUrl has invalid format.");
                }
            }
        }
        
		 /// <summary>
        /// Add existing column to content type action execution
        /// </summary>
        protected override async Task<AddExistingColumnToContentTypeOutput> ActionBody()
        {
            // Validation runs before the connection is opened, so invalid input never reaches
            // SharePoint.
            ValidateArguments();
            // The connection is disposed when this block ends, so every query made through SP has
            // to finish inside it.
            using (var SP = this.EnsureSharePoint())
            {
                // The column is resolved before the content type, so a missing column fails with
                // an HweException from GetField before the content type lookup runs.
                var field = GetField(SP);
                var contentType = SP.web.ContentTypes.GetByNameOrId(ContentTypeName);
                if (contentType == null)
                {
                    throw new Exception(string.Format("Could not find content type '{0}'.", ContentTypeName));
                }
                // FieldLinks must be loaded here because the check below enumerates them on the
                // client.
                SP.NewQuery().ExecuteQuery(() => SP.cnt.Load(contentType, c => c.FieldLinks));
                // Links are matched by the column's internal name rather than its title, so
                // running the action twice with the same column adds the link only once.
                if (!contentType.FieldLinks.Any(f => f.Name == field.InternalName))
                {
                    var info = new FieldLinkCreationInformation
                    {
                        Field = field
                    };
                    // The add and Update(true) run in one query, and passing true to
                    // ContentType.Update also pushes the change to content types that inherit from
                    // this one.
                    SP.NewQuery().ExecuteQuery(() =>
                    {
                        contentType.FieldLinks.Add(info);
                        contentType.Update(true);
                    });
                }
            }
            return new AddExistingColumnToContentTypeOutput ();
        }
         /// <summary>
         /// Looks the column up in the web's AvailableFields, which also holds columns from parent
         /// sites, by internal name or title. It loads the column so that ActionBody can read
         /// InternalName.
         /// </summary>
         private Field GetField(SharePoint SP)
        {
            Field field = null;
            try
            {
                SP.NewQuery().ExecuteQuery(() =>
                {
                    field = SP.web.AvailableFields.GetByInternalNameOrTitle(Title);
                    SP.cnt.Load(field);
                });

                // This null check sits inside the try, so its message is wrapped as well, and a
                // missing column 'X' ends up as "Error getting site column 'X'. Could not find
                // site column 'X'."
                if (field == null)
                {
                    throw new Exception(string.Format("Could not find site column '{0}'.", Title));
                }
            }
            catch (Exception ex)
            {
                // Every failure, including server errors from the query, becomes an HweException
                // that names the column and keeps the original as its inner exception.
                throw new HweException(string.Format("Error getting site column '{0}'. {1}", Title, ex.Message), ex);
            }
            return field;
        }
    }
}
