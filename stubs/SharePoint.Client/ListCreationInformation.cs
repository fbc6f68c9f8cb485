// Stand-in for Microsoft.SharePoint.Client (CSOM): what a new list is made from.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int TemplateType { get; set; }
        public Guid TemplateFeatureId { get; set; }
        public QuickLaunchOptions QuickLaunchOption { get; set; }
        public ListTemplate ListTemplate { get; set; }
    }
}
