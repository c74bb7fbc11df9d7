/*
 * Generic option whose text is converted to TValue by MultiConverter.Default.
 */
using GalrozaOne.Convert;
namespace GalrozaOne.CommandLine
{
    public class Parameter<TValue> : Parameter
    {
        private TValue typedValue;
        public Parameter(string name, string description, ArgumentsParser parser = null, TValue defaultValue = default(TValue)) : base(name, description, parser)
        {
            Value = defaultValue;
        }

        public TValue Value
        {
            get => typedValue;
            protected set => typedValue = value;
        }

        protected override bool OnMatch(string value)
        {
            // The conversion writes into the backing field through the out argument, bypassing the
            // protected setter.
            return MultiConverter.Default.TryConvert(value, out typedValue);
        }
    }
}
