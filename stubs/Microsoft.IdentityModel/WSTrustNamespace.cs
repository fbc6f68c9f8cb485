// Stand-in for Microsoft.IdentityModel.Protocols.WSTrust (Windows Identity Foundation 3.5): 002 imports the namespace but uses none of its types.
namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    internal static class WSTrustNamespace
    {
    }
}
