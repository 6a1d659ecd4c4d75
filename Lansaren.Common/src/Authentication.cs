/*
 * Logs a Windows account on with LogonUser and starts impersonating it, returning the context that
 * ends the impersonation. The raw logon token is duplicated at impersonation level and the
 * duplicate is wrapped in a WindowsIdentity. Impersonate is called on that identity only after the
 * finally block has closed both raw handles. Any failure is held until those handles are closed
 * and is then thrown to the caller. The caller calls Undo or Dispose on the returned context to go
 * back to its own identity.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Lansaren.Common
{
    public static class Authentication
    {
        #region External DLLs

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the reason right after a false return.
        /// </summary>
        [DllImport("ADVAPI32.DLL", SetLastError = true)]
        private static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            out IntPtr phToken);

        /// <summary>
        /// Takes the impersonation level as a plain int, which is why the enum value below is cast.
        /// </summary>
        [DllImport("ADVAPI32.DLL", SetLastError = true)]
        private static extern bool DuplicateToken(
            IntPtr ExistingTokenHandle,
            int SECURITY_IMPERSONATION_LEVEL,
            out IntPtr DuplicateTokenHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(
            IntPtr handle);

        // LogonUser logon types
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK = 3;

        // LogonUser provider types
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_PROVIDER_WINNT35 = 1;
        private const int LOGON32_PROVIDER_WINNT40 = 2;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        /// <summary>
        /// Cast to int for DuplicateToken's level argument; only SecurityImpersonation is used
        /// here.
        /// </summary>
        enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }

        #endregion

        /// <summary>
        /// Impersonate a user (Login As a user)
        /// </summary>
        /// <param name="sUsername">Non-null string username of user on target computer/domain </param>
        /// <param name="sDomain">Domain or computer name of "logged in" target (pass empty string if using local user)</param>
        /// <param name="sPassword">User's password</param>
        /// <returns>Impersonation context of user's login</returns>
        public static WindowsImpersonationContext ImpersonateUser(string sUsername, string sDomain, string sPassword)
        {
            // Use implicit pattern to guarantee cleanup in all cases even exceptions
            IntPtr token = IntPtr.Zero;
            // Both handles start at zero so the finally block can tell which ones were actually
            // opened.
            IntPtr tokenDuplicate = IntPtr.Zero;
            WindowsIdentity newID = null;

            // An empty domain means a local account, named by this machine; a null domain is
            // passed on unchanged.
            if (sDomain == "")
                sDomain = Environment.MachineName;

            // Holds a failure so it can be rethrown only after the finally block has released the
            // handles.
            Exception GlobalEx = null;

            try
            {
                lock (sUsername)
                {
                    // Interactive logon with the default provider; on success token receives a
                    // handle that the finally block closes.
                    bool returnValue = LogonUser(
                       sUsername,
                       sDomain,
                       sPassword,
                       LOGON32_LOGON_INTERACTIVE,
                       LOGON32_PROVIDER_DEFAULT,
                       out token);

                    // The error code is read at once, before another call can overwrite the
                    // thread's last error.
                    if (returnValue == false)
                        throw new Exception("LogonUser() failed with error code: " +
                            Marshal.GetLastWin32Error().ToString());

                    // Use the token handle returned by LogonUser.
                    bool retVal = DuplicateToken(token, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                            out tokenDuplicate);
                    if (retVal == false)
                        throw new Exception("DuplicateToken() failed with error code: " +
                            Marshal.GetLastWin32Error().ToString());

                    // The identity is built from the duplicate while it is still open; that raw
                    // handle is closed in finally before Impersonate runs.
                    newID = new WindowsIdentity(tokenDuplicate);
                    if (newID == null)
                        throw new NullReferenceException("NewID is null in Authentication.ImpersonateUser().");
                }
            }
            catch (Exception e)
            {
                GlobalEx = e;
            }
            finally
            {
                if (token != IntPtr.Zero)
                    CloseHandle(token);

                if (tokenDuplicate != IntPtr.Zero)
                    CloseHandle(tokenDuplicate);

                // Throwing the stored exception here, after both CloseHandle calls, keeps the
                // cleanup order the same whichever step failed.
                if (GlobalEx != null)
                    throw GlobalEx;
            }

            // Only reached when no exception was stored, so newID is set.
            return newID.Impersonate();
        }

    }

}
