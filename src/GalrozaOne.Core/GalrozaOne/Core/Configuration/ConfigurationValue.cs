/*
 * Pairs a configuration value with the source it came from, compares and hashes both together,
 * converts implicitly to the bare value, and builds values whose source merges the sources of
 * several inputs.
 */
using System;
using System.Diagnostics;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration
{
    [Serializable]
    [DebuggerDisplay("{Value}, {Source}")]
    public class ConfigurationValue<TValue> : IConfigurationValue<TValue>, IConfigurationValue
    {
        private readonly TValue _value;
        private readonly ConfigurationSource _source;

        public ConfigurationValue(TValue value, ConfigurationSource source)
        {
            _value = value;
            _source = source;
        }

        public TValue Value => _value;

        public ConfigurationSource Source => _source;

        /// <summary>
        /// Converting a null instance throws, because the conversion reads Value from it.
        /// </summary>
        public static implicit operator TValue(ConfigurationValue<TValue> configurationValue) => configurationValue.Value;

        public override bool Equals(object obj)
        {
            if (obj is not ConfigurationValue<TValue> other)
                return false;
            return Value.SafeEquals(other.Value) && Source == other.Source;
        }

        /// <summary>
        /// Mixes the value's hash with the source's integer form, so both parts that Equals
        /// compares contribute.
        /// </summary>
        public override int GetHashCode() => Value.GetSafeHashCode() ^ (int)Source;

        public static ConfigurationValue<TValue> Combine(TValue value, params IConfigurationValue[] sources)
        {
            // Starting at None means an empty sources array gives None, and null entries add
            // nothing; inputs with sources A and B give A | B.
            var combinedSource = ConfigurationSource.None;
            foreach (var source in sources)
                combinedSource |= source?.Source ?? ConfigurationSource.None;
            return new ConfigurationValue<TValue>(value, combinedSource);
        }
    }
}
