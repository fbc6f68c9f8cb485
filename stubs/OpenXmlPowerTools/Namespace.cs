// Stand-in for OpenXmlPowerTools (not served): AddWatermarkWordDocument imports the namespace and uses nothing from it;
// its only user, SendEmailWithWordBody, stays out of the build (README "Left out").
namespace OpenXmlPowerTools
{
    internal static class NamespaceMarker
    {
    }
}
