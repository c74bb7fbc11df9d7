using System.ComponentModel;

namespace GalrozaOne.Server.Data
{
    /// <summary>
    /// Client to server reporting
    /// </summary>
    public class ClientEvent
    {
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        [Description("The client name")]
        public string Source { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Description("The check Name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [Description("The output of the check")]
        public string Output { get; set; }
        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        [Description("Status level")]
        public int Status { get; set; }
    }
}
