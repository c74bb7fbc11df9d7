using GalrozaOne.Drawing;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// Dual type converter
    /// Including known type converters.
    /// Serialization-free.
    /// Can convert silly things like timespan to string.
    /// </summary>
    public class MultiConverter
    {
        /// <summary>
        /// Built lazily without a lock; two threads may each build one, and the last write wins,
        /// which is harmless because both are equivalent.
        /// </summary>
        private static MultiConverter _default;
        private static MultiConverter _defaultSingleLine;
        /// <summary>
        /// Concurrent so that Add may run while other threads convert; clones use a plain
        /// Dictionary instead.
        /// </summary>
        private readonly IDictionary<(Type SourceType, Type TargetType), IPairConverter> _pairConverters = new System.Collections.Concurrent.ConcurrentDictionary<(Type SourceType, Type TargetType), IPairConverter>();
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Replaced as a whole array on every add, so readers enumerating it never see a change in
        /// progress.
        /// </summary>
        private ICollection<IConverter> _converters = new List<IConverter>();

        public MultiConverter()
        {
        }

        /// <summary>
        /// Copies both tables so that adding to a clone leaves the original untouched; the clone's
        /// pair table is not concurrent.
        /// </summary>
        private MultiConverter(IDictionary<(Type SourceType, Type TargetType), IPairConverter> pairConverters, ICollection<IConverter> converters)
        {
            _pairConverters = new Dictionary<(Type SourceType, Type TargetType), IPairConverter>(pairConverters);
            _converters = converters.ToArray();
        }

        /// <summary>
        /// Gets the default converter.
        /// Default converters are (in order):
        /// - known single type conversions
        /// - enumerations
        /// - timespan
        /// - date and time (and offsets)
        /// - strings
        /// - string array
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static MultiConverter Default
        {
            get
            {
                var converter = _default;
                if (converter == null)
                {
                    converter = CreateDefault(true);
                    _default = converter;
                }
                return converter;
            }
        }

        /// <summary>
        /// Gets the default single line converter.
        /// Strings are already converted (they are converted via ToString())
        /// </summary>
        /// <value>
        /// The default single line.
        /// </value>
        public static MultiConverter DefaultSingleLine
        {
            get
            {
                var converter = _defaultSingleLine;
                if (converter == null)
                {
                    converter = CreateDefault(false);
                    _defaultSingleLine = converter;
                }

                return converter;
            }
        }

        /// <summary>
        /// Pair converters match on exact type pairs, so their order of addition does not matter,
        /// except that a later pair with the same types replaces an earlier one. The enum
        /// converters are tried in the order they were added.
        /// </summary>
        private static MultiConverter CreateDefault(bool multiLines)
        {
            var converter = new MultiConverter();
            converter.Add(Converters.GetKnownConverters(CultureInfo.InvariantCulture).ToArray());
            if (multiLines)
            {
                // Only the multi-line variant maps string arrays and string lists, so
                // DefaultSingleLine leaves these types unconverted.
                converter.Add(Converters.StringArrayXString);
                converter.Add(Converters.StringsXString);
            }
            converter.Add(Converters.UriXString);
            converter.Add(Converters.TimeSpanXString);
            converter.Add(Converters.DateTimeXIsoString);
            converter.Add(Converters.DateTimeOffsetXIsoString);
            converter.Add(Converters.EnumXAny);
            converter.Add(Converters.GuidXString);

            converter.Add<string, EntryPath>(s => EntryPath.FromUriOrCurrentPlatform(s));
            converter.Add<EntryPath, string>(p => p.ToPlatformOrUri());
            converter.Add<string, Urish>(s => new Urish(s));
            converter.Add<Urish, string>(u => u.Uri.ToString());
            // A null parse result becomes a FormatException, so an unparsable colour is never
            // returned as null.
            converter.Add<string, RgbColor>(s => RgbColor.FromString(s) ?? throw new FormatException());
            converter.Add<RgbColor, string>(r => r.ToHexString(true));
            converter.Add<string, byte[]>(s => StringExtensions.Base64ToBytes(s));
            converter.Add<byte[], string>(b => b.ToBase64String());
            return converter;
        }

        /// <summary>
        /// Adds the specified pair converter.
        /// </summary>
        /// <param name="pairConverter">The pair converter.</param>
        public void Add(IPairConverter pairConverter)
        {
            // A later converter for the same type pair silently replaces the earlier one.
            _pairConverters[(pairConverter.SourceType, pairConverter.TargetType)] = pairConverter;
        }

        /// <summary>
        /// Adds the specified converter.
        /// </summary>
        /// <param name="converter">The converter.</param>
        public void Add(IConverter converter)
        {
            Add(new[] { converter });
        }

        /// <summary>
        /// Adds the specified converter.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TTarget">The type of the target.</typeparam>
        /// <param name="converter">The converter.</param>
        public void Add<TSource, TTarget>(Func<TSource, TTarget> converter)
        {
            Add(new InlinePairConverter<TSource, TTarget>(converter));
        }

        /// <summary>
        /// Adds the specified pair converters.
        /// </summary>
        /// <param name="pairConverters">The pair converters.</param>
        public void Add(params IPairConverter[] pairConverters)
        {
            pairConverters.ForEach(Add);
        }

        /// <summary>
        /// Adds the specified converters.
        /// </summary>
        /// <param name="converters"></param>
        public void Add(params IConverter[] converters)
        {
            lock (_syncRoot)
            {
                _converters = _converters.Concat(converters).ToArray();
            }
        }

        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="target">The target.</param>
        public bool TryConvert(object source, Type sourceType, Type targetType, out object target)
        {
            // By-reference parameter types, such as those of out or ref arguments, are reduced to
            // their element type before any matching.
            targetType = targetType.Unreference();
            // there's no object and what we need is a reference
            // so return default (null)
            if (source == null)
            {
                // A null source always succeeds. A value-type target receives its default
                // instance, for example 0 for int or null for int?.
                target = targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
                return true;
            }
            // small optimization: unreference
            sourceType = sourceType.Unreference();
            // it happens that types are the same
            if (sourceType == targetType)
            {
                target = source;
                return true;
            }
            // An exact pair match is tried before the nullable unwrapping. For example, int? to
            // string first looks up (int?, string), then retries as (int, string).
            if (_pairConverters.TryGetValue((sourceType, targetType), out var pairConverter))
            {
                target = pairConverter.Convert(source);
                return true;
            }
            // handle nullable types: convert from nullable then back to nullable
            // types are strict: (int? b = (int)0x1234) is invalid, so perform two conversions: int? -> int -> int?
            // source is nullable: convert without the nullable-ness
            if (sourceType.IsNullable(out var sourceBaseType))
                return TryConvert(source, sourceBaseType, targetType, out target);
            // target is nullable: convert without the nullable-ness
            if (targetType.IsNullable(out var targetBaseType))
                return TryConvert(source, sourceType, targetBaseType, out target);
            // The first general converter whose CanConvert accepts wins, so converters added
            // earlier take priority.
            var converter = _converters.FirstOrDefault(c => c.CanConvert(source, sourceType, targetType, this));
            if (converter != null)
            {
                target = converter.Convert(source, sourceType, targetType, this);
                return true;
            }
            target = null;
            return false;
        }

        /// <summary>
        /// The clone starts with the same converters but is independent; later Add calls on either
        /// one do not affect the other.
        /// </summary>
        public MultiConverter Clone()
        {
            return new MultiConverter(_pairConverters, _converters);
        }
    }
}
