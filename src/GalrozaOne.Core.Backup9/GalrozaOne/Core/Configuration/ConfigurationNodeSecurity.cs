using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Principal;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Language;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using GalrozaOne.Core.Configuration.Stack;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Security node: e.g. ...authenticate[ at /path on PCNAME][ with {login xxxx}{and {password yyyy|protected password #{XXYYZZAA}}}][ expires on yyyyMMddThhmmss.000Z] 
    /// </summary>
    [Description("[at «path»] authenticate with [login «login» [and] [protected] password «password»] [expires on «ExpiresOn»]")]
    public class ConfigurationNodeSecurity : ConfigurationNode, ILiteralParameter, IConfigurationKey, ICredential, IIdentity, ICredentialsSet
    {
        private readonly ProtectedNetworkCredential _credential;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationNodeSecurity" /> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="credential">The credential.</param>
        public ConfigurationNodeSecurity(ConfigurationNodePath node, ProtectedNetworkCredential credential)
            : base(node)
        {
            _credential = credential;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ConfigurationNodeSecurity"/> class.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <param name="streamingContext">The streaming context.</param>
        /// <exception cref="System.FormatException"></exception>
        protected ConfigurationNodeSecurity(string literal, StreamingContext streamingContext)
        {
            var (node, credential, expiresOn) = ParseLiteral(literal);
            Node = node;
            _credential = credential;
            ExpiresOn = expiresOn;
        }

        private static readonly Token _passwordLiteralToken = Token.N & "~password" > Token.Text.KeepCaptureAs("password");
        private static readonly Token _protectedPasswordLiteral = (Token.N & "~protected") > "~password" > Token.Text.KeepCaptureAs("protected-password");
        private static readonly Token _passwordToken = _passwordLiteralToken | _protectedPasswordLiteral;
        private static readonly Token _loginToken = Token.N & "~login" > Token.Text.KeepCaptureAs("login");
        private static readonly Token _expiresOnToken = Token.N & "~expires on" > Token.Text.KeepCaptureAs("expires-on");
        /// <summary>
        /// Login, "and", password and expiry are each optional and appear at most once, in this
        /// order; "authenticate with" alone is accepted.
        /// </summary>
        private static readonly Token _credentialsLiteral = (Token.N & "~authenticate").Then("~with").ThenMaybe(_loginToken, true, 1, 0).ThenMaybe("~and", true, 1, 0).ThenMaybe(_passwordToken, true, 1, 0).ThenMaybe(_expiresOnToken, true, 1, 0);
        /// <summary>
        /// The "at" path prefix is tried first, with the pathless form as fallback.
        /// </summary>
        private static readonly Token _pathCredentialsLiteral = "~at" > CacheQueryGrammar.PathToken > _credentialsLiteral | _credentialsLiteral;
        /// <summary>
        /// Parses the literal value.
        /// </summary>
        /// <param name="literalValue">The literal value.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException"></exception>
        private (ConfigurationNodePath node, ProtectedNetworkCredential credential, DateTime? expiresOn) ParseLiteral(string literalValue)
        {
            var parsed = _pathCredentialsLiteral.Parse(literalValue);
            // The phrase must match the whole grammar; any other text raises FormatException.
            if (parsed == null)
                throw new FormatException();
            var login = (string)parsed["login"];
            // A plain password takes precedence; a protected password is read as Base32 bytes that
            // are already protected, so both forms end up as a protected string.
            var password = ((string)parsed["password"])?.ToProtectedString()
                ?? ((string)parsed["protected-password"])?.Base32ToBytes()?.ToProtectedString();
            var path = FromUriOrCurrentPlatform((string)parsed["path"]);
            var expiresOn = DateTimeUtility.TryParseIso((string)parsed["expires-on"]);
            // The login capture is split into domain and user, so a domain-qualified login keeps
            // its domain in the credential.
            var (domain, user, _) = login.SplitLogin();
            return (path, new ProtectedNetworkCredential(user, password, domain), expiresOn);
        }

        /// <summary>
        /// Gets this instance's configuration key.
        /// </summary>
        /// <returns></returns>
        object IConfigurationKey.ObjectConfigurationKey => Node;

        /// <summary>
        /// Gets the credential
        /// </summary>
        /// <value>
        /// The credential.
        /// </value>
        public ProtectedNetworkCredential Credential => _credential;
        public string Name => Credential.GetLogin();
        /// <summary>
        /// Reported as not authenticated with no authentication type, since this object only holds
        /// stored login data.
        /// </summary>
        public string AuthenticationType => "";
        public bool IsAuthenticated => false;
        public DateTime? ExpiresOn { get; init; }

        /// <summary>
        /// To literal parameter.
        /// </summary>
        /// <returns></returns>
        public string ToLiteralParameter()
        {
            string result;
            var login = Credential.GetLogin().ToNullIfEmpty() is { } l ? $"login {ConfigurationItem.EnquoteIfNecessary(l)}" : null;
            // Null or empty passwords are omitted entirely, so parsing the phrase back yields no
            // password rather than an empty one.
            var password = Credential.Password?.IsEmpty != false ? null
                : Credential.Password.IsProtected ? "protected password " + Credential.Password.GetProtected().ToBase32String()
                : "password " + Credential.Password.GetUnprotected().ToInsecureString();
            // "and" is written only when both login and password are present, which keeps the
            // phrase matching the grammar where each part is optional.
            var and = login != null && password != null ? "and" : null;
            // A year of 1 or less (such as DateTime.MinValue) is treated like no expiry, so no
            // "expires on" clause is written; the value is converted to UTC before formatting.
            var expirationString = !ExpiresOn.HasValue || ExpiresOn.Value.Year <= 1 ? null : "expires on " + ExpiresOn.Value.ToUniversalTime().ToIsoString();
            result = "authenticate with " + new[] { login, and, password, expirationString }.JoinNonEmpty(" ");
            // An empty node path omits the "at" clause, matching the grammar's alternative without
            // a path.
            if (Node.Length > 0)
                result = "at " + ConfigurationItem.EnquoteIfNecessary(Node.ToPlatformOrUri()) + " " + result;
            return result;
        }

        /// <summary>
        /// The same credential is returned for every path, because this node already is the
        /// credential for its place.
        /// </summary>
        public ICredential GetCredential(EntryPath path, Type? typePreselect = null) => this;

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is ConfigurationNodeSecurity other))
                return false;
            // Equality is by place and credential only; ExpiresOn does not take part.
            return Node.SafeEquals(other.Node) && Credential.SafeEquals(other.Credential);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes node and credential together, the same two members that Equals compares;
            // expiry is left out, so entries differing only in expiry hash and compare equal.
            return Node.GetSafeHashCode() ^ Credential.GetSafeHashCode();
        }
    }
}
