/*
 * Gives each caller a new PowerShellPipeline, which opens its own runspace when constructed.
 */
namespace WelteNo.Common.Development.PowerShell
{
  internal class PipelineFactory : IPipelineFactory
  {
    /// <summary>
    ///   Create Pipeline
    /// </summary>
    /// <returns>IPowerShellPipeline</returns>
    public IPowerShellPipeline CreatePipeline()
    {
      return new PowerShellPipeline();
    }
  }
}
