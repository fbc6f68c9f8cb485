namespace WelteNo.Common.Pdf
{
    /// <summary>
    /// Where a letterhead, watermark or image goes on a page (see PdfPosition): one of nine places, the given
    /// coordinates (Absolute, the centre of the item), or anywhere on the page (Random).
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
        BottomCenter,
        Absolute,
        Random
    }
}
