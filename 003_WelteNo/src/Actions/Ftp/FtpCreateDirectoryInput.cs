/*
 * Holds the two string inputs a workflow action receives: DirectoryName and RemotePath.
 */
using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
    public class FtpCreateDirectoryInput : WFActionInput
    {
        public string DirectoryName { get; set; }
        public string RemotePath { get; set; }
    }
}
