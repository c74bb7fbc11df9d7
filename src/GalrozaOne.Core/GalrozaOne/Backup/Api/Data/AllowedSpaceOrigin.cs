namespace GalrozaOne.Backup.Api.Data {
    /// <summary>
    /// Tells where the allowed space is set
    /// </summary>
    public enum AllowedSpaceOrigin {
        /// <summary>
        /// The allocated space is defined as a default in the strategy
        /// </summary>
        Strategy,

        /// <summary>
        /// The allocated space is defined in a parameter (specific to the account)
        /// </summary>
        Parameter,

        /// <summary>
        /// The allocated space comes up the hierarchy, from the domain folder strategy
        /// </summary>
        InheritedStrategy
    }
}
