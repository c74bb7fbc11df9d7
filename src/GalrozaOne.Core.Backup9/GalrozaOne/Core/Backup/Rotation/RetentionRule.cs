using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Backup.Rotation
{
    /// <summary>
    /// A retention rule
    /// </summary>
    [DataContract(Name = "RetentionRule")]
    public sealed class RetentionRule : ICloneable, IComparable, IComparable<RetentionRule>, IEquatable<RetentionRule>
    {
        // retention rule
        // remove after: at all, after some period
        // remove every: some period remaining

        /// <summary>
        /// Gets the recurrence after.
        /// </summary>
        /// <value>
        /// The recurrence after.
        /// </value>
        [XmlIgnore]
        [Serialize(Name = "AfterHours")]
        [DataMember(Name = "AfterHours", EmitDefaultValue = false)]
        public int? AfterHours { get; init; }

        /// <summary>
        /// Gets the recurrence after.
        /// </summary>
        /// <value>
        /// The recurrence after.
        /// </value>
        [XmlIgnore]
        [Serialize(Name = "AfterDays")]
        [DataMember(Name = "AfterDays", EmitDefaultValue = false)]
        public int? AfterDays { get; init; }

        /// <summary>
        /// Gets the recurrence after.
        /// </summary>
        /// <value>
        /// The recurrence after.
        /// </value>
        [XmlIgnore]
        [Serialize(Name = "AfterWeeks")]
        [DataMember(Name = "AfterWeeks", EmitDefaultValue = false)]
        public int? AfterWeeks { get; init; }

        /// <summary>
        /// Gets the remove after.
        /// </summary>
        /// <value>
        /// The remove after.
        /// </value>
        public TimeSpan After
        {
            get
            {
                // Hours win over days, and days over weeks, so only one unit is used even if
                // several are set.
                if (AfterHours != null)
                    return TimeSpan.FromHours(AfterHours.Value);
                if (AfterDays != null)
                    return TimeSpan.FromDays(AfterDays.Value);
                // Weeks is the last fallback with no null check, so a rule that sets none of the
                // three "after" values throws when read here. Example: AfterWeeks = 2 gives 14
                // days.
                return TimeSpan.FromDays(AfterWeeks!.Value * 7);
            }
        }

        /// <summary>
        /// Gets the recurrence after.
        /// </summary>
        /// <value>
        /// The recurrence after.
        /// </value>
        [XmlIgnore]
        [Serialize(Name = "EveryHours")]
        [DataMember(Name = "EveryHours", EmitDefaultValue = false)]
        public int? EveryHours { get; init; }

        /// <summary>
        /// Gets the recurrence after.
        /// </summary>
        /// <value>
        /// The recurrence after.
        /// </value>
        [XmlIgnore]
        [Serialize(Name = "EveryDays")]
        [DataMember(Name = "EveryDays", EmitDefaultValue = false)]
        public int? EveryDays { get; init; }

        /// <summary>
        /// Gets the recurrence after.
        /// </summary>
        /// <value>
        /// The recurrence after.
        /// </value>
        [XmlIgnore]
        [Serialize(Name = "EveryWeeks")]
        [DataMember(Name = "EveryWeeks", EmitDefaultValue = false)]
        public int? EveryWeeks { get; init; }

        /// <summary>
        /// Gets the remove every.
        /// </summary>
        /// <value>
        /// The remove every.
        /// </value>
        public TimeSpan Every
        {
            get
            {
                // Same precedence as After: hours, then days, then weeks. Example: EveryWeeks = 1
                // gives 7 days.
                if (EveryHours != null)
                    return TimeSpan.FromHours(EveryHours.Value);
                if (EveryDays != null)
                    return TimeSpan.FromDays(EveryDays.Value);
                if (EveryWeeks != null)
                    return TimeSpan.FromDays(EveryWeeks.Value * 7);
                // A rule with no "every" part has no interval, so reading Every on an incomplete
                // rule throws; check IsComplete first.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is complete.
        /// That means it has some declaration in "every".
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public bool IsComplete => EveryHours != null || EveryDays != null || EveryWeeks != null;

        /// <summary>
        /// Creates a rule removing after the specified period.
        /// </summary>
        /// <param name="hours">The period in hours.</param>
        /// <returns>New retention rule</returns>
        public static RetentionRule RemoveAfterHours(int hours)
        {
            // The result has no "every" part, so it is incomplete until one of the Keep methods is
            // called.
            return new RetentionRule { AfterHours = hours };
        }

        /// <summary>
        /// Creates a rule removing after the specified period.
        /// </summary>
        /// <param name="days">The value in days.</param>
        /// <returns>New retention rule</returns>
        public static RetentionRule RemoveAfterDays(int days)
        {
            return new RetentionRule { AfterDays = days };
        }

        /// <summary>
        /// Creates a rule removing after the specified period.
        /// </summary>
        /// <param name="weeks">The value in weeks.</param>
        /// <returns>New retention rule</returns>
        public static RetentionRule RemoveAfterWeeks(int weeks)
        {
            return new RetentionRule { AfterWeeks = weeks };
        }

        private RetentionRule Create(int? h, int? d, int? w)
        {
            // The "after" part is copied from this rule and only the "every" part is replaced, so
            // the source rule is never changed.
            return new RetentionRule { AfterHours = AfterHours, AfterDays = AfterDays, AfterWeeks = AfterWeeks, EveryHours = h, EveryDays = d, EveryWeeks = w };
        }

        /// <summary>
        /// Keeps no version at all
        /// </summary>
        /// <returns>New rule keeping no other version</returns>
        public RetentionRule KeepNone()
        {
            // The "every" part can be set only once; a complete rule cannot be given a second
            // interval.
            if (IsComplete)
                throw new NotSupportedException();
            // Keeping none is stored as an interval of zero hours, which makes the rule complete.
            return Create(0, null, null);
        }

        /// <summary>
        /// Keeps every some hours.
        /// </summary>
        /// <param name="hours">The number of hours to keep in account.</param>
        /// <returns>The new rule</returns>
        /// <exception cref="NotSupportedException">the rule should be incomplete</exception>
        public RetentionRule KeepEveryHours(int hours)
        {
            // Like every KeepEvery method, this throws if an interval is already set.
            if (IsComplete)
                throw new NotSupportedException();
            return Create(hours, null, null);
        }

        /// <summary>
        /// Keeps every some days.
        /// </summary>
        /// <param name="days">The number of days to keep in account.</param>
        /// <returns>The new rule</returns>
        /// <exception cref="NotSupportedException">the rule should be incomplete</exception>
        public RetentionRule KeepEveryDays(int days)
        {
            if (IsComplete)
                throw new NotSupportedException();
            return Create(null, days, null);
        }

        /// <summary>
        /// Keeps every some weeks.
        /// </summary>
        /// <param name="weeks">The number of weeks to keep in account.</param>
        /// <returns>The new rule</returns>
        /// <exception cref="NotSupportedException">the rule should be incomplete</exception>
        public RetentionRule KeepEveryWeeks(int weeks)
        {
            if (IsComplete)
                throw new NotSupportedException();
            return Create(null, null, weeks);
        }

        /// <summary>
        /// Clones this instance and returns an exact copy.
        /// </summary>
        /// <returns>a cloned instance.</returns>
        public RetentionRule Clone()
        {
            return new RetentionRule { AfterHours = AfterHours, AfterDays = AfterDays, AfterWeeks = AfterWeeks, EveryHours = EveryHours, EveryDays = EveryDays, EveryWeeks = EveryWeeks };
        }

        object ICloneable.Clone() => Clone();

        /// <inheritdoc />
        public int CompareTo(object? obj)
        {
            // Anything that is not a RetentionRule becomes null here and compares as greater.
            return CompareTo(obj as RetentionRule);
        }

        /// <inheritdoc />
        public int CompareTo([AllowNull] RetentionRule other)
        {
            // if "other" is null, it is always smaller
            if (other == null)
                return 1;
            // remove-after comparison is enough most of time
            return After.CompareTo(other.After).NullIfZero() ?? Every.CompareTo(other.Every);
        }

        /// <inheritdoc />
        public bool Equals([AllowNull] RetentionRule other)
        {
            // Equality compares the computed spans, not the stored fields, so AfterDays = 7 equals
            // AfterWeeks = 1.
            return other != null && After == other.After && Every == other.Every;
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            return Equals(obj as RetentionRule);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses the same computed spans as Equals, so rules that are equal in
            // different units hash alike.
            // After is rotated before the XOR so that swapping After and Every gives a different
            // hash.
            var b = After.GetHashCode().RotateLeft(7);
            return b ^ Every.GetHashCode();
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>true if equal</returns>
        public static bool operator ==(RetentionRule? a, RetentionRule? b)
        {
            if (a is null)
                return b is null;
            if (b is null)
                return false;
            return a.Equals(b);
        }

        /// <summary>
        /// NotEquals
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>true if not equal</returns>
        public static bool operator !=(RetentionRule? a, RetentionRule? b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Greater-than
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>true if greater</returns>
        [SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Global")]
        public static bool operator >(RetentionRule? a, RetentionRule? b)
        {
            // A null rule is never greater than anything, and any rule is greater than null.
            if (a == null)
                return false;
            if (b == null)
                return true;
            return a.CompareTo(b) > 0;
        }

        /// <summary>
        /// Less-than
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>true if less</returns>
        public static bool operator <(RetentionRule a, RetentionRule b)
        {
            // This reverses the arguments of the greater-than operator, so the same null rules
            // apply.
            return b > a;
        }

        /// <summary>
        /// Greater-than or equal
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>true if greater or equal</returns>
        public static bool operator >=(RetentionRule? a, RetentionRule? b)
        {
            // Two nulls count as equal here, so a null rule is greater-or-equal only to another
            // null.
            if (a == null)
                return b == null;
            if (b == null)
                return true;
            return a.CompareTo(b) >= 0;
        }

        /// <summary>
        /// Less-than or equal
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>true if less or equal</returns>
        public static bool operator <=(RetentionRule a, RetentionRule b)
        {
            // This reverses the arguments of greater-or-equal, so the same null rules apply.
            return b >= a;
        }

        /// <summary>
        /// XML attributes cannot hold null, so -1 stands for "not set". Any negative value read
        /// back becomes null.
        /// </summary>
        [XmlAttribute("AfterDays")]
        public int SerializableAfterDays
        {
            get => AfterDays ?? -1;
            // On read, any negative value clears the field. Example: -1 gives null, and 3 stays 3.
            init => AfterDays = value < 0 ? null : value;
        }

        /// <summary>
        /// XmlSerializer calls this by naming convention to leave the attribute out when the value
        /// is unset.
        /// </summary>
        public bool ShouldSerializeSerializableAfterDays()
        {
            return AfterDays != null;
        }

        /// <summary>
        /// Same -1 convention as SerializableAfterDays.
        /// </summary>
        [XmlAttribute("AfterHours")]
        public int SerializableAfterHours
        {
            get => AfterHours ?? -1;
            init => AfterHours = value < 0 ? null : value;
        }

        public bool ShouldSerializeSerializableAfterHours()
        {
            return AfterHours != null;
        }

        /// <summary>
        /// Same -1 convention as SerializableAfterDays.
        /// </summary>
        [XmlAttribute("AfterWeeks")]
        public int SerializableAfterWeeks
        {
            get => AfterWeeks ?? -1;
            init => AfterWeeks = value < 0 ? null : value;
        }

        public bool ShouldSerializeSerializableAfterWeeks()
        {
            return AfterWeeks != null;
        }

        /// <summary>
        /// Same -1 convention; a kept-none rule writes 0 here, which reads back as zero hours.
        /// </summary>
        [XmlAttribute("EveryHours")]
        public int SerializableEveryHours
        {
            get => EveryHours ?? -1;
            init => EveryHours = value < 0 ? null : value;
        }

        public bool ShouldSerializeSerializableEveryHours()
        {
            return EveryHours != null;
        }

        /// <summary>
        /// Same -1 convention as the other serializable attributes.
        /// </summary>
        [XmlAttribute("EveryDays")]
        public int SerializableEveryDays
        {
            get => EveryDays ?? -1;
            init => EveryDays = value < 0 ? null : value;
        }

        public bool ShouldSerializeSerializableEveryDays()
        {
            return EveryDays != null;
        }

        /// <summary>
        /// Same -1 convention as the other serializable attributes.
        /// </summary>
        [XmlAttribute("EveryWeeks")]
        public int SerializableEveryWeeks
        {
            get => EveryWeeks ?? -1;
            init => EveryWeeks = value < 0 ? null : value;
        }

        public bool ShouldSerializeSerializableEveryWeeks()
        {
            return EveryWeeks != null;
        }
    }
}
