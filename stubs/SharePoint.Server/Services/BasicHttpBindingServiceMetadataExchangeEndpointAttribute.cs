// Stand-in for Microsoft.SharePoint.Client.Services (SharePoint's WCF hosting): marks a service that publishes
// its metadata over basic HTTP.
using System;

namespace Microsoft.SharePoint.Client.Services
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BasicHttpBindingServiceMetadataExchangeEndpointAttribute : Attribute
    {
    }
}
