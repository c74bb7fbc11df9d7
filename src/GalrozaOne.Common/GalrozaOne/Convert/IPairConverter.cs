namespace GalrozaOne.Convert
{
    /// <summary>
    /// Source to target converter
    /// </summary>
    public interface IPairConverter
    {
        Type SourceType { get; }
        Type TargetType { get; }

        /// <summary>
        /// Convert takes object; the source is expected to be of SourceType.
        /// </summary>
        object Convert(object source);
    }
}
