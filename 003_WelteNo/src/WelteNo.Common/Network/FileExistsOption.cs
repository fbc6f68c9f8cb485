namespace WelteNo.Common.Network
{
    /// <summary>
    /// What an upload does when the remote file exists.
    /// </summary>
    public enum FileExistsOption
    {
        TreatAsError = 0,
        Overwrite = 1
    }
}
