// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a property that views and filters name.
namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        protected PropertyDefinitionBase(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
