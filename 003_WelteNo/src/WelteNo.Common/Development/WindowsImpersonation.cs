/*
 * Logs a Windows account on through LogonUser and impersonates it on the current thread. It
 * returns an ImpersonationContext that owns the logon token and the impersonation handle. The
 * caller must Dispose or Undo that context to revert the impersonation and release the token. A
 * blank username returns an empty context, which does nothing when undone.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;

namespace WelteNo.Common.Development
{
    internal class WindowsImpersonation : IWindowsImpersonation
    {
        protected string _username;
        protected string _password;

        public WindowsImpersonation(string username, string password)
        {
            _username = username;
            _password = password;
        }


        public ImpersonationContext Impersonate()
        {
            return Impersonate(Interop.LogonType.LOGON32_LOGON_INTERACTIVE);
        }

        public ImpersonationContext Impersonate(Interop.LogonType logonType)
        {
            if (string.IsNullOrWhiteSpace(_username))
            {
                return new ImpersonationContext(IntPtr.Zero, null);
            }

            string domain = null;
            string username = _username;

            if (username.Contains(@"\"))
            {
                string[] login = username.Split('\\');
                domain = login[0];
                username = login[1];
            }

            if (username.Contains("@"))
            {
                string[] login = username.Split('@');
                domain = login[1];
                username = login[0];
            }

            WindowsImpersonationContext impersonatedUser = null;
            var token = IntPtr.Zero;

            
            // On failure, the parameterless Win32Exception reports the last Win32 error left by
            // LogonUser.
            if (Interop.LogonUser(username, domain, _password, (int)logonType , (int)Interop.LogonProvider.LOGON32_PROVIDER_WINNT50, ref token))
            {
                try
                {

                    using (var winId = new WindowsIdentity(token))
                    {
                        impersonatedUser = winId.Impersonate();
                        return new ImpersonationContext(token, impersonatedUser);
                    }
                }
                catch
                {
                    // The token is closed here only when creating the identity or impersonating
                    // fails. On success, the token belongs to the returned context.
                    Interop.CloseHandle(token);
                    throw;
                }
            }
            else
            {
                throw new Win32Exception();
            }
        }
    }

    public sealed class ImpersonationContext : IDisposable
    {
        WindowsImpersonationContext ctx;
        private IntPtr token;
        private IntPtr hProfile;
        bool _disposed;

        public ImpersonationContext(IntPtr token, WindowsImpersonationContext ctx)
            : this(token, ctx, IntPtr.Zero)
        {
        }

        public ImpersonationContext(IntPtr token, WindowsImpersonationContext ctx, IntPtr hProfile)
        {
            this.ctx = ctx;
            this.token = token;
            this.hProfile = hProfile;
        }

        /// <summary>
        /// Unloads the profile while the token is still open, then reverts the impersonation, then
        /// closes the token. Each step zeroes its field, so a second call does nothing. The profile
        /// step runs only for contexts built with the three-argument constructor.
        /// </summary>
        public void Undo()
        {
            if (hProfile != IntPtr.Zero && token != IntPtr.Zero)
            {
                Interop.UnloadUserProfile(token, hProfile);
                hProfile = IntPtr.Zero;
            }

            if (ctx != null)
            {
                ctx.Undo();
                ctx = null;
            }

            if (token != IntPtr.Zero)
            {
                Interop.CloseHandle(token);
                token = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                Undo();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
