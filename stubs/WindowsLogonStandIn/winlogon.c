/*
 * Stand-in for the Windows logon functions that Lansaren.Common's Authentication.ImpersonateUser
 * imports: LogonUser and DuplicateToken (ADVAPI32.DLL) and CloseHandle (kernel32.dll). Under Mono a
 * WindowsIdentity's token is a Unix user id, so LogonUser checks the name and password against this
 * machine's local accounts (the shadow password, through crypt) and hands back the account's user id.
 * Errors are left in errno, which Mono reads for Marshal.GetLastWin32Error().
 */
#include <crypt.h>
#include <errno.h>
#include <pwd.h>
#include <shadow.h>
#include <stdint.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define ERROR_LOGON_FAILURE 1326
#define ERROR_NO_SUCH_DOMAIN 1355

static int fail(int error)
{
    errno = error;
    return 0;
}

/* The domain must be this machine: no other domain can be had. */
static int is_this_machine(const char *domain)
{
    char host[256];
    if (domain == NULL || gethostname(host, sizeof host) != 0)
        return 0;
    host[sizeof host - 1] = '\0';
    size_t length = strcspn(host, ".");
    return strlen(domain) == length && strncasecmp(domain, host, length) == 0;
}

int LogonUser(const char *user, const char *domain, const char *password, int logonType, int logonProvider, intptr_t *token)
{
    *token = 0;
    if (!is_this_machine(domain))
        return fail(ERROR_NO_SUCH_DOMAIN);
    struct passwd *account = user == NULL ? NULL : getpwnam(user);
    struct spwd *shadow = user == NULL ? NULL : getspnam(user);
    if (account == NULL || shadow == NULL || password == NULL || shadow->sp_pwdp[0] == '!' || shadow->sp_pwdp[0] == '*')
        return fail(ERROR_LOGON_FAILURE);
    const char *hashed = crypt(password, shadow->sp_pwdp);
    if (hashed == NULL || strcmp(hashed, shadow->sp_pwdp) != 0)
        return fail(ERROR_LOGON_FAILURE);
    *token = (intptr_t)account->pw_uid;
    return 1;
}

int DuplicateToken(intptr_t existingToken, int impersonationLevel, intptr_t *duplicateToken)
{
    *duplicateToken = existingToken;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}
