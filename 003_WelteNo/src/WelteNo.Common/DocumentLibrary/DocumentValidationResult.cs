namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// Whether a document can be copied; where not, why (a code of <see cref="DocumentValidator"/> and a message).
    /// </summary>
    public class DocumentValidationResult
    {
        public bool IsOK { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
