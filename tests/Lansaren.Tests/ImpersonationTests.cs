/*
 * Checks Authentication.ImpersonateUser with a local account that each test's constructor creates
 * through useradd and chpasswd, which needs root. The class sits in a collection with
 * parallelization disabled, so no other test runs while the identity is switched.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using Lansaren.Common;
using Xunit;

namespace Lansaren.Tests
{
    [CollectionDefinition("Impersonation", DisableParallelization = true)]
    public class ImpersonationCollection { }

    /// <summary>
    /// Authentication.ImpersonateUser against the Windows logon stand-in, with a local account
    /// made here (as root). It changes the process's effective user, so it runs alone.
    /// </summary>
    [Collection("Impersonation")]
    public class ImpersonationTests
    {
        private const string User = "lansarenlogon", Password = "Logon-pass-1";

        /// <summary>
        /// Runs a command to completion, writing input to its standard input if given; closing
        /// standard input lets commands such as chpasswd stop reading.
        /// </summary>
        private static void Run(string command, string arguments, string input = null)
        {
            using (Process process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                if (input != null)
                    process.StandardInput.WriteLine(input);
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        public ImpersonationTests()
        {
            // -M skips the home directory and -N skips a same-named group; the exit code is not
            // checked, so an account left by an earlier test is reused.
            Run("useradd", "-M -N " + User);
            Run("chpasswd", "", User + ":" + Password);
        }

        [Fact]
        public void ImpersonatesALocalAccountUntilUndo()
        {
            string first = WindowsIdentity.GetCurrent().Name;
            WindowsImpersonationContext context = Authentication.ImpersonateUser(User, "", Password);
            try
            {
                Assert.Equal(User, WindowsIdentity.GetCurrent().Name);
            }
            finally
            {
                context.Undo();
            }
            Assert.Equal(first, WindowsIdentity.GetCurrent().Name);
            // Passing the machine name as the domain works like passing an empty one.
            Authentication.ImpersonateUser(User, Environment.MachineName, Password).Undo();
        }

        [Fact]
        public void WrongPasswordUnknownUserAndOtherDomainsFail()
        {
            // A wrong password and an unknown user give the same error code, while an unknown
            // domain gives a different one.
            Assert.Equal("LogonUser() failed with error code: 1326", Assert.Throws<Exception>(() => Authentication.ImpersonateUser(User, "", "wrong")).Message);
            Assert.Equal("LogonUser() failed with error code: 1326", Assert.Throws<Exception>(() => Authentication.ImpersonateUser("no-such-user", "", Password)).Message);
            Assert.Equal("LogonUser() failed with error code: 1355", Assert.Throws<Exception>(() => Authentication.ImpersonateUser(User, "NOSUCHDOMAIN", Password)).Message);
        }
    }
}
