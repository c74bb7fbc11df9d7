using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Values;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects;

/// <summary>
/// Purge thread metrics
/// </summary>
[DataContract(Name = "PurgeSessionMetrics")]
public class PurgeSessionMetrics
{ 
    /// <summary>
    /// Gets the purged versions.
    /// </summary>
    /// <value>
    /// The purged versions.
    /// </value>
    [DataMember(Name = nameof(PurgedVersions))]
    public long PurgedVersions { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PurgeSessionMetrics" /> class.
    /// </summary>
    /// <param name="metricsEntry">The metrics entry.</param>
    public PurgeSessionMetrics(Log9Entry metricsEntry)
    {
        // A missing PurgedVersions value reads as 0, so an empty entry gives 0 purged versions
        // rather than an error.
        PurgedVersions = ValueInstance.PurgedVersions.TryGet(metricsEntry)?.Value ?? 0L;
    }

    /// <summary>
    /// Tries to get metrics from log9 entry.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <returns></returns>
    public static PurgeSessionMetrics? FromLog9Entry(Log9Entry? log9Entry)
    {
        // A null entry gives null, so callers can pass the result of a lookup straight in.
        if (log9Entry is null)
            return null;

        return new(log9Entry);
    }

    private IDictionary<string, AnyValue> GetValues()
    {
        var r = new Dictionary<string, AnyValue>();
        // Only PurgedVersions is written back. Any other values on the entry are left to
        // WithValues to merge.
        ValueInstance.PurgedVersions.SafeAdd(r, PurgedVersions);
        return r;
    }

    /// <summary>
    /// Serializes as log9.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns></returns>
    public Log9Entry ToLog9Entry(Log9Entry entry)
    {
        // The values are applied to the given entry, which supplies its event identity and other
        // fields.
        return entry.WithValues(GetValues());
    }
}
