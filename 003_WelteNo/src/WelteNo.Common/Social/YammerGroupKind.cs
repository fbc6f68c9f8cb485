namespace WelteNo.Common.Social
{
    /// <summary>
    /// Who may join a Yammer group.
    /// </summary>
    public enum YammerGroupKind
    {
        Public = 0,
        Private = 1
    }
}
