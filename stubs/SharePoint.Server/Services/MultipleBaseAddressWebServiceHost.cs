// Stand-in for Microsoft.SharePoint.Client.Services (SharePoint's WCF hosting): a REST service host over the
// framework's WebServiceHost.
using System;
using System.ServiceModel.Web;

namespace Microsoft.SharePoint.Client.Services
{
    public class MultipleBaseAddressWebServiceHost : WebServiceHost
    {
        public MultipleBaseAddressWebServiceHost(Type serviceType, params Uri[] baseAddresses) : base(serviceType, baseAddresses)
        {
        }
    }
}
