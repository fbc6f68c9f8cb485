// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the properties to read of an item; the in-memory Exchange always gives them all.
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class PropertySet
    {
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);

        public PropertySet(params PropertyDefinitionBase[] additionalProperties) : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            AdditionalProperties = new List<PropertyDefinitionBase>(additionalProperties);
        }

        public BasePropertySet BasePropertySet { get; private set; }
        public List<PropertyDefinitionBase> AdditionalProperties { get; private set; }
    }
}
