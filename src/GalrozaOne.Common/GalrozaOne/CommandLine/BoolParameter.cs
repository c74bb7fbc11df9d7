/*
 * Boolean switch: the bare name sets it true, the name prefixed with no- sets it false, and
 * name=value or name:value sets it from bool.TryParse.
 */
using System.Diagnostics;
namespace GalrozaOne.CommandLine
{
    [DebuggerDisplay("{DashedName}={Value}")]
    public class BoolParameter : Parameter
    {
        private bool boolValue;

        public BoolParameter(string name, string description, ArgumentsParser parser = null, bool defaultValue = false) : base(name, description, parser)
        {
            Value = defaultValue;
        }

        public bool Value
        {
            get => boolValue;
            protected set => boolValue = value;
        }

        protected override bool Matches(string arg)
        {
            if (IsMatch(arg))
            {
                Value = true;
                return true;
            }

            // For example, --no-verbose reaches here as no-verbose, and arg[3..] is verbose.
            if (arg.StartsWith("no-") && IsMatch(arg[3..]))
            {
                Value = false;
                return true;
            }
            // Falls back to the base split, so verbose=false reaches OnMatch.
            return base.Matches(arg);
        }

        protected override bool OnMatch(string value)
        {
            bool v;
            // Unparsable text, or a null value, leaves Value unchanged and reports no match.
            var result = bool.TryParse(value, out v);
            if (result)
                Value = v;
            return result;
        }
    }
}
