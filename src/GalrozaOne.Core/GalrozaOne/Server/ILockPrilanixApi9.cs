using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;
using System;
using System.ComponentModel;
using System.Net;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Provides account locks.
    /// </summary>
    [WebNamespace("/s9/{account}/lock")]
    [ApiEntitlement("Lock")]
    [DynamicHandle]
    public interface ILockPrilanixApi9
    {
        /// <summary>
        /// Gets account locks.
        /// </summary>
        /// <param name="includeQuiet">Include quiet lock (usually the server itself)</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [Description("Get account locks")]
        [WebGet(UriTemplate = "/s9/{account}/lock?includeQuiet={includeQuiet}")]
        Lock[] GetLocks(bool includeQuiet = false, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Sets an account lock (always from a specific client).
        /// </summary>
        /// <param name="lockOrigin">Lock origin; if not set, this is current client.</param>
        /// <param name="expiry">Lock expiration date.</param>
        /// <param name="contentType">The lock content type.</param>
        /// <param name="local">Tell if this lock is only about the current, and will not be kept.</param>
        /// <param name="account">The account (separate to be set as wished).</param>
        [WebInvoke(UriTemplate = "/s9/{account}/lock?expiry={expiry}&local={local}", Method = "POST")]
        void SetLock(LockOrigin lockOrigin, [MessageParameter(Name = "account")] AccountName account = null, DateTimeOffset? expiry = null, bool local = false, [MessageParameter(Name = "http:Content-Type")] string contentType = null);

        /// <summary>
        /// Updates an account lock.
        /// </summary>
        /// <param name="lock">The lock.</param>
        /// <param name="account">The account.</param>
        /// <param name="contentType">The lock content type.</param>
        /// <exception cref="WebException">Lock not present</exception>
        /// <example>
        /// PUT /s9/anonymous/lock
        /// 
        /// { "QUANTUM": "Q0FGRUVGRUVDT0ZGRUUgOik=", ... other entries
        /// </example>
        [WebInvoke(UriTemplate = "/s9/{account}/lock", Method = "PUT")]
        [ApiLevel(MinimumVersion = "9.1")]
        void UpdateLock(Lock @lock, [MessageParameter(Name = "account")] AccountName account = null, [MessageParameter(Name = "http:Content-Type")] string contentType = null);

        /// <summary>
        /// Removes an account lock.
        /// </summary>
        /// <param name="lockOrigin">The lock origin.</param>
        /// <param name="account">The account.</param>
        [WebInvoke(UriTemplate = "/s9/{account}/lock?lock={lockOrigin}", Method = "DELETE")]
        void RemoveLock(LockOrigin lockOrigin, [MessageParameter(Name = "account")] AccountName account = null);
    }
}
