// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): a conversion job;
// Start queues its files, not started, on the service.
using System;
using System.Collections.Generic;
using Microsoft.Office.Word.Server.Service;
using Microsoft.SharePoint;

namespace Microsoft.Office.Word.Server.Conversions
{
    public class ConversionJob
    {
        private readonly WordServiceApplicationProxy serviceApplicationProxy;

        public ConversionJob(WordServiceApplicationProxy serviceApplicationProxy)
        {
            this.serviceApplicationProxy = serviceApplicationProxy;
            JobId = Guid.NewGuid();
        }

        internal List<ConversionItemInfo> Items { get; } = new List<ConversionItemInfo>();

        public Guid JobId { get; private set; }

        public string Name { get; set; }

        public Guid SubscriptionId { get; set; }

        public SPUserToken UserToken { get; set; }

        public ConversionJobSettings Settings { get; } = new ConversionJobSettings();

        public void AddFile(string inputFile, string outputFile)
        {
            // The output file is ignored in this stub; Word Automation Services writes each
            // converted document to the output file given here.
            Items.Add(new ConversionItemInfo(inputFile));
        }

        public void Start()
        {
            serviceApplicationProxy.Jobs.Add(this);
        }
    }
}
