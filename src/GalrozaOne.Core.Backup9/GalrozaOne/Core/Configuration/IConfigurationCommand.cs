namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Backup operation: Client -> Server
    /// </summary>
    public interface IConfigurationCommand
    {
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        string Command { get; }

        /// <summary>
        /// Gets a value indicating whether [ignore result].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [ignore result]; otherwise, <c>false</c>.
        /// </value>
        bool IgnoreResult { get; }
    }
}
