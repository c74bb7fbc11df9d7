namespace GalrozaOne.IO.FS9;

using GalrozaOne.Threading;
using Security;
using Transactions;

/// <summary>
/// Purge only schedules versions; ProcessPendingPurges then does the work and returns the count
/// processed. An unsupported implementation returns nothing, so an empty result does not tell
/// unsupported apart from nothing eligible. Access defaults to ReadWrite here.
/// </summary>
public interface IPurgeFileSystem9
{
    /// <summary>
    /// Schedule version input for purge process.
    /// </summary>
    /// <param name="versions">The versions.</param>
    /// <param name="purgeDate">Optional, date which should be used for purge calculations.</param>
    /// <returns>Eligible versions for purging.</returns>
    /// <remarks>The caller can determine if the version is eligible for purge from the return result.</remarks>
    /// <remarks>What eligible means is up to the implementation. Implementations which do not support this feature must not return any values.</remarks>
    IEnumerable<AnyVersion> Purge(IEnumerable<AnyVersion> versions, DateTime? purgeDate,
        EntryAccess access = EntryAccess.ReadWrite,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Process pending purges.
    /// </summary>
    /// <param name="purgeDate">Optional, date which should be used for purge calculations.</param>
    /// <param name="abort"></param>
    /// <returns>Count of processed versions.</returns>
    int ProcessPendingPurges(DateTime? purgeDate = null, AbortDelegate? abort = null,
        EntryAccess access = EntryAccess.ReadWrite,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);
}
