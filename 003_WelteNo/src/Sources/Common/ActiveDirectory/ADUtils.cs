/*
 * Reports whether the local machine is joined to an Active Directory domain, treating a failed
 * domain lookup as not joined.
 */
using System.DirectoryServices.ActiveDirectory;

namespace WelteNo.Common.ActiveDirectory
{
    internal partial class ADUtils
    {
        public static bool IsLocalMachineInDomain()
        {
            try
            {
                // Fully qualified because the enclosing namespace has its own Domain type; only
                // whether the call succeeds matters, so the result is disposed at once.
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Dispose();
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                return false;
            }
            catch (System.NotImplementedException)
            {
                return false; // Mono: no domain membership
            }

            return true;
        }
    }
}
