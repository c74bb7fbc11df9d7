using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Log;
using System;
using System.Collections.Immutable;

namespace GalrozaOne.Core.Supervision
{
    /// <summary>
    /// Provides access to the data.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="eventID">The event identifier.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="account">The user.</param>
        /// <returns></returns>
        ImmutableArray<Log9Entry> GetData(Log9EventID eventID, out bool? moreData, DateTimeOffset? minimumTime = null, DateTimeOffset? maximumTime = null, Log9Kind? kind = null, Log9Group group = null, int skip = 0, int? limit = null, AccountName account = null, bool includeDescendants = false);
        /// <summary>
        /// Gets the latest logging.
        /// </summary>
        /// <param name="eventID">The event identifier.</param>
        /// <param name="account">The account.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        ImmutableArray<Log9Entry> GetLatestData(Log9EventID eventID = null, int skip = 0, int? limit = null, AccountName account = null, bool includeDescendants = false, bool includeFullInformation = false);
        /// <summary>
        /// Gets the session information.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        ImmutableArray<Log9Entry> GetSessionData(Log9Group group, Log9Level? level = null, int skip = 0, int? limit = null, AccountName account = null);
    }
}
