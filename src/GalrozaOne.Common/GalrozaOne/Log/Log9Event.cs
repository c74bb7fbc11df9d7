/*
 * Log9Event holds log event identifiers: an integer path ID with a friendly name and a color, plus
 * a static registry keyed by that path. Subclasses add events through Register, which only creates
 * the registry. Every lookup path (TryGet, GetKnownEvents, ancestor walks) goes through
 * EnsureScanned, which on first use runs the static initializers of all types marked with
 * EventPartAttribute. Descriptions and help links belong to each instance. They are found by
 * walking the registered prefixes of the ID and then the culture chain.
 */
using GalrozaOne.Annotations;
using GalrozaOne.Collections;
using GalrozaOne.Drawing;
using GalrozaOne.MetaAssembly.Utility;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using static GalrozaOne.Utility.DictionaryExtensions;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using static System.String;

namespace GalrozaOne.Log;

[DebuggerDisplay("{" + nameof(LiteralID) + "}")]
[DataContract(Name = "Log9Event")]
public class Log9Event : Log9EventID
{
    /// <summary>
    /// Used when no color is given, and for a child whose own color and parent are both missing.
    /// </summary>
    protected static readonly RgbColor DefaultColor = KnownColors.Transparent;

    /// <summary>
    /// Created by EnsureInit with a read-only-collection comparer, so a lookup key need not be the
    /// same list object as the stored one.
    /// </summary>
    private static IDictionary<IReadOnlyList<int>, Log9Event> _events;

    private readonly string _friendlyName;
    private readonly RgbColor _color;

    /// <summary>
    /// Keyed by lowercased language plus kind; filled by AddDescription.
    /// </summary>
    private readonly IDictionary<DescriptionKey, string> _descriptions = new Dictionary<DescriptionKey, string>();
    /// <summary>
    /// Uses the same keys as the descriptions, but only holds an entry when a link was given.
    /// </summary>
    private readonly IDictionary<DescriptionKey, (string Link, string Title)> _helpLinks = new Dictionary<DescriptionKey, (string Link, string Title)>();
    /// <summary>
    /// An entry under a null target acts as the fallback in GetAlias.
    /// </summary>
    private readonly IDictionary<NonNullKey<string>, string> _alias = new Dictionary<NonNullKey<string>, string>();

    protected Log9Event(IEnumerable<int> id, string friendlyName, RgbColor color) : base(id)
    {
        FriendlyName = friendlyName;
        _color = color;
    }

    /// <summary>
    /// The parent's name prefixes the child's unless the parent is root-like: parent "Disk" and
    /// child "Full" give "Disk Full", while parent "root" gives "Full". The color is the given one,
    /// else the parent's, else DefaultColor.
    /// </summary>
    protected Log9Event(Log9Event parent, int id, string friendlyName, RgbColor? color) : base(parent, id)
    {
        FriendlyName = IsRootParent(parent) ? friendlyName : parent.FriendlyName + " " + friendlyName;
        _color = color ?? (parent?.Color ?? DefaultColor);
    }

    /// <summary>
    /// Only the base part is set here; FriendlyName is a DataMember and _color stays at its
    /// default.
    /// </summary>
    protected Log9Event(string literalParameter, StreamingContext context) : base(literalParameter, context)
    {
    }

    protected Log9Event()
    {
    }

    /// <summary>
    /// Lazily creates the registry on first use; later calls return the same instance. Entries
    /// come from Register.
    /// </summary>
    private static IDictionary<IReadOnlyList<int>, Log9Event> EnsureInit()
    {
        if (_events != null)
            return _events;
        _events = new Dictionary<IReadOnlyList<int>, Log9Event>(ReadOnlyCollectionEqualityComparer<int>.Default);
        return _events;
    }

    /// <summary>
    /// Set once the loaded assemblies were scanned for event parts.
    /// </summary>
    private static bool _scanned;

    /// <summary>
    /// The registry for lookups: on the first one, the static initializers of the types carrying
    /// EventPartAttribute are run, so that their events are registered before they are looked up
    /// by ID. Registering does not scan, so that no event part starts while another one is being
    /// initialized.
    /// </summary>
    private static IDictionary<IReadOnlyList<int>, Log9Event> EnsureScanned()
    {
        var events = EnsureInit();
        if (_scanned)
            return events;
        // The flag is set before scanning, so a class constructor that looks events up during the
        // scan gets the registry as filled so far instead of starting a second scan.
        _scanned = true;
        AppDomainUtility.GetLoadableAssemblies(AppDomain.CurrentDomain).ForEach(assembly =>
        {
            assembly.SafeGetTypes()
            .Where(type=>type.GetCustomAttribute<EventPartAttribute>() !=null)
                    .ForEach(type =>
                    {
                        // a part that fails its own initialization fails where it is used, not here
                        try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle); }
                        catch (TypeInitializationException) { }
                    });
        });
        return events;
    }

    [DataMember(Name = "FriendlyName")]
    public string FriendlyName { get => _friendlyName; init => _friendlyName = value; }
    public RgbColor Color => _color;

    /// <summary>
    /// The name's spaces become U+00A0 so the name stays one space-separated field for FromString,
    /// which turns them back.
    /// </summary>
    public override string ToString()
    {
        return StringExtensions.JoinEnquotedIfNecessary(new[]
        {
            LiteralID,
            FriendlyName.Replace(' ', '\u00A0'),
            _color.ToHexString(true)
        }, " ");
    }

    public static Log9Event FromString(string s)
    {
        try
        {
            // Splits into at most three fields, so a color field is optional and a shorter input
            // picks a case below.
            var args = s.SplitQuotes(" ", "`", StringSplitOptions.None, 3, true).ToArray();
            var n = args.Length;
            switch (n)
            {
                case 1:
                    return new Log9Event(FromLiteralID(args[0]), "", DefaultColor);
                case 2:
                    return new Log9Event(FromLiteralID(args[0]), args[1].Replace('\u00A0', ' '), DefaultColor);
                default:
                    // A color string that RgbColor.FromString cannot read (null) falls back to
                    // DefaultColor. The result is never registered.
                    return new Log9Event(FromLiteralID(args[0]), args[1].Replace('\u00A0', ' '), RgbColor.FromString(args[2]) ?? DefaultColor);
            }
        }
        catch (Exception exception)
        {
            throw new FormatException("Not a valid ID", exception);
        }
    }

    public string GetShortFriendlyName(int maxWidth)
    {
        if (FriendlyName.Length <= maxWidth)
            return FriendlyName;
        // The three-character marker keeps the total at maxWidth: "Disk Full" with 7 gives "Disk"
        // + "[…]".
        return FriendlyName[..(maxWidth - 3)] + "[…]";
    }

    public override bool Equals(object obj)
    {
        if (obj is not Log9Event log9Event)
            return false;
        return Equals(log9Event);
    }

    /// <summary>
    /// Two events are equal when their ID sequences match; name and color play no part.
    /// </summary>
    bool Equals(Log9Event log9Event)
    {
        if (log9Event is null)
            return false;
        return ID.SequenceEqual(log9Event.ID);
    }

    public override int GetHashCode()
    {
        // XOR of the element hashes, so equal ID sequences always hash alike.
        return ID.Aggregate(0, (i, j) => i ^ j.GetHashCode());
    }

    public static bool operator ==(Log9Event a, Log9Event b)
    {
        if (a is null)
            return b is null;
        return a.Equals(b);
    }

    public static bool operator !=(Log9Event a, Log9Event b)
    {
        return !(a == b);
    }

    private static bool IsRootParent(Log9Event log9Event)
    {
        if (log9Event is null)
            return true;
        var s = log9Event.FriendlyName;
        // Null, empty, "-" or "root" count as root, so children of these keep their own name
        // unprefixed.
        return s.IsNullOrEmpty() || s == "-" || s == "root";
    }

    public static IList<Log9Event> GetKnownEvents()
    {
        // Returns copies, so callers never get registry instances; the copies lack descriptions
        // and aliases.
        return EnsureScanned().Values.Select(e => e.ShallowClone()).OrderBy(e => e.LiteralID).ToList();
    }

    public static TLog9Event TryGet<TLog9Event>(IEnumerable<int> id) where TLog9Event : Log9Event
    {
        return TryGet<TLog9Event>(id.ToArray());
    }

    public static TLog9Event TryGet<TLog9Event>(IReadOnlyList<int> id) where TLog9Event : Log9Event
    {
        // A missing ID leaves candidate null, so the result is null.
        EnsureScanned().TryGetValue(id, out var candidate);
        return (TLog9Event)candidate;
    }

    public static TLog9Event TryGet<TLog9Event>(string literalID) where TLog9Event : Log9Event
    {
        var id = FromLiteralID(literalID);
        EnsureScanned().TryGetValue(id, out var log9Event);
        return (TLog9Event)log9Event;
    }

    /// <summary>
    /// The registered event of this ID, or the one <paramref name="create"/> makes when none is.
    /// </summary>
    public static Log9Event TryGetOrCreate(IReadOnlyList<int> id, Func<IEnumerable<int>, Log9Event> create)
        => TryGet<Log9Event>(id) ?? create(id);

    [return: NotNull]
    protected static TLog9Event Register<TLog9Event>(TLog9Event log9Event) where TLog9Event : Log9Event
    {
        // Registering an ID again replaces the earlier event.
        var id = log9Event.ID.List();
        EnsureInit()[id] = log9Event;
        return log9Event;
    }

    /// <summary>
    /// Calls compile only in DEBUG builds; it throws when the ID is already in the registry.
    /// </summary>
    [Conditional("DEBUG")]
    private static void Trace<TLog9Event>(TLog9Event log9Event, IReadOnlyList<int> id) where TLog9Event : Log9Event
    {
        var events = EnsureInit();
        if (events.ContainsKey(id))
            throw new ArgumentException("log9Event with ID '" + log9Event.LiteralID + "' already exists");
    }

    private static TLog9Event Create<TLog9Event>(IEnumerable<int> id, Func<IEnumerable<int>, TLog9Event> constructor) where TLog9Event : Log9Event
    {
        return constructor(id);
    }

    /// <summary>
    /// Creates a temporary event
    /// </summary>
    /// <remarks>Temporary events cannot be retrieved later.</remarks>
    public static Log9Event CreateTemporary(IEnumerable<int> id)
    {
        // The name "-" makes this event count as root when used as a parent.
        return new Log9Event(id, "-", KnownColors.Transparent);
    }

    public void AddDescription(string language, string description, string helpLink = null, string helpTitle = null, Log9EventDescriptionKind kind = Log9EventDescriptionKind.Default)
    {
        // Another call with the same language and kind replaces the description; a null helpLink
        // leaves any earlier link in place.
        var sot = new DescriptionKey(language, kind);
        _descriptions[sot] = description;
        if (helpLink != null)
            _helpLinks[sot] = (helpLink, helpTitle);
    }

    internal Log9Event AddAlias(string alias, string target)
    {
        // Returns this for chaining; a null target sets the fallback alias.
        _alias[(NonNullKey<string>)target] = alias;
        return this;
    }

    public string GetAlias(string target)
    {
        // Reads the aliases of the registered event with this ID, not of this instance, so aliases
        // on a clone or temporary event are not seen.
        var knownEvent = TryGet<Log9Event>(ID);
        return knownEvent?._alias?.TryGetOrDefault((NonNullKey<string>)target) ?? knownEvent?._alias?.TryGetOrDefault((NonNullKey<string>)(string)null);
    }

    /// <summary>
    /// Tries the longest registered ID prefix first, and for each prefix tries every culture in the
    /// chain. For ID [3,1,4] and de-AT it tries 3.1.4 with de-AT, then de, and so on, before moving
    /// to 3.1. The kind must match exactly; the result is null when nothing matches.
    /// </summary>
    public string GetDescription(CultureInfo cultureInfo = default, Log9EventDescriptionKind kind = default)
    {
        cultureInfo ??= Fiber.CurrentUICulture;
        foreach (var d in GetSelfAndAncestors())
            foreach (var cn in cultureInfo.GetSelfAndAncestors().Select(c => c.Name))
            {
                var sot = new DescriptionKey(cn, kind);
                if (d._descriptions.TryGetValue(sot, out var note))
                    return note;
            }
        return null;
    }

    /// <summary>
    /// Same search order as GetDescription; without a match both tuple parts are null.
    /// </summary>
    public (string Link, string Title) GetHelpLink(CultureInfo cultureInfo = default, Log9EventDescriptionKind kind = default)
    {
        cultureInfo ??= Fiber.CurrentUICulture;
        foreach (var d in GetSelfAndAncestors())
            foreach (var cn in cultureInfo.GetSelfAndAncestors().Select(c => c.Name))
            {
                var sot = new DescriptionKey(cn, kind);
                if (d._helpLinks.TryGetValue(sot, out var note))
                    return note;
            }
        return default((string Link, string Title));
    }

    /// <summary>
    /// Lowercasing lets "de-AT" from CultureInfo.Name and "de-at" from AddDescription share one
    /// entry.
    /// </summary>
    private sealed class DescriptionKey(string language, Log9EventDescriptionKind kind)
    {
        private readonly string _lower = language.ToLower();
        private readonly Log9EventDescriptionKind _kind = kind;
        public string GetLanguage() => _lower;
        public Log9EventDescriptionKind GetKind() => _kind;
        public override int GetHashCode() => GetLanguage().GetHashCode() ^ GetKind().GetHashCode();
        public override bool Equals(object a) => a is DescriptionKey other && GetLanguage() == other.GetLanguage() && GetKind() == other.GetKind();
    }

    public Log9Event ShallowClone()
    {
        // Descriptions, help links and aliases are not copied.
        return new Log9Event(ID, FriendlyName, Color);
    }

    /// <summary>
    /// Drops the last number on each step and yields only the prefixes found in the registry. Even
    /// for itself it yields the registered instance, not this one.
    /// </summary>
    private IEnumerable<Log9Event> GetSelfAndAncestors()
    {
        // Works on a copy so the event's own ID is never shortened.
        List<int> id = [..ID];
        while (id.Count > 0)
        {
            if (EnsureScanned().TryGetValue(id, out var e))
                yield return e;
            id.RemoveAt(id.Count - 1);
        }
    }
}
