/*
 * Builds and issues an OAuth 1.0 signed HTTP request with DevDefined.OAuth, using stored OAuth
 * options, and returns the request's string form as Response. ActionBody restores the options,
 * validates the URL, and hooks a certificate check into the process-wide ServicePointManager for
 * the duration of the call. It creates a consumer session with the chosen signature method. Tokens
 * come either from the general request/access-token flow or, for the XeroCom provider, directly
 * from the app credentials. Body or query parameters and headers are added last.
 */
using DevDefined.OAuth.Consumer;
using DevDefined.OAuth.Framework;
using FenmeBex.Activities.Common;
using PecuniaCommunication.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace WelteNo
{
	[WFAction(ID = "{83B1D801-2DF5-442D-B60E-3AC405C1DF5B}")]
	public class SendHttpOAuthRequest : DirectActionWF<SendHttpOAuthRequestInput, SendHttpOAuthRequestOutput>
	{
		public string Request { get; protected set; }
		/// <summary>
		/// Integer code read by Method and by the body placement in ActionBody: 0 GET, 1 POST, 2
		/// PUT, 3 DELETE.
		/// </summary>
		public int Verb { get; protected set; }
		public string Url { get; protected set; }
		public string Headers { get; protected set; }

		/// <summary>
		/// Any code outside 0 to 3 falls back to GET. A 7, for example, sends GET, and the body
		/// switch then treats Request as query parameters.
		/// </summary>
		public string Method
		{
			get
			{
				switch (Verb)
				{
					case 0:
						return "GET";
					case 1:
						return "POST";
					case 2:
						return "PUT";
					case 3:
						return "DELETE";
					default:
						return "GET";
				}
			}
		}

		[WFStoreProperty]
		public OAuthAuthenticationOptions OAuthOptions { get; protected set; }

		public SendHttpOAuthRequest(SendHttpOAuthRequestInput input) : base(input)
		{
			Request = input.Request;
			Verb = input.Verb;
			Url = input.Url;
			Headers = input.Headers;
		}

		/// <summary>
		/// Validate method arguments.
		/// </summary>
		protected void ValidateArguments()
		{
			if (String.IsNullOrWhiteSpace(Url))
			{
				throw new ParameterEmptyException(nameof(Url));
			}
			if (!Uri.IsWellFormedUriString(Url, UriKind.Absolute))
			{
				if (!Url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
				{
					Url = $"http://{Url}";
					if (!Uri.IsWellFormedUriString(Url, UriKind.Absolute))
					{
						throw new ParameterException("The Url is not well-formed http url");
					}
				}
				else
				{
					throw new ParameterException("The Url is not well-formed HTTP url. Example: http://example.org");
				}
			}
			if (OAuthOptions == null)
			{
				throw new ParameterException("You must use 'Set OAuth Authentication' activity to set OAuth authentication options before sending request.");
			}
		}

		/// <summary>
		/// Added to ServicePointManager only while ActionBody runs. It accepts a server certificate
		/// just when the TLS policy reports no errors.
		/// </summary>
		public bool CertificateValidationCallBack(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return (sslPolicyErrors == SslPolicyErrors.None);
		}

		/// <summary>
		/// Create new OAuth session configured.
		/// </summary>
		/// <returns></returns>
		protected OAuthSession CreateSession()
		{
			var consumerContext = new OAuthConsumerContext
			{
				ConsumerKey = OAuthOptions.AppId,
				ConsumerSecret = OAuthOptions.AppSecret,
				UseHeaderForOAuthParameters = true
			};
			// Signature kinds not listed here leave SignatureMethod unset by this switch.
			switch (OAuthOptions.SignatureMethod)
			{
				case OAuthAuthenticationOptions.SignatureMethodKind.PlainText:
					consumerContext.SignatureMethod = "PLAINTEXT";
					break;
				case OAuthAuthenticationOptions.SignatureMethodKind.HmacSha1:
					consumerContext.SignatureMethod = "HMAC-SHA1";
					break;
				case OAuthAuthenticationOptions.SignatureMethodKind.RsaSha1:
					consumerContext.SignatureMethod = "RSA-SHA1";
					// RSA-SHA1 needs a private key. An empty RsaKey throws before any provider is
					// created.
					if (String.IsNullOrEmpty(OAuthOptions.RsaKey))
					{
						throw new Exception("You must provide RSA private key for RSA-SHA1 signature method.");
					}
					var rsaProvider = new RSACryptoServiceProvider();
					rsaProvider.ImportPrivateKey(OAuthOptions.RsaKey);
					consumerContext.Key = rsaProvider;
					break;
			}
			// The request-token and access-token endpoints default to the target URL when their
			// options are empty. The third argument is always the target URL.
			var session = new OAuthSession(consumerContext, !String.IsNullOrEmpty(OAuthOptions.RequestTokenUrl) ? OAuthOptions.RequestTokenUrl : Url, Url, !String.IsNullOrEmpty(OAuthOptions.AccessTokenUrl) ? OAuthOptions.AccessTokenUrl : Url);
			return session;
		}

		/// <summary>
		/// Do general OAuth authorization.
		/// </summary>
		/// <param name="session"></param>
		protected void DoGeneralAuth(OAuthSession session)
		{
			// Stays null when no request-token URL is set, and that null is what the access-token
			// exchange then receives.
			IToken requestToken = null;
			// Get request token if request token url has been set.
			if (!String.IsNullOrEmpty(OAuthOptions.RequestTokenUrl))
			{
				requestToken = session.GetRequestToken();
			}
			// Get access token if url has been set.
			if (!String.IsNullOrEmpty(OAuthOptions.AccessTokenUrl))
			{
				IToken accessToken = session.ExchangeRequestTokenForAccessToken(requestToken);
				session.AccessToken = accessToken;
			}
			else
			{
				// A missing access-token URL leaves session.AccessToken unassigned here; it is
				// only logged, not treated as an error.
				WriteToLog("Access token url has not been set.");
			}
		}

		/// <summary>
		/// Do xero OAuth authorization.
		/// </summary>
		/// <param name="session"></param>
		protected void DoXeroAuth(OAuthSession session)
		{
			// No token round-trip happens: the app id serves as both consumer key and token, and
			// the app secret as token secret.
			IToken accessToken = new TokenBase()
			{
				ConsumerKey = OAuthOptions.AppId,
				TokenSecret = OAuthOptions.AppSecret,
				Token = OAuthOptions.AppId
			};
			session.AccessToken = accessToken;
		}

		/// <summary>
		/// Convert string content to dictionary. 
		/// Key is parameter name, Value - parameter value.
		/// Pairs without a key delimiter are skipped.
		/// </summary>
		/// <param name="content"></param>
		/// <param name="pairDelimiter">Item paris delimiter</param>
		/// <param name="keyDelimiter">Key-Value delimiter</param>
		protected Dictionary<string, string> ToDictionary(string content, string[] pairDelimiter, string keyDelimiter, Boolean trim = false)
		{
			var result = new Dictionary<string, string>();
			var pairs = content.Split(pairDelimiter, StringSplitOptions.RemoveEmptyEntries);
			foreach (var pair in pairs)
			{
				// Example: "a=1&b=&=x&a=2&c" with "&" and "=" gives {a:"1", b:""}. "=x" is skipped
				// because the delimiter sits at index 0, "c" has no delimiter, and the second "a"
				// is a duplicate.
				int d = pair.IndexOf(keyDelimiter);
				if (d > 0)
				{
					string key = pair.Substring(0, d).Trim();
					// A delimiter that ends the pair, as in "b=", yields an empty value. Keys are
					// always trimmed, but values only when trim is true.
					string value = (d != (pair.Length - keyDelimiter.Length) ? pair.Substring(d + keyDelimiter.Length) : String.Empty);
					if (trim)
					{
						value = value.Trim();
					}
					// The first occurrence wins, and keys compare case-sensitively with the
					// dictionary's default comparer.
					if (!result.ContainsKey(key))
					{
						result.Add(key, value);
					}
				}
			}
			return result;
		}

		protected override async Task<SendHttpOAuthRequestOutput> ActionBody()
		{
			// Must run before ValidateArguments, because OAuthOptions is filled only here and a
			// null value is rejected there.
			RestoreStoreProperties();
			ValidateArguments();
			// The handler is added to a static, process-wide event, so the finally block removes
			// it even when a later step throws.
			ServicePointManager.ServerCertificateValidationCallback += CertificateValidationCallBack;
			try
			{
			// Create OAuth session.
			OAuthSession session = CreateSession();
			// Process OAuth authentication.
			switch (OAuthOptions.OAuthProvider)
			{
				// XeroCom uses fixed app credentials as the access token. Every other provider
				// goes through the request/access-token endpoints.
				case OAuthAuthenticationOptions.OAuthProviderKind.XeroCom:
					DoXeroAuth(session);
					break;
				default:
					DoGeneralAuth(session);
					break;
			}
			// Form consumer request.
			IConsumerRequest request = session.Request().ForMethod(Method);
			// Set body or parameters if not empty.
			if (!String.IsNullOrEmpty(Request))
			{
				// POST and PUT send Request unchanged as the body. GET, DELETE and any other code
				// parse it as key=value pairs joined by "&", so "q=test&page=2" adds the query
				// parameters q and page.
				switch (Verb)
				{
					case 1: // POST
					case 2: // PUT
							// Place request as is.
						request = request.WithBody(Request);
						break;
					default:
						// Read request and add parameters one by one into URL.
						request = request.WithQueryParameters(ToDictionary(Request, new string[] { "&" }, "="));
						break;
				}
			}
			// The block is split on each character of Environment.NewLine, with empty pieces
			// dropped and values trimmed. On Windows, "Accept: text/xml\r\nX-Id: 5" gives two
			// entries.
			if (!String.IsNullOrEmpty(Headers))
			{
				// Parse headers.
				Dictionary<string, string> headers = ToDictionary(Headers, Environment.NewLine.ToCharArray().Select(c => c.ToString()).ToArray(), ":", true);
				String contentType;
				// Content-Type is matched with exact casing and taken out of the header set, so it
				// is applied only through WithRawContentType and not also as a plain header.
				if (headers.TryGetValue("Content-Type", out contentType))
				{
					headers.Remove("Content-Type");
					request = request.WithRawContentType(contentType);
				}
				request.WithHeaders(headers);
			}
			// Getting responce.
			WriteToLog("OAth request has been executed.");
			// ForUrl attaches the target URL after the method, body or query parameters, and
			// headers. The string form of that request becomes Response, and the action reports
			// success.
			return new SendHttpOAuthRequestOutput { Succeded = true, Response = request.ForUrl(Url).ToString() };
			}
			finally
			{
				// Runs after success and after any exception, so the certificate handler never
				// outlives this call.
				ServicePointManager.ServerCertificateValidationCallback -= CertificateValidationCallBack;
			}
		}
	}
}
