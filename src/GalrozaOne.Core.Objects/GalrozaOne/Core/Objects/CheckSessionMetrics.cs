/*
 * Holds the counts of missing and corrupted data that a check finds, and carries them to and from
 * log entries. The entry constructor reads both counters and takes any absent one as zero.
 * FromLog9Entry is stricter and returns null unless both counters are present. ToLog9Entry writes
 * both counters back through WithValues.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Objects
{
    [DataContract(Name = nameof(CheckSessionMetrics))]
    public class CheckSessionMetrics
    {
        [DataMember(Name = "MissingData")] public long MissingData;
        [DataMember(Name = "CorruptedData")] public long CorruptedData;

        /// <summary>
        /// Zero counters, which a check adds to as it finds missing or corrupted data.
        /// </summary>
        public CheckSessionMetrics()
        {
        }

        /// <summary>
        /// A counter absent from the entry becomes 0, so an entry carrying neither counter yields
        /// two zeros rather than failing.
        /// </summary>
        public CheckSessionMetrics(Log9Entry metricsEntry)
        {
            MissingData = (ValueInstance.MissingData.TryGet(metricsEntry)?.Value) ?? 0L;
            CorruptedData = (ValueInstance.CorruptedData.TryGet(metricsEntry)?.Value) ?? 0L;
        }

        /// <summary>
        /// Total of both kinds, for example 3 missing and 2 corrupted give 5.
        /// </summary>
        public long Errors => MissingData + CorruptedData;

        public static CheckSessionMetrics FromLog9Entry(Log9Entry log9Entry)
        {
            // The result is null for a null entry or when either counter is absent, unlike the
            // constructor, which would default them to 0.
            if (log9Entry == null
                || ValueInstance.MissingData.TryGet(log9Entry) == null || ValueInstance.CorruptedData.TryGet(log9Entry) == null
                )
                return null;
            return new CheckSessionMetrics(log9Entry);
        }

        /// <summary>
        /// Converts to the dimensional values.
        /// </summary>
        private IDictionary<string, AnyValue> ToDimensionalValues()
        {
            var dictionary = new Dictionary<string, AnyValue>();
            ValueInstance.MissingData.SafeAdd(dictionary, MissingData);
            ValueInstance.CorruptedData.SafeAdd(dictionary, CorruptedData);
            return dictionary;
        }

        /// <summary>
        /// Both counters are added to the given entry's values through ToDimensionalValues.
        /// </summary>
        public Log9Entry ToLog9Entry(Log9Entry entry)
            => entry.WithValues(ToDimensionalValues());
    }
}
