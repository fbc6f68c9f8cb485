using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Result of the GET action: body text and the numeric HTTP status, for example 200.
	/// </summary>
	public class SendHTTPGetRequestOutput : WFActionOutput
	{
		public string Response { get; set; }
		public int StatusCode { get; set; }
	}
}
