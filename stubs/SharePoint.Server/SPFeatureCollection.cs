// Stand-in for Microsoft.SharePoint (server object model): the features activated on a web.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFeatureCollection : List<SPFeature>
    {
        private readonly object parent;

        internal SPFeatureCollection(object parent)
        {
            this.parent = parent;
        }

        public SPFeature Add(Guid featureId)
        {
            return Add(featureId, false);
        }

        /// <summary>
        /// Activates the feature; activating an active feature is an error unless forced.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            var feature = this.FirstOrDefault(f => f.DefinitionId == featureId);
            if (feature != null && !force)
            {
                throw new SPException("Feature " + featureId + " is already activated.");
            }
            if (feature == null)
            {
                feature = new SPFeature(featureId, parent);
                Add(feature);
            }
            return feature;
        }

        public void Remove(Guid featureId)
        {
            Remove(featureId, false);
        }

        /// <summary>
        /// Deactivates the feature; deactivating an inactive feature is an error unless forced.
        /// </summary>
        public void Remove(Guid featureId, bool force)
        {
            if (RemoveAll(f => f.DefinitionId == featureId) == 0 && !force)
            {
                throw new SPException("Feature " + featureId + " is not activated.");
            }
        }
    }
}
