namespace WelteNo.Common.Development.PowerShell
{
    /// <summary>
    /// Makes the pipeline a runtime runs each script in.
    /// </summary>
    public interface IPipelineFactory
    {
        IPowerShellPipeline CreatePipeline();
    }
}
