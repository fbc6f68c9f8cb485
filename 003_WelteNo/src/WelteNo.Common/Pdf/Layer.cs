namespace WelteNo.Common.Pdf
{
    /// <summary>
    /// Whether an item is drawn over the page's content or behind it.
    /// </summary>
    public enum Layer
    {
        OnTop,
        Background
    }
}
