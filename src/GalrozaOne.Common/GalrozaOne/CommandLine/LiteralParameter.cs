/*
 * Positional argument: it keeps the first argument that does not look like an option and leaves
 * later ones to other parameters.
 */
using System;
using System.Diagnostics;
using System.Linq;
namespace GalrozaOne.CommandLine
{
    [DebuggerDisplay("{DashedName}={Value}")]
    public class LiteralParameter : Parameter
    {
        private string literalValue;

        public LiteralParameter(string name, string description, ArgumentsParser parser = null) : base(name, description, parser)
        {
        }

        public string Value
        {
            get => literalValue;
            protected set => literalValue = value;
        }

        public override bool Parse(string arg)
        {
            if (arg.StartsWith('-'))
                return false;
            // A leading slash with no further slash counts as an option such as /verbose, while a
            // path like /tmp/file is accepted as a literal.
            if (arg.StartsWith('/') && arg.Count(c => c == '/') == 1)
                return false;
            // Once filled, it rejects further arguments, so several literal parameters fill in the
            // order they were registered.
            if (Value != null)
                return false;
            return OnMatch(arg);
        }

        protected override bool OnMatch(string value)
        {
            Value = value;
            return true;
        }
    }
}
