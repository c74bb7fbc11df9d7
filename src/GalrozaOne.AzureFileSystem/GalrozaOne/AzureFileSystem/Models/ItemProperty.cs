using Newtonsoft.Json;
using System;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Changes a conflict behavior when a Microsoft Graph item is created or updated
    /// </summary>
    [Serializable]
    public class ItemProperty
    {
        /// <summary>
        /// Gets or sets the conflict behavior.
        /// </summary>
        /// <value>
        /// The conflict behavior.
        /// </value>
        [JsonProperty("@microsoft.graph.conflictBehavior")]
        public ConflictBehavior ConflictBehavior { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
