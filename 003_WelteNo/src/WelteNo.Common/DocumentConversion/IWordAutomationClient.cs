using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelteNo.Common.DocumentConversion
{
    /// <summary>
    /// A client of the farm's document conversion service (Word Automation Services).
    /// </summary>
    public interface IWordAutomationClient
    {
        Task<Guid> StartConversionJob(StartConversionSettings settings);
        Task<string> ConversionJobStatus(string siteUrl, Guid jobId);
        Task<IEnumerable<string>> ConversionJobErrors(string siteUrl, Guid jobId);
    }
}
