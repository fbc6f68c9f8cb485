// Stand-in for Microsoft.SharePoint.Administration (server object model): the services of the farm.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>() where T : SPService
        {
            return GetValue<T>("");
        }

        public T GetValue<T>(string name) where T : SPService
        {
            return this.OfType<T>().FirstOrDefault(s => s.Name == name);
        }
    }
}
