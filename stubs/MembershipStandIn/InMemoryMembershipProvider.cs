// Stand-in for the SQL Server membership database of the WorldModeler site: a MembershipProvider
// that keeps its users in memory, with the members that Register (CreateUserWizard) and change
// password (ChangePassword) call. Everything else throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Security;

namespace MembershipStandIn
{
    public class InMemoryMembershipProvider : MembershipProvider
    {
        private class StoredUser
        {
            public MembershipUser User;
            public string Password;
        }

        private readonly Dictionary<string, StoredUser> m_Users = new Dictionary<string, StoredUser>(StringComparer.OrdinalIgnoreCase);
        private int m_MinRequiredPasswordLength = 6;

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config["minRequiredPasswordLength"] != null)
                m_MinRequiredPasswordLength = int.Parse(config["minRequiredPasswordLength"]);
            config.Remove("minRequiredPasswordLength");
            base.Initialize(name, config);
        }

        public override string ApplicationName { get; set; }
        public override int MinRequiredPasswordLength { get { return m_MinRequiredPasswordLength; } }
        /// <summary>
        /// Apart from the minimum length, these settings are fixed here and not taken from config.
        /// SqlMembershipProvider, by contrast, reads each of them from its provider attributes.
        /// </summary>
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override string PasswordStrengthRegularExpression { get { return ""; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        /// <summary>
        /// No failed attempts are counted and no user is ever locked out, unlike
        /// SqlMembershipProvider.
        /// </summary>
        public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Clear; } }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            lock (m_Users)
            {
                if (string.IsNullOrEmpty(username))
                    status = MembershipCreateStatus.InvalidUserName;
                else if (password == null || password.Length < m_MinRequiredPasswordLength)
                    status = MembershipCreateStatus.InvalidPassword;
                else if (m_Users.ContainsKey(username))
                    status = MembershipCreateStatus.DuplicateUserName;
                else
                {
                    DateTime now = DateTime.Now;
                    MembershipUser user = new MembershipUser(Name, username, providerUserKey ?? Guid.NewGuid(), email, passwordQuestion, null,
                        isApproved, false, now, now, now, now, DateTime.MinValue);
                    m_Users.Add(username, new StoredUser { User = user, Password = password });
                    status = MembershipCreateStatus.Success;
                    return user;
                }
                return null;
            }
        }

        /// <summary>
        /// A successful check records no login date, unlike SqlMembershipProvider, which updates
        /// LastLoginDate.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            StoredUser stored;
            lock (m_Users)
                return username != null && m_Users.TryGetValue(username, out stored) && stored.User.IsApproved && stored.Password == password;
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            lock (m_Users)
            {
                if (!ValidateUser(username, oldPassword) || newPassword == null || newPassword.Length < m_MinRequiredPasswordLength)
                    return false;
                m_Users[username].Password = newPassword;
                return true;
            }
        }

        /// <summary>
        /// userIsOnline is ignored here, whereas SqlMembershipProvider updates the user's last
        /// activity date when it is true.
        /// </summary>
        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            StoredUser stored;
            lock (m_Users)
                return username != null && m_Users.TryGetValue(username, out stored) ? stored.User : null;
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}
