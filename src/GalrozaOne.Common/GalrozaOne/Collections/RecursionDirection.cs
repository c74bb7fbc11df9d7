namespace GalrozaOne.Collections
{
    /// <summary>
    /// Direction for enumeration
    /// </summary>
    /// <seealso cref="IRecursive"/>
    public enum RecursionDirection
    {
        /// <summary>
        /// From inner to outer
        /// </summary>
        TopDown,
        /// <summary>
        /// From outer to inner
        /// </summary>
        DownTop,
    }
}
