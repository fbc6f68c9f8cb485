// Stand-in for Microsoft.SharePoint.Client.Services (SharePoint's WCF hosting): the .svc factory that makes a
// MultipleBaseAddressWebServiceHost.
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace Microsoft.SharePoint.Client.Services
{
    public class MultipleBaseAddressWebServiceHostFactory : ServiceHostFactory
    {
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            return new MultipleBaseAddressWebServiceHost(serviceType, baseAddresses);
        }
    }
}
