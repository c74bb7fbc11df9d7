/*
 * Log helpers for transfer assessment. One property lazily builds and caches the events that end
 * an assessment. One helper reads the latest quota measured entry back as its UTC time and size,
 * and another builds such an entry from a size.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Log
{
    public static partial class CoreEvent9
    {
        #region TransferAssessment
        /// <summary>
        /// The array is built on first use and then reused, because `??=` only assigns while the
        /// field is null.
        /// </summary>
        public static Log9Event[] TransferAssessmentEnds
            => events ??= [TransferAssessmentEnd, TransferAssessmentLegacyEnd, TransferAssessmentSecurityError];

        public static (DateTime Time, long Quota)? GetQuotaMeasured(this IEnumerable<Log9Entry> entries)
        {
            // Only the newest entry counts, and an empty sequence gives null rather than a default
            // tuple.
            var entry = entries.LatestOrDefault();
            if (entry == null)
                return null;
            return (entry.Time.UtcDateTime, entry.TryGet<SizeValue>().Value);
        }

        /// <summary>
        /// This overload writes an entry, while the one above reads it back.
        /// </summary>
        public static Log9Entry GetQuotaMeasured(this ValueLog9EventDescriptor<SizeValue> quota, long value)
            => quota.GetLog9Entry(value);
        #endregion
    }
}
