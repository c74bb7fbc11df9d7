/*
 * Optional double option parsed with the invariant culture, so 1.5 reads the same under any
 * machine locale. Its default is given as a long and widened to double.
 */
using System.Diagnostics;
using System.Globalization;
using GalrozaOne.Utility;
namespace GalrozaOne.CommandLine
{
    [DebuggerDisplay("{DashedName}={Value}")]
    public class DoubleParameter : Parameter
    {
        private double? doubleValue;
        public DoubleParameter(string name, string description, ArgumentsParser parser = null, long? defaultValue = null) : base(name, description, parser)
        {
            // A null default stays null rather than becoming 0.
            Value = defaultValue != null ? (double)defaultValue : null;
        }

        public double? Value
        {
            get => doubleValue;
            protected set => doubleValue = value;
        }

        protected override bool OnMatch(string value)
        {
            double v;
            // A bare name passes null, which TryParse rejects, so Value keeps its previous
            // content.
            var result = double.TryParse(value, CultureInfo.InvariantCulture, out v);
            if (result)
                Value = v;
            return result;
        }
    }
}
