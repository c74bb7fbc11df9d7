// The constructors of the value classes: each value stands in the dimension named by its [DimensionProperties]
// attribute (none for plain values; the value type's name for SerializedValue).
using System;
using System.Collections.Immutable;
using System.Net;
using GalrozaOne.Dimensional;
using GalrozaOne.Information;
using GalrozaOne.Log;

namespace GalrozaOne.Values;

public partial class BackupTargetValue
{
    /// <summary>
    /// The parameterless constructor passes the same dimension string as the valued one, so an
    /// empty and a filled backup target both stand in "backup-target".
    /// </summary>
    public BackupTargetValue() : base("backup-target") { }

    public BackupTargetValue(string value) : base("backup-target", value) { }
}

public partial class BoolValue
{
    /// <summary>
    /// The null is cast to Dimension? so that it binds as the dimension argument; a bool carries no
    /// dimension.
    /// </summary>
    public BoolValue() : base((Dimension?)null) { }

    public BoolValue(bool value) : base((Dimension?)null, value) { }
}

public partial class DateTimeValue
{
    public DateTimeValue() : base("datetime") { }

    public DateTimeValue(DateTimeOffset value) : base("datetime", value) { }
}

public partial class DurationValue
{
    public DurationValue() : base("s") { }

    /// <summary>
    /// The decimal constructor below chains here: 1.5 goes through double to TimeSpan.FromSeconds
    /// and gives 1.5 s, in the same "s" dimension.
    /// </summary>
    public DurationValue(TimeSpan value) : base("s", value) { }

    /// <summary>
    /// A duration given in seconds.
    /// </summary>
    public DurationValue(decimal seconds) : this(TimeSpan.FromSeconds((double)seconds)) { }
}

public partial class EntriesValue
{
    public EntriesValue() : base("entries") { }

    public EntriesValue(long value) : base("entries", value) { }
}

public partial class EntryValue
{
    public EntryValue() : base("event") { }

    public EntryValue(Log9Entry value) : base("event", value) { }
}

public partial class EventsValue
{
    public EventsValue() : base("events") { }

    /// <summary>
    /// The dictionary keys each count by an (event ID, level) pair, so the same ID at two levels
    /// gives two entries.
    /// </summary>
    public EventsValue(ImmutableDictionary<(Log9EventID Id, Log9Level Level), int> value) : base("events", value) { }
}

public partial class HostValue
{
    public HostValue() : base("host") { }

    public HostValue(string value) : base("host", value) { }
}

public partial class IPAddressValue
{
    public IPAddressValue() : base("ip") { }

    public IPAddressValue(IPAddress value) : base("ip", value) { }
}

public partial class IntValue
{
    /// <summary>
    /// Here null is cast to non-nullable Dimension with the null-forgiving operator, where
    /// BoolValue uses Dimension?; either way no dimension is given.
    /// </summary>
    public IntValue() : base((Dimension)null!) { }

    public IntValue(int value) : base((Dimension)null!, value) { }
}

public partial class LiteralValuesArray<TValue> where TValue : AnyValue<string>
{
    /// <summary>
    /// An array of string-based values takes no dimension of its own, whatever dimensions its items
    /// carry.
    /// </summary>
    public LiteralValuesArray() : base((Dimension?)null) { }

    public LiteralValuesArray(TValue[] value) : base((Dimension?)null, value) { }
}

public partial class LongValue
{
    public LongValue() : base((Dimension)null!) { }

    public LongValue(long value) : base((Dimension)null!, value) { }
}

public partial class OSValue
{
    public OSValue() : base("os") { }

    public OSValue(SystemInformation value) : base("os", value) { }
}

public partial class ProxyValue
{
    public ProxyValue() : base("proxy") { }

    public ProxyValue(string value) : base("proxy", value) { }
}

public partial class RawValue
{
    public RawValue() : base((Dimension?)null) { }

    public RawValue(string value) : base((Dimension?)null, value) { }
}

public partial class SerializedValue<TValue>
{
    /// <summary>
    /// Both constructors call GetDefaultDimension, so every SerializedValue of one TValue, empty or
    /// not, gets the same dimension.
    /// </summary>
    public SerializedValue() : base(GetDefaultDimension()) { }

    public SerializedValue(TValue value) : base(GetDefaultDimension(), value) { }
}

public partial class SizeValue
{
    /// <summary>
    /// The long is passed through unchanged; a size is not rounded to any unit here.
    /// </summary>
    public SizeValue() : base("B") { }

    public SizeValue(long value) : base("B", value) { }
}

public partial class VersionValue
{
    public VersionValue() : base("v") { }

    public VersionValue(Version value) : base("v", value) { }
}
