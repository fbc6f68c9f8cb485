// Stand-in for Microsoft.SharePoint.Administration (server object model): one change a web application makes to its
// web.config (Name is the XPath of the node under Path).
namespace Microsoft.SharePoint.Administration
{
    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode
        }

        public string Owner { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public SPWebConfigModificationType Type { get; set; }

        public uint Sequence { get; set; }

        public string Value { get; set; }
    }
}
