using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Email;
using GalrozaOne.Net.Sms;
using GalrozaOne.Security.Secret;
using GalrozaOne.Server.Objects;
using ConfigurationKey = GalrozaOne.Backup.Api.Objects.ConfigurationKey;

namespace GalrozaOne.Backup.Api {
    /// <summary>
    /// Local core API (core + login)
    /// </summary>
    /// <seealso cref="GalrozaOne.Backup.Api.ICoreApi9" />
    /// <seealso cref="IAgentCoreVersionApi9" />
    [DynamicHandle]
    public interface ILocalCoreApi9 : ICoreApi9 {
        /// <summary>
        /// Gets the servers connection status.
        /// This should go get away when it's all pub/sub.
        /// </summary>
        [WebAuthentication(RequiresAuthentication = false)]
        IReadOnlyList<ServerNode> GetServers();

        /// <summary>
        /// Sends an email.
        /// </summary>
        /// <param name="email">The email.</param>
        [Description("Sends an email")]
        void SendEmail(Email email);

        /// <summary>
        /// Sends an SMS.
        /// </summary>
        /// <param name="sms">The SMS.</param>
        [Description("Sends an SMS")]
        void SendSms(Sms sms);

        /// <summary>
        /// Creates a new account
        /// </summary>
        [Description("Creates a new account")]
        void CreateAccount(AccountName account, InSecret<string> passwordSecret, bool mustChangePassword,
            ServerNodes serverNodes);

        /// <summary>
        /// Gets account state
        /// </summary>
        [Description("Gets information about this account")]
        AccountState GetAccountStatus(AccountName account);

        /// <summary>
        /// Lists all strategy configuration keys
        /// </summary>
        [Description("Lists all available strategy keys")]
        ImmutableArray<ConfigurationKey> GetConfigurationKeys();

        /// <summary>
        /// Gets all current tokens.
        /// </summary>
        [Description("Gets all generated tokens")]
        IReadOnlyList<JwToken> GetTokens();

        /// <summary>
        /// Generates a new authentication token.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="expirationDateTime">The expiration date/time.</param>
        /// <param name="tokenDescription">The token description.</param>
        /// <param name="rights">The rights.</param>
        [Description("Generate new authentication token")]
        (string Value, JwToken Information) GenerateToken(AccountName account, DateTimeOffset expirationDateTime,
            string tokenDescription, Dictionary<string, ApiRight> rights);

        /// <summary>
        /// Revokes a token
        /// </summary>
        /// <param name="authorizationId">The authorization identifier.</param>
        [Description("Revoke authentication token")]
        void RevokeToken(string authorizationId);

        /// <summary>
        /// Sets account password.
        /// Local should be okay, as agent is in charge.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="newPassword">The new password.</param>
        void SetPassword(AccountName accountName, AuthenticationKey oldPassword, AuthenticationKey newPassword);
    }
}
