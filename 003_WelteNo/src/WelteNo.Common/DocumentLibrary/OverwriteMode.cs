namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// What a copy does when the target file exists.
    /// </summary>
    public enum OverwriteMode
    {
        DoNotOverwrite = 0,
        Overwrite = 1,
        Rename = 2
    }
}
