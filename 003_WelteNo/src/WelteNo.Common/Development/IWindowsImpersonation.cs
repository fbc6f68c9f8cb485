namespace WelteNo.Common.Development
{
    /// <summary>
    /// Runs the following code as another Windows user until the returned context is disposed.
    /// </summary>
    internal interface IWindowsImpersonation
    {
        ImpersonationContext Impersonate();

        ImpersonationContext Impersonate(Interop.LogonType logonType);
    }
}
