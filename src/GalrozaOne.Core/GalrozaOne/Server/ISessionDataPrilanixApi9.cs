using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Provides log writing access.
    /// </summary>
    [WebNamespace("/s9/{account}/session-data")]
    [ApiEntitlement("SessionData")]
    [DynamicHandle]
    public interface ISessionDataPrilanixApi9
    {
        /// <summary>
        /// Writes log entries.
        /// </summary>
        /// <param name="log9Entries">The log9 entries.</param>
        /// <param name="account">The account.</param>
        [WebAuthentication(AuthorizeOtherDomain = true, AuthorizeAccountAncestors = true)]
        [Description("Writes data")]
        [WebInvoke(UriTemplate = "/s9/{account}/session-data", Method = "POST")]
        [PreferredMimeType("text/plain")]
        [HideFromDocumentation]
        [ApiLevel(MinimumVersion = "10.13")]
        void WriteSessionData(IReadOnlyCollection<Log9Entry> log9Entries, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets session data
        /// </summary>
        /// <param name="group">Filtered group</param>
        /// <param name="level">Filtered level (or higher)</param>
        /// <param name="skip">Number of entries to skip</param>
        /// <param name="limit">Maximum number of session data entries</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [Description("Gets session data")]
        [WebGet(UriTemplate = "/s9/{account}/session-data&group={group}&level={level}&skip={skip}&limit={limit}")]
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeOtherDomain = true)]
        [PreferredMimeType("text/plain")]
        [ApiLevel(MinimumVersion = "10.13")]
        ImmutableArray<Log9Entry> GetSessionData(Log9Group group, Log9Level? level = null, int skip = 0, int? limit = null, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Counts session data
        /// </summary>
        /// <param name="group">Filtered group</param>
        /// <param name="level">Filtered level (or higher)</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [Description("Counts session data")]
        [WebGet(UriTemplate = "/s9/{account}/session-data/count&group={group}&level={level}")]
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeOtherDomain = true)]
        [PreferredMimeType("text/plain")]
        [ApiLevel(MinimumVersion = "10.13")]
        int? CountSessionData(Log9Group group, Log9Level? level = null, [MessageParameter(Name = "account")] AccountName account = null);
    }
}
