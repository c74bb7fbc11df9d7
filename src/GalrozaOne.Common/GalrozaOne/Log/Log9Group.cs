using GalrozaOne.Cache;
using global::GalrozaOne.MetaAssembly.Threading;
using global::GalrozaOne.Security;
using global::GalrozaOne.Threading;
using global::GalrozaOne.Utility;
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace GalrozaOne.Log
{
    /// <summary>
    /// Log9 group, belongs to scope
    /// </summary>
    [DataContract(Name = "Log9Group")]
    public sealed class Log9Group : ILiteralParameter, ILiteralParameterFactory, IContextBag, IEquatable<Log9Group>
    {
        /// <summary>
        /// Indicates an unset group ("-" literal).
        /// </summary>
        public const string None = "-";

        private readonly string _id;

        private readonly Hashtable _dictionary = new();

        /// <summary>
        /// Equal ID strings are mapped to one cached instance, so groups made with the same ID can
        /// share a single string reference.
        /// </summary>
        static readonly ICache<string, string> _idCache = new MemoryCache<string, string>(10, true);

        /// <summary>
        /// Initializes a new instance of the <see cref="Log9Group"/> class.
        /// </summary>
        public Log9Group(string? id) => ID = SetID(id);

        #region Format

        /// <summary>
        /// Used when formatting from a literal; the ID is set as given, without going through the
        /// cache.
        /// </summary>
        protected Log9Group(string? literal, StreamingContext _)
        {
            ID = literal;
        }

        #endregion
        /// <summary>
        /// Gets the unique identifier, as script literal.
        /// </summary>
        /// <value>
        /// The Unique identifier.
        /// </value>
        [DataMember(Name = "ID")]
        public string? ID { get => _id; init => _id = value!; }

        /// <summary>
        /// The current group is stored in the fiber context, so it follows the execution context
        /// and not a single thread.
        /// </summary>
        public static Log9Group? Current => (Log9Group?)Fiber.Current.Context[nameof(Log9Group)];

        private static void SetCurrent(Log9Group? log9Group) => Fiber.Current.Context[nameof(Log9Group)] = log9Group;

        /// <summary>
        /// Sets the identifier. Checks if that already exists, so that we can reference-check sessions.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        static string SetID(string? id)
        {
            if (id == null)
                return null!;
            // The factory returns its key, so the first string seen for a value is the one that
            // gets stored and returned.
            return _idCache.Get(id, g => g);
        }

        public static IDisposable Scope(string? id)
        {
            return Scope(new Log9Group(id));
        }

        public static IDisposable Scope(Log9Group? group)
        {
            // The previous group is captured before it is replaced, so nested scopes unwind in
            // reverse order when disposed.
            var oldGroup = Log9Group.Current;
            SetCurrent(group);
            // Disposing restores the group that was current when the scope opened, even if that
            // was null.
            return Utility.Disposable.Create<Log9Group?>(previousGroup =>
            {
                Log9.WriteDebug("Popping current Log9 scope");
                SetCurrent(previousGroup);
                Log9.WriteDebug("Popped current Log9 scope");
            }, oldGroup);
        }

        public override string ToString()
        {
            return ID!;
        }

        public static Log9Group? FromString(string? s)
        {
            // The "-" literal, the same as None, is read as having no group.
            if (s == null || s == "-")
                return null;
            return new Log9Group(s);
        }

        public static ILiteralParameter? FromLiteral(string? literal)
        {
            return FromString(literal);
        }

        /// <summary>
        /// Gets the literal parameter.
        /// </summary>
        public string ToLiteralParameter()
        {
            return ID!;
        }

        #region Equality

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        public bool Equals(Log9Group? other)
        {
            if ((object?)other == null)
                return false;
            // Groups are compared by ID string only; the values stored in the group take no part
            // in equality.
            return ID == other.ID;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="obj" /> parameter; otherwise, false.
        /// </returns>
        public override bool Equals(object? obj) => Equals(obj as Log9Group);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode() => ID!.GetHashCode();

        /// <summary>
        /// Implements the ==.
        /// </summary>
        public static bool operator ==(Log9Group? g1, Log9Group? g2)
        {
            Log9Group? log9Group = g1;
            // The casts to object skip the overloaded operators, which would otherwise call this
            // operator again without end.
            if ((object?)log9Group != null)
                return g1!.Equals(g2);
            return (object?)g2 == null;
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        public static bool operator !=(Log9Group? g1, Log9Group? g2) => !(g1 == g2);

        #endregion

        public object this[string key]
        {
            // A missing key returns null from the Hashtable; use HasValue to tell that apart from
            // a stored null.
            get { return _dictionary[key]!; }
            set { _dictionary[key] = value; }
        }

        public bool HasValue(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Generates a unique group ID.
        /// </summary>
        public static string GroupID(string prefix)
        {
            // Eight random bytes become a base-32 string after the "prefix-9x" marker.
            var g = BytesUtility.ToBase32String(RandomGenerator.GenerateBytes(8), false);
            return $"{prefix}-9x{g}";
        }
    }
}
