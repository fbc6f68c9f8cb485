/*
 * Carries a single Result object; pipelines expose the context to scripts as $Context.
 */
namespace WelteNo.Common.Development.PowerShell
{
  internal class PowerShellContext : IPowerShellContext
  {
    public object Result { get; set; }
  }
}
