namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Connection status
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// Is down - not connected
        /// </summary>
        IsDown,
        /// <summary>
        /// Has failures - no longer connected (but was)
        /// </summary>
        HasFailures,
        /// <summary>
        /// Is up - connected
        /// </summary>
        IsUp,
    }
}
