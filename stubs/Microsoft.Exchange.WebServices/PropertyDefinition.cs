// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a property of the items or folders of a schema.
namespace Microsoft.Exchange.WebServices.Data
{
    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name) : base(name)
        {
        }
    }
}
