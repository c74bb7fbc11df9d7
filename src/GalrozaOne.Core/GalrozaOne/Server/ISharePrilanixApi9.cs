using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Sharing API.
    /// </summary>
    [WebNamespace("/s9/share")]
    [ApiEntitlement("Share")]
    [DynamicHandle]
    public interface ISharePrilanixApi9
    {
        /// <summary>
        /// Gets the account that data are shared with.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [Description("Get the accounts where date being shared with")]
        [WebGet(UriTemplate = "/s9/{account}/share/{name}/targets")]
        [ApiLevel(MinimumVersion = "10.3")]
        IReadOnlyList<AccountName> GetSharedDataTargets(string name, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Shares data with another account.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="data">The data to share.</param>
        /// <param name="target">The account to share with.</param>
        /// <param name="account">The account from which the data would be shared.</param>
        [Description("Shares data with another account")]
        [WebInvoke(UriTemplate = "/s9/{account}/share/{name}/{target}", Method = "PUT")]
        [ApiLevel(MinimumVersion = "10.3")]
        void ShareData(string name, IReadOnlyList<byte> data, AccountName target, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Removes a shared data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="target">The target account to stop sharing with.</param>
        /// <param name="account">The account.</param>
        [Description("Removes a shared data to given account")]
        [WebInvoke(UriTemplate = "/s9/{account}/share/{name}/{target}", Method = "DELETE")]
        [ApiLevel(MinimumVersion = "10.3")]
        void DeleteSharedData(string name, AccountName target, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Removes a shared data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="account">The account.</param>
        [Description("Removes a shared data for all target accounts")]
        [WebInvoke(UriTemplate = "/s9/{account}/share/{name}", Method = "DELETE")]
        [ApiLevel(MinimumVersion = "10.3")]
        void DeleteAllSharedData(string name, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets all shared data.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="source">The source.</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [Description("Gets shared data with this account")]
        [WebGet(UriTemplate = "/s9/{account}/share/{name}?source={source}")]
        [ApiLevel(MinimumVersion = "10.3")]
        IReadOnlyList<SharedData> GetAllSharedData(string name, AccountName source = null, [MessageParameter(Name = "account")] AccountName account = null);
    }
}
