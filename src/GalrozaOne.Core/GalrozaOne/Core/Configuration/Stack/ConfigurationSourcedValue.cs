namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// Where a configuration value was read: the source that holds it (null for the default value) and whether
    /// a change to it can be written there.
    /// </summary>
    public readonly record struct ConfigurationValueSource(IConfigurationSource? ConfigurationSource, bool IsWritable);

    /// <summary>
    /// A value read from the configuration stack, with the source it comes from.
    /// </summary>
    public sealed class ConfigurationSourcedValue<TValue>
    {
        public ConfigurationSourcedValue(TValue value, ConfigurationValueSource source)
        {
            Value = value;
            Source = source;
        }

        public TValue Value { get; }

        public ConfigurationValueSource Source { get; }

        public void Deconstruct(out TValue value, out ConfigurationValueSource source)
        {
            value = Value;
            source = Source;
        }

        public static implicit operator TValue(ConfigurationSourcedValue<TValue> sourcedValue) => sourcedValue.Value;
    }
}
