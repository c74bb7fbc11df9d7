namespace GalrozaOne.Core.Configuration;

/// <summary>
/// The agent's reading of the entry configuration tree
/// </summary>
internal static class AgentEntryConfigurationExtensions
{
    extension(IEntryConfiguration entryConfiguration)
    {
        /// <summary>
        /// Whether the node itself holds a selection (sets included or excluded there), rather than being only on the
        /// way to its descendants'
        /// </summary>
        public bool HasValue => entryConfiguration.AddSelection.Value.Count > 0 || entryConfiguration.RemoveSelection.Value.Count > 0;
    }
}
