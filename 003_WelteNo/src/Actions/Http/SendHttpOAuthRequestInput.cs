using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	public class SendHttpOAuthRequestInput : WFActionInput
	{
		public string Url { get; set; }
		public string Headers { get; set; }
		/// <summary>
		/// The request data in query string or xml format depend of HTTP Verb property.
		/// </summary>
		public string Request { get; set; }
		/// <summary>
		/// 0 GET, 1 POST, 2 PUT, 3 DELETE; any other value acts as GET.
		/// </summary>
		public int Verb { get; set; }
	}
}
