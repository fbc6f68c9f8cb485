/*
 * Issues base64 token containers through a WCF web service. The caller's user-id claim becomes an
 * SPAccess token, and a login/password pair or an API key is wrapped in a container of the
 * matching type. Every operation returns a TokenResult and never throws: on failure Success stays
 * false and Data holds the exception message. TokenServiceHostFactory builds TokenServiceHost,
 * which sets up web behaviors and metadata access while the host is opening.
 */
using FenmeBex.Activities.DTO;
using Microsoft.IdentityModel.Claims;
using Microsoft.SharePoint.Client.Services;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Claims;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace FenmeBex.Activities.HWE2013
{
	#region Service

	/// <summary>
	/// Requires ASP.NET compatibility mode, like the other services in this namespace.
	/// </summary>
	[BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	public class TokenService : IService2
	{
		/// <summary>
		/// Reads the configured user-id claim from whichever claims identity type WCF supplies. It
		/// returns null when no claim matches and throws when several claims match; SPAccessToken
		/// turns that exception into a failed result.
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
		/// The identity JSON is base64-encoded before it is wrapped, so Data is the result of
		/// ToBase64 on an already encoded payload.
		/// </summary>
		public TokenResult SPAccessToken()
		{
			var result = new TokenResult() { Success = false, Data = string.Empty };

			try
			{
				string username = GetUserIdClaim();
				// A null claim still produces a token, with a null Subject.
				var tokenModel = new
				{
					Subject = username,
					Issued = DateTime.UtcNow,
					Sts = new Uri("http://bla.com")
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
		/// The password is not checked; only the login has to be non-blank. The JSON is wrapped as
		/// is, without its own base64 step.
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

		/// <summary>
		/// Wraps the API key as given, without JSON or encoding. A blank key gives Success false
		/// with the message in Data.
		/// </summary>
		public TokenResult PrintNodeToken(string apiKey)
		{
			var result = new TokenResult() { Success = false, Data = string.Empty };

			try
			{
				if (string.IsNullOrWhiteSpace(apiKey))
					throw new Exception("ApiKey can't be empty.");
				var container = new FenmeBex.Activities.DTO.HPContainer { Type = ContainerType.PrintNode, Data = apiKey };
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
	/// Hooks TokenServiceHost into WCF activation.
	/// </summary>
	public class TokenServiceHostFactory : MultipleBaseAddressWebServiceHostFactory
	{
		protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
		{
			return new TokenServiceHost(serviceType, baseAddresses);
		}
	}

	public class TokenServiceHost : MultipleBaseAddressWebServiceHost
	{
		public TokenServiceHost(Type serviceType, params Uri[] baseAddresses)
			: base(serviceType, baseAddresses)
		{ }

		protected override void OnOpening()
		{
			base.OnOpening();

			// Gives web-encoded endpoints that lack WebHttpBehavior a single WebHttpBehavior,
			// after removing all of their other behaviors.
			foreach (var endpoint in Description.Endpoints)
			{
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
			// Adds a debug behavior with exception details in faults turned off, only when none is
			// configured.
			var debugBehavior = Description.Behaviors.Find<ServiceDebugBehavior>();
			if (debugBehavior == null)
			{
				Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = false });
			}
			// Turns on HTTP and HTTPS metadata GET, both on an existing behavior and on a newly
			// added one.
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
