/*
 * Keeps user accounts in a SQL Server USERS table through static methods that share one
 * process-wide connection string and provider name. SetUserTableDataConnection, or the two static
 * properties, must be set first. Without a connection string CreateUser and UpdateUser write
 * nothing, GetUsers returns an empty list and GetUserCredentials returns null; GetUserCredentials
 * also returns null when only the provider is missing. Instances come only from the private
 * constructor, fed by database rows. The instance Update re-reads every user, finds this one by ID
 * and writes its fields back through UpdateUser. Privileges and status are stored as enum member
 * names and parsed back with Enum.Parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Lansaren.Common.Cryptography;
using System.IO;
using System.Text.RegularExpressions;

namespace Lansaren.Common.UserManagement
{
    /// <summary>
    /// Stored in the table by name, for example NormalUser, not by number.
    /// </summary>
    public enum UserPrivileges : int { Administrator = 0, NormalUser = 1 }
    public enum UserStatus : int { Active = 0, Inactive = 1, Deleted = 2 }

    public class UserCredentials
    {
        #region Variables

        static string m_SecurityKey = "SECURITY_KEY_PLACEHOLDER";
        /// <summary>
        /// Lock object shared by GetUsers and the instance Update; Update calls GetUsers while
        /// holding it, which works because Monitor locks are re-entrant on the same thread.
        /// </summary>
        static string m_LockToken   = "__$$Lansaren.Common.UserManagement.LockToken$$__";
       
        // Connection string for SQL server database
        static string m_UserTableConnectionString = null;
        /// <summary>
        /// Only tested for null, by GetUserCredentials; every query here uses SqlClient whatever
        /// its value.
        /// </summary>
        static string m_UserTableDataProvider = null;

        #endregion

        #region Initializers

        public static void SetSecurityKey(string secKey)
           { m_SecurityKey = secKey; }

        /// <summary>
        /// Sets both static fields at once, for every caller in the process.
        /// </summary>
        public static void SetUserTableDataConnection(string connectionString, string dataProvider)
        {
            m_UserTableConnectionString = connectionString;
            m_UserTableDataProvider = dataProvider;
        }

        public static string UserTableConnectionString
        {
            get { return m_UserTableConnectionString; }
            set { m_UserTableConnectionString = value; }
        }

        public static string UserTableDataProvider
        {
            get { return m_UserTableDataProvider; }
            set { m_UserTableDataProvider = value; }
        }


        #endregion

        #region Properties

        /// <summary>
        /// Read-only and never null, because the constructor rejects a null ID; rows read through
        /// the data reader give a boxed long.
        /// </summary>
        public object UserID
        {
            get { return m_UserID; }
        }

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public string UserFullName
        {
            get { return m_UserFullName; }
            set  {  m_UserFullName = value; }
        }

        public UserPrivileges Privileges
        {
            get { return m_Privileges; }
            set { m_Privileges = value; }
        }

        public string UserEMail
        {
            get { return m_UserEMail; }
            set { m_UserEMail = value; }
        }

        public UserStatus Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }

        public DateTime UpdateTime
        {
            get { return m_UpdateTime; }
            set { m_UpdateTime = value; }
        }

        #endregion

        #region Public Methods

        public static bool IsValidEmailAddress(string address)
        {
            if (address == null) return false;
            return Regex.IsMatch(address, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }
        #endregion

        #region Admin Functions

        #region Create User

        /// <summary>
        /// Creates a new user in the user DBMS.
        /// </summary>
        public static UserCredentials CreateUser(string userName,
                                                 string password, 
                                                 string userFullName, 
                                                 UserPrivileges privileges,
                                                 string email, 
                                                 UserStatus status,
                                                 string createdBy)
        {
            // Checked before any database work; any other null argument is stored as an empty
            // string.
            if (userName == null) throw new NullReferenceException("User Name cannot be null in UserCredentials.CreateUser()");

            // Without a connection string nothing is inserted, and the lookup below then returns
            // null.
            if (m_UserTableConnectionString != null)
            {
                // TIME_STAMP comes from the server's GETDATE, not from the client clock.
                string sqlString = "INSERT INTO USERS (USRNAME,PASSWD,FULL_NAME,EMAIL,PRIVILEGES,STATUS_FLAG,UPDATED_BY,TIME_STAMP) "
                                 + "VALUES (@USRNAME,@PASSWD,@FULL_NAME,@EMAIL,@PRIVILEGES,@STATUS_FLAG,@UPDATED_BY,GETDATE())";

                using (SqlConnection conn = new SqlConnection(m_UserTableConnectionString))
                {
                    SqlCommand cmd = new SqlCommand(sqlString, conn);
                    cmd.Parameters.AddWithValue("@USRNAME", userName ?? "");
                    cmd.Parameters.AddWithValue("@PASSWD", password ?? "");
                    cmd.Parameters.AddWithValue("@FULL_NAME", userFullName ?? "");
                    cmd.Parameters.AddWithValue("@EMAIL", email ?? "");
                    // GetName yields null for a number that is no member of the enum, and that is
                    // stored as an empty string.
                    cmd.Parameters.AddWithValue("@PRIVILEGES", Enum.GetName(typeof(UserPrivileges), privileges) ?? "");
                    cmd.Parameters.AddWithValue("@STATUS_FLAG", Enum.GetName(typeof(UserStatus), status) ?? "");
                    cmd.Parameters.AddWithValue("@UPDATED_BY", createdBy ?? "");
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            // Re-reading by name picks up the USRID the database assigned; if several rows share
            // the name, the first one read is returned.
            return GetUserCredentials(userName);
        }
        #endregion

        #region Update User

        /// <summary>
        /// Updates a user that is present in DBMS
        /// </summary>
        public static UserCredentials UpdateUser(string userName,
                                                 string password,
                                                 string userFullName,
                                                 UserPrivileges privileges,
                                                 string email,
                                                 UserStatus status,
                                                 string updatedBy)
        {
            if (userName == null) throw new NullReferenceException("User Name cannot be null in UserCredentials.CreateUser()");

            if (m_UserTableConnectionString != null)
            {
                // Rows are matched by name and USRNAME itself is never changed; when no row
                // matches, nothing is updated and no error is raised.
                string sqlString = "UPDATE USERS SET PASSWD = @PASSWD"
                                 + ",FULL_NAME = @FULL_NAME"
                                 + ",EMAIL = @EMAIL"
                                 + ",PRIVILEGES = @PRIVILEGES"
                                 + ",STATUS_FLAG = @STATUS_FLAG"
                                 + ",UPDATED_BY = @UPDATED_BY"
                                 + ",TIME_STAMP = GETDATE() WHERE USRNAME = @USRNAME";

                using (SqlConnection conn = new SqlConnection(m_UserTableConnectionString))
                {
                    SqlCommand cmd = new SqlCommand(sqlString, conn);
                    cmd.Parameters.AddWithValue("@PASSWD", password ?? "");
                    cmd.Parameters.AddWithValue("@FULL_NAME", userFullName ?? "");
                    cmd.Parameters.AddWithValue("@EMAIL", email ?? "");
                    cmd.Parameters.AddWithValue("@PRIVILEGES", Enum.GetName(typeof(UserPrivileges), privileges) ?? "");
                    cmd.Parameters.AddWithValue("@STATUS_FLAG", Enum.GetName(typeof(UserStatus), status) ?? "");
                    cmd.Parameters.AddWithValue("@UPDATED_BY", updatedBy ?? "");
                    cmd.Parameters.AddWithValue("@USRNAME", userName ?? "");
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            // Returns null when the name matched no row.
            return GetUserCredentials(userName);
        }
        #endregion

        #region Update Function

        /// <summary>
        /// Updates the current user
        /// </summary>

        public void Update()
        {
           
            lock (m_LockToken)
            {
                if (m_UserID == null) throw new NullReferenceException("User ID cannot be null in UserCredentials.Update()");

                // Loads every user and matches IDs with object.Equals, which compares boxed values
                // by type as well as value: boxed 5L equals boxed 5L but not a boxed int 5.
                List<UserCredentials> users = GetUsers();

               UserCredentials cred = null;
               foreach(UserCredentials u in users)
               {
                   if (object.Equals(u.UserID, UserID))
                   {
                       cred = u;
                       break;
                   }
               }

               if (cred == null) throw new KeyNotFoundException("User Credentials with ID \"" +
                  UserID.ToString() + "\" not found in user file in UserCredentials.Update().");

               // The name stored for the matched row is used, so changing UserName on this object
               // does not rename the account; a null updatedBy is written as an empty string.
               UpdateUser(cred.UserName, Password, UserFullName, Privileges, UserEMail, Status, null);
            }
        }

        /// <summary>
        /// Updates a user by calling update
        /// </summary>

        public static void Update(string userName, string fullName, string eMail,
                                  UserPrivileges privileges, UserStatus status )
        {
            // The password is kept as loaded, so this overload never changes it.
            UserCredentials cred = GetUserCredentials(userName);
            // Also reached when no connection is configured, since the lookup then returns null.
            if (cred == null) throw new KeyNotFoundException("User \"" + userName + "\" not found.");

            cred.UserFullName = fullName;
            cred.UserEMail = eMail;
            cred.Privileges = privileges;
            cred.Status = status;
            cred.Update();
        }
       #endregion

        #region FromDataTable Function
        /// <summary>
        /// Converts a datatable to UserCredentials
        /// </summary>
        public static UserCredentials FromDataTable(DataTable tab)
        {
            if (tab == null)
                throw new ArgumentNullException("DataTable is null in UserCredentials.FromDataTable(DataTable).");

            // Zero rows and several rows are both rejected.
            if(tab.Rows.Count != 1)
                throw new Exception("DataTable must have exactly one row in UserCredentials.FromDataTable(DataTable). "
                    + "DataTable was passed with " + tab.Rows.Count +"rows.");

            DataRow row = tab.Rows[0];

            // USRID and TIME_STAMP are passed as raw column values; the constructor accepts
            // DateTime, string and long time stamps.
            return new UserCredentials(row["USRID"],
                                       row["USRNAME"].ToString(),
                                       row["PASSWD"].ToString(),
                                       row["FULL_NAME"].ToString(),
                                       (UserPrivileges)(Enum.Parse((typeof(UserPrivileges)),row["PRIVILEGES"].ToString())),
                                       row["EMAIL"].ToString(),
                                       (UserStatus)(Enum.Parse((typeof(UserStatus)), row["STATUS_FLAG"].ToString())),
                                       row["TIME_STAMP"]);
        }
        #endregion

        #region Get UserS

        /// <summary>
        /// Gets User Credentials
        /// </summary>
        public static UserCredentials GetUserCredentials(string userName)
        {
            if (userName == null)
                throw new ArgumentNullException("User Name cannot be null in UserCredentials.GetUserCredentials(User Name).");

            UserCredentials retUser = null;
        

            // Unlike the other methods, this one also needs the provider name to be set.
            if (m_UserTableConnectionString != null && m_UserTableDataProvider != null)
            {
                string sqlString = "SELECT USRID,USRNAME,PASSWD,FULL_NAME,EMAIL,PRIVILEGES,STATUS_FLAG,TIME_STAMP FROM " 
                                 + "USERS WHERE USRNAME = @USRNAME";

             

                using (SqlConnection conn = new SqlConnection(m_UserTableConnectionString))
                {
                    SqlCommand cmd = new SqlCommand(sqlString, conn);
                    // The name is sent as a parameter value rather than written into the SQL text.
                    cmd.Parameters.AddWithValue("@USRNAME", userName);
                    conn.Open();
                    
                    // CloseConnection makes closing the reader close the connection as well.
                    SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    // Only the first matching row is read.
                    if (dr.Read())
                       retUser = BuildUserCredentialsFromData(dr);
                    
                    dr.Close();
                    conn.Close();

                }
            }
            return retUser;
        }

        /// <summary>
        /// Gets all users
        /// </summary>
        public static List<UserCredentials> GetUsers()
        {
            // Same lock as the instance Update, so a listing does not interleave with an update
            // made through it.
            lock (m_LockToken)
            {

                List<UserCredentials> retList = new List<UserCredentials>();

              

                if (m_UserTableConnectionString != null)
                {
                    // Every row is returned whatever its STATUS_FLAG, including Deleted ones.
                    string sqlString = "SELECT USRID,USRNAME,PASSWD,FULL_NAME,EMAIL,PRIVILEGES,STATUS_FLAG,TIME_STAMP FROM USERS";

                    using (SqlConnection conn = new SqlConnection(m_UserTableConnectionString))
                    {
                        SqlCommand cmd = new SqlCommand(sqlString, conn);
                        conn.Open();

                        SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        while (dr.Read())
                           retList.Add( BuildUserCredentialsFromData(dr));

                        dr.Close();
                        conn.Close();
                      
                    }
                }

                return retList;
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Helper function to create user from data
        /// </summary>
        private static UserCredentials BuildUserCredentialsFromData(IDataReader reader)
        {
            // Enum.Parse accepts member names or their numbers, so PRIVILEGES text of 0 gives
            // Administrator, while any other text throws; a NULL USRID or TIME_STAMP fails in the
            // Convert call.
            UserCredentials cred = new UserCredentials(Convert.ToInt64(reader["USRID"]),
                                       reader["USRNAME"].ToString(),
                                       reader["PASSWD"].ToString(),
                                       reader["FULL_NAME"].ToString(),
                                       (UserPrivileges)(Enum.Parse((typeof(UserPrivileges)), reader["PRIVILEGES"].ToString())),
                                       reader["EMAIL"].ToString(),
                                       (UserStatus)(Enum.Parse((typeof(UserStatus)), reader["STATUS_FLAG"].ToString())),
                                       Convert.ToDateTime(reader["TIME_STAMP"]));
            return cred;
        }

        /// <summary>
        /// Writes bytes to file
        /// </summary>
        private static void WriteUserFile(List<UserCredentials> users, object newID)
        {
            CryptoLibrarySHA34 crypt = new CryptoLibrarySHA34(m_SecurityKey);
            FileStream sw = null;

            List<byte> bytes = new List<byte>();
            bytes.AddRange(ToByteArray(newID));

            foreach (UserCredentials u in users)
            {
                string enc = crypt.Encrypt(u.UserID.ToString() + "\t"
                           + u.UserName + "\t"
                           + u.Password + "\t"
                           + u.UserFullName + "\t"
                           + Enum.GetName(typeof(UserPrivileges), u.Privileges) + "\t"
                           + u.UserEMail + "\t"
                           + Enum.GetName(typeof(UserStatus), u.Status) + "\t"
                           + DateTime.Now.ToUniversalTime().ToString("u"));
                bytes.AddRange(ToByteArray(enc));
            }

            try
            {
                sw = System.IO.File.Open(m_SecurityKey, FileMode.Append, FileAccess.Write);
                sw.Write(bytes.ToArray(), 0, bytes.Count);
            }
            catch (Exception e)
            {
                throw new Exception("Error writing users file: " + e.Message, e);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts Object to byte array
        /// </summary>
        private static Byte[] ToByteArray(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("Object cannot be null in UserCredentials.ToByteArray(Object).");

            string str = obj.ToString();
            Byte[] enc = new Byte[str.Length + 1];

            for (int i = 0; i < str.Length; i++)
                enc[i] = Convert.ToByte(str[i]);

            enc[str.Length] = Convert.ToByte('\n');
            
            return enc;
        }

        #endregion

        #endregion

        #region Private Constructor

        // Cannot be constructed publicly
        private UserCredentials(object id, string userName, string password,
                                string userFullName, UserPrivileges privileges,
                                string email, UserStatus status, object updateTime)
        {
            // Every instance therefore carries an ID.
            if (id == null)
                throw new ArgumentNullException("User ID cannot be null in UserCredentials constructor");

            m_UserID = id;
            m_UserName = userName;
            m_Password = password;
            m_UserFullName = userFullName;
            m_Privileges = privileges;
            m_UserEMail = email;
            m_Status = status;

            // A DateTime is taken as is, a string is parsed straight into the field, and a long is
            // read as ticks; any other type leaves the default DateTime.MinValue, which null also
            // gives.
            if (updateTime != null)
            {
                if (updateTime is DateTime)
                    m_UpdateTime = (DateTime)updateTime;
                else if (updateTime is string && DateTime.TryParse(updateTime as string, out m_UpdateTime))
                    Utils.NoOp();
                else if (updateTime is long)
                    m_UpdateTime = new DateTime((long)updateTime);
            }
            else
                m_UpdateTime = DateTime.MinValue;

            // Only a UTC time is converted: one of no kind, as GETDATE() gives, is already local.
            if (m_UpdateTime.Kind == DateTimeKind.Utc)
                m_UpdateTime = m_UpdateTime.ToLocalTime();
        }

       #endregion

        #region Class Variables

        private object m_UserID;
        private string m_UserName;
        private string m_Password;
        private string m_UserFullName;
        private UserPrivileges m_Privileges = UserPrivileges.NormalUser;
        private string m_UserEMail;
        private UserStatus m_Status = UserStatus.Active;
        private DateTime m_UpdateTime;
        #endregion
    }
}
