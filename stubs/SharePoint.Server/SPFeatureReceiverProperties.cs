// Stand-in for Microsoft.SharePoint (server object model): what a feature receiver is told about the feature.
namespace Microsoft.SharePoint
{
    public class SPFeatureReceiverProperties
    {
        public SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; private set; }
    }
}
