using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CreateSiteColumnInput : WFActionInput
    {
		/// <summary>
		/// Gets or sets specified field definition CAML
		/// </summary>
		public string FieldCaml { get; set; }
		/// <summary>
		/// Optional; when non-blank it must parse as an absolute URI.
		/// </summary>
		public string SiteUrl { get; set; }
		/// <summary>
		/// Gets or sets specified access token or login and password with "|" separator
		/// </summary>
		public string TokenOrLoginPass { get; set; }
    }
}
