/*
 * Text option that stores whatever follows the separator.
 */
using System.Diagnostics;
namespace GalrozaOne.CommandLine
{
    [DebuggerDisplay("{DashedName}={Value}")]
    public class StringParameter : Parameter
    {
        private string stringValue;

        public StringParameter(string name, string description, ArgumentsParser parser = null, string defaultValue = null) : base(name, description, parser)
        {
            Value = defaultValue;
        }

        public string Value
        {
            get => stringValue;
            protected set => stringValue = value;
        }

        protected override bool OnMatch(string value)
        {
            // A bare name passes null, which replaces the default and still counts as a match.
            Value = value;
            return true;
        }
    }
}
