using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Result of the POST action: body text and the numeric HTTP status code.
	/// </summary>
	public class SendHTTPPostRequestOutput : WFActionOutput
	{
		public string Response { get; set; }
		public int StatusCode { get; set; }
	}
}
