// Stand-in for Microsoft.SharePoint.Client (CSOM): a form of an in-memory list.
namespace Microsoft.SharePoint.Client
{
    public class Form : ClientObject
    {
        internal Form(ClientRuntimeContext context, PageType formType, string serverRelativeUrl) : base(context, () => serverRelativeUrl)
        {
            FormType = formType;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public PageType FormType { get; private set; }
        public string ServerRelativeUrl { get; private set; }
    }
}
