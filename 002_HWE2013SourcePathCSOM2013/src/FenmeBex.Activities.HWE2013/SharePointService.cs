/*
 * Exposes Word document conversion as a WCF web service. Each operation creates a new
 * WordAutomation and delegates to it, so no state is kept between calls; a caller starts a job,
 * keeps the returned id, and polls the status and error operations with it. SharePointServiceHost
 * applies the same endpoint and metadata behavior setup as the other service hosts in the project.
 */
using Microsoft.SharePoint.Client.Services;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace FenmeBex.Activities.HWE2013
{
	#region Service

	/// <summary>
	/// SharePoint document conversion service implementation.
	/// </summary>
	[BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	public class SharePointService : ISharePointService
	{
		/// <summary>
		/// Returns one message for each failed item of the job, or an empty list.
		/// </summary>
		public IEnumerable<string> ConversionJobErrors(string siteUrl, Guid jobId)
		{
			WordAutomation wa = new WordAutomation();
			return wa.GetErrorMessages(siteUrl, jobId);
		}

		public string ConversionJobStatus(string siteUrl, Guid jobId)
		{
			WordAutomation wa = new WordAutomation();
			return wa.GetConversionStatus(siteUrl, jobId);
		}

		/// <summary>
		/// Always returns true; it lets a client check that the endpoint answers.
		/// </summary>
		public bool Ping()
		{
			return true;
		}

		public Guid StartConversionJob(StartConversionSettings settings)
		{
			WordAutomation wa = new WordAutomation();
			return wa.StartConversion(settings);
		}
	}

	/// <summary>
	/// Rebuilt by SharePointServiceHostFactory for each activation of the service.
	/// </summary>
	public class SharePointServiceHost : MultipleBaseAddressWebServiceHost
	{
		public SharePointServiceHost(Type serviceType, params Uri[] baseAddresses)
			: base(serviceType, baseAddresses)
		{
		}

		protected override void OnOpening()
		{
			base.OnOpening();

			foreach (var endpoint in Description.Endpoints)
			{
				// Endpoints whose binding uses web message encoding get their behaviors replaced
				// by a single WebHttpBehavior when they don't already have one.
				if (endpoint.Binding != null && endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>() != null)
				{
					if (endpoint.Behaviors.Find<WebHttpBehavior>() == null)
					{
						while (endpoint.Behaviors.Count > 0)
						{
							endpoint.Behaviors.RemoveAt(0);
						}
						endpoint.Behaviors.Add(new WebHttpBehavior());
					}
				}
			}
			var debugBehavior = Description.Behaviors.Find<ServiceDebugBehavior>();
			if (debugBehavior == null)
			{
				Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = false });
			}
			var mexBehavior = Description.Behaviors.Find<ServiceMetadataBehavior>();
			if (mexBehavior == null)
			{
				Description.Behaviors.Add(new ServiceMetadataBehavior()
				{
					HttpGetEnabled = true,
					HttpsGetEnabled = true
				});
			}
			else
			{
				if (!mexBehavior.HttpGetEnabled)
				{
					mexBehavior.HttpGetEnabled = true;
				}
				if (!mexBehavior.HttpsGetEnabled)
				{
					mexBehavior.HttpsGetEnabled = true;
				}
			}
		}
	}

	public class SharePointServiceHostFactory : MultipleBaseAddressWebServiceHostFactory
	{
		protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
		{
			return new SharePointServiceHost(serviceType, baseAddresses);
		}
	}	

	/// <summary>
	/// Input for StartConversion, where both URLs are required.
	/// </summary>
	public class StartConversionSettings
	{
		public string SourceDocumentUrl { get; set; }
		public string TargetDocumentUrl { get; set; }
		/// <summary>
		/// TargetFormat accepts "docx", "doc", "pdf", "pdfa", "rtf" or "xps"; any other value makes
		/// StartConversion throw.
		/// </summary>
		public string TargetFormat { get; set; } = "pdf";
		public bool Overwrite { get; set; } = true;
	}

	#endregion
}
