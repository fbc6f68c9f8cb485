using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
    public class FtpCreateDirectoryOutput : WFActionOutput
    {
    }
}
