/*
 * Sends one HTTP GET to a required URL with optional headers, and returns the response body and
 * numeric status code. Headers arrive as one text block. ActionBody splits that block into lines
 * and restores the stored credentials before the request. Each response description line goes to
 * the server log, and the status is written to the workflow log.
 */
using FenmeBex.Activities.Common;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	[WFAction(ID = "{AAA743B7-4E46-427F-82C8-8DA2D59818A6}")]
	public class SendHTTPGetRequest : DirectActionWF<SendHTTPGetRequestInput, SendHTTPGetRequestOutput>
	{
		public string Url { get; protected set; }
		public string Headers { get; protected set; }

		[WFStoreProperty]
		public string LoginPassHTTP { get; protected set; }

		public SendHTTPGetRequest(SendHTTPGetRequestInput input) : base(input)
		{
			Url = input.Url;
			Headers = input.Headers;
		}

		void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(Url)) throw new ParameterEmptyException("Url");
		}

		protected override async Task<SendHTTPGetRequestOutput> ActionBody()
		{
			ValidateArguments();
			this.RestoreStoreProperties();
			// Headers are split on CR and LF and blank pieces are dropped, so "A: 1\r\nB: 2"
			// yields two entries. A null block becomes no headers.
			HPHttpResponse response = GetHttpRequestService(LoginPassHTTP).Get(Url, (Headers ?? "").Split('\r', '\n').Where((header) => !string.IsNullOrWhiteSpace(header)), true);
			foreach (string description in response.Description)
			{
				WriteToServerLog(description);
			}
			string responseContent = response.GetContentAsString();
			WriteToLog($"HTTP GET request has been executed with status code {(int)response.StatusCode} ({response.StatusCode}).");
			// Succeded is true whatever the status, so a caller tells failures apart by
			// StatusCode, e.g. 404.
			return new SendHTTPGetRequestOutput() { Succeded = true, Response = responseContent, StatusCode = (int)response.StatusCode };
		}
	}
}
