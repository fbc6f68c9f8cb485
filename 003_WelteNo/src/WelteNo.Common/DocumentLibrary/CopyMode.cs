namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// Whether the source stays (copy) or goes (move).
    /// </summary>
    public enum CopyMode
    {
        Copy,
        Move
    }
}
