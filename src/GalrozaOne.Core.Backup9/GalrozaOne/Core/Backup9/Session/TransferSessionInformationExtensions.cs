using System;
using System.Linq;
using GalrozaOne.Backup.Api.Objects;

namespace GalrozaOne.Core.Backup9.Session
{
    /// <summary>
    /// <see cref="TransferSessionInformation"/> extensions.
    /// </summary>
    public static class TransferSessionInformationExtensions
    {

        /// <summary>
        /// Gets the current entries that will be transferred.
        /// It may be empty in case of incremental backup without changes.
        /// </summary>
        /// <param name="session">The session</param>
        /// <returns>The current entries.</returns>
        /// <exception cref="System.ArgumentNullException">session</exception>
        public static ProcessedEntry[] GetCurrentEntries(this TransferSessionInformation session)
        {
            ArgumentNullException.ThrowIfNull(session);

            // OrderBy is stable, so entries of the same thread keep their original relative order.
            var entries = session.ProcessedEntries?.OrderBy(a => a.ThreadID).ToArray();
            // Null or empty processed entries fall back to analyzed entries, which are not sorted.
            // The result is never null.
            return ((entries?.Length > 0 ? entries : session.AnalyzedEntries) ?? Array.Empty<ProcessedEntry>());
        }
    }
}
