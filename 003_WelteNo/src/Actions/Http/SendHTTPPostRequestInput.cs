using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Input for the POST action: target URL, line-separated headers and the body text.
	/// </summary>
	public class SendHTTPPostRequestInput : WFActionInput
	{
		public string Url { get; set; }
		public string Headers { get; set; }
		public string Request { get; set; }
	}
}
