/*
 * Error event data for a failed conversion of configuration literals to a target type. The
 * literals are snapshotted at construction. Equality compares the literal sequence and the target
 * type, and the hash is order-sensitive to match.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration.Stack
{
    public class ConfigurationStackConvertErrorEventArgs : ConfigurationStackErrorEventArgs
    {
        private readonly ImmutableArray<string> _literalValues;
        private readonly Type _targetType;

        public ConfigurationStackConvertErrorEventArgs(IReadOnlyList<string> literalValues, Type targetType)
        {
            // ToArray makes a fresh copy, so wrapping it without a second copy still keeps later
            // edits to the caller's list out of this event.
            _literalValues = ImmutableCollectionsMarshal.AsImmutableArray(literalValues.ToArray());
            _targetType = targetType;
        }

        public ImmutableArray<string> LiteralValues => _literalValues;
        public Type TargetType => _targetType;

        protected override bool InstanceEquals(object obj)
        {
            // The cast is unchecked, so obj must already be this type; any other type throws
            // InvalidCastException.
            var e = (ConfigurationStackConvertErrorEventArgs)obj;
            return LiteralValues.SafeSequenceEqual(e.LiteralValues) && TargetType == e.TargetType;
        }

        public override int GetHashCode()
        {
            // Here e is the running hash and h is each literal. For every literal, the running
            // value is rotated left one bit and XORed with that literal's hash, so reordered
            // literals usually hash differently.
            return LiteralValues.Aggregate(0, (e, h) => e.RotateLeft(1) ^ h.GetHashCode()) ^ TargetType.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            return base.Equals(obj);
        }
    }
}
