/*
 * Declares the Windows calls that impersonation uses: LogonUser fills a token handle, which
 * CloseHandle must later release, and UnloadUserProfile frees a profile loaded for that token.
 */
using System;
using System.Runtime.InteropServices;

namespace WelteNo.Common.Development
{
    /// <summary>
    /// The Windows calls that log a user on and release what the logon holds.
    /// </summary>
    internal static class Interop
    {
        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_BATCH = 4,
        }

        public enum LogonProvider
        {
            LOGON32_PROVIDER_WINNT50 = 3,
        }

        /// <summary>
        /// CharSet.Unicode binds the wide LogonUserW; with SetLastError set,
        /// Marshal.GetLastWin32Error gives the cause when the call returns false.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string username, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool UnloadUserProfile(IntPtr token, IntPtr profile);
    }
}
