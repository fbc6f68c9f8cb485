/*
 * Drives SharePoint Word Automation Services conversions. StartConversion submits a single-file
 * job and returns its id, and the caller later passes that id to GetConversionStatus or
 * GetErrorMessages to poll the job. Each call opens its own SPSite, finds the Word service
 * application proxy of that site's web application, and scopes the job to the site subscription
 * when one exists. Errors are logged to ULS and rethrown.
 */
using Microsoft.Office.Word.Server.Conversions;
using Microsoft.Office.Word.Server.Service;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using FileFormat = Microsoft.Office.Word.Server.Conversions.SaveFormat;

namespace FenmeBex.Activities.HWE2013
{
	/// <summary>
	/// SharePoint document conversion helper.
	/// </summary>
	internal class WordAutomation
	{
		#region Fields (2) 

		/// <summary>
		/// Proxies are matched by the full name of their runtime type, compared against this
		/// string.
		/// </summary>
		private const string WordServiceApplicationTypeName = "Microsoft.Office.Word.Server.Service.WordServiceApplicationProxy";
		private readonly LogULS logUls = new LogULS(Globals.ProductTitle);

		#endregion Fields 

		#region Methods (7) 

		// Public Methods (3) 

		public string GetConversionStatus(string siteUrl, Guid conversionJobId)
		{
			// Reduces the job counters to one of three words. Failed or Canceled takes priority:
			// InProgress=1 with Failed=1 gives "Failed". All counters at zero gives "Succeeded".
			try
			{
				using (SPSite site = new SPSite(siteUrl))
				{
					ConversionJobStatus cs = CreateConversionJobStatusInstance(site, conversionJobId);
					var status = "Succeeded";
					if (cs.InProgress > 0 || cs.NotStarted > 0)
						status = "InProgress";
					if (cs.Failed > 0 || cs.Canceled > 0)
						status = "Failed";
					logUls.WriteInformation($"Conversion status={status}, jobId={conversionJobId}");
					return status;
				}
			}
			catch (Exception ex)
			{
				logUls.WriteError(ex.ToString());
				logUls.WriteError($"Could not get document conversion status, jobId={conversionJobId}");
				throw;
			}
		}

		public IEnumerable<string> GetErrorMessages(string siteUrl, Guid conversionJobId)
		{
			try
			{
				using (SPSite site = new SPSite(siteUrl))
				{
					ConversionJobStatus cs = CreateConversionJobStatusInstance(site, conversionJobId);

					var result = new List<string>();
					// Only failed items produce messages; canceled items do not, and the list is
					// empty when nothing failed.
					if (cs.Failed > 0)
					{
						foreach (ConversionItemInfo item in cs.GetItems(ItemTypes.Failed))
						{
							result.Add($"Document was not converted. Code={item.ErrorCode}, Message={item.ErrorMessage}, Url={item.InputFile}");
						}
					}
					logUls.WriteInformation($"Conversion job errors, jobId={conversionJobId}, " + string.Join(",", result));
					return result;
				}
			}
			catch (Exception ex)
			{
				logUls.WriteError(ex.ToString());
				logUls.WriteError($"Could not get document conversion erros, jobId={conversionJobId}");
				throw;
			}
		}

		public Guid StartConversion(StartConversionSettings settings)
		{
			// These argument checks run before the try block, so their exceptions are not logged.
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			if (string.IsNullOrWhiteSpace(settings.SourceDocumentUrl))
			{
				throw new ArgumentException("The source document url can't be null or empty.");
			}
			if (string.IsNullOrWhiteSpace(settings.TargetDocumentUrl))
			{
				throw new ArgumentException("The target document url can't be null or empty.");
			}

			logUls.WriteInformation($"{Globals.ProductTitle} document conversion service request: {settings.SourceDocumentUrl}");

			try
			{
				// The site is opened from the source document URL, and the job runs under that
				// site's user token.
				using (SPSite site = new SPSite(settings.SourceDocumentUrl))
				{
					var job = new ConversionJob(GetDefaultWordApplicationProxy(site));

					job.UserToken = site.UserToken;

					// Only "pdfa" turns on PDF/A; "pdf" and "pdfa" both map to PDF output.
					job.Settings.FixedFormatSettings.UsePDFA = settings.TargetFormat == "pdfa";
					job.Settings.OutputFormat = GetOutputFormat(settings.TargetFormat);
					job.Settings.OutputSaveBehavior = GetOverwriteBehavior(settings);
					job.Settings.FixedFormatSettings.IncludeDocumentProperties = true;
					job.Settings.UpdateFields = true;

					job.Name = "HarePoint Conversion Job";
					// Sets the subscription id for sites that belong to a site subscription; the
					// status lookups pass the same id.
					if (site.SiteSubscription != null)
					{
						job.SubscriptionId = site.SiteSubscription.Id;
					}

					job.AddFile(settings.SourceDocumentUrl, settings.TargetDocumentUrl);
					job.Start();

					logUls.WriteInformation($"{Globals.ProductTitle} document conversion job has been started, id={job.JobId}");

					return job.JobId;
				}
			}
			catch (Exception ex)
			{
				logUls.WriteError(ex.ToString());
				logUls.WriteError("Could not convert document to the '" + settings.TargetFormat + "' format, sourceUrl=" + settings.SourceDocumentUrl);
				throw;
			}
		}

		/// <summary>
		/// Maps Overwrite = false to NeverOverwrite, so the job does not replace an existing target
		/// file.
		/// </summary>
		private static SaveBehavior GetOverwriteBehavior(StartConversionSettings settings)
		{
			if (settings.Overwrite)
			{
				return SaveBehavior.AlwaysOverwrite;
			}
			return SaveBehavior.NeverOverwrite;
		}

		// Private Methods (3) 

		private ConversionJobStatus CreateConversionJobStatusInstance(SPSite site, Guid conversionJobId)
		{
			// The subscription id must match the one the job was started with, otherwise the
			// status lookup is scoped differently.
			if (site.SiteSubscription != null)
			{
				return new ConversionJobStatus(GetDefaultWordApplicationProxy(site), conversionJobId, site.SiteSubscription.Id);
			}
			return new ConversionJobStatus(GetDefaultWordApplicationProxy(site), conversionJobId, null);
		}

		/// <summary>
		/// Searches the default proxy group first and falls back to all proxies. The loops don't
		/// break, so the last match in enumeration order is used. It throws when neither search
		/// finds a proxy.
		/// </summary>
		private WordServiceApplicationProxy GetDefaultWordApplicationProxy(SPSite site)
		{
			SPServiceApplicationProxy proxy = null;
			SPServiceApplicationProxyGroup group = site.WebApplication.ServiceApplicationProxyGroup;
			foreach (SPServiceApplicationProxy p in group.DefaultProxies)
			{
				if (p.GetType().FullName == WordServiceApplicationTypeName)
				{
					proxy = p;
				}
			}
			if (proxy == null)
			{
				foreach (SPServiceApplicationProxy p in group.Proxies)
				{
					if (p.GetType().FullName == WordServiceApplicationTypeName)
					{
						proxy = p;
					}
				}
			}
			if (proxy == null)
				throw new Exception("No Word Automation Service Application Proxy associated with this web application");

			return (WordServiceApplicationProxy)proxy;
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "PDF" throws, and that exception is logged and
		/// rethrown by StartConversion.
		/// </summary>
		private FileFormat GetOutputFormat(string targetFormat)
		{
			switch (targetFormat)
			{
				case "docx":
					return FileFormat.Document;
				case "doc":
					return FileFormat.Document97;
				case "pdf":
				case "pdfa":
					return FileFormat.PDF;
				case "rtf":
					return FileFormat.RTF;
				case "xps":
					return FileFormat.XPS;
				default:
					throw new Exception("The specified output format '" + targetFormat + "' is not supported.");
			}
		}

		#endregion Methods 
	}
}
