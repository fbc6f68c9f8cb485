namespace WelteNo.Common.Development.PowerShell
{
    /// <summary>
    /// The object a script reaches as $Context.
    /// </summary>
    public interface IPowerShellContext
    {
        object Result { get; set; }
    }
}
