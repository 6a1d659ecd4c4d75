/*
 * Tests UserCredentials against a TdsServer that starts once for the class, reached through
 * System.Data.SqlClient. Each test's constructor points UserCredentials at that server. Every test
 * makes its own users through NewName, so tests share one USERS table without clashing. The tests
 * cover create, read, both update paths, listing, reading from a DataTable, refused input and
 * e-mail checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Lansaren.Common.UserManagement;
using SqlServerStandIn;
using Xunit;

namespace Lansaren.Tests
{
    /// <summary>
    /// UserCredentials against the SQL Server stand-in, started here on a free port.
    /// </summary>
    public class UserCredentialsTests
    {
        /// <summary>
        /// Port 0 lets the system choose the port; Connection is built from Server.Port, so this
        /// field must stay declared before it for static initialization to see a started server.
        /// </summary>
        private static readonly TdsServer Server = new TdsServer(0);
        private static readonly string Connection = "Server=127.0.0.1," + Server.Port + ";User ID=sa;Password=x;Database=USERS";

        public UserCredentialsTests()
        {
            UserCredentials.SetUserTableDataConnection(Connection, "System.Data.SqlClient");
        }

        private static string NewName()
        {
            // An 11-character name: u followed by the first ten hex digits of a new GUID.
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Fact]
        public void CreateUserStoresEveryField()
        {
            string name = NewName();
            UserCredentials created = UserCredentials.CreateUser(name, "pw-1", "Ann Able", UserPrivileges.Administrator, "ann@example.org", UserStatus.Inactive, "admin");
            UserCredentials read = UserCredentials.GetUserCredentials(name);
            Assert.Equal(created.UserID, read.UserID);
            Assert.IsType<long>(read.UserID);
            Assert.Equal(name, read.UserName);
            Assert.Equal("pw-1", read.Password);
            Assert.Equal("Ann Able", read.UserFullName);
            Assert.Equal(UserPrivileges.Administrator, read.Privileges);
            Assert.Equal("ann@example.org", read.UserEMail);
            Assert.Equal(UserStatus.Inactive, read.Status);
            // UpdateTime must lie within one minute of now on either side.
            Assert.InRange(read.UpdateTime, DateTime.Now.AddMinutes(-1).ToLocalTime(), DateTime.Now.AddMinutes(1).ToLocalTime());
            Assert.NotEqual(created.UserID, UserCredentials.CreateUser(NewName(), "pw", "B", UserPrivileges.NormalUser, "", UserStatus.Active, "admin").UserID);
        }

        [Fact]
        public void UpdatesAreSaved()
        {
            string name = NewName();
            UserCredentials.CreateUser(name, "pw-1", "Bo", UserPrivileges.NormalUser, "bo@example.org", UserStatus.Active, "admin");
            // UpdateUser replaces every field, the password included, and returns the new record.
            UserCredentials updated = UserCredentials.UpdateUser(name, "pw-2", "Bo Bright", UserPrivileges.Administrator, "bo@example.com", UserStatus.Deleted, "admin");
            Assert.Equal("pw-2", updated.Password);
            Assert.Equal(UserStatus.Deleted, updated.Status);

            // Update changes the name, e-mail, privileges and status but leaves the password,
            // which stays pw-2.
            UserCredentials.Update(name, "Bo Brighter", "b@example.net", UserPrivileges.NormalUser, UserStatus.Active);
            UserCredentials read = UserCredentials.GetUserCredentials(name);
            Assert.Equal("Bo Brighter", read.UserFullName);
            Assert.Equal("b@example.net", read.UserEMail);
            Assert.Equal(UserPrivileges.NormalUser, read.Privileges);
            Assert.Equal(UserStatus.Active, read.Status);
            Assert.Equal("pw-2", read.Password);

            // The instance Update saves a password changed on a record that was read back.
            read.Password = "pw-3";
            read.Update();
            Assert.Equal("pw-3", UserCredentials.GetUserCredentials(name).Password);
        }

        [Fact]
        public void GetUsersAndFromDataTableReadTheTable()
        {
            string[] names = { NewName(), NewName(), NewName() };
            foreach (string name in names)
                UserCredentials.CreateUser(name, "pw", name.ToUpper(), UserPrivileges.NormalUser, "", UserStatus.Active, "admin");
            List<UserCredentials> users = UserCredentials.GetUsers();
            // GetUsers must list the new names in creation order among any other users, each with
            // a distinct ID.
            Assert.Equal(names, users.Select(u => u.UserName).Where(names.Contains));
            Assert.Equal(users.Count, users.Select(u => u.UserID).Distinct().Count());

            DataTable table = new DataTable();
            using (SqlConnection connection = new SqlConnection(Connection))
            {
                // Reads the second user's row with a plain parameterized SqlCommand, so
                // FromDataTable is checked on a table the library did not fill.
                SqlCommand select = new SqlCommand("SELECT USRID,USRNAME,PASSWD,FULL_NAME,EMAIL,PRIVILEGES,STATUS_FLAG,TIME_STAMP FROM USERS WHERE USRNAME = @USRNAME", connection);
                select.Parameters.AddWithValue("@USRNAME", names[1]);
                new SqlDataAdapter(select).Fill(table);
            }
            UserCredentials fromTable = UserCredentials.FromDataTable(table);
            Assert.Equal(names[1].ToUpper(), fromTable.UserFullName);
            Assert.Equal(UserCredentials.GetUserCredentials(names[1]).UserID, fromTable.UserID);
        }

        [Fact]
        public void MissingUsersAndOtherStatementsAreRefused()
        {
            // A null name fails with NullReferenceException on create and ArgumentNullException on
            // read; an unknown name reads as null, and updating one throws KeyNotFoundException.
            Assert.Throws<NullReferenceException>(() => UserCredentials.CreateUser(null, "pw", "", UserPrivileges.NormalUser, "", UserStatus.Active, ""));
            Assert.Throws<ArgumentNullException>(() => UserCredentials.GetUserCredentials(null));
            Assert.Null(UserCredentials.GetUserCredentials(NewName()));
            Assert.Throws<KeyNotFoundException>(() => UserCredentials.Update(NewName(), "", "", UserPrivileges.NormalUser, UserStatus.Active));
            using (SqlConnection connection = new SqlConnection(Connection))
            {
                connection.Open();
                // The server refuses statements such as this DELETE with a SqlException instead of
                // running them.
                Assert.Contains("does not run the statement", Assert.Throws<SqlException>(() => new SqlCommand("DELETE FROM USERS", connection).ExecuteNonQuery()).Message);
            }
        }

        [Fact]
        public void EmailAddressesAreChecked()
        {
            Assert.True(UserCredentials.IsValidEmailAddress("ann.able@mail.example.org"));
            // An address with nothing after @ and a null address both give false.
            Assert.False(UserCredentials.IsValidEmailAddress("ann@"));
            Assert.False(UserCredentials.IsValidEmailAddress(null));
        }
    }
}
