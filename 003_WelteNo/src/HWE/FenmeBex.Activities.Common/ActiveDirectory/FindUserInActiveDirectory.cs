using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;

namespace WelteNo
{
    public class FindUserInActiveDirectoryInput : WFActionInput
    {
        public string UserName { get; set; }
    }

    public class FindUserInActiveDirectoryOutput : WFActionOutput
    {
        public string LogonName { get; set; }
    }
}
