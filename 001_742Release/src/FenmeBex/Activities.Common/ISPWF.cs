namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// An action that talks to SharePoint with the credentials saved by SetAuthentication.
    /// </summary>
    public interface ISPWF
    {
        string TokenSharePoint { get; }
        string LoginPassSharePoint { get; }
        string TokenSPAutoLogon { get; }
    }
}
