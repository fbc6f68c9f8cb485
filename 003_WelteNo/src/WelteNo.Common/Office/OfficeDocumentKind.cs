namespace WelteNo.Common.Office
{
    /// <summary>
    /// The kinds of Office Open XML documents.
    /// </summary>
    public enum OfficeDocumentKind
    {
        Unknown,
        Wordprocessing,
        Spreadsheet,
        Presentation
    }
}
