// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the workflows published on a web of the
// in-memory farm. A new web comes with the SharePoint 2013 workflows that its designers published, named in the host's
// appSettings key WorkflowSubscriptions (names separated by ';', default one: Approval).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.SharePoint.Client.WorkflowServices;

namespace Microsoft.SharePoint.Client.Farm
{
    internal partial class WebNode
    {
        public List<WorkflowSubscription> WorkflowSubscriptions { get; } = (ConfigurationManager.AppSettings["WorkflowSubscriptions"] ?? "Approval")
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(name => new WorkflowSubscription(null) { Id = Guid.NewGuid(), Name = name.Trim(), DefinitionId = Guid.NewGuid() }).ToList();
    }
}
