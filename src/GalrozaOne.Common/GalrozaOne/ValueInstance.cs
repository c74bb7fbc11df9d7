using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Values;

namespace GalrozaOne;

/// <summary>
/// Named, typed slots that hold values attached to logged events.
/// </summary>
public static class ValueInstance
{
    /// <summary>
    /// Error.
    /// </summary>
    public static readonly Instance<EntryValue> Error = new("error");

    /// <summary>
    /// Exception
    /// </summary>
    public static readonly Instance<ExceptionValue> Exception = new("exception");

    /// <summary>
    /// Exception message
    /// </summary>
    public static readonly Instance<RawValue> ExceptionMessage = new("exception-message");

    /// <summary>
    /// Queue TTL
    /// </summary>
    public static readonly Instance<DateTimeValue> QueueTtl = new(".queue-ttl");
}
