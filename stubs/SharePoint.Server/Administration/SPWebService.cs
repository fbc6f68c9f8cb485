// Stand-in for Microsoft.SharePoint.Administration (server object model): the web service that holds web applications
// and writes their web.config modifications into their web.config.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebService : SPService
    {
        public SPWebService(string name) : base(name)
        {
        }

        public List<SPWebApplication> WebApplications { get; } = new List<SPWebApplication>();

        /// <summary>
        /// Takes out of each web.config the nodes of modifications no longer listed, then ensures the listed ones.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
            foreach (var application in WebApplications)
            {
                foreach (var gone in application.AppliedModifications.Except(application.WebConfigModifications).ToList())
                {
                    foreach (XmlNode node in application.WebConfig.SelectNodes(gone.Path + "/" + gone.Name))
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    application.AppliedModifications.Remove(gone);
                }
                foreach (var modification in application.WebConfigModifications.OrderBy(m => m.Sequence))
                {
                    var parent = application.WebConfig.SelectSingleNode(modification.Path);
                    if (parent.SelectSingleNode(modification.Name) == null)
                    {
                        var fragment = application.WebConfig.CreateDocumentFragment();
                        fragment.InnerXml = modification.Value;
                        parent.AppendChild(fragment);
                    }
                    if (!application.AppliedModifications.Contains(modification))
                    {
                        application.AppliedModifications.Add(modification);
                    }
                }
            }
        }
    }
}
