/*
 * Optional int option set from name=value or name:value.
 */
using System.Diagnostics;
namespace GalrozaOne.CommandLine
{
    [DebuggerDisplay("{DashedName}={Value}")]
    public class IntParameter : Parameter
    {
        private int? intValue;
        public IntParameter(string name, string description, ArgumentsParser parser = null, int? defaultValue = null) : base(name, description, parser)
        {
            Value = defaultValue;
        }

        public int? Value
        {
            get => intValue;
            protected set => intValue = value;
        }

        protected override bool OnMatch(string value)
        {
            int v;
            // Parses with the current culture. Out-of-range text or a bare name (null value) fails
            // and leaves Value as it was.
            var result = int.TryParse(value, out v);
            if (result)
                Value = v;
            return result;
        }
    }
}
