namespace GalrozaOne.Core.Backup9.Retention
{
    /// <summary>
    /// What a retention rule can recommend (mostly purge at xxx).
    /// </summary>
    public enum RetentionOperation
    {
        /// <summary>
        /// No operation recommended
        /// </summary>
        None = 0,
        /// <summary>
        /// Should be removed later.
        /// <para>Typically, this item has gone from daily to weekly.</para>
        /// </summary>
        PurgeLater = 1,
        /// <summary>
        /// Can safely be removed now
        /// </summary>
        PurgeNow = 2,
    }
}
