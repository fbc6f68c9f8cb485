// Stand-in for Microsoft.SharePoint.Administration (server object model): the in-memory farm, its property bag,
// services, solutions and registered app principals.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        /// <summary>
        /// The farm this process belongs to.
        /// </summary>
        public static SPFarm Local { get; set; }

        public Hashtable Properties { get; } = new Hashtable();

        public SPServiceCollection Services { get; } = new SPServiceCollection();

        public SPSolutionCollection Solutions { get; } = new SPSolutionCollection();

        public List<SPAppPrincipal> AppPrincipals { get; } = new List<SPAppPrincipal>();

        /// <summary>
        /// Saves the farm's settings: the in-memory farm is its own configuration database.
        /// </summary>
        public void Update()
        {
        }
    }
}
