using System.DirectoryServices.ActiveDirectory;

namespace WelteNo.Common.ActiveDirectory
{
    internal static class ADUtils
    {
        public static bool IsLocalMachineInDomain()
        {
            try
            {
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Dispose();
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                return false;
            }

            return true;
        }
    }
}
