// Stand-in for Microsoft.Office.Word.Server.Service (Word Automation Services, a server): the proxy a web application
// reaches the service by; it keeps the queue of started jobs. Nothing converts documents here.
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.Word.Server.Service
{
    public class WordServiceApplicationProxy : SPServiceApplicationProxy
    {
        internal List<Conversions.ConversionJob> Jobs { get; } = new List<Conversions.ConversionJob>();
    }
}
