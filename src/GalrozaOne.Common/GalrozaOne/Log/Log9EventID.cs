using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Log
{
    /// <summary>
    /// Log9EventID type
    /// </summary>
    [DebuggerDisplay("{LiteralID}")]
    [DataContract(Name = nameof(Log9EventID))]
    public class Log9EventID : ILiteralParameter, IEquatable<Log9EventID>
    {
        private readonly IReadOnlyList<int> _id;
        private int _length;

        /// <summary>
        /// Initializes a new instance of the <see cref="Log9EventID" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public Log9EventID(IEnumerable<int> id)
        {
            // The count may be smaller than the list, so parents and truncations can share one
            // list without copying it.
            _id = id.List();
            SetLength(_id.Count);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log9EventID" /> class.
        /// </summary>
        protected Log9EventID(Log9EventID parent, int id)
        {
            _id = FillID(parent, id);
            SetLength(_id.Count);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log9EventID" /> class.
        /// </summary>
        /// <param name="literalID">The literal id.</param>
        public Log9EventID(string literalID)
        {
            _id = FromLiteralID(literalID);
            SetLength(_id.Count);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log9EventID" /> class from its literal, when deserialized.
        /// </summary>
        protected Log9EventID(string literalParameter, StreamingContext context) : this(literalParameter)
        {
        }

        /// <summary>
        /// Initializes an empty ID, to be set through <see cref="LiteralID"/> when deserialized.
        /// </summary>
        protected Log9EventID()
        {
            _id = Array.Empty<int>();
        }

        /// <summary>
        /// The list is kept whole; only the first newLength parts count toward the ID, equality and
        /// the hash.
        /// </summary>
        public Log9EventID(IEnumerable<int> childID, int newLength)
        {
            _id = childID.List();
            SetLength(newLength);
        }

        /// <summary>
        /// Unique identifier of this log event.
        /// </summary>
        public IEnumerable<int> ID => _id.Take(Count);

        /// <summary>
        /// Gets the item at <paramref name="index" />.
        /// </summary>
        /// <value>
        /// The <see cref="System.Int32" />.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public int this[int index] => _id[index];

        /// <summary>
        /// Count of parts in ID. This is the actual size, not specs size.
        /// </summary>
        public int Count => _length;

        private void SetLength(int length) => _length = length;

        /// <summary>
        /// Gets or sets the literal identifier.
        /// </summary>
        /// <value>
        /// The literal identifier.
        /// </value>
        [DataMember(Name = "ID")]
        public string LiteralID { get => string.Join(".", ID); init { _id = FromLiteralID(value); SetLength(_id.Count); } }

        /// <summary>
        /// Gets the literal parameter.
        /// </summary>
        /// <returns></returns>
        public string ToLiteralParameter() => LiteralID;

        /// <summary>
        /// From literal ID.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        public static IReadOnlyList<int> FromLiteralID(string s) => s.Split('.').Select(int.Parse).List();

        private static List<int> FillID(Log9EventID? parent, int id)
        {
            var idList = parent == null ? null : parent.ID.ToList() ?? throw new ArgumentNullException(nameof(id));
            // A null parent gives a one-part ID made only of the new part.
            idList ??= new List<int>();
            idList.Add(id);
            return idList;
        }

        /// <summary>
        /// Gets the id of the parent.
        /// </summary>
        /// <returns></returns>
        public Log9EventID? GetParent()
        {
            if (Count == 0)
                return null;
            // The parent reuses the same list with one part fewer, so getting a parent costs no
            // copy.
            return new Log9EventID(_id, Count - 1);
        }

        #region Equality

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(Log9EventID? other)
        {
            if (other == null)
                return false;
            if (Count != other.Count)
                return false;

            // Lengths are equal at this point, so an index is never read past Count on either
            // side.
            for (var i = Count - 1; i >= 0; i--)
                if (this[i] != other[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        public override bool Equals(object? obj) => Equals(obj as Log9EventID);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode() => ID.Aggregate(0, (s, e) => s.RotateLeft(5) ^ e);

        #endregion

        /// <summary>
        /// Shallow clone.
        /// </summary>
        /// <returns></returns>
        public Log9EventID ShallowClone() => new Log9EventID(_id, Count);
    }

    public static class Log9EventIDExtensions
    {

        /// <summary>
        /// Truncates the eventID to <paramref name="maximumCount"/> parts.
        /// </summary>
        /// <param name="eventID">The event identifier.</param>
        /// <param name="maximumCount">The maximum count.</param>
        /// <returns></returns>
        public static Log9EventID Truncate(this Log9EventID eventID, int maximumCount)
        {
            if (eventID.Count <= maximumCount)
                return eventID;
            // The new ID keeps only the first maximumCount parts; an ID already short enough is
            // returned as the same instance.
            return new Log9EventID(eventID.ID, maximumCount);
        }
    }

}
