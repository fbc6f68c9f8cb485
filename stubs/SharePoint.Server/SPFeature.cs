// Stand-in for Microsoft.SharePoint (server object model): an activated feature and the object it is activated on.
using System;

namespace Microsoft.SharePoint
{
    public class SPFeature
    {
        public SPFeature(Guid definitionId, object parent)
        {
            DefinitionId = definitionId;
            Parent = parent;
        }

        public Guid DefinitionId { get; private set; }

        public object Parent { get; private set; }
    }
}
