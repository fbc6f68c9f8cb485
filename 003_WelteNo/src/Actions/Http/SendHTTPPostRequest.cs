/*
 * Sends one HTTP POST with a body and optional headers to a required URL, and returns the response
 * body and numeric status code. The flow matches the GET action. The header block is split into
 * lines, the stored credentials are restored, and the request text is passed as the body. Response
 * descriptions go to the server log, and the status to the workflow log.
 */
using FenmeBex.Activities.Common;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	[WFAction(ID = "{4940BDCF-759B-41AD-87F9-4CDC16A2D82D}")]
	public class SendHTTPPostRequest : DirectActionWF<SendHTTPPostRequestInput, SendHTTPPostRequestOutput>
	{
		public string Url { get; protected set; }
		public string Headers { get; protected set; }
		public string Request { get; protected set; }

		[WFStoreProperty]
		public string LoginPassHTTP { get; protected set; }

		public SendHTTPPostRequest(SendHTTPPostRequestInput input) : base(input)
		{
			Url = input.Url;
			Headers = input.Headers;
			Request = input.Request;
		}

		void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(Url)) throw new ParameterEmptyException("Url");
		}

		protected override async Task<SendHTTPPostRequestOutput> ActionBody()
		{
			ValidateArguments();
			this.RestoreStoreProperties();
			// Same header parsing as the GET action: CR and LF split the block and blank entries
			// are removed. Request is passed unchanged, including null.
			HPHttpResponse response = GetHttpRequestService(LoginPassHTTP).Post(Url, (Headers ?? "").Split('\r', '\n').Where((header) => !string.IsNullOrWhiteSpace(header)), Request, true);
			foreach (string description in response.Description)
			{
				WriteToServerLog(description);
			}
			string responseContent = response.GetContentAsString();
			WriteToLog($"HTTP POST request has been executed with status code {(int)response.StatusCode} ({response.StatusCode}).");
			// Success is reported for any status code. StatusCode carries the numeric value, e.g.
			// 500, for later checks.
			return new SendHTTPPostRequestOutput() { Succeded = true, Response = responseContent, StatusCode = (int)response.StatusCode };
		}
	}
}
