namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// An origin of allowance
    /// </summary>
    public enum AllowedSpaceOrigin
    {
        /// <summary>
        /// By strategy
        /// </summary>
        Strategy,
        /// <summary>
        /// By parameter
        /// </summary>
        Parameter,
        /// <summary>
        /// Inherited strategy
        /// </summary>
        InheritedStrategy,
    }
}
