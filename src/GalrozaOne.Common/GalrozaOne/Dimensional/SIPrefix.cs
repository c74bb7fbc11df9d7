using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// SI Prefec
    /// </summary>
    public class SIPrefix
    {
        /// <summary>
        /// Thousand.
        /// </summary>
        private const decimal Thousand = 1E+3m;

        /// <summary>
        /// 1024.
        /// </summary>
        private const decimal The1024 = 1024m;

        /// <summary>
        /// Every cache below is filled lazily on first access. Concurrent first calls may compute
        /// the value twice, but each computes the same result.
        /// </summary>
        private static ImmutableArray<SIPrefix>? _allDescending;

        private static SIPrefix? _minDecimal;
        private static SIPrefix? _minBinary;
        private static SIPrefix? _maxDecimal;
        private static SIPrefix? _maxBinary;
        private static SIPrefix? _unit;

        private readonly SIPrefixType _type;
        private readonly decimal _value;
        private readonly string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="SIPrefix" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        private SIPrefix(SIPrefixType type, decimal value, string name)
        {
            _type = type;
            _value = value;
            _name = name;
        }

        /// <summary>
        /// Gets the type of this prefix.
        /// </summary>
        public SIPrefixType Type => _type;

        /// <summary>
        /// Gets the value.
        /// </summary>
        public decimal Value => _value;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets all prefixes, sorted by value descending.
        /// </summary>
        public static IEnumerable<SIPrefix> AllDescending => _allDescending ??= ImmutableCollectionsMarshal.AsImmutableArray(AllSorted().ToArray());

        /// <summary>
        /// Returns all units in decreasing order.
        /// </summary>
        /// <returns>All units.</returns>
        private static IEnumerable<SIPrefix> AllSorted()
        {
            // The unit entry carries both type flags, so it is the fallback for decimal and binary
            // searches alike.
            var all = new List<SIPrefix>
            {
                new(SIPrefixType.Decimal | SIPrefixType.Binary, 1m       , ""),
                new(SIPrefixType.Decimal, 1000m              , "k"),
                new(SIPrefixType.Decimal, 1000000m           , "M"),
                new(SIPrefixType.Decimal, 1000000000m        , "G"),
                new(SIPrefixType.Decimal, 1000000000000m     , "T"),
                new(SIPrefixType.Decimal, 1000000000000000m  , "P"),
                new(SIPrefixType.Decimal, 1000000000000000000m  , "E"),
                new(SIPrefixType.Decimal, 1000000000000000000000m  , "Z"),
                new(SIPrefixType.Decimal, 1000000000000000000000000m  , "Y"),
                new(SIPrefixType.Binary , 1024m              , "Ki"),
                new(SIPrefixType.Binary , 1048576m           , "Mi"),
                new(SIPrefixType.Binary , 1073741824m        , "Gi"),
                new(SIPrefixType.Binary , 1099511627776m     , "Ti"),
                new(SIPrefixType.Binary , 1125899906842624m  , "Pi"),
                new(SIPrefixType.Binary , 1152921504606846976m  , "Ei"),
                new(SIPrefixType.Binary , 1180591620717411303424m  , "Zi"),
                new(SIPrefixType.Binary , 1208925819614629174706176m  , "Yi"),
            };
            // Descending order lets FindPrefix take the first match as the largest prefix that
            // fits.
            return all.OrderByDescending(p => p.Value);
        }

        /// <summary>
        /// Gets the smallest decimal prefix.
        /// </summary>
        public static SIPrefix MinDecimal => _minDecimal ??= AllDescending.Last(a => (a.Type & SIPrefixType.Decimal) != 0);

        /// <summary>
        /// Gets the smallest binary prefix.
        /// </summary>
        public static SIPrefix MinBinary => _minBinary ??= AllDescending.Last(a => (a.Type & SIPrefixType.Binary) != 0);
        /// <summary>
        /// Gets the greatest decimal prefix.
        /// </summary>
        public static SIPrefix MaxDecimal => _maxDecimal ??= AllDescending.First(a => (a.Type & SIPrefixType.Decimal) != 0);

        /// <summary>
        /// Gets the greatest binary prefix.
        /// </summary>
        public static SIPrefix MaxBinary => _maxBinary ??= AllDescending.First(a => (a.Type & SIPrefixType.Binary) != 0);

        /// <summary>
        /// Gets the unit (no prefix).
        /// </summary>
        public static SIPrefix Unit => _unit ??= AllDescending.Single(a => a.Value == 1m);

        /// <summary>
        /// Gets a prefix.
        /// </summary>
        /// <param name="types">The supported types.</param>
        /// <returns>The prefix with the right value.</returns>
        private static IEnumerable<SIPrefix> Each(SIPrefixType types) => AllDescending.Where(a => a.Type.HasAny(types));

        /// <summary>
        /// Finds the power.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="pow">The power.</param>
        /// <param name="allowedTypes">The allowed types.</param>
        /// <returns>The appropriate prefix and the actual power to use (always lesser in absolute value).</returns>
        public static (SIPrefix, decimal) FindPrefix(decimal value, int pow, SIPrefixType allowedTypes)
        {
            // The sign does not matter when choosing a prefix; negative values get the same prefix
            // as their magnitude.
            var av = Math.Abs(value);
            if (pow > 0)
            {
                // The pow-th root compares the value per dimension unit: 4 000 000 m² gives a root
                // of 2000, so "k" is chosen and the divider is 1000² = 1 000 000.
                var rt = 1d / pow;
                foreach (var p in Each(allowedTypes))
                    if ((decimal)Math.Pow((double)av, rt) >= p.Value)
                        return (p, p.Value.Pow(pow));
            }

            // A non-positive exponent, or a root below every prefix including 1, falls back to no
            // prefix with divider 1.
            return (Unit, 1m);
        }
    }
}
