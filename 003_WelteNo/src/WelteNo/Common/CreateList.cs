/*
 * Creates a SharePoint list from a named template and returns the new list's absolute URL.
 * ActionBody validates the input and resolves the template through GetListTemplate, which searches
 * the site's custom list templates first and then the web's own templates. It then adds the list
 * and runs a second query to read the root folder's server-relative URL. Every query goes through
 * the same wrapper and context, so the steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// This is a direct action that creates a new SharePoint list on site.
    /// </summary>
    [WFAction(ID = "{9B985E38-F185-481C-9A8C-B0C263FAD65E}")]
    public class CreateList : DirectActionWF<CreateListInput, CreateListOutput>, ISPWF
    {
        public string Title { get; protected set; }
        public string ListDescription { get; protected set; }
        /// <summary>
        /// Gets or sets custom list template list name
        /// </summary>
        public string TemplateName { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }
        public string SiteUrl { get; protected set; }

        [WFStoreProperty()]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty()]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty()]
        public string LoginPassSharePoint { get; protected set; }

        public CreateList(CreateListInput input)
            :base(input)
        {
            Title = input.Title;
            ListDescription = input.ListDescription;
            TemplateName = input.TemplateName;
            TokenOrLoginPass = input.TokenOrLoginPass;
            SiteUrl = input.SiteUrl;
        }

        protected void ValidateArguments()
        {
            // Only TemplateName is required; a blank Title is not checked here and goes straight
            // into the creation info.
            if (String.IsNullOrWhiteSpace(TemplateName))
            {
                throw new ParameterEmptyException("TemplateName");
            }
            // A blank SiteUrl skips the check; otherwise it must parse as an absolute URI, or the
            // parse error becomes a ParameterException.
            if (!String.IsNullOrWhiteSpace(SiteUrl) )
            {
                try
                {
                    Uri tempUri = new Uri(SiteUrl);
                }
                catch (Exception)
                {
                    throw new ParameterException("The specified SiteUrl has invalid format.");
                }
            }
        }

        protected override async Task<CreateListOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl);
            Microsoft.SharePoint.Client.ListTemplate template = GetListTemplate(SP);
            // TemplateType is taken from the found template's kind, so it matches ListTemplate;
            // TemplateFeatureId is left empty.
            ListCreationInformation info =
                new ListCreationInformation
                {
                    ListTemplate = template,
                    TemplateType = (int)template.ListTemplateTypeKind,
                    Title = Title,
                    Description = ListDescription,
                    QuickLaunchOption = QuickLaunchOptions.Default,
                    TemplateFeatureId = Guid.Empty
                };
            // Initialised to null because it is assigned inside the lambda, and the compiler
            // cannot prove the lambda ran before lst is read below.
            List lst = null;
            await SP.ExecuteQuery(() => lst = SP.web.Lists.Add(info));
            CreateListOutput output = new CreateListOutput();
            // Runs only after the Add query and loads just the root folder's ServerRelativeUrl,
            // which the URL below needs.
            await SP.ExecuteQuery(() => SP.cnt.Load(lst.RootFolder, f => f.ServerRelativeUrl));
            // Plain concatenation with no separator inserted; the slash comes from
            // ServerRelativeUrl, which starts with one.
            output.ListUrl = SP.SiteRootUri + lst.RootFolder.ServerRelativeUrl;

            return output;
        }

        protected Microsoft.SharePoint.Client.ListTemplate GetListTemplate(SharePoint sp)
        {
            try
            {
                ListTemplateCollection templatesCollection = null;

                ClientContext context = sp.cnt;
                // Copied into a local, so the filter lambda captures a plain string rather than
                // this action.
                string templateName = TemplateName;

                // Each lookup runs as its own new query, and the collection is loaded with a Where
                // filter on Name, so only matching templates come back.
                sp.NewQuery().ExecuteQuery(() =>
                {
                    templatesCollection = context.Site.GetCustomListTemplates(sp.web);
                    context.Load(
                        templatesCollection,
                        list => list.Where(lst => lst.Name == templateName));
                });

                if (templatesCollection.Any())
                {
                    // If several templates share the name, the first one returned is used.
                    return templatesCollection.First();
                }
                else
                {
                    // Falls back to the web's ListTemplates only when no custom template matched
                    // the name.
                    sp.NewQuery().ExecuteQuery(() =>
                    {
                        templatesCollection = context.Web.ListTemplates;
                        context.Load(
                            templatesCollection,
                            list => list.Where(lst => lst.Name == templateName));
                    });
                    if (templatesCollection.Any())
                    {
                        return templatesCollection.First();
                    }
                    throw new HweException(
                        String.Format("Could not find the specified list template '{0}'.", TemplateName)
                    );
                }
            }
            catch (Exception ex)
            {
                // Every failure is wrapped again here, including the not-found HweException thrown
                // above, so a missing template surfaces as the error-getting message followed by
                // the not-found text.
                throw new HweException(String.Format("Error getting list template '{0}'. {1}", TemplateName, ex.Message), ex); 
            }
        }
    }
}
