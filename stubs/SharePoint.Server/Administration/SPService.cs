// Stand-in for Microsoft.SharePoint.Administration (server object model): a named service of the farm.
namespace Microsoft.SharePoint.Administration
{
    public class SPService
    {
        public SPService(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
