using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	public class SendHttpOAuthRequestOutput : WFActionOutput
	{
		/// <summary>
		/// Text produced from the signed consumer request for Url.
		/// </summary>
		public string Response { get; set; }
	}
}
