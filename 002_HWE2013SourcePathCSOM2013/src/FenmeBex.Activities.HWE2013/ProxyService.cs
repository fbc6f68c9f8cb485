/*
 * Runs a WCF web service that forwards a JSON request body to a remote HTTP endpoint and streams
 * the reply back to the caller, and that also wraps caller identity or login data into base64
 * token containers. RunDirect reads the caller's user-id claim, the stored AppProperties and an
 * app-setting toggle, turns them into request headers, then POSTs the incoming body. Failures come
 * back as a serialized WFActionOutput in the response body, except timeouts, which become a 408
 * fault. ProxyServiceHostFactory builds ProxyServiceHost, which adjusts endpoint and service
 * behaviors while the host is opening.
 */
using FenmeBex.Activities.DTO;
using Microsoft.IdentityModel.Claims;
using Microsoft.SharePoint.Client.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Claims;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Web;

namespace FenmeBex.Activities.HWE2013
{
	#region Service

	/// <summary>
	/// The class runs under ASP.NET compatibility, which RunDirect needs because it sets the status
	/// on HttpContext.Current as well as on the WCF context.
	/// </summary>
	[BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	public class ProxyService : IService
	{
		/// <summary>
		/// Tries the Microsoft.IdentityModel identity type first, then the System.Security.Claims
		/// one. SingleOrDefault returns null when no claim matches and throws if more than one
		/// claim matches.
		/// </summary>
		private static string GetUserIdClaim()
		{
			string result = null;
			System.Security.Principal.IIdentity identity = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity;
			Microsoft.IdentityModel.Claims.ClaimsIdentity claimsIdentity = identity as Microsoft.IdentityModel.Claims.ClaimsIdentity;
			if (claimsIdentity != null)
			{
				var claim = claimsIdentity.Claims.SingleOrDefault(c => c.ClaimType == Globals.UserIdClaim);
				if (claim != null) result = claim.Value;
			}
			else
			{
				var claim = (identity as System.Security.Claims.ClaimsIdentity).Claims.SingleOrDefault(c => c.Type == Globals.UserIdClaim);
				if (claim != null) result = claim.Value;
			}
			return result;
		}

		/// <summary>
		/// Returns null when the setting is missing, blank or not a boolean, so the caller can
		/// leave the header out. For example, "False" yields false, while "off" yields null.
		/// </summary>
		private bool? LoggingToWorkflowListEnabled()
		{
			string configValue = ConfigurationManager.AppSettings["hwme:LoggingToWorkflowList"];
			bool toggleParseResult = false;
			if (!string.IsNullOrWhiteSpace(configValue) && bool.TryParse(configValue, out toggleParseResult))
			{
				return toggleParseResult;
			}
			return null;
		}

		public Stream RunDirect(Stream input)
		{
			try
			{
				string userIdClaim = null;
				// A failed claim lookup is only logged, and the request is still sent, just
				// without the hp-userid header.
				try
				{
					userIdClaim = GetUserIdClaim();
				}
				catch (Exception error)
				{
					Globals.LogULS.WriteError($"HWE impersonation error. Message: {error.Message}");
				}

				AppProperties appProperties = AppProperties.Restore();
				string baseUrl = appProperties.AppPath;
				bool? loggingToWorkflow = LoggingToWorkflowListEnabled();

				// This throw is caught by the general handler below and is returned as a failure
				// payload, not as a fault.
				if (string.IsNullOrWhiteSpace(baseUrl))
					throw new Exception("HarePoint web application URL undefined.");

				// For a base URL of "abc", this builds "abc/api/actions/rundirect"; with "abc/"
				// the result is the same.
				HttpWebRequest req = WebRequest.Create(EnsureTrailingSlash(baseUrl) + "api/actions/rundirect") as HttpWebRequest;
				if (!string.IsNullOrWhiteSpace(userIdClaim))
				{
					req.Headers.Add($"hp-userid:{userIdClaim}");
				}

				if (loggingToWorkflow != null)
				{
					req.Headers.Add($"hp-whl-logging:{loggingToWorkflow.Value}");
				}

				// The flag is inverted, so LicenseInfo.Violation == false sends
				// "hp-licensed:True".
				req.Headers.Add($"hp-licensed:{!appProperties.LicenseInfo.Violation}");
				req.Method = "POST";
				// The length is copied from the incoming request, so it must equal the number of
				// bytes copied into the request stream below.
				req.ContentLength = WebOperationContext.Current.IncomingRequest.ContentLength;
				req.ContentType = "application/json";
				// The body has to be written and the stream closed before GetResponse is called.
				using (Stream reqStream = req.GetRequestStream())
				{
					input.CopyTo(reqStream);
				}

				HttpWebResponse resp = req.GetResponse() as HttpWebResponse;


				using (var stream = resp.GetResponseStream())
				{
					// The reply is buffered in memory, so the returned stream stays readable after
					// the network stream is disposed.
					var ms = new MemoryStream();
					stream.CopyTo(ms);
					ms.Position = 0;
					string result = new StreamReader(ms).ReadToEnd();

					// Set content type and response format so that the client
					// understands what the format is
					WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
					WebOperationContext.Current.OutgoingResponse.Format = WebMessageFormat.Json;

					// Rewinds the buffer so that WCF writes the reply from its first byte.
					ms.Position = 0;
					return ms;
				}
			}
			catch (WebException ex)
			{
				Globals.LogULS.WriteError($"Activities engine client error: {ex.Message}");
				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
				WebOperationContext.Current.OutgoingResponse.Format = WebMessageFormat.Json;

				// Catches both a client-side timeout and a 408 status returned by the remote
				// endpoint.
				if (ex.Status == WebExceptionStatus.Timeout || (ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.RequestTimeout))
				{
					// Sets the status on both the ASP.NET and the WCF response before raising the
					// fault.
					HttpContext.Current.Response.StatusCode = 408;
					WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.RequestTimeout;
					throw new WebFaultException(HttpStatusCode.RequestTimeout);
				}

				string msg = $"Activities engine client error: {ex.Message}. Check HarePoint web application url in Central Administration.";

				// Reports other web errors to the caller as a JSON WFActionOutput with Succeded =
				// false, with the same message in Error and in Log.
				WFActionOutput result = new WFActionOutput() { Succeded = false, Error = msg, Log = new List<string>() { msg } };
				DataContractJsonSerializer dc = new DataContractJsonSerializer(typeof(WFActionOutput));
				MemoryStream resultStream = new MemoryStream();
				dc.WriteObject(resultStream, result);
				resultStream.Position = 0;
				return resultStream;
			}
			catch (Exception ex)
			{
				// Handles every other failure the same way, but without the hint about the URL.
				Globals.LogULS.WriteError($"Activities engine client error: {ex.Message}");
				WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
				WebOperationContext.Current.OutgoingResponse.Format = WebMessageFormat.Json;
				string msg = $"Activities engine client error: {ex.Message}";

				WFActionOutput result = new WFActionOutput() { Succeded = false, Error = msg, Log = new List<string>() { msg } };
				DataContractJsonSerializer dc = new DataContractJsonSerializer(typeof(WFActionOutput));
				MemoryStream resultStream = new MemoryStream();
				dc.WriteObject(resultStream, result);
				resultStream.Position = 0;
				return resultStream;
			}
		}

		/// <summary>
		/// Appends a slash only when one is missing, so "abc" becomes "abc/". Null or empty input
		/// is returned unchanged.
		/// </summary>
		private string EnsureTrailingSlash(string url)
		{
			if (!string.IsNullOrEmpty(url) && url[url.Length - 1] != '/') return url + "/";
			return url;
		}

		/// <summary>
		/// Serializes the caller's user id, the UTC issue time and a fixed STS URI to JSON,
		/// base64-encodes it, and returns the result of ToBase64 on an SPAccess container. Any
		/// exception sets Success to false and puts its message in Data.
		/// </summary>
		public TokenResult SPAccessToken()
		{
			var result = new TokenResult() { Success = false, Data = string.Empty };

			try
			{
				string username = GetUserIdClaim();
				var tokenModel = new
				{
					Subject = username,
					Issued = DateTime.UtcNow,
					Sts = new System.Uri("http://bla.com")
				};
				var tokenJson = Newtonsoft.Json.JsonConvert.SerializeObject(tokenModel);
				var tokenString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tokenJson));


				var container = new FenmeBex.Activities.DTO.HPContainer { Type = ContainerType.SPAccess, Data = tokenString };
				result.Success = true;
				result.Data = container.ToBase64();
			}
			catch (Exception ex)
			{
				result.Data = ex.Message;
			}

			return result;
		}

		/// <summary>
		/// Unlike SPAccessToken, the login/password JSON is placed in the container without being
		/// base64-encoded first. A blank login puts its error message in Data and leaves Success
		/// false.
		/// </summary>
		public TokenResult LoginPassToken(string login, string password)
		{
			var result = new TokenResult() { Success = false, Data = string.Empty };

			try
			{
				if (string.IsNullOrWhiteSpace(login))
					throw new Exception("Login can't be empty.");

				var tokenModel = new
				{
					Login = login,
					Password = password,
				};
				var tokenJson = JsonConvert.SerializeObject(tokenModel);

				var container = new FenmeBex.Activities.DTO.HPContainer { Type = ContainerType.LoginPass, Data = tokenJson };
				result.Success = true;
				result.Data = container.ToBase64();
			}
			catch (Exception ex)
			{
				result.Data = ex.Message;
			}

			return result;
		}
	}

	/// <summary>
	/// Hooks ProxyServiceHost into WCF activation in place of the default host.
	/// </summary>
	public class ProxyServiceHostFactory : MultipleBaseAddressWebServiceHostFactory
	{
		protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
		{
			return new ProxyServiceHost(serviceType, baseAddresses);
		}
	}


	public class ProxyServiceHost : MultipleBaseAddressWebServiceHost
	{
		public ProxyServiceHost(Type serviceType, params Uri[] baseAddresses)
			: base(serviceType, baseAddresses)
		{ }

		protected override void OnEndClose(IAsyncResult result)
		{
			base.OnEndClose(result);
		}

		/// <summary>
		/// Runs after base.OnOpening and before the endpoints start listening, so the behavior
		/// changes take effect.
		/// </summary>
		protected override void OnOpening()
		{
			base.OnOpening();

			foreach (var endpoint in Description.Endpoints)
			{
				if (endpoint.Binding != null && endpoint.Binding.CreateBindingElements().Find<WebMessageEncodingBindingElement>() != null)
				{
					if (endpoint.Behaviors.Find<WebHttpBehavior>() == null)
					{
						// For web-encoded endpoints that lack WebHttpBehavior, clears every
						// existing endpoint behavior before adding one.
						while (endpoint.Behaviors.Count > 0)
						{
							endpoint.Behaviors.RemoveAt(0);
						}
						endpoint.Behaviors.Add(new WebHttpBehavior());
					}
				}
			}
			// Adds a debug behavior with exception details off, but only when none is configured.
			var debugBehavior = Description.Behaviors.Find<ServiceDebugBehavior>();
			if (debugBehavior == null)
			{
				Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = false });
			}
			// Makes sure metadata can be fetched over HTTP and HTTPS GET, whether the behavior was
			// configured or not.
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

	#endregion
}
