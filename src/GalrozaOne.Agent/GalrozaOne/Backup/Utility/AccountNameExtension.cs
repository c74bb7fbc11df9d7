using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http.Utility;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Utility
{
    /// <summary>
    /// extension for <see cref="AccountName"/> class.
    /// </summary>
    public static class AccountNameExtension
    {
        /// <summary>
        /// Checks the <paramref name="accountName"/> using the given <paramref name="password"/> and the <paramref name="agentConfiguration"/>.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="password">The password.</param>
        /// <param name="agentConfiguration">The agent configuration.</param>
        /// <returns>The result of the account check.</returns>
        public static AccountCheckResult CheckAccount(this AccountName accountName, string password, AgentConfiguration agentConfiguration)
        {
            // The configuration is reloaded after the check whether or not the password matched,
            // so a failed login still reloads it.
            var securePassword = password.ToSecureString();
            try
            {
                var coreAccount = agentConfiguration.GetCoreAccount(accountName, (AuthenticationKey)securePassword);

                agentConfiguration.Reload(true);
                // A null core account means the credentials were refused; only a connection
                // failure maps to ConnectionError, other exceptions propagate.
                return coreAccount == null ? AccountCheckResult.AccountNotFoundOrWrongPassword : AccountCheckResult.OK;
            }
            catch (FileSystem9ConnectionException)
            {
                return AccountCheckResult.ConnectionError;
            }
        }
    }
}
