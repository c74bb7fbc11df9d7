/*
 * Base for command-line options. Each instance adds itself to a parser when constructed and
 * decides whether a single argument belongs to it. Parse strips a --, - or / prefix; Matches
 * splits the name from the value at the first = or :; IsMatch compares the name with the original
 * or dashed spelling; and the subclass's OnMatch stores the value.
 */
namespace GalrozaOne.CommandLine
{
    public abstract class Parameter
    {
        private readonly string originalName;
        private readonly string descriptionText;
        protected readonly char[] ValueSeparators = ['=', ':'];

        protected Parameter(string name, string description, ArgumentsParser parser = null)
        {
            originalName = name;
            descriptionText = description;
            (parser ?? ArgumentsParser.Instance).Add(this);
        }

        public string OriginalName => originalName;
        public string DashedName => LiteralParameters.GetRawParameterName(OriginalName);

        public string Description => descriptionText;

        public virtual bool Parse(string arg)
        {
            // The -- prefix is tested first, because the single-dash branch below would otherwise
            // leave -name as the name.
            if (arg.StartsWith(LiteralParameters.ParameterPrefix))
                return Matches(arg[2..]);

            // An argument without a prefix is never taken as an option by this base logic.
            return arg.StartsWith('-') ? Matches(arg[1..]) : arg.StartsWith('/') && Matches(arg[1..]);
        }

        protected virtual bool Matches(string arg)
        {
            var i = arg.IndexOfAny(ValueSeparators);
            if (i < 0)
                return Matches(arg, null);
            return Matches(arg[..i], arg[(i+1)..]);
        }

        protected virtual bool Matches(string arg, string value)
        {
            if (IsMatch(arg))
                return OnMatch(value);

            return false;
        }

        protected virtual bool IsMatch(string arg)
        {
            // The comparison is exact and case-sensitive, e.g. maxCount or max-count matches, but
            // MaxCount does not.
            if (arg == OriginalName)
                return true;
            return arg == DashedName;
        }

        protected abstract bool OnMatch(string value);
    }
}
