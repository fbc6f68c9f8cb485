/*
 * Input and output types for finding a user in Active Directory. The input holds the user name to
 * search for, and the output reports success together with the logon name found; its two-argument
 * constructor sets both at once.
 */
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
        public FindUserInActiveDirectoryOutput()
        {
        }

        public FindUserInActiveDirectoryOutput(bool succeded, string logonName)
        {
            Succeded = succeded;
            LogonName = logonName;
        }

        public string LogonName { get; set; }
    }
}
