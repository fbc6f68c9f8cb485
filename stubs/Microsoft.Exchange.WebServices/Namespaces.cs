// Stand-in for the EWS Managed API's Microsoft.Exchange.WebServices.Autodiscover (Exchange is a server and no package
// is served): the project's files name this namespace in usings but use nothing from it; an internal marker type makes
// it exist.
namespace Microsoft.Exchange.WebServices.Autodiscover
{
    internal static class NamespaceMarker
    {
    }
}
