namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Access rights to the API
    /// </summary>
    public enum ApiRight
    {
        /// <summary>
        /// No right.
        /// </summary>
        None = 0,
        /// <summary>
        /// The read access.
        /// </summary>
        Read = 1,

        /// <summary>
        /// The write access.
        /// </summary>
        Write = 2,
    }
}
