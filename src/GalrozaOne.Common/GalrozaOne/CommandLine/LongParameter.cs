/*
 * Optional long option set from name=value or name:value.
 */
using System.Diagnostics;
namespace GalrozaOne.CommandLine
{
    [DebuggerDisplay("{DashedName}={Value}")]
    public class LongParameter : Parameter
    {
        private long? longValue;

        public LongParameter(string name, string description, ArgumentsParser parser = null, long? defaultValue = null) : base(name, description, parser)
        {
            Value = defaultValue;
        }

        public long? Value
        {
            get => longValue;
            protected set => longValue = value;
        }

        protected override bool OnMatch(string value)
        {
            long v;
            // Parses with the current culture. Out-of-range text or a bare name (null value) fails
            // and leaves Value as it was.
            var result = long.TryParse(value, out v);
            if (result)
                Value = v;
            return result;
        }
    }
}
