namespace GalrozaOne.Log;

using System.Linq;
using GalrozaOne.Dimensional;
using GalrozaOne.Exceptions;
using GalrozaOne.Utility;

/// <summary>
/// Log 9 entries extensions.
/// </summary>
public static partial class Log9EntryExtensions
{
    /// <summary>
    /// Maps entries to a dictionary where key is the value and value a collection of entries (for that value).
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="entries">The entries.</param>
    /// <param name="getValue">The value getter.</param>
    /// <returns>
    /// A dictionary where each key is given by value, and contains a list of matching entries.
    /// If entry has a null value, it is not included.
    /// </returns>
    public static IDictionary<TValue, IList<Log9Entry>> ToDictionaryByValue<TValue>(this IEnumerable<Log9Entry> entries,
        Func<Log9Entry, TValue> getValue)
    {
        // Entries whose value is null are dropped before grouping because dictionary keys cannot
        // be null. Groups keep source order. Each list is an array, so Add or Remove on it throws
        // NotSupportedException.
        return entries.Select(a => new { entry = a, value = getValue(a) })
            .Where(a => a.value != null)
            .GroupBy(a => a.value, a => a.entry)
            .Select(a => a)
            .ToDictionary(a => a.Key, a => (IList<Log9Entry>)a.ToArray());
    }

    /// <summary>
    /// Returns first entry for event, or null if not found.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Event">The process event.</param>
    /// <returns>
    /// The entry matching <paramref name="log9Event" />. If not found, null.
    /// </returns>
    public static Log9Entry? FirstOrDefault(this IEnumerable<Log9Entry> entries, Log9Event log9Event)
    {
        // Matching follows sequence order, not Time. Use LatestOrDefault for the most recent
        // match. Descendant events also match.
        return entries.FirstOrDefault(a => a.IsSameOrDescendantOf(log9Event));
    }

    /// <summary>
    /// Returns first entry for event, or null if not found.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Events">The process event (including descendants).</param>
    /// <returns>
    /// The entry matching <paramref name="log9Events" />. If not found, null.
    /// </returns>
    public static Log9Entry? FirstOrDefault(this IEnumerable<Log9Entry> entries, IEnumerable<Log9Event> log9Events)
    {
        return entries.FirstOrDefault(a => a.IsSameOrDescendantOf(log9Events));
    }

    /// <summary>
    /// Returns first entry for event, or null if not found.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Event1">The process event.</param>
    /// <param name="log9EventsN">Other process events (including descendants).</param>
    /// <returns>
    /// The entry matching <paramref name="log9Event1" /> or in <paramref name="log9EventsN" />. If not found, null.
    /// </returns>
    public static Log9Entry? FirstOrDefault(this IEnumerable<Log9Entry> entries, Log9Event log9Event1,
        params Log9Event[] log9EventsN)
    {
        return entries.FirstOrDefault(a => a.IsSameOrDescendantOf(log9Event1, log9EventsN));
    }

    /// <summary>
    /// Determines whether it is event, or descendant, of specified <paramref name="log9Event" />.
    /// </summary>
    /// <param name="log9Entry">The <see cref="Log9Entry"/>.</param>
    /// <param name="log9Event">a <see cref="Log9Event"/>.</param>
    /// <returns>
    ///   <c>true</c> if <see cref="log9Entry"/> is same or descendant of <paramref name="log9Event"/>; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsSameOrDescendantOf(this Log9Entry log9Entry, Log9Event log9Event)
    {
        return log9Entry.Event.IsSameOrDescendantOf(log9Event);
    }

    /// <summary>
    /// Determines whether it is event, or descendant, of any of <paramref name="log9Events" />.
    /// </summary>
    public static bool IsSameOrDescendantOf(this Log9Entry log9Entry, IEnumerable<Log9Event> log9Events)
        => log9Entry.Event.IsSameOrDescendantOf(log9Events);

    /// <summary>
    /// Determines whether it is event, or descendant, of <paramref name="log9Event1" /> or any of <paramref name="log9EventsN" />.
    /// </summary>
    public static bool IsSameOrDescendantOf(this Log9Entry log9Entry, Log9Event log9Event1, params Log9Event[] log9EventsN)
        => log9Entry.IsSameOrDescendantOf(log9Event1) || log9Entry.IsSameOrDescendantOf(log9EventsN);

    /// <summary>
    /// Returns the latest value, if it exists.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="entries">The entries.</param>
    /// <param name="instance">The value instance.</param>
    /// <returns>
    /// The latest entry, or null.
    /// </returns>
    public static TValue? LatestOrDefault<TValue>(this IEnumerable<Log9Entry> entries, Instance<TValue> instance) where TValue : AnyValue
    {
        // The whole sequence is sorted before filtering, so the result comes from the latest entry
        // that carries the value, not the latest entry overall. The sort is stable, so among equal
        // times the earlier entry in the sequence wins.
        return entries.OrderByDescending(a => a.Time).Select(instance.TryGet).FirstOrDefault(a => a != null);
    }

    /// <summary>
    /// Returns the latest entry matching specified event, if it exists.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Event">The event.</param>
    /// <returns>
    /// The latest entry, or null.
    /// </returns>
    public static Log9Entry? LatestOrDefault(this IEnumerable<Log9Entry> entries, Log9Event log9Event)
    {
        return entries.LatestOrDefault(a => a.IsSameOrDescendantOf(log9Event));
    }

    /// <summary>
    /// Returns the latest entry matching specified event, if it exists.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Events">The event.</param>
    /// <returns>
    /// The latest entry, or null.
    /// </returns>
    public static Log9Entry? LatestOrDefault(this IEnumerable<Log9Entry> entries,
        params Log9Event[] log9Events)
    {
        return entries.LatestOrDefault(a => a.IsSameOrDescendantOf(log9Events));
    }

    /// <summary>
    /// Returns the latest entry matching specified event, if it exists.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Events">The event.</param>
    /// <returns>
    /// The latest entry, or null.
    /// </returns>
    public static TValue? LatestOrDefault<TValue>(this IEnumerable<Log9Entry> entries, params Descriptors.ValueLog9EventDescriptor<TValue>[] log9Events) where TValue : AnyValue
    {
        // Only the latest matching entry is read. If it lacks the value, the result is null, and
        // earlier matching entries are not consulted (unlike the Instance overload above).
        Log9Entry? log9Entry = entries.LatestOrDefault(a => a.IsSameOrDescendantOf(log9Events));
        if (log9Entry == null)
            return null;
        return log9Entry.TryGet<TValue>();
    }

    /// <summary>
    /// Returns the most recent entry, if any.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <returns>Latest entry, or null.</returns>
    public static Log9Entry? LatestOrDefault(this IEnumerable<Log9Entry> entries)
    {
        // MaxBy returns null on an empty sequence. When times tie, it keeps the first entry in
        // sequence order.
        return entries.MaxBy(a => a.Time);
    }

    /// <summary>
    /// Returns the latest entry, if the provided function returns true, otherwise null.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="matches">Matching function.</param>
    /// <returns>Latest entry, or null</returns>
    public static Log9Entry? LatestOrDefault(this IEnumerable<Log9Entry> entries, Func<Log9Entry, bool> matches)
    {
        // Filtering happens before taking the maximum, so a later entry that doesn't match never
        // hides an earlier one that does.
        return entries.Where(matches).LatestOrDefault();
    }

    /// <summary>
    /// Filters entries of specified <paramref name="log9Event" />.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Event">The process event.</param>
    /// <returns>
    /// The entries matching <paramref name="log9Event" />.
    /// </returns>
    public static IEnumerable<Log9Entry> OfType(this IEnumerable<Log9Entry> entries, Log9Event log9Event)
    {
        return entries.Where(a => a.IsSameOrDescendantOf(log9Event));
    }

    /// <summary>
    /// Returns entries of specified event
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Events">The process event (including descendants).</param>
    /// <returns>
    /// The entries matching <paramref name="log9Events" />.
    /// </returns>
    public static IEnumerable<Log9Entry> OfType(this IEnumerable<Log9Entry> entries, IEnumerable<Log9Event> log9Events)
    {
        return entries.Where(a => a.IsSameOrDescendantOf(log9Events));
    }

    /// <summary>
    /// Returns entries of specified events.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="log9Event1">The process event.</param>
    /// <param name="log9EventsN">Other process events (including descendants).</param>
    /// <returns>
    /// The entries matching <paramref name="log9Event1" /> or in <paramref name="log9EventsN" />.
    /// </returns>
    public static IEnumerable<Log9Entry> OfType(this IEnumerable<Log9Entry> entries, Log9Event log9Event1,
        params Log9Event[] log9EventsN)
    {
        return entries.Where(a => a.IsSameOrDescendantOf(log9Event1, log9EventsN));
    }

    /// <summary>
    /// Selects values of specified <paramref name="instance" /> from entries.
    /// </summary>
    /// <typeparam name="TDimension">The type of the dimension.</typeparam>
    /// <param name="entries">The entries.</param>
    /// <param name="instance">The instance.</param>
    /// <returns></returns>
    public static IEnumerable<TDimension?> Select<TDimension>(this IEnumerable<Log9Entry> entries, Instance<TDimension> instance) where TDimension : AnyValue
    {
        // This yields exactly one item per entry, with null where the value is missing, so
        // positions stay aligned with the source entries.
        return entries.Select(instance.TryGet);
    }

    /// <summary>
    /// Filters entries with value that matches specified <paramref name="instance" />.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="entries">The entries.</param>
    /// <param name="instance">The instance.</param>
    /// <returns>Values</returns>
    public static IEnumerable<TValue?> Select<TValue>(this IEnumerable<Log9Entry> entries, Descriptors.ValueLog9EventDescriptor<TValue> instance) where TValue : AnyValue
    {
        // Non-matching entries are skipped. Matching entries without the value still yield null.
        return entries.Where(a => a.IsSameOrDescendantOf(instance)).Select(a => a.TryGet<TValue>());
    }

    /// <summary>
    /// Raises entry level if it is lesser than <paramref name="log9Level"/>.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="log9Level">The level.</param>
    /// <returns>Same entry, with increased value.</returns>
    public static Log9Entry RaiseLevel(this Log9Entry log9Entry, Log9Level log9Level)
    {
        // Level only ever goes up. When no raise is needed, the same instance is returned rather
        // than a copy.
        if (log9Entry.Level >= log9Level)
            return log9Entry;
        // The values are copied into a new dictionary, and Event, Kind, Group and Time are kept. A
        // raised entry therefore still sorts at its original time.
        return new(
            log9Entry.Event, log9Level, log9Entry.Kind, log9Entry.Group,
            log9Entry.Values.ToDictionary(a => a.Key, a => a.Value), log9Entry.Time);
    }

    /// <summary>
    /// Gets log9 entries from the same group as specified.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="otherGroupEntry">The other group entry.</param>
    /// <returns>
    /// Entries from group, including <paramref name="otherGroupEntry"/>.
    /// </returns>
    public static IEnumerable<Log9Entry> OfGroup(this IEnumerable<Log9Entry> entries, Log9Entry? otherGroupEntry)
    {
        return entries.OfGroup(otherGroupEntry?.Group);
    }

    /// <summary>
    /// Gets log9 entries of a specific group.
    /// </summary>
    /// <param name="entries">The entries.</param>
    /// <param name="group">The group.</param>
    /// <returns>
    /// Entries from group.
    /// </returns>
    public static IEnumerable<Log9Entry> OfGroup(this IEnumerable<Log9Entry> entries, Log9Group group)
    {
        return entries.Where(a => a.Group == group);
    }

    /// <summary>
    /// Clones an entry (creates a clone with same values) with TTL set.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="expiry">The expiry.</param>
    /// <returns>
    /// Clone of log9 entry with some time.
    /// </returns>
    public static Log9Entry WithTtl(this Log9Entry log9Entry, DateTimeOffset expiry)
    {
        // The stored value is an absolute expiry time, not a duration. Pass creation time plus the
        // time to live.
        return log9Entry.WithValue(ValueInstance.QueueTtl, expiry);
    }

    /// <summary>
    /// Gets log TTL, if set.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <returns>
    /// Creation time plus time to live.
    /// </returns>
    public static DateTimeOffset? GetTtl(this Log9Entry log9Entry)
    {
        // This returns the stored absolute time as is, or null when no TTL was set.
        return ValueInstance.QueueTtl.TryGet(log9Entry)?.Value;
    }

    /// <summary>
    /// Determines whether this entry has expired.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <returns>
    /// <c>true</c> if this instance has expired; otherwise, <c>false</c>.
    /// </returns>
    public static bool HasExpired(this Log9Entry log9Entry)
    {
        var time = log9Entry.GetTtl();
        // An entry with no TTL never expires.
        if (time == null)
            return false;
        // The comparison is strict, so an entry whose expiry equals the current time is not yet
        // expired.
        return time < Time.Now.DateTimeOffset;
    }

    /// <summary>
    /// Returns call context, if it exists, or null.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <returns>Call context for entry</returns>
    public static Log9CallContext? GetLog9CallContext(this Log9Entry log9Entry)
    {
        // The ".context" key must stay identical to the one used in WithLog9CallContext, or stored
        // contexts will not be found.
        return log9Entry.TryGet<GalrozaOne.Values.SerializedValue<Log9CallContext>>(".context")?.Value;
    }

    /// <summary>
    /// Makes a clone of entry with specified call context.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="context">The context.</param>
    /// <returns>Clone of with new values</returns>
    public static Log9Entry WithLog9CallContext(this Log9Entry log9Entry, Log9CallContext context)
    {
        return log9Entry.WithValue(".context", new GalrozaOne.Values.SerializedValue<Log9CallContext>(context));
    }

    /// <summary>
    /// Makes a clone of entry with specified exception.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <param name="e">The exception.</param>
    /// <param name="raiseLevel">Optional new log level.</param>
    /// <returns></returns>
    public static Log9Entry WithException(this Log9Entry log9Entry, Exception? e, Log9Level? raiseLevel = default)
    {
        if (e != null)
        {
            // The exception is stored even when it yields no message. The message slot is filled
            // only when GetFullMessage returns text.
            log9Entry = log9Entry.WithValue(ValueInstance.Exception, e);
            var message = e.GetFullMessage();
            if (!message.IsNullOrEmpty())
                log9Entry = log9Entry.WithValue(ValueInstance.ExceptionMessage, message);
        }
        // The level is raised even when e is null, so callers can use this overload only to raise
        // severity.
        if (raiseLevel.HasValue)
            log9Entry = log9Entry.RaiseLevel(raiseLevel.Value);
        return log9Entry;
    }

    /// <summary>
    /// Gets entry exception message and value, as strings.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <returns></returns>
    public static (string? Message, string? Exception) GetException(this Log9Entry log9Entry)
    {
        // The ValueInstance.Exception slot is preferred. The typed ExceptionValue lookup is used
        // only when that slot is absent.
        var exceptionValue = ValueInstance.Exception.TryGet(log9Entry) ?? log9Entry.TryGet<GalrozaOne.Values.ExceptionValue>();
        // If there is no exception value, or its text is null or empty, this returns (null, null),
        // even when the entry holds a message.
        if (exceptionValue?.StringValue.IsNullOrEmpty() != false)
            return default;
        var messageValue = ValueInstance.ExceptionMessage.TryGet(log9Entry) ?? log9Entry.TryGet<GalrozaOne.Values.RawValue>();
        // An empty or missing message falls back to the exception text, so Message is never null
        // once an exception passed the check above.
        var message = messageValue?.StringValue.IsNullOrEmpty() == false ? messageValue.StringValue : exceptionValue?.StringValue;
        var exception = exceptionValue?.StringValue?.ToObfuscatedString();
        return (message, exception);
    }

}
