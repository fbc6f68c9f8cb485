namespace WelteNo.Common.Office.DocumentSignatures
{
    /// <summary>
    /// Where a signature image goes on a page.
    /// </summary>
    public enum Position
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleRight,
        MiddleCenter,
        BottomLeft,
        BottomRight,
        BottomCenter
    }
}
