using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Input for the GET action: target URL and a line-separated block of headers.
	/// </summary>
	public class SendHTTPGetRequestInput : WFActionInput
	{
		public string Url { get; set; }
		public string Headers { get; set; }
	}
}
